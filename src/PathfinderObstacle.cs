using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An outline units walk around. The Pathfinder numbers its nodes (nodecount of them from
/// firstnodeindex) and notes the graph edges it blocks (crossededges) and the edges along it
/// (ownedges), so the obstacle can later be taken out of the graph.
/// </summary>
[AddComponentMenu("CW/Pathfinder Obstacle")]
public class PathfinderObstacle : MonoBehaviour
{
    public CWPolygon m_obstacleCollider;
    /// <summary>
    /// Grows the outline beyond the Pathfinder's common extrusion.
    /// </summary>
    public float m_extraExtrusion = 0.0f;

    [HideInInspector] public int firstnodeindex;
    [HideInInspector] public int nodecount;
    [HideInInspector] public List<int> crossededges = new List<int>();
    [HideInInspector] public List<int> ownedges = new List<int>();

    /// <summary>
    /// Readies the obstacle for a new graph: finds its outline and forgets the old edges.
    /// </summary>
    public void initialize()
    {
        if (m_obstacleCollider == null)
        {
            m_obstacleCollider = GetComponent<CWPolygon>();
        }
        nodecount = 0;
        crossededges.Clear();
        ownedges.Clear();
    }
}
