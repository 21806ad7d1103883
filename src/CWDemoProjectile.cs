/*
 * Moves a projectile along the direction given by setDir at m_speed units per second. Once
 * m_lifeSpan seconds pass, it spawns the optional effect and destroys the object; a trigger
 * contact only spawns the effect.
 */
using UnityEngine;

public class CWDemoProjectile : MonoBehaviour {

    public float m_speed = 70.0f;
    public float m_lifeSpan = 3;
    public GameObject m_explosionFx;
    /// <summary>
    /// Stays zero until setDir is called, so an unaimed projectile never moves.
    /// </summary>
    private Vector3 m_dir = new Vector3(0, 0, 0);

    private bool m_destroyed = false;

    private float m_timeLeft;

    void Awake()
    {
        m_timeLeft = m_lifeSpan;
    }
    void Update()
    {
        if (m_destroyed)
            return;

        // With speed 70 and a 0.02 s step, a unit direction advances 1.4 units per frame, and a
        // longer direction vector moves proportionally farther.
        transform.position += m_dir * (m_speed * GameController.deltaTime);

        // remove when the lifespan is gone
        m_timeLeft -= GameController.deltaTime;
        if (m_timeLeft <= 0.0f)
        {
            destroy( true);
        }
    }
	void OnTriggerEnter(Collider coll)
	{
        if(!m_destroyed)
        {
    		explode();
        }
    }
    public void setDir(Vector3 dir)
    {
        m_dir = dir;
    }
    // starts the cleanup procedure for this object, either with or without the enemy explosion
    private void destroy( bool withExplosion = true)
    {
        if (m_destroyed)
            return;
        m_destroyed = true;

        if( withExplosion )
        {
            explode();
        }

        Destroy(gameObject);
    }

    private void explode()
    {
        // play the optional FX
        if (m_explosionFx != null)
        {
            Instantiate(m_explosionFx, transform.position, Quaternion.identity);
        }
    }

}
