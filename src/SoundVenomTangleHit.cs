/*
 * Provides a public PlayVenomTangleHit method, which does nothing when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundVenomTangleHit : MonoBehaviour
{

    public void PlayVenomTangleHit()
    {
    }
}
