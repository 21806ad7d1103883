// Stand-in for Dark Tonic's Master Audio sound manager (DarkTonic.MasterAudio.MasterAudio): headless, plays
// nothing. It keeps which sound groups exist (made by a DynamicSoundGroupCreator or listed in the resources
// file masteraudio/groups), which of their voices are "playing" (each play lasts PlayLength seconds of game
// Time unless it loops), the buses, the playlist and the custom events fired, so the game's questions get
// true answers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public const float PlayLength = 1f;
        public const float DefaultFadeTime = 0.3f;
        const string GroupsResource = "masteraudio/groups";

        public struct CustomEventRecord
        {
            public string Name;
            public Vector3 Origin;
            public float Time;
        }

        static MasterAudio s_instance;
        static readonly Dictionary<string, MasterAudioGroup> s_groups = new Dictionary<string, MasterAudioGroup>();
        static readonly Dictionary<string, int> s_groupOwners = new Dictionary<string, int>();
        static readonly Dictionary<string, float> s_busVolumes = new Dictionary<string, float>();

        // Every sound played (group names, in order) and every custom event fired, for whoever needs to know.
        public static readonly List<string> PlayedSounds = new List<string>();
        public static readonly List<CustomEventRecord> FiredCustomEvents = new List<CustomEventRecord>();

        static string s_playlist;
        static string s_pendingPlaylist;
        static float s_pendingPlaylistTime;

        public static bool MixerMuted { get; set; }
        public static bool PlaylistsMuted { get; set; }
        /// <summary>
        /// Only stored in this stub; plays are not scaled by it as they are in Master Audio.
        /// </summary>
        public static float MasterVolumeLevel { get; set; } = 1f;

        // Forgets what this process holds (for tests: a new process); the manager is made anew when next needed.
        public static void Reset()
        {
            s_instance = null;
            s_groups.Clear(); s_groupOwners.Clear(); s_busVolumes.Clear();
            PlayedSounds.Clear(); FiredCustomEvents.Clear();
            s_playlist = s_pendingPlaylist = null;
            s_pendingPlaylistTime = 0f;
            MixerMuted = PlaylistsMuted = false;
            MasterVolumeLevel = 1f;
        }

        static MasterAudio Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("MasterAudio");
                    DontDestroyOnLoad(go);
                    go.AddComponent<MasterAudio>();
                    if (s_instance == null)
                        init(go.GetComponent<MasterAudio>());
                }
                return s_instance;
            }
        }

        // A MasterAudio object placed in a scene becomes the manager when there is none yet.
        void Awake()
        {
            if (s_instance == null)
                init(this);
        }

        static void init(MasterAudio instance)
        {
            s_instance = instance;
            s_groups.Clear();
            s_groupOwners.Clear();
            MixerMuted = PersistentAudioSettings.MixerMuted ?? false;
            PlaylistsMuted = PersistentAudioSettings.MusicMuted ?? false;
            loadListedGroups();
        }

        // Lines "group name[,bus[,variations[,loop]]]"; blank lines and lines starting with # are skipped.
        static void loadListedGroups()
        {
            TextAsset list = Resources.Load<TextAsset>(GroupsResource);
            if (list == null)
                return;
            foreach (string raw in list.text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] cells = line.Split(',');
                int variations;
                if (cells.Length < 3 || !int.TryParse(cells[2].Trim(), out variations))
                    variations = 1;
                bool loop = cells.Length > 3 && cells[3].Trim().Equals("loop", StringComparison.OrdinalIgnoreCase);
                CreateGroup(cells[0].Trim(), cells.Length > 1 ? cells[1].Trim() : null, variations, loop);
            }
        }

        // Adds a group (or one more owner of an existing group of that name).
        public static MasterAudioGroup CreateGroup(string groupName, string busName, int variations, bool loop)
        {
            if (string.IsNullOrEmpty(groupName))
                return null;
            MasterAudio root = Instance;
            MasterAudioGroup group = GrabGroup(groupName, false);
            if (group != null)
            {
                s_groupOwners[groupName]++;
                return group;
            }
            GameObject go = new GameObject(groupName);
            go.transform.SetParent(root.transform, false);
            group = go.AddComponent<MasterAudioGroup>();
            group.busName = string.IsNullOrEmpty(busName) ? null : busName;
            for (int i = 0; i < Math.Max(1, variations); i++)
            {
                GameObject vgo = new GameObject(groupName + (i + 1));
                vgo.transform.SetParent(go.transform, false);
                vgo.AddComponent<AudioSource>();
                SoundGroupVariation variation = vgo.AddComponent<SoundGroupVariation>();
                variation.ParentGroup = group;
                variation.AudioLoops = loop;
                group.variations.Add(variation);
            }
            s_groups[groupName] = group;
            s_groupOwners[groupName] = 1;
            return group;
        }

        // Drops one owner of the group; the group goes when the last owner does.
        public static void DeleteGroup(string groupName)
        {
            MasterAudioGroup group = GrabGroup(groupName, false);
            if (group == null)
                return;
            if (--s_groupOwners[groupName] > 0)
                return;
            group.StopAll();
            s_groups.Remove(groupName);
            s_groupOwners.Remove(groupName);
            Destroy(group.gameObject);
        }

        public static bool SoundGroupExists(string sType)
        {
            return GrabGroup(sType, false) != null;
        }

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            MasterAudio root = Instance;
            MasterAudioGroup group;
            if (sType != null && s_groups.TryGetValue(sType, out group))
            {
                if (group != null)
                    return group;
                s_groups.Remove(sType);
                s_groupOwners.Remove(sType);
            }
            if (logIfMissing)
                Debug.LogError("MasterAudio could not find sound group '" + sType + "'.");
            return null;
        }

        public static List<string> RuntimeSoundGroupNames
        {
            get { MasterAudio root = Instance; return new List<string>(s_groups.Keys); }
        }

        // ---- playing ----

        static PlaySoundResult play(string sType, float volumePercentage, float delaySoundTime, string variationName,
            Transform origin, Vector3 position, bool follow)
        {
            MasterAudioGroup group = GrabGroup(sType);
            if (group == null)
                return null;
            // Only a bus volume of zero changes anything here, and it silences the play; Master
            // Audio scales the volume by the bus volume, which this stub does not do.
            if (group.busName != null && s_busVolumes.TryGetValue(group.busName, out float busVolume) && busVolume <= 0f)
                volumePercentage = 0f;
            SoundGroupVariation variation = group.pickVariation(variationName);
            if (variation == null)
                return null;
            variation.begin(volumePercentage, delaySoundTime, origin, position, follow);
            PlayedSounds.Add(sType);
            return new PlaySoundResult { SoundPlayed = delaySoundTime <= 0f, SoundScheduled = delaySoundTime > 0f, ActingVariation = variation };
        }

        /// <summary>
        /// pitch is ignored in this stub and nothing is heard; Master Audio applies the pitch to
        /// the voice it plays.
        /// </summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null)
        {
            return play(sType, volumePercentage, delaySoundTime, variationName, null, Vector3.zero, false);
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null)
        {
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName) != null;
        }

        /// <summary>
        /// Master Audio plays this sound at sourcePosition, but here the position is only stored on
        /// the variation.
        /// </summary>
        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f,
            float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return play(sType, volumePercentage, delaySoundTime, variationName, null, sourcePosition, false) != null;
        }

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f,
            float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return play(sType, volumePercentage, delaySoundTime, variationName, sourceTrans,
                sourceTrans != null ? sourceTrans.position : Vector3.zero, true);
        }

        // ---- stopping ----

        public static void StopAllOfSound(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group != null)
                group.StopAll();
        }

        /// <summary>
        /// Voices end at the faded time without their volume being lowered, whereas Master Audio
        /// lowers it over fadeTime.
        /// </summary>
        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null)
                return;
            foreach (SoundGroupVariation v in group.variations)
                v.FadeOutNow(fadeTime);
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
            if (sourceTrans == null)
                return;
            foreach (MasterAudioGroup group in liveGroups())
                foreach (SoundGroupVariation v in group.variations)
                    if (v.ObjectToFollow == sourceTrans || v.ObjectToTriggerFrom == sourceTrans)
                        v.Stop();
        }

        public static void StopBus(string busName)
        {
            foreach (MasterAudioGroup group in liveGroups())
                if (group.busName == busName)
                    group.StopAll();
        }

        public static void StopEverything()
        {
            foreach (MasterAudioGroup group in liveGroups())
                group.StopAll();
            StopPlaylist();
        }

        public static float GetBusVolume(string busName)
        {
            return busName != null && s_busVolumes.TryGetValue(busName, out float v) ? v : 1f;
        }

        public static void SetBusVolumeByName(string busName, float newVolume)
        {
            if (busName != null)
                s_busVolumes[busName] = Mathf.Clamp01(newVolume);
        }

        static List<MasterAudioGroup> liveGroups()
        {
            MasterAudio root = Instance;
            List<MasterAudioGroup> list = new List<MasterAudioGroup>();
            foreach (MasterAudioGroup g in s_groups.Values)
                if (g != null)
                    list.Add(g);
            return list;
        }

        // ---- custom events ----

        public static void FireCustomEvent(string customEventName, Vector3 eventOrigin, bool logDupe = true)
        {
            // Nothing reaches event receivers and logDupe is ignored, so the event is only
            // recorded; Master Audio triggers the receivers that listen for it.
            FiredCustomEvents.Add(new CustomEventRecord { Name = customEventName, Origin = eventOrigin, Time = Time.time });
        }

        public static void FireCustomEvent(string customEventName, Transform eventOrigin, bool logDupe = true)
        {
            FireCustomEvent(customEventName, eventOrigin != null ? eventOrigin.position : Vector3.zero, logDupe);
        }

        // ---- playlist ----

        public static void StartPlaylist(string playlistName)
        {
            // Only the name is kept: no playlist controller is looked up and no song plays, unlike
            // Master Audio.
            s_pendingPlaylist = null;
            s_playlist = playlistName;
        }

        // Starts the playlist after delay seconds of game Time, unless another playlist call comes first.
        public static void StartPlaylistAfter(string playlistName, float delay)
        {
            if (delay <= 0f)
            {
                StartPlaylist(playlistName);
                return;
            }
            s_playlist = null;
            s_pendingPlaylist = playlistName;
            s_pendingPlaylistTime = Time.time + delay;
        }

        public static void StopPlaylist()
        {
            s_pendingPlaylist = null;
            s_playlist = null;
        }

        // The playlist playing now (null when none); a muted playlist still counts as playing.
        public static string CurrentPlaylistName
        {
            get
            {
                if (s_pendingPlaylist != null && Time.time >= s_pendingPlaylistTime)
                {
                    s_playlist = s_pendingPlaylist;
                    s_pendingPlaylist = null;
                }
                return s_playlist;
            }
        }

        void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
                s_groups.Clear();
                s_groupOwners.Clear();
            }
        }
    }
}
