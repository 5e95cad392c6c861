/*
 * Four public methods fire named, unpositioned MasterAudio sounds. PlayBowString plays the charged
 * secondary-attack sound, and PlayBowCharged plays the charged sound shared with the sword and
 * broom.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsBow : MonoBehaviour
{
    public void PlayBowShoot()
    {
        MasterAudio.PlaySound("bow_main_attack_shoot");
    }
    public void PlayBowSecondaryShoot()
    {
        MasterAudio.PlaySound("bow_secondary_attack");
    }
    public void PlayBowCharged()
    {
        MasterAudio.PlaySound("will_attack_charged");
    }
    public void PlayBowString()
    {
        MasterAudio.PlaySound("bow_secondary_attack_charged");
    }
}
