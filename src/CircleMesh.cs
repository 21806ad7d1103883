/*
 * Builds a flat disc mesh in the XY plane as a triangle fan: one center vertex plus one rim vertex
 * per segment, with radius m_radius. Update runs every frame (also in edit mode) and rebuilds the
 * mesh whenever the radius or segment count differs from the last build or the mesh is gone. Awake
 * can detach any shared mesh first so each instance builds its own. The center gets UV m_uv1 and
 * every rim vertex gets m_uv2, so a texture varies only from center to edge.
 */
using UnityEngine;

/// <summary>
/// Draws a circle using a mesh.
/// </summary>
[AddComponentMenu("BELROREN/CircleMesh")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class CircleMesh : MonoBehaviour
{
    public int m_nSegments = 32;
    public float m_radius = 64f;

    /// <summary>
    /// Values used by the last rebuild; Update compares them with the public fields to spot edits.
    /// </summary>
    int m_curNSegments;

    float m_curRadius;

    Vector3[] m_vertices = new Vector3[0];

    Vector2[] m_uvs = new Vector2[0];

    int[] m_triangles = new int[0];

    public Mesh m_mesh;

    public Vector2 m_uv1 = new Vector2(0, 0);

    public Vector2 m_uv2 = new Vector2(0, 1);

    /// <summary>
    /// Set while recalculateMesh runs so a nested call returns at once.
    /// </summary>
    bool m_busy;

    /// <summary>
    /// When set, Awake drops the MeshFilter's shared mesh so this object builds a new Mesh instead
    /// of editing one that copies may share.
    /// </summary>
    public bool m_createNewMeshInAwake = true;

    public bool visible
    {
        get
        {
            MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
            return meshRenderer.enabled;
        }
        set { transform.GetComponent<MeshRenderer>().enabled = value; }
    }

    void Awake()
    {
        if (m_createNewMeshInAwake)
        {
            MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
            if (meshFilter)
            {
                meshFilter.sharedMesh = null;
            }
            m_mesh = null;
            recalculateMesh();
        }
    }

    public void recalculateMesh()
    {
        if (m_busy)
            return;
        m_busy = true;
        m_curRadius = m_radius;
        m_curNSegments = m_nSegments;
        // Fewer than three rim points enclose no area, so the count is raised to 3.
        if (m_nSegments <= 2)
        {
            Debug.LogWarning("Number of sections must be >2", gameObject);
            m_nSegments = 3;
        }

        m_vertices = new Vector3[m_nSegments + 1];
        m_uvs = new Vector2[m_nSegments + 1];
        m_triangles = new int[m_nSegments * 6];

        // Reuse the Mesh already on the MeshFilter, and create one only when neither field holds a
        // mesh.
        if (!m_mesh)
        {
            m_mesh = GetComponent<MeshFilter>().sharedMesh;
        }
        if (!m_mesh)
        {
            m_mesh = new Mesh();
            m_mesh.name = "CircleMesh";
            GetComponent<MeshFilter>().sharedMesh = m_mesh;
        }
        // Clearing first drops the old triangles, so assigning a shorter vertex array cannot leave
        // indices pointing past its end.
        m_mesh.Clear();

        m_vertices[0] = Vector3.zero;
        m_uvs[0] = m_uv1;
        // Rim points go clockwise from +Y; with 4 segments the step is 90, giving (0,r), (r,0),
        // (0,-r) and (-r,0).
        float deltaStep = 360f / m_nSegments;
        float curStep = 0f;

        Quaternion rotation = Quaternion.identity;

        for (int i = 1; i <= m_nSegments; i++)
        {
            rotation = Quaternion.AngleAxis(curStep, -Vector3.forward);
            m_vertices[i] = rotation * new Vector3(0, m_radius, 0);
            m_uvs[i] = m_uv2;

            // Each segment is a fan triangle from the center, vertex 0, to rim vertices i and i+1.
            m_triangles[(i - 1) * 3] = 0;
            m_triangles[(i - 1) * 3 + 1] = i;
            m_triangles[(i - 1) * 3 + 2] = i + 1;
            curStep += deltaStep;
        }
        // The last triangle would name vertex nSegments+1, which does not exist, so it closes onto
        // vertex 1; with 4 segments the triangles are (0,1,2), (0,2,3), (0,3,4) and (0,4,1).
        m_triangles[(m_nSegments - 1) * 3 + 2] = 1;

        m_mesh.vertices = m_vertices;
        m_mesh.uv = m_uvs;
        m_mesh.triangles = m_triangles;
        m_mesh.bounds = new Bounds(Vector3.zero, new Vector3(m_radius * 2, m_radius * 2, 0.1f));
        m_busy = false;
    }

    void Update()
    {
        if (m_radius != m_curRadius || m_nSegments != m_curNSegments || (m_mesh == null))
        {
            recalculateMesh();
        }
    }
}
