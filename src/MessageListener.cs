/// <summary>
/// Pooled record of a listener's message type, filter and handler. allocate and release both reset
/// all three fields to an empty string or null, so pooled objects carry nothing from earlier use.
/// </summary>
public class MessageListener
{
    public string m_messageType;
    public string m_filter;
    public messageHandler m_handler;

    public static MessageListener allocate()
    {
        MessageListener listener = m_pool.allocate();

        listener.m_messageType = string.Empty;
        listener.m_filter = string.Empty;
        listener.m_handler = null;

        if (listener == null)
        {
            listener = new MessageListener();
        }

        return listener;
    }

    public static void release(MessageListener listener)
    {
        if (listener == null) return;

        listener.m_messageType = string.Empty;
        listener.m_filter = string.Empty;
        listener.m_handler = null;

        m_pool.release(listener);
    }

    /// <summary>
    /// A single static pool is shared by every MessageListener.
    /// </summary>
    private static ObjectPool<MessageListener> m_pool = new ObjectPool<MessageListener>(40, 10);
}
