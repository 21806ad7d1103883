/*
 * Keeps one scene-wide instance that places ground decals through the inherited mesh collector
 * calls, and caches one prepared mesh per terrain type and cell width. The cell-width overload
 * builds a mesh the first time it is needed. It asks the factory for an object named from the
 * current terrain and width, takes that object's mesh and material, bakes the object's transform
 * into the vertices, and then destroys the object. Later calls reuse the cached mesh and pass only
 * a TRS matrix to add_mesh. cleanup empties the cache and then calls clear.
 */
using System;
using UnityEngine;

public class DecalManager : MeshCollector
{
    public static DecalManager instance = null;

    /// <summary>
    /// Indexed by m_type * 4 + (cell_width - 2), so the 24 slots cover m_type values 0 through 5
    /// with four widths each.
    /// </summary>
    Mesh[] decal_mesh_list = new Mesh[4 * 6];

    public DecalManager() : base() { }

    public override void Awake()
    {
        base.Awake();

        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void initialize()
    {
    }

    public void cleanup()
    {
        for (int i = 0; i < decal_mesh_list.Length; ++i)
            decal_mesh_list[i] = null;

        clear();
    }

	public bool show_decal(MeshCollectorItem m, Vector3 pos, Quaternion rot, Vector3 scale)
	{
		return show_mesh(m, pos, rot, scale);
	}

	public bool hide_decal(MeshCollectorItem m)
	{
		return hide_mesh(m);
	}

    /// <summary>
    /// Sets the given material on this object's own MeshRenderer, so the material passed last is
    /// the one assigned there.
    /// </summary>
    public MeshCollectorItem add_decal(Vector3 position, Quaternion rotation, Vector3 scale, Mesh mesh, Material mat)
    {
        GetComponent<MeshRenderer>().material = mat;
        return add_mesh(Matrix4x4.TRS(position, rotation, scale), mesh);
    }

    public MeshCollectorItem add_decal(Vector3 position, Quaternion rotation, Vector3 scale, int cell_width)
    {
        // Only widths 2 to 5 have slots, and any other width returns null without adding anything.
        if (cell_width < 2 || cell_width > 5)
            return null;

        // For example, an m_type value of 2 with width 3 gives 2 * 4 + 1 = 9.
        int mesh_idx = ((int)BasicSingleton<CWTerrain>.instance.m_type * 4) + (cell_width - 2);
        if (decal_mesh_list[mesh_idx] == null)
        {
            string mesh_name = get_mesh_name(cell_width);

            GameObject mgo = Singleton<CWFactory>.instance.create(mesh_name);
            decal_mesh_list[mesh_idx] = mgo.GetComponent<MeshFilter>().mesh;
            GetComponent<MeshRenderer>().material = mgo.GetComponent<MeshRenderer>().material;

            // Bakes the spawned object's world position, rotation and scale into the cached
            // vertices, so the offset still applies after the object is destroyed.
            Matrix4x4 m = Matrix4x4.TRS(mgo.transform.position, mgo.transform.rotation, mgo.transform.lossyScale);
            Mesh decal_mesh = decal_mesh_list[mesh_idx];
            var meshVertices = new Vector3[decal_mesh.vertexCount];
            for (int i = 0; i < decal_mesh.vertexCount; ++i)
            {
                Vector3 v = decal_mesh.vertices[i];
                meshVertices[i] = m.MultiplyPoint3x4(v);
            }
            decal_mesh.vertices = meshVertices;

            // The mesh and material have already been taken, so the spawned object is no longer
            // needed.
            UnityEngine.Object.Destroy(mgo);
        }

        return add_mesh(Matrix4x4.TRS(position, rotation, scale), decal_mesh_list[mesh_idx]);
    }

    public void remove_decal(ref MeshCollectorItem decal)
    {
        remove_mesh(ref decal);
    }


    /// <summary>
    /// For example, Ice with width 4 gives "frozen_4x4". An unlisted terrain type adds no prefix,
    /// and an unlisted width falls back to "2x2".
    /// </summary>
    public string get_mesh_name(int cell_width)
    {
        string res = string.Empty;

        switch (BasicSingleton<CWTerrain>.instance.m_type)
        {
            case CWTerrain.Type.Asteroid:
                res = "asteroid_";
                break;
            case CWTerrain.Type.Mars:
                res = "desert_";
                break;
            case CWTerrain.Type.Jungle:
                res = "jungle_";
                break;
            case CWTerrain.Type.Ice:
                res = "frozen_";
                break;
        }

        switch (cell_width)
        {
            case 2:
                res += "2x2";
                break;
            case 3:
                res += "3x3";
                break;
            case 4:
                res += "4x4";
                break;
            case 5:
                res += "5x5";
                break;
            default:
                res += "2x2";
                break;
        }

        return res;
    }

}
