/*
 * While active, fires m_maxPhoton torpedoes one at a time, m_timeBetweenTorpedos seconds apart.
 * The first aims at the target point; each later one aims at a random point within ±m_range on
 * both ground axes. After the last shot the weaponry deactivates and kills itself two seconds
 * later. factoryInit prepares a per-level clone of the torpedo prefab that every shot is
 * instantiated from.
 */
using UnityEngine;

public class PhotonWeaponry : Weaponry, ISheetLoadable {
	public int m_maxPhoton = 5;
    public float m_range = 30f;
    public float m_timeBetweenTorpedos = 1f;
    public Projectile m_photonWeaponryRocket = null;
	
	private int counter;

    private float m_timer;
	
	public PhotonWeaponry() : base() {
	}
	
	public override void Awake() {
		base.Awake();
	}
	
	public override string getFxDir() {
		return "T_Photon_torpedoes";
	}
	
	public override void initialize() {
		base.initialize();
		counter = m_maxPhoton;
	}
	
	public override void activate() {
		base.activate();
    }

    public override void CWUpdate() 
    {
        // Does nothing until base activation sets m_isActive.
        if (!m_isActive)
        {
            return;
        }
        m_timer -= GameController.deltaTime;

        // m_timer starts at its default 0, so the first torpedo leaves on the first active frame.
        if (m_timer < 0f)
        {
            PlayfieldCameraController camController = BasicSingleton<PlayfieldCameraController>.instance;

            Projectile rocket = Object.Instantiate(m_photonWeaponryRocket) as Projectile;
            // counter equals m_maxPhoton only before the first shot, so that shot is exact. With
            // range 30, later shots land in a 60x60 square around the target.
            Vector3 tgt = counter == m_maxPhoton ? new Vector3(targetPos.x, 0f, targetPos.y) : new Vector3(targetPos.x + CWRandom.Range(-m_range, m_range), 0f, targetPos.y + CWRandom.Range(-m_range, m_range));

            rocket.m_initialSpeed = rocket.m_speed;
            rocket.initialize(startPos, tgt);
            counter--;

            // With m_maxPhoton 5, the fifth shot brings counter to 0. A max of zero or less still
            // fires one shot before stopping.
            if (counter <= 0)
            {
                m_isActive = false;
                CWInvoke(kill, 2f);
            }
            else
            {
                m_timer = m_timeBetweenTorpedos;
            }
        }
    }
	
	public override void CWLateUpdate() {
		
	}

	public override void factoryInit(int level) {
		m_level = level;
		m_photonWeaponryRocket = Object.Instantiate(m_photonWeaponryRocket) as Projectile;
		
		SheetLoadable.loadParamsFromSheet(m_photonWeaponryRocket.gameObject, m_level, typeName);
		
		m_photonWeaponryRocket.gameObject.SetActive(false);
		m_photonWeaponryRocket.transform.SetParent(transform, false);
		
		m_photonWeaponryRocket.lateAwake();
	}
}
