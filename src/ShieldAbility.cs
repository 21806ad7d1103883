/*
 * Marks a circular shielded area on the ground for m_ShieldActiveTime seconds. initialize places
 * it at the target and registers it in a static list. IsInShieldRange returns the first registered
 * shield whose circle contains a world point. The instance leaves the list when its object is
 * disabled, not in kill.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShieldAbility : Weaponry, ISheetLoadable {
	public static List<ShieldAbility> activeShieldAreas = new List<ShieldAbility>();
	[LoadFromSheet("Shield Active Time")]
	public float m_ShieldActiveTime = 10.0f;
	public float m_ShieldRange = 30.0f;
	public float m_DamageReductionPercentage = 60.0f;
	
	
	public ShieldAbility() : base() {
	}
	
	public override string getFxDir() {
		return "A_Shield";
	}
	
	public bool IsInRange(Vector3 position) {
		// World x and z are compared with the 2D target, so height is ignored.
		if ((targetPos - new Vector2(position.x,position.z)).sqrMagnitude < m_ShieldRange*m_ShieldRange) {
			return true;
		}
		return false;
	}
	
	public static ShieldAbility IsInShieldRange(Vector3 position) {
		for (int i= 0; i < activeShieldAreas.Count; ++i) {
			if (activeShieldAreas[i].IsInRange(position)) {
				// Where shields overlap, the earliest registered one is returned.
				return activeShieldAreas[i];
			}
		}
		return null;
	}

	public override void OnDisable() {
		base.OnDisable();
		activeShieldAreas.Remove(this);
	}
	
	public override void kill() {
		base.kill();
	}
	
	public override void initialize() {
		base.initialize();
		transform.position = new Vector3(targetPos.x, 0f, targetPos.y);
		onShieldCompleted();
	}
	
	public void onShieldCompleted() {
		activeShieldAreas.Add(this);
		CWInvoke(kill, m_ShieldActiveTime);
	}

	public override float getDuration() {
		return m_ShieldActiveTime;
	}	
	
	public override void CWLateUpdate() {
	}
}
