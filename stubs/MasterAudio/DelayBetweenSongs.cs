// Stand-in for the project's copy of Master Audio's DelayBetweenSongs (DarkTonic.MasterAudio): starts a
// playlist after a pause, through the MasterAudio stand-in's playlist state.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class DelayBetweenSongs : MonoBehaviour
    {
        public static void StartPlaylistDelayed(string playlistName, float delay)
        {
            MasterAudio.StartPlaylistAfter(playlistName, delay);
        }
    }
}
