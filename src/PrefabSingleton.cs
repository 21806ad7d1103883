using System;
using UnityEngine;

/// <summary>
/// Names the view a PrefabSingleton is made from (a Resources path), whether the made object is
/// kept across scene loads, and the name of the scene object it is put under.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PrefabAttribute : Attribute
{
    public readonly string m_path;
    public readonly bool m_persistent;
    public readonly string m_parentName;

    public PrefabAttribute(string path, bool persistent = true, string parentName = null)
    {
        m_path = path;
        m_persistent = persistent;
        m_parentName = parentName;
    }
}

/// <summary>
/// A Singleton made from the view its [Prefab] names. It shares its instance with
/// Singleton&lt;T&gt;, so Singleton&lt;T&gt;.isCreated() answers for it too.
/// </summary>
public class PrefabSingleton<T> : Singleton<T> where T : MonoBehaviour
{
    /// <summary>
    /// The object made from the prefab; null until the singleton is created.
    /// </summary>
    public static GameObject prefab
    {
        get { return m_instance != null ? m_instance.gameObject : null; }
    }
}
