/*
 * Splits a carrier projectile into several projectiles once it nears a ground point. initialize
 * must run first: it stores the carrier, the carrier's owning weapon and the target point, and
 * moves this state onto the carrier. Each CWUpdate then measures the carrier's distance to the
 * target in the XZ plane. When it is close enough, playExplode plays this state's FX, spawns
 * m_numProjectiles child projectiles scattered around the target and kills the carrier.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Projectile/ExplodeProjectileState")]
public class ExplodeProjectileState : ProjectileState
{
	public Projectile m_explodeProjectile;
	public int m_numProjectiles;
	public float m_timeToExplode;
	public float m_minInitialSpeed;
	public float m_maxInitialSpeed = 15f;
    public float m_targetAreeDispersion;
    public float m_explosionDiff = 1f;
    public bool m_initialized;
    public GameObject m_vfxToDetach;
   
    Projectile m_carrier;
    private Vector3 m_expolodePos;
    Weapon m_weapon;

    Vector2 m_targetPos2d = new Vector2();
    float distFromTarget = Mathf.Infinity;
    

	public void initialize(Projectile carrier, Vector3 explodePos)
	{
        m_carrier = carrier;
		m_weapon = carrier.m_owner;
		m_expolodePos = explodePos;
        m_targetPos2d.Set( m_expolodePos.x, m_expolodePos.z);
        transform.position = carrier.transform.position;
        transform.rotation = carrier.transform.rotation;
        m_initialized = true;
    }

    public override void CWUpdate()
    {
        base.CWUpdate();
        // m_explosionDiff is compared with a squared distance, so the default 1 triggers within 1
        // unit and 4 would mean within 2.
        float sqrDistance = (m_targetPos2d - m_carrier.position).sqrMagnitude;
        if (m_initialized && sqrDistance <= m_explosionDiff)
        {
            playExplode();
        }
    }

    void playExplode()
	{
		Projectile carrierProjectile = GetComponent<Projectile>();
        if (m_explodeProjectile != null)
        {
            if (m_vfxToDetach != null && m_vfxToDetach.transform.parent != null)
            {
                m_vfxToDetach.transform.parent = null;
            }
            play(null,transform, false);
            for (int i = 0; i < m_numProjectiles; i++)
            {
                Projectile projectiled = Instantiate(m_explodeProjectile);
                if ( carrierProjectile != null && carrierProjectile.m_owner != null && carrierProjectile.m_owner.mountedOn != null)
                {
                    // Children take sheet parameters for the level and type of whatever the weapon
                    // is mounted on.
                    SheetLoadable.loadParamsFromSheet(projectiled.gameObject, carrierProjectile.m_owner.mountedOn.m_level, carrierProjectile.m_owner.mountedOn.typeName);
                }
                projectiled.m_initialSpeed = CWRandom.Range(m_minInitialSpeed, m_maxInitialSpeed);
                // Each child aims at a random point in a square around the target; with dispersion
                // 2 and a target at x 10, z 5, it aims within x 8 to 12 and z 3 to 7.
                Vector3 explosionPos = new Vector3(m_expolodePos.x + CWRandom.Range(-m_targetAreeDispersion, m_targetAreeDispersion),
                                                   m_expolodePos.y,
                                                   m_expolodePos.z + CWRandom.Range(-m_targetAreeDispersion, m_targetAreeDispersion)
                                                   );
                projectiled.initialize(transform, explosionPos, m_weapon);
            }
        }
        // The carrier is killed even when no child prefab is set.
        m_carrier.kill();
	}
    
   
}
