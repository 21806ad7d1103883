/*
 * Defines a polygonal drop zone on the playfield and the timed slots units are placed at along its
 * deploy edges. Awake reads the CWPolygon, registers with Playfield to get m_dropZoneID and builds
 * slots from m_DeployEdges; initialize, which depends on that ID and the Playfield grid, builds a
 * tiled overlay mesh and leaves it hidden until isEnabled is set. getClosestDropPointSlot hands
 * out the nearest free slot and marks it busy for m_slotOccupiedDuration seconds, while CWUpdate
 * counts every slot's timer down. contains and forcePointInto test or clamp points against the
 * polygon, optionally grown by an extrusion.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One drop point in world XZ (position.y holds world z). occupied is a countdown in seconds: a
/// slot counts as taken only while it is above zero, and it keeps falling below zero afterwards.
/// </summary>
public class DropZoneSlot
{
    public Vector2 position;
    public float occupied;

    [HideInInspector]
    public bool unit_retreated = false;
    public bool m_retreatOccupied = false;

    public DropZoneSlot()
    {
        position = new Vector2(0 ,0);
        occupied = 0;
    }

};


[RequireComponent(typeof(CWPolygon))]
[AddComponentMenu("CW/Playfield Dropzone")]
public class PlayfieldDropzone : CWGameObject
{
    private CWPolygon m_DropZonePolygon;

    private Mesh m_dropzoneMesh;
    /// <summary>
    /// Edge endpoints in local XZ, read in pairs: entries 0 and 1 form the first edge, 2 and 3 the
    /// next, and so on.
    /// </summary>
    public List<Vector2> m_DeployEdges = new List<Vector2>();
    public List<Vector2> points
    {
        get { return m_DropZonePolygon.m_Points; }
    }

    private List<DropZoneSlot> slotList = new List<DropZoneSlot>();

    public float dropSlotSize = 10;
    public float m_slotOccupiedDuration = 3;


    public int m_dropZoneID = -1;
    private bool m_isEnabled = true;


    public bool isEnabled
    {
        get { return m_isEnabled; }
        // Also shows or hides the MeshRenderer when one exists, so the overlay's visibility
        // follows the flag.
        set 
        {
            m_isEnabled = value;
            var renderer = GetComponent<MeshRenderer>();
            if (renderer != null)
                renderer.enabled = value;
        }
    }

    public void initialize()
    {
        m_dropzoneMesh = new Mesh();
        // Cells are taken from Playfield grid entries equal to m_dropZoneID, so this depends on
        // Awake having assigned the ID.
        generateTiledGridMesh(out m_dropzoneMesh);
        m_dropzoneMesh.name = "Dropzone Mesh";


        if (!(bool)gameObject.GetComponent("MeshFilter"))
        {
            gameObject.AddComponent<MeshFilter>();
        }
        if (!(bool)gameObject.GetComponent("MeshRenderer"))
        {
            gameObject.AddComponent<MeshRenderer>();
        }

        this.GetComponent<MeshFilter>().sharedMesh = m_dropzoneMesh;
        this.GetComponent<MeshRenderer>().sharedMaterial = Playfield.instance.dropzoneMaterial;
        this.GetComponent<MeshRenderer>().enabled = true;

        // The renderer is switched on above and then hidden through the property, leaving the zone
        // invisible until isEnabled is set to true.
        isEnabled = false;
    }

    public Vector2 getSlotPosition(int index)
    {
        return slotList[index].position;
    }

    public DropZoneSlot getClosestDropPointSlot(Vector2 pos)
    {
        // The returned slot is reserved for m_slotOccupiedDuration seconds; null comes back only
        // when the zone has no slots.
        int index = getClosestSlotIndex(pos);
        if (index >= 0)
        {
            slotList[index].occupied = m_slotOccupiedDuration;
            return slotList[index];
        }
        return null;
    }

    public bool contains(Vector2 pos, float extrusion = 0)
    {
        if (m_DropZonePolygon == null || m_DropZonePolygon.m_Points == null)
        {
            return false;
        }
        else
        {
            // With no extrusion the stored polygon is tested directly instead of building an
            // extruded copy.
            if (extrusion == 0)
            {
                return MathUtil.isPointInPoly(m_DropZonePolygon.m_Points, pos);
            }

            Vector2[] ex_vertices = MathUtil.extrudePolygon(m_DropZonePolygon.m_Points, extrusion);
            return MathUtil.isPointInPoly(ex_vertices, pos);
        }
    }

    public Vector2 forcePointInto(Vector2 pos, float extrusion)
    {
        // Points already inside the extruded polygon pass through unchanged; others are moved to
        // the nearest point on its outline. Unlike contains, there is no null check on the polygon
        // here.
        Vector2[] ex_vertices = MathUtil.extrudePolygon(m_DropZonePolygon.m_Points, extrusion);
        if (MathUtil.isPointInPoly(ex_vertices, pos))
        {
            return pos;
        }
        else
        {
            return MathUtil.nearestPointOnPolygon(ex_vertices, pos);
        }
    }

    private void createSlots()
    {
        slotList.Clear();

        // Spacing is clamped to at least 1 so the divisions below never use a smaller step.
        float spacing = Mathf.Max(dropSlotSize,1);

        for (int list_pos = 0; list_pos < m_DeployEdges.Count; list_pos += 2)
        {
            Vector2 p0	= m_DeployEdges[list_pos + 0];
            Vector2 p1	= m_DeployEdges[list_pos + 1];

            Vector2 vSlot = p1 - p0;
            float mSlot = vSlot.magnitude;
            vSlot *= (spacing / mSlot);

            int i;
            // Slots sit in the middle of each full spacing step and any remainder is dropped: an
            // edge 25 long with spacing 10 gets 2 slots, at 5 and 15 from p0.
            int num_slots = (int)(mSlot / spacing);

            for(i = 0; i < num_slots; i++)
            {
                DropZoneSlot slot = new DropZoneSlot();
                slot.occupied = 0;

                Vector2 pos = p0 + (i + 0.5f) * vSlot;
                // Slot positions are converted to world space when the slots are built, not on
                // each query.
                Vector3 worldPos = transform.TransformPoint(new Vector3(pos.x, 0, pos.y));
                slot.position.x = worldPos.x;
                slot.position.y = worldPos.z;

                slotList.Add(slot);
            }
        } 
    }

    public void clearSlots()
    {
        // Frees every slot at once by zeroing its timer.
        foreach (DropZoneSlot slot in slotList)
        {
            slot.occupied = 0;
        }
    }

    /// <summary>
    /// Two passes: first the nearest slot whose timer is not above zero, then, if every slot is
    /// busy, the nearest slot regardless of its timer. Squared distances suffice since only their
    /// order matters. Returns -1 only for an empty list.
    /// </summary>
    private int getClosestSlotIndex(Vector2 pos)
    {
        if (slotList.Count == 0)
            return -1;

        float sqr_dist = float.MaxValue;
        int closest_index = -1;

        for (int list_pos = 0; list_pos < slotList.Count; list_pos++)
        {
            if (slotList[list_pos].occupied > 0)
                continue;

            float dist = (slotList[list_pos].position - pos).sqrMagnitude;
            if (dist < sqr_dist)
            {
                sqr_dist = dist;
                closest_index = list_pos;
            }
        }

        //Pick an already occupied place if possible
        if (closest_index == -1)
        {
            sqr_dist = float.MaxValue;
            for (int list_pos = 0; list_pos < slotList.Count; list_pos++)
            {
                float dist = (slotList[list_pos].position - pos).sqrMagnitude;
                if (dist < sqr_dist)
                {
                    sqr_dist = dist;
                    closest_index = list_pos;
                }
            }
        }

        return closest_index;
    }

    public override void Awake() {
        base.Awake();

        m_DropZonePolygon = GetComponent<CWPolygon>();
			
        // Playfield assigns the ID that generateTiledGridMesh uses to find this zone's grid cells.
        m_dropZoneID = Playfield.addDropzone(this);

        createSlots();
	}

	public override void CWLateUpdate()
	{

	}

    public override void CWUpdate()
    {
        float dt = GameController.deltaTime;

        foreach (DropZoneSlot slot in slotList)
        {
            // Timers are decremented unconditionally, so an expired slot keeps going more
            // negative; only the sign matters to getClosestSlotIndex.
            slot.occupied -= dt;
        }
	}

    private void OnDrawGizmos()
    {
        Color edge_color = new Color(1.0f, 1.0f, 0.0f, 1.0f);

        // Draws each deploy edge with short perpendicular ticks, dropSlotSize / 4 long, at every
        // dropSlotSize step including one at p0; unlike createSlots it uses dropSlotSize without
        // the minimum of 1.
        for (int list_pos = 0; list_pos < m_DeployEdges.Count; list_pos += 2)
        {
            int nextIndex = (list_pos + 1) % m_DeployEdges.Count;
            Vector3 p0	= transform.TransformPoint(new Vector3(m_DeployEdges[list_pos].x, 0, m_DeployEdges[list_pos].y));
            Vector3 p1	= transform.TransformPoint(new Vector3(m_DeployEdges[nextIndex].x, 0, m_DeployEdges[nextIndex].y));

            Debug.DrawLine(p0, p1, edge_color);

            Vector3 vSlot = p1 - p0;
            float mSlot = vSlot.magnitude;
            vSlot *= (dropSlotSize / mSlot);

            Vector3 vSlotTrip = vSlot;
            // (-z, x) turns the edge direction a quarter turn in the XZ plane to get the tick
            // direction.
            vSlotTrip.x = -vSlot.z;
            vSlotTrip.z = vSlot.x;
            vSlotTrip.Normalize();
            vSlotTrip *= (dropSlotSize / 4);

            int i;
            int num_slots = (int)(mSlot / dropSlotSize);

            for(i = 0; i < num_slots + 1; i++)
            {
                Vector3 vTrap0 = p0 + i * vSlot;
                Vector3 vTrap1 = vTrap0 + vSlotTrip;
                Vector3 vTrap2 = vTrap0;

                Debug.DrawLine(vTrap1, vTrap2, edge_color);
            }
        } 

        if (m_DropZonePolygon != null)
        {
            for (int list_pos = 0; list_pos < m_DropZonePolygon.m_Points.Count; ++list_pos)
            {
                int nextIndex = (list_pos + 1) % m_DropZonePolygon.m_Points.Count;
                // The polygon outline is drawn one unit higher in cyan so it stands apart from the
                // deploy edges.
                Vector3 n0 = transform.TransformPoint(new Vector3(m_DropZonePolygon.m_Points[list_pos].x, 1.0f, m_DropZonePolygon.m_Points[list_pos].y));
                Vector3 n1 = transform.TransformPoint(new Vector3(m_DropZonePolygon.m_Points[nextIndex].x, 1.0f, m_DropZonePolygon.m_Points[nextIndex].y));
                Debug.DrawLine(n0, n1, Color.cyan);
            }

        }


    }


    /// <summary>
    /// Emits one quad per grid cell owned by this zone, choosing for each a quarter of the texture
    /// and a rotation from which of its eight neighbours also belong to the zone.
    /// </summary>
    private void generateTiledGridMesh(out Mesh mesh)
    {
        mesh = new Mesh();

        float cellSize = Playfield.instance.cellSize;
        int gridSize = Playfield.instance.gridSize;
        Vector2 gridOrigo = Playfield.instance.gridOrigo;
        int[] grid = Playfield.instance.grid;

        // Indices of this zone's cells are packed at the front of dropZoneCells; dzCount says how
        // many are valid.
        int[] dropZoneCells = new int[grid.Length];

        int dzCount = 0;
        for (int i = 0; i < grid.Length; i++)
        {
            if (grid[i] == m_dropZoneID)
                dropZoneCells[dzCount++] = i;
        }

        Vector2[,] uv_offset = new Vector2[3,3];
        float pos_offset_u = 0.01f;
        // Tile origins in UV space: u takes 0.01, 0.50 and 0.99 and v takes 0.001, 0.491 and
        // 0.981; with a tile size of 0.5, only indices 0 and 1 are used below.
        for (int ucell = 0; ucell < 3; ++ucell)
        {
            float pos_offset_v = 0.001f;
            for (int vcell = 0; vcell < 3; ++vcell)
            {
                uv_offset[ucell, vcell].Set(pos_offset_u, pos_offset_v);
                pos_offset_v += 0.49f;
            }
            pos_offset_u += 0.49f;
        }


        Vector3[] vertices = new Vector3[dzCount * 4];
        Vector2[] uv = new Vector2[dzCount * 4];
        int[] triangles = new int[dzCount * 6];

        Vector2 offsetID = uv_offset[0, 0];
        Vector2 offsetSize = new Vector2(0.5f, 0.5f);
        float offsetHeight = 0.1f;

        for (int i = 0; i < dzCount; i++)
        {
            int pIdx = dropZoneCells[i];
            // Grid index to world position, row-major with the grid centred on gridOrigo: with
            // gridSize 100 and cellSize 2, index 205 is column 5, row 2, giving x = -90 and z =
            // -96 plus the origin.
            float x_pos = ((pIdx % gridSize) - (gridSize / 2)) * cellSize + gridOrigo.x;
            float z_pos = ((pIdx / gridSize) - (gridSize / 2)) * cellSize + gridOrigo.y;

            // Neighbour mask: bits 1, 2 and 4 are the previous row (columns -1, 0, +1), 8 and 16
            // the left and right cells, and 32, 64 and 128 the next row; 255 means all eight
            // neighbours are in the zone.
            int bx = ((grid[pIdx - gridSize - 1] == m_dropZoneID) ? 1 : 0) +
                ((grid[pIdx - gridSize] == m_dropZoneID) ? 2 : 0) +
                ((grid[pIdx - gridSize + 1] == m_dropZoneID) ? 4 : 0) +

                ((grid[pIdx - 1] == m_dropZoneID) ? 8 : 0) +
                ((grid[pIdx + 1] == m_dropZoneID) ? 16 : 0) +

                ((grid[pIdx + gridSize - 1] == m_dropZoneID) ? 32 : 0) +
                ((grid[pIdx + gridSize] == m_dropZoneID) ? 64 : 0) +
                ((grid[pIdx + gridSize + 1] == m_dropZoneID) ? 128 : 0);

            // Each value keeps the missing-neighbour bits of one group of three: 208 is right,
            // next row and next-row right; 104 is left, next-row left and next row; 22 is previous
            // row, previous-row right and right; 11 is previous-row left, previous row and left. A
            // group equals its mask when all three are outside the zone.
            int top_level_bits = (255 - bx) & 208;
            int base_level_bits = (255 - bx) & 104;
            int left_level_bits = (255 - bx) & 22;
            int right_level_bits = (255 - bx) & 11;


            int rotation = 0;

            // Exact masks are matched first; the per-group corner checks at the end apply only
            // when none of them match.
            if (bx == 255)              // 0 level - full occupancy
            {
                offsetID = uv_offset[0, 0];
                rotation = 0;
            }


            // top-level! (fully stuffed, 3-level)
            if (bx == 111)
            {
                offsetID = uv_offset[0, 1];
                rotation = 3;
            }
            else if (bx == 235)
            {
                offsetID = uv_offset[0, 1];
                rotation = 3;
            }
            else if (bx == 239)
            {
                offsetID = uv_offset[0, 1];
                rotation = 3;
            }

            // top-level! (fully stuffed, 1-level)
            else if (bx == 246)
            {
                offsetID = uv_offset[0, 1];
                rotation = 1;
            }
            else if (bx == 215)
            {
                offsetID = uv_offset[0, 1];
                rotation = 1;
            }
            else if (bx == 247)
            {
                offsetID = uv_offset[0, 1];
                rotation = 1;
            }

            // top-level! (fully stuffed, 2-level)
            else if (bx == 252)
            {
                offsetID = uv_offset[0, 1];
                rotation = 2;
            }
            else if (bx == 249)
            {
                offsetID = uv_offset[0, 1];
                rotation = 2;
            }
            else if (bx == 253)
            {
                offsetID = uv_offset[0, 1];
                rotation = 2;
            }

            // top-level! (fully stuffed, 0-level)
            else if (bx == 159)
            {
                offsetID = uv_offset[0, 1];
                rotation = 0;
            }
            else if (bx == 63)
            {
                offsetID = uv_offset[0, 1];
                rotation = 0;
            }
            else if (bx == 191)
            {
                offsetID = uv_offset[0, 1];
                rotation = 0;
            }

            // base-level!
            else if (bx == 251)
            {
                // Masks lacking exactly one diagonal neighbour (251 lacks bit 4, 223 bit 32, 127
                // bit 128, 254 bit 1) use tile [1, 0].
                offsetID = uv_offset[1, 0];
                rotation = 3;
            }
            else if (bx == 223)
            {
                offsetID = uv_offset[1, 0];
                rotation = 1;
            }
            else if (bx == 127)
            {
                offsetID = uv_offset[1, 0];
                rotation = 0;
            }
            else if (bx == 254)
            {
                offsetID = uv_offset[1, 0];
                rotation = 2;
            }

            // intermediate level!
            else if (bx == 31)
            {
                offsetID = uv_offset[0, 1];
                rotation = 0;
            }
            else if (bx == 248)
            {
                offsetID = uv_offset[0, 1];
                rotation = 2;
            }
            else if (bx == 214)
            {
                offsetID = uv_offset[0, 1];
                rotation = 1;
            }
            else if (bx == 107)
            {
                offsetID = uv_offset[0, 1];
                rotation = 3;
            }

            // look for individual corners
            else if (left_level_bits == 22)
            {
                // The corner tile [1, 1] is chosen by the first group found fully outside the
                // zone, tested in the order 22, 208, 11, 104.
                offsetID = uv_offset[1, 1];
                rotation = 3;
            }
            else if (top_level_bits == 208)
            {
                offsetID = uv_offset[1, 1];
                rotation = 0;
            }
            else if (right_level_bits == 11)
            {
                offsetID = uv_offset[1, 1];
                rotation = 2;
            }
            else if (base_level_bits == 104)
            {
                offsetID = uv_offset[1, 1];
                rotation = 1;
            }


            // offsetID is declared outside the loop, so a cell matching no case reuses the
            // previous cell's tile, with rotation 0.
            int v_idx = i * 4;

            vertices[v_idx + 0] = new Vector3(x_pos, offsetHeight, z_pos);
            // rotation shifts which vertex receives each UV corner: with rotation 1 the tile's
            // first corner goes to vertex 1, the second to vertex 2, the third to vertex 3 and the
            // fourth to vertex 0, turning the tile a quarter turn.
            uv[v_idx + ((rotation + 0) & 3)] = new Vector2(offsetID.x, offsetID.y);
            ++rotation;

            vertices[v_idx + 1] = new Vector3(x_pos + cellSize, offsetHeight, z_pos);
            uv[v_idx + ((rotation + 0) & 3)] = new Vector2(offsetID.x + offsetSize.x, offsetID.y);
            ++rotation;

            vertices[v_idx + 2] = new Vector3(x_pos + cellSize, offsetHeight, z_pos + cellSize);
            uv[v_idx + ((rotation + 0) & 3)] = new Vector2(offsetID.x + offsetSize.x, offsetID.y + offsetSize.y);
            ++rotation;

            vertices[v_idx + 3] = new Vector3(x_pos, offsetHeight, z_pos + cellSize);
            uv[v_idx + ((rotation + 0) & 3)] = new Vector2(offsetID.x, offsetID.y + offsetSize.y);


            int t_idx = i * 6;
			
            // Two triangles per quad, (2, 1, 0) and (3, 2, 0), sharing the diagonal between
            // vertices 0 and 2.
            triangles[t_idx + 0] = triangles[t_idx + 4] = v_idx + 2;
            triangles[t_idx + 1] = v_idx + 1;
            triangles[t_idx + 2] = triangles[t_idx + 5] = v_idx;
            triangles[t_idx + 3] = v_idx + 3;
        }

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // mesh's current vertex count.
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }

}
