using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Marks components whose [LoadFromSheet] fields are filled from the data sheets.
/// </summary>
public interface ISheetLoadable
{
}

/// <summary>
/// Fills the [LoadFromSheet("param")] fields of a game object's sheet-loadable components with
/// the sheet values of a type name and level. A parameter the sheet lacks leaves its field as is.
/// </summary>
public static class SheetLoadable
{
    public static void loadParamsFromSheet(GameObject go, int level, string typeName)
    {
        if (go == null || string.IsNullOrEmpty(typeName))
        {
            return;
        }
        foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
        {
            if (component is ISheetLoadable)
            {
                loadParams(component, level, typeName);
            }
        }
    }

    static void loadParams(object target, int level, string typeName)
    {
        fillFields(target, (type, param) => readParam(type, typeName, param, level));
    }

    /// <summary>
    /// Sets each [LoadFromSheet] field of the target to what read gives for the field's type and
    /// sheet name; a null leaves the field as is.
    /// </summary>
    public static void fillFields(object target, Func<Type, string, object> read)
    {
        // Private fields of base classes are only seen on the class that declares them.
        for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                LoadFromSheet attr = (LoadFromSheet)Attribute.GetCustomAttribute(field, typeof(LoadFromSheet));
                if (attr == null)
                {
                    continue;
                }
                object value = read(field.FieldType, attr.m_name);
                if (value != null)
                {
                    field.SetValue(target, value);
                }
            }
        }
    }

    static object readParam(Type type, string typeName, string param, int level)
    {
        if (type.IsEnum)
        {
            object raw = Singleton<GameData>.instance.getParam(typeName, param);
            if (raw == null)
            {
                return null;
            }
            string s = raw.ToString().Trim();
            int n;
            if (int.TryParse(s, out n))
            {
                return Enum.ToObject(type, n);
            }
            try
            {
                return Enum.Parse(type, s, true);
            }
            catch (ArgumentException)
            {
                Debug.LogWarning("Sheet value '" + s + "' of " + typeName + "/" + param + " is no " + type.Name);
                return null;
            }
        }
        float f = Singleton<GameData>.instance.getParamFloat(typeName, param, level);
        return float.IsNaN(f) ? null : fromFloat(f, type);
    }

    /// <summary>
    /// A sheet number as a field of the type (float, int, bool or double); null for another type.
    /// </summary>
    public static object fromFloat(float f, Type type)
    {
        if (type == typeof(float))
        {
            return f;
        }
        if (type == typeof(int))
        {
            return Mathf.RoundToInt(f);
        }
        if (type == typeof(bool))
        {
            return f != 0f;
        }
        if (type == typeof(double))
        {
            return (double)f;
        }
        return null;
    }
}
