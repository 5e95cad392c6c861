/*
 * Plays one unpositioned MasterAudio sound by name when its method is called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundBossTeslaDoor : MonoBehaviour
{
    public void PlayTeslaBossDoor()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_door_closing");
    }
}
