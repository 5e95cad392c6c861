/*
 * Tracks the positioned idle sound so that a repeat call replaces it, and destruction fades it
 * over half a second before stopping it. The attack sound plays unpositioned and is not tracked.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;

public class SoundsElectromagneticBall : MonoBehaviour
{
    /// <summary>
    /// Holds the idle sound's handle; the attack method never touches it.
    /// </summary>
    PlaySoundResult attackresult;
    void OnDestroy(){
        StopElectromagneticBall();
    }
    public void PlayElectroMagneticBallidle()
    {
        if(attackresult != null){
            attackresult.ActingVariation.Stop();
        }
        attackresult = MasterAudio.PlaySound3DAtTransform("tesla_dungeon_electromagneticball_idle",transform);
    }
    public void PlayElectromagneticBallAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_electromagneticball_attack");
    }
    public void StopElectromagneticBall()
    {
        if(attackresult != null){
            attackresult.ActingVariation.FadeOutNow(0.5f);
            DOVirtual.DelayedCall(0.5f, () =>{
                attackresult.ActingVariation.Stop();
            });
        }
    }
}
