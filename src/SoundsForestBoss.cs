/*
 * Fires the forest boss's sounds unpositioned by name and keeps no handles. The idle sound is
 * stopped by name, which silences every instance of it, including ones that other objects started.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsForestBoss : MonoBehaviour
{
    public void PlayForestBossWakeUpSound()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_wakeup");
    }

    public void PlayForestBossDeathSound()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_death");
    }

    public void PlayForestBossJump()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_jump");
    }

    public void PlayForestBossJump2()
    {
        // The second jump method plays the land sound.
        MasterAudio.PlaySound("forest_dungeon_boss_land");
    }
    public void PlayForestBossIdle()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_idle");
    }
    public void StopForestBossIdle()
    {
        MasterAudio.StopAllOfSound("forest_dungeon_boss_idle");
    }

    public void PlayForestBossRootsAttack()
    {
        // Plays the roots prepare sound, not the roots attack sound that SoundRoots plays.
        MasterAudio.PlaySound("forest_dungeon_boss_roots_prepare");
    }
    public void PlayForestBossSpitAttack()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_spit");
    }

    public void PlayForestBossShootWave()
    {
        MasterAudio.PlaySound("forest_dungeon_boss_shoot_wave");
    }
}
