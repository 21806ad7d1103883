using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tread marks behind a vehicle: while m_emit is set (the unit controller sets it every game
/// step) a mark is laid each m_segmentLength of ground covered; marks fade over m_lifeTime and
/// are drawn as flat quads into this object's mesh. m_emit is cleared after each frame.
/// </summary>
[AddComponentMenu("CW/Skid Mark")]
public class SkidMark : MonoBehaviour
{
	public bool m_emit;
	public float m_segmentLength = 0.5f;
	public float m_width = 0.3f;
	public float m_lifeTime = 4f;
	public int m_maxMarks = 64;
	public Color m_color = new Color(0f, 0f, 0f, 0.5f);

	class Mark
	{
		public Vector3 m_from;
		public Vector3 m_to;
		public float m_age;
	}

	List<Mark> m_marks = new List<Mark>();
	Vector3 m_lastPos;
	bool m_hasLast;
	Mesh m_mesh;

	void Awake()
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf != null)
		{
			m_mesh = new Mesh();
			m_mesh.name = "SkidMarks";
			mf.sharedMesh = m_mesh;
		}
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		for (int i = m_marks.Count - 1; i >= 0; i--)
		{
			m_marks[i].m_age += dt;
			if (m_marks[i].m_age >= m_lifeTime)
				m_marks.RemoveAt(i);
		}

		Vector3 pos = transform.position;
		pos.y = 0.02f;
		if (m_emit)
		{
			if (!m_hasLast)
			{
				m_lastPos = pos;
				m_hasLast = true;
			}
			else if ((pos - m_lastPos).sqrMagnitude >= m_segmentLength * m_segmentLength)
			{
				m_marks.Add(new Mark { m_from = m_lastPos, m_to = pos });
				if (m_marks.Count > m_maxMarks)
					m_marks.RemoveAt(0);
				m_lastPos = pos;
			}
		}
		else
		{
			m_hasLast = false;
		}
		m_emit = false;
		rebuild();
	}

	void rebuild()
	{
		if (m_mesh == null)
			return;
		int n = m_marks.Count;
		Vector3[] vertices = new Vector3[n * 4];
		Color[] colors = new Color[n * 4];
		Vector2[] uv = new Vector2[n * 4];
		Matrix4x4 toLocal = transform.worldToLocalMatrix;
		for (int i = 0; i < n; i++)
		{
			Mark m = m_marks[i];
			Vector3 dir = m.m_to - m.m_from;
			Vector3 side = new Vector3(-dir.z, 0f, dir.x).normalized * (m_width * 0.5f);
			Color c = m_color;
			c.a *= 1f - m.m_age / m_lifeTime;
			int v = i * 4;
			vertices[v] = toLocal.MultiplyPoint3x4(m.m_from - side);
			vertices[v + 1] = toLocal.MultiplyPoint3x4(m.m_from + side);
			vertices[v + 2] = toLocal.MultiplyPoint3x4(m.m_to + side);
			vertices[v + 3] = toLocal.MultiplyPoint3x4(m.m_to - side);
			uv[v] = new Vector2(0f, 0f);
			uv[v + 1] = new Vector2(1f, 0f);
			uv[v + 2] = new Vector2(1f, 1f);
			uv[v + 3] = new Vector2(0f, 1f);
			colors[v] = colors[v + 1] = colors[v + 2] = colors[v + 3] = c;
		}
		particle_mesh.set_quads(m_mesh, vertices, uv, colors);
	}
}
