/*
 * Plays the katamari crash sound and keeps only its latest instance in rollResult, so each new
 * crash stops the previous one first. StopKatamariRoll, which also runs on disable or destroy,
 * stops that kept instance at once, without a fade.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsKatamari : MonoBehaviour
{
    private PlaySoundResult rollResult;

    void OnDestroy()
    {
        StopKatamariRoll();
    }

    void OnDisable()
    {
        StopKatamariRoll();
    }

    public void PlayKatamariCrash()
    {
        if (rollResult != null)
        {
            rollResult.ActingVariation.Stop(false, false); //stops previous sound to avoid overlap
        }

        rollResult = MasterAudio.PlaySound("desert_dungeon_katamari_crash");
    }

    public void StopKatamariRoll()
    {
        if (rollResult != null)
        {
            rollResult.ActingVariation.Stop(false, false);
        }
    }
}
