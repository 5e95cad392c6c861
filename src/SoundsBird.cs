/*
 * Starts and stops a wing loop and plays a song, both positioned at this object's transform.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsBird : MonoBehaviour
{
    public void PlayBirdLoop()
    {
        MasterAudio.PlaySound3DAtTransform("town_bird_wing_ambient",transform);
    }

    public void StopBirdLoop()
    {
        // Stops every playing instance of this sound name, not only the one this object started.
        MasterAudio.StopAllOfSound("town_bird_wing_ambient");
    }

    public void PlayBirdSing()
    {
        MasterAudio.PlaySound3DAtTransform("town_bird_sing_ambient",transform);
    }
}
