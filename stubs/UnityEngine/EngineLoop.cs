// Host hook for the stand-in engine (no Unity counterpart): runs the player loop headless - Awake/OnEnable/Start,
// FixedUpdate, Invoke timers, Update, coroutines, LateUpdate, OnGUI (once a frame), end-of-frame coroutines, deferred Destroy - and
// advances Time by a fixed step per frame (setting "frame.step", default 1/30 s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static bool quitRequested { get; private set; }
        public static event Action<string> onLog;
        // (message, stack trace, type) for Application.logMessageReceived and the like.
        internal static event Action<string, string, LogType> onLogMessage;
        // Points in the frame where other stand-ins (physics, animation, UI) can do their work.
        internal static event Action afterFixedUpdate, afterUpdate, afterLateUpdate;

        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<(Object obj, float due)> s_destroyQueue = new List<(Object, float)>();
        static readonly List<Component> s_deferred = new List<Component>();
        static int s_loadDepth, s_fixedSteps;
        static float s_step = -1;

        class Invocation { public MonoBehaviour owner; public string name; public float due, rate; public bool dead; }

        internal static void RaiseLog(string line, string message, string stackTrace, LogType type)
        {
            onLog?.Invoke(line);
            onLogMessage?.Invoke(message, stackTrace, type);
        }

        static float FrameStep
        {
            get
            {
                if (s_step < 0)
                {
                    string v = HostSettings.Get("frame.step", "");
                    s_step = float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) && f > 0 ? f : 1f / 30f;
                }
                return s_step;
            }
        }

        // ---- the frame ----
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            Time.Advance(FrameStep);
            SceneManager.ProcessPending();
            RunStarts();

            // This catch-up loop has no limit of its own, while Unity caps the fixed steps run in
            // one frame through Time.maximumDeltaTime.
            while (Time.timeScale > 0 && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-5f)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedUpdate = true;
                s_fixedSteps++;
                try
                {
                    CallAll("FixedUpdate");
                    afterFixedUpdate?.Invoke();
                    ResumeCoroutines(c => c.m_wait is WaitForFixedUpdate && s_fixedSteps > c.m_waitFixedStep);
                }
                finally { Time.s_inFixedUpdate = false; }
            }

            RunInvokes();
            CallAll("Update");
            ResumeCoroutines(ReadyAfterUpdate);
            afterUpdate?.Invoke();
            CallAll("LateUpdate");
            afterLateUpdate?.Invoke();
            // Unity calls OnGUI once for each GUI event, at least a layout and a repaint pass per
            // frame; here it is a single plain call with no event behind it.
            CallAll("OnGUI");
            ResumeCoroutines(c => c.m_wait is WaitForEndOfFrame);
            ProcessDestroyQueue();
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            s_invokes.RemoveAll(i => i.dead);
        }

        public static void Reset()
        {
            for (int pass = 0; pass < 5 && GameObject.s_all.Count > 0; pass++)   // OnDestroy may create objects
                foreach (var go in GameObject.s_all.ToArray())
                    if (!go.m_destroyed && go.transform.parent == null) DestroyGameObject(go);
            foreach (var go in GameObject.s_all) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
            GameObject.s_all.Clear();
            s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear(); s_deferred.Clear();
            s_loadDepth = 0; s_fixedSteps = 0; s_step = -1;
            quitRequested = false;
            Time.Reset();
            SceneManager.Reset();
        }

        public static void Quit()
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_awoken && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationQuit");
            quitRequested = true;
        }

        // Sends OnApplicationPause(paused) / OnApplicationFocus(focus) to the running scripts.
        public static void Pause(bool paused) => SendToAll("OnApplicationPause", paused);
        /// <summary>
        /// These messages go out only when the host calls Pause or Focus, whereas Unity sends
        /// OnApplicationPause and OnApplicationFocus itself as the player loses or regains focus.
        /// </summary>
        public static void Focus(bool focus) => SendToAll("OnApplicationFocus", focus);
        static void SendToAll(string name, object arg)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_awoken && mb.gameObject.activeInHierarchy) Call(mb, name, arg);
        }

        // ---- calling scripts by name ----
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The method named `name` with no or one parameter, declared on the type or a base up to MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(AnyInstance).Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 1)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            s_methods[(type, name)] = m;
            return m;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            var ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                var pt = ps[0].ParameterType;
                args = new[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
            }
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (ArgumentException e) { Debug.LogException(e, mb); }
            return null;
        }
        static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            return m == null ? null : Invoke(mb, m, arg);
        }
        internal static object CallByName(MonoBehaviour mb, string name, object arg)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) { Debug.LogError("Coroutine '" + name + "' couldn't be started!"); return null; }
            return Invoke(mb, m, arg);
        }

        static void CallAll(string name)
        {
            int n = s_behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = s_behaviours[i];
                if (mb.m_started && mb.m_onEnableCalled && !mb.m_destroyed && FindMethod(mb.GetType(), name) is MethodInfo m)
                    Invoke(mb, m, null);
            }
        }

        static void RunStarts()
        {
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                var mb = s_behaviours[i];
                if (mb.m_started || !mb.m_onEnableCalled || mb.m_destroyed) continue;
                mb.m_started = true;
                if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
            }
        }

        // SendMessage: every script on an active object with a method of that name; true if any had one.
        internal static bool Deliver(GameObject go, string name, object arg)
        {
            if (!go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && FindMethod(mb.GetType(), name) is MethodInfo m)
                {
                    any = true;
                    Invoke(mb, m, arg);
                }
            return any;
        }

        // ---- lifecycle ----
        static bool IsAsset(GameObject go) => go.transform.root.gameObject.m_scene == null;

        internal static void ComponentAdded(Component c)
        {
            if (IsAsset(c.gameObject)) return;
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            if (s_loadDepth > 0) { s_deferred.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.m_destroyed) return;
            if (!(c is MonoBehaviour mb)) { c.HierarchyActiveChanged(true); return; }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
                if (mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.m_enabled && !mb.m_onEnableCalled)
            {
                mb.m_onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Deactivate(Component c, bool stopCoroutines)
        {
            if (!(c is MonoBehaviour mb)) { c.HierarchyActiveChanged(false); return; }
            if (stopCoroutines) StopCoroutines(mb, _ => true);
            if (!mb.m_onEnableCalled) return;
            mb.m_onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || s_loadDepth > 0 || IsAsset(b.gameObject) || !b.gameObject.activeInHierarchy) return;
            if (b.m_enabled) Activate(mb); else Deactivate(mb, false);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (s_loadDepth > 0 || IsAsset(go)) return;
            Walk(go, active);
        }
        static void Walk(GameObject go, bool active)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (go.activeInHierarchy != active) return;   // a script changed it back
                if (active) Activate(c); else Deactivate(c, true);
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_gameObject.activeSelf && !child.m_destroyed) Walk(child.m_gameObject, active);
        }

        // Object building (scene views, prefab views, Instantiate): scripts get Awake/OnEnable only at EndLoad,
        // once every object and field is in place, as when the engine loads a scene.
        internal static void BeginLoad() => s_loadDepth++;
        internal static void EndLoad()
        {
            if (--s_loadDepth > 0) return;
            var list = s_deferred.ToArray();
            s_deferred.Clear();
            foreach (var c in list)
                if (!c.m_destroyed && !IsAsset(c.gameObject) && c.gameObject.activeInHierarchy) Activate(c);
        }
        internal static void Register(Component c) => ComponentAdded(c);

        // Takes a built object tree out of the scenes: a prefab asset that Instantiate copies, never awoken itself.
        internal static void MakeAsset(GameObject root)
        {
            root.transform.SetParent(null, false);
            root.m_scene = null;
            var tree = new HashSet<GameObject>(root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject));
            GameObject.s_all.RemoveAll(tree.Contains);
            s_behaviours.RemoveAll(b => tree.Contains(b.gameObject));
            s_deferred.RemoveAll(c => tree.Contains(c.gameObject));
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t) =>
            s_destroyQueue.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));

        static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var ready = s_destroyQueue.Where(d => d.due <= Time.s_time).ToList();
                if (ready.Count == 0) return;
                s_destroyQueue.RemoveAll(d => d.due <= Time.s_time);
                foreach (var d in ready) if (!d.obj.m_destroyed) d.obj.DestroyNow();
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
            foreach (var g in tree)
                foreach (var c in g.m_components.ToArray()) DestroyComponentCore(c);
            go.transform.m_parent?.m_children.Remove(go.transform);
            go.transform.m_parent = null;
            foreach (var g in tree)
            {
                g.m_destroyed = true;
                foreach (var c in g.m_components) c.m_destroyed = true;
            }
            GameObject.s_all.RemoveAll(g => g.m_destroyed);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            DestroyComponentCore(c);
            c.m_destroyed = true;
            c.gameObject.m_components.Remove(c);
        }
        static void DestroyComponentCore(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, _ => true);
                CancelInvoke(mb, null);
                if (mb.m_onEnableCalled) { mb.m_onEnableCalled = false; Call(mb, "OnDisable"); }
                if (mb.m_awoken) Call(mb, "OnDestroy");
            }
            c.ComponentDestroyed();
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = mb, m_routine = routine, m_methodName = methodName };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in s_coroutines)
                if (c.m_owner == mb && !c.m_done && which(c)) { c.m_done = true; c.m_stack.Clear(); }
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_owner); Finish(co); return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                if (y is Coroutine other)
                {
                    if (other.m_done) continue;
                    (other.m_waiters ??= new List<Coroutine>()).Add(co);
                }
                if (y is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_Seconds;
                co.m_wait = y;
                co.m_waitFrame = Time.frameCount;
                co.m_waitFixedStep = s_fixedSteps;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            co.m_stack.Clear();
            if (co.m_waiters == null) return;
            foreach (var w in co.m_waiters)
                if (!w.m_done && w.m_wait == co) { w.m_wait = null; Step(w); }
            co.m_waiters = null;
        }

        static bool ReadyAfterUpdate(Coroutine c)
        {
            switch (c.m_wait)
            {
                case Coroutine other: return other.m_done;
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
            }
            if (Time.frameCount <= c.m_waitFrame) return false;
            switch (c.m_wait)
            {
                case WaitForSeconds _: return Time.time >= c.m_resumeTime;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var co in s_coroutines.ToArray())
                if (!co.m_done && ready(co)) { co.m_wait = null; Step(co); }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate) =>
            s_invokes.Add(new Invocation { owner = mb, name = name, due = Time.time + time, rate = rate });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var i in s_invokes) if (i.owner == (object)mb && (name == null || i.name == name)) i.dead = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name) =>
            s_invokes.Any(i => !i.dead && i.owner == (object)mb && (name == null || i.name == name));

        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.dead || i.due > Time.time) continue;
                if (i.owner.m_destroyed) { i.dead = true; continue; }
                if (i.rate > 0) i.due += i.rate; else i.dead = true;
                var m = FindMethod(i.owner.GetType(), i.name);
                if (m == null || m.GetParameters().Length != 0)
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else Invoke(i.owner, m, null);
            }
        }
    }
}
