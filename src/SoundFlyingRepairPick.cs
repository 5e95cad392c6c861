/*
 * One public method that fires a single unpositioned MasterAudio sound by name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundFlyingRepairPick : MonoBehaviour
{
    public void PlayFlyingRepairPick()
    {
        MasterAudio.PlaySound("golem_dungeon_flyingrepair_pick");
    }
}
