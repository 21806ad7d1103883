/*
 * Finds a route between two PathNodes with A* search over a graph whose node links hold indices
 * into a shared node array, then passes the resulting points to a callback. calculate drives the
 * search with a priority queue ordered by PathNode.CompareTo and a closed set, using straight-line
 * distance for both move cost and the remaining-distance estimate. Costs and parent links are
 * written onto the nodes themselves, and retrace follows those parent links back from the end to
 * build the path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

internal static class AStarPath
{

    /// <summary>
    /// Runs the whole search the first time the enumerator is advanced, then yields once. The
    /// callback fires only on the next advance, with the path and true, or with an empty array and
    /// false when the open list empties without reaching endNode.
    /// </summary>
    public static IEnumerator calculate(PathNode startNode, PathNode endNode, PathNode[] nodes, System.Action<Vector2[], bool> callback, float offset = 0)
    {
        PriorityQueue<PathNode> openList = new PriorityQueue<PathNode>(nodes.Length);
        HashSet<PathNode> closedList = new HashSet<PathNode>();
        bool success = false;

        openList.add(startNode);
        while (openList.count > 0)
        {
            PathNode node = openList.removeFirst();
            closedList.Add(node);

            if (node == endNode)
            {
                success = true;
                break;
            }
            else
            {
                // m_links values are indices into the nodes array passed in here.
                foreach (var neighbour in (from index in node.m_links select nodes[index]))
                {
                    if (closedList.Contains(neighbour))
                        continue;

                    float moveCost = node.m_gCost + getDistance(node, neighbour);
                    // A neighbour is rescored when reaching it through this node is cheaper, or
                    // when it is not queued yet; in that case any cost left on it from an earlier
                    // search is overwritten.
                    if (moveCost < neighbour.m_gCost || !openList.contains(neighbour))
                    {
                        neighbour.m_gCost = moveCost;
                        neighbour.m_hCost = getDistance(neighbour, endNode);
                        neighbour.m_parent = node;
                        if (!openList.contains(neighbour))
                        {
                            openList.add(neighbour);
                        }
                        else
                        {
                            // A node already in the open list whose cost drops is reordered in
                            // the queue.
                            openList.updateItem(neighbour);
                        }
                    }

                }
            }
        }

        yield return null;

        if (success)
        {
            callback(retrace(startNode, endNode, offset), true);
        }
        else
        {
            callback(new Vector2[0], false);
        }
    }

    /// <summary>
    /// Walks m_parent from endNode back to startNode, so it needs the parent chain left by a
    /// successful search. Every point except the start is shifted against its normal by offset: pos
    /// (3,2), normal (0,1) and offset 0.5 give (3,1.5).
    /// </summary>
    private static Vector2[] retrace(PathNode startNode, PathNode endNode, float offset = 0)
    {
        List<Vector2> path = new List<Vector2>();

        for (PathNode node = endNode; node != startNode; node = node.m_parent)
        {
            path.Add(node.m_pos - node.m_normal * offset);
        }

        path.Add(startNode.m_pos);
        path.Reverse();
        return path.ToArray();
    }

    private static float getDistance(PathNode a, PathNode b)
    {
        // Plain Euclidean distance, serving both as the edge cost and as the heuristic.
        var distance = (a.m_pos - b.m_pos).magnitude;

        return distance;
    }
}

public class PathNode : IPriorityQueueElem<PathNode>, System.IComparable<PathNode>
{
    public List<int> m_links = new List<int>();

    public Vector2 m_pos;
    public Vector2 m_normal;

    public float m_gCost = 1;
    public float m_hCost;

    public PathNode m_parent;

    int m_index;

    public PathNode(Vector2 pos)
    {
        m_pos = pos;
    }

    public PathNode(Vector2 pos, Vector2 normal)
    {
        this.m_pos = pos;
        this.m_normal = normal;
    }

    public float fCost
    {
        get { return m_gCost + m_hCost; }
    }

    public int index
    {
        get
        {
            return this.m_index;
        }
        set
        {
            this.m_index = value;
        }
    }

    /// <summary>
    /// The result is negated, so a lower fCost, or a lower hCost on a tie, compares as greater.
    /// </summary>
    public int CompareTo(PathNode other)
    {
        int compare = fCost.CompareTo(other.fCost);
        if (compare == 0)
        {
            compare = m_hCost.CompareTo(other.m_hCost);
        }

        return -compare;
    }

}

public class PathfindEdge
{
    public int node1;
    public int node2;
    public int disabled;
}
