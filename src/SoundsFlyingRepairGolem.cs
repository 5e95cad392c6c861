/*
 * Its only public method has an empty body and plays nothing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsFlyingRepairGolem : MonoBehaviour
{
    public void PlayHelixSound()
    {
    }
}
