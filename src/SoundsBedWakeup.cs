/*
 * Plays one unpositioned MasterAudio wake sound by name when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsBedWakeup : MonoBehaviour
{
    public void PlayBedWake()
    {
        MasterAudio.PlaySound("will_shop_bed_wake");
    }
}
