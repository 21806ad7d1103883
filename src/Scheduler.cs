/*
 * Runs callbacks in three ways, all under one lock: delayed actions counted down in CWUpdate,
 * actions parked under a string trigger until TriggerActions fires it, and named queues that start
 * one action at a time. CWUpdate must be called every frame to drive both the delays and the
 * queues, while trigger actions run synchronously inside SaveTriggeredAction or TriggerActions. A
 * queued action stays marked running until CompletedAction is called with the same queue name, so
 * later actions in that queue wait until then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Scheduler : Singleton<Scheduler>
{
    private readonly List<DelayedAction> m_actions = new List<DelayedAction>();
    private readonly List<DelayedAction> m_callActions = new List<DelayedAction>();
    private readonly object thisLock = new object();
    private readonly Dictionary<string, List<System.Action>> m_triggerActions = new Dictionary<string, List<System.Action>>();
    /// <summary>
    /// Per queue name, a FIFO of pending actions plus a running flag that blocks dequeuing until
    /// CompletedAction clears it.
    /// </summary>
    private readonly Dictionary<string, Actions> m_queue = new Dictionary<string, Actions>();
    /// <summary>
    /// Unknown triggers default to trigger_collect; once TriggerActions sets trigger_autotrigger,
    /// later saved actions run at once instead of being stored.
    /// </summary>
    protected Dictionary<string, TriggerBehavior> m_behavior = new Dictionary<string, TriggerBehavior>();
    public enum TriggerBehavior
    {
        trigger_collect,
        trigger_autotrigger
    }

    public Scheduler() { }

    private class DelayedAction
    {
        public System.Action m_action;
        public float m_delay;
    }

    private class Actions
    {
        public bool running;
        public readonly Queue<System.Action> actions = new Queue<System.Action>();
    }

    public void DelayAction(System.Action action, float delay = 0f)
    {
        if (action == null) {
            return;
        }
        lock (thisLock)
        { 
            m_actions.Add(new DelayedAction { m_action = action, m_delay = delay });
        }
    }

    public void SaveTriggeredAction(string trigger, System.Action action)
    {
        if (action == null)
        {
            return;
        }
        lock (thisLock)
        {
            if (!m_behavior.ContainsKey(trigger))
            {
                m_behavior[trigger] = TriggerBehavior.trigger_collect;
            }
            if (m_behavior[trigger] == TriggerBehavior.trigger_autotrigger)
            {
                action();
            }
            else
            {
                if (!m_triggerActions.ContainsKey(trigger))
                {
                    m_triggerActions[trigger] = new List<System.Action>();
                }
                m_triggerActions[trigger].Add(action);
            }
        }
    }

    public void TriggerActions(string trigger, TriggerBehavior behavior)
    {
        lock (thisLock)
        {
            // The behavior is stored before the saved actions run, so passing trigger_collect runs
            // and clears the current list but keeps collecting afterwards.
            m_behavior[trigger] = behavior;
            if (m_triggerActions.ContainsKey(trigger))
            {
                PSLog.Game.N("Triggering actions for " + trigger);
                foreach (var action in m_triggerActions[trigger].Where(a => a != null))
                {
                    action();
                }
                m_triggerActions[trigger].Clear();
            }
        }
    }

    public void EnqueueAction(string queue, System.Action action)
    {
        if (action == null)
        {
            return;
        }
        lock (thisLock)
        {
            if (!m_queue.ContainsKey(queue))
            {
                m_queue[queue] = new Actions();
            }
            PSLog.Game.N("Enqueuing action in queue {0}, prev queue len {1} running {2}", queue, m_queue[queue].actions.Count, m_queue[queue].running);
            m_queue[queue].actions.Enqueue(action);
        }
    }

    public void CWUpdate()
    {
        lock (thisLock)
        {
            var dt = GameController.deltaTime;
            // The delay is decremented inside the Where predicate, so each pending action loses dt
            // once per call; a 0.5 delay with dt 0.2 goes 0.3, 0.1, -0.1 and fires on the third
            // update.
            foreach (var da in m_actions.Where(da => (da.m_delay -= dt) <= 0f))
            {
                m_callActions.Add(da);
            }
            // Due actions are gathered first and removed in a second pass because m_actions cannot
            // change while the Where is still enumerating it; an action that schedules another
            // delay adds to m_actions, not to the list being iterated.
            foreach (var da in m_callActions)
            {
                m_actions.Remove(da);
                // A failing delayed action is logged and does not stop the rest.
                try
                {
                    da.m_action();
                }
                catch (System.Exception e)
                {
                    PSLog.Game.X(e);
                }
            }
            m_callActions.Clear();
            foreach (var kv in m_queue)
            {
                // At most one action per queue starts per update, and only after the previous one
                // was marked complete.
                if (!kv.Value.running && kv.Value.actions.Count > 0)
                {
                    kv.Value.running = true;
                    PSLog.Game.N("Starting action in queue {0}", kv.Key);
                    kv.Value.actions.Dequeue()();
                }
            }
        }
    }

    public void CompletedAction(string queue)
    {
        lock (thisLock)
        {
            if (m_queue.ContainsKey(queue))
            {
                m_queue[queue].running = false;
                PSLog.Game.N("Completed action in queue {0}", queue);
            }
            else
            {
                PSLog.Game.E("Scheduler CompletedAction m_Queue doesnt contain key");
            }
        }
    }

    public static void TryCatch(System.Action a, string info = null)
    {
        if (a == null)
            return;
        try
        {
            a.Invoke();
        }
        catch (System.Exception e)
        {
            if (!string.IsNullOrEmpty(info))
                PSLog.Game.W(info);
            PSLog.Game.X(e);
        }
    }

}
