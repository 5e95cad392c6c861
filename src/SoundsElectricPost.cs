/*
 * Plays start, attack and end sounds and keeps a handle to the most recent attack instance. A new
 * attack stops the previous one. OnDisable or OnDestroy fades the tracked attack over 0.5 seconds
 * and then stops it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;

public class SoundsElectricPost : MonoBehaviour
{
    PlaySoundResult attackResult;
    void OnDestroy(){
        StopElectricPostAttack();
    }
    /// <summary>
    /// Unity calls OnDisable before OnDestroy when an enabled object is destroyed, so the fade and
    /// stop can be scheduled twice.
    /// </summary>
    void OnDisable()
    {
        StopElectricPostAttack();
    }

    public void PlayElectricPostStart()
    {
        MasterAudio.PlaySound("tesla_dungeon_electric_post_start");
    }
    public void PlayElectricPostAttack()
    {
        if(attackResult!=null){
            attackResult.ActingVariation.Stop();
        }
        attackResult = MasterAudio.PlaySound("tesla_dungeon_electric_post_attack");
    }
    public void PlayElectricPostEnd()
    {
        MasterAudio.PlaySound("tesla_dungeon_electric_post_end");
    }
    public void StopElectricPostAttack()
    {
        if(attackResult!=null){
            attackResult.ActingVariation.FadeOutNow(0.5f);
            DOVirtual.DelayedCall(0.5f, () =>{
                attackResult.ActingVariation.Stop();
            });
        }
    }
}
