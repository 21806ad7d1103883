/*
 * Heals a unit over time using the hero's healing skill. Awake reads the skill's duration and
 * total HP from the battle's hero. Each update subtracts frame time and heals in proportion, until
 * the time runs out and the op deactivates itself.
 */
using UnityEngine;

public class HeroHealingUnitOp : KillableOperator {

	Unit m_unit;

	bool m_isActive;
	float m_timeLeft;
	float m_healPerSec;

	public override void Awake() {
		base.Awake();
		m_unit = m_killable as Unit;
		m_readyToUpdate = true;

		Unit hero = PrefabSingleton<BattleController>.instance.m_hero;
		// Without a hero or skill, m_timeLeft stays 0, so the first update ends the effect.
		if (hero != null) {
			AlterianHeroSkill skill = hero.GetComponent<AlterianHeroSkill>();
			if (skill != null) {
				m_timeLeft = skill.m_healingDuration;
				// Spreads the total over the duration: 200 HP over 4 s gives 50 HP per second.
				m_healPerSec = skill.m_HealingHP / skill.m_healingDuration;
			}
		}

	}

	public override void activate(float duration = 0) {
		base.activate(duration);
		if (m_isActive == false) {
			m_isActive = true;
		}
	}

	public override void deactivate(Killable k) {
		if (m_isActive == false) {
			return;
		}
		m_isActive = false;
		base.enabled = false;

	}

	public override void CWUpdate() {
		// m_timeLeft is set only in Awake, so a later activate does not refill it.
		m_timeLeft -= GameController.deltaTime;
		if (m_timeLeft <= 0.0f) {
			deactivate(null);
		} else {
			m_unit.heal(m_healPerSec * GameController.deltaTime);
		}
	}

	public override void CWLateUpdate() {
	}
}
