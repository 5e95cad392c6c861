/*
 * Two public methods, one for the boss door and one for the level door, each firing an
 * unpositioned MasterAudio sound by name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundBossDesertDoor : MonoBehaviour
{
    public void PlayDesertBossdoor()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_door_closing");
    }
    public void PlayDesertLevelDoor()
    {
        MasterAudio.PlaySound("desert_dungeon_next_level_door");
    }
}
