/*
 * Fires one unpositioned MasterAudio move sound by name when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundPatrolGolem : MonoBehaviour
{
    public void PlayPatrolGolemMoveSound()
    {
        MasterAudio.PlaySound("desert_dungeon_patrolgolem_move");
    }
}
