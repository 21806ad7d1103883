using System;
using System.Collections.Generic;

/// <summary>
/// State machine keyed by label, with optional enter, update and leave actions per state.
/// changeState leaves the current state and enters the new one at once; update runs the current
/// state's update action.
/// </summary>
public class StateMachine<TState>
{
    public class State
    {
        public readonly TState m_label;
        public readonly Action m_onEnter;
        public readonly Action m_onUpdate;
        public readonly Action m_onLeave;

        public State(TState label, Action onEnter, Action onUpdate, Action onLeave)
        {
            m_label = label;
            m_onEnter = onEnter;
            m_onUpdate = onUpdate;
            m_onLeave = onLeave;
        }
    }

    readonly Dictionary<TState, State> m_states = new Dictionary<TState, State>();
    State m_currentState;

    /// <summary>
    /// The state being changed to; leave actions read it to see where the machine goes.
    /// </summary>
    public State m_nextState;

    /// <summary>
    /// When not None, every state change is written to this log channel.
    /// </summary>
    public PSLog.FileFlag logToFile = PSLog.FileFlag.None;

    /// <summary>
    /// The label of the current state; the default label before the first changeState.
    /// </summary>
    public TState currentState
    {
        get { return m_currentState != null ? m_currentState.m_label : default(TState); }
    }

    public void addState(TState label, Action onEnter, Action onUpdate = null, Action onLeave = null)
    {
        m_states[label] = new State(label, onEnter, onUpdate, onLeave);
    }

    /// <summary>
    /// Throws KeyNotFoundException for a label that was never added, before anything is left.
    /// </summary>
    public void changeState(TState label)
    {
        State next = m_states[label];
        m_nextState = next;
        if (logToFile != PSLog.FileFlag.None)
        {
            PSLog.Log(logToFile, PSLog.Level.Normal, "StateMachine<{0}> {1} -> {2}", typeof(TState).Name,
                m_currentState != null ? m_currentState.m_label.ToString() : "-", label);
        }
        if (m_currentState != null && m_currentState.m_onLeave != null)
        {
            m_currentState.m_onLeave();
        }
        m_currentState = next;
        if (next.m_onEnter != null)
        {
            next.m_onEnter();
        }
    }

    public void update()
    {
        if (m_currentState != null && m_currentState.m_onUpdate != null)
        {
            m_currentState.m_onUpdate();
        }
    }
}
