/*
 * Plays and stops the Tesla boss's sounds by MasterAudio group name, with one public method per
 * cue. Start subscribes to the sibling Enemy's death event. When the boss dies, OnBossDead halts
 * the three looping cues: idle, circle attack and balls. The dash prepare, circle prepare and wall
 * prepare methods all play the same wall prepare group.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsTeslaBoss : MonoBehaviour
{
    Enemy boss;
    void Start()
    {
        // Requires an Enemy component on the same GameObject, whose enemyStats must already exist
        // when Start runs.
        boss = GetComponent<Enemy>();
        boss.enemyStats.OnDeath += OnBossDead;
    }

    void OnBossDead() 
    {
        // StopAllOfSound stops every playing instance of the group, not only the most recent one.
        StopTeslabossIdle();
        StopTeslaBossCircle();
        StopTeslaBossBalls();
    }

    public void PlayTeslaBossBorn1()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_born1");
    }

    public void PlayTeslaBossBorn2()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_born2");
    }

    public void PlayTeslaBossIdle()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_idle");
    }

    public void PlayTeslaBossAppear()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_appear");
    }

    public void PlayTeslaBossDissapear()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_disappear");
    }

    public void StopTeslabossIdle()
    {
        MasterAudio.StopAllOfSound("tesla_dungeon_boss_idle");
    }

    public void PlayTeslaBossBalls()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_balls");
    }

    public void StopTeslaBossBalls()
    {
        MasterAudio.StopAllOfSound("tesla_dungeon_boss_balls");
    }

    public void PlayTeslaBossWallAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_wall_attack");
    }

    public void PlayTeslaBossWallPrepare()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_wall_prepare");
    }

    public void PlayTeslaBossDash()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_dash");
    }

    public void PlayTeslaBossDashPrepare()
    {
        // Shares the wall prepare group with PlayTeslaBossWallPrepare and
        // PlayTeslaBossCirclePrepare.
        MasterAudio.PlaySound("tesla_dungeon_boss_wall_prepare");
    }

    public void PlayTeslaBossCirclePrepare()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_wall_prepare");
    }

    public void PlayTeslaBossCircle()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_circle_attack");
    }

    public void StopTeslaBossCircle()
    {
        MasterAudio.StopAllOfSound("tesla_dungeon_boss_circle_attack");
    }

    public void PlayTeslaBossChargeAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_charge_attack");
    }

    public void PlayTeslaBossDeath()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_death");
    }

    public void PlayTeslaBossDeathStart()
    {
        MasterAudio.PlaySound("tesla_dungeon_boss_death_start");
    }
}
