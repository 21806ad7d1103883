using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometry helpers. Map positions are Vector2 (x, z of the world); angles in degrees turn the
/// way Unity's yaw does, so 0 points along +y and 90 along +x. Polygons are closed outlines of
/// either winding.
/// </summary>
public static class MathUtil
{
    #region easing and angles

    /// <summary>
    /// Circular ease-in-out of t in 0..1: slow at both ends, fastest in the middle.
    /// </summary>
    public static float circLerp(float t)
    {
        t = Mathf.Clamp01(t);
        if (t < 0.5f)
        {
            return (1f - Mathf.Sqrt(1f - 4f * t * t)) * 0.5f;
        }
        float u = 2f - 2f * t;
        return (Mathf.Sqrt(1f - u * u) + 1f) * 0.5f;
    }

    /// <summary>
    /// The angle wrapped into min..max by whole turns, e.g. -30 into 0..360 gives 330.
    /// </summary>
    public static float clampAngle(float angle, float min, float max)
    {
        float range = max - min;
        if (range <= 0f)
        {
            return min;
        }
        angle = (angle - min) % range;
        if (angle < 0f)
        {
            angle += range;
        }
        return angle + min;
    }

    /// <summary>
    /// Unit direction of a yaw angle in degrees.
    /// </summary>
    public static Vector2 angle2DirVec(float degrees)
    {
        float r = degrees * Mathf.Deg2Rad;
        return new Vector2(Mathf.Sin(r), Mathf.Cos(r));
    }

    /// <summary>
    /// Turns v by a yaw of degrees, as a rotation about the world up axis turns (x, z).
    /// </summary>
    public static void rotate(float degrees, ref Vector2 v)
    {
        float r = degrees * Mathf.Deg2Rad;
        float c = Mathf.Cos(r);
        float s = Mathf.Sin(r);
        v = new Vector2(v.x * c + v.y * s, -v.x * s + v.y * c);
    }

    /// <summary>
    /// Pitch (up positive) and yaw (as transform.eulerAngles.y) of a direction, in radians.
    /// </summary>
    public static void Vector3ToEuler(Vector3 dir, ref float pitch, ref float yaw)
    {
        Vector3 d = dir.sqrMagnitude > 0f ? dir.normalized : Vector3.forward;
        pitch = Mathf.Asin(Mathf.Clamp(d.y, -1f, 1f));
        yaw = Mathf.Atan2(d.x, d.z);
    }

    #endregion

    #region curves

    /// <summary>
    /// Point at t on the curve from p0 to p1 that leaves p0 towards its out handle out0 and arrives
    /// at p1 from its in handle in1 (handles are positions, as a cubic Bezier's).
    /// </summary>
    public static Vector3 getHermitePos(Vector3 p0, Vector3 p1, Vector3 in1, Vector3 out0, float t)
    {
        float u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * out0 + 3f * u * t * t * in1 + t * t * t * p1;
    }

    /// <summary>
    /// Unit direction of travel at t on the same curve as getHermitePos.
    /// </summary>
    public static Vector3 getHermiteRot(Vector3 p0, Vector3 p1, Vector3 in1, Vector3 out0, float t)
    {
        float u = 1f - t;
        Vector3 d = 3f * u * u * (out0 - p0) + 6f * u * t * (in1 - out0) + 3f * t * t * (p1 - in1);
        if (d.sqrMagnitude < 1e-12f)
        {
            d = p1 - p0;
        }
        return d.normalized;
    }

    #endregion

    #region polygons

    public static bool isPointInPoly(IList<Vector2> poly, Vector2 p)
    {
        if (poly == null)
        {
            return false;
        }
        bool inside = false;
        int n = poly.Count;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            Vector2 a = poly[i];
            Vector2 b = poly[j];
            if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// Distance from p to the polygon's outline, inside or out.
    /// </summary>
    public static float distanceFromPolygon(IList<Vector2> poly, Vector2 p)
    {
        Vector2 closest = Vector2.zero;
        return distanceFromPolygon(poly, p, ref closest);
    }

    public static float distanceFromPolygon(IList<Vector2> poly, Vector2 p, ref Vector2 closestPoint)
    {
        float best = float.MaxValue;
        int n = poly == null ? 0 : poly.Count;
        for (int i = 0; i < n; i++)
        {
            Vector2 q = closestOnSegment(poly[i], poly[(i + 1) % n], p);
            float d = (q - p).sqrMagnitude;
            if (d < best)
            {
                best = d;
                closestPoint = q;
            }
        }
        return n == 0 ? float.MaxValue : Mathf.Sqrt(best);
    }

    public static Vector2 nearestPointOnPolygon(IList<Vector2> poly, Vector2 p)
    {
        Vector2 closest = p;
        distanceFromPolygon(poly, p, ref closest);
        return closest;
    }

    /// <summary>
    /// The outline moved outward by dist (inward when negative): each vertex moves along the
    /// bisector of its edges' outer normals, far enough that both edges end up dist away.
    /// </summary>
    public static Vector2[] extrudePolygon(IList<Vector2> poly, float dist)
    {
        int n = poly == null ? 0 : poly.Count;
        Vector2[] result = new Vector2[n];
        // Outer normal of an edge is (e.y, -e.x) for a counter-clockwise outline.
        float side = signedArea(poly) >= 0f ? 1f : -1f;
        for (int i = 0; i < n; i++)
        {
            Vector2 prev = poly[(i + n - 1) % n];
            Vector2 cur = poly[i];
            Vector2 next = poly[(i + 1) % n];
            Vector2 n0 = outerNormal(prev, cur, side);
            Vector2 n1 = outerNormal(cur, next, side);
            Vector2 bisector = n0 + n1;
            if (bisector.sqrMagnitude < 1e-8f)
            {
                bisector = n1.sqrMagnitude > 0f ? n1 : n0;
                result[i] = cur + bisector * dist;
                continue;
            }
            bisector.Normalize();
            // Sharp corners would shoot far out; the miter is held to four times dist.
            float cos = Mathf.Max(Vector2.Dot(bisector, n1.sqrMagnitude > 0f ? n1 : n0), 0.25f);
            result[i] = cur + bisector * (dist / cos);
        }
        return result;
    }

    /// <summary>
    /// Where a move from from to to ends when it may not leave the polygon: to itself when inside,
    /// else the nearest point of the outline, so the move slides along the border.
    /// </summary>
    public static Vector2 projectMotionOnPoly(IList<Vector2> poly, Vector2 from, Vector2 to)
    {
        if (isPointInPoly(poly, to))
        {
            return to;
        }
        return nearestPointOnPolygon(poly, to);
    }

    /// <summary>
    /// The first point, seen from a, where segment a-b crosses the polygon's outline.
    /// </summary>
    public static bool polyVsLineIntersection(IList<Vector2> poly, Vector2 a, Vector2 b, out Vector2 intersection)
    {
        intersection = Vector2.zero;
        bool found = false;
        float bestT = float.MaxValue;
        int n = poly == null ? 0 : poly.Count;
        for (int i = 0; i < n; i++)
        {
            float t;
            if (segmentIntersection(a, b, poly[i], poly[(i + 1) % n], out t) && t < bestT)
            {
                bestT = t;
                intersection = a + (b - a) * t;
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// True when the segments a1-a2 and b1-b2 cross at a point inside both; touching or
    /// overlapping along a line does not count.
    /// </summary>
    public static bool segmentsCross(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        float d1 = cross(b2 - b1, a1 - b1);
        float d2 = cross(b2 - b1, a2 - b1);
        float d3 = cross(a2 - a1, b1 - a1);
        float d4 = cross(a2 - a1, b2 - a1);
        return ((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f));
    }

    public static bool circlevsAABBIntersection(Vector2 boxCenter, Vector2 boxHalfExtents, Vector2 circleCenter, float radius)
    {
        float dx = Mathf.Max(Mathf.Abs(circleCenter.x - boxCenter.x) - boxHalfExtents.x, 0f);
        float dy = Mathf.Max(Mathf.Abs(circleCenter.y - boxCenter.y) - boxHalfExtents.y, 0f);
        return dx * dx + dy * dy <= radius * radius;
    }

    static float cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    static Vector2 closestOnSegment(Vector2 a, Vector2 b, Vector2 p)
    {
        Vector2 ab = b - a;
        float len2 = ab.sqrMagnitude;
        if (len2 <= 0f)
        {
            return a;
        }
        float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
        return a + ab * t;
    }

    static bool segmentIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out float t)
    {
        t = 0f;
        Vector2 r = a2 - a1;
        Vector2 s = b2 - b1;
        float denom = cross(r, s);
        if (Mathf.Abs(denom) < 1e-12f)
        {
            return false;
        }
        t = cross(b1 - a1, s) / denom;
        float u = cross(b1 - a1, r) / denom;
        return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
    }

    static float signedArea(IList<Vector2> poly)
    {
        float area = 0f;
        int n = poly == null ? 0 : poly.Count;
        for (int i = 0; i < n; i++)
        {
            area += cross(poly[i], poly[(i + 1) % n]);
        }
        return area * 0.5f;
    }

    static Vector2 outerNormal(Vector2 a, Vector2 b, float side)
    {
        Vector2 e = b - a;
        if (e.sqrMagnitude <= 0f)
        {
            return Vector2.zero;
        }
        e.Normalize();
        return new Vector2(e.y, -e.x) * side;
    }

    #endregion

    #region ballistics

    /// <summary>
    /// The launch rotation that makes a shot at speed from from land on to under gravity
    /// gravityY (negative is down): the high arc when hump, else the low one. False when speed
    /// cannot reach. With no gravity the shot goes straight.
    /// </summary>
    public static bool calcProjectileBearing(Vector3 from, Vector3 to, float speed, out Quaternion bearing, bool hump, float gravityY = -9.81f)
    {
        bearing = Quaternion.identity;
        Vector3 delta = to - from;
        Vector3 flat = new Vector3(delta.x, 0f, delta.z);
        float d = flat.magnitude;
        float h = delta.y;
        float g = -gravityY;
        if (delta.sqrMagnitude < 1e-8f || speed <= 0f)
        {
            return false;
        }
        if (g <= 0f || d < 1e-4f)
        {
            bearing = Quaternion.LookRotation(delta.normalized);
            return true;
        }
        float v2 = speed * speed;
        float disc = v2 * v2 - g * (g * d * d + 2f * h * v2);
        if (disc < 0f)
        {
            return false;
        }
        float root = Mathf.Sqrt(disc);
        float angle = Mathf.Atan((hump ? v2 + root : v2 - root) / (g * d));
        Vector3 dir = flat / d * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle);
        bearing = Quaternion.LookRotation(dir);
        return true;
    }

    #endregion
}
