// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and AnimationEvent: headless; states keep their settings and run their time on Time.time (a played clip plays until its length elapses unless it loops); a clip's AnimationEvents are sent to the GameObject (after Update) as its time passes them; nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        AnimationEvent[] m_events = new AnimationEvent[0];

        public AnimationClip() { name = ""; }
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
        public AnimationEvent[] events { get => (AnimationEvent[])m_events.Clone(); set => m_events = value == null ? new AnimationEvent[0] : (AnimationEvent[])value.Clone(); }
        public void AddEvent(AnimationEvent e) { var a = new AnimationEvent[m_events.Length + 1]; m_events.CopyTo(a, 0); a[a.Length - 1] = e; m_events = a; }
    }

    // Serializable so Instantiate gives a copied Animation its own states (owner remapped to the copy).
    [System.Serializable]
    public sealed class AnimationState
    {
        readonly Animation m_owner;
        bool m_enabled;
        float m_time, m_stamp;
        WrapMode m_wrapMode;

        // The clip time up to which the events have been sent.
        float m_eventTime;

        internal AnimationState(Animation owner, AnimationClip clip, string name) { m_owner = owner; this.clip = clip; this.name = name; m_stamp = Time.time; }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public bool enabled { get { Advance(); return m_enabled; } set { Advance(); m_enabled = value; } }
        public float time { get { Advance(); return m_time; } set { Advance(); m_time = value; } }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }

        // Unset modes fall back to the clip's, then the Animation's.
        public WrapMode wrapMode
        {
            get => m_wrapMode != WrapMode.Default ? m_wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_owner != null ? m_owner.wrapMode : WrapMode.Default;
            set => m_wrapMode = value;
        }

        // Brings time up to Time.time; a clip that does not loop stops (and rewinds) at its end.
        // Returns the seconds left over past the end when it stopped, else -1.
        internal float Advance()
        {
            float now = Time.time, dt = now - m_stamp;
            if (dt <= 0f) return -1f;
            m_stamp = now;
            if (!m_enabled || speed == 0f) return -1f;
            m_time += dt * speed;
            var w = wrapMode;
            bool repeats = w == WrapMode.Loop || w == WrapMode.PingPong;
            if (speed > 0f) PassEvents(repeats || w == WrapMode.ClampForever ? m_time : Mathf.Min(m_time, length), repeats);
            if (repeats || w == WrapMode.ClampForever) return -1f;
            float over = speed > 0f ? m_time - length : -m_time;
            if (over < 0f) return -1f;
            m_enabled = false;
            m_time = 0f;
            return over / Mathf.Abs(speed);
        }

        // Queues the events of the clip between the last time passed and `to` (again each round of a repeating clip).
        void PassEvents(float to, bool repeats)
        {
            if (clip != null && m_owner != null)
                foreach (var e in clip.events)
                    for (float at = e.time; at <= to; at += length)
                    {
                        if (at > m_eventTime) m_owner.m_pendingEvents.Add(e.functionName);
                        if (!repeats || length <= 0f) break;
                    }
            m_eventTime = to;
        }

        internal void Start(float time) { Advance(); m_time = time; m_eventTime = time - 1e-4f; m_enabled = true; weight = 1f; PassEvents(time, false); }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        // Replaced, never edited in place.
        AnimationState[] m_states = new AnimationState[0];
        [System.NonSerialized] AnimationState[] m_queue = new AnimationState[0];

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        // The clips it holds, as the component keeps them (a view lists them).
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [System.NonSerialized] internal List<string> m_pendingEvents = new List<string>();

        static readonly List<Animation> s_running = new List<Animation>();
        static Animation() { EngineLoop.afterUpdate += RunAll; }

        internal override void HierarchyActiveChanged(bool active)
        {
            if (active && !s_running.Contains(this)) s_running.Add(this);
        }

        // Once a frame: the playing states move on and the events they passed are sent.
        static void RunAll()
        {
            s_running.RemoveAll(a => a.m_destroyed || a.m_gameObject == null);
            foreach (var a in s_running.ToArray())
            {
                if (!a.isActiveAndEnabled) { a.m_pendingEvents.Clear(); continue; }
                a.Refresh();
                var names = a.m_pendingEvents.ToArray();
                a.m_pendingEvents.Clear();
                foreach (var n in names) a.m_gameObject.SendMessage(n, SendMessageOptions.DontRequireReceiver);
            }
        }

        public bool isPlaying { get { foreach (var s in Refresh()) if (s.enabled) return true; return false; } }
        public bool IsPlaying(string name) { Refresh(); var s = Find(name); return s != null && s.enabled; }
        public int GetClipCount() => m_states.Length;

        public AnimationState this[string name] { get { Refresh(); return Find(name); } }

        public IEnumerator GetEnumerator() => ((IEnumerable)Refresh()).GetEnumerator();

        AnimationState Find(string name)
        {
            foreach (var s in m_states) if (s.name == name) return s;
            // The default clip and the held clips count as added, as Unity lists them with the others.
            if (clip != null && clip.name == name) { AddClip(clip, name); return m_states[m_states.Length - 1]; }
            foreach (var c in m_Animations) if (c != null && c.name == name) { AddClip(c, name); return m_states[m_states.Length - 1]; }
            return null;
        }

        AnimationState[] Refresh()
        {
            var states = m_states;
            float over = -1f;
            foreach (var s in states) over = Mathf.Max(over, s.Advance());
            // A queued clip starts when everything else has finished, carrying over the time past that end.
            while (m_queue.Length > 0 && !AnyEnabled(states))
            {
                var next = m_queue[0];
                var q = new AnimationState[m_queue.Length - 1]; System.Array.Copy(m_queue, 1, q, 0, q.Length); m_queue = q;
                next.Start(0f);
                next.time = Mathf.Max(0f, over) * next.speed;
                over = next.Advance();
            }
            return states;
        }

        static bool AnyEnabled(AnimationState[] states) { foreach (var s in states) if (s.enabled) return true; return false; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            var a = new List<AnimationState>(m_states);
            a.RemoveAll(s => s.name == newName);
            a.Add(new AnimationState(this, clip, newName));
            m_states = a.ToArray();
        }

        public void RemoveClip(string clipName) => m_states = System.Array.FindAll(m_states, s => s.name != clipName);

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            Refresh();
            var state = Find(animation);
            if (state == null) return false;
            foreach (var s in m_states) if (s != state && s.layer == state.layer && s.enabled) { s.enabled = false; s.time = 0f; }
            m_queue = new AnimationState[0];
            if (!state.enabled) state.Start(state.speed < 0f ? state.length : 0f); else state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            Refresh();
            var state = Find(animation);
            if (state == null) return;
            if (!state.enabled) state.Start(0f);
            state.weight = targetWeight;
        }

        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
        {
            Refresh();
            var state = Find(animation);
            if (state == null) return null;
            if (queue == QueueMode.PlayNow || !AnyEnabled(m_states)) { Play(animation); return state; }
            var q = new AnimationState[m_queue.Length + 1]; m_queue.CopyTo(q, 0); q[q.Length - 1] = state; m_queue = q;
            return state;
        }

        public void Stop()
        {
            m_queue = new AnimationState[0];
            foreach (var s in m_states) { s.enabled = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            var s = Find(name);
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        public void Rewind() { foreach (var s in m_states) s.time = 0f; }
        public void Rewind(string name) { var s = Find(name); if (s != null) s.time = 0f; }

        // Nothing to pose headless.
        public void Sample() { }
    }
}
