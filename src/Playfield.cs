using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The base map: the terrain, the buildings on it and the cell grid they stand on. The grid has
/// gridSize x gridSize cells of cellSize world units centred on gridOrigo; cell (x, z) is index
/// x + z * gridSize and starts at ((x - gridSize/2) * cellSize, (z - gridSize/2) * cellSize).
/// grid holds the drop zone id of each cell (0 outside every zone); a second grid holds the
/// building standing on each cell.
/// </summary>
public class Playfield : BasicSingleton<Playfield>
{
    public int m_gridSize = 128;
    public float m_cellSize = 2.0f;
    public Vector2 m_gridOrigo = Vector2.zero;
    public Material m_dropzoneMaterial;
    public GameObject m_gridObject;

    /// <summary>
    /// Where buildings are put; the planet scene's buildings node when there is one.
    /// </summary>
    public Transform m_buildingsRootTransform;

    /// <summary>
    /// The planet whose layout is shown; null for replays and freestyle.
    /// </summary>
    [HideInInspector] public Planet m_planet;
    [HideInInspector] public string m_curTerName = string.Empty;
    /// <summary>
    /// A building placed for a purchase that is not confirmed yet.
    /// </summary>
    [HideInInspector] public Building m_aboutToBuy;
    /// <summary>
    /// Ids of the buildings under construction by build team 1 and 2 in the layout initialize
    /// loads next (replays); -1 for none.
    /// </summary>
    [HideInInspector] public short m_buildingUnderConstr = -1;
    [HideInInspector] public short m_buildingUnderConstr2 = -1;

    public static SpaceportMarker m_spaceportMarker;

    public const int c_landingPadCount = 8;
    static LandingPadMarker[] s_landingPadMarkers = new LandingPadMarker[c_landingPadCount];
    static List<PlayfieldDropzone> s_dropzones = new List<PlayfieldDropzone>();
    static int s_dropzoneIdCounter = 0;

    /// <summary>
    /// The cells a building covers: width x height cells from cell (x, y).
    /// </summary>
    struct Footprint
    {
        public int x, y, width, height;
    }

    List<Building> m_buildings = new List<Building>();
    int[] m_grid;
    Building[] m_buildingGrid;
    Dictionary<Building, Footprint> m_footprints = new Dictionary<Building, Footprint>();
    GameObject m_terrain;
    bool m_isReady = false;
    bool m_rebuildInProgress = false;
    bool m_gridVisible = false;
    short m_nextBuildingId = 0;
    List<OfflineUpgradeTimer> m_startedTimers = new List<OfflineUpgradeTimer>();

    public List<Building> buildings { get { return m_buildings; } }
    public int gridSize { get { return m_gridSize; } }
    public float cellSize { get { return m_cellSize; } }
    public Vector2 gridOrigo { get { return m_gridOrigo; } }
    public int[] grid { get { ensureGrid(); return m_grid; } }
    public Material dropzoneMaterial { get { return m_dropzoneMaterial; } }
    public List<PlayfieldDropzone> dropzones { get { s_dropzones.RemoveAll(x => x == null); return s_dropzones; } }

    public override void Awake()
    {
        base.Awake();
        ensureGrid();
    }

    void ensureGrid()
    {
        int n = m_gridSize * m_gridSize;
        if (m_grid == null || m_grid.Length != n)
        {
            m_grid = new int[n];
            m_buildingGrid = new Building[n];
        }
    }

    Transform buildingsRoot
    {
        get
        {
            if (m_buildingsRootTransform == null)
            {
                PlanetRoot root = CWScene<PlanetRoot>.instance;
                m_buildingsRootTransform = (root != null && root.buildingsNode != null) ? root.buildingsNode : transform;
            }
            return m_buildingsRootTransform;
        }
    }

    #region landing pads and markers

    public static void SetLandingPadMarker(int index, LandingPadMarker marker)
    {
        if (index < 0 || index >= c_landingPadCount)
        {
            Debug.LogWarning("Playfield: landing pad marker index " + index + " is out of range");
            return;
        }
        s_landingPadMarkers[index] = marker;
    }

    public LandingPadMarker GetLandingPadMarker(int index)
    {
        if (index < 0 || index >= c_landingPadCount || s_landingPadMarkers[index] == null)
        {
            return null;
        }
        return s_landingPadMarkers[index];
    }

    /// <summary>
    /// Registers a drop zone and gives it its id, which its cells in grid carry.
    /// </summary>
    public static int addDropzone(PlayfieldDropzone dropzone)
    {
        s_dropzones.RemoveAll(x => x == null);
        if (!s_dropzones.Contains(dropzone))
        {
            s_dropzones.Add(dropzone);
        }
        return ++s_dropzoneIdCounter;
    }

    public PlayfieldDropzone findDropzone(Vector2 position)
    {
        int cell = cellIndex(position);
        if (cell >= 0 && grid[cell] != 0)
        {
            return dropzones.FirstOrDefault(x => x.m_dropZoneID == grid[cell]);
        }
        return dropzones.FirstOrDefault(x => x.contains(position));
    }

    public void setDropzonesVisible(bool visible)
    {
        foreach (PlayfieldDropzone dropzone in dropzones)
        {
            dropzone.isEnabled = visible;
        }
    }

    /// <summary>
    /// Marks the cells whose centres lie in each registered drop zone with its id, then lets the
    /// zones build their meshes from them. Cells on the grid border stay outside every zone.
    /// </summary>
    void setupDropzones()
    {
        ensureGrid();
        Array.Clear(m_grid, 0, m_grid.Length);
        foreach (PlayfieldDropzone dropzone in dropzones)
        {
            List<Vector2> points = dropzone.points;
            if (points == null || points.Count < 3)
            {
                continue;
            }
            Vector2 min = points[0], max = points[0];
            foreach (Vector2 p in points)
            {
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            int x0 = Mathf.Max(1, cellX(min.x)), x1 = Mathf.Min(m_gridSize - 2, cellX(max.x));
            int z0 = Mathf.Max(1, cellZ(min.y)), z1 = Mathf.Min(m_gridSize - 2, cellZ(max.y));
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    if (dropzone.contains(cellCenter(x, z)))
                    {
                        m_grid[x + z * m_gridSize] = dropzone.m_dropZoneID;
                    }
                }
            }
            dropzone.initialize();
        }
    }

    #endregion

    #region grid

    int cellX(float worldX)
    {
        return Mathf.FloorToInt((worldX - m_gridOrigo.x) / m_cellSize) + m_gridSize / 2;
    }

    int cellZ(float worldZ)
    {
        return Mathf.FloorToInt((worldZ - m_gridOrigo.y) / m_cellSize) + m_gridSize / 2;
    }

    Vector2 cellCenter(int x, int z)
    {
        return new Vector2((x - m_gridSize / 2 + 0.5f) * m_cellSize + m_gridOrigo.x, (z - m_gridSize / 2 + 0.5f) * m_cellSize + m_gridOrigo.y);
    }

    bool isCellInGrid(int x, int z)
    {
        return x >= 0 && z >= 0 && x < m_gridSize && z < m_gridSize;
    }

    /// <summary>
    /// The cell index of a world point, -1 outside the grid.
    /// </summary>
    int cellIndex(Vector2 p)
    {
        int x = cellX(p.x), z = cellZ(p.y);
        return isCellInGrid(x, z) ? x + z * m_gridSize : -1;
    }

    static void footprintSize(Building b, out int w, out int h)
    {
        w = 1;
        h = 1;
        if (b != null && b.m_playfieldObstacle != null)
        {
            w = Mathf.Max(1, b.m_playfieldObstacle.m_cellWidth);
            h = Mathf.Max(1, b.m_playfieldObstacle.m_cellHeight);
        }
    }

    /// <summary>
    /// The cells a building covers when its centre is at pos (snapped to the cells).
    /// </summary>
    Footprint footprint(Building b, Vector2 pos)
    {
        int w, h;
        footprintSize(b, out w, out h);
        int x0 = Mathf.RoundToInt((pos.x - m_gridOrigo.x) / m_cellSize - w * 0.5f) + m_gridSize / 2;
        int z0 = Mathf.RoundToInt((pos.y - m_gridOrigo.y) / m_cellSize - h * 0.5f) + m_gridSize / 2;
        return new Footprint { x = x0, y = z0, width = w, height = h };
    }

    /// <summary>
    /// The centre nearest to pos at which the building's footprint lines up with the cells.
    /// </summary>
    public Vector2 snapPosition(Building b, Vector2 pos)
    {
        Footprint fp = footprint(b, pos);
        return new Vector2((fp.x - m_gridSize / 2 + fp.width * 0.5f) * m_cellSize + m_gridOrigo.x,
                           (fp.y - m_gridSize / 2 + fp.height * 0.5f) * m_cellSize + m_gridOrigo.y);
    }

    /// <summary>
    /// The building takes the cells under it that no other building holds.
    /// </summary>
    void occupy(Building b)
    {
        ensureGrid();
        vacate(b);
        Footprint fp = footprint(b, b.position);
        m_footprints[b] = fp;
        stamp(b, fp);
    }

    void stamp(Building b, Footprint fp)
    {
        for (int z = fp.y; z < fp.y + fp.height; z++)
        {
            for (int x = fp.x; x < fp.x + fp.width; x++)
            {
                if (isCellInGrid(x, z) && m_buildingGrid[x + z * m_gridSize] == null)
                {
                    m_buildingGrid[x + z * m_gridSize] = b;
                }
            }
        }
    }

    static bool overlaps(Footprint a, Footprint b)
    {
        return a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;
    }

    /// <summary>
    /// Frees the building's cells; a building it stood over (while misplaced) takes them back.
    /// </summary>
    void vacate(Building b)
    {
        Footprint fp;
        if (!m_footprints.TryGetValue(b, out fp))
        {
            return;
        }
        for (int z = fp.y; z < fp.y + fp.height; z++)
        {
            for (int x = fp.x; x < fp.x + fp.width; x++)
            {
                if (isCellInGrid(x, z) && ReferenceEquals(m_buildingGrid[x + z * m_gridSize], b))
                {
                    m_buildingGrid[x + z * m_gridSize] = null;
                }
            }
        }
        m_footprints.Remove(b);
        foreach (KeyValuePair<Building, Footprint> other in m_footprints)
        {
            if (overlaps(fp, other.Value))
            {
                stamp(other.Key, other.Value);
            }
        }
    }

    /// <summary>
    /// True when the building fits at pos: its cells are on the grid, outside every drop zone and
    /// free of other buildings.
    /// </summary>
    public bool isBuildingPosValid(Building b, Vector2 pos)
    {
        ensureGrid();
        Footprint fp = footprint(b, pos);
        for (int z = fp.y; z < fp.y + fp.height; z++)
        {
            for (int x = fp.x; x < fp.x + fp.width; x++)
            {
                if (!isCellInGrid(x, z) || x == 0 || z == 0 || x == m_gridSize - 1 || z == m_gridSize - 1)
                {
                    return false;
                }
                int i = x + z * m_gridSize;
                if (m_grid[i] != 0)
                {
                    return false;
                }
                Building other = m_buildingGrid[i];
                if (other != null && !ReferenceEquals(other, b))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// A point units may stand on: walkable and outside every building.
    /// </summary>
    public bool isPointValid(Vector2 point)
    {
        if (BasicSingleton<Pathfinder>.isCreated() && BasicSingleton<Pathfinder>.instance.Polygons.Count > 0)
        {
            return BasicSingleton<Pathfinder>.instance.isPointValid(point);
        }
        int cell = cellIndex(point);
        if (cell < 0)
        {
            return false;
        }
        ensureGrid();
        Building b = m_buildingGrid[cell];
        return b == null || !b.isAlive;
    }

    public Building findBuildingOnGrid(Vector2 point)
    {
        int cell = cellIndex(point);
        if (cell < 0)
        {
            return null;
        }
        ensureGrid();
        Building b = m_buildingGrid[cell];
        return b != null ? b : null;
    }

    /// <summary>
    /// The living, attackable buildings within radius of center (measured to their outline),
    /// found through the cells around center.
    /// </summary>
    public List<Killable> findKillableBuildingsInRadiusByGrid(Vector2 center, float radius)
    {
        List<Killable> result = new List<Killable>();
        foreach (Building b in buildingsAroundByGrid(center, radius))
        {
            if (b.distanceFrom(center) <= radius)
            {
                result.Add(b);
            }
        }
        return result;
    }

    public Building findClosestBuildingInRadiusByGrid(Vector2 center, float radius)
    {
        Building closest = null;
        float best = float.MaxValue;
        foreach (Building b in buildingsAroundByGrid(center, radius))
        {
            float d = b.distanceFrom(center);
            if (d <= radius && d < best)
            {
                best = d;
                closest = b;
            }
        }
        return closest;
    }

    HashSet<Building> buildingsAroundByGrid(Vector2 center, float radius)
    {
        ensureGrid();
        HashSet<Building> found = new HashSet<Building>();
        int x0 = Mathf.Max(0, cellX(center.x - radius)), x1 = Mathf.Min(m_gridSize - 1, cellX(center.x + radius));
        int z0 = Mathf.Max(0, cellZ(center.y - radius)), z1 = Mathf.Min(m_gridSize - 1, cellZ(center.y + radius));
        for (int z = z0; z <= z1; z++)
        {
            for (int x = x0; x <= x1; x++)
            {
                Building b = m_buildingGrid[x + z * m_gridSize];
                if (b != null && b.isAlive && b.m_attackable && b.gameObject.activeInHierarchy)
                {
                    found.Add(b);
                }
            }
        }
        return found;
    }

    /// <summary>
    /// The nearest living, attackable building within radius of p, measured to its outline.
    /// </summary>
    public Building findClosestBuildingInRadius(Vector2 p, float radius)
    {
        Building closest = null;
        float best = float.MaxValue;
        foreach (Building b in m_buildings)
        {
            if (b == null || !b.isAlive || !b.m_attackable || !b.gameObject.activeInHierarchy)
            {
                continue;
            }
            float d = b.distanceFrom(p);
            if (d <= radius && d < best)
            {
                best = d;
                closest = b;
            }
        }
        return closest;
    }

    public void setGridVisible(bool visible)
    {
        m_gridVisible = visible;
        if (m_gridObject != null)
        {
            m_gridObject.SetActive(visible);
        }
    }

    public bool isGridVisible()
    {
        return m_gridVisible;
    }

    #endregion

    #region buildings

    /// <summary>
    /// The buildings that are part of the layout (an unconfirmed purchase is not).
    /// </summary>
    public List<Building> getBuildings()
    {
        return m_buildings.Where(b => b != null && b.m_upgradeTypeInProgess != Building.eUpgradeProcessType.NotBoughtYet).ToList();
    }

    public int getBuildingAmount(string typeName)
    {
        string baseName = CWUtil.getPrefabBaseClassName(typeName);
        return m_buildings.Count(b => b != null && b.m_upgradeTypeInProgess != Building.eUpgradeProcessType.NotBoughtYet &&
                                      (b.typeName == typeName || b.typeName == baseName));
    }

    public bool isNoBuildingDeployPending()
    {
        return m_aboutToBuy == null;
    }

    /// <summary>
    /// The buildings a build team works on.
    /// </summary>
    public List<Building> getUpgradingBuildings()
    {
        return m_buildings.Where(b => b != null && b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade).ToList();
    }

    /// <summary>
    /// Of the buildings a build team works on, the one that costs the fewest quanta to finish now
    /// (its price is left in its m_upgradeEconomy.remainingRushQuanta); null when none.
    /// </summary>
    public Building getCheapestUpgradingBuildingToFinish()
    {
        Building cheapest = null;
        int best = int.MaxValue;
        foreach (Building b in getUpgradingBuildings())
        {
            int quanta = b.calculateRemainingUpgradeQuanta();
            if (quanta < best)
            {
                best = quanta;
                cheapest = b;
            }
        }
        // Computing another building's price may have changed nothing of the cheapest, but its
        // price is stored last so callers read it.
        if (cheapest != null)
        {
            cheapest.calculateRemainingUpgradeQuanta();
        }
        return cheapest;
    }

    public int getBuildTeamCount()
    {
        bool secondBuilder = Singleton<OfferController>.isCreated() && Singleton<OfferController>.instance.hasSecondBuilder();
        return secondBuilder ? 2 : 1;
    }

    public int getFreeBuildTeamCount()
    {
        return Mathf.Max(0, getBuildTeamCount() - getUpgradingBuildings().Count);
    }

    /// <summary>
    /// The lowest build team number (1 or 2) no other building is constructed by.
    /// </summary>
    public int getFreeBuildTeamIndex(Building forBuilding)
    {
        int index = 1;
        while (m_buildings.Any(b => b != null && !ReferenceEquals(b, forBuilding) && b.underConstructionIndex == index &&
                                    b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade))
        {
            index++;
        }
        return index;
    }

    GameObject createBuildingObject(string typeName, int level)
    {
        if (!Singleton<CWFactory>.isCreated() && Singleton<CWFactory>.m_appQuit)
        {
            return null;
        }
        return Singleton<CWFactory>.instance.create(CWUtil.getPrefabBaseClassName(typeName), Mathf.Max(1, level), buildingsRoot, false);
    }

    /// <summary>
    /// Makes a building of a type and level at a ground position and (unless told not to) puts it
    /// on the field. Level 0 is a building not constructed yet; it looks like level 1. Null when
    /// the type has no prefab.
    /// </summary>
    public Building createBuilding(string typeName, int level, Vector2 position, bool addToField = true)
    {
        GameObject go = createBuildingObject(typeName, level);
        if (go == null)
        {
            return null;
        }
        Building b = go.GetComponent<Building>();
        if (b == null)
        {
            Debug.LogWarning("Playfield: " + typeName + " is no building");
            Destroy(go);
            return null;
        }
        b.m_level = level;
        b.refreshUpgradeEconomy();
        go.transform.position = new Vector3(position.x, 0f, position.y);
        if (addToField)
        {
            addBuilding(b);
        }
        return b;
    }

    /// <summary>
    /// Puts a building that already exists on the field: it gets an id, its cells and its
    /// obstacle.
    /// </summary>
    public void addBuilding(Building b)
    {
        if (b == null || m_buildings.Contains(b))
        {
            return;
        }
        if (b.buildingId < 0 || m_buildings.Any(x => x != null && x.buildingId == b.buildingId))
        {
            b.buildingId = m_nextBuildingId;
        }
        m_nextBuildingId = (short)Mathf.Max(m_nextBuildingId, b.buildingId + 1);
        LandingPadComponent pad = b.m_landingPadComponent;
        if (pad != null && pad.m_markerIndex < 0 && b.m_specialBuildingType != Building.eSpecialBuildingType.SpacePort)
        {
            // A landing pad stands on the first marker no other pad holds (layouts keep the pads in
            // marker order, so a loaded pad gets its own again).
            pad.m_markerIndex = Enumerable.Range(0, HeroMarker.staticIndex).FirstOrDefault(i =>
                !m_buildings.Any(x => x != null && x.m_landingPadComponent != null && x.m_landingPadComponent.m_markerIndex == i));
            LandingPadMarker marker = GetLandingPadMarker(pad.m_markerIndex);
            if (marker != null)
            {
                b.transform.position = new Vector3(marker.transform.position.x, 0f, marker.transform.position.z);
            }
        }
        m_buildings.Add(b);
        if (b.m_playfieldObstacle != null)
        {
            b.m_playfieldObstacle.refresh();
        }
        occupy(b);
    }

    /// <summary>
    /// Moves a building to a new place (snapped to the cells); false when it does not fit there.
    /// </summary>
    public bool moveBuilding(Building b, Vector2 position)
    {
        Vector2 snapped = snapPosition(b, position);
        if (!isBuildingPosValid(b, snapped))
        {
            return false;
        }
        setBuildingPosition(b, snapped);
        refreshPathfinder();
        return true;
    }

    /// <summary>
    /// Puts the building at a position whether it fits or not, and takes its cells there.
    /// </summary>
    public void setBuildingPosition(Building b, Vector2 position)
    {
        b.transform.position = new Vector3(position.x, b.transform.position.y, position.y);
        if (b.m_playfieldObstacle != null)
        {
            b.m_playfieldObstacle.refresh();
            b.m_playfieldObstacle.reset();
        }
        if (m_buildings.Contains(b))
        {
            occupy(b);
        }
    }

    public void removeBuilding(Building b)
    {
        if (b == null)
        {
            return;
        }
        if (BasicSingleton<PlayfieldPlayerController>.isCreated() && BasicSingleton<PlayfieldPlayerController>.instance.selectedBuilding == b)
        {
            BasicSingleton<PlayfieldPlayerController>.instance.deselectBuilding();
        }
        if (ReferenceEquals(m_aboutToBuy, b))
        {
            m_aboutToBuy = null;
        }
        vacate(b);
        m_buildings.Remove(b);
        removeObstacles(b);
        b.onRemoved();
        b.gameObject.SetActive(false);
        Destroy(b.gameObject);
        refreshPathfinder();
    }

    public void removeSelectedBuilding()
    {
        if (BasicSingleton<PlayfieldPlayerController>.isCreated())
        {
            removeBuilding(BasicSingleton<PlayfieldPlayerController>.instance.selectedBuilding);
        }
    }

    public string getSelectedName()
    {
        if (!BasicSingleton<PlayfieldPlayerController>.isCreated())
        {
            return string.Empty;
        }
        Building selected = BasicSingleton<PlayfieldPlayerController>.instance.selectedBuilding;
        return selected != null ? selected.name : string.Empty;
    }

    /// <summary>
    /// Swaps a building for the same type at another level (made from that level's prefab) on the
    /// same spot, keeping its id and selection. Without a prefab the building itself takes the
    /// level.
    /// </summary>
    public Building replaceBuilding(Building old, int newLevel)
    {
        GameObject go = createBuildingObject(old.typeName, newLevel);
        Building nb = go != null ? go.GetComponent<Building>() : null;
        if (nb == null)
        {
            if (go != null)
            {
                Destroy(go);
            }
            old.factoryInit(newLevel);
            return old;
        }

        bool wasSelected = old.isSelected;
        PlayfieldPlayerController controller = BasicSingleton<PlayfieldPlayerController>.isCreated() ? BasicSingleton<PlayfieldPlayerController>.instance : null;
        if (wasSelected && controller != null)
        {
            controller.deselectBuilding();
        }

        go.transform.position = old.transform.position;
        go.transform.rotation = old.transform.rotation;
        nb.m_level = newLevel;
        nb.buildingId = old.buildingId;
        if (old.m_miner != null && nb.m_miner != null)
        {
            nb.m_miner.m_lastMiningTimeUtc = old.m_miner.m_lastMiningTimeUtc;
        }
        if (old.m_landingPadComponent != null && nb.m_landingPadComponent != null && nb.m_landingPadComponent.m_markerIndex < 0)
        {
            nb.m_landingPadComponent.m_markerIndex = old.m_landingPadComponent.m_markerIndex;
        }

        int index = m_buildings.IndexOf(old);
        vacate(old);
        removeObstacles(old);
        if (index >= 0)
        {
            m_buildings[index] = nb;
        }
        else
        {
            m_buildings.Add(nb);
        }
        if (nb.m_playfieldObstacle != null)
        {
            nb.m_playfieldObstacle.refresh();
        }
        occupy(nb);
        old.gameObject.SetActive(false);
        Destroy(old.gameObject);
        addObstacles(nb);
        refreshPathfinder();

        if (wasSelected && controller != null)
        {
            controller.selectBuilding(nb);
        }
        return nb;
    }

    /// <summary>
    /// Puts every built mine of a type on the level its type reached.
    /// </summary>
    public void minesLevelUp(string typeName, int level, bool silent, bool save)
    {
        foreach (Building b in m_buildings.ToList())
        {
            if (b == null || b.typeName != typeName || b.m_level == 0 || b.m_level == level || b.isUpgrading() ||
                b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet)
            {
                continue;
            }
            replaceBuilding(b, level);
        }
        if (!silent)
        {
            Debug.LogFormat("Mines of type {0} are now level {1}", typeName, level);
        }
        if (save)
        {
            MessageDispatcher.sendMessage(PendingEconomyOperation.PlayerInteraction);
        }
    }

    /// <summary>
    /// Places a building of the given type for the player to position and confirm; the returned
    /// building is NotBoughtYet and its m_pendingEcOp buys it. Replaces an earlier unconfirmed
    /// one.
    /// </summary>
    public Building placeBuildingToBuy(PendingEconomyOperation operation)
    {
        if (operation == null || string.IsNullOrEmpty(operation.m_prefabTypeName))
        {
            return null;
        }
        if (m_aboutToBuy != null)
        {
            removeBuilding(m_aboutToBuy);
        }
        bool isMine = operation.m_operationType == PendingEconomyOperation.eOperationType.DeployMine;
        int prefabLevel = isMine ? Mathf.Max(1, Singleton<EconomyController>.instance.getMineLevel(operation.m_prefabTypeName)) : 1;

        Vector2 start = Vector2.zero;
        if (BasicSingleton<PlayfieldCameraController>.isCreated())
        {
            start = BasicSingleton<PlayfieldCameraController>.instance.m_position;
        }

        Building b = createBuilding(operation.m_prefabTypeName, prefabLevel, start, false);
        if (b == null)
        {
            return null;
        }
        b.m_level = 0;
        setBuildingPosition(b, findFreePosition(b, start));
        addBuilding(b);

        PendingEconomyOperation buy = new PendingEconomyOperation();
        buy.m_operationType = operation.m_operationType;
        buy.m_economyData = operation.m_economyData;
        buy.m_prefabTypeName = b.typeName;
        buy.m_timedUpgrade = operation.m_timedUpgrade;
        buy.m_targetBuilding = b;
        b.m_pendingEcOp = buy;
        b.m_upgradeTypeInProgess = Building.eUpgradeProcessType.NotBoughtYet;
        b.m_upgradeEconomy = operation.m_economyData;
        m_aboutToBuy = b;

        if (BasicSingleton<PlayfieldPlayerController>.isCreated())
        {
            BasicSingleton<PlayfieldPlayerController>.instance.selectBuilding(b);
        }
        return b;
    }

    /// <summary>
    /// The confirmed purchase of m_aboutToBuy: it becomes part of the layout.
    /// </summary>
    public void onBuildingBought(Building b)
    {
        if (ReferenceEquals(m_aboutToBuy, b))
        {
            m_aboutToBuy = null;
        }
        b.m_pendingEcOp = null;
        if (b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet)
        {
            b.m_upgradeTypeInProgess = Building.eUpgradeProcessType.None;
        }
        occupy(b);
        addObstacles(b);
        refreshPathfinder();
        // Selected anew, its popups drop the buy buttons and show what the building can do now.
        if (BasicSingleton<PlayfieldPlayerController>.isCreated() && BasicSingleton<PlayfieldPlayerController>.instance.selectedBuilding == b)
        {
            BasicSingleton<PlayfieldPlayerController>.instance.deselectBuilding();
            BasicSingleton<PlayfieldPlayerController>.instance.selectBuilding(b);
        }
    }

    /// <summary>
    /// The free spot nearest to start where the building fits, searched in rings of cells.
    /// </summary>
    public Vector2 findFreePosition(Building b, Vector2 start)
    {
        Vector2 origin = snapPosition(b, start);
        if (isBuildingPosValid(b, origin))
        {
            return origin;
        }
        for (int ring = 1; ring < m_gridSize / 2; ring++)
        {
            for (int dz = -ring; dz <= ring; dz++)
            {
                for (int dx = -ring; dx <= ring; dx++)
                {
                    if (Mathf.Abs(dx) != ring && Mathf.Abs(dz) != ring)
                    {
                        continue;
                    }
                    Vector2 p = origin + new Vector2(dx * m_cellSize, dz * m_cellSize);
                    if (isBuildingPosValid(b, p))
                    {
                        return p;
                    }
                }
            }
        }
        return origin;
    }

    #endregion

    #region setup and teardown

    public bool isPlayfieldReady()
    {
        return m_isReady;
    }

    /// <summary>
    /// Called by each building that has refilled its HP; notes when none is rebuilding any more.
    /// </summary>
    public void checkAllRebuildComplete()
    {
        bool rebuilding = m_buildings.Any(b => b != null && b.isAlive && b.curHP < b.m_maxHP);
        if (m_rebuildInProgress && !rebuilding)
        {
            Debug.Log("Playfield: all buildings are rebuilt");
        }
        m_rebuildInProgress = rebuilding;
    }

    public bool isRebuildInProgress()
    {
        return m_rebuildInProgress;
    }

    /// <summary>
    /// Builds a layout: its terrain (kept when it is the one shown) and its buildings. A live
    /// layout is a planet being shown now; its landing pads take the player's troops at the home
    /// base and its miners their collection times. A layout that is not live (a replay) marks the
    /// buildings m_buildingUnderConstr and m_buildingUnderConstr2 as under construction.
    /// </summary>
    public void initialize(PlayfieldSaveLoadData data, bool live = true)
    {
        m_isReady = false;
        ensureGrid();
        if (data == null)
        {
            data = new PlayfieldSaveLoadData();
        }

        m_planet = (live && Singleton<GameController>.isCreated()) ? Singleton<GameController>.instance.activePlanet : null;
        loadTerrain(data.m_terrainPrefabName);

        foreach (PlayfieldSaveLoadData.sBuildingData bdata in data.m_buildingData)
        {
            if (string.IsNullOrEmpty(bdata.PrefabName))
            {
                continue;
            }
            Building b = createBuilding(bdata.PrefabName, bdata.Level, new Vector2(bdata.PosX, bdata.PosY));
            if (b == null)
            {
                Debug.LogWarning("Playfield: could not make building " + bdata.PrefabName + " level " + bdata.Level);
                continue;
            }
            if (live && b.m_miner != null && bdata.MinerLastCollected.Ticks != 0)
            {
                b.m_miner.m_lastMiningTimeUtc = bdata.MinerLastCollected;
            }
            if (!live)
            {
                if (b.buildingId == m_buildingUnderConstr)
                {
                    b.underConstructionIndex = 1;
                }
                else if (b.buildingId == m_buildingUnderConstr2)
                {
                    b.underConstructionIndex = 2;
                }
            }
        }
        m_buildingUnderConstr = -1;
        m_buildingUnderConstr2 = -1;

        finishSetup(live);
    }

    /// <summary>
    /// Takes the terrain and buildings already in the scene (freestyle mode) as the layout.
    /// </summary>
    public void freestyleInitialize()
    {
        m_isReady = false;
        ensureGrid();
        m_planet = null;
        CWTerrain terrain = FindObjectOfType(typeof(CWTerrain)) as CWTerrain;
        if (terrain != null)
        {
            m_terrain = terrain.gameObject;
            m_curTerName = CWUtil.getPrefabBaseClassName(terrain.name);
        }
        foreach (Building b in FindObjectsOfType<Building>())
        {
            addBuilding(b);
        }
        finishSetup(false);
    }

    void loadTerrain(string terrainName)
    {
        if (terrainName == null)
        {
            terrainName = string.Empty;
        }
        if (m_terrain != null && terrainName == m_curTerName)
        {
            return;
        }
        destroyTerrain();
        m_curTerName = terrainName;
        if (terrainName.Length == 0)
        {
            return;
        }
        Transform parent = CWScene<PlanetRoot>.instance != null ? CWScene<PlanetRoot>.instance.playfieldNode : null;
        m_terrain = Singleton<CWFactory>.instance.create(terrainName, -1, parent, false);
        if (m_terrain == null)
        {
            Debug.LogWarning("Playfield: no terrain " + terrainName);
        }
    }

    void destroyTerrain()
    {
        if (m_terrain != null)
        {
            m_terrain.SetActive(false);
            Destroy(m_terrain);
        }
        m_terrain = null;
        m_curTerName = string.Empty;
        s_dropzones.Clear();
        s_dropzoneIdCounter = 0;
        if (m_grid != null)
        {
            Array.Clear(m_grid, 0, m_grid.Length);
        }
    }

    void finishSetup(bool live)
    {
        setupDropzones();

        foreach (HeroMarker marker in FindObjectsOfType<HeroMarker>())
        {
            marker.initialize();
        }

        bool atHome = live && Singleton<GameController>.isCreated() && Singleton<GameController>.instance.isAtHomeBase();
        foreach (Building b in m_buildings.ToList())
        {
            if (b != null && b.m_landingPadComponent != null && atHome)
            {
                b.m_landingPadComponent.attachToTroop();
                if (b.m_landingPadComponent.m_markerIndex >= 0)
                {
                    setBuildingPosition(b, b.position);
                }
            }
        }

        setupPathfinder();
        setGridVisible(m_gridVisible);
        checkAllRebuildComplete();
        m_isReady = true;
    }

    void addObstacles(Building b)
    {
        if (!BasicSingleton<Pathfinder>.isCreated() || b == null || b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.NotBoughtYet)
        {
            return;
        }
        foreach (PathfinderObstacle obstacle in b.GetComponentsInChildren<PathfinderObstacle>(true))
        {
            BasicSingleton<Pathfinder>.instance.addObstacle(obstacle);
        }
    }

    void removeObstacles(Building b)
    {
        if (!BasicSingleton<Pathfinder>.isCreated() || b == null)
        {
            return;
        }
        foreach (PathfinderObstacle obstacle in b.GetComponentsInChildren<PathfinderObstacle>(true))
        {
            BasicSingleton<Pathfinder>.instance.m_obstacles.Remove(obstacle);
        }
    }

    void setupPathfinder()
    {
        if (!BasicSingleton<Pathfinder>.isCreated())
        {
            return;
        }
        Pathfinder pathfinder = BasicSingleton<Pathfinder>.instance;
        pathfinder.m_obstacles.Clear();
        PathfinderWalkable walkable = m_terrain != null ? m_terrain.GetComponentInChildren<PathfinderWalkable>(true) : null;
        if (walkable == null)
        {
            walkable = FindObjectOfType(typeof(PathfinderWalkable)) as PathfinderWalkable;
        }
        pathfinder.setWalkable(walkable);
        foreach (Building b in m_buildings)
        {
            addObstacles(b);
        }
        // Built now, even while the planet is hidden (loaded from the map or the journal): a graph
        // left from the base shown before would steer the units of a battle and of its replay.
        if (walkable != null)
        {
            pathfinder.initialize();
        }
    }

    /// <summary>
    /// Rebuilds the path graph after the buildings changed (only outside battles, whose graph must
    /// stay as the battle began).
    /// </summary>
    void refreshPathfinder()
    {
        if (!BasicSingleton<Pathfinder>.isCreated() || FindObjectOfType(typeof(PathfinderWalkable)) == null)
        {
            return;
        }
        if (BasicSingleton<PlayfieldPlayerController>.isCreated() && m_isReady &&
            BasicSingleton<PlayfieldPlayerController>.instance.mode != PlayfieldPlayerController.Mode.Editor)
        {
            return;
        }
        BasicSingleton<Pathfinder>.instance.initialize();
    }

    /// <summary>
    /// Takes the layout away: every building (and, unless kept, the terrain). resetCamera also
    /// puts the playfield camera back to its start.
    /// </summary>
    public void cleanUp(bool keepTerrain, bool resetCamera = false)
    {
        m_isReady = false;
        if (BasicSingleton<PlayfieldPlayerController>.isCreated())
        {
            BasicSingleton<PlayfieldPlayerController>.instance.deselectBuilding();
        }
        foreach (Building b in m_buildings.ToList())
        {
            if (b != null)
            {
                b.onRemoved();
                b.gameObject.SetActive(false);
                Destroy(b.gameObject);
            }
        }
        m_buildings.Clear();
        m_footprints.Clear();
        m_aboutToBuy = null;
        m_nextBuildingId = 0;
        m_rebuildInProgress = false;
        if (m_buildingGrid != null)
        {
            Array.Clear(m_buildingGrid, 0, m_buildingGrid.Length);
        }
        if (BasicSingleton<Pathfinder>.isCreated())
        {
            BasicSingleton<Pathfinder>.instance.m_obstacles.Clear();
        }
        if (!keepTerrain)
        {
            destroyTerrain();
        }
        m_planet = null;
        if (resetCamera && BasicSingleton<PlayfieldCameraController>.isCreated())
        {
            BasicSingleton<PlayfieldCameraController>.instance.reset();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_dropzones.Clear();
        s_dropzoneIdCounter = 0;
    }

    /// <summary>
    /// Places the space port with the hero's landing pad at the space port marker (once), and
    /// binds it to the hero's troop.
    /// </summary>
    public void spawnHero()
    {
        if (!Singleton<GameController>.isCreated() || !Singleton<GameController>.instance.isAtHomeBase())
        {
            return;
        }
        Building port = m_buildings.FirstOrDefault(b => b != null && b.m_specialBuildingType == Building.eSpecialBuildingType.SpacePort);
        if (port == null)
        {
            if (m_spaceportMarker == null || PrefabSingleton<CWPlayer>.instance == null || PrefabSingleton<CWPlayer>.instance.m_playerProfile == null)
            {
                return;
            }
            string raceName = CWUtil.getRaceName(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race);
            string portName = (string.IsNullOrEmpty(raceName) ? "T" : raceName.Substring(0, 1)) + "_SpacePort";
            Vector3 p = m_spaceportMarker.transform.position;
            port = createBuilding(portName, 1, new Vector2(p.x, p.z));
            if (port == null)
            {
                return;
            }
            port.isMoveable = false;
            addObstacles(port);
            refreshPathfinder();
        }
        if (port.m_landingPadComponent != null)
        {
            if (port.m_landingPadComponent.m_markerIndex < 0)
            {
                port.m_landingPadComponent.m_markerIndex = HeroMarker.staticIndex;
            }
            port.m_landingPadComponent.attachToTroop();
        }
    }

    #endregion

    #region offline timers

    /// <summary>
    /// The home base is left: its running processes get offline timers, which finish them while
    /// it is not shown.
    /// </summary>
    public void startOfflineUpgradeTimers()
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        if (player == null)
        {
            return;
        }
        player.m_offlineUpgradeTimers.RemoveAll(t => t != null && t.GetType() == typeof(OfflineUpgradeTimer));
        m_startedTimers.Clear();

        foreach (Building b in getUpgradingBuildings())
        {
            m_startedTimers.Add(OfflineUpgradeTimer.forBuilding(b));
        }
        foreach (CWPlayer.Troop troop in player.getTroops())
        {
            if (troop != null && troop.isLoading())
            {
                m_startedTimers.Add(OfflineUpgradeTimer.forTroop(troop));
            }
        }
        UnitTypeDescriptor descriptor = player.getUpgradingUnitTypeDescriptor();
        if (descriptor != null)
        {
            m_startedTimers.Add(OfflineUpgradeTimer.forUnitType(descriptor));
        }
        player.m_offlineUpgradeTimers.AddRange(m_startedTimers);
    }

    Building findUpgradedBuilding(OfflineUpgradeTimer timer)
    {
        return m_buildings.FirstOrDefault(x => x != null && x.typeName == timer.m_typeName && x.m_level == timer.m_level &&
                                               (x.position - timer.m_position).sqrMagnitude < 1f);
    }

    /// <summary>
    /// The home base is shown again and its offline timers end. A construction that still runs
    /// goes back onto its building; one that ended while away (the stored layout and the XP were
    /// done by its timer) ends on a building kept in memory too. A building left unconstructed
    /// (level 0) with no running construction starts it anew.
    /// </summary>
    public void killOfflineUpgradeTimers()
    {
        CWPlayer player = PrefabSingleton<CWPlayer>.instance;
        if (player == null)
        {
            return;
        }
        player.getTroops();     // reads the player's stored state, with the constructions that ran on
        List<OfflineUpgradeTimer> timers = player.m_offlineUpgradeTimers.Where(t => t != null && t.GetType() == typeof(OfflineUpgradeTimer)).ToList();
        foreach (OfflineUpgradeTimer timer in m_startedTimers.Union(timers))
        {
            if (timer.m_type != Building.eUpgradeProcessType.SelfUpgrade)
            {
                continue;
            }
            Building b = findUpgradedBuilding(timer);
            if (b == null)
            {
                continue;
            }
            if (timer.m_state == OfflineUpgradeTimer.State.ToDestroy)
            {
                if (b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.SelfUpgrade)
                {
                    b.finishUpgrade(false);
                }
            }
            else if (!b.isUpgrading())
            {
                b.restoreUpgrade(timer.m_startTime, timer.m_duration, timer.m_economy, timer.m_teamIndex);
            }
        }
        player.m_offlineUpgradeTimers.RemoveAll(t => timers.Contains(t));
        m_startedTimers.Clear();

        foreach (Building b in m_buildings.ToList())
        {
            if (b != null && b.m_level == 0 && b.m_upgradeTypeInProgess == Building.eUpgradeProcessType.None && GameData.isCreated())
            {
                EconomyData economy = Singleton<CWFactory>.instance.isMine(b.typeName)
                    ? GameData.instance.getBuildRequirement(b.typeName, Mathf.Max(1, Singleton<EconomyController>.instance.getMineLevel(b.typeName)))
                    : GameData.instance.getUpgradeRequirement(b.typeName, 1);
                b.startUpgrade(economy, true);
            }
        }
    }

    #endregion
}
