// Stand-in for Fabric's Crashlytics (Fabric.Crashlytics.Crashlytics): sends nothing; keeps the user id, the keys,
// a rolling log of the latest messages and the recorded custom exceptions in memory, readable by tests.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public class CustomException
        {
            public string Name;
            public string Reason;
            public string StackTrace;
        }

        /// <summary>
        /// The log is capped by line count, dropping the oldest line after 500; Crashlytics caps
        /// its log by size, keeping the latest 64 KB.
        /// </summary>
        public const int MaxLogLines = 500;
        public const int MaxExceptions = 100;

        private static readonly object s_lock = new object();
        /// <summary>
        /// The keys have no cap here; Crashlytics keeps at most 64 key/value pairs.
        /// </summary>
        private static readonly Dictionary<string, string> s_keys = new Dictionary<string, string>();
        private static readonly List<string> s_log = new List<string>();
        private static readonly List<CustomException> s_exceptions = new List<CustomException>();

        public static string UserIdentifier { get; private set; }

        public static void SetUserIdentifier(string identifier)
        {
            UserIdentifier = identifier;
        }

        public static void SetKeyValue(string key, string value)
        {
            lock (s_lock)
            {
                s_keys[key] = value;
            }
        }

        public static void Log(string message)
        {
            lock (s_lock)
            {
                s_log.Add(message);
                if (s_log.Count > MaxLogLines)
                {
                    s_log.RemoveAt(0);
                }
            }
        }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            lock (s_lock)
            {
                s_exceptions.Add(new CustomException { Name = name, Reason = reason, StackTrace = stackTraceString });
                if (s_exceptions.Count > MaxExceptions)
                {
                    s_exceptions.RemoveAt(0);
                }
            }
        }

        public static Dictionary<string, string> Keys
        {
            get { lock (s_lock) { return new Dictionary<string, string>(s_keys); } }
        }

        public static List<string> LogLines
        {
            get { lock (s_lock) { return new List<string>(s_log); } }
        }

        public static List<CustomException> Exceptions
        {
            get { lock (s_lock) { return new List<CustomException>(s_exceptions); } }
        }

        public static void Reset()
        {
            lock (s_lock)
            {
                UserIdentifier = null;
                s_keys.Clear();
                s_log.Clear();
                s_exceptions.Clear();
            }
        }
    }
}
