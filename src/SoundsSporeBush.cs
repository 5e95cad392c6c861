/*
 * Plays the elaterium attack and jump sounds, with one untracked Master Audio call per method.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsSporeBush : MonoBehaviour
{
    public void PlayElateriumAttack()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_attack");
    }

    public void PlayElateriumJump()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_jump");
    }
}
