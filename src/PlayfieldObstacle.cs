/*
 * Represents a polygonal obstacle in the playfield's XZ plane and the attack positions units take
 * around it. refresh reads the CWPolygon points in reverse order into world space and derives edge
 * and vertex directions, an impact polygon extruded by m_impactEdgeCorrection, and a cell-aligned
 * bounding box and circle. Distance and containment queries work on these polygons.
 * getOccupiableGroupFor builds, on the first request for a given unit size and attack distance, a
 * group of occupiable points on rings offset from the outline, caches it by group id until reset,
 * and returns the cached group afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine;


[AddComponentMenu("CW/Obstacle")]
public class PlayfieldObstacle : MonoBehaviour
{

    /// <summary>
    /// Footprint in 2-unit grid cells; getAlignedCenter and refreshCellBound use each count
    /// directly as a half-extent in world units.
    /// </summary>
    public int m_cellWidth;
    public int m_cellHeight;

    [HideInInspector]
    public Vector2 m_center = new Vector2(0, 0);

    // AABB in cell coordinates
    [HideInInspector]
    public Vector2[] m_cellRectBound;

    // Bounding sphere
    [HideInInspector]
    public float m_cellCircleBound;

    /// <summary>
    /// Outline in world XZ, set by refreshCollider.
    /// </summary>
    public Vector2[] m_vertices;
    public Vector2[] m_vertexNormals;
    public Vector2[] m_edgeNormals;
    public Vector2[] m_edgeVectors;
    public Vector2[] m_impactVertices;

    /// <summary>
    /// Last polygon built by extrudeToPolynom during allocOccupiableLine.
    /// </summary>
    Vector2[] vertices;

    // occupiable groups indexed by group id
    Dictionary<int, PlayfieldOccupiableGroup> m_targetFences = new Dictionary<int, PlayfieldOccupiableGroup>();

    /// <summary>
    /// Extrusion amount passed to MathUtil.extrudePolygon to build m_impactVertices.
    /// </summary>
    public float m_impactEdgeCorrection = -1.0f;


    public bool m_isEditorOnlyObstacle = false;

    public bool isCellsInRadius(Vector2 center, float radius)
    {
        float sqrRadius = radius * radius;
        // A centre inside the circle is a hit without the box test.
        if (Vector2.SqrMagnitude(m_center - center) <= sqrRadius)
            return true;

        // The box half-extents passed here equal the cell counts, which matches
        // refreshCellBound's bound at two world units per cell.
        return MathUtil.circlevsAABBIntersection(m_center, new Vector2(m_cellWidth, m_cellHeight), center, radius);
    }

    public float distanceFrom(Vector2 p)
    {
        return MathUtil.distanceFromPolygon(m_vertices, p);
    }

    public float distanceFrom(Vector2 p, ref Vector2 closestPoint)
    {
        return MathUtil.distanceFromPolygon(m_vertices, p, ref closestPoint);
    }

    public float impactDistanceFrom(Vector2 p)
    {
        return MathUtil.distanceFromPolygon(m_impactVertices, p);
    }

    public float impactDistanceFrom(Vector2 p, ref Vector2 closestPoint)
    {
        return MathUtil.distanceFromPolygon(m_impactVertices, p, ref closestPoint);
    }


    Vector2[] extrudeToPolynom(float distance)
    {
        // Every edge is offset along its edge normal by distance and both of its ends kept, so an
        // n-gon becomes 2n points, with consecutive offset edges joined by short corner segments.
        int numVerts = m_vertices.Length * 2;
        Vector2[] vResult = new Vector2[numVerts];

        for (int list_pos = 0; list_pos < m_vertices.Length; list_pos++)
        {
            int res_pos = list_pos * 2;

            Vector2 offset = m_edgeNormals[list_pos] * distance;
            vResult[res_pos + 0] = m_vertices[list_pos + 0] + offset;
            vResult[res_pos + 1] = m_vertices[(list_pos + 1) % m_vertices.Length] + offset;
        }

        // m_edgeVectors is replaced by the directions of these 2n edges, which allocOccupiableLine
        // indexes next; the directions of the base outline are not restored here.
        m_edgeVectors = new Vector2[vResult.Length];
        for (int list_pos = 0; list_pos < vResult.Length; list_pos++)
        {
            m_edgeVectors[list_pos] = (vResult[(list_pos + 1) % vResult.Length] - vResult[list_pos]).normalized;
        }

        return vResult;
    }



    PlayfieldOccupiableGroup allocOccupiableLine(ref PlayfieldOccupiableGroup occupiables, float size, float distance, float dispersion)
    {
        vertices = extrudeToPolynom(distance);
        for (int v = 0; v < vertices.Length; v++)
        {
            float fLineLen = (vertices[v] - vertices[(v + 1) % vertices.Length]).magnitude;
            Vector2 vStep = m_edgeVectors[v] * size;

            // Points per edge are rounded to nearest: an edge of length 10 with size 3 gives 10 /
            // 3 + 0.5 = 3.83, so 3 points at 0, 3 and 6 from its start.
            int num_occupy = (int)(((float)fLineLen) / (float)vStep.magnitude + 0.5f);

            Vector2 point = new Vector2();
            point = vertices[v];

            for (int n = 0; n < num_occupy; n++)
            {
                // check for occupiables already placed in the group and that the point is not inside an obstacle
                if (occupiables.findNearest(point, size / 4.0f) == null && Playfield.instance.isPointValid(point))
                {
                    PlayfieldOccupiable occupiable = new PlayfieldOccupiable();
                    // The test uses the unjittered point; the stored position is then shifted by
                    // up to dispersion on each axis.
                    occupiable.position = point + new Vector2(CWRandom.Range(-dispersion, dispersion), CWRandom.Range(-dispersion, dispersion));
                    occupiable.size = size;
                    occupiables.add(occupiable);
                }

                point += vStep;
            }
        }

        return occupiables;
    }

    float getUnitAttackDistance(Unit u)
    {
        var attackDist = u.vehicle.m_size / 2.0f + 1.5f;
        // Units without a weapon get distance 1; otherwise it is the weapon's maximum range minus
        // half the vehicle size plus 1.5.
        float distance = u.hasWeapon ? u.weapon.m_fireRangeMax - attackDist : 1;
        return distance;
    }

    int getGroupId(Unit u)
    {
        // discretize attack distance
        var groupId = (int)u.vehicle.m_size * 256 + (int)(getUnitAttackDistance(u));
        // Example: size 3 and maximum range 10 give an attack distance of 10 - 3 = 7 and an id of
        // 3 * 256 + 7 = 775; units whose size and distance truncate to the same integers share a
        // group.
        return groupId;
    }

    PlayfieldOccupiableGroup allocOccupiableGroup(int groupId, float size, float distance, int numAttackLines, float attackLineSpacing, float dispersion)
    {
        // Dispersion is capped at half the slot size.
        if (dispersion > size / 2.0f)
            dispersion = size / 2.0f;

        PlayfieldOccupiableGroup occupiables = new PlayfieldOccupiableGroup();
        // The group is registered before it is filled; Add throws on an existing id, which
        // getOccupiableGroupFor avoids by checking first.
        m_targetFences.Add(groupId, occupiables);

        for (int i = 0; i < numAttackLines; i++)
        {
            // Lines move inward by attackLineSpacing each time, floored at 1: distance 7, spacing
            // 2 and 4 lines give 7, 5, 3 and 1, and any further line also uses 1.
            if (distance < 1)
                distance = 1;
            allocOccupiableLine(ref occupiables, size, distance, dispersion);
            distance -= attackLineSpacing;
        }

        return occupiables;
    }

    public PlayfieldOccupiableGroup getOccupiableGroupFor(Unit unit)
    {
        var gid = getGroupId(unit);

        // Cached groups are reused until reset clears them, even if the obstacle is refreshed
        // meanwhile.
        if (m_targetFences.ContainsKey(gid))
        {
            return m_targetFences[gid];
        }
        else
        {
            float attackDist = this.getUnitAttackDistance(unit);
            PlayfieldOccupiableGroup occupiables = this.allocOccupiableGroup(gid, unit.vehicle.m_size, attackDist, unit.vehicle.m_attackLinesNum, unit.vehicle.m_attackLineSpacing, unit.vehicle.m_attackLineDispersion);
            return occupiables;
        }
    }

    Vector2[] colliderPoints
    {
        get
        {
            // Right now, we deal only with polygon colliders
            var polyCollider = GetComponent<CWPolygon>();
            if (polyCollider == null)
                return null;


			// Points are copied in reverse order, flipping the winding relative to CWPolygon.
			Vector2[] points = new Vector2[polyCollider.m_Points.Count];
			for (int i = 0; i < polyCollider.m_Points.Count; i++) {
				points [i] = polyCollider.m_Points [polyCollider.m_Points.Count - i - 1];
			}
		

            return points;
        }
    }

    public bool contains(Vector2 pos)
    {
        return MathUtil.isPointInPoly(m_vertices, pos);
    }

    public void refresh()
    {
        refreshCollider();
        refreshCellBound();
    }

    Vector2 getAlignedCenter()
    {
        Vector2 pos = new Vector2(transform.position.x, transform.position.z);
        int gridSize = Playfield.instance.gridSize;
        // Snaps to 2-unit cells: at position x 5, z -3 with gridSize 100 and a 3 by 2 footprint, x
        // goes 52 then 51 and z goes 49 then 48, giving a centre of (2 + 3, -4 + 2) = (5, -2).
        int x = (int)(pos.x / 2.0f) + gridSize / 2;
        int z = (int)(pos.y / 2.0f) + gridSize / 2;

        x -= m_cellWidth / 2;
        z -= m_cellHeight / 2;

        // Integer casts truncate toward zero, so on the negative side an odd-sized footprint is
        // shifted one more cell.
        if ((transform.position.z < 0) && ((int)m_cellHeight % 2 == 1))
            z -= 1;
        if ((transform.position.x < 0) && ((int)m_cellWidth % 2 == 1))
            x -= 1;

        float fx = (x - gridSize / 2) * 2.0f;
        float fz = (z - gridSize / 2) * 2.0f;
        return new Vector2(fx + m_cellWidth, fz + m_cellHeight);
    }

    void refreshCellBound()
    {
        m_cellRectBound = new Vector2[4];

        m_center = getAlignedCenter();

        m_cellRectBound[0].Set(m_center.x - m_cellWidth, m_center.y - m_cellHeight);
        m_cellRectBound[1].Set(m_center.x + m_cellWidth, m_center.y - m_cellHeight);
        m_cellRectBound[2].Set(m_center.x + m_cellWidth, m_center.y + m_cellHeight);
        m_cellRectBound[3].Set(m_center.x - m_cellWidth, m_center.y + m_cellHeight);

        // Half-diagonal of the box, e.g. 5 for a 3 by 4 footprint.
        m_cellCircleBound = Mathf.Sqrt(m_cellWidth * m_cellWidth + m_cellHeight * m_cellHeight);
    }

    Vector2[] transformPointsXZ(Vector2[] points, Transform t)
    {
        // Overwrites the given array in place and returns it; colliderPoints builds a new array on
        // each access.
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 worldPos = t.TransformPoint(new Vector3(points[i].x, 0, points[i].y));
            points[i].x = worldPos.x;
            points[i].y = worldPos.z;
        }
        return points;
    }

    void refreshCollider()
    {
        // Without a CWPolygon the previous outline and normals are kept.
        if (colliderPoints == null)
            return;

        m_vertices = transformPointsXZ(colliderPoints, transform);
        m_vertexNormals = new Vector2[m_vertices.Length];


        for (int list_pos = 0; list_pos < m_vertices.Length; list_pos++)
        {
            Vector2 a = (m_vertices[(list_pos + 1) % m_vertices.Length] - m_vertices[list_pos]).normalized;
            Vector2 b = (m_vertices[list_pos == 0 ? m_vertices.Length - 1 : list_pos - 1] - m_vertices[list_pos]).normalized;
            // The vertex normal is the negated sum of the directions to both neighbours; for three
            // collinear points that sum is zero and Unity's normalized yields a zero vector.
            Vector2 c =-(a + b).normalized;
            m_vertexNormals[list_pos] = c;
        }

        m_edgeVectors = new Vector2[m_vertices.Length];
        for (int list_pos = 0; list_pos < m_edgeVectors.Length; list_pos++)
        {

            m_edgeVectors[list_pos] = (m_vertices[(list_pos + 1) % m_vertices.Length] - m_vertices[list_pos]).normalized;

        }

        m_edgeNormals = new Vector2[m_vertices.Length];
        for (int list_pos = 0; list_pos < m_vertices.Length; list_pos++)
        {
            // Each edge normal is its edge direction turned a quarter turn to (-y, x).
            m_edgeNormals[list_pos].Set(-m_edgeVectors[list_pos].y, m_edgeVectors[list_pos].x);
        }

        m_impactVertices = MathUtil.extrudePolygon(m_vertices, m_impactEdgeCorrection);
    }



    /// <summary>
    /// Wraps one step past either end: with 4 vertices, any negative index becomes 3, 4 becomes 0
    /// and anything above 4 becomes 1.
    /// </summary>
    int clampListPos(int idx)
    {
        if (idx < 0)
        {
            idx = m_vertices.Length - 1;
        }
        if (idx > m_vertices.Length)
        {
            idx = 1;
        }
        else if (idx > m_vertices.Length - 1)
        {
            idx = 0;
        }

        return idx;
    }


    /// <summary>
    /// Catmull-Rom segment from p1 to p2, with p0 and p3 shaping the tangents: t = 0 returns p1 and
    /// t = 1 returns p2.
    /// </summary>
    Vector2 getCurve2D(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        Vector2 a = 0.5f * (2f * p1);
        Vector2 b = 0.5f * (p2 - p0);
        Vector2 c = 0.5f * (2f * p0 - 5f * p1 + 4f * p2 - p3);
        Vector2 d = 0.5f * (-p0 + 3f * p1 - 3f * p2 + p3);

        Vector2 pos = a + (b * t) + (c * t * t) + (d * t * t * t);
        return pos;
    }

    void OnDrawGizmos()
    {
        if (this.m_impactVertices != null)
        {
            Color edge_color = new Color(1.0f, 1.0f, 0.0f, 1.0f);
            for (int i = 0; i < this.m_impactVertices.Length; i++)
            {
                // The impact outline is drawn at height 0.1 with no transform, since its vertices
                // are already in world coordinates.
                Debug.DrawLine(new Vector3(this.m_impactVertices[i].x, 0.1f, this.m_impactVertices[i].y), new Vector3(this.m_impactVertices[(i + 1) % this.m_impactVertices.Length].x, 0.1f, this.m_impactVertices[(i + 1) % this.m_impactVertices.Length].y), edge_color);
            }
        }
    }

    public void reset()
    {
        // Drops every cached group, so the next getOccupiableGroupFor call rebuilds from the
        // current outline.
        m_targetFences.Clear();
    }
}
