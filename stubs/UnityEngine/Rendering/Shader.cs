// Stand-in for Unity's Shader: headless; a named handle with stable property ids and global keywords; compiles and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        static readonly HashSet<string> s_keywords = new HashSet<string>();

        public Shader() { }
        public Shader(string shaderName) { name = shaderName; }

        public int renderQueue { get; set; } = 2000;

        // Unity finds only shaders built into the player; headless every name resolves to one shared handle per name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_found)
            {
                if (!s_found.TryGetValue(name, out var s) || s == null) s_found[name] = s = new Shader(name);
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? "", out int id)) s_ids[name ?? ""] = id = s_ids.Count + 1;
                return id;
            }
        }

        public static void EnableKeyword(string keyword) { lock (s_keywords) s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_keywords) s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_keywords) return s_keywords.Contains(keyword); }
    }
}
