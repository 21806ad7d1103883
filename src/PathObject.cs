/*
 * Draws the Hermite path defined by this object's children as editor gizmos. Each child is a
 * waypoint, and its children named by the In and Out settings are its control points. agent and
 * wayPoints are serialised data for each path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 0219 
#pragma warning disable 0414

public class PathObject : PathObjectBase
{

    public FollowPathAgent agent;

    public List<WayPoint> wayPoints;

    #region Editor debug functions

    void OnDrawGizmos()
    {
        List<Vector3> mainPoints = new List<Vector3>();
        List<Vector3> controlsIn = new List<Vector3>();
        List<Vector3> controlsOut = new List<Vector3>();

        // Children are read again on every draw, so the picture follows edits without Awake having
        // run.
        foreach (Transform child in gameObject.transform)
        {
            //first we have to parse all way points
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

        //draw hermite controls
        Gizmos.color = m_handColor;
        // Assumes each waypoint has both an In and an Out child; a missing one shifts the indices
        // and makes these lookups fail.
        for (int i = 0; i < mainPoints.Count; i++)
        {
            Gizmos.DrawLine(mainPoints[i], controlsIn[i]);
            Gizmos.DrawLine(mainPoints[i], controlsOut[i]);
        }

        //draw each path point position
        for (int i = 0; i < mainPoints.Count; i++)
        {
            Gizmos.DrawCube(mainPoints[i], Vector3.one);
        }

        Gizmos.color = m_pathColor;

        //and last, draw path lines
        if (controlsIn.Count >= mainPoints.Count && controlsOut.Count >= mainPoints.Count)
        {
            // An open path draws one segment fewer, and a looped path closes from the last point
            // to the first through the modulo below.
            for (int a = 0; a < mainPoints.Count - ((m_loopPath) ? 0 : 1); a++)
            {
                int b = (a + 1) % mainPoints.Count;

                Vector3 lastPos = new Vector3(0f, 0f, 0f);
                float step = 1f / m_numSections;
                // Segments are drawn only while m_numSections is above 100 reversed, i.e. step
                // above 0.01: 60 sections give a step of about 0.0167 and are drawn, but 200 give
                // 0.005 and nothing is drawn.
                if(step > 0.01f)
                {
                    // The bound 1 + step keeps a sample near f = 1 despite float drift, so each
                    // segment reaches its end point.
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
                                // The cross product with world forward gives a tick perpendicular
                                // to the tangent in the XY plane, drawn m_sizeOfSections each
                                // side.
                                Vector3 perp = Vector3.Cross(forward, Vector3.forward).normalized;
                                Gizmos.DrawLine(lastPos + perp * m_sizeOfSections, lastPos - perp * m_sizeOfSections);
                            }

                        }
                    }
                }

            }
        }

    }

    #endregion Editor debug functions
}
