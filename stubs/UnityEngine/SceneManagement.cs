// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are named groups of
// root objects; a load completes on the next frame and builds resources/scenes/<name>.view (empty if none).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_nextHandle;
        public readonly int handle = ++s_nextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }

        public string name => m_data?.name;
        /// <summary>
        /// Gives "scenes/&lt;name&gt;", not the asset path Unity reports, which lies under Assets/
        /// and ends in .unity.
        /// </summary>
        public string path => m_data == null ? null : "scenes/" + m_data.name;
        public int buildIndex => m_data?.buildIndex ?? -1;
        public int handle => m_data?.handle ?? 0;
        public bool isLoaded => m_data != null && m_data.isLoaded;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => m_data != null && (SceneManager.s_scenes.Contains(m_data) || m_data == SceneManager.s_dontDestroy);
        /// <summary>
        /// Answers even for a scene that is not loaded, returning any live root objects tagged with
        /// it, where Unity throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var d = m_data;
            return d == null ? new GameObject[0]
                : GameObject.s_all.Where(g => !g.m_destroyed && g.transform.parent == null && g.m_scene == d).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
    }

    public class SceneManager
    {
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static SceneData s_active, s_dontDestroy;
        static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();

        // Builds a scene's objects into the active scene; true if the scene had a view (tests may replace it).
        internal static Func<string, bool> s_sceneBuilder = ViewReader.LoadSceneInto;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_active == null)
                {
                    s_active = new SceneData { name = "Untitled", isLoaded = true };
                    s_scenes.Add(s_active);
                }
                return s_active;
            }
        }
        internal static SceneData DontDestroyScene => s_dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", isLoaded = true };

        public static int sceneCount => s_scenes.Count;
        public static int sceneCountInBuildSettings => BuildList.Length;
        static string[] BuildList => HostSettings.Get("scenes", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);
        public static Scene GetSceneAt(int index) => new Scene(s_scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_scenes.FirstOrDefault(s => s.name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_scenes.FirstOrDefault(s => s.buildIndex == buildIndex));
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_data == null || !scene.m_data.isLoaded || !s_scenes.Contains(scene.m_data))
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            var old = s_active;
            s_active = scene.m_data;
            if (old != s_active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Request(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Request(NameOf(sceneBuildIndex), mode);

        static string NameOf(int buildIndex)
        {
            var list = BuildList;
            if (buildIndex < 0 || buildIndex >= list.Length) throw new ArgumentException("Scene with build index " + buildIndex + " is not in the scene list (setting \"scenes\").");
            return list[buildIndex];
        }

        /// <summary>
        /// Accepts any name, even one missing from the "scenes" setting (its buildIndex is then
        /// -1), whereas Unity refuses to load a scene that is not in the build settings and logs an
        /// error.
        /// </summary>
        static AsyncOperation Request(string name, LoadSceneMode mode)
        {
            var data = new SceneData { name = name, buildIndex = Array.IndexOf(BuildList, name) };
            s_scenes.Add(data);
            var op = new AsyncOperation();
            op.m_activate = () => Load(data, mode);
            s_pending.Add(op);
            return op;
        }

        static void Load(SceneData data, LoadSceneMode mode)
        {
            if (!s_scenes.Contains(data)) return;
            var previous = s_active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in s_scenes.ToArray()) if (s != data) Unload(s);
                Time.s_levelLoadTime = Time.s_time;
            }
            s_active = data;
            EngineLoop.BeginLoad();
            try { s_sceneBuilder?.Invoke(data.name); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                if (mode == LoadSceneMode.Additive && previous != null && s_scenes.Contains(previous)) s_active = previous;
                EngineLoop.EndLoad();
            }
            data.isLoaded = true;
            sceneLoaded?.Invoke(new Scene(data), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(new Scene(previous), new Scene(data));
        }

        // Runs at the start of each frame: finishes loads and unloads asked for on an earlier frame.
        internal static void ProcessPending()
        {
            foreach (var op in s_pending.ToArray())
            {
                if (op.m_startFrame >= Time.frameCount) continue;
                if (!op.allowSceneActivation) { op.progress = 0.9f; continue; }
                s_pending.Remove(op);
                try { op.Complete(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- unloading ----
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadAsync(s_scenes.FirstOrDefault(s => s.name == sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadAsync(s_scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadAsync(scene.m_data);
        static AsyncOperation UnloadAsync(SceneData data)
        {
            if (data == null || !s_scenes.Contains(data)) throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation { m_activate = () => Unload(data) };
            s_pending.Add(op);
            return op;
        }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) => Unload(s_scenes.FirstOrDefault(s => s.name == sceneName));
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(Scene scene) => Unload(scene.m_data);
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(int sceneBuildIndex) => Unload(s_scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex));

        /// <summary>
        /// Removes the scene even when it is the only one left, which leaves s_active null until
        /// ActiveSceneData next creates an "Untitled" scene; Unity refuses to unload the last
        /// loaded scene.
        /// </summary>
        static bool Unload(SceneData data)
        {
            if (data == null || !s_scenes.Contains(data)) return false;
            foreach (var go in new Scene(data).GetRootGameObjects()) EngineLoop.DestroyGameObject(go);
            s_scenes.Remove(data);
            bool wasLoaded = data.isLoaded;
            data.isLoaded = false;
            if (s_active == data)
            {
                s_active = s_scenes.FirstOrDefault(s => s.isLoaded) ?? s_scenes.FirstOrDefault();
                if (s_active != null) activeSceneChanged?.Invoke(new Scene(data), new Scene(s_active));
            }
            if (wasLoaded) sceneUnloaded?.Invoke(new Scene(data));
            return true;
        }

        internal static void Reset()
        {
            s_scenes.Clear(); s_pending.Clear();
            s_active = null; s_dontDestroy = null;
        }
    }
}
