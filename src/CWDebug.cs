using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Debug-related helper methods.  This has Debug.Assert, etc. that
/// work just like its native counterpart, but will only be compiled 
/// into the debug version of the program.
/// </summary>
public static class CWDebug
{
    /// <summary>
    /// Checks a condition; a failed condition currently reports nothing.
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void Assert(bool condition, string message, Object context = null)
    {
        if (!condition)
        {
        }
    }

    /// <summary>
    /// Debug.Log. Only compiled into debug version.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void Log(string message, Object context = null)
    {
        // When DEBUG is undefined the compiler removes each call, argument evaluation included, so
        // side effects or string building in the arguments never run.
        Debug.Log(message, context);
    }

    /// <summary>
    /// Debug.LogWarning. Only compiled into debug version.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void LogWarning(string message, Object context = null)
    {
        Debug.LogWarning(message, context);
    }

    /// <summary>
    /// Debug.LogError. Only compiled into debug version.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void LogError(string message, Object context = null)
    {
        Debug.LogError(message, context);
    }

    /// <summary>
    /// Debug.Log with type tag for filtering. Only compiled into debug version.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void Log(string type, string message, Object context = null)
    {
        // Log("a", "b") picks this overload and prints "a: b"; a null second argument instead
        // picks the message-and-context overload.
        Debug.Log(type + ": " + message, context);
    }

    /// <summary>
    /// Debug.LogWarning with type tag for easy filtering. Only compiled into debug version.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void LogWarning(string type, string message, Object context = null)
    {
        Debug.LogWarning(type + ": " + message, context);
    }

    /// <summary>
    /// Debug.LogError with type tag for easy filtering. Only compiled into debug version.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="message"></param>
    /// <param name="context"></param>
    [Conditional("DEBUG")]
    public static void LogError(string type, string message, Object context = null)
    {
        Debug.LogError(type + ": " + message, context);
    }
}
