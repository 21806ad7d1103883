/*
 * Heals units in a circle around the target point by spreading m_healingHP over
 * m_healingActiveTime, ticking every 0.1 s from initialize. Each tick heals every unit in range by
 * the same slice and takes that slice once from a pool. The pool, not a clock, ends the effect,
 * and the object then destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchInput;

public class HealingAbility : Weaponry, ISheetLoadable {
	public static float m_healPerSec = 0;
	private float m_healPerPass;
	private float m_hpLeft;
	
	[LoadFromSheet("Healing HP")]
	public float m_healingHP = 1000f;
	public float m_healingActiveTime = 10.0f;
	public float m_healingRange = 30f;
    private float heal_tick = 0.1f;	

	private float m_time;
	private float m_timer;
	
	public HealingAbility() : base() {
	}
	
	public override string getFxDir() {
		return "T_Medkit";
	}
	
	public override void kill() {
		base.kill();
		CWDestroy();
	}
	
	public override void initialize() {
		base.initialize();
				
		CircleMesh cm = GetComponent<CircleMesh>();
		if (cm != null) {
			cm.m_radius = m_healingRange;
			cm.recalculateMesh();
			cm.visible = true;
		}
		
		transform.position = new Vector3(targetPos.x, 0.5f, targetPos.y);
		
		// Example: 1000 HP over 10 s gives 100 per second, or 10 per 0.1 s tick, so about 100
		// ticks. The field is static, so its value is shared by all instances.
		m_healPerSec = m_healingHP / m_healingActiveTime;
		m_hpLeft = m_healingHP;
		m_time = m_healingActiveTime;
		m_timer = GameController.time;
		// A delay of 0 makes the first tick run at once.
		CWInvokeRepeating(healUnits, 0f, heal_tick);
	}

	private void healUnits() {
		BattleController battleController = PrefabSingleton<BattleController>.instance;

        int numUnits = battleController.activeUnitCount;

        float hpToHeal = m_healPerSec * heal_tick;
        // The last tick is clamped to what remains, so the pool never goes below zero.
        if (m_hpLeft < hpToHeal)
        {
            hpToHeal = m_hpLeft;
        }

		List<Unit> units = PrefabSingleton<BattleController>.instance.findUnitsInRadius(targetPos, m_healingRange);
		for(int i=0; i<units.Count; ++i) {
			// Every unit in range gets the full slice, while the pool is charged once per tick
			// whether zero or many units are hit.
			units[i].heal( hpToHeal );
		}
		m_hpLeft -= hpToHeal;
        if (m_hpLeft <= 0f)
        {
			m_timer -= GameController.time;
	        CWCancelInvoke(healUnits);
	        kill();
        }
	}	

	public override float getDuration() {
		return m_healingActiveTime;
	}	
	
	public override void CWLateUpdate() {
	}	

	public override void OnDrawGizmos() {
		base.OnDrawGizmos();
		Gizmos.color = new Color(1f, 1f, 0f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_healingRange, 64);
	}
}
