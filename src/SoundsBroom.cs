/*
 * The three broom attacks and the broom loop reuse spear sound names. The finish and crash sounds
 * are broom-specific, and the charged method plays the shared charged sound. All play
 * unpositioned.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsBroom : MonoBehaviour
{
    public void PlayBroomAttack()
    {
        MasterAudio.PlaySound("spear_main_attack_swing");
    }
    public void PlayBroomAttack2()
    {
        MasterAudio.PlaySound("spear_main_attack_swing2");
    }
    public void PlayBroomAttack3()
    {
        MasterAudio.PlaySound("spear_main_attack_swing3");
    }
    public void PlayBroomLoop()
    {
        // No handle to the loop is kept, so this class has no way to stop it.
        MasterAudio.PlaySound("spear_secondary_loop");
    }
    public void PlayBroomFinish()
    {
        MasterAudio.PlaySound("broom_secondary_finish");
    }
    public void PlayBroomCharged()
    {
        MasterAudio.PlaySound("will_attack_charged");
    }
    public void PlayBroomCrash()
    {
        MasterAudio.PlaySound("broom_secondary_crash");
    }
}
