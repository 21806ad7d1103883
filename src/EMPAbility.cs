/*
 * Launches an EMP projectile at the target point. On impact it applies an EMPKillableOp to each
 * killable building within m_EMPRange, starts electric timed damage on units in range, and
 * schedules its own kill after m_EMPActiveTime. base.activate runs in the hit callback, so the
 * weaponry's own activation starts on impact rather than at launch.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchInput;


public class EMPAbility : Weaponry, ISheetLoadable {
	public Projectile m_projectile = null;
	[LoadFromSheet("EMP Active Time")]
	public float m_EMPActiveTime = 10.0f;
	public float m_EMPRange = 30.0f;
	
	public EMPAbility() : base() {
	}
	
	public override string getFxDir() {
		return PrefabSingleton<CWPlayer>.instance.m_playerProfile.race == Race.RACE1 ? "A_Hacking" : "T_EMP";
	}
	
	public bool IsInRange(Vector2 position) {
		// Comparing squared values avoids a square root, and a point exactly on the edge counts as
		// outside. Example: range 30 gives 900, so an offset of (18,24), whose squared length is
		// 900, is out.
		if ((targetPos - position).sqrMagnitude < m_EMPRange*m_EMPRange) {
			return true;
		}
		return false;
	}

	public override float getDuration() {
		return m_EMPActiveTime;
	}
	
	public override void initialize() {
		base.initialize();
	}
	
	public override void activate() {
		PlayfieldCameraController camController = BasicSingleton<PlayfieldCameraController>.instance;
		
		// With no projectile assigned, nothing is launched and onProjectileHit never runs, so no
		// effect or kill is scheduled.
		if (m_projectile != null) {
			Projectile rocket = Object.Instantiate(m_projectile) as Projectile;
			Vector3 tgt = new Vector3(targetPos.x, 0f, targetPos.y);
			
			transform.position = tgt;
			rocket.initialize(startPos, tgt);
			
			rocket.m_onHit += onProjectileHit;
			rocket.m_delayedDestroyTime = m_EMPActiveTime;
		}
	}

    private void onProjectileHit()
    {
		base.activate();
		
		// Buildings are looked up on the grid and units by radius; the same list variable is
		// reused for both.
		List<Killable> buildings = BasicSingleton<Playfield>.instance.findKillableBuildingsInRadiusByGrid(targetPos, m_EMPRange);
		foreach(Killable k in buildings) {
			activateOperator<EMPKillableOp>(k, m_EMPActiveTime);
		}
	
		buildings = PrefabSingleton<BattleController>.instance.findKillableUnitsInRadius(targetPos, m_EMPRange);
		foreach(Killable k in buildings) {
			k.startTimedDamage(Projectile.ImpactType.Electric, m_EMPActiveTime, 0f, true);
		}
		CWInvoke(kill, m_EMPActiveTime);

		CWUtil.playSoundGroup(typeName+"/hit", 0f, transform);
    }

	public override void CWLateUpdate() {
	}
	
	public override void OnDrawGizmos() {
		base.OnDrawGizmos();
		Gizmos.color = new Color(1f, 1f, 0f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_EMPRange, 64);
	}
}
