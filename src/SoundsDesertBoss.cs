/*
 * Fires the desert boss's one-shot sounds unpositioned and manages a single head-idle sound that
 * plays at this transform. The idle sound starts only while the assigned boss exists and its stats
 * report it alive. Each new idle replaces any earlier tracked instance, and destruction fades the
 * idle and then stops it. Charge sounds are fired one by one and silenced together by name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;

public class SoundsDesertBoss : MonoBehaviour
{   
    /// <summary>
    /// Must be assigned for the idle sound to play; if it is null or destroyed,
    /// PlayDesertBossHeadIdle does nothing.
    /// </summary>
    public Enemy boss;
    /// <summary>
    /// Handle to the latest idle instance. It is never cleared, so stopping twice repeats the fade
    /// and the stop.
    /// </summary>
    PlaySoundResult idleResult;
    /// <summary>
    /// Only destruction stops the idle sound here; disabling the object leaves it playing.
    /// </summary>
    void OnDestroy(){
        StopDesertBossHeadIdle();
        StopDesertBossLavaBeam();
    }
    public void PlayDesertBossFireBall()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_fire_ball");
    }
    public void PlayDesertBossOpenFireBall()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_open_fire_ball");
    }
    public void PlayDesertBossLavaStart()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_lava_start");
    }
    public void PlayDesertBossLavaBeam()
    {
    }
    public void StopDesertBossLavaBeam()
    {
    }
    public void PlayDesertBossLavaStop()
    {
    }
    public void PlayDesertBossOpenBeam()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_open_beam");
    }
    public void PlayDesertBossCloseBeam()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_close_beam");
    }
    public void PlayDesertBossHeadIdle()
    {
        // Unity's bool conversion on boss is false for both null and destroyed objects.
        if(boss && boss.enemyStats.isAlive){
            if(idleResult!=null){
                idleResult.ActingVariation.Stop();
            }
            idleResult = MasterAudio.PlaySound3DAtTransform("desert_dungeon_boss_head_idle", transform);
        }
    }
    public void StopDesertBossHeadIdle()
    {
        if(idleResult!=null){
            idleResult.ActingVariation.FadeOutNow(0.5f);
            // The delayed stop reads idleResult when it fires, after the 0.5 second fade ends.
            DOVirtual.DelayedCall(0.5f, () =>{
                idleResult.ActingVariation.Stop();
            });
        }
    }
    public void PlayDesertBossMotherGolemOpen()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_mother_open");
    }
    public void PlayDesertBossMotherGolemClose()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_mother_close");
    }
    public void PlayDesertBossMotherGolemFire()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_mother_fire");
    }
    
    public void PlayDesertBossHeadStart()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_head_start");
    }
    public void PlayDesertBossHeadStop()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_head_stop");
    }
    public void PlayDesertBossBorn()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_born");
    }
    public void PlayDesertBossDeath()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_death");
    }
    
    public void PlayDesertBossHeadChargeStart()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_head_charge_start");
    }
    public void PlayDesertBossHeadCharge()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_head_charge");
    }
    public void PlayDesertBossHeadChargeStop()
    {
        MasterAudio.PlaySound("desert_dungeon_boss_head_charge_stop");
    }
    public void StopDesertBossCharge()
    {
        // Stops every instance of the charge sound, including ones started by other objects.
        MasterAudio.StopAllOfSound("desert_dungeon_boss_head_charge");
    }
}
