using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the objects the game updates itself instead of through Unity's Update. GameController
/// drives the loop once per game step (updateFirstFrameAll, updateAll, lateUpdateAll), so a
/// replay steps the objects exactly as the battle did. CWInvoke and its kin are timers on the
/// game clock GameController.time; they fire in updateAll, in order of due time.
/// </summary>
public abstract class CWUpdatable : MonoBehaviour
{
    public static List<GameObject> m_updatableGOs = new List<GameObject>();
    public static List<CWUpdatable> m_objectsToUpdate = new List<CWUpdatable>();

    /// <summary>
    /// CWUpdate and CWLateUpdate run only while this is set. The first-frame pass sets it after
    /// the object is enabled; disabling clears it. Subclasses set it to skip that wait.
    /// </summary>
    [HideInInspector]
    public bool m_readyToUpdate = false;

    private bool m_firstFrameDone = false;
    private GameObject m_registeredGO;

    private class Timer
    {
        public CWUpdatable m_owner;
        public Action m_method;
        public float m_dueTime;
        public float m_repeatRate;      // below zero: fires once
        public bool m_paused;
        public float m_pausedRemaining;
        public int m_order;
    }

    private static List<CWUpdatable> s_firstFramePending = new List<CWUpdatable>();
    private static List<Timer> s_timers = new List<Timer>();
    private static int s_timerOrder = 0;

    public virtual void Awake()
    {
        if (!m_objectsToUpdate.Contains(this))
        {
            m_objectsToUpdate.Add(this);
            m_registeredGO = gameObject;
            m_updatableGOs.Add(m_registeredGO);
        }
    }

    public virtual void OnEnable()
    {
        if (!s_firstFramePending.Contains(this))
        {
            s_firstFramePending.Add(this);
        }
    }

    public virtual void OnDisable()
    {
        m_readyToUpdate = false;
    }

    public virtual void OnDestroy()
    {
        // By reference: a destroyed object equals every other destroyed one.
        if (m_objectsToUpdate.RemoveAll(u => ReferenceEquals(u, this)) > 0)
        {
            int i = m_updatableGOs.FindIndex(g => ReferenceEquals(g, m_registeredGO));
            if (i >= 0)
            {
                m_updatableGOs.RemoveAt(i);
            }
        }
        s_firstFramePending.RemoveAll(u => ReferenceEquals(u, this));
        s_timers.RemoveAll(t => ReferenceEquals(t.m_owner, this));
    }

    public virtual void CWOnFirstFrame() { }
    public virtual void CWUpdate() { }
    public virtual void CWLateUpdate() { }

    /// <summary>
    /// Goes at the end of the frame, as Destroy does; calls already due in this step still run.
    /// </summary>
    public void CWDestroy()
    {
        m_readyToUpdate = false;
        Destroy(gameObject);
    }

    public T getComponentInHierarchy<T>() where T : Component
    {
        T c = GetComponent<T>();
        if (c == null)
        {
            c = GetComponentInChildren<T>(true);
        }
        if (c == null)
        {
            c = GetComponentInParent<T>();
        }
        return c;
    }

    #region invoke

    public void CWInvoke(Action method, float delay)
    {
        addTimer(method, delay, -1f);
    }

    public void CWInvokeRepeating(Action method, float rate)
    {
        addTimer(method, rate, rate);
    }

    public void CWInvokeRepeating(Action method, float delay, float rate)
    {
        addTimer(method, delay, rate);
    }

    public void CWCancelInvoke(Action method)
    {
        s_timers.RemoveAll(t => ReferenceEquals(t.m_owner, this) && t.m_method == method);
    }

    /// <summary>
    /// Makes the pending call of method due no sooner than time from now: a pending call due
    /// later keeps its time, one due earlier is pushed back; with none pending, one is set.
    /// </summary>
    public void setCWInvokeHighestTime(Action method, float time)
    {
        float due = GameController.time + time;
        bool found = false;
        foreach (Timer t in s_timers)
        {
            if (ReferenceEquals(t.m_owner, this) && t.m_method == method && t.m_repeatRate < 0f)
            {
                found = true;
                if (t.m_paused)
                {
                    t.m_pausedRemaining = Mathf.Max(t.m_pausedRemaining, time);
                }
                else if (t.m_dueTime < due)
                {
                    t.m_dueTime = due;
                }
            }
        }
        if (!found)
        {
            addTimer(method, time, -1f);
        }
    }

    /// <summary>
    /// Holds the pending calls of method; CWResumeInvoke lets them run on with the time they had left.
    /// </summary>
    public void CWPauseInvoke(Action method)
    {
        foreach (Timer t in s_timers)
        {
            if (ReferenceEquals(t.m_owner, this) && t.m_method == method && !t.m_paused)
            {
                t.m_paused = true;
                t.m_pausedRemaining = Mathf.Max(0f, t.m_dueTime - GameController.time);
            }
        }
    }

    public void CWResumeInvoke(Action method)
    {
        foreach (Timer t in s_timers)
        {
            if (ReferenceEquals(t.m_owner, this) && t.m_method == method && t.m_paused)
            {
                t.m_paused = false;
                t.m_dueTime = GameController.time + t.m_pausedRemaining;
            }
        }
    }

    private void addTimer(Action method, float delay, float rate)
    {
        if (method == null)
        {
            return;
        }
        s_timers.Add(new Timer { m_owner = this, m_method = method, m_dueTime = GameController.time + delay, m_repeatRate = rate, m_order = s_timerOrder++ });
    }

    /// <summary>
    /// Runs each timer that is due at most once; a repeating one is due again rate after its last
    /// due time. Timers of destroyed owners are dropped.
    /// </summary>
    private static void fireTimers()
    {
        float now = GameController.time;
        List<Timer> due = s_timers.FindAll(t => !t.m_paused && t.m_dueTime <= now);
        due.Sort((a, b) => a.m_dueTime != b.m_dueTime ? a.m_dueTime.CompareTo(b.m_dueTime) : a.m_order.CompareTo(b.m_order));
        foreach (Timer t in due)
        {
            // A call before this one may have cancelled, paused or rescheduled it.
            if (!s_timers.Contains(t) || t.m_paused || t.m_dueTime > now)
            {
                continue;
            }
            if (t.m_owner == null)
            {
                s_timers.Remove(t);
                continue;
            }
            if (t.m_repeatRate < 0f)
            {
                s_timers.Remove(t);
            }
            else
            {
                t.m_dueTime += t.m_repeatRate > 0f ? t.m_repeatRate : Mathf.Max(now - t.m_dueTime, 0f) + 1e-6f;
            }
            try
            {
                t.m_method();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    #endregion

    #region loop

    public static void updateFirstFrameAll()
    {
        CWUpdatable[] pending = s_firstFramePending.ToArray();
        s_firstFramePending.Clear();
        foreach (CWUpdatable u in pending)
        {
            // One disabled meanwhile is dropped; enabling it again queues it anew.
            if (u == null || !u.isActiveAndEnabled)
            {
                continue;
            }
            if (!u.m_firstFrameDone)
            {
                u.m_firstFrameDone = true;
                try
                {
                    u.CWOnFirstFrame();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            u.m_readyToUpdate = true;
        }
    }

    public static void updateAll()
    {
        foreach (CWUpdatable u in m_objectsToUpdate.ToArray())
        {
            if (u != null && u.m_readyToUpdate)
            {
                try
                {
                    u.CWUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        fireTimers();
    }

    public static void lateUpdateAll()
    {
        foreach (CWUpdatable u in m_objectsToUpdate.ToArray())
        {
            if (u != null && u.m_readyToUpdate)
            {
                try
                {
                    u.CWLateUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Ends a battle's objects: every registered object is destroyed and all pending calls are dropped.
    /// </summary>
    public static void destroyAll()
    {
        List<CWUpdatable> all = new List<CWUpdatable>(m_objectsToUpdate);
        m_objectsToUpdate.Clear();
        m_updatableGOs.Clear();
        s_firstFramePending.Clear();
        s_timers.Clear();
        foreach (CWUpdatable u in all)
        {
            if (u != null)
            {
                u.m_readyToUpdate = false;
                Destroy(u.gameObject);
            }
        }
    }

    #endregion
}
