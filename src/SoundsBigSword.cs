/*
 * Three swing methods each fire one numbered swing sound. A fourth fires the charged sound that
 * the bow and broom classes also play. All are unpositioned.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsBigSword : MonoBehaviour
{
    public void PlayBigSword01()
    {
        MasterAudio.PlaySound("big_sword_main_attack_swing");
    }
    public void PlayBigSword02()
    {
        MasterAudio.PlaySound("big_sword_main_attack_swing2");
    }
    public void PlayBigSword03()
    {
        MasterAudio.PlaySound("big_sword_main_attack_swing3");
    }
    public void PlayBigSwordCharged()
    {
        MasterAudio.PlaySound("will_attack_charged");
    }
}
