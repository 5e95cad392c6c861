/*
 * Drives three exposed AudioMixer parameters, musicVol, uiVol and sfxVol, by mapping a stored 0–1
 * level into each channel's min/max range and tweening the mixer value with DOTween. Every static
 * method reaches the component through Instance, which searches the scene while nothing is cached.
 * Muting writes muteVolume and sets a flag that makes volume updates store levels without touching
 * the mixer. Unmuting clears the flag and replays the stored level through SetVolume.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

public class GlobalAudioManager : MonoBehaviour
{
    private static GlobalAudioManager _instance;


    public AudioMixer masterMixer;

    /// <summary>
    /// Set by MuteMixer and cleared by UnMuteMixer; while set, SetVolume and UpdateVolume leave
    /// that channel at the mute value.
    /// </summary>
    private bool _musicMuted;
    private bool _soundMuted;
    private bool _guiMuted;
    /// <summary>
    /// Last requested 0–1 levels, kept even while muted so unmuting can restore them; they start at
    /// 0, so UpdateVolume before any SetVolume drives each channel to its minimum.
    /// </summary>
    private float _musicVolume;
    private float _soundVolume;
    private float _guiVolume;

    [Header("Mute")]
    public float muteVolume = -80;

    [Header("Music")]
    public float maxMusicVolume = 10;
    public float minMusicVolume = -9;

    [Header("UI")]
    public float maxUIVolume = 11;
    public float minUIVolume = -9;

    [Header("Sounds")]
    public float maxSoundsVolume = 10;
    public float minSoundsVolume = -10;

    public static GlobalAudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GlobalAudioManager>();
            }
            return _instance;
        }
    }

    public static void SetVolume(string mixerName, float vol, float time)
    {
        var instance = Instance;
        // Any other name stores nothing and tweens nothing. Mathf.Lerp clamps the level to 0–1, so
        // music at 0.5 tweens to -9 + 19 × 0.5 = 0.5.
        switch (mixerName)
        {
            case "musicVol":
                instance._musicVolume = vol;
                if (!instance._musicMuted)
                    instance.masterMixer.DOSetFloat(mixerName, Mathf.Lerp(instance.minMusicVolume, instance.maxMusicVolume, vol), time);
                break;
            case "uiVol":
                instance._guiVolume = vol;
                if (!instance._guiMuted)
                    instance.masterMixer.DOSetFloat(mixerName, Mathf.Lerp(instance.minUIVolume, instance.maxUIVolume, vol), time);
                break;
            case "sfxVol":
                instance._soundVolume = vol;
                if (!instance._soundMuted)
                    instance.masterMixer.DOSetFloat(mixerName, Mathf.Lerp(instance.minSoundsVolume, instance.maxSoundsVolume, vol), time);
                break;
        }
    }

    /// <summary>
    /// Reapply the stored volumes, lowered while the game is paused
    /// </summary>
    public static void UpdateVolume(float time = 0.2f, float delay = 0, bool isPause = false)
    {
        // Stored levels are read when the delayed callback runs, not when it is scheduled. Pausing
        // lowers music by 13 and sounds by 7, e.g. music at 0.5 goes to -12.5; UI gets no offset.
        DOVirtual.DelayedCall(delay, () =>
        {
            var instance = Instance;
            if (!instance._musicMuted)
                instance.masterMixer.DOSetFloat("musicVol", Mathf.Lerp(instance.minMusicVolume, instance.maxMusicVolume, instance._musicVolume) + (isPause ? -13 : 0), time);
            if (!instance._soundMuted)
                instance.masterMixer.DOSetFloat("sfxVol", Mathf.Lerp(instance.minSoundsVolume, instance.maxSoundsVolume, instance._soundVolume) + (isPause ? -7 : 0), time);
            if (!instance._guiMuted)
                instance.masterMixer.DOSetFloat("uiVol", Mathf.Lerp(instance.minUIVolume, instance.maxUIVolume, instance._guiVolume), time);
        });

    }

    /// <summary>
    /// Silence/Mute the sound. Call this for silence
    /// </summary>
    public static void MuteMixer(string mixerName)
    {
        var instance = Instance;
        // The mute value is written instantly and before the name is checked, so an unrecognized
        // name still reaches the mixer but sets no flag.
        instance.masterMixer.DOSetFloat(mixerName, instance.muteVolume, 0);

        switch (mixerName)
        {
            case "musicVol":
                instance._musicMuted = true;
                break;
            case "uiVol":
                instance._guiMuted = true;
                break;
            case "sfxVol":
                instance._soundMuted = true;
                break;
        }
    }

    /// <summary>
    /// UnSilence/UnMute the sound. Call this for enable the sound
    /// </summary>
    public static void UnMuteMixer(string mixerName)
    {
        var instance = Instance;
        // Each flag is cleared before SetVolume runs, because SetVolume skips muted channels; the
        // stored level then tweens back over 0.2 seconds.
        switch (mixerName)
        {
            case "musicVol":
                instance._musicMuted = false;
                SetVolume("musicVol", instance._musicVolume, 0.2f);
                break;
            case "uiVol":
                instance._guiMuted = false;
                SetVolume("uiVol", instance._guiVolume, 0.2f);
                break;
            case "sfxVol":
                instance._soundMuted = false;
                SetVolume("sfxVol", instance._soundVolume, 0.2f);
                break;
        }
    }
}
