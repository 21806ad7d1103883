/*
 * Keeps a unit in rage while it stands inside a rage area. The first activate starts the unit's
 * rage and parents an effect to it. Deactivate stops rage and destroys the effect.
 */
using UnityEngine;

public class RageUnitOp : KillableOperator {

	Unit m_unit;

	GameObject m_unitFx;

	bool m_isActive;

	public override void Awake()
	{
		base.Awake();
		m_unit = m_killable as Unit;
		m_readyToUpdate = true;
	}

	public override void activate(float duration = 0)
	{

		base.activate(duration);		
		if (m_isActive == false) {
			m_isActive = true;

			m_unit.startRage();

			m_unitFx = Singleton<CWFactory>.instance.create("T_rage_stims");
			if (m_unitFx != null) {
				m_unitFx.transform.SetParent(m_unit.transform, false);
			}
					
		}
	}

	public override void deactivate(Killable k) {
		if (m_isActive == false) {
			return;
		}
		m_isActive = false;
		m_unit.stopRage();
		if (m_unitFx != null) {
			Destroy (m_unitFx);
		}

		base.enabled = false;
	}

	public override void CWUpdate() {
		// Polled every update: leaving the range deactivates, while staying in calls activate,
		// which does nothing once m_isActive is set.
		if (RageWeaponry.IsInRageRange(m_unit.position) == false) {
			deactivate(null);
		} else {
			activate();
		}
	}

	public override void CWLateUpdate() {
	}
}
