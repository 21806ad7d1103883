using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A coroutine with child jobs. start() runs the job's own coroutine, then its children one
/// after another, each after the one before has finished. Every job calls its done callback when
/// it ends, with true when it was cut short (its coroutine threw, or an earlier failure aborted
/// the tree); the root's callback comes last. A coroutine that throws is logged; the tree goes on
/// with the next job unless the root was created with abortOnException.
/// </summary>
public class Job
{
    readonly IEnumerator m_routine;
    readonly bool m_abortOnException;
    readonly Action<bool> m_onDone;
    readonly List<Job> m_childJobs = new List<Job>();
    bool m_running;
    bool m_failed;

    private Job(IEnumerator routine, bool abortOnException, Action<bool> onDone)
    {
        m_routine = routine;
        m_abortOnException = abortOnException;
        m_onDone = onDone;
    }

    public static Job create(IEnumerator routine, bool abortOnException, Action<bool> onDone = null)
    {
        return new Job(routine, abortOnException, onDone);
    }

    public Job createAndAddChildJob(IEnumerator routine, Action<bool> onDone = null)
    {
        Job child = new Job(routine, m_abortOnException, onDone);
        m_childJobs.Add(child);
        return child;
    }

    public int nChildJobs
    {
        get { return m_childJobs.Count; }
    }

    /// <summary>
    /// True from start() until the job and all its children have finished.
    /// </summary>
    public bool isRunning
    {
        get { return m_running; }
    }

    public void start()
    {
        if (m_running)
        {
            return;
        }
        m_running = true;
        JobRunner.get().StartCoroutine(run(false));
    }

    private IEnumerator run(bool aborted)
    {
        m_running = true;
        if (!aborted)
        {
            IEnumerator own = runOwnRoutine();
            while (own.MoveNext())
            {
                yield return own.Current;
            }
        }
        bool abortRest = aborted || (m_failed && m_abortOnException);
        foreach (Job child in m_childJobs)
        {
            IEnumerator c = child.run(abortRest);
            while (c.MoveNext())
            {
                yield return c.Current;
            }
            if (child.m_failed && m_abortOnException)
            {
                abortRest = true;
            }
        }
        m_running = false;
        if (m_onDone != null)
        {
            m_onDone(aborted || m_failed);
        }
    }

    private IEnumerator runOwnRoutine()
    {
        while (true)
        {
            object current;
            try
            {
                if (m_routine == null || !m_routine.MoveNext())
                {
                    yield break;
                }
                current = m_routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                m_failed = true;
                yield break;
            }
            yield return current;
        }
    }

    /// <summary>
    /// Hidden component whose coroutines carry the jobs across scene loads.
    /// </summary>
    private class JobRunner : MonoBehaviour
    {
        static JobRunner s_runner;

        public static JobRunner get()
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("JobRunner");
                DontDestroyOnLoad(go);
                s_runner = go.AddComponent<JobRunner>();
            }
            return s_runner;
        }
    }
}
