// Stand-in for Unity's ParticleSystem: headless; keeps its settings and a play/stop timeline on Time.time (emitting for its duration or while looping, alive until the last particle's lifetime ends); simulates and draws no particles.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Only a constant is held in this stub, unlike Unity's MinMaxCurve, which can also hold
        /// curves or a random range between two constants, chosen by its mode.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// Only a single colour is held in this stub, unlike Unity's MinMaxGradient, which can also
        /// hold gradients or a random pick between two colours or gradients.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Like Unity's modules: a handle onto the system, so setting through a copy changes the system.
        public struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public bool enabled { get => m_system.m_emissionEnabled; set => m_system.m_emissionEnabled = value; }
            public MinMaxCurve rate { get => m_system.m_rate; set => m_system.m_rate = value; }
            public MinMaxCurve rateOverTime { get => m_system.m_rate; set => m_system.m_rate = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float duration { get => m_system.duration; set => m_system.duration = value; }
            public bool loop { get => m_system.loop; set => m_system.loop = value; }
            public MinMaxCurve startLifetime { get => m_system.startLifetime; set => m_system.startLifetime = value.constant; }
            public MinMaxGradient startColor { get => m_system.startColor; set => m_system.startColor = value.color; }
            public bool playOnAwake { get => m_system.playOnAwake; set => m_system.playOnAwake = value; }
        }

        bool m_emissionEnabled = true;
        MinMaxCurve m_rate = new MinMaxCurve(10f);
        // Timeline: null start = never played; emission ends at m_emitEnd (infinity while looping), particles live until m_aliveEnd.
        float? m_start;
        float m_emitEnd, m_aliveEnd, m_pausedAt = -1f;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startLifetime { get; set; } = 5f;
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);
        public bool playOnAwake { get; set; } = true;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        // Unity starts a playOnAwake system when it wakes; headless it starts the first time it is looked at while active.
        void Wake()
        {
            if (m_start == null && playOnAwake && gameObject != null && gameObject.activeInHierarchy) Begin();
        }

        void Begin()
        {
            m_start = Time.time;
            m_pausedAt = -1f;
            m_emitEnd = loop ? float.PositiveInfinity : Time.time + duration;
            m_aliveEnd = m_emitEnd + startLifetime;
        }

        float Now => m_pausedAt >= 0f ? m_pausedAt : Time.time;

        public bool isPaused => m_pausedAt >= 0f;
        public bool isEmitting { get { Wake(); return m_start != null && !isPaused && Now < m_emitEnd; } }
        public bool isPlaying { get { Wake(); return m_start != null && !isPaused && Now < m_aliveEnd; } }
        public bool isStopped { get { Wake(); return !isPaused && !isPlaying; } }
        public float time { get { Wake(); return m_start == null ? 0f : loop ? (Now - m_start.Value) % Mathf.Max(duration, 1e-6f) : Mathf.Min(Now - m_start.Value, duration); } }

        public bool IsAlive(bool withChildren = true)
        {
            Wake();
            if (m_start != null && Now < m_aliveEnd) return true;
            if (withChildren)
                foreach (var p in GetComponentsInChildren<ParticleSystem>())
                    if (p != this && p.IsAlive(false)) return true;
            return false;
        }

        public void Play(bool withChildren = true)
        {
            if (isPaused) { float shift = Time.time - m_pausedAt; m_emitEnd += shift; m_aliveEnd += shift; m_pausedAt = -1f; }
            else if (!isEmitting) Begin();
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
        }

        public void Stop(bool withChildren = true)
        {
            Wake();
            if (m_start != null && Time.time < m_emitEnd) { m_emitEnd = Time.time; m_aliveEnd = Mathf.Min(m_aliveEnd, Time.time + startLifetime); }
            m_pausedAt = -1f;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false);
        }

        public void Pause(bool withChildren = true)
        {
            Wake();
            if (m_start != null && !isPaused) m_pausedAt = Time.time;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Pause(false);
        }

        public void Clear(bool withChildren = true)
        {
            Wake();
            if (m_start != null && Now >= m_emitEnd) m_aliveEnd = Mathf.Min(m_aliveEnd, Now);
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Clear(false);
        }

        // Emitted particles live out their lifetime from now.
        public void Emit(int count)
        {
            if (count <= 0) return;
            if (m_start == null) { m_start = Time.time; m_emitEnd = Time.time; m_aliveEnd = Time.time; }
            m_aliveEnd = Mathf.Max(m_aliveEnd, Time.time + startLifetime);
        }
    }
}
