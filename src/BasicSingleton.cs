using UnityEngine;

/// <summary>
/// A component placed in a scene that others reach globally. It registers itself when it wakes
/// up and is never made on demand: instance is null while none exists.
/// </summary>
public class BasicSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_instance;

    // Destroy takes effect at the end of the frame; until then the torn-down instance must not
    // be found again.
    private static T s_destroyed;

    public static T instance
    {
        get
        {
            if (m_instance == null)
            {
                foreach (T t in FindObjectsOfType<T>())
                {
                    if (t != s_destroyed)
                    {
                        m_instance = t;
                        break;
                    }
                }
            }
            return m_instance;
        }
    }

    public static bool isCreated()
    {
        return instance != null;
    }

    public static void destroy()
    {
        T inst = instance;
        m_instance = null;
        if (inst != null)
        {
            s_destroyed = inst;
            Destroy(inst.gameObject);
        }
    }

    public virtual void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this as T;
        }
        else if (m_instance != this)
        {
            Debug.LogWarning("A second " + typeof(T).Name + " woke up on " + name + "; the first one stays the instance.");
        }
    }

    public virtual void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }
}
