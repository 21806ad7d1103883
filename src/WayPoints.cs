/*
 * Serializable per-waypoint settings and the list of events attached to each waypoint, so both can
 * be edited in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WayPoint
{
    /// <summary>
    /// Picks how a WayPointEvent uses its clip: not at all, for a duration, once, or a number of
    /// times.
    /// </summary>
    public enum WayPointEnum
    {
        nothing,
        playAnimationWithDuration,
        playAnimationOnce,
        playAnimationForTimes
    }

    public bool showMainPoints;
    public List<WayPointEvent> wpEvent;
    public bool showInInspector;
    public bool canMove = true;
    public bool needRayCast = true;
    public float moveSpeed = 0.3f;
    public float speedBlendTime = 0.3f;

    public WayPoint()
    {
        // Creates the event list here, so a new WayPoint never holds a null list.
        wpEvent = new List<WayPointEvent>();
    }
}

[System.Serializable]
public class WayPointEvent
{
    /// <summary>
    /// animationTime, clipID and blendTime go with the wpe mode chosen here.
    /// </summary>
    public WayPoint.WayPointEnum wpe;
    public float animationTime;
    public AnimationClip wayPointClip;
    public int clipID;
    public float blendTime = 0.3f;
}
