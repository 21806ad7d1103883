// Host-side settings for the headless engine stand-in (not a Unity API): environment variable GAME_<KEY>, else the
// `key=value` line in resources/settings.ini, else the caller's default. Also locates the resources folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class HostSettings
    {
        static readonly object s_lock = new object();
        static string s_foundResources;
        static string s_iniPath;
        static DateTime s_iniStamp;
        static Dictionary<string, string> s_ini = new Dictionary<string, string>();

        public static string Get(string key, string def)
        {
            string env = Environment.GetEnvironmentVariable("GAME_" + key.ToUpperInvariant().Replace('.', '_'));
            if (env != null) return env;
            return ReadIni().TryGetValue(key, out var v) ? v : def;
        }

        public static float GetFloat(string key, float def) =>
            float.TryParse(Get(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : def;

        public static int GetInt(string key, int def) => int.TryParse(Get(key, null), out var i) ? i : def;

        // The resources folder: setting "resources.path" (env, or the ini of the folder found by walking up), else the
        // first folder named "resources" walking up from the current directory, then from the program's folder.
        public static string ResourcesPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
                string found = FoundResources();
                if (found != null && IniOf(found).TryGetValue("resources.path", out var p) && p.Length > 0)
                    return Path.GetFullPath(Path.Combine(found, p));
                return found;
            }
        }

        // A path from the settings, made absolute relative to the resources folder.
        public static string GetPath(string key, string def)
        {
            string v = Get(key, def);
            if (string.IsNullOrEmpty(v)) return v;
            string root = ResourcesPath ?? Directory.GetCurrentDirectory();
            return Path.GetFullPath(Path.Combine(root, v));
        }

        static string FoundResources()
        {
            lock (s_lock)
            {
                if (s_foundResources != null && Directory.Exists(s_foundResources)) return s_foundResources;
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string c = Path.Combine(d.FullName, "resources");
                        if (Directory.Exists(c)) return s_foundResources = c;
                    }
                return null;
            }
        }

        static Dictionary<string, string> ReadIni()
        {
            string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            string folder = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : FoundResources();
            return folder == null ? new Dictionary<string, string>() : IniOf(folder);
        }

        static Dictionary<string, string> IniOf(string folder)
        {
            lock (s_lock)
            {
                string path = Path.Combine(folder, "settings.ini");
                DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                if (path == s_iniPath && stamp == s_iniStamp) return s_ini;
                var d = new Dictionary<string, string>();
                if (stamp != DateTime.MinValue)
                    foreach (var raw in File.ReadAllLines(path))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line[0] == '#' || line[0] == ';') continue;
                        int eq = line.IndexOf('=');
                        if (eq > 0) d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                s_iniPath = path; s_iniStamp = stamp; s_ini = d;
                return d;
            }
        }
    }
}
