/*
 * Plays the will_fall sound through MasterAudio when PlayWillFall is called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsWill : MonoBehaviour
{
    public void PlayWillFall()
    {
        MasterAudio.PlaySound("will_fall");
    }

}
