/*
 * Places a homing beacon. initialize snaps the aim to a live, attackable building on the target
 * cell, and a projectile is fired there. On impact the flare registers with BattleController,
 * spawns a marker sized to the building (3 units otherwise) and lasts m_flareActiveTime seconds.
 * If the building dies, its m_onKilled event ends the flare early. kill unhooks that event,
 * cancels the pending timed kill and unregisters the flare, so every way out shares the same
 * cleanup.
 */
using UnityEngine;
using TouchInput;

public class FlareWeaponry : Weaponry, ISheetLoadable {
	public Building m_targetBuilding = null;

	[LoadFromSheet("Flare Active Time")]
	public float m_flareActiveTime = 15.0f;
	
	public FlareWeaponry() : base() {
	}

	public override string getFxDir() {
		return PrefabSingleton<CWPlayer>.instance.m_playerProfile.race == Race.RACE1 ? "A_Homing_beacon" : "T_Homing_beacon";
	}	
	
	public override void initialize() {
		base.initialize();
		m_targetBuilding = BasicSingleton<Playfield>.instance.findBuildingOnGrid(targetPos);
		// A dead or unattackable building is dropped and targetPos stays as picked; otherwise the
		// aim moves to the building's position.
		if (m_targetBuilding != null && (m_targetBuilding.isAlive == false || m_targetBuilding.m_attackable == false)) {
			m_targetBuilding = null;
		}
		else {
			if (m_targetBuilding != null) {
				targetPos = m_targetBuilding.position;
			}
		}
	}
	
	private void targetBuildingKilled(Killable k) {
		kill();
	}
	
	public override void activate() {
        Singleton<StoryController>.instance.onBeaconUsed();
		
		PlayfieldCameraController camController = BasicSingleton<PlayfieldCameraController>.instance;
		// The projectile prefab is picked by race: getFxDir's name plus a _projectile suffix.
		Projectile rocket = Singleton<CWFactory>.instance.create(getFxDir()+"_projectile").GetComponent<Projectile>();
		Vector3 tgt = new Vector3(targetPos.x, 0f, targetPos.y);
		
		transform.position = tgt;
		rocket.initialize(startPos, tgt);
		
		rocket.m_onHit += onProjectileHit;
	}
	
	private void onProjectileHit() {
		if (m_targetBuilding != null) {
			// The building may die while the projectile is in flight; the flare then stays on the
			// ground point with no kill hook.
			if (m_targetBuilding.isAlive) {
				m_targetBuilding.m_onKilled += targetBuildingKilled;
			} else {
				m_targetBuilding = null;
			}
		}		
		
		Transform tf = null;
		PrefabSingleton<BattleController>.instance.addFlare(this);
		m_vfx = Singleton<CWFactory>.instance.create(getFxDir()+"_fx");
		if (m_vfx != null) {
			tf = m_vfx.transform;
			float sz = 3f;
			if (m_targetBuilding != null && m_targetBuilding.isAlive) {
				// The marker scale follows the building's cell width, so it spans the building's
				// footprint.
				sz = m_targetBuilding.m_playfieldObstacle.m_cellWidth; 
			}
			tf.position = new Vector3(targetPos.x, 0f, targetPos.y);
			tf.localScale = new Vector3(sz, sz, sz);
		}
		
		CWUtil.playSoundGroup(typeName+"/hit", 0f, tf);
		CWInvoke(kill, m_flareActiveTime);
		// m_counter starts at the flare duration, matching the timed kill scheduled above.
		m_counter = this.getDuration();

		if (m_pb != null) {
			m_pb.setVisible(true);
		}
		
		m_isActive = true;
	}
	
	public override void kill() {
		if (m_targetBuilding != null) {
			m_targetBuilding.m_onKilled -= targetBuildingKilled;
		}
		
		// Needed because kill can come from the building dying before the timed kill fires.
		CWCancelInvoke(kill);
		base.kill();
		PrefabSingleton<BattleController>.instance.removeFlare(this);
		
	}
	
	public override float getDuration() { 
		return m_flareActiveTime;
	}
	
	public override void CWLateUpdate() {
	}	
}
