/*
 * Runs a rage effect around the target point for m_rageActiveTime seconds. Activation adds the
 * instance to a static list of active rages and makes sure every active unit, in range or not,
 * carries a RageUnitOp. IsInRageRange lets other code ask whether a ground point lies inside any
 * active rage circle. kill removes the instance from the list and cancels the timed kill.
 */
using UnityEngine;
using System.Collections.Generic;

public class RageWeaponry : Weaponry, ISheetLoadable {
	[LoadFromSheet("Rage Active Time")]
	public float m_rageActiveTime = 10.0f;
	public float m_rageRange = 30.0f;
	public static List<RageWeaponry> activeRageWeaponries = new List<RageWeaponry>();

	public RageWeaponry() : base() {
	}
	
	public static bool IsInRageRange(Vector2 position) {
		// Returns true on the first matching rage; with an empty list it returns false.
		for (int i= 0; i < activeRageWeaponries.Count; ++i) {
			if (activeRageWeaponries[i].IsInRange(position)){	
				return true;
			}
		}
		return false;
	}

	public bool IsInRange(Vector2 position) {
		// Squared distance compare: range 30 covers points closer than 30 units, with the edge
		// itself excluded.
		if ((targetPos - position).sqrMagnitude < m_rageRange*m_rageRange) {
			return true;
		}
		return false;
	}

	public override string getFxDir() {
		return "T_rage";
	}
	
	
	public override void initialize() {
		base.initialize();
	}
	
	public override void activate() {
		base.activate();
		activeRageWeaponries.Add(this);

		// Ops go onto all active units; range is only checked through IsInRageRange.
		foreach(Unit unit in PrefabSingleton<BattleController>.instance.activeUnits) {
			RageUnitOp op = unit.gameObject.GetComponent<RageUnitOp>();
			if (op == null) {
				op = unit.gameObject.AddComponent<RageUnitOp>();
			}
		}
		
		CWInvoke(kill, m_rageActiveTime);
	}
	
	public override float getDuration() {
		return m_rageActiveTime;
	}	
	
	public override void CWLateUpdate() {
	}	
	
	public override void kill() {
		activeRageWeaponries.Remove(this);
		CWCancelInvoke(kill);
		base.kill();
	}

	public override void OnDrawGizmos() {
		base.OnDrawGizmos();
		Gizmos.color = new Color(1f, 1f, 0f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_rageRange, 64);
	}
}
