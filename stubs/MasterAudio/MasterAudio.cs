// Stand-in for the Master Audio plug-in's static API (DarkTonic.MasterAudio.MasterAudio): plays nothing,
// keeps what callers read back. A sound group is made on first use of its name (volume 1). Each play
// gives a voice (SoundGroupVariation) that holds "playing" until it is stopped, faded out, or taken by a
// newer voice of its group once the group's voices are all in use. Fades run over unscaled frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        internal const int VoicesPerGroup = 8;

        internal class SoundGroup
        {
            public string Name;
            public float Volume = 1f;
            public readonly List<SoundGroupVariation> Voices = new List<SoundGroupVariation>();
        }

        class Fade
        {
            public object Key;
            public float From, To, Duration, Elapsed;
            public Action<float> Set;
            public Action Done;
        }

        // Runs the fades each frame; made on first fade, gone after EngineLoop.Reset.
        class Runner : MonoBehaviour
        {
            void Update() { Tick(Time.unscaledDeltaTime); }
        }

        static readonly Dictionary<string, SoundGroup> groups = new Dictionary<string, SoundGroup>();
        static readonly List<Fade> fades = new List<Fade>();
        static Runner runner;

        public static float MasterVolumeLevel { get; set; } = 1f;
        public static float PlaylistMasterVolume { get; set; } = 1f;
        public static bool MixerMuted { get; set; }

        static MasterAudio()
        {
            EngineLoop.Resetting += () =>
            {
                groups.Clear();
                fades.Clear();
                runner = null;
                MasterVolumeLevel = 1f;
                PlaylistMasterVolume = 1f;
                MixerMuted = false;
            };
        }

        //---------------------------------------------------------------- sounds

        public static PlaySoundResult PlaySound(string soundGroup, float volume = 1f, float? pitch = null, float delay = 0f,
            string variationName = null, bool chainLoop = false, bool singleSubscribed = false)
        {
            return Play(soundGroup, volume, null);
        }

        public static PlaySoundResult PlaySound3DAtTransform(string soundGroup, Transform source, float volume = 1f,
            float? pitch = null, float delay = 0f, string variationName = null)
        {
            return Play(soundGroup, volume, source);
        }

        public static PlaySoundResult PlaySound3DFollowTransform(string soundGroup, Transform source)
        {
            return Play(soundGroup, 1f, source);
        }

        public static bool PlaySoundAndForget(string soundGroup, float volume = 1f)
        {
            return Play(soundGroup, volume, null).SoundPlayed;
        }

        static PlaySoundResult Play(string soundGroup, float volume, Transform source)
        {
            var group = Group(soundGroup);
            if (group.Voices.Count >= VoicesPerGroup)
                group.Voices[0].Stop();
            var voice = new SoundGroupVariation(group, source, volume);
            group.Voices.Add(voice);
            return new PlaySoundResult(voice);
        }

        public static void StopAllOfSound(string soundGroup)
        {
            foreach (var voice in Group(soundGroup).Voices.ToArray())
                voice.Stop();
        }

        public static void StopSoundGroupOfTransform(Transform source, string soundGroup)
        {
            foreach (var voice in Group(soundGroup).Voices.ToArray())
                if (voice.Source == source)
                    voice.Stop();
        }

        public static void FadeOutAllOfSound(string soundGroup, float fadeTime)
        {
            foreach (var voice in Group(soundGroup).Voices.ToArray())
                voice.FadeOutNow(fadeTime);
        }

        // Custom events reach only receivers set up in scenes; the project has none, so nothing plays.
        public static void FireCustomEvent(string customEventName, Transform origin)
        {
        }

        //---------------------------------------------------------------- group volumes

        public static float GetGroupVolume(string soundGroup)
        {
            return Group(soundGroup).Volume;
        }

        public static void SetGroupVolume(string soundGroup, float volume)
        {
            var group = Group(soundGroup);
            CancelFade(group);
            group.Volume = volume;
        }

        public static void FadeSoundGroupToVolume(string soundGroup, float volume, float fadeTime)
        {
            var group = Group(soundGroup);
            StartFade(group, group.Volume, volume, fadeTime, v => group.Volume = v, null);
        }

        static SoundGroup Group(string name)
        {
            SoundGroup group;
            if (!groups.TryGetValue(name ?? "", out group))
                groups[name ?? ""] = group = new SoundGroup { Name = name };
            return group;
        }

        //---------------------------------------------------------------- playlists (every live PlaylistController)

        public static void StopAllPlaylists()
        {
            foreach (var controller in Object.FindObjectsOfType<PlaylistController>())
                controller.StopPlaylist();
        }

        public static void FadeAllPlaylistsToVolume(float volume, float fadeTime)
        {
            foreach (var controller in Object.FindObjectsOfType<PlaylistController>())
                controller.FadeToVolume(volume, fadeTime);
        }

        public static void ToggleMuteAllPlaylists()
        {
            foreach (var controller in Object.FindObjectsOfType<PlaylistController>())
                controller.IsMuted = !controller.IsMuted;
        }

        //---------------------------------------------------------------- fades

        // A new fade of the same key replaces the old one; a fade of no time sets the value at once.
        internal static void StartFade(object key, float from, float to, float duration, Action<float> set, Action done)
        {
            CancelFade(key);
            if (duration <= 0f)
            {
                set(to);
                if (done != null) done();
                return;
            }
            fades.Add(new Fade { Key = key, From = from, To = to, Duration = duration, Set = set, Done = done });
            if (runner == null)
                runner = Updaters.Make<Runner>("MasterAudio");
        }

        internal static void CancelFade(object key)
        {
            fades.RemoveAll(f => f.Key == key);
        }

        static void Tick(float deltaTime)
        {
            foreach (var fade in fades.ToArray())
            {
                if (!fades.Contains(fade))
                    continue;
                fade.Elapsed += deltaTime;
                float t = Mathf.Clamp01(fade.Elapsed / fade.Duration);
                fade.Set(Mathf.Lerp(fade.From, fade.To, t));
                if (t >= 1f)
                {
                    fades.Remove(fade);
                    if (fade.Done != null) fade.Done();
                }
            }
        }
    }

    // What a play call answers: the sound played, on the voice that plays it.
    public class PlaySoundResult
    {
        public bool SoundPlayed { get; private set; }
        public SoundGroupVariation ActingVariation { get; private set; }

        internal PlaySoundResult(SoundGroupVariation voice)
        {
            SoundPlayed = true;
            ActingVariation = voice;
        }
    }

    // One playing voice of a sound group (a plain object here, no component).
    public class SoundGroupVariation
    {
        internal readonly MasterAudio.SoundGroup Group;
        internal readonly Transform Source;
        internal float Volume;

        public bool IsPlaying { get; private set; }
        public event Action SoundFinished;

        internal SoundGroupVariation(MasterAudio.SoundGroup group, Transform source, float volume)
        {
            Group = group;
            Source = source;
            Volume = volume;
            IsPlaying = true;
        }

        // The two flags change nothing here: nothing is linked, and the end event always fires.
        public void Stop(bool flag1 = false, bool flag2 = false)
        {
            if (!IsPlaying)
                return;
            IsPlaying = false;
            MasterAudio.CancelFade(this);
            Group.Voices.Remove(this);
            var finished = SoundFinished;
            SoundFinished = null;
            if (finished != null) finished();
        }

        public void FadeOutNow(float fadeTime)
        {
            if (IsPlaying)
                MasterAudio.StartFade(this, Volume, 0f, fadeTime, v => Volume = v, () => Stop());
        }
    }
}
