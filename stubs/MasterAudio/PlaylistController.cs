// Stand-in for the Master Audio plug-in's PlaylistController (DarkTonic.MasterAudio): plays no music,
// keeps the playlist last started, whether it plays, its volume (fades run over frames) and its mute.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public enum PlaylistStates { Stopped, Playing }

        float volume = 1f;

        public PlaylistStates PlaylistState { get; private set; }
        public string PlaylistName { get; private set; }
        public bool IsMuted { get; set; }

        // Setting the volume ends a fade in progress.
        public float PlaylistVolume
        {
            get { return volume; }
            set
            {
                MasterAudio.CancelFade(this);
                volume = value;
            }
        }

        public void StartPlaylist(string playlistName)
        {
            PlaylistName = playlistName;
            PlaylistState = PlaylistStates.Playing;
        }

        // The callers pass false: the playlist stops at once.
        public void StopPlaylist(bool onlyFadeOut = false)
        {
            PlaylistState = PlaylistStates.Stopped;
        }

        public void FadeToVolume(float targetVolume, float fadeTime = 0f)
        {
            MasterAudio.StartFade(this, volume, targetVolume, fadeTime, v => volume = v, null);
        }
    }
}
