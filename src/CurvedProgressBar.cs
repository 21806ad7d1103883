/*
 * Shows progress as a ring-shaped arc mesh whose fill is driven through a per-instance copy of the
 * given material; create builds and initializes one in code.
 */
using UnityEngine;

public class CurvedProgressBar : MonoBehaviour {
    private RingMesh m_ringMesh;
    private Material m_materialInst;

    public Material m_material;

    public float m_radius = 20.0f;
	public float m_arc = 120.0f;
	public float m_thickness = 3.0f;
	public Color m_barColor = Color.white;
	public Color m_borderColor = Color.black;

	private float m_duration = -1.0f;

    public static CurvedProgressBar create(float radius, float arc, float thickness, Material material)
    {
        GameObject go = new GameObject();
        CurvedProgressBar pBar = go.AddComponent<CurvedProgressBar>();
        pBar.m_material = material;
        pBar.m_radius = radius;
        pBar.m_arc = arc;
        pBar.m_thickness = thickness;
        pBar.initialize();
        return pBar;
    }
	public void initialize()
	{
        // Copies the material so that color and progress changes affect only this bar.
        m_materialInst = new Material(m_material);
        m_materialInst.SetColor("_Color", m_barColor);
        m_materialInst.SetColor("_BorderColor", m_borderColor);
        m_ringMesh = RingMesh.create("CurvedPBarMesh", transform, m_materialInst, m_radius, m_thickness, 128, 0.0f, m_arc, RingMesh.Axis.XZ);
        // Centers the arc: with a 120 degree arc, the ring turns 75 degrees about up.
        m_ringMesh.transform.Rotate(Vector3.up, 135.0f - m_arc/2.0f);

	}
	public void setProgress(float time)
	{
        // Before initialize runs there is no material copy, so progress is ignored.
        if (m_materialInst != null)
        {
            m_materialInst.SetFloat("_Progress", time);
        }
	}
	public void setVisible(bool visible) {
        m_ringMesh.setVisible(visible);
	}
}
