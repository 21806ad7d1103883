/*
 * Shows a flat arc-shaped wave using a RingMesh on the same object, added if missing. initialize
 * sets the material, width and arc and must come before setRadius, which changes the radius and
 * rebuilds the mesh.
 */
using UnityEngine;

public class WaveFX : MonoBehaviourExt 
{
    RingMesh m_mesh;
    public Material m_material;

    public void initialize(float width, float arcAngle, int resolution)
    {
        m_mesh = GetComponent<RingMesh>();
        if (m_mesh == null)
        {
            m_mesh = gameObject.AddComponent<RingMesh>();
        }

        //initialize the mesh
        m_mesh.setMaterial(m_material);
        m_mesh.m_ringWidth = width;
        m_mesh.m_axis = RingMesh.Axis.XZ;
        // Centers the arc on angle 0: an arc of 90 spans -45 to 45.
        m_mesh.m_startAngle = -arcAngle / 2;
        m_mesh.m_endAngle = arcAngle / 2;
    }

    public void setRadius(float radius)
    {
        m_mesh.m_radius = radius;
        m_mesh.recalculateMesh();
    }

    public void kill()
    {
    }
}
