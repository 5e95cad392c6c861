/*
 * Plays one MasterAudio sound positioned at this object's transform when called.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsClothHang : MonoBehaviour
{
    public void PlayClothHang()
    {
        MasterAudio.PlaySound3DAtTransform("town_cloth_hang_ambient",transform);
    }
}
