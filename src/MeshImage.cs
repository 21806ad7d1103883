using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;

[ExecuteInEditMode, AddComponentMenu("UI/MeshImage", 95)]
public class MeshImage : MonoBehaviour
{
    [Header("Explicit override MeshFilter and MeshRenderer components")]
    public Mesh m_sharedMesh;
    public Material[] m_materials;

    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;
    private CanvasRenderer m_canvasRenderer;

    private Mesh m_actualMesh;
    private Vector3[] m_savedVertices;
    private Vector2 m_savedBoundsSize;

    [Header("Common")]
    public bool m_preserveAspect = true;

    void Awake( )
    {
        m_meshFilter = GetComponent<MeshFilter>();
        m_meshRenderer = GetComponent<MeshRenderer>();
        m_canvasRenderer = GetComponent<CanvasRenderer>();
    }

    void LateUpdate( )
    {
        // we need them and their cached bounds
        if( ( m_meshFilter == null || m_meshRenderer == null ) && m_sharedMesh == null || m_canvasRenderer == null )
            return;

        if( m_actualMesh == null )
        {
            // A copy is made so that scaling never touches the shared asset.
            m_actualMesh = Instantiate( m_sharedMesh == null ? m_meshFilter.sharedMesh : m_sharedMesh );

            if( m_actualMesh != null && m_savedVertices == null )
            {
                // The original vertices are stored once, so every frame scales from the unscaled
                // shape instead of compounding.
                m_savedVertices = m_actualMesh.vertices;
                m_savedBoundsSize = m_actualMesh.bounds.size;
            }
        }

        // make a copy
        var vertices = m_savedVertices.Clone() as Vector3[];

        // x and y always are max for the right plane
        // z is always 0 (from our limited knowledge)
        Vector2 boundsSize = m_savedBoundsSize;

        // calculate
        Vector3 scale = Vector3.forward;
        RectTransform rt = transform as RectTransform;
        Rect rect = rt.rect;

        if( boundsSize.x != 0 && boundsSize.y != 0 && rect.width != 0 && rect.height != 0 )
        {
            scale.x = rect.width / boundsSize.x;
            scale.y = rect.height / boundsSize.y;

            // preserve aspect ratio
            if( m_preserveAspect )
            {
                var boundsAspect = boundsSize.x / boundsSize.y;
                var rectAspect = rect.width / rect.height;

                // match y
                if( rectAspect > boundsAspect )
                {
                    scale.x *= boundsAspect / rectAspect;
                }

                // match x
                else if( boundsAspect > rectAspect )
                {
                    scale.y *= rectAspect / boundsAspect;
                }
            }
        }

        for( int i = 0; i < vertices.Length; ++i )
        {
            vertices[i].Scale( scale );
        }

        // The bounds change after the vertices are set, but boundsSize comes from the bounds
        // of the original vertices, so the scaling is always computed from the unscaled shape.
        m_actualMesh.vertices = vertices;

        m_canvasRenderer.SetMesh( m_actualMesh );


        // Without explicit materials the mesh renderer's shared materials are used, which needs a
        // MeshRenderer.
        if( m_materials.Length == 0 && m_meshRenderer != null )
        {
            // set the shared materials
            var materials = m_meshRenderer.sharedMaterials;

            if( m_canvasRenderer.materialCount != materials.Length )
            {
                m_canvasRenderer.materialCount = materials.Length;
            }

            for( int i = 0; i < materials.Length; ++i )
            {
                m_canvasRenderer.SetMaterial( materials[i], i );
            }
        }

        else
        {
            // set the mesh images materials
            if( m_canvasRenderer.materialCount != m_materials.Length )
            {
                m_canvasRenderer.materialCount = m_materials.Length;
            }

            for( int i = 0; i < m_materials.Length; ++i )
            {
                m_canvasRenderer.SetMaterial( m_materials[i], i );
            }
        }
    }

    void OnDisable( )
    {
        //  remove the mesh
        if( m_canvasRenderer )
        {
            // Clearing the CanvasRenderer removes the mesh so a disabled object leaves nothing
            // drawn.
            m_canvasRenderer.Clear();
        }
    }
}
