/*
 * Plays the inventory mirror sounds through MasterAudio: a one-shot absorb sound, and a cycle
 * sound that fades out over 0.2 seconds when stopped or when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class MirrorSounds : MonoBehaviour {

    private float cycleVolume = 0;

    public void PlayMirrorAbsorbSound()
    {
        MasterAudio.PlaySoundAndForget("gui_inventory_mirror_action", 1.0f);
    }

    public void PlayMirrorCycleSound()
    {
        // The cycle group's volume is read once and cached. A group volume of zero is read again
        // on every call.
        if(cycleVolume == 0)
        {
            cycleVolume = MasterAudio.GetGroupVolume("gui_inventory_mirror_cycle");
        }

        MasterAudio.PlaySound("gui_inventory_mirror_cycle");
        MasterAudio.FadeSoundGroupToVolume("gui_inventory_mirror_cycle", cycleVolume, 0.0f);
    }

    private void OnDisable()
    {
        StopMirrorCycleSound();
    }

    public void StopMirrorCycleSound()
    {
        MasterAudio.FadeOutAllOfSound("gui_inventory_mirror_cycle", 0.2f);
    }
}
