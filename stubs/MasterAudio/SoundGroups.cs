// Stand-in for Master Audio's sound group, variation and play result (DarkTonic.MasterAudio.MasterAudioGroup,
// SoundGroupVariation, PlaySoundResult): headless, plays nothing; a variation counts as playing for
// MasterAudio.PlayLength seconds of game Time after it starts (or until stopped when it loops).
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public bool SoundPlayed { get; set; }
        public bool SoundScheduled { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }

    public class MasterAudioGroup : MonoBehaviour
    {
        public string busName;
        public readonly List<SoundGroupVariation> variations = new List<SoundGroupVariation>();

        public int ActiveVoices
        {
            get
            {
                int n = 0;
                foreach (SoundGroupVariation v in variations)
                    if (v != null && v.IsPlaying)
                        n++;
                return n;
            }
        }

        public int TotalVoices { get { return variations.Count; } }

        // The named variation, else a free one, else the one playing longest (it restarts).
        internal SoundGroupVariation pickVariation(string variationName)
        {
            // Free variations are taken in list order, without the random choice that Master Audio
            // groups can be set to use.
            SoundGroupVariation oldest = null;
            foreach (SoundGroupVariation v in variations)
            {
                if (v == null)
                    continue;
                if (variationName != null)
                {
                    if (v.name == variationName)
                        return v;
                    continue;
                }
                if (!v.IsPlaying)
                    return v;
                if (oldest == null || v.m_playStart < oldest.m_playStart)
                    oldest = v;
            }
            return oldest;
        }

        public void StopAll()
        {
            foreach (SoundGroupVariation v in variations)
                if (v != null)
                    v.Stop();
        }
    }

    public class SoundGroupVariation : MonoBehaviour
    {
        public MasterAudioGroup ParentGroup;
        public bool AudioLoops;
        public float VolumePercentage = 1f;
        public Transform ObjectToFollow;
        public Transform ObjectToTriggerFrom;
        public Vector3 PlayPosition;

        internal float m_playStart = float.NegativeInfinity;
        float m_playEnd = float.NegativeInfinity;
        bool m_playing;
        AudioSource m_varAudio;

        public AudioSource VarAudio
        {
            get
            {
                if (m_varAudio == null)
                    m_varAudio = GetComponent<AudioSource>();
                return m_varAudio;
            }
        }

        // Playing from its (possibly delayed) start until its end; a looping one until stopped or faded.
        public bool IsPlaying
        {
            get
            {
                if (!m_playing)
                    return false;
                float now = Time.time;
                if (now < m_playStart)
                    return false;
                if (now >= m_playEnd)
                {
                    finish();
                    return false;
                }
                return true;
            }
        }

        internal void begin(float volume, float delay, Transform origin, Vector3 position, bool follow)
        {
            if (m_playing)
                finish();
            VolumePercentage = volume;
            ObjectToFollow = follow ? origin : null;
            ObjectToTriggerFrom = origin;
            PlayPosition = position;
            m_playStart = Time.time + Mathf.Max(0f, delay);
            m_playEnd = AudioLoops ? float.PositiveInfinity : m_playStart + MasterAudio.PlayLength;
            m_playing = true;
            AudioSource src = VarAudio;
            if (src != null)
            {
                if (src.clip == null)
                    src.clip = new AudioClip { name = name, length = MasterAudio.PlayLength };
                src.loop = AudioLoops;
                src.Play();
            }
        }

        void finish()
        {
            m_playing = false;
            ObjectToFollow = null;
            ObjectToTriggerFrom = null;
            AudioSource src = VarAudio;
            if (src != null)
                src.Stop();
        }

        public void Stop()
        {
            if (m_playing)
                finish();
        }

        public void FadeOutNow()
        {
            FadeOutNow(MasterAudio.DefaultFadeTime);
        }

        // Ends the sound fadeTime seconds from now (sooner if it would end before that anyway).
        public void FadeOutNow(float fadeTime)
        {
            // The volume is not ramped down here as it is in Master Audio; the sound just stops
            // counting as playing once the shortened end passes.
            if (!IsPlaying)
                return;
            if (fadeTime <= 0f)
            {
                finish();
                return;
            }
            m_playEnd = Mathf.Min(m_playEnd, Time.time + fadeTime);
        }
    }
}
