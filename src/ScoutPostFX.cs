using UnityEngine;

/// <summary>
/// The look of the playfield camera while scouting: the effect blends in and out over m_fadeTime
/// seconds when switched, and switches itself off once faded out.
/// </summary>
public class ScoutPostFX : MonoBehaviour
{
    public Material m_material;
    public float m_fadeTime = 0.5f;

    private bool m_active;
    private float m_intensity;

    public void setActive(bool active)
    {
        m_active = active;
        if (active)
            enabled = true;
    }

    void Update()
    {
        float step = m_fadeTime > 0f ? Time.deltaTime / m_fadeTime : 1f;
        m_intensity = Mathf.MoveTowards(m_intensity, m_active ? 1f : 0f, step);
        if (m_material != null)
            m_material.SetFloat("_Intensity", m_intensity);
        if (!m_active && m_intensity <= 0f)
            enabled = false;
    }
}
