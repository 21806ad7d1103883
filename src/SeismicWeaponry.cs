/*
 * Drops a seismic projectile on the target point. On impact it moves to the landing spot, turns on
 * its effect children and plays a StateFX animation whose events drive the damage. The first event
 * deals m_firstDamage and the second m_secondDamage, each to buildings in a radius, and also to
 * units when friendly fire is set outside the tutorial. The third event ends the weapon. Awake
 * gathers the children to toggle and hooks onCastDamage to the StateFX before any activation.
 */
using UnityEngine;
using System.Collections.Generic;
using TouchInput;

public class SeismicWeaponry : Weaponry, ISheetLoadable {

	[LoadFromSheet("First Damage")]
	public float m_firstDamage = 70f;
	[LoadFromSheet("Second Damage")]
	public float m_secondDamage = 30f;
	public float m_firstDamageRadius = 10f;
	public float m_secondDamageRadius = 10f;
	public Projectile m_projectile = null;
	
	private Projectile m_projectileInst = null;
	private Vector3 m_target = new Vector3();
	
	private StateFX m_fx;
	List<GameObject> m_activateChildrenOnHit = new List<GameObject>();
	int m_damCnt = 0;
	
	public SeismicWeaponry() : base() {
	}
	
	
	public override void Awake() {
		base.Awake();
		for(int i=0; i<transform.childCount; ++i) {
			var tr = transform.GetChild(i);
			// Children holding a DynamicSoundGroupCreator are left as they are; every other child
			// stays hidden until impact.
			if (tr != null && tr.gameObject != null && tr.GetComponent<DarkTonic.MasterAudio.DynamicSoundGroupCreator>() == null) {
				m_activateChildrenOnHit.Add(tr.gameObject);
			}
		}
		
		foreach(var go in m_activateChildrenOnHit) {
			go.SetActive(false);
		}
		
		m_fx = GetComponent<StateFX>();
		// The StateFX lookup is used without a check, so this object needs a StateFX.
		m_fx.m_onAnimEvent += onCastDamage;
	}
	
	public override string getFxDir() {
		return "A_Seismic_disruptor";
	}
		
	public override void activate() {
		base.activate();
		startProjectile();
        Singleton<StoryController>.instance.onBeaconOrSeismicDeployed();
	}
	
	private void startProjectile() {
        Singleton<StoryController>.instance.onSeismicShot();

		var camController = BasicSingleton<PlayfieldCameraController>.instance;

		m_projectileInst = Object.Instantiate(m_projectile) as Projectile;
		m_target.Set(targetPos.x, 0f, targetPos.y);
		// Each shot's speed varies by up to 50 either way; a speed of 300 becomes something
		// between 250 and 350.
		m_projectileInst.m_speed += CWRandom.Range(-50f,50f);
		m_projectileInst.m_initialSpeed = m_projectileInst.m_speed;
		m_projectileInst.initialize(startPos, m_target);

		m_projectileInst.m_onHit += onProjectileHit;
	}

	private void onProjectileHit() {
		foreach(var go in m_activateChildrenOnHit) {
			go.SetActive(true);
		}

		// The effect is placed where the projectile actually is on impact, not at m_target.
		transform.position = m_projectileInst.transform.position;
		m_fx.play(GetComponent<Animation>(), transform, false);

		CWUtil.playSoundGroup(typeName+"/hit", 0f, transform);
	}
	
	public void onCastDamage(int num) {
		m_damCnt++;
		// Counts events: the first two deal damage, and the third only finishes the weapon.
		if (m_damCnt == 3)
		{ 
			onFinish();
			return;
		}
		
		// The damage amount follows the event count, while the radius follows the event's num
		// argument (0 picks the first radius, anything else the second).
		float dmg = m_damCnt == 1 ? m_firstDamage : m_secondDamage;
		
		List<Killable> buildings = BasicSingleton<Playfield>.instance.findKillableBuildingsInRadiusByGrid(targetPos, num == 0 ? m_firstDamageRadius : m_secondDamageRadius);
		foreach(Killable k in buildings) {
			k.onHit(dmg, 0f,
			        Projectile.ImpactType.LAST
			       );
		}

        // Units are hit only when friendly fire is set and the story is not in tutorial mode.
        if (m_friendlyFire && !Singleton<StoryController>.instance.isInTutorialMode())
		{
			buildings = PrefabSingleton<BattleController>.instance.findKillableUnitsInRadius(targetPos, num == 0 ? m_firstDamageRadius : m_secondDamageRadius);
			foreach(Killable k in buildings) {
				k.onHit(dmg, 0f,
				        Projectile.ImpactType.LAST
				       );
			}
		}
	}
	
	public void onFinish() {
		kill();
	}
	
	public override void CWUpdate() {
	}
	
	public override void CWLateUpdate() {
	}	
	
	/// <summary>
	/// Detaches only the two event handlers.
	/// </summary>
	public override void kill() {
		if (m_projectileInst != null) {
			m_projectileInst.m_onHit -= onProjectileHit;
		}
		if (m_fx != null) {
			m_fx.m_onAnimEvent -= onCastDamage;	
		}
	}
	
	public override void OnDrawGizmos() {
		base.OnDrawGizmos();
		Gizmos.color = new Color(1f, 1f, 0f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_firstDamageRadius, 64);
		Gizmos.color = new Color(1f, 1f, 0.5f, 1f);
		GizmosExtra.GizmosDrawCircle(new Vector3(targetPos.x, 0f, targetPos.y), Vector3.up, m_secondDamageRadius, 64);
	}
}
