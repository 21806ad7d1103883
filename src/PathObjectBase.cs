/*
 * Builds a Hermite path from child transforms and answers position, direction and waypoint queries
 * along it. Awake collects the main and control points into parallel lists and, when constant
 * sampling is on, precomputes m_numSections samples with chord lengths. getSampleAtPos then either
 * interpolates those samples by distance or evaluates the curve directly. Positions are taken in
 * waypoint units, where the integer part picks a segment and the fraction is the Hermite
 * parameter. Collection must happen before the path objects are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0219 
#pragma warning disable 0414


public class PathObjectBase : MonoBehaviour
{
    #region Control variables

    //draw editor and set values
    public bool m_loopPath = false;
    /// <summary>
    /// Used both as the sample count for constant sampling and as the number of gizmo steps per
    /// segment.
    /// </summary>
    public int m_numSections = 60;
    public bool m_showSections = true;
    public float m_sizeOfSections = 0.05f;

    public bool m_hidePathOnRuntime = true;
    /// <summary>
    /// When true, queries use precomputed samples spaced by travelled distance; when false, they
    /// evaluate the curve at the raw parameter.
    /// </summary>
    public bool m_constantSampling = true;
    public string m_controlInObjectName = "In";
    public string m_controlOutObjectName = "Out";
    public Color m_handColor = Color.yellow;
    public Color m_pathColor = Color.cyan;

    #endregion Control variables


    #region Path mesh

    /// <summary>
    /// The three lists are parallel: index i holds waypoint i and its In and Out controls.
    /// </summary>
    private List<Vector3> m_mainPoints = new List<Vector3>();

    private List<Vector3> m_controlsIn = new List<Vector3>();

    private List<Vector3> m_controlsOut = new List<Vector3>();

    public List<Vector3> mainPoints
    {
        get { return m_mainPoints; }
    }

    // Our path length control variables
    private float m_totalLength = 0f;	// Total path Length
    /// <summary>
    /// Filled by updatePathSamples; m_samplesLengths[i] is the chord from sample i-1 to sample i.
    /// </summary>
    private Vector3[] m_positionSamples;
    private Vector3[] m_rotationSamples;
    private float[] m_samplesLengths;
    private int[] m_waypointSamples;

    #endregion Path mesh

    #region MonoBehaviour Functions

    void Awake()
    {
        // Reads the children before hidePath deactivates them.
        collectControlPoints();

        //update samples If needed
        if (m_constantSampling)
        {
            updatePathSamples();
        }
        else
        {
            // Without sampling, the length is just the waypoint count, matching getLength.
            m_totalLength = m_mainPoints.Count;
        }

        //show only spline objects if specified in hide option
        if (m_hidePathOnRuntime)
        {
            hidePath();
        }
    }

    void Start()
    {
        //show only spline objects if specified in hide option
        if (m_hidePathOnRuntime)
        {
            hidePath();
        }
    }

    #endregion MonoBehaviour Functions

    /// <summary>
    /// Returns the waypoint count, not a distance, so callers give getSampleAtPos positions in
    /// waypoint units.
    /// </summary>
    public float getLength()
    {
        return m_mainPoints.Count;
    }

    /// <summary>
    /// Keeps the first point and reverses the rest: [A,B,C,D] becomes [A,D,C,B].
    /// </summary>
    private List<Vector3> getBackwardCoords(List<Vector3> points)
    {
        List<Vector3> tmpNewPoints = new List<Vector3>();
        tmpNewPoints.Add(points[0]);
        for (int i = points.Count - 1; i > 0; i--)
        {
            tmpNewPoints.Add(points[i]);
        }
        return tmpNewPoints;
    }

    /// <summary>
    /// Each direct child adds one main point, and its grandchildren whose names match the In and
    /// Out settings add control points, in child order.
    /// </summary>
    private void collectControlPoints()
    {
        foreach (Transform child in transform)
        {
            m_mainPoints.Add(child.transform.position);

            foreach (Transform child2 in child.transform)
            {
                if (child2.name == m_controlInObjectName)
                {
                    m_controlsIn.Add(child2.transform.position);
                }

                if (child2.name == m_controlOutObjectName)
                {
                    m_controlsOut.Add(child2.transform.position);
                }
            }
        }
    }

    //hided spline transforms
    private void hidePath()
    {
        // GetComponentsInChildren also returns this object's own transform, so its object is
        // deactivated along with the waypoints.
        Transform[] allChilds = GetComponentsInChildren<Transform>();
        for (int i = 0; i < allChilds.Length; i++)
        {
            allChilds[i].gameObject.SetActive(false);
        }
    }

    #region path sampling

    /// <summary>
    /// Samples the curve at evenly spaced parameters and sums the chord lengths between them into
    /// m_totalLength. With no main points, the arrays are allocated but left empty.
    /// </summary>
    public void updatePathSamples()
    {
        m_totalLength = 0f;
        float pos = 0f;
        int samples = m_numSections;
        m_positionSamples = new Vector3[samples];
        m_rotationSamples = new Vector3[samples];
        m_samplesLengths = new float[samples];
        m_waypointSamples = new int[samples];

        if (m_mainPoints.Count == 0)
        {
            return;
        }

        // The parameter range is Count-1 for an open path and Count for a loop. Four open points
        // and 60 samples give a step of 3/59, about 0.051.
        float step = (1f / (samples - 1)) * ((m_loopPath) ? m_mainPoints.Count : (m_mainPoints.Count - 1));

        for (int i = 0; i < samples - 1; i++)
        {
            m_positionSamples[i] = computePositionAtPos(pos);
            m_rotationSamples[i] = computeRotationAtPos(pos);
            m_waypointSamples[i] = getWaypointFromPos(pos);
            // The first sample has zero length, so lengths sum from the start point.
            m_samplesLengths[i] = (i == 0) ? 0 : Vector3.Distance(m_positionSamples[i], m_positionSamples[i - 1]);
            m_totalLength += m_samplesLengths[i];
            pos += step;
        }

        m_positionSamples[samples - 1] = computePositionAtPos((m_loopPath) ? 0 : 1);
        m_rotationSamples[samples - 1] = computeRotationAtPos((m_loopPath) ? 0 : 1);
        m_waypointSamples[samples - 1] = getWaypointFromPos((m_loopPath) ? 0 : 1);

        // Only a looped path counts the closing chord; on an open path the last length stays 0.
        if (m_loopPath)
        {
            m_samplesLengths[samples - 1] = Vector3.Distance(m_positionSamples[samples - 1], m_positionSamples[samples - 2]);
            m_totalLength += m_samplesLengths[samples - 1];
        }
    }

    /// <summary>
    /// Both branches return the same three outputs; m_constantSampling alone picks the method.
    /// </summary>
    public void getSampleAtPos(float pos, out Vector3 position, out Vector3 rotation, out int waypoint)
    {
        if (m_constantSampling)
        {
            getPreSampledAtPos(pos, out position, out rotation, out waypoint);
        }
        else
        {
            computeSampledAtPos(pos, out position, out rotation, out waypoint);
        }
    }

    private void computeSampledAtPos(float pos, out Vector3 position, out Vector3 rotation, out int waypoint)
    {
        position = computePositionAtPos(pos);
        rotation = computeRotationAtPos(pos);
        waypoint = getWaypointFromPos(pos);
    }

    /// <summary>
    /// Turns pos into a fraction of the total sampled length, adds up sample lengths until that
    /// distance is passed, then lerps between the two samples around it. With lengths 0,2,2 and a
    /// target of 3, i = 2 reaches 4, and alpha = 1 - (4-3)/2 = 0.5 gives the midpoint of samples 1
    /// and 2.
    /// </summary>
    private void getPreSampledAtPos(float pos, out Vector3 position, out Vector3 rotation, out int waypoint)
    {
        pos /= m_mainPoints.Count;
        // C# remainder keeps the sign, so a negative pos stays negative here.
        pos %= 1;
        float curLenth = pos * m_totalLength;
        float length = 0f;

        for (int i = 1; i < m_positionSamples.Length; i++)
        {
            length += m_samplesLengths[i];
            if (length >= curLenth)
            {
                float alpha = 1f - ((length - curLenth) / (m_samplesLengths[i]));
                if (m_loopPath)
                {
                    position = Vector3.Lerp(m_positionSamples[i - 1], m_positionSamples[i], alpha);
                    rotation = Vector3.Lerp(m_rotationSamples[i - 1], m_rotationSamples[i], alpha);
                }
                else if (i >= m_positionSamples.Length - 1)
                {
                    position = m_positionSamples[i - 1];
                    rotation = m_rotationSamples[i - 1];
                }
                else
                {
                    position = Vector3.Lerp(m_positionSamples[i - 1], m_positionSamples[i], alpha);
                    rotation = Vector3.Lerp(m_rotationSamples[i - 1], m_rotationSamples[i], alpha);
                }

                if (pos >= 1)
                {
                    if (m_loopPath)
                    {
                        waypoint = 0;
                    }
                    else
                    {
                        waypoint = m_mainPoints.Count - 1;
                    }
                }
                else
                {
                    waypoint = m_waypointSamples[i - 1];
                }

                return;
            }
        }

        // Reached only when the summed lengths never reach the target, for example through float
        // rounding; it returns the last sample.
        position = m_positionSamples[m_positionSamples.Length - 1];
        rotation = m_rotationSamples[m_positionSamples.Length - 1];
        waypoint = m_mainPoints.Count - 1;
        return;
    }

    /// <summary>
    /// Needs at least one main point and a control of each kind per point. On a loop, pos 3.25 with
    /// four points gives segment 3→0 at t = 0.25; on an open path, pos 3 or more falls back to pos
    /// 0.
    /// </summary>
    public Vector3 computePositionAtPos(float pos)
    {
        if (!m_loopPath && pos >= (m_mainPoints.Count - 1))
        {
            pos = 0f;
        }

        int startIndex = Mathf.FloorToInt(pos);
        float perc = pos - startIndex;
        startIndex %= m_mainPoints.Count;
        int endIndex = (startIndex + 1) % m_mainPoints.Count;
        
        return MathUtil.getHermitePos(m_mainPoints[startIndex], m_mainPoints[endIndex], m_controlsIn[endIndex], m_controlsOut[startIndex], perc);
    }

    /// <summary>
    /// Uses the same segment and wrap rules as computePositionAtPos, but returns the curve
    /// direction from MathUtil.getHermiteRot.
    /// </summary>
    public Vector3 computeRotationAtPos(float pos)
    {
        if (!m_loopPath && pos >= (m_mainPoints.Count - 1))
        {
            pos = 0f;
        }

        int startIndex = (int)Mathf.Floor(pos);
        float perc = pos - startIndex;
        startIndex %= m_mainPoints.Count;
        int endIndex = (startIndex + 1) % m_mainPoints.Count;
        return MathUtil.getHermiteRot(m_mainPoints[startIndex], m_mainPoints[endIndex], m_controlsIn[endIndex], m_controlsOut[startIndex], perc);
    }

    /// <summary>
    /// Returns the floor of pos, and adds Count once if that is negative: -0.5 floors to -1 and
    /// gives Count-1.
    /// </summary>
    public int getWaypointFromPos(float pos)
    {
        if (!m_loopPath && pos >= (m_mainPoints.Count - 1))
        {
            pos = 0f;
        }
        float step = 1f / (m_mainPoints.Count);
        int curPoint = Mathf.FloorToInt(pos);

        if (curPoint < 0)
        {
            curPoint += m_mainPoints.Count;
        }

        return curPoint;
    }

    #endregion path sampling

    #region Editor debug functions

    /// <summary>
    /// The same drawing as PathObject's version but without the step limit, so any section count is
    /// drawn.
    /// </summary>
    void OnDrawGizmos()
    {
        List<Vector3> mainPoints = new List<Vector3>();
        List<Vector3> controlsIn = new List<Vector3>();
        List<Vector3> controlsOut = new List<Vector3>();

        foreach (Transform child in gameObject.transform)
        {
            //first we have to parse all main points
            mainPoints.Add(child.transform.position);

            foreach (Transform child2 in child.transform)
            {
                if (child2.name == m_controlInObjectName)
                {
                    controlsIn.Add(child2.transform.position);
                }

                if (child2.name == m_controlOutObjectName)
                {
                    controlsOut.Add(child2.transform.position);
                }
            }
        }

        //draw control handles
        Gizmos.color = m_handColor;
        for (int i = 0; i < mainPoints.Count; i++)
        {
            Gizmos.DrawLine(mainPoints[i], controlsIn[i]);
            Gizmos.DrawLine(mainPoints[i], controlsOut[i]);
        }

        //draw a cube at each main points
        for (int i = 0; i < mainPoints.Count; i++)
        {
            Gizmos.DrawCube(mainPoints[i], Vector3.one);
        }

        Gizmos.color = m_pathColor;

        //and last, draw path lines
        if (controlsIn.Count >= mainPoints.Count && controlsOut.Count >= mainPoints.Count)
        {
            for (int a = 0; a < mainPoints.Count - ((m_loopPath) ? 0 : 1); a++)
            {
                int b = (a + 1) % mainPoints.Count;

                float step = 1f / m_numSections;

                Vector3 lastPos = new Vector3(0f, 0f, 0f);
                for (float f = 0; f < 1 + step; f += step)
                {
                    Vector3 prevPos = lastPos;
                    lastPos = MathUtil.getHermitePos(mainPoints[a], mainPoints[b], controlsIn[b], controlsOut[a], f);
                    if (f > 0)
                    {
                        Gizmos.DrawLine(prevPos, lastPos);
                        if (m_showSections)
                        {
                            Vector3 forward = MathUtil.getHermiteRot(mainPoints[a], mainPoints[b], controlsIn[b], controlsOut[a], f);
                            Vector3 perp = Vector3.Cross(forward, Vector3.forward).normalized;
                            Gizmos.DrawLine(lastPos + perp * m_sizeOfSections, lastPos - perp * m_sizeOfSections);
                        }

                    }
                }
            }
        }
    }

    #endregion Editor debug functions
}
