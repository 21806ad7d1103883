// Stand-in for Unity's Resources and TextAsset: loads from the resources folder (HostSettings.ResourcesPath):
// `<path>.view` -> a prefab GameObject (built once by ViewReader), text files -> TextAsset, missing art (Sprite, Material,
// AudioClip ...) -> a blank placeholder of the type asked for, named after the path; anything else missing -> null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; m_bytes = Encoding.UTF8.GetBytes(m_text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => m_text ??= new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF');
        public byte[] bytes => (byte[])m_bytes.Clone();
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] s_textExts = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static string s_indexRoot;
        static Dictionary<string, string> s_index;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').Trim().Trim('/');
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                var go = ViewReader.LoadTemplate(path);
                if (go != null) return type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
                if (type != typeof(Object)) return null;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindFile(path, s_textExts);
                if (file == null) return null;
                string key = "text|" + file;
                lock (s_cache)
                {
                    if (s_cache.TryGetValue(key, out var cached) && cached != null) return cached;
                    var ta = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
                    s_cache[key] = ta;
                    return ta;
                }
            }
            // A missing asset of an engine type yields a blank placeholder here, cached by type
            // and lower-cased path so that repeat loads return the same object, whereas Unity's
            // Resources.Load returns null for an asset it cannot find.
            if (!IsArt(type)) return null;
            lock (s_cache)
            {
                string key = type.FullName + "|" + path.ToLowerInvariant();
                if (s_cache.TryGetValue(key, out var cached) && cached != null) return cached;
                var p = Placeholder(type, path.Substring(path.LastIndexOf('/') + 1));
                if (p != null) s_cache[key] = p;
                return p;
            }
        }

        /// <summary>
        /// Only drops this object from the load cache, so the next Load of its path builds a new
        /// one, and the object itself stays usable, unlike Unity, which frees the asset.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            lock (s_cache)
                foreach (var k in s_cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList())
                    s_cache.Remove(k);
        }

        /// <summary>
        /// Frees nothing and returns an operation that is already complete, whereas Unity unloads
        /// assets no longer referenced and finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // Engine asset types (not objects in a scene, not text) that the headless engine stands in for with a blank one.
        internal static bool IsArt(Type t) =>
            typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && t != typeof(GameObject) && t != typeof(TextAsset)
            && !typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly == typeof(Object).Assembly;

        // A blank asset of the given engine type.
        internal static Object Placeholder(Type t, string name)
        {
            Object o = null;
            if (t == typeof(Sprite))
                o = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            else if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(1, 1);
            else
                foreach (var ctor in t.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                             .OrderBy(c => c.GetParameters().Length))
                {
                    try
                    {
                        o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType == typeof(string) ? name
                            : p.ParameterType == typeof(int) || p.ParameterType == typeof(float) ? Convert.ChangeType(1, p.ParameterType)
                            : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                        break;
                    }
                    catch (Exception) { }
                }
            if (o != null) o.name = name;
            return o;
        }

        // The file for a resource path: exact spelling first, then ignoring case (Unity's lookup ignores it).
        internal static string FindFile(string path, params string[] exts)
        {
            string root = HostSettings.ResourcesPath;
            if (root == null || path.Length == 0) return null;
            foreach (var ext in exts)
            {
                string f = Path.Combine(root, path + ext);
                if (File.Exists(f)) return Path.GetFullPath(f);
            }
            Dictionary<string, string> index;
            lock (s_cache)
            {
                if (s_index == null || s_indexRoot != root)
                {
                    s_indexRoot = root;
                    s_index = new Dictionary<string, string>();
                    foreach (var f in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                        s_index[Path.GetRelativePath(root, f).Replace('\\', '/').ToLowerInvariant()] = Path.GetFullPath(f);
                }
                index = s_index;
            }
            foreach (var ext in exts)
                if (index.TryGetValue((path + ext).ToLowerInvariant(), out var f) && File.Exists(f)) return f;
            return null;
        }
    }
}
