using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's message bus. Listeners register a handler for a message type; a message without
/// delay reaches them at once, one with a delay is held and delivered by Update on a later frame
/// once its delay in seconds (Time.time) has passed. MessageDispatcherStub calls Update every frame
/// and counts m_frameIndex; the dispatcher makes that object when it first needs it.
/// </summary>
public static class MessageDispatcher
{
    /// <summary>
    /// Frame counter, raised by MessageDispatcherStub at the end of each frame.
    /// </summary>
    public static int m_frameIndex = 0;

    private struct Pending
    {
        public IMessage m_message;
        public float m_dueTime;
        public bool m_release;
    }

    private static readonly Dictionary<string, List<MessageListener>> m_listeners = new Dictionary<string, List<MessageListener>>();
    private static readonly List<Pending> m_messages = new List<Pending>();
    private static readonly List<MessageListener> m_listenersToRelease = new List<MessageListener>();
    private static MessageDispatcherStub s_stub;

    public static void addListener(string messageType, messageHandler handler)
    {
        if (string.IsNullOrEmpty(messageType) || handler == null)
        {
            return;
        }
        ensureStub();
        List<MessageListener> list;
        if (!m_listeners.TryGetValue(messageType, out list))
        {
            list = new List<MessageListener>();
            m_listeners[messageType] = list;
        }
        foreach (MessageListener l in list)
        {
            if (l.m_handler == handler)
            {
                return;
            }
        }
        MessageListener listener = MessageListener.allocate();
        listener.m_messageType = messageType;
        listener.m_handler = handler;
        list.Add(listener);
    }

    /// <summary>
    /// With immediate the handler also misses the message being dispatched right now; without it,
    /// a dispatch already under way still reaches it, and it is let go on the next Update.
    /// </summary>
    public static void removeListener(string messageType, messageHandler handler, bool immediate = false)
    {
        List<MessageListener> list;
        if (messageType == null || !m_listeners.TryGetValue(messageType, out list))
        {
            return;
        }
        for (int i = list.Count - 1; i >= 0; i--)
        {
            MessageListener l = list[i];
            if (l.m_handler != handler)
            {
                continue;
            }
            list.RemoveAt(i);
            if (immediate)
            {
                MessageListener.release(l);
            }
            else
            {
                m_listenersToRelease.Add(l);
            }
        }
    }

    public static void sendMessage(IMessage message)
    {
        if (message == null)
        {
            return;
        }
        if (message.delay > 0f)
        {
            queue(message, false);
        }
        else
        {
            dispatch(message);
        }
    }

    public static void sendMessage(string messageType, float delay = 0f)
    {
        Message message = Message.allocate();
        message.clear();
        message.type = messageType;
        message.delay = delay;
        if (delay > 0f)
        {
            queue(message, true);
        }
        else
        {
            dispatch(message);
            Message.release(message);
        }
    }

    public static void Update()
    {
        foreach (MessageListener l in m_listenersToRelease)
        {
            MessageListener.release(l);
        }
        m_listenersToRelease.Clear();

        float now = Time.time;
        for (int i = 0; i < m_messages.Count; i++)
        {
            Pending p = m_messages[i];
            if (p.m_dueTime > now || p.m_message.frameIndex >= m_frameIndex)
            {
                continue;
            }
            m_messages.RemoveAt(i);
            i--;
            dispatch(p.m_message);
            if (p.m_release)
            {
                Message.release(p.m_message);
            }
        }
    }

    public static void clearMessages()
    {
        m_messages.Clear();
    }

    public static void clearListeners()
    {
        foreach (List<MessageListener> list in m_listeners.Values)
        {
            foreach (MessageListener l in list)
            {
                MessageListener.release(l);
            }
        }
        m_listeners.Clear();
        foreach (MessageListener l in m_listenersToRelease)
        {
            MessageListener.release(l);
        }
        m_listenersToRelease.Clear();
    }

    private static void queue(IMessage message, bool release)
    {
        ensureStub();
        message.frameIndex = m_frameIndex;
        m_messages.Add(new Pending { m_message = message, m_dueTime = Time.time + message.delay, m_release = release });
    }

    private static void dispatch(IMessage message)
    {
        List<MessageListener> list;
        if (message.type != null && m_listeners.TryGetValue(message.type, out list) && list.Count > 0)
        {
            // Handlers may add or remove listeners while the message goes round.
            foreach (MessageListener l in list.ToArray())
            {
                messageHandler handler = l.m_handler;
                if (handler != null)
                {
                    handler(message);
                    message.isHandled = true;
                }
            }
        }
        message.isSent = true;
    }

    private static void ensureStub()
    {
        if (s_stub == null)
        {
            s_stub = Object.FindObjectOfType<MessageDispatcherStub>();
            if (s_stub == null)
            {
                s_stub = new GameObject("MessageDispatcherStub").AddComponent<MessageDispatcherStub>();
            }
        }
    }
}
