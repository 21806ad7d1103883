/*
 * Stuns a killable for an EMP hit and, when it is a building, shows an effect sized to its
 * footprint. The first activation while disabled enables the component and attaches the effect.
 * Every activation stuns again and schedules finish, which destroys the effect.
 */
using UnityEngine;

public class EMPKillableOp : KillableOperator {

	GameObject m_fx;

	public override void activate(float duration = 0) {
		base.activate(duration);
		m_killable.stun(duration);
		if (this.enabled == false) {
			base.enabled = true;
			m_readyToUpdate = true;
			m_fx = createBuildingFX();
			if (m_fx != null) {
				m_fx.transform.position = Vector3.zero;
				m_fx.transform.SetParent(m_killable.transform, false);
			}
		}
		setCWInvokeHighestTime(finish, duration);
	}

	private void finish() {
		deactivate(null);
	}

	private GameObject createBuildingFX() {
		Building building = (Building)m_killable;
		if (building == null) {
			return null;
		}
		PlayfieldObstacle po = building.m_playfieldObstacle;
		if (po == null) {
			return null;
		}
		// Cell width is clamped so only the suffixes 3, 4 and 5 are requested; a width of 7 picks
		// 5.
		int size = Mathf.Clamp(po.m_cellWidth, 3, 5);		
		return Singleton<CWFactory>.instance.create("T_EMP_mkdmg_" + size);
	}

	public override void deactivate(Killable k) {
		if (m_fx != null) {
			Destroy(m_fx);
			m_fx = null;
		}
		base.enabled = false;
	}

	public override void CWUpdate() {
	}

	public override void CWLateUpdate() {
	}
}
