/*
 * Makes a killable invisible for a time. The first activation while it is visible swaps its
 * materials to m_material and hides it. Deactivate, from the timer or the killable's death,
 * restores visibility and the original materials.
 */
using UnityEngine;

public class InvisibilityUnitOp : KillableOperator {

	public Material m_material = null;

	public override void activate(float duration = 0) {
		base.activate(duration);
		if(m_killable.isVisible) {
			setMaterials();
			m_killable.isVisible = false;
			this.enabled = true;
			m_readyToUpdate = true;
		}
		// Every call reschedules finish, adding between 0 and 0.2 s of random delay to duration.
		setCWInvokeHighestTime(finish, duration + CWRandom.Range(0, 0.2f));
	}
	
	private void finish() {
		deactivate(null);
	}

	public override void deactivate (Killable k) {
		m_killable.isVisible = true;
		restoreMaterials();
		this.enabled = false;
	}

	private void setMaterials() {
		m_killable.setMaterial(m_material, false);
	}

	public void restoreMaterials() {
		m_killable.restoreOriginalMaterials();
	}

	public override void CWUpdate() {
	}

	public override void CWLateUpdate() {
	}
}
