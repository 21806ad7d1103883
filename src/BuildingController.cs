/*
 * Runs a building's behaviour as a state machine keyed by StateID, which is advanced once per late
 * update while the building is alive. Awake subscribes to kill, target-kill and battle-finished
 * events. The first frame initializes the building, then builds the machine and picks Upgrading,
 * Rebuilding or Initial from the building's construction index and HP. From Initial, armed
 * buildings go to Sleep or Idle and re-pick targets each idle tick, while unarmed ones follow the
 * player mode. Buildings with an explode state poll for nearby units and blow up, and Rebuilding
 * raises HP over time, hiding child objects until 15% of max HP.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * BuildingController
 */
[AddComponentMenu("CW/BuildingController")]
[RequireComponent(typeof(Building))]
public class BuildingController : KillableController
{
	/// <summary>
	/// Keys of the state machine; each value is registered with its handlers in initStateMachine.
	/// </summary>
	public enum StateID
	{
		Initial,
		Awake,
		Sleep,
		Idle,
		Work,
		Destroyed,
        Explode,
        Eval,
        Freezed,
        EnterElectroShocked,
        Rebuilding,
        Upgrading
    }

    static float m_rebuildTime = 4;
    /// <summary>
    /// Static, so it is shared by every building; onEnterRebuild copies it into m_rebuildRate and
    /// may divide it by 3 for all later rebuilds.
    /// </summary>
    static float m_refRebuldRate = 3333.3333f; // 3333.33333 hp per second 
    /// <summary>
    /// Fractional HP accumulator for the current rebuild; float.MaxValue while no rebuild is
    /// running, set to curHP on entering Rebuilding and reset when HP reaches max.
    /// </summary>
    float m_rebuildHp = float.MaxValue;
    float m_rebuildRate = float.MaxValue;

	/// <summary>
	/// Filled by loadStates; any of them may be null, so users check or cast before use.
	/// </summary>
	BuildingState m_idleBS;
	BuildingState m_workBS;
	BuildingState m_awakeBS;
	BuildingState m_sleepBS;
	BuildingState m_destroyBS;
	BuildingState m_evalBS;
	BuildingState m_explodeBS;
    BuildingState m_freezedBS;
    BuildingState m_electroShockedBS;

	Building m_building;
	
	/// <summary>
	/// Created lazily by initStateMachine, so both SetState and the first frame can be the first to
	/// build it.
	/// </summary>
	CWStateMachine<StateID> m_stateMachine;
	
	public override void Awake()
	{
		base.Awake();
		
		// m_killable is set by the base class; the cast relies on it being the Building component
		// this class requires.
		m_building = (Building)m_killable;
		
		m_building.m_onKilled += onKilled;
		m_building.m_onTargetKilled += onTargetKilled;
		
		// Removed again in OnDestroy so the static battle controller does not keep calling a
		// destroyed controller.
		BattleController.instance.m_onBattleFinished += onBattleFinished;
	}

    // List of objects to enable when rebuilding is complete
    List<Transform> m_rebts;
    /// <summary>
    /// Makes the restore of hidden child objects happen at most once per controller.
    /// </summary>
    bool m_rebuildDone = false;


    public override void OnDestroy()
    {
        base.OnDestroy();
        BattleController.instance.m_onBattleFinished -= onBattleFinished;
    }

    public override void CWOnFirstFrame() 
    {
        base.CWOnFirstFrame();
        
        // Runs before initStateMachine so the starting-state choice sees initialized curHP and
        // underConstructionIndex.
        m_building.controllerInitialize();
        initStateMachine();
    }
    
    public void SetState(StateID sid)
    {
        // Building the machine also enters its own starting state; the requested state then
        // replaces it.
        initStateMachine();
        m_stateMachine.changeState(sid);
    }

    private void initStateMachine()
    {
        if (m_stateMachine == null)
        {
            m_stateMachine = new CWStateMachine<StateID>(this);

            m_stateMachine.addState(StateID.Initial, onEnterInitial);
            m_stateMachine.addState(StateID.Awake, onEnterAwake, onUpdateAwake, onLeaveAwake, m_awakeBS);
            m_stateMachine.addState(StateID.Sleep, onEnterSleep, onUpdateSleep, onLeaveSleep, m_sleepBS);
            m_stateMachine.addState(StateID.Idle, onEnterIdle, onUpdateIdle, onLeaveIdle, m_idleBS);
            m_stateMachine.addState(StateID.Work, onEnterWork, onUpdateWork, onLeaveWork, m_workBS);
            m_stateMachine.addState(StateID.Destroyed, onEnterDestroyed, onUpdateDestroyed, onLeaveDestroyed);
            m_stateMachine.addState(StateID.Explode, onEnterExplode, onUpdateExplode, onLeaveExplode);
            m_stateMachine.addState(StateID.Eval, onEnterEval, onUpdateEval, onLeaveEval);
            m_stateMachine.addState(StateID.Freezed, onEnterFreezed, m_freezedBS);
            m_stateMachine.addState(StateID.EnterElectroShocked, onEnterElectroShocked, m_electroShockedBS);
            m_stateMachine.addState(StateID.Rebuilding, onEnterRebuild, onUpdateRebuild, onLeaveRebuild);
            m_stateMachine.addState(StateID.Upgrading, onEnterUpgrading);


            // Example: a construction index of 2 gives Upgrading; index 0 with 500 of 1000 HP
            // gives Rebuilding; index 0 at full HP gives Initial.
            if (m_building.underConstructionIndex != 0)
                m_stateMachine.changeState(StateID.Upgrading);
            else if (m_building.curHP < m_building.m_maxHP)
                m_stateMachine.changeState(StateID.Rebuilding);
            else
                m_stateMachine.changeState(StateID.Initial);
        }
    }

    void onBattleFinished()
    {
        // Switches to Eval from whatever state is current when the battle ends.
        m_stateMachine.changeState(StateID.Eval);
    }

    void onEnterInitial()
    {
        if (m_building.hasWeapon)
        {
            if (BattleController.instance != null)
            {
                // Armed buildings created while the battle is already evaluating or closing are
                // moved to Eval.
                if (BattleController.instance.currentState == BattleController.StateID.Eval ||
                    BattleController.instance.currentState == BattleController.StateID.CloseBattle)
                {
                    m_stateMachine.changeState(StateID.Eval);
                }
            }
            // Sleep is used only when a sleep state is available; otherwise the weapon starts in
            // Idle and begins targeting.
            if (StateFX.isAvail(m_sleepBS))
                m_stateMachine.changeState(StateID.Sleep);
            else
                m_stateMachine.changeState(StateID.Idle);
        }
        else
        {
            switch (PlayfieldPlayerController.instance.mode)
            {
                // Scout mode uses Work when an explode state exists and Freezed otherwise; Editor
                // idles, Combat freezes, and any other mode leaves the state unchanged.
                case PlayfieldPlayerController.Mode.Scout: m_stateMachine.changeState(m_explodeBS == null ? StateID.Freezed : StateID.Work); break;
                case PlayfieldPlayerController.Mode.Editor: m_stateMachine.changeState(StateID.Idle); break;
                case PlayfieldPlayerController.Mode.Combat: m_stateMachine.changeState(StateID.Freezed); break;
            }
        }

        // Any building with an explode state, armed or not, starts repeated proximity polling,
        // offset in time by getTimingOffset.
        if (m_explodeBS != null)
        {
            CWInvokeRepeating(alertTest, getTimingOffset());
        }
    }


    void onEnterFreezed()
    {
        if (m_idleBS)
        {
            m_idleBS.stop(m_animCtrl, false);
        }
    }

    void onEnterElectroShocked()
    {

    }


    /// <summary>
    /// Polling callback: as soon as any unit is inside the alert radius, the explosion sequence
    /// starts and the polling is cancelled.
    /// </summary>
    void alertTest()
    {
        if (BattleController.instance.anyUnitInRadius(m_killable.position, ((ExplodeBuildingState)m_explodeBS).m_alertRadius))
        {
            BattleController.instance.anyUnitInRadius(m_killable.position, ((ExplodeBuildingState)m_explodeBS).m_alertRadius);
            startExplode();
        }
    }

    /// <summary>
    /// Cancelling the poll before scheduling means only one explosion is queued; the damage lands
    /// after the explode animation's duration.
    /// </summary>
    void startExplode()
    {
        if (m_idleBS)
        {
            m_idleBS.stop(m_animCtrl, false);
        }
        CWCancelInvoke(alertTest);
        ExplodeBuildingState explodeState = (ExplodeBuildingState)m_explodeBS;
        explodeState.play(m_animCtrl, transform, false);
        CWInvoke(explode, explodeState.getAnimDuration());
    }


    /// <summary>
    /// Damage is dealt only while the battle is in its Battle state; in every other state the
    /// building just destroys itself.
    /// </summary>
    void explode()
    {
        var bc = BattleController.instance;
        BattleController.StateID battleState = bc.currentState;
        if (battleState == BattleController.StateID.Battle && battleState != BattleController.StateID.Retreat)
        {
            ExplodeBuildingState eBSSate = (ExplodeBuildingState)m_explodeBS;
            List<Killable> units = bc.findKillableUnitsInRadius(m_killable.position, eBSSate.m_damageRadius);
            foreach (Killable unit in units)
            {
                // Mechanical units take scaled damage: with m_damage 100 and m_damageMultOnMech
                // 1.5 they take 150, others 100; all receive the stun time.
                float damage = unit.isMechanical() ? eBSSate.m_damage * eBSSate.m_damageMultOnMech : eBSSate.m_damage;
                unit.onHit(damage, eBSSate.m_stunTime, Projectile.ImpactType.LAST);
            }
        }
        m_killable.selfDestroy();
    }

    /// <summary>
    /// Keeps units whose bearing is within maxDiff degrees of the weapon's facing, in input order.
    /// Atan2(x, y) measures from +y toward +x, so direction (1,0) gives 90 and (0,1) gives 0;
    /// DeltaAngle takes the shortest difference, so facing 350 and bearing 10 differ by 20.
    /// </summary>
    List<Unit> findClosestUnitsByAngle(List<Unit> us, float maxDiff)
    {
        List<Unit> foundUs = new List<Unit>();

        foreach (Unit u in us)
        {
            Vector2 dir = (u.position - m_killable.position).normalized;

            float unitRot = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            float diff = Mathf.Abs(Mathf.DeltaAngle((float)m_killable.weapon.weaponRotation, unitRot));
            if (diff < maxDiff)
            {
                foundUs.Add(u);
            }
        }
        return foundUs;
    }
    /// <summary>
    /// Same angular filter as findClosestUnitsByAngle, returned as a list of Killable.
    /// </summary>
    List<Killable> findClosestKillableUnitsByAngle(List<Unit> us, float maxDiff)
	{
		List<Killable> foundUs = new List<Killable>();

		foreach (Unit u in us)
		{
			Vector2 dir = (u.position - m_killable.position).normalized;
			
			float unitRot = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
			float diff = Mathf.Abs(Mathf.DeltaAngle((float)m_killable.weapon.weaponRotation, unitRot));
			if (diff < maxDiff)
			{
                foundUs.Add(u);
			}
		}
		return foundUs;
	}
	
	/// <summary>
	/// Picks the weapon's target and, in most branches, stores it in m_killable.target; returns
	/// null when there is no weapon or no unit in range.
	/// </summary>
	Unit findTarget()
	{
		Weapon weapon = m_killable.weapon;
		if (weapon == null)
			return null;

		// A sticky weapon keeps its current target while it is in range; it is returned as a Unit,
		// which is null if the target is not a Unit.
		if (weapon.m_stickToTarget == true && weapon.isTargetInRange && weapon.isTargetInRange)
		{
            return m_killable.target as Unit;
		}

        if (weapon.projectile.m_damageType == Projectile.DamageType.OverTime)
        {
            int currentTargetId = m_killable.target == null ? 0 : m_killable.target.id;
            // 361 exceeds any DeltaAngle magnitude (at most 180), so it acts as "current target
            // not found" and any unit in range beats it.
            float currentDiff = 361;

            // Find all units in range
            List<Unit>  us = BattleController.instance.findUnitsInRange(m_killable.position, weapon.m_fireRangeMin, weapon.m_fireRangeMax);
            if (us.Count == 0) return null;

            Unit closestU = null;
            float minAngleDiff = 361;


            if (us.Count == 1)
            {
                closestU = us[0];
                m_killable.target = closestU;
                return closestU;
            }

            if (weapon.projectile.m_damageType == Projectile.DamageType.OverTime && us.Count > 1)
            {
                // Among units within 90 degrees of the facing, prefers the one with the least
                // timed damage left for this impact type; ties keep the earliest. Example: 2 s, 0
                // s, 1 s picks the second.
                List<Unit> us1 = findClosestUnitsByAngle(us, 90);
                if (us1.Count > 0)
                {
                    closestU = us1[0];
                    for (int i = 0; i < us1.Count; i++)
                    {
                        float t = us1[i].getTimedDamageTimeLeft(weapon.projectile.m_impactType);
                        float t1 = closestU.getTimedDamageTimeLeft(weapon.projectile.m_impactType);
                        if (t < t1)
                        {
                            closestU = us1[i];
                        }
                    }
                    m_killable.target = closestU;
                    return closestU;
                }
            }
            // Fallback when no unit is within 90 degrees: smallest angle wins, but the stored
            // target changes only if that angle is strictly smaller than the current target's; the
            // closest unit is returned either way.
            foreach (Unit u in us)
            {
                Vector2 dir = (u.position - m_killable.position).normalized;

                float unitRot = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
                float diff = Mathf.Abs(Mathf.DeltaAngle((float)weapon.weaponRotation, unitRot));
                if (u.id == currentTargetId)
                {
                    currentDiff = diff;
                }
                if (minAngleDiff > diff)
                {
                    minAngleDiff = diff;
                    closestU = u;
                }
            }
            if (closestU != null && minAngleDiff < currentDiff)
            {
                m_killable.target = closestU;
            }
            return closestU;
        }
        else
        {
            // Other damage types simply take the closest unit in fire range, storing it even when
            // it is null.
            Unit closestU = BattleController.instance.findClosestUnitInRange(m_killable.position, weapon.m_fireRangeMin, weapon.m_fireRangeMax);
            m_killable.target = closestU;

            return closestU;
        }
	}
	
	/// <summary>
	/// Always returns false. Stunned buildings skip targeting; a target unit that is no longer
	/// visible is dropped, otherwise findTarget refreshes it.
	/// </summary>
	bool chaseEnemy()
	{
		if (m_building.isStunned)
			return false;
		
		if (m_killable.hasWeapon)
		{
            var masterCondition = m_killable.target != null && m_killable.target is Unit && !(m_killable.target as Unit).isVisible;
			if (masterCondition)
			{
				m_killable.target = null;
				return false;
			}
			findTarget();
		}
		return false;
	}
	
	void onEnterIdle()
	{
	}
	
	void onUpdateIdle()
	{
		// Targeting is re-evaluated on every idle tick, not only when the target dies.
		chaseEnemy();
	}
	
	void onLeaveIdle()
	{
	}
	
	void onEnterWork()
	{
	}
	
	void onUpdateWork()
	{
	}
	
	void onLeaveWork()
	{
	}
	
	void onEnterAttackUnit()
	{
	}
	
	void onUpdateAttackUnit()
	{
	}
	
	void onLeaveAttackUnit()
	{
	}
	
	void onEnterStandAndFire()
	{
	}

	void onUpdateStandAndFire()
	{
	}
	
	void onLeaveStandAndFire()
	{
	}
	
	void onEnterAwake()
	{
		// The building stays Awake for the awake animation's length, then endAwake moves it to
		// Idle.
		CWInvoke(endAwake, m_awakeBS.getAnimDuration());
	}
	
	void onUpdateAwake()
	{
	}
	
	void onLeaveAwake()
	{
	}
	
	public void endAwake()
	{
		m_stateMachine.changeState(StateID.Idle);
	}
	
	void onEnterSleep()
	{
		SleepBuildingState sState = (SleepBuildingState)m_sleepBS;
	}
	
	void onUpdateSleep()
	{
        float planeDist = BattleController.instance.findClosestUnitDistanceSq(m_building.position);
        SleepBuildingState sleepState = (SleepBuildingState)m_sleepBS;
        // Squared distances avoid a square root: with m_awakeRadius 5 it wakes once the closest
        // unit's squared distance is 25 or less.
        if (planeDist <= (sleepState.m_awakeRadius * sleepState.m_awakeRadius))
            m_stateMachine.changeState(StateID.Awake);
	}

	void onLeaveSleep()
	{
		SleepBuildingState sState = (SleepBuildingState)m_sleepBS;
	}
	
	void onEnterDestroyed()
	{
		// Unsubscribing keeps further kill events from re-entering Destroyed.
		m_building.m_onKilled -= onKilled;
        if (m_destroyBS)
		    m_destroyBS.play(m_animCtrl, m_building.getTransform(), false);
		if (m_building.m_specialBuildingType == Building.eSpecialBuildingType.Hq)
		    BattleController.instance.onHqDestroyed();
        // endDestroy runs after a sixth of the destroy duration (3 s gives 0.5 s), or with zero
        // delay when no destroy state exists.
        CWInvoke(endDestroy, m_destroyBS == null ? 0.0f : m_destroyBS.getDuration() / 6.0f);
        m_building.removeShadows();
        m_building.disableRenderers();
    }
	
	void onUpdateDestroyed()
	{
	}
	
	void onLeaveDestroyed()
	{
	}
	
	void endDestroy()
	{

        // Casting a null reference yields null, so a missing destroy state skips the explosion
        // decal.
        DestroyBuildingState destroyState = (DestroyBuildingState)m_destroyBS;
        if(destroyState != null && destroyState.m_explosionDecal != null)
        { 
            destroyState.playDestroy(m_building.getTransform());
        }
        m_building.removeShadows();
        // The HQ's game object stays active after destruction; all others are deactivated.
        if (m_building.m_specialBuildingType != Building.eSpecialBuildingType.Hq)
		    gameObject.SetActive(false);
	}
	
	void onEnterExplode()
	{
		
	}
	
	void onUpdateExplode()
	{
		
	}
	
	void onLeaveExplode()
	{
        
    }

	void onEnterEval()
	{

	}

	void onUpdateEval()
	{

	}

	void onLeaveEval()
	{

	}

    void onEnterUpgrading()
    {
       
    }

    // Onces HP back to initial we toggle renderers back on
    void onEnterRebuild()
    {
        if (m_building == null)
            return;

        // A building already at full HP needs no rebuild and goes straight to Initial.
        if (m_building.curHP == m_building.m_maxHP)
        {
            m_stateMachine.changeState(StateID.Initial);
            return;
        }
        
        m_building.setPopupAnimator("Hide now");
        // HP accrues from the current value at the reference rate; at 3333.33 HP/s a building goes
        // from 0 to 10000 HP in 3 s.
        m_rebuildHp = m_building.curHP;
        m_rebuildRate = m_refRebuldRate;

        // m_rebuildRate was already copied, so this division affects later rebuilds on all
        // buildings, not this one.
        if ((m_building.m_maxHP * m_refRebuldRate) <= 4)
            m_refRebuldRate = m_refRebuldRate / 3;

        // With max HP 1000 the threshold is 150; at 150 HP or more the building stays visible and
        // only its HP ramps up.
        float hpTicker = m_building.m_maxHP * 0.15f;
        if (m_building.curHP >= hpTicker)
            return;
        
        m_building.setEnableShadows(false);
        m_rebts = new List<Transform>();

        // Inactive children are fetched but skipped, so only objects that were visible are hidden
        // and later restored; the root and children named "decal" in any case stay on.
        var tss = GetComponentsInChildren<Transform>(true);
        foreach (Transform t in tss)
        {
            if (t == null) continue;
            if (t == transform) continue;
            if (!t.gameObject.activeSelf) continue;

            if (t.name.ToLower() != "decal")
            {
                m_rebts.Add(t);
                t.gameObject.SetActive(false);
            }
        }

        // Spawn destroy state decals
        if (m_destroyBS && m_destroyBS is DestroyBuildingState)
        {
            (m_destroyBS as DestroyBuildingState).playDestroy(m_building.transform);
        }
    }

    void onUpdateRebuild()
    {
        if (m_building == null)
            return;

        // wait for playfield initialzation. then update the hp
        if (!Playfield.instance.isPlayfieldReady()) return;

        m_rebuildHp += m_rebuildRate * Time.deltaTime;

        float hpTicker = m_building.m_maxHP * 0.15f;

        // The lower bound of curHP keeps HP from dropping here. Example: max 1000, start 100, rate
        // 3333.33, deltaTime 0.02 adds 66.67 to give 166.67, crossing the 150 threshold.
        m_building.curHP = Mathf.Clamp(m_rebuildHp, m_building.curHP, m_building.m_maxHP);

        // reenable rebuild object
        if (!m_rebuildDone && m_building.curHP >= hpTicker && m_rebts != null && m_rebts.Count>0)
        {
            m_rebuildDone = true;
            m_building.setEnableShadows(true);
            foreach (Transform t in m_rebts)
            {
                if (t != null)
                    t.gameObject.SetActive(true);
            }
            // remove destroy state decals
            if (m_destroyBS && m_destroyBS is DestroyBuildingState)
            {
                (m_destroyBS as DestroyBuildingState).removeDecal();
            }
        }


        // If rebuild comleted, unblock the update building so it would function properly
        if (m_building.curHP >= m_building.m_maxHP)
        {
            // Completion shows the popup again, returns to Initial, resets the sentinels and lets
            // the playfield check whether every rebuild has finished.
            m_building.setPopupAnimator("Show");
            m_stateMachine.changeState(StateID.Initial);
            m_rebuildHp = float.MaxValue;
            m_rebuildRate = float.MaxValue;
            Playfield.instance.checkAllRebuildComplete();
        }
    }

    void onLeaveRebuild()
    {

    }

    public bool isRebuilding()
    {
        // Reads the machine directly, so initStateMachine must have run through the first frame or
        // SetState.
        return m_stateMachine.currentState == StateID.Rebuilding;
    }

    /// <summary>
    /// initStateMachine passes these fields to addState, so they must be loaded before it runs.
    /// </summary>
    public override void loadStates()
	{
        m_idleBS = loadState<IdleBuildingState>();
        m_workBS = loadState<WorkBuildingState>();
        m_awakeBS = loadState<AwakeBuildingState>();
        m_sleepBS = loadState<SleepBuildingState>();
        m_destroyBS = loadState<DestroyBuildingState>();
        m_explodeBS = loadState<ExplodeBuildingState>();
        m_evalBS = loadState<EvalBuildingState>();
        m_freezedBS = loadState<FreezedBuildingState>();
        m_electroShockedBS = loadState<ElectroShockedBuildingState>(); 
    }
	
	void onKilled(Killable k)
	{
		m_stateMachine.changeState(StateID.Destroyed);
	}

	public void onTargetKilled()
	{
		// After the target dies the building returns to Idle, where the next update picks a new
		// target.
		m_stateMachine.changeState(StateID.Idle);
	}
	/// <summary>
	/// Left empty; all per-frame logic runs in CWLateUpdate.
	/// </summary>
	public override void CWUpdate()
	{
    }

    public override void CWLateUpdate()
	{
		// Once the building is dead the machine is no longer updated, so Destroyed relies on
		// invoked callbacks rather than updates.
		if (!m_building.isAlive)
			return;
		
		m_stateMachine.update();
    }
}
