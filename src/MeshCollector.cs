using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Batches many placed copies of meshes into this object's single mesh, so they draw with one
/// renderer and one material. Each copy is a MeshCollectorItem handle that can be moved, hidden,
/// shown again or removed; the combined mesh is rebuilt at the end of a frame that changed it.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshCollector : MonoBehaviour
{
	public class MeshCollectorItem
	{
		public Mesh m_mesh;
		public Matrix4x4 m_matrix;
		public bool m_visible = true;
	}

	List<MeshCollectorItem> m_items = new List<MeshCollectorItem>();
	Mesh m_mesh;
	bool m_dirty;

	public MeshCollector()
	{
	}

	public virtual void Awake()
	{
		m_mesh = particle_mesh.create_mesh(gameObject, GetType().Name);
	}

	public int itemCount
	{
		get { return m_items.Count; }
	}

	public void clear()
	{
		m_items.Clear();
		m_dirty = true;
		rebuild();
	}

	public MeshCollectorItem add_mesh(Matrix4x4 matrix, Mesh mesh)
	{
		if (mesh == null)
			return null;
		MeshCollectorItem item = new MeshCollectorItem();
		item.m_mesh = mesh;
		item.m_matrix = matrix;
		m_items.Add(item);
		m_dirty = true;
		return item;
	}

	public void remove_mesh(ref MeshCollectorItem item)
	{
		if (item != null && m_items.Remove(item))
			m_dirty = true;
		item = null;
	}

	/// <summary>
	/// Places the copy anew and shows it; false for a handle this collector does not hold.
	/// </summary>
	public bool show_mesh(MeshCollectorItem item, Vector3 pos, Quaternion rot, Vector3 scale)
	{
		if (item == null || !m_items.Contains(item))
			return false;
		item.m_matrix = Matrix4x4.TRS(pos, rot, scale);
		item.m_visible = true;
		m_dirty = true;
		return true;
	}

	public bool hide_mesh(MeshCollectorItem item)
	{
		if (item == null || !m_items.Contains(item))
			return false;
		if (item.m_visible)
		{
			item.m_visible = false;
			m_dirty = true;
		}
		return true;
	}

	void LateUpdate()
	{
		if (m_dirty)
			rebuild();
	}

	void rebuild()
	{
		m_dirty = false;
		if (m_mesh == null)
			return;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> colors = new List<Color>();
		List<int> triangles = new List<int>();
		bool withColors = true;
		Matrix4x4 toLocal = transform.worldToLocalMatrix;
		foreach (MeshCollectorItem item in m_items)
		{
			if (!item.m_visible || item.m_mesh == null)
				continue;
			Matrix4x4 m = toLocal * item.m_matrix;
			Vector3[] v = item.m_mesh.vertices;
			Vector3[] n = item.m_mesh.normals;
			Vector2[] uv = item.m_mesh.uv;
			Color[] c = item.m_mesh.colors;
			int[] t = item.m_mesh.triangles;
			int first = vertices.Count;
			for (int i = 0; i < v.Length; i++)
			{
				vertices.Add(m.MultiplyPoint3x4(v[i]));
				normals.Add(i < n.Length ? m.MultiplyVector(n[i]).normalized : Vector3.up);
				uvs.Add(i < uv.Length ? uv[i] : Vector2.zero);
				colors.Add(i < c.Length ? c[i] : Color.white);
			}
			withColors &= c.Length == v.Length;
			for (int i = 0; i < t.Length; i++)
				triangles.Add(first + t[i]);
		}
		m_mesh.Clear();
		m_mesh.vertices = vertices.ToArray();
		m_mesh.normals = normals.ToArray();
		m_mesh.uv = uvs.ToArray();
		if (withColors && vertices.Count > 0)
			m_mesh.colors = colors.ToArray();
		m_mesh.triangles = triangles.ToArray();
	}
}
