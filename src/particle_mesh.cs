using UnityEngine;

/// <summary>
/// One camera-facing quad of a particle_mesh. pos is the world anchor; offset moves the quad's
/// corner in camera space (x right, y up, z toward the camera's forward) and size is half its
/// width and height, so the quad spans offset to offset + 2 * size. uv is the texture rectangle
/// (xMin, yMin, xMax, yMax).
/// </summary>
public class particle_vertex
{
	public Vector3 pos;
	public Vector3 offset;
	public Vector2 size;
	public Vector4 uv;
	public Color color = Color.white;

	public void reset()
	{
		pos = Vector3.zero;
		offset = Vector3.zero;
		size = Vector2.zero;
		uv = new Vector4(0f, 0f, 1f, 1f);
		color = Color.white;
	}
}

/// <summary>
/// Draws many billboard quads in one mesh. A subclass refills the particles each frame: it sets
/// particle_count to 0, takes particles with add_particle and then calls base.Update, which turns
/// them toward _camera (or the main camera) and rebuilds the mesh.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class particle_mesh : MonoBehaviour
{
	public int particle_count = 0;
	public Camera _camera;
	public int max_elem_count = 0;

	particle_vertex[] m_particles = new particle_vertex[0];
	Mesh m_mesh;

	public virtual void Awake()
	{
		m_mesh = create_mesh(gameObject, "particle_mesh");
	}

	/// <summary>
	/// Gives the object a MeshFilter and a MeshRenderer where it lacks them, and the filter a new
	/// dynamic mesh of the name.
	/// </summary>
	public static Mesh create_mesh(GameObject go, string name)
	{
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if (mf == null)
			mf = go.AddComponent<MeshFilter>();
		if (go.GetComponent<MeshRenderer>() == null)
			go.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.MarkDynamic();
		mf.sharedMesh = mesh;
		return mesh;
	}

	/// <summary>
	/// Fills the mesh with quads: four vertices each, in order around the quad, with their uvs
	/// and colors.
	/// </summary>
	public static void set_quads(Mesh mesh, Vector3[] vertices, Vector2[] uvs, Color[] colors)
	{
		int[] triangles = new int[vertices.Length / 4 * 6];
		for (int v = 0, t = 0; t < triangles.Length; v += 4, t += 6)
		{
			triangles[t] = v;
			triangles[t + 1] = v + 1;
			triangles[t + 2] = v + 2;
			triangles[t + 3] = v;
			triangles[t + 4] = v + 2;
			triangles[t + 5] = v + 3;
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.colors = colors;
		mesh.triangles = triangles;
	}

	/// <summary>
	/// Grows (or shrinks) the particle pool; particles already taken keep their values.
	/// </summary>
	public void set_max_elem_count(int count)
	{
		count = Mathf.Max(0, count);
		particle_vertex[] particles = new particle_vertex[count];
		for (int i = 0; i < count; i++)
			particles[i] = i < m_particles.Length ? m_particles[i] : new particle_vertex();
		m_particles = particles;
		max_elem_count = count;
		particle_count = Mathf.Min(particle_count, count);
	}

	public particle_vertex add_particle()
	{
		if (particle_count >= max_elem_count)
			set_max_elem_count(Mathf.Max(4, max_elem_count * 2));
		particle_vertex p = m_particles[particle_count++];
		p.reset();
		return p;
	}

	public virtual void Update()
	{
		if (m_mesh == null)
			return;

		Camera cam = _camera != null ? _camera : Camera.main;
		Vector3 right = Vector3.right, up = Vector3.up, forward = Vector3.forward;
		if (cam != null)
		{
			right = cam.transform.right;
			up = cam.transform.up;
			forward = cam.transform.forward;
		}
		Matrix4x4 toLocal = transform.worldToLocalMatrix;

		int n = particle_count;
		Vector3[] vertices = new Vector3[n * 4];
		Vector2[] uvs = new Vector2[n * 4];
		Color[] colors = new Color[n * 4];
		for (int i = 0; i < n; i++)
		{
			particle_vertex p = m_particles[i];
			Vector3 origin = p.pos + right * p.offset.x + up * p.offset.y + forward * p.offset.z;
			Vector3 w = right * (2f * p.size.x);
			Vector3 h = up * (2f * p.size.y);
			int v = i * 4;
			vertices[v] = toLocal.MultiplyPoint3x4(origin);
			vertices[v + 1] = toLocal.MultiplyPoint3x4(origin + h);
			vertices[v + 2] = toLocal.MultiplyPoint3x4(origin + h + w);
			vertices[v + 3] = toLocal.MultiplyPoint3x4(origin + w);
			uvs[v] = new Vector2(p.uv.x, p.uv.y);
			uvs[v + 1] = new Vector2(p.uv.x, p.uv.w);
			uvs[v + 2] = new Vector2(p.uv.z, p.uv.w);
			uvs[v + 3] = new Vector2(p.uv.z, p.uv.y);
			colors[v] = colors[v + 1] = colors[v + 2] = colors[v + 3] = p.color;
		}
		set_quads(m_mesh, vertices, uvs, colors);
	}
}
