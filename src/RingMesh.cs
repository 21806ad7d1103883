/*
 * create builds a GameObject under the parent, copies the shape settings, sets the material and
 * calls recalculateMesh once, so later field changes need another recalculateMesh call.
 * recalculateMesh reuses a single Mesh, clears it and refills it from point, which maps an angle
 * and radius into the plane chosen by m_axis. The meshRenderer property adds a MeshRenderer when
 * none is found.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flat ring, or an arc of one, built as a mesh: m_nSegments quads between m_radius and
/// m_radius + m_ringWidth from m_startAngle to m_endAngle (degrees), lying in the plane m_axis
/// names and lifted m_axisOffset along its normal. recalculateMesh rebuilds it after a change.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RingMesh : MonoBehaviour
{
    public enum Axis
    {
        XY,
        XZ,
        YZ,
    }

    public Axis m_axis = Axis.XZ;
    public float m_axisOffset = 0.0f;
    public float m_radius = 1.0f;
    public float m_ringWidth = 0.1f;
    public float m_startAngle = 0.0f;
    public float m_endAngle = 360.0f;
    public int m_nSegments = 64;

    Mesh m_mesh;

    public static RingMesh create(string name, Transform parent, Material material, float radius, float ringWidth, int nSegments, float startAngle, float endAngle, Axis axis)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        RingMesh ring = go.AddComponent<RingMesh>();
        ring.m_axis = axis;
        ring.m_radius = radius;
        ring.m_ringWidth = ringWidth;
        ring.m_nSegments = nSegments;
        ring.m_startAngle = startAngle;
        ring.m_endAngle = endAngle;
        ring.setMaterial(material);
        ring.recalculateMesh();
        return ring;
    }

    MeshRenderer meshRenderer
    {
        get
        {
            MeshRenderer r = GetComponent<MeshRenderer>();
            return r != null ? r : gameObject.AddComponent<MeshRenderer>();
        }
    }

    public void setMaterial(Material material)
    {
        meshRenderer.sharedMaterial = material;
    }

    public void setVisible(bool visible)
    {
        meshRenderer.enabled = visible;
    }

    /// <summary>
    /// Angle 0 lies along the second in-plane axis (v = cos), and angles turn toward the first (u =
    /// sin); e.g. in XZ, 90° at radius 2 gives (2, m_axisOffset, 0).
    /// </summary>
    Vector3 point(float angleDeg, float radius)
    {
        float a = angleDeg * Mathf.Deg2Rad;
        float u = Mathf.Sin(a) * radius;
        float v = Mathf.Cos(a) * radius;
        switch (m_axis)
        {
            case Axis.XY: return new Vector3(u, v, m_axisOffset);
            case Axis.YZ: return new Vector3(m_axisOffset, u, v);
            default: return new Vector3(u, m_axisOffset, v);
        }
    }

    public void recalculateMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        if (m_mesh == null)
        {
            m_mesh = new Mesh();
            m_mesh.name = "Ring Mesh";
        }
        m_mesh.Clear();

        // The clamps keep the mesh valid: there is at least one segment, and a negative radius or
        // width becomes 0, so a zero width yields a flat strip with no area.
        int segments = Mathf.Max(1, m_nSegments);
        float inner = Mathf.Max(0f, m_radius);
        float outer = inner + Mathf.Max(0f, m_ringWidth);
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();
        // There are segments + 1 columns, each with an inner and an outer vertex; the first and
        // last columns are separate vertices, so a full 360° ring has a seam where UV u runs from
        // 1 back to 0.
        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            float angle = Mathf.Lerp(m_startAngle, m_endAngle, t);
            vertices.Add(point(angle, inner));
            vertices.Add(point(angle, outer));
            uv.Add(new Vector2(t, 0f));
            uv.Add(new Vector2(t, 1f));
            // Column i keeps its inner vertex at 2i and its outer at 2i+1, and each column after
            // the first joins the previous one with two triangles; e.g. i = 1 adds (0,1,2) and
            // (1,3,2).
            if (i > 0)
            {
                int b = i * 2;
                triangles.Add(b - 2); triangles.Add(b - 1); triangles.Add(b);
                triangles.Add(b - 1); triangles.Add(b + 1); triangles.Add(b);
            }
        }
        m_mesh.SetVertices(vertices);
        m_mesh.SetUVs(0, uv);
        m_mesh.SetTriangles(triangles, 0);
        m_mesh.RecalculateNormals();
        filter.sharedMesh = m_mesh;
    }
}
