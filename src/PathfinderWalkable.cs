using UnityEngine;

/// <summary>
/// Marks the CWPolygon that outlines where units may walk; the playfield hands it to the
/// Pathfinder.
/// </summary>
[RequireComponent(typeof(CWPolygon))]
[AddComponentMenu("CW/Pathfinder Walkable")]
public class PathfinderWalkable : MonoBehaviour
{
}
