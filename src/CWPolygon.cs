using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A polygon outline on the ground plane (x, z as x, y), in the object's local space unless its
/// user says otherwise; used for obstacles, the walkable area and drop zones.
/// </summary>
[AddComponentMenu("CW/Polygon")]
public class CWPolygon : MonoBehaviour
{
    public List<Vector2> m_Points = new List<Vector2>();

    void OnDrawGizmos()
    {
        for (int i = 0; i < m_Points.Count; i++)
        {
            Vector2 a = m_Points[i];
            Vector2 b = m_Points[(i + 1) % m_Points.Count];
            Debug.DrawLine(transform.TransformPoint(new Vector3(a.x, 0.5f, a.y)), transform.TransformPoint(new Vector3(b.x, 0.5f, b.y)), Color.green);
        }
    }
}
