/*
 * Plays start, attack and end sounds and tracks only the latest attack instance so that it can be
 * faded out. Starting a new attack stops the previously tracked one. Disabling or destroying the
 * object fades the tracked attack and then stops it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;

public class SoundsDeathGenerator : MonoBehaviour
{   
    PlaySoundResult attackResult;
    void OnDestroy(){
        StopDeathGeneratorAttack();
    }
    void OnDisable()
    {
        StopDeathGeneratorAttack();
    }
    public void PlayDeathGeneratorStart()
    {
        MasterAudio.PlaySound("tesla_dungeon_deathgenerator_start");
    }
    public void PlayDeathGeneratorAttack()
    {
        if(attackResult!=null){
            attackResult.ActingVariation.Stop();
        }
        attackResult = MasterAudio.PlaySound("tesla_dungeon_deathgenerator_attack");
    }
    public void PlayDeathGeneratorEnd()
    {
        MasterAudio.PlaySound("tesla_dungeon_deathgenerator_end");
    }
    public void StopDeathGeneratorAttack()
    {
        if(attackResult!=null){
            attackResult.ActingVariation.FadeOutNow(0.5f);
            // The lambda reads the field when it runs, half a second later, which matches the fade
            // length.
            DOVirtual.DelayedCall(0.5f, () =>{
                attackResult.ActingVariation.Stop();
            });
        }
    }
}
