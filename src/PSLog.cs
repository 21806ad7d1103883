/*
 * Routes log messages from named channels to the Unity console and to Crashlytics, and also takes
 * in messages from Unity's own log callback. Each channel is an lclass instance whose methods pass
 * through Log, LogNF or LogStack. Those drop verbose and ignored messages, echo the rest to Unity
 * with a "[PS] " prefix, and send them to Crashlytics, inline on the main thread or through the
 * Scheduler otherwise. handleUnityLog skips prefixed messages so these echoes are not logged
 * twice. A static inLog flag mutes nested logging while one message is being handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Fabric.Crashlytics;
using UnityEngine;

/// <summary>
/// Each public field pairs an lclass with one FileFlag, so a call such as PSLog.Game.N(...) logs on
/// the Game channel.
/// </summary>
public static class PSLog
{
    public static lclass Common = new lclass { logtype = FileFlag.Common };
    public static lclass Story = new lclass { logtype = FileFlag.Story };
    public static lclass Game = new lclass { logtype = FileFlag.Game };
    public static lclass Analytics = new lclass { logtype = FileFlag.Analytics };
    public static lclass Network = new lclass { logtype = FileFlag.Network };
    public static lclass UnityLog = new lclass { logtype = FileFlag.UnityLog };
    public static lclass ErrorLog = new lclass { logtype = FileFlag.ErrorLog };
    public static lclass IAP = new lclass { logtype = FileFlag.IAP };
    public static lclass OfflineTool = new lclass { logtype = FileFlag.OfflineTool };

    /// <summary>
    /// Each member is a distinct bit, so flags can be combined and tested with a bitwise AND, as
    /// LogStack does for UnityLog.
    /// </summary>
    [Flags]
    public enum FileFlag
    {
        None = 0,
        Common = 1 << 0,
        Story = 1 << 1,
        Game = 1 << 2,
        Analytics = 1 << 3,
        Network = 1 << 4,
        UnityLog = 1 << 5,
        ErrorLog = 1 << 6,
        IAP = 1 << 8,
        OfflineTool = 1 << 9,
    }

    public enum Level
    {
        None,
        Normal,
        Warning,
        Error,
        Exception,
        Editor,
        Verbose,
    }

#region Utils

    private static readonly Dictionary<FileFlag, string> m_Abbrevs = new Dictionary<FileFlag, string>
    {
        {FileFlag.Story, "S"},
        {FileFlag.Game, "G"},
        {FileFlag.Analytics, "A"},
        {FileFlag.Network, "N"},
        {FileFlag.UnityLog, "U"},
    };

    /// <summary>
    /// This is captured when the type is initialised, so whichever thread first touches PSLog
    /// counts as the main thread.
    /// </summary>
    private static int m_mainThreadId = Thread.CurrentThread.ManagedThreadId;

    internal static LogFile m_debugFile = null;

    private static string dataPath = string.Empty;

    private static string cLeading = "[PS] ";

    static PSLog()
    {
        // Unity raises this callback for every Debug.Log call, including PSLog's own echoes, which
        // is why handleUnityLog filters by cLeading.
        Application.logMessageReceivedThreaded += handleUnityLog;

        dataPath = Application.persistentDataPath;
        m_debugFile = new LogFile(Application.persistentDataPath + "/_logger_debug.log");
    }

    private static bool isMainThread()
    {
        return Thread.CurrentThread.ManagedThreadId == m_mainThreadId;
    }

    private static readonly Dictionary<FileFlag, LogFile> m_OpenFiles = new Dictionary<FileFlag, LogFile>();

    
    /// <summary>
    /// Any message containing one of these substrings is dropped at the start of LogStack.
    /// </summary>
    private static readonly List<string> m_ignoreList = new List<string>
    {
        "There are no audio listeners in the scene."
    };

    private static readonly object clyLock = new object();
    /// <summary>
    /// Set only while clyLock is held. While it is true, both LogStack and handleUnityLog return at
    /// once, so logging done inside Crashlytics or the Unity callback cannot recurse.
    /// </summary>
    private static bool inLog = false;

#region Handling Logs

    /// <summary>
    /// The short methods W, E, X, N, NU and V are aliases that forward to the full-named methods
    /// with this instance's channel.
    /// </summary>
    [Serializable] public class lclass
    {
        public FileFlag logtype;
        public void W(string format, params object[] par) { Warning(format, par); }

        public void Warning(string format, params object[] par)
        {
            PSLog.Log(logtype, Level.Warning, format, par);
        }

        public void E(string format, params object[] par) { Error(format, par); }

        public void Error(string format, params object[] par)
        {
            PSLog.Log(logtype, Level.Error, format, par);
        }

        public void X(Exception e) { Exception(e); }

        /// <summary>
        /// The exception's own stack trace travels as the stack argument, so Crashlytics records
        /// that trace instead of the logger's call stack.
        /// </summary>
        public void Exception(Exception e)
        {
            PSLog.LogStack(logtype, Level.Exception, "[HANDLED] " + e.Message, e.StackTrace);
        }

        public void N(string format, params object[] par) { Normal(format, par); }

        public void Normal(string format, params object[] par)
        {
            PSLog.Log(logtype, Level.Normal, format, par);
        }

        public void NU(string str) { NormalDontFromat(str); }

        /// <summary>
        /// The text skips string.Format, so braces in it are not read as placeholders and cannot
        /// cause a FormatException.
        /// </summary>
        public void NormalDontFromat(string str)
        {
            PSLog.LogNF(logtype, Level.Normal, str);
        }

        public void V(string format, params object[] par) { Verbose(format, par); }

        public void Verbose(string format, params object[] par)
        {
            PSLog.Log(logtype, Level.Verbose, format, par);
        }
    }

    [Serializable] internal class LogFile
    {
        private readonly FileStream fileStream;
        private readonly StreamWriter streamWriter;
        private readonly object thisLock = new object();

        /// <summary>
        /// The stream is opened without truncation and positioned at its end, so new lines append
        /// to any earlier log.
        /// </summary>
        public LogFile(string fname)
        {
            fileStream = new FileStream(fname, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            fileStream.Seek(0, SeekOrigin.End);
            streamWriter = new StreamWriter(fileStream);
        }

        public void log_impl(Level level, string format, string stack)
        {
            lock (thisLock)
            {
                string str = string.Empty;
                if (level != Level.None)
                {
                    DateTime time = DateTime.UtcNow.ToLocalTime();
                    // Fields are not zero-padded, so nine seconds past five minutes after nine
                    // shows as "9:5:9".
                    str = string.Empty + time.Month + '/' + time.Day + '/' + time.Year + ' ' + time.Hour + ':' + time.Minute + ':' + time.Second + '.' + time.Millisecond + ' ';
                    switch (level)
                    {
                        case Level.Verbose: str = str + "[ Verb] " + format; break;
                        case Level.Normal: str = str + "[  Log] " + format; break;
                        case Level.Warning: str = str + "[ Warn] " + format; break;
                        case Level.Editor: str = str + "[ Edtr] " + format; break;
                        case Level.Error: str = str + "[Error] " + format; if (!string.IsNullOrEmpty(stack)) { str += "\nCallstack:\n" + stack; } break;
                        case Level.Exception: str = str + "[ Excp] " + format; if (!string.IsNullOrEmpty(stack)) { str += "\nCallstack:\n" + stack; } break;
                        // Level.None skips this switch and writes an empty line.
                        default: throw new ArgumentOutOfRangeException("level", level, null);
                    }
                }
                streamWriter.WriteLine(str);
                streamWriter.Flush();
                fileStream.Flush();

                // Once the file passes 20971520 bytes, the last 10485760 bytes are read back, the
                // file is emptied and those bytes are rewritten, keeping only the newest half. For
                // example, at 21000000 bytes, bytes 10514240 to 20999999 survive.
                if (fileStream.Position > 20971520)
                {
                    fileStream.Position -= 10485760;
                    byte[] bytesOld = new byte[10485760];
                    fileStream.Read(bytesOld, 0, 10485760);

                    fileStream.SetLength(0);
                    fileStream.Write(bytesOld, 0, 10485760);
                    fileStream.Flush();
                }
            }
        }
    }

    /// <summary>
    /// Unity Assert messages are treated as errors, so they carry their stack trace into LogStack.
    /// </summary>
    private static void handleUnityLog(string logString, string stackTrace, LogType type)
    {
        if (inLog) { return; }

        // Messages beginning with "[PS] " are PSLog's own echoes from LogStack, and are skipped
        // here so they are not logged a second time.
        if (logString.StartsWith(cLeading)) { return; }

        Level lvl;
        switch (type)
        {
            case LogType.Warning: lvl = Level.Warning; break;
            case LogType.Log: lvl = Level.Normal; break;
            case LogType.Assert:
            case LogType.Error: lvl = Level.Error; break;
            case LogType.Exception: lvl = Level.Exception; break;
            default: throw new ArgumentOutOfRangeException("type", type, null);
        }
        if (logString.Contains("WebException: Network Unavailable"))
        {
            // The connection-lost handler is scheduled with a delay of zero rather than called
            // directly, because this callback can run on any thread.
            Singleton<Scheduler>.instance.DelayAction(() => Singleton<GameController>.instance.connectionLost(NetworkError.ConnectionLost), 0);
        }
        if (lvl == Level.Error || lvl == Level.Exception) { LogStack(FileFlag.UnityLog, lvl, logString, stackTrace); }
        else
        {
            LogNF(FileFlag.UnityLog, lvl, logString);
        }
    }

    private static void _log_impl_cly(FileFlag channel, Level level, string str, string stack)
    {
        if (string.IsNullOrEmpty(str)) { return; }

        // Messages are cut to their first 768 characters before they reach Crashlytics.
        if (str.Length > 768) { str = str.Substring(0, 768); }

        Crashlytics.Log(str);

        if (level == Level.Error || level == Level.Exception)
        {
            // With no stack given, the current stack is used, trimmed of the logger's own frames.
            string bleh = !string.IsNullOrEmpty(stack) ? stack : TrimmedStack();
            Crashlytics.RecordCustomException("[CUSTOM]", str, bleh);
        }
            
    }

    private static string TrimmedStack()
    {
        string fullStack = Environment.StackTrace;
        // Every frame up to the newline after the last frame mentioning PSLog is removed, so the
        // trace begins at the caller.
        int lastMethodIndex = fullStack.LastIndexOf("PSLog", StringComparison.Ordinal);
        int firstReturnIndex = fullStack.IndexOf("\n", lastMethodIndex, StringComparison.Ordinal);

        return fullStack.Substring(firstReturnIndex);
    }

    private static void _log_impl_file(FileFlag channel, Level level, string str)
    {
    }
#endregion

    /// <summary>
    /// string.Format runs before any filtering, so a malformed format throws even when the message
    /// would later be dropped.
    /// </summary>
    public static void Log(FileFlag channel, Level level, string format, params object[] par) { LogStack(channel, level, string.Format(format, par), string.Empty); }

    public static void LogNF(FileFlag channel, Level level, string str) { LogStack(channel, level, str, string.Empty); }

    public static void LogStack(FileFlag channel, Level level, string log, string stack = "")
    {
        if (inLog) { return; }
        if (m_ignoreList.Any(log.Contains)) { return; }

        if (channel == FileFlag.None) { return; }
        // Verbose messages stop here and reach neither Unity nor Crashlytics.
        if (level == Level.Verbose) { return; }
        
        log = (string)log.Clone();

        // Messages on the UnityLog channel came from Unity already, so they are not echoed back to
        // the console.
        if ((channel & FileFlag.UnityLog) == 0)
        {
            switch (level)
            {
                case Level.Normal:
                case Level.Editor:
                case Level.Verbose:
                    Debug.Log(cLeading + log + " " + stack);
                    break;
                case Level.Warning:
                    Debug.LogWarning(cLeading + log + " " + stack);
                    break;
                case Level.Error:
                case Level.Exception:
                    Debug.LogError(cLeading + log + " " + stack);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("level", level, null);
            }
        }
        bool mainThread = isMainThread();
        // Off the main thread, the Crashlytics call is deferred through the Scheduler. If no
        // Scheduler has been created, that call does not happen for this message.
        if (!mainThread && Singleton<Scheduler>.isCreated()) { Singleton<Scheduler>.instance.DelayAction(() => _log_impl_cly(channel, level, log, stack), 0); }

        lock (clyLock)
        {
            inLog = true;
            try
            {
                _log_impl_file(channel, level, log + stack);
                if (mainThread) { _log_impl_cly(channel, level, log, stack); }
            }
            catch (Exception) { }
            inLog = false;
        }
    }
#endregion
}
