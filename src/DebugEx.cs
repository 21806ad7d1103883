using UnityEngine;

/// <summary>
/// Drop-in for UnityEngine.Debug (files import it as "using Debug = DebugEx;"); forwards to
/// Unity's log.
/// </summary>
public static class DebugEx
{
    public static void Log(object message) { UnityEngine.Debug.Log(message); }
    public static void LogFormat(string format, params object[] args) { UnityEngine.Debug.LogFormat(format, args); }
    public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
    public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
    public static void LogException(System.Exception exception) { UnityEngine.Debug.LogException(exception); }
}
