// Stand-in for Unity's Animator (Mecanim): headless; keeps parameters (triggers stay set until a transition uses them or
// they are reset) and the state last played. A controller that lists its states (what the editor's controller asset
// holds: AnimatorStateDef, AnimatorTransitionDef) is run once a frame after Update: transitions on parameters or at the
// end of a clip, and the clip's AnimationEvents sent to the Animator's GameObject as their time passes. Nothing is posed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; } = AnimatorControllerParameterType.Trigger;
        public int nameHash => Animator.StringToHash(name);
    }

    public class RuntimeAnimatorController : Object
    {
        // Headless a controller only declares its clips, parameters and layer count (a view fills them in).
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public int layerCount { get; set; } = 1;
        // Headless (not Unity API): the base layer's states, the first the default; one named "Any State" holds the
        // transitions taken from every state.
        public AnimatorStateDef[] states { get; set; } = new AnimatorStateDef[0];
    }

    // Headless (not Unity API): a state of a controller and the clip it plays.
    public class AnimatorStateDef
    {
        public string name = "";
        public AnimationClip motion;
        public AnimatorTransitionDef[] transitions = new AnimatorTransitionDef[0];
    }

    // Headless (not Unity API): a transition to the state `to` when every parameter in `when` holds (a trigger or bool
    // set; "!name" a bool not set) and, with `exitTime`, once the clip has played to its end. A trigger it uses is reset.
    public class AnimatorTransitionDef
    {
        public string to = "";
        public string[] when = new string[0];
        public bool exitTime;
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public float speed => 1f;
        public int shortNameHash => Animator.StringToHash(m_name ?? "");
        public bool IsName(string name) => m_name != null && (name == m_name || name == "Base Layer." + m_name);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Replaced, never edited in place, so a memberwise copy shares no later change.
        Dictionary<int, object> m_params = new Dictionary<int, object>();
        string[] m_states = new string[0];
        float[] m_stateTimes = new float[0];
        // The state machine's state: the state the controller plays and the seconds it has played.
        [System.NonSerialized] AnimatorStateDef m_current;
        [System.NonSerialized] float m_currentTime;

        static readonly List<Animator> s_running = new List<Animator>();
        static Animator() { EngineLoop.afterUpdate += RunAll; }

        internal override void HierarchyActiveChanged(bool active)
        {
            if (active && !s_running.Contains(this)) s_running.Add(this);
        }

        static void RunAll()
        {
            s_running.RemoveAll(a => a.m_destroyed || a.m_gameObject == null || !a.m_gameObject.activeInHierarchy);
            foreach (var a in s_running.ToArray())
                if (a.isActiveAndEnabled && a.runtimeAnimatorController != null && a.runtimeAnimatorController.states.Length > 0)
                    a.Step(Time.deltaTime * a.speed);
        }

        AnimatorStateDef FindState(string name)
        {
            foreach (var st in runtimeAnimatorController.states) if (st != null && st.name == name) return st;
            return null;
        }

        void Enter(AnimatorStateDef st)
        {
            m_current = st;
            m_currentTime = 0f;
            Play(st.name, 0);
            Fire(-1f, 0f);
        }

        // One frame of the base layer: at most one transition, then the clip plays on and sends the events it passes.
        void Step(float dt)
        {
            // A state played by a script takes over; at first the default state.
            string played = m_states.Length > 0 ? m_states[0] : null;
            if (m_current == null || played != m_current.name)
            {
                var st = played != null ? FindState(played) : null;
                if (st != null || m_current == null) Enter(st ?? runtimeAnimatorController.states[0]);
            }
            var any = FindState("Any State");
            var t = Transition(any, true) ?? Transition(m_current, false);
            if (t != null && FindState(t.to) is AnimatorStateDef next) Enter(next);
            float before = m_currentTime;
            m_currentTime += dt;
            m_stateTimes = new[] { Length(m_current) > 0f ? m_currentTime / Length(m_current) : 1f };
            Fire(before, m_currentTime);
        }

        static float Length(AnimatorStateDef st) => st.motion != null ? st.motion.length : 0f;

        AnimatorTransitionDef Transition(AnimatorStateDef from, bool anyState)
        {
            if (from == null) return null;
            foreach (var t in from.transitions)
            {
                if (t == null || anyState && t.to == m_current.name) continue;
                if (t.exitTime && m_currentTime < Length(m_current)) continue;
                bool ok = true;
                foreach (var w in t.when) ok &= w.StartsWith("!") ? !Get<bool>(StringToHash(w.Substring(1))) : Get<bool>(StringToHash(w));
                if (!ok) continue;
                foreach (var w in t.when) if (!w.StartsWith("!")) ResetTrigger(w);
                return t;
            }
            return null;
        }

        // The events of the current clip with a time in (from, to]; a looping clip repeats them.
        void Fire(float from, float to)
        {
            var clip = m_current.motion;
            if (clip == null) return;
            foreach (var e in clip.events)
            {
                float at = e.time;
                if (clip.isLooping && clip.length > 0f) while (at <= from) at += clip.length;
                if (at > from && at <= to && m_current != null) m_gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized => isActiveAndEnabled;
        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? (AnimatorControllerParameter[])runtimeAnimatorController.parameters.Clone() : new AnimatorControllerParameter[0];
        public int parameterCount => parameters.Length;
        public int layerCount => runtimeAnimatorController != null ? runtimeAnimatorController.layerCount : 0;

        // FNV-1a: stable across runs and platforms.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        void Put(int id, object v) { var d = new Dictionary<int, object>(m_params); d[id] = v; m_params = d; }
        T Get<T>(int id) => m_params.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetTrigger(string name) => Put(StringToHash(name), true);
        public void SetTrigger(int id) => Put(id, true);
        public void ResetTrigger(string name) => Put(StringToHash(name), false);
        public void ResetTrigger(int id) => Put(id, false);
        public void SetBool(string name, bool v) => Put(StringToHash(name), v);
        public void SetBool(int id, bool v) => Put(id, v);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float v) => Put(StringToHash(name), v);
        public void SetFloat(int id, float v) => Put(id, v);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int v) => Put(StringToHash(name), v);
        public void SetInteger(int id, int v) => Put(id, v);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            int l = Mathf.Max(0, layer);
            var s = new string[Mathf.Max(m_states.Length, l + 1)]; m_states.CopyTo(s, 0);
            var t = new float[s.Length]; m_stateTimes.CopyTo(t, 0);
            s[l] = stateName; t[l] = normalizedTime;
            m_states = s; m_stateTimes = t;
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);

        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layerIndex < m_states.Length ? new AnimatorStateInfo { m_name = m_states[layerIndex], normalizedTime = m_stateTimes[layerIndex] } : new AnimatorStateInfo();

        // The clip of the state last played, when the controller has a clip of that name.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            string state = layerIndex < m_states.Length ? m_states[layerIndex] : null;
            if (state != null && runtimeAnimatorController != null)
                foreach (var c in runtimeAnimatorController.animationClips)
                    if (c != null && c.name == state) return new[] { new AnimatorClipInfo { clip = c, weight = 1f } };
            return new AnimatorClipInfo[0];
        }
    }
}
