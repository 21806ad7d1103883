/*
 * Drives a labeled state machine whose states carry optional enter, update and leave callbacks and
 * an optional effect. changeState cancels calls scheduled through invoke, runs the old state's
 * leave, then swaps in the new state and runs its enter. update forwards to the current state's
 * update callback. Scheduled names are kept in a fixed buffer and scheduled on m_owner, which must
 * be set before invoke is used.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Debug = DebugEx;

public class CWStateMachine<TLabel>
{
    class SMState
    {
        public readonly Action m_onEnter;
        public readonly Action m_onUpdate;
        public readonly Action m_onLeave;
        public readonly TLabel m_label;
		public StateFX m_stateFX;

        public SMState(TLabel label, Action onEnter, Action onUpdate, Action onLeave, StateFX stateFX = null)
        {
            m_onEnter = onEnter;
            m_onUpdate = onUpdate;
            m_onLeave = onLeave;
            m_label = label;
		    m_stateFX = stateFX;
        }
    }

    readonly Dictionary<TLabel, SMState> m_stateDictionary = new Dictionary<TLabel, SMState>();
    const int kMaxInvokesPerState = 100;
    /// <summary>
    /// Names scheduled during the current state, up to kMaxInvokesPerState; cancelAllInvokes resets
    /// the count.
    /// </summary>
    string[] m_stateInvokeMethods = new string[kMaxInvokesPerState];
    int m_invokeCnt = 0;

    SMState m_currentState;
    SMState m_prevState;
    SMState m_nextState;
    KillableController m_ctrl;
	public StateFX		m_debugCurStateFX;
    public MonoBehaviour m_owner;

    public CWStateMachine(KillableController ctrl)
    {
        m_ctrl = ctrl;
    }

    public TLabel currentState
    {
        // Requires an earlier changeState, because m_currentState is null until then.
        get { return m_currentState.m_label; }
    }

    public void addState(TLabel label, Action onEnter, Action onUpdate, Action onLeave, StateFX stateFX = null)
    {
        // Registering a label again replaces its earlier state.
        m_stateDictionary[label] = new SMState(label, onEnter, onUpdate, onLeave, stateFX);
    }

    public void addState(TLabel label, Action onEnter, Action onUpdate, StateFX stateFX = null)
    {
        addState(label, onEnter, onUpdate, null, stateFX);
    }

    public void addState(TLabel label, Action onEnter, StateFX stateFX = null)
    {
        addState(label, onEnter, null, stateFX);
    }

    public void addState(TLabel label, StateFX stateFX = null)
    {
        addState(label, null, null, null, stateFX);
    }

    public void addState<TSubstateLabel>(TLabel label, StateMachine<TSubstateLabel> substateMachine, TSubstateLabel substate, StateFX stateFX = null)
    {
        // The parent state's enter switches the sub-machine to substate and its update ticks the
        // sub-machine; no leave action is attached.
        addState(
            label,
            () => substateMachine.changeState(substate),
            () => substateMachine.update(),
            stateFX
            );
    }

    public void changeState(TLabel newState)
    {
        // The lookup comes first, so an unregistered label throws KeyNotFoundException before the
        // current state is left.
        m_nextState = m_stateDictionary[newState];
        if (m_currentState != null)
        {
            // Pending invokes are cancelled on every leave.
            cancelAllInvokes();
        }
        if (m_currentState != null && m_currentState.m_onLeave != null)
        {
            // prevState is recorded only when the old state has a leave action.
            m_prevState = m_currentState;
            m_currentState.m_onLeave();
        }

        m_currentState = m_stateDictionary[newState];
        if (m_currentState.m_onEnter != null)
        {
            // The effect is created only when the state has an enter action and a controller was
            // supplied; the result is kept in m_debugCurStateFX.
            if (m_ctrl != null && m_currentState.m_stateFX != null)
            {
                m_debugCurStateFX = m_ctrl.createStateFX(m_currentState.m_stateFX, m_ctrl.transform, true);
            }
            m_currentState.m_onEnter();
        }
    }

    public void update()
    {
        if (m_currentState != null && m_currentState.m_onUpdate != null)
        {
            m_currentState.m_onUpdate();
        }
    }

    public void invoke(string method, float time)
    {
        // The name is recorded so the next state change can cancel it; CancelInvoke by name
        // removes every pending call of that name.
        m_stateInvokeMethods[m_invokeCnt++] = method;
        m_owner.Invoke(method, time);
    }

    public void cancelAllInvokes()
    {
        for (int ix = 0;ix < m_invokeCnt; ++ix)
        {
            if(m_owner.IsInvoking(m_stateInvokeMethods[ix]))
            {
                m_owner.CancelInvoke(m_stateInvokeMethods[ix]);
            }
        }
        //reset counter
        m_invokeCnt = 0;
    }

    public override string ToString()
    {
        // Has the same precondition as currentState.
        return currentState.ToString();
    }
}
