/*
 * Keeps one scene-wide instance that adds and removes explosion decals through the inherited mesh
 * collector calls. Each decal is given as a mesh placed by a TRS matrix, and cleanup calls clear.
 */
using UnityEngine;

public class ExplosionDecalManager : MeshCollector
{
    public static ExplosionDecalManager instance = null;

    

    public ExplosionDecalManager() : base() { }

    public override void Awake()
    {
        base.Awake();

        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    

    public void cleanup()
    {
        clear();
    }

    public MeshCollectorItem add_decal(Vector3 position, Quaternion rotation, Vector3 scale, Mesh mesh, Material mat)
    {
        // Each add replaces the material on this object's MeshRenderer with the one passed in.
        GetComponent<MeshRenderer>().material = mat;
        return add_mesh(Matrix4x4.TRS(position, rotation, scale), mesh);
    }

    
    public void remove_decal(ref MeshCollectorItem decal)
    {
        remove_mesh(ref decal);
    }
}
