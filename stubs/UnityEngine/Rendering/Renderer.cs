// Stand-in for Unity's Renderer family (MeshRenderer, SkinnedMeshRenderer, LineRenderer) and TextMesh: headless; keep materials (instanced on .material as Unity does), flags and positions; draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        // Replaced, never edited in place, so a memberwise copy of a renderer shares no later change.
        Material[] m_materials = new Material[0];
        // Materials this renderer instanced itself; a copy made by Instantiate starts with none.
        [System.NonSerialized] Material[] m_instances = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { var a = (Material[])m_materials.Clone(); if (a.Length == 0) a = new Material[1]; a[0] = value; m_materials = a; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // First read copies the shared material into this renderer's own instance; a material assigned here counts as its own.
        public Material material
        {
            get => m_materials.Length > 0 ? Own(0) : null;
            set { sharedMaterial = value; Adopt(value); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_materials.Length; i++) Own(i); return (Material[])m_materials.Clone(); }
            set { sharedMaterials = value; foreach (var m in m_materials) Adopt(m); }
        }

        Material Own(int i)
        {
            var m = m_materials[i];
            if (m == null || System.Array.IndexOf(m_instances, m) >= 0) return m;
            var inst = new Material(m) { name = m.name + " (Instance)" };
            var a = (Material[])m_materials.Clone(); a[i] = inst; m_materials = a;
            Adopt(inst);
            return inst;
        }

        void Adopt(Material m)
        {
            if (m == null || System.Array.IndexOf(m_instances, m) >= 0) return;
            var a = new Material[m_instances.Length + 1]; m_instances.CopyTo(a, 0); a[a.Length - 1] = m; m_instances = a;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];

        public int positionCount
        {
            get => m_positions.Length;
            set { var a = new Vector3[Mathf.Max(0, value)]; System.Array.Copy(m_positions, a, Mathf.Min(a.Length, m_positions.Length)); m_positions = a; }
        }
        public void SetPosition(int index, Vector3 position) { var a = (Vector3[])m_positions.Clone(); a[index] = position; m_positions = a; }
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }
}
