using System;
using UnityEngine;

/// <summary>
/// Global access to one manager component. The instance is the one already in the scene, or is
/// made on first use of instance: from the [Prefab] view when T names one and the project ships
/// it, else as a new object carrying T. Made instances survive scene loads; destroy() tears one
/// down so the next use of instance makes it anew.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T m_instance;

    /// <summary>
    /// Set once the application quits; from then on instance makes nothing new (it still finds
    /// one that exists).
    /// </summary>
    public static bool m_appQuit = false;

    private static bool s_creating = false;

    // Destroy takes effect at the end of the frame; until then the torn-down instance must not
    // be found again.
    private static T s_destroyed;

    public static T instance
    {
        get
        {
            if (m_instance == null && !s_creating)
            {
                m_instance = findExisting();
                if (m_instance == null && !m_appQuit)
                {
                    m_instance = create();
                }
            }
            return m_instance;
        }
    }

    public static bool isCreated()
    {
        if (m_instance == null && !s_creating)
        {
            m_instance = findExisting();
        }
        return m_instance != null;
    }

    public static void destroy()
    {
        T inst = isCreated() ? m_instance : null;
        m_instance = null;
        if (inst != null)
        {
            s_destroyed = inst;
            Destroy(inst.gameObject);
        }
    }

    private static T findExisting()
    {
        foreach (T t in FindObjectsOfType<T>())
        {
            if (t != s_destroyed)
            {
                return t;
            }
        }
        return null;
    }

    private static T create()
    {
        // The new object wakes up inside Instantiate or AddComponent; while it does, instance
        // answers null instead of making a second one.
        s_creating = true;
        try
        {
            GameObject go = null;
            PrefabAttribute attr = (PrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute));
            GameObject parent = null;
            if (attr != null)
            {
                GameObject asset = Resources.Load(attr.m_path) as GameObject;
                if (asset != null)
                {
                    go = (GameObject)Instantiate(asset);
                    go.name = asset.name;
                }
                if (!string.IsNullOrEmpty(attr.m_parentName))
                {
                    parent = GameObject.Find(attr.m_parentName);
                }
            }
            if (go == null)
            {
                go = new GameObject(typeof(T).Name);
            }
            T inst = go.GetComponent<T>();
            if (inst == null)
            {
                inst = go.GetComponentInChildren<T>(true);
            }
            if (inst == null)
            {
                inst = go.AddComponent<T>();
            }
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            else if (attr == null || attr.m_persistent)
            {
                DontDestroyOnLoad(go);
            }
            return inst;
        }
        finally
        {
            s_creating = false;
        }
    }

    protected virtual void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public virtual void OnApplicationQuit()
    {
        m_appQuit = true;
    }
}
