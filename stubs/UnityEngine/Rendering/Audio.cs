// Stand-in for Unity's AudioSource, AudioClip and AudioListener: headless; keep settings and a play timeline on Time.time (playing from Play until the clip's length elapses, unless looping); make no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { name = ""; }
        public float length { get; set; }
    }

    public class AudioBehaviour : Behaviour { }

    public sealed class AudioSource : AudioBehaviour
    {
        // Clip time at m_stamp; advances with Time.time while playing.
        float m_clipTime, m_stamp;
        bool m_playing, m_paused;
        float m_oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        void Advance()
        {
            float now = Time.time, dt = now - m_stamp;
            if (dt <= 0f) return;
            m_stamp = now;
            if (!m_playing || m_paused) return;
            m_clipTime += dt * Mathf.Abs(pitch);
            float len = clip != null ? clip.length : 0f;
            if (m_clipTime < len) return;
            if (loop && len > 0f) m_clipTime %= len;
            else { m_playing = false; m_clipTime = 0f; }
        }

        public bool isPlaying { get { Advance(); return (m_playing && !m_paused) || Time.time < m_oneShotEnd; } }
        public float time { get { Advance(); return m_clipTime; } set { Advance(); m_clipTime = Mathf.Max(0f, value); } }

        public void Play() { Advance(); m_playing = clip != null; m_paused = false; m_clipTime = 0f; }
        public void Stop() { Advance(); m_playing = false; m_paused = false; m_clipTime = 0f; m_oneShotEnd = float.NegativeInfinity; }
        public void Pause() { Advance(); if (m_playing) m_paused = true; }
        public void UnPause() { Advance(); m_paused = false; }

        /// <summary>
        /// volumeScale is ignored in this stub, unlike Unity, where it scales the one-shot's
        /// loudness; only the time the one-shot ends is kept, which isPlaying reports.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            float end = Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
            if (end > m_oneShotEnd) m_oneShotEnd = end;
        }
    }

    public sealed class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
