/*
 * Plays the thief fight sound and keeps its result, so that a later PlayFight or StopFight fades
 * that instance out over 0.1 seconds.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsThief : MonoBehaviour
{
    PlaySoundResult result;
    
    public void PlayFight()
    {
        if(result != null)
            result.ActingVariation.FadeOutNow(0.1f);
        result = MasterAudio.PlaySound("thief_fight");
    }

    public void StopFight()
    {
        if(result != null)
            result.ActingVariation.FadeOutNow(0.1f);
    }
}
