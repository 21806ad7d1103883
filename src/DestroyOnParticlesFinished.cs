/*
 * Each frame, once the ParticleSystem on this GameObject is no longer alive, destroys the
 * GameObject, or only deactivates it when m_disableOnly is set.
 */
using UnityEngine;

public class DestroyOnParticlesFinished : MonoBehaviour
{
    ParticleSystem m_particles;

    public bool m_disableOnly;

    void Awake()
    {
        this.useGUILayout = false;
        m_particles = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        if (!m_particles.IsAlive())
        {
            if (!m_disableOnly)
            {
                Destroy(gameObject);
            }
            if (m_disableOnly)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
