/*
 * Builds a 2D navigation graph on the ground plane from obstacle outlines and a walkable border
 * outline, and answers path, line-of-sight and point-validity queries against it. initialize runs
 * collectnodes, which offsets each outline into a blocking polygon plus nodes, and then
 * collectedges, which links node pairs and counts the obstacles each edge crosses. removeObstacle
 * can then re-enable edges without a rebuild. findPath answers clear straight lines at once and
 * otherwise queues a request. tryNextFindPath runs one AStarPath search at a time using temporary
 * start and end nodes. requestDone removes those nodes and queues the result, and
 * processPendingPathCallbacks delivers it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

[System.Serializable]
public class Pathfinder : BasicSingleton<Pathfinder>
{
    /// <summary>
    /// Every edge collectedges built, in creation order; obstacles refer to edges by their position
    /// here through crossededges and ownedges. An edge's disabled value counts the obstacles it
    /// still crosses, so 0 means its two nodes are linked, and -1 marks an edge retired with one of
    /// its end obstacles.
    /// </summary>
    public List<PathfindEdge> edgelist = new List<PathfindEdge>();
    private PathRequest m_currentRequest = null;
    /// <summary>
    /// Obstacle order fixes each obstacle's node range and its entry in m_obstaclePolygonIndex, and
    /// the obstacle indexes stored during edge bookkeeping point into this list.
    /// </summary>
    public List<PathfinderObstacle> m_obstacles = new List<PathfinderObstacle>();
    /// <summary>
    /// Laid out as each obstacle's nodes in obstacle order, then the walkable border's nodes;
    /// during a search the temporary start and end nodes are appended last. PathNode.m_links holds
    /// indexes into this list.
    /// </summary>
    public List<PathNode> m_nodes = new List<PathNode>();
    private Queue<PathRequest> m_pathRequests = new Queue<PathRequest>();
    /// <summary>
    /// Set while a search coroutine runs; tryNextFindPath starts nothing new until requestDone
    /// clears it.
    /// </summary>
    private bool m_isProcessingPath = false;
    [SerializeField]
    private float m_obstacleExtrusion = 0.1f;
    private PathNode m_startNode = null;
    private PathNode m_endNode = null;
    private CWPolygon m_WalkableCollider;
    public bool m_showColliders = true;
    /// <summary>
    /// Number of obstacles that produced a polygon, which is also the index of the walkable border
    /// polygon in polygonlist once a walkable collider is set.
    /// </summary>
    private int obstaclepolygoncount;

    /// <summary>
    /// A finished search held until processPendingPathCallbacks runs, carrying the path, the
    /// success flag and the unit it belongs to.
    /// </summary>
    private class PathCallback
    {
        public System.Action<Vector2[], bool> m_callback;
        public Vector2[] m_path;
        public bool m_success;
        public int m_unitindex = -1;
        public void process()
        {
            m_callback(m_path, m_success);
        }
    }

    /// <summary>
    /// m_start can be replaced by a snapped point in tryNextFindPath; m_offset stays 0 unless the
    /// offset overload of findPath queued it.
    /// </summary>
    private class PathRequest
    {
        public Vector2 m_start;
        public Vector2 m_end;
        public float m_offset;
        public int m_unitindex;
        public System.Action<Vector2[], bool> m_callback;

        public PathRequest(Vector2 start, Vector2 end, System.Action<Vector2[], bool> callback, int unitindex, float offset = 0f)
        {
            m_start = start;
            m_end = end;
            m_callback = callback;
            m_offset = offset;
            m_unitindex = unitindex;
        }
    }

    private List<PathCallback> m_pendingPathCallbacks = new List<PathCallback>();

    public bool shouldBeActive(bool whenShowingPlanet)
    {
        return whenShowingPlanet;
    }

    public float obstacleExtrusion
    {
        get
        {
            return m_obstacleExtrusion;
        }
        set
        {
            m_obstacleExtrusion = value;
        }
    }
    public enum StateEvent
    {
        OnStarted,
        OnInvalid,
        OnChanged,
    }

    public event System.Action<StateEvent> m_onEventAction;
    /// <summary>
    /// Queued requests and undelivered results are discarded without their callbacks being invoked.
    /// </summary>
    public void cleanUp()
    {
        m_WalkableCollider = null;
        m_isProcessingPath = false;
        m_currentRequest = null;
        m_obstacles.Clear();
        edgelist.Clear();
        m_pathRequests.Clear();
        m_pendingPathCallbacks.Clear();
        m_nodes.Clear();
    }
    private void addPathCallback(System.Action<Vector2[], bool> callback, Vector2[] path, bool success, int unitindex)
    {
        PathCallback cb = new PathCallback();
        cb.m_callback = callback;
        // The stored path is a copy, so later changes to the array the search produced don't reach
        // the callback.
        cb.m_path = (Vector2[])path.Clone();
        cb.m_success = success;
        cb.m_unitindex = unitindex;
        m_pendingPathCallbacks.Add(cb);
    }
    /// <summary>
    /// Results are delivered in arrival order: each requester's callback runs first, then the same
    /// path is recorded with the game controller under its unit index.
    /// </summary>
    public void processPendingPathCallbacks()
    {
        foreach (PathCallback cb in m_pendingPathCallbacks)
        {
            cb.process();
            Singleton<GameController>.instance.gcp.AddPath(cb.m_path, cb.m_unitindex );
            
        }
        m_pendingPathCallbacks.Clear();
    }
    public void replayPathCallbacks()
    {
        int PC = Singleton<GameController>.instance.gcp.PC;
    }
    /// <summary>
    /// Both counts include the temporary start and end nodes while a search runs.
    /// </summary>
    public int nPathNodes
    {
        get
        {
            return m_nodes.Count;
        }
    }

    public int nNodes
    {
        get
        {
            return m_nodes.Count;
        }
    }
    /// <summary>
    /// m_normals, when set, holds one unit bisector per point. A disabled polygon is skipped by the
    /// public line-of-sight checks and the point queries.
    /// </summary>
    public class Polygon
    {
        public Vector2[] m_points;
        public Vector2[] m_normals;
        public bool enabled;

        public Polygon(Vector2[] points)
        {
            this.m_points = points;
            this.enabled = true;
        }

        public Polygon(Vector2[] points, Vector2[] normals)
        {
            this.m_points = points;
            this.m_normals = normals;
            this.enabled = true;
        }
        public Polygon()
        {
            this.enabled = true;
        }
    }

    /// <summary>
    /// True from the moment a request is dequeued until requestDone runs for it.
    /// </summary>
    public bool pendingRequest
    {
        get
        {
            return m_isProcessingPath;
        }
    }

    /// <summary>
    /// Obstacles or a walkable collider set after this call have no nodes or edges until it runs
    /// again.
    /// </summary>
    public void initialize()
    {
        generatemap2();
    }
    /// <summary>
    /// A null argument is ignored and the previous collider stays; collectnodes reads it only on
    /// the next rebuild.
    /// </summary>
    public void setWalkable(PathfinderWalkable walkable)
    {
        if (walkable != null)
        {
            m_WalkableCollider = walkable.GetComponent<CWPolygon>();
        }
    }
    /// <summary>
    /// Null and duplicate obstacles are ignored.
    /// </summary>
    public void addObstacle(PathfinderObstacle obstacle)
    {
        if (obstacle != null && !m_obstacles.Contains(obstacle))
        {
            m_obstacles.Add(obstacle);
        }
    }
    public void removeObstacle(PathfinderObstacle obstacle)
    {
       
        if (!m_obstacles.Contains(obstacle))
        {
            return;
        }
        // In Free or Replay mode the obstacle stays in m_obstacles, so the positions stored in
        // edges and in m_obstaclePolygonIndex stay valid, and the graph is patched in place
        // instead of rebuilt.
        if (BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Free || BasicSingleton<PlayfieldPlayerController>.instance.mode == PlayfieldPlayerController.Mode.Replay)
        {
            int pi = m_obstacles.IndexOf(obstacle);
            // Maps the obstacle's position to its polygon; -1 means it has no polygon or lies past
            // the map.
            pi = pi < m_obstaclePolygonIndex.Count ? m_obstaclePolygonIndex[pi] : -1;
            if (pi >= 0)
            {
                polygonlist[pi].enabled = false;
            }
            PathfinderObstacle po = obstacle;
            // Each edge passing through this obstacle loses one count. An edge crossing two
            // obstacles starts at 2, drops to 1 when the first goes and is relinked only when the
            // second goes and it reaches 0. An edge already retired at -1 only moves further below
            // zero, so it is never relinked.
            for (int k = 0; k < po.crossededges.Count; k++)
            {
                int ik = po.crossededges[k];
                PathfindEdge Pe = edgelist[ik];
                Pe.disabled--;
                if (Pe.disabled == 0)
                {
                    m_nodes[Pe.node1].m_links.Add(Pe.node2);
                    m_nodes[Pe.node2].m_links.Add(Pe.node1);
                }
            }
            // Edges ending on this obstacle's own nodes are unlinked if active and set to -1,
            // which the crossed-edge loop above never brings back to 0.
            for (int k = 0; k < po.ownedges.Count; k++)
            {
                int ik = po.ownedges[k];
                PathfindEdge Pe = edgelist[ik];
                if (Pe.disabled == 0)
                {
                    m_nodes[Pe.node1].m_links.Remove(Pe.node2);
                    m_nodes[Pe.node2].m_links.Remove(Pe.node1);
                }
                Pe.disabled = -1; //disable

            }
        }
        else
        {
            // In other modes the obstacle only leaves the list; its nodes, edges and polygon are
            // left as they are.
            m_obstacles.Remove(obstacle);
        }
    }
    List<Polygon> polygonlist = new List<Polygon>();
    List<int> m_obstaclePolygonIndex = new List<int>();
    /// <summary>
    /// Obstacle polygons in obstacle order, skipping obstacles without a collider, followed by the
    /// walkable border polygon.
    /// </summary>
    public List<Polygon> Polygons
    {
        get
        {
            return polygonlist;
        }
    }
    private void collectnodes()
    {
        
        m_nodes.Clear();
        polygonlist.Clear();
        m_obstaclePolygonIndex.Clear();
        obstaclepolygoncount = m_obstacles.Count;
        for (int i = 0; i < m_obstacles.Count; ++i)
        {
            PathfinderObstacle po = m_obstacles[i];
            // The nodes of this obstacle will occupy m_nodes from firstnodeindex for nodecount
            // entries, which collectedges relies on.
            po.firstnodeindex = m_nodes.Count;
            po.initialize();

            // Without a collider the obstacle gets no nodes and no polygon, and its map entry is
            // -1.
            if (po.m_obstacleCollider == null)
            {
                obstaclepolygoncount--;
                m_obstaclePolygonIndex.Add(-1);
                continue;
            }
            po.nodecount = po.m_obstacleCollider.m_Points.Count;
            //collect obstacle nodes
            
            Vector2 [] points = transformPointsXZ(po.m_obstacleCollider.m_Points.ToArray(), po.m_obstacleCollider.transform);
            // The blocking polygon is the outline offset by the shared extrusion plus the
            // obstacle's own extra amount, at least 0.01. Nodes sit a further 0.05 in the same
            // direction, which keeps them off the blocking outline itself.
            Vector2[] normalpolygon = extrudePolygon(points, -Mathf.Max(0.01f, m_obstacleExtrusion + po.m_extraExtrusion));
            Vector2[] extruded;
            Vector2[] normals;
            // These normals are computed on normalpolygon, so they pair with the points of the
            // polygon stored below.
            extrudePolygon(normalpolygon, -0.05f, out extruded, out normals);

            for (int j = 0; j < normalpolygon.Length; ++j)
            {
                m_nodes.Add(new PathNode(extruded[j], normals[j]));
            }
            // One map entry per obstacle, in obstacle order, pointing at the polygon just added.
            m_obstaclePolygonIndex.Add(polygonlist.Count);
            polygonlist.Add(new Polygon(normalpolygon, normals));
        }
        //add outer walkable nodes
        CWPolygon walkableop = m_WalkableCollider;

        if (walkableop != null)
        {

            Vector2[] points = transformPointsXZ(walkableop.m_Points.ToArray(), walkableop.transform);
            // The border uses positive distances, the opposite sign to obstacles.
            Vector2[] normalpolygon = extrudePolygon(points, Mathf.Max(0.01f, m_obstacleExtrusion));
            Vector2[] extruded;
            Vector2[] normals;
            extrudePolygon(normalpolygon, 0.05f, out extruded, out normals);



            // Only vertices for which isConcave is false become nodes; the others still shape the
            // border polygon but can't be waypoints.
            for (int i = 0; i < normalpolygon.Length; ++i)
            {
                if (!isConcave(extruded, i))
                {
                    m_nodes.Add(new PathNode(extruded[i]));
                }
            }
            // Appended after all obstacle polygons, so its index equals obstaclepolygoncount.
            polygonlist.Add(new Polygon(normalpolygon, normals));

        }
    }
    /// <summary>
    /// Three passes: obstacle nodes against obstacle nodes, obstacle nodes against border nodes,
    /// then border nodes around their ring. Candidates are tested against every polygon whether
    /// enabled or not; crossing a blocking one discards the edge, while crossing any other obstacle
    /// keeps it with a count of those crossings.
    /// </summary>
    private void collectedges()
    {
        bool searchOK = true;
        //collect edges
        List<int> passingpolygons = new List<int>();
        for (int i = 0; i < m_obstacles.Count; ++i)
        {
            PathfinderObstacle iObs = m_obstacles[i];
            // j starts at i, so each pair of obstacles is visited once and node pairs within the
            // same obstacle are tested too.
            for (int j = i; j < m_obstacles.Count; ++j)
            {
                // check obstacle to others

                PathfinderObstacle jObs = m_obstacles[j];
                for (int k = iObs.firstnodeindex; k < iObs.firstnodeindex + iObs.nodecount; ++k)
                {
                    for (int l = jObs.firstnodeindex; l < jObs.firstnodeindex + jObs.nodecount; ++l)
                    {

                        passingpolygons.Clear();
                        bool ok = true;
                        for (int m = 0; m < polygonlist.Count; ++m)
                        {
                            if (!checkLOS(m_nodes[k].m_pos, m_nodes[l].m_pos, polygonlist[m]))
                            {
                                // Edges through the obstacles at either end are rejected outright.
                                // Edges through index obstaclepolygoncount or above (the walkable
                                // border) are also rejected, because the border is never disabled.
                                // Edges through any other obstacle are kept and counted in
                                // passingpolygons.
                                if (m == m_obstaclePolygonIndex[i] || m == m_obstaclePolygonIndex[j] || m >= obstaclepolygoncount)
                                {
                                    ok = false;
                                    break; //not allowed, or its a wall that should not be disabled
                                }
                                // The polygon index is turned back into an obstacle index, which
                                // is the list crossededges lives on.
                                passingpolygons.Add(m_obstaclePolygonIndex.IndexOf(m));
                            }
                        }
                        if (!ok)
                        {
                            continue;
                        }

                        
                        if (ok == searchOK)
                        {
                            PathfindEdge Pe = new PathfindEdge();
                            Pe.node1 = k;
                            Pe.node2 = l;
                            // The count of crossed obstacles is the edge's starting disabled
                            // value; only an edge crossing none is linked now.
                            Pe.disabled = passingpolygons.Count;
                            int ei = edgelist.Count;
                            edgelist.Add(Pe);
                            if (Pe.disabled == 0)
                            {
                                m_nodes[k].m_links.Add(l);
                                m_nodes[l].m_links.Add(k);
                            }
                            

                            // add a reference to the edge on the crossed obstacles
                            for (int m = 0; m < passingpolygons.Count; ++m)
                            {
                                m_obstacles[passingpolygons[m]].crossededges.Add(ei);
                            }
                            // Both end obstacles own the edge; when i equals j it is added once.
                            m_obstacles[j].ownedges.Add(ei);
                            if (j != i)
                            {
                                m_obstacles[i].ownedges.Add(ei);
                            }
                        }
                    }
                }
            }
            //check obstacles to walkable borders
            int firstborder = m_obstacles[m_obstacles.Count - 1].firstnodeindex + m_obstacles[m_obstacles.Count - 1].nodecount;
            // With firstborder above, this bounds the border nodes, which collectnodes appended
            // after the last obstacle's range.
            int lastbordernode = m_nodes.Count;
           
            for (int k = iObs.firstnodeindex; k < iObs.firstnodeindex + iObs.nodecount; ++k)
            {
                for (int l = firstborder; l < lastbordernode; ++l)
                {
                    passingpolygons.Clear();
                    bool ok = true;
                    for (int m = 0; m < polygonlist.Count; ++m)
                    {
                        if (!checkLOS(m_nodes[k].m_pos, m_nodes[l].m_pos, polygonlist[m]))
                        {
                            // Only obstacle i's own polygon and the border block here; the border
                            // node belongs to no obstacle, so i alone owns the edge.
                            if (m == m_obstaclePolygonIndex[i] || m >= obstaclepolygoncount)
                            {
                                ok = false;
                                break; //not allowed, or its a wall that should not be disabled
                            }
                            passingpolygons.Add(m_obstaclePolygonIndex.IndexOf(m));
                        }
                    }
                    if (!ok)
                    {
                        continue;
                    }


                    if (ok == searchOK)
                    {
                        PathfindEdge Pe = new PathfindEdge();
                        Pe.node1 = k;
                        Pe.node2 = l;
                        Pe.disabled = passingpolygons.Count;
                        int ei = edgelist.Count;
                        edgelist.Add(Pe);
                        if (Pe.disabled == 0)
                        {
                            m_nodes[k].m_links.Add(l);
                            m_nodes[l].m_links.Add(k);
                        }

                        for (int m = 0; m < passingpolygons.Count; ++m)
                        {
                            m_obstacles[passingpolygons[m]].crossededges.Add(ei);
                        }
                        m_obstacles[i].ownedges.Add(ei);
                    }
                }
            }
            
           
           

        }
        //link the walkable border nodes to each other
        int firstwNode = m_obstacles.Count > 0 ? m_obstacles[m_obstacles.Count - 1].firstnodeindex + m_obstacles[m_obstacles.Count - 1].nodecount : 0;
        for (int i = m_nodes.Count, j = firstwNode; j < i; j++)
        {
            // Wraps the last border node to the first: with firstwNode 10 and 13 nodes, 10 links
            // to 11, 11 to 12 and 12 back to 10. These edges are always active.
            int next = ((j + 1 - firstwNode)% (i - firstwNode)) + firstwNode;
            PathfindEdge Pe = new PathfindEdge();
            Pe.node1 = j;
            Pe.node2 = next;
            Pe.disabled = 0;
            int ei = edgelist.Count;
            edgelist.Add(Pe);
            m_nodes[j].m_links.Add(next);
            m_nodes[next].m_links.Add(j);
        }
    }
    /// <summary>
    /// Nodes must come first, because collectedges reads each obstacle's node range and the polygon
    /// map that collectnodes fills. The time is logged in Stopwatch ticks, not milliseconds.
    /// </summary>
    private void generatemap2()
    {        
        long elapsed = Stopwatch.GetTimestamp();
        collectnodes();
        collectedges();
        long elapsed2 = Stopwatch.GetTimestamp() - elapsed;
        UnityEngine.Debug.Log("map generated: " + elapsed2 + " ticks");
    }

    // Public methods

    /// <summary>
    /// Path query. Add a new path request on the "path queue" and possibly issue processing
    /// </summary>
    /// <param name="end"></param>
    /// <param name="callback"></param>
    public virtual void findPath(Vector2 start, Vector2 end, System.Action<Vector2[], bool> callback, int unitindex)
    {
        // A clear straight line is answered at once and synchronously, bypassing the pending
        // queue, so processPendingPathCallbacks never records it.
        if (checkLOS(start, end))
        {
            callback(new Vector2[] { start, end }, true);
            return;
        }
        //ignore during replay
        if (Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay)
        {
            // In replay mode a blocked request is dropped and its callback is never called.
            return;
        }
        m_pathRequests.Enqueue(new PathRequest(start, end, callback, unitindex));
        tryNextFindPath();
    }
    /// <summary>
    /// Path query. Add a new path request on the "path queue" and possibly issue processing
    /// </summary>
    /// <param name="end"></param>
    /// <param name="callback"></param>
    public virtual void findPath(Vector2 start, Vector2 end, System.Action<Vector2[], bool> callback, float offset, int unitindex)
    {
        // Same flow as the overload above, but line of sight and the search both use offset to
        // shift polygon outlines.
        if (checkLOS(start, end, offset))
        {
            callback(new Vector2[] { start, end }, true);
            return;
        }
        //ignore during replay
        if (Singleton<GameController>.instance.m_playMode == GameCommandProcessor.Mode.Replay)
        {
            return;
        }
        m_pathRequests.Enqueue(new PathRequest(start, end, callback, unitindex, offset));
        tryNextFindPath();
    }
    /// <summary>
    /// Processes the next path query from the "path queue"
    /// </summary>
    private void tryNextFindPath()
    {
        // Only one search runs at a time; later requests wait until requestDone calls this again.
        if (m_isProcessingPath || m_pathRequests.Count <= 0)
        {
            return;
        }
        m_currentRequest = m_pathRequests.Dequeue();
        m_isProcessingPath = true;
        // A start outside the border or inside an enabled obstacle is moved to the nearest polygon
        // edge point before linking.
        if (!isPointValid(m_currentRequest.m_start))
        {
            m_currentRequest.m_start = getCloserEdgePoint(m_currentRequest.m_start);
        }
        // The temporary nodes go at the end of m_nodes, start first, so linkStart sees the start
        // as the last entry and linkEnd sees it as second to last.
        m_startNode = new PathNode(m_currentRequest.m_start);
        m_endNode = new PathNode(m_currentRequest.m_end);
        m_nodes.Add(m_startNode);
        linkStart(m_startNode, m_nodes);
        m_nodes.Add(m_endNode);
        linkEnd(m_endNode, m_nodes);
        // The search gets a snapshot array of the nodes and reports back through requestDone.
        StartCoroutine(AStarPath.calculate(m_startNode, m_endNode, m_nodes.ToArray(), requestDone, m_currentRequest.m_offset));
    }
    
    private void requestDone(Vector2[] path, bool success)
    {
        try
        {
            // The end node's reverse links must be removed while it is still in m_nodes, since its
            // index is found with IndexOf on each pass. Any exception, such as one from a -1 link
            // when no node qualified, is swallowed so the queue keeps moving.
            for (int i = 0; i < m_endNode.m_links.Count; i++)
            {
                m_nodes[m_endNode.m_links[i]].m_links.Remove(m_nodes.IndexOf(m_endNode));
            }
            m_nodes.Remove(m_endNode);
            m_nodes.Remove(m_startNode);

        }
        catch
        {
        }
        // Clearing the flag before tryNextFindPath lets the next queued request start at once.
        m_isProcessingPath = false;
        addPathCallback(m_currentRequest.m_callback, path, success, m_currentRequest.m_unitindex);
        tryNextFindPath();
    }
    /// <summary>
    /// Temporarily sets the transform's position to (x, z, 0), transforms the points and restores
    /// the old position; the array is changed in place and returned.
    /// </summary>
    private Vector2[] transformPoints(Vector2[] points, Transform t)
    {
        Vector3 oldpos = new Vector3();
        oldpos = t.position;
        t.position = new Vector3(t.position.x,t.position.z,0);
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = t.TransformPoint(points[i]);
        }
        t.position = oldpos;
        return points;
    }
    /// <summary>
    /// Each 2D point (x, y) is treated as local (x, 0, y) and the world x and z are kept. The array
    /// is overwritten in place, so callers pass a ToArray copy of the collider points.
    /// </summary>
    private Vector2[] transformPointsXZ(Vector2[] points, Transform t)
    {
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 v = t.TransformPoint(new Vector3( points[i].x,0,points[i].y));
            points[i].x = v.x;
            points[i].y = v.z;
        }
        return points;
    }
    /// <summary>
    /// Links the start node one way to the nearest node that already has links; nodes without links
    /// are skipped.
    /// </summary>
    private void linkStart(PathNode start, List<PathNode> toNodes)
    {
        Vector2 startpos = start.m_pos;
        float mindist = float.MaxValue;
        int minp = -1;
        // The bound excludes the last entry, which is the start node itself.
        for (int i = 0; i < toNodes.Count - 1; i++)
        {
            PathNode np = toNodes[i];
            if (np.m_links.Count == 0)
            {
                continue;
            }
            Vector2 d = startpos - np.m_pos;
            float dist = d.x * d.x + d.y * d.y;
            if (dist < mindist)
            {
                minp = i;
                mindist = dist;
            }
        }
        // If no node qualifies, -1 is stored.
        start.m_links.Add(minp);
    }
    private void linkEnd(PathNode end, List<PathNode> toNodes)
    {
        Vector2 endpos = end.m_pos;
        float mindist = float.MaxValue;
        int minp = -1;
        // The bound skips the start and end nodes at the end of the list. Unlike the start, the
        // end is linked both ways, and requestDone strips the reverse link afterwards.
        for (int i = 0; i < toNodes.Count - 2; i++)
        {
            PathNode np = toNodes[i];
            if (np.m_links.Count == 0)
            {
                continue;
            }
            Vector2 d = endpos - np.m_pos;
            float dist = d.x * d.x + d.y * d.y;
            if (dist < mindist)
            {
                minp = i;
                mindist = dist;
            }
        }
        end.m_links.Add(minp);
        toNodes[minp].m_links.Add(toNodes.IndexOf(end));
    }


    /// <summary>
    /// Blocked only when the segment crosses one of the polygon's edges, including the closing edge
    /// from the last point back to the first; a segment wholly inside or outside passes. The
    /// enabled flag is not checked here.
    /// </summary>
    private bool checkLOS(Vector2 posA, Vector2 posB, Polygon poly)
    {
        for (int i = 0; i < poly.m_points.Length; i++)
        {
            if (MathUtil.segmentsCross(posA, posB, poly.m_points[i], poly.m_points[(i + 1) % poly.m_points.Length]))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Each edge is tested after moving both ends along their stored normals by offset; polygons
    /// without normals use the plain test.
    /// </summary>
    private bool checkLOS(Vector2 posA, Vector2 posB, Polygon poly, float offset)
    {
        if (poly.m_normals == null)
        {
            return checkLOS(posA, posB, poly);
        }
        for (int i = 0; i < poly.m_points.Length; i++)
        {
            if (MathUtil.segmentsCross(posA, posB, poly.m_points[i] + poly.m_normals[i] * offset,
                poly.m_points[(i + 1) % poly.m_points.Length] + poly.m_normals[(i + 1) % poly.m_points.Length] * offset))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Only enabled polygons block, so obstacles removed in Free or Replay mode stop blocking here.
    /// A zero-length segment is always clear.
    /// </summary>
    public bool checkLOS(Vector2 posA, Vector2 posB)
    {
        if ((posA - posB).sqrMagnitude < Mathf.Epsilon)
        {
            return true;
        }
        for (int j = 0; j < polygonlist.Count; j++)
        {
            Polygon poly = polygonlist[j];
            if (poly.enabled && !checkLOS(posA,posB, poly))
            {
                return false;
            }
        }
        return true;
    }
    public bool checkLOS(Vector2 posA, Vector2 posB, float offset)
    {
        if ((posA - posB).sqrMagnitude < Mathf.Epsilon)
        {
            return true;
        }
        for (int j = 0; j < polygonlist.Count; j++)
        {
            Polygon poly = polygonlist[j];
            // The offset is negated before each polygon's vertices are moved along their normals.
            if (poly.enabled && !checkLOS(posA, posB, poly, -offset))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// The border polygon sits at index obstaclepolygoncount. It is offset by extrusion with
    /// MathUtil's own extrudePolygon, and a point outside the result is moved to the nearest point
    /// on it.
    /// </summary>
    public Vector2 forcePointToWalkable(Vector2 point, float extrusion)
    {
        Vector2 [] eum = MathUtil.extrudePolygon(polygonlist[obstaclepolygoncount].m_points, extrusion);
        if (MathUtil.isPointInPoly(eum, point))
        {
            return point;
        }
        else
        {
            return MathUtil.nearestPointOnPolygon(eum, point);
        }
    }
    /// <summary>
    /// Returns true with the point unchanged inside the border, true with it moved onto the border
    /// when within tolerance, and false with it untouched otherwise.
    /// </summary>
    public bool tryForcePointToWalkable(ref Vector2 point, float tolerance)
    {
        if (MathUtil.isPointInPoly(polygonlist[obstaclepolygoncount].m_points, point))
        {
            return true;
        }
        float distance = MathUtil.distanceFromPolygon(polygonlist[obstaclepolygoncount].m_points, point);
        if (distance <= tolerance)
        {
            point = MathUtil.nearestPointOnPolygon(polygonlist[obstaclepolygoncount].m_points, point);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The offset border is recomputed on every call.
    /// </summary>
    public bool isPointInWalkable(Vector2 point, float extrusion)
    {
        Vector2[] eum = MathUtil.extrudePolygon(polygonlist[obstaclepolygoncount].m_points, extrusion);
        bool iswithin = MathUtil.isPointInPoly(eum, point);
        return iswithin;
    }
    /// <summary>
    /// Uses the raw walkable collider outline in world X/Z, without the offsets collectnodes
    /// applies.
    /// </summary>
    public bool isPointInWalkable(Vector2 point)
    {
       
        bool iswithin = MathUtil.isPointInPoly(transformPointsXZ(m_WalkableCollider.m_Points.ToArray(), m_WalkableCollider.transform), point);
        return iswithin;
    }
    /// <summary>
    /// Valid means inside the border polygon, inside no enabled obstacle polygon and at least
    /// radius from each of them; an empty polygon list means invalid.
    /// </summary>
    public bool isPointValid(Vector2 point, float radius)
    {
        
        if (polygonlist.Count == 0)
        {
            return false;
        }
        if (obstaclepolygoncount > polygonlist.Count)
        {
            obstaclepolygoncount = polygonlist.Count;
        }
        if (!MathUtil.isPointInPoly(polygonlist[obstaclepolygoncount].m_points, point))
        {
            return false;
        }
        for (int i = 0; i < obstaclepolygoncount; ++i)
        {
            if (polygonlist[i].enabled == false)
            {
                continue;
            }
            bool isin = MathUtil.isPointInPoly(polygonlist[i].m_points, point);
            if (isin)
            {
                return false;
            }
            
        }
        // With radius 0.5, a point 0.3 from an obstacle outline fails here even though it lies
        // outside that polygon.
        for (int i = 0; i < obstaclepolygoncount; ++i)
        {
            if (polygonlist[i].enabled == false)
            {
                continue;
            }
            float dist = MathUtil.distanceFromPolygon(polygonlist[i].m_points, point);
            if (dist < radius)
            {
                return false;
            }
        }

        // Polygons after the border index, if any, are treated as obstacles; the border itself is
        // skipped.
        for (int i = obstaclepolygoncount +1 ; i < polygonlist.Count; ++i)
        {
            if (polygonlist[i].enabled == false)
            {
                continue;
            }
            bool isin = MathUtil.isPointInPoly(polygonlist[i].m_points, point);
            if (isin)
            {
                return false;
            }

        }
        return true;
    }
    /// <summary>
    /// Same checks as the radius overload without the distance test; with ignoreObstacles only the
    /// border test runs.
    /// </summary>
    public bool isPointValid(Vector2 point, bool ignoreObstacles = false)
    {

        if (polygonlist.Count == 0)
        {
            return false;
        }
        if (obstaclepolygoncount > polygonlist.Count )
        {
            obstaclepolygoncount = polygonlist.Count;
        }
        if (!MathUtil.isPointInPoly(polygonlist[obstaclepolygoncount].m_points, point))
        {
            return false;
        }
        if (ignoreObstacles)
        {
            return true;
        }
        for (int i = 0; i < obstaclepolygoncount; ++i)
        {
            if (polygonlist[i].enabled == false)
            {
                continue;
            }
            bool isin = MathUtil.isPointInPoly(polygonlist[i].m_points, point);
            if (isin)
            {
                return false;
            }

        }
        
        for (int i = obstaclepolygoncount + 1; i < polygonlist.Count; ++i)
        {
            if (polygonlist[i].enabled == false)
            {
                continue;
            }
            bool isin = MathUtil.isPointInPoly(polygonlist[i].m_points, point);
            if (isin)
            {
                return false;
            }

        }
        return true;
    }
    /// <summary>
    /// Moves each vertex dist along the unit bisector of its two edges. The sign flips on vertices
    /// isConcave reports, so every vertex moves to the same side of the outline whichever way its
    /// corner turns. The move is measured along the bisector, not perpendicular to the edges, and a
    /// vertex between collinear edges gets a zero bisector and stays put.
    /// </summary>
    public static Vector2[] extrudePolygon(Vector2[] points, float dist)
    {
        Vector2[] epoints = new Vector2[points.Length];
        for (int i = 0; i < points.Length; ++i)
        {
            Vector2 p0 = (points[(i + 1) % points.Length] - points[i]).normalized;
            Vector2 p1 = (points[i == 0 ? points.Length - 1 : i - 1] - points[i]).normalized;
            Vector2 p2 = (p0 + p1).normalized;
            p2 *= isConcave(points, i) ? dist : -dist;
            epoints[i] = points[i] + p2;
        }
        return epoints;
    }
    /// <summary>
    /// Same offset as above, also returning each vertex's bisector before the sign flip, which the
    /// offset line-of-sight test uses.
    /// </summary>
    public static void extrudePolygon(Vector2[] points, float dist, out Vector2[] extrudedPoints, out Vector2[] normals)
    {
        extrudedPoints = new Vector2[points.Length];
        normals = new Vector2[points.Length];
        for (int i = 0; i < points.Length; ++i)
        {
            Vector2 p0 = (points[(i + 1) % points.Length] - points[i]).normalized;
            Vector2 p1 = (points[i == 0 ? points.Length - 1 : i - 1] - points[i]).normalized;
            Vector2 p2 = (p0 + p1).normalized;
            normals[i] = p2;
            p2 *= isConcave(points, i) ? dist : -dist;
            extrudedPoints[i] = points[i] + p2;
        }
    }
    /// <summary>
    /// z is the cross product of the incoming edge and the outgoing edge; positive means a left
    /// turn. For (0,0), (1,0), (1,1) checked at (1,0): incoming (1,0), outgoing (0,1), z = 1, so it
    /// returns true. Collinear points give 0 and count as not concave.
    /// </summary>
    public static bool isConcave(Vector2 [] points, int point)
    {
        Vector2 p1 = points[point];
        Vector2 p2 = points[(point + 1) % points.Length];
        Vector2 p3 = points[(point == 0) ? points.Length - 1 : point - 1];
        Vector2 v1 = new Vector2(p1.x - p3.x, p1.y - p3.y);
        Vector2 v2 = new Vector2(p2.x - p1.x, p2.y - p1.y);
        float z = (v1.x * v2.y) - (v1.y * v2.x);
        return z > 0;
    }
    /// <summary>
    /// Picks the closest of two kinds of candidate. One is the perpendicular foot on each edge of
    /// every enabled polygon, kept only when it falls within the edge. The other is the nearest
    /// vertex of those polygons. With no enabled polygon the result is Vector2.zero.
    /// </summary>
    public Vector2 getCloserEdgePoint(Vector2 point)
    {
        List<Vector2> pnts = new List<Vector2>();
        Vector2 nearnode = Vector2.zero;
        float dn = Mathf.Infinity;
        Polygon rp = null;
        for (int j = 0; j < polygonlist.Count; j++)
        {
            rp = polygonlist[j];
            if (!rp.enabled)
            {
                continue;
            }
            for (int i = 0; i < rp.m_points.Length; ++i)
            {
                Vector2 v1 = rp.m_points[i];
                Vector2 v2 = rp.m_points[(i + 1) % rp.m_points.Length];
                Vector2 v = v2 - v1;
                // u is the position along the edge, 0 at v1 and 1 at v2. For point (0.5, 1) on
                // edge (0,0)-(2,0), u = 1 / 4 = 0.25 and the foot is (0.5, 0). A zero-length edge
                // gives a non-finite u that fails the range test.
                float u = Vector2.Dot(point - v1, v) / v.sqrMagnitude;
                if (u >= 0 && u <= 1)
                {
                    Vector2 projected = v1 + (u * v);
                    pnts.Add(projected);

                }
                float dd = (point - rp.m_points[i]).sqrMagnitude;
                if (dd < dn)
                {
                    dn = dd;
                    nearnode = rp.m_points[i];
                }
            }



        }

        // Adding the nearest vertex guarantees at least one candidate.
        pnts.Add(nearnode);
        float d = Mathf.Infinity;
        int minp = 0;
        for (int j = 0; j < pnts.Count; j++)
        {
            float dd = (point - pnts[j]).sqrMagnitude;
            if (dd < d)
            {
                d = dd;
                minp = j;
            }
        }

        return pnts[minp];
    }
    //get closest valid edge point 
    public  Vector2 getCloserEdgePoint2(Vector2 point)
    {
        // Like getCloserEdgePoint, but candidates come from each enabled polygon offset by 0.1,
        // and only points passing isPointValid are kept; if none is valid the result is
        // Vector2.zero.
        List<Vector2> pnts = new List<Vector2>();
        Vector2 nearnode = Vector2.zero;
        float dn = Mathf.Infinity;
        Polygon rp = null;
        Vector2 [] extp = null;
        for (int j = 0; j < polygonlist.Count; j++)
        {
            rp = polygonlist[j];
            if (!rp.enabled)
            {
                continue;
            }
            // The offset polygon has one point per original point, so index i pairs extp with
            // rp.m_points.
            extp = extrudePolygon(rp.m_points, 0.1f);
            for (int i = 0; i < extp.Length; ++i)
            {
                Vector2 v1 = extp[i];
                Vector2 v2 = extp[(i + 1) % extp.Length];
                Vector2 or1 = rp.m_points[i];
                Vector2 or2 = rp.m_points[(i + 1) % rp.m_points.Length];
                
                Vector2 v = v2 - v1;
                // The projection onto the offset edge's line is not clamped and can lie past its
                // ends. It is kept only if the segment from the point to it crosses the matching
                // original edge.
                Vector2 projpoint = Vector3.Project(point - v1, v2 - v1) + (Vector3)v1;//precise projection of point
                if (MathUtil.segmentsCross(point, projpoint, or1, or2))
                {
                    if (isPointValid(projpoint))
                    {//exclude if invalid .. 
                        pnts.Add(projpoint);
                    }
                }
                float dd = (point - extp[i]).sqrMagnitude;
                if (dd < dn && isPointValid(extp[i]))
                {
                    dn = dd;
                    nearnode = extp[i];
                }
            }
        }

        pnts.Add(nearnode);//wont be null
        float d = Mathf.Infinity;
        int minp = 0;
        for (int j = 0; j < pnts.Count; j++)
        {
            float dd = (point - pnts[j]).sqrMagnitude;
            if (dd < d)
            {
                d = dd;
                minp = j;
            }
        }

        return pnts[minp];
    }
}
