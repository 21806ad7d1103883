// Stand-in for Master Audio's PersistentAudioSettings (DarkTonic.MasterAudio): the mute choices kept in
// PlayerPrefs (null when never set) and applied to the MasterAudio stand-in.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class PersistentAudioSettings
    {
        const string MixerMutedKey = "MA_MixerMuted";
        const string MusicMutedKey = "MA_MusicMuted";

        static bool? read(string key)
        {
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : (bool?)null;
        }

        static void write(string key, bool? value)
        {
            if (value.HasValue)
                PlayerPrefs.SetInt(key, value.Value ? 1 : 0);
            else
                PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }

        public static bool? MixerMuted
        {
            get { return read(MixerMutedKey); }
            set { write(MixerMutedKey, value); MasterAudio.MixerMuted = value ?? false; }
        }

        public static bool? MusicMuted
        {
            get { return read(MusicMutedKey); }
            set { write(MusicMutedKey, value); MasterAudio.PlaylistsMuted = value ?? false; }
        }
    }
}
