/*
 * A skill that heals units within m_healRadius of its owner by a percentage of the owner's max HP.
 * A state machine builds up a counter while the unit is active, not stunned and not moving. When
 * the weapon leaves a shot with the counter full and the owner or a nearby unit is not intact, it
 * switches to Casting, plays the skill animation and FX, and after the animation's duration heals
 * and goes back to Charging. A hit while charging, or death, sends it to Disabled; entering a shot
 * brings it back to Charging.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("CW/Skills/Wardancer Skill")]
[Serializable]
public class WardancerSkill : Skill {
	enum StateID {
		Idle,
		Charging,
		Casting,
		Disabled
	}

	public float m_healPercentage = 50.0f;
	public float m_healRadius = 10.0f;
	public float m_recharcgeTimeMin = 5.0f;
	public float m_recharcgeTimeMax = 6.0f;

	StateMachine<StateID> m_stateMachine;
	Unit m_unit;
	Vehicle m_vehicle;
	Weapon m_weapon;

	/// <summary>
	/// Seconds of stationary charge built up so far, compared against m_rechargeTime.
	/// </summary>
	float m_counter;
	float m_rechargeTime = 1.0f;

	Animation m_skillAnimCtrl;

	void startChargeTimer() {
		// The result is only ever the min or the max value, never one between them.
		m_rechargeTime = CWRandom.Range(0, 1) == 0 ? m_recharcgeTimeMin : m_recharcgeTimeMax;
	}

	void resetCounter() {
		m_counter = 0.0f;
	}

	// Use this for initialization
	public override void Awake () {
		base.Awake();
		m_unit = GetComponent<Unit>();
		m_vehicle = GetComponent<Vehicle>();
		m_weapon = GetComponent<Weapon>();

		// The Unit and Weapon components must be on this object, because Awake subscribes to their
		// events.
		m_unit.m_onHit += onHit;
		m_unit.m_onKilled += onKilled;
		m_unit.m_onStunnedStart += onStunned;
		m_unit.m_onStunnedEnd += onStunnedEnd;

		m_weapon.m_onEnterShot += onEnterShot;
		m_weapon.m_onLeaveShot += onLeaveShot;

		m_skillAnimCtrl = GetComponent<Animation>();

		resetCounter();

		initStateMachine();
		m_onAnimEvent += onWardancerHealAnimEvent;
	}

	void initStateMachine() {
		if(m_stateMachine == null) {
			m_stateMachine = new StateMachine<StateID>();
			m_stateMachine.addState(StateID.Idle, onEnterIdle);
			m_stateMachine.addState(StateID.Charging, onEnterCharging, onUpdateCharging, onLeaveCharging);
			m_stateMachine.addState(StateID.Casting, onEnterCasting, onUpdateCasting, onLeaveCasting);
			m_stateMachine.addState(StateID.Disabled, onEnterDisabled);
		}

		// Every init starts in Charging, which resets the counter and picks a recharge time.
		m_stateMachine.changeState(StateID.Charging);
	}

	#region StateMachine.
	public void onEnterIdle() {

	}

	public void onEnterCharging() {
		resetCounter();
		startChargeTimer();
	}

	public void onUpdateCharging() {
		if(!m_unit.isActive || m_unit.isStunned) {
			return;
		}

		// Moving wipes all progress, so a 5 s recharge needs 5 s of standing still.
		if(m_vehicle.isMoving) {
			m_counter = 0;
		} else if(m_counter < m_rechargeTime) {
			m_counter += GameController.deltaTime;
		}
	}

	public void onLeaveCharging() {

	}

	public void onEnterCasting() {
		// The unit stays inactive while casting; onWardancerFinished makes it active again.
		m_unit.isActive = false;
		stopAnim(m_skillAnimCtrl);
		playAnim(m_skillAnimCtrl);
		Transform t = transform;
		playFX(t, true);

		// Heals and returns to Charging once the animation's duration has passed.
		CWInvoke(onWardancerFinished, getAnimDuration());
	}

	public void onEnterDisabled() {
		resetCounter();
	}

	public void onUpdateCasting() {

	}

	public void onLeaveCasting() {

	}

	public override void CWUpdate () {
		base.CWUpdate ();
		m_stateMachine.update();
	}
	#endregion


	public void onHit(float damage) {
		// Only a hit taken while charging disables the skill; hits in other states are ignored.
		if(m_stateMachine.currentState == StateID.Charging) {
			m_stateMachine.changeState(StateID.Disabled);
		}
	}

	public void onWardancerHealAnimEvent(int barrel) {
		Transform t = transform;
		playSound(t, true);
	}

	void onKilled(Killable k) {
		// Cancels the pending finish so a killed unit neither heals nor becomes active again.
		CWCancelInvoke(onWardancerFinished);
		enabled = false;
		m_stateMachine.changeState(StateID.Disabled);
	}

	void onStunned() {
		resetCounter();
	}

	void onStunnedEnd() {
		resetCounter();
	}

	public void onWardancerCast() {
		List<Unit> unitsToHeal = BattleController.instance.findUnitsInRadius(m_unit.position, m_healRadius);
		// Based on the caster's max HP: 50% of 400 HP heals 200 on each unit found.
		float amount = (m_unit.m_maxHP * m_healPercentage / 100.0f);
		foreach (Unit unitToHeal in unitsToHeal) {
			unitToHeal.heal(amount);
		}
	}

	public void onWardancerFinished() {
		onWardancerCast();
		resetCounter();
		m_stateMachine.changeState(StateID.Charging);
		m_unit.isActive = true;
	}

	void onEnterShot() {
		// From any other state this returns to Charging, which resets the counter and picks a new
		// recharge time.
		if(m_stateMachine.currentState != StateID.Charging) {
			m_stateMachine.changeState(StateID.Charging);
		}
	}

	void onLeaveShot() {
		// Casting starts only at the end of a shot, only when fully charged, and only when
		// something needs healing.
		if(m_counter >= m_rechargeTime) {
			if(!m_unit.isIntact() || BattleController.instance.anyNonIntactUnitsInRadius(m_unit.position, m_healRadius)) {
				m_stateMachine.changeState(StateID.Casting);
				resetCounter();
			}
		}
	}
}
