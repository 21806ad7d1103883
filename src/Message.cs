/// <summary>
/// Mutable message record that implements IMessage, backed by one static ObjectPool shared by every
/// Message. allocate takes an instance from the pool and returns a new Message if the pool yields
/// null. The release variants mark a message as sent and handled before pooling it.
/// release(IMessage) also clears the message and pools only concrete Message instances. The
/// instance release clears the message first, while release(Message) pools it with its fields
/// intact.
/// </summary>
public class Message : IMessage
{
    protected string m_type = string.Empty;
    protected object m_sender;
    protected object m_recipient;
    protected float m_delay;
    protected int m_id;
    protected object m_data;
    protected bool m_isSent;
    protected bool m_isHandled;
    protected int m_frameIndex;

    public string type
    {
        get { return m_type; }
        set { m_type = value; }
    }

    public object sender
    {
        get { return m_sender; }
        set { m_sender = value; }
    }

    public object recipient
    {
        get { return m_recipient; }
        set { m_recipient = value; }
    }

    public float delay
    {
        get { return m_delay; }
        set { m_delay = value; }
    }

    public int id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public object data
    {
        get { return m_data; }
        set { m_data = value; }
    }

    public bool isSent
    {
        get { return m_isSent; }
        set { m_isSent = value; }
    }

    public bool isHandled
    {
        get { return m_isHandled; }
        set { m_isHandled = value; }
    }

    public int frameIndex
    {
        get { return m_frameIndex; }
        set { m_frameIndex = value; }
    }

    /// <summary>
    /// Resets every field except m_frameIndex.
    /// </summary>
    public virtual void clear()
    {
        m_type = string.Empty;
        m_sender = null;
        m_recipient = null;
        m_id = 0;
        m_data = null;
        m_isSent = false;
        m_isHandled = false;
        m_delay = 0.0f;
    }

    public virtual void release()
    {
        clear();

        // Flags are set after clear so any holder of a stale reference sees the message as already
        // sent and handled.
        this.isSent = true;
        this.isHandled = true;

        if (this != null) m_pool.release(this);
    }

    public static Message allocate()
    {
        Message msg = m_pool.allocate();

        msg.isSent = false;
        msg.isHandled = false;

        if (msg == null)
        {
            msg = new Message();
        }

        return msg;
    }

    /// <summary>
    /// Unlike the instance release and release(IMessage), this overload does not call clear.
    /// </summary>
    public static void release(Message msg)
    {
        if (msg == null) return;

        msg.isSent = true;
        msg.isHandled = true;

        m_pool.release(msg);
    }

    public static void release(IMessage msg)
    {
        if (msg == null) return;

        msg.clear();
        msg.isSent = true;
        msg.isHandled = true;

        // Other IMessage implementations are cleared and flagged but not pooled.
        if (msg is Message)
        {
            m_pool.release((Message)msg);
        }
    }

    private static ObjectPool<Message> m_pool = new ObjectPool<Message>(40, 10);
}
