/*
 * Makes units within range of the target invisible for m_InvisibilityActiveTime seconds by
 * attaching or reusing an InvisibilityUnitOp on each unit and activating it. The weaponry's own
 * kill runs on the same timer, scheduled in initialize.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvisibilityWeaponry : Weaponry, ISheetLoadable {
	public Material m_unitMaterial = null;

	[LoadFromSheet("Invisibility Active Time")]
	public float m_InvisibilityActiveTime = 10.0f;
	public float m_InvisibilityRange = 30.0f;
	
	public InvisibilityWeaponry() : base() {
	}
	
	public override string getFxDir() {
		return "A_Invisibility";
	}
	
	public override void kill() {
		// Cancels the pending timed kill, so an early kill does not run again later.
		CWCancelInvoke(kill);
		base.kill();
	}
	
	public override void initialize() {
		base.initialize();
		
		transform.position = new Vector3(targetPos.x, 0.5f, targetPos.y);
		CWInvoke(kill, m_InvisibilityActiveTime);
	}
	
	public override void activate() {
		base.activate();

		List<Unit> units = PrefabSingleton<BattleController>.instance.findUnitsInRadius(targetPos, m_InvisibilityRange);
		
		foreach(Unit unit in units) {
			// Reusing an existing op means a repeat cast refreshes the same component instead of
			// adding another.
			InvisibilityUnitOp op = unit.gameObject.GetComponent<InvisibilityUnitOp>();
			if (op == null) {
				op = unit.gameObject.AddComponent<InvisibilityUnitOp>();
				// Each new op gets its own copy of the material, so per-unit changes stay off the
				// shared asset.
				op.m_material = new Material(m_unitMaterial);
			}
			op.activate(m_InvisibilityActiveTime);
		}
    }

	public override float getDuration() {
		return m_InvisibilityActiveTime;
	}	
	
	public override void CWLateUpdate() {
	}	

	public override void OnDrawGizmos() {
		base.OnDrawGizmos();
		Gizmos.color = new Color(1f, 1f, 0f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_InvisibilityRange, 64);
	}
}
