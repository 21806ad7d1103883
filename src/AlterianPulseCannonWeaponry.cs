/*
 * Fires one pulse-cannon projectile from startPos to the ground point under targetPos, plays a hit
 * sound when it lands and kills the weaponry two seconds later. factoryInit makes a per-level
 * clone of the assigned projectile, loads its sheet parameters and parks it inactive under this
 * object. activate then instantiates each shot from that configured clone.
 */
using UnityEngine;

public class AlterianPulseCannonWeaponry : Weaponry {
	public Projectile m_AlterianPulseCannon = null;
	
	private Projectile m_rocket = null;
	
	public AlterianPulseCannonWeaponry() : base() {
	}
	
	public override string getFxDir() {
		return "A_Pulse_cannon";
	}
	
	public override void activate() {
		base.activate();
		// Cleared right after base activation, because the rest is driven by the projectile's hit
		// callback rather than by per-frame updates.
		m_isActive = false;	
		PlayfieldCameraController camController = BasicSingleton<PlayfieldCameraController>.instance;
		m_rocket = Object.Instantiate(m_AlterianPulseCannon) as Projectile;
		// targetPos is a 2D ground coordinate whose y maps to world z; the shot aims at height 0.
		Vector3 tgt = new Vector3(targetPos.x, 0f, targetPos.y);
		
		transform.position = tgt;
		m_rocket.m_initialSpeed = m_rocket.m_speed;
		m_rocket.initialize(startPos, tgt);
		
		m_rocket.m_onHit += onProjectileHit;

        Singleton<StoryController>.instance.onPulseCannonShot();
	}
	
	private void onProjectileHit() {
		
		CWUtil.playSoundGroup(typeName+"/hit", 0f, transform);
		CWInvoke(kill, 2f);
	}
	
	public override void CWUpdate() {
	}
	
	public override void CWLateUpdate() {
		
	}
	
	public override void kill() {
		base.kill();
		if (m_rocket != null) {
			// Unhooked so a projectile that outlives this weaponry does not call back into it.
			m_rocket.m_onHit -= onProjectileHit;
		}
	}
	
	public override void factoryInit(int level) {
		m_level = level;
		// Replaces the prefab reference with a private copy, so sheet values loaded for this level
		// do not change the shared prefab.
		m_AlterianPulseCannon = Object.Instantiate(m_AlterianPulseCannon) as Projectile;

		SheetLoadable.loadParamsFromSheet(m_AlterianPulseCannon.gameObject, m_level, typeName);
		
		m_AlterianPulseCannon.gameObject.SetActive(false);
		m_AlterianPulseCannon.transform.SetParent(transform, false);
		
		m_AlterianPulseCannon.lateAwake();
		
		m_AlterianPulseCannon.m_friendlyFire = m_friendlyFire;
	}
}
