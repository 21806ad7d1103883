/*
 * Holds values read from a sheet: an attribute carrying a sheet name, a component paired with a
 * reflected field, and a cell that stores text, a float and its rounded int.
 */
using UnityEngine;
using System;

public abstract class GameDataParser
{
}

/// <summary>
/// for variables that are loaded from a google sheet via MainGameData.LoadFromGoogle()
/// </summary>
public class LoadFromSheet : System.Attribute
{
    public readonly string m_name;

    public LoadFromSheet(string name)
    {
        m_name = name;
    }
}

public class ExposedProp
{
    public MonoBehaviour Key = null;
    public System.Reflection.FieldInfo Value = null;

    public ExposedProp(MonoBehaviour key, System.Reflection.FieldInfo val)
    {
        Key = key;
        Value = val;
    }
}

public class SheetElement
{
    public string m_string;
    public float m_float;
    public int m_int;

    public SheetElement(string source)
    {
        // Null or empty input leaves every field at its default.
        if (String.IsNullOrEmpty(source))
        { return; }

        // When parsing fails m_float stays 0, so m_int is also 0. For example, "2.5" gives 2.5 and
        // 2.
        if (!float.TryParse(source, out m_float))
        {
            m_string = source;
        }

        m_int = Mathf.RoundToInt(m_float);
    }
}
