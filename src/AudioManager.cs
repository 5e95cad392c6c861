/*
 * Keeps named sound effects that play through MasterAudio by their stored name, reached through
 * Instance, which finds an AudioManager in the scene or else creates one.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Named sound effects played through MasterAudio. Made on first use when no scene holds one.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [System.Serializable]
    public class SoundFX
    {
        public string soundName;

        public SoundFX(string soundName)
        {
            this.soundName = soundName;
        }

        public void FXPlay()
        {
            MasterAudio.PlaySound(soundName);
        }
    }

    private static AudioManager _instance;

    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AudioManager>();
            }
            // Reached only when the scene search found none; the new AudioManager is then cached
            // in _instance for later calls.
            if (_instance == null)
            {
                _instance = new GameObject("AudioManager").AddComponent<AudioManager>();
            }
            return _instance;
        }
    }

    public SoundFX golemTurretShoot = new SoundFX("golem_dungeon_turret_shot");
}
