/*
 * Plays one unpositioned MasterAudio boss door sound by name when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsForestBossDoor : MonoBehaviour
{
    public void PlayForestBossDoor()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_door_closing");
    }
}
