// Stand-in for Unity's Mesh and MeshFilter: headless; keep vertex, uv, colour and triangle arrays and their bounds; upload and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // Arrays are copied in and out as Unity does, so a memberwise copy shares nothing that can change.
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Color[] m_colors = new Color[0];
        int[] m_triangles = new int[0];

        public Mesh() { name = ""; }

        internal Mesh Copy(string newName)
        {
            var m = (Mesh)MemberwiseClone();
            m.name = newName;
            return m;
        }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_colors.Clone(); set => m_colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        /// <summary>
        /// The stub stores any triangle indices as given, unlike Unity, which rejects an array
        /// whose indices point past the vertices and logs an error.
        /// </summary>
        public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = value == null ? new int[0] : (int[])value.Clone(); }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// Only channel 0 is kept in this stub, unlike Unity, which stores the other uv channels
        /// too; a list for any other channel is dropped.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); }
        public void SetColors(List<Color> c) => colors = c.ToArray();
        /// <summary>
        /// The submesh argument is ignored in this stub, unlike Unity, which sets the triangles of
        /// that submesh only; here the whole triangle array is replaced.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();

        public void Clear()
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0]; m_colors = new Color[0]; m_triangles = new int[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                var f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }

        public void MarkDynamic() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_shared;
        [System.NonSerialized] bool m_owned;

        public Mesh sharedMesh { get => m_shared; set { m_shared = value; m_owned = false; } }

        // As in Unity, reading mesh the first time gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_shared != null && !m_owned) { m_shared = m_shared.Copy(m_shared.name + " Instance"); m_owned = true; }
                return m_shared;
            }
            set { m_shared = value; m_owned = value != null; }
        }
    }
}
