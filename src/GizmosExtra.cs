using UnityEngine;

/// <summary>
/// Gizmo shapes Unity's Gizmos lacks.
/// </summary>
public static class GizmosExtra
{
    /// <summary>
    /// A circle of the given radius around center, in the plane facing normal, drawn as segments lines.
    /// </summary>
    public static void GizmosDrawCircle(Vector3 center, Vector3 normal, float radius, int segments)
    {
        if (segments < 3)
        {
            segments = 3;
        }
        Vector3 n = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.up;
        Vector3 u = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
        Vector3 v = Vector3.Cross(n, u);
        Vector3 prev = center + u * radius;
        for (int i = 1; i <= segments; i++)
        {
            float a = i * 2f * Mathf.PI / segments;
            Vector3 p = center + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * radius;
            Gizmos.DrawLine(prev, p);
            prev = p;
        }
    }
}
