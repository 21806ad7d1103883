// Stand-in for Unity's Application (and the SystemLanguage enum): headless player facts from HostSettings
// (app.version, app.identifier, persistent.data.path); Quit asks EngineLoop to stop; OpenURL only logs; the log events relay Debug's messages.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21,
        Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
        Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
        Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static string version => HostSettings.Get("app.version", "1.0");
        public static string identifier => HostSettings.Get("app.identifier", "com.company.game");
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Only stored here: frames advance by EngineLoop's fixed step, while Unity paces its
        /// frames to this value.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always English in this stub, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static string persistentDataPath
        {
            get
            {
                string p = HostSettings.GetPath("persistent.data.path", "../.gamedata")
                           ?? Path.Combine(Path.GetTempPath(), "gamedata");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void Quit() => EngineLoop.Quit();
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        static Application() { EngineLoop.onLogMessage += RaiseLog; }

        static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
