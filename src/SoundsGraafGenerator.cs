/*
 * Plays the generator idle sound at this transform and keeps its handle, so StopGraafIdle or
 * destruction can stop it at once. The attack sound is fire-and-forget and is not tracked.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGraafGenerator : MonoBehaviour
{
    private PlaySoundResult idle;

    public void PlayGraafIdle()
    {
        idle = MasterAudio.PlaySound3DAtTransform("tesla_dungeon_graaf_generator_idle", transform);
    }

    void OnDestroy()
    {
        StopGraafIdle();
    }

    public void StopGraafIdle()
    {
        if (idle != null)
        {
            idle.ActingVariation.Stop(false, false);
        }
    }

    public void PlayGraafAttack()
    {
        MasterAudio.PlaySound("tesla_dungeon_graaf_generator_attack");
    }
}
