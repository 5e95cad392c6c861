/*
 * The grow sound plays as 3D audio at this object's transform. The shot plays an unpositioned
 * sound under an elaterium attack name.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsCutting : MonoBehaviour
{
    public void PlayCuttingGrow()
    {
        MasterAudio.PlaySound3DAtTransform("forest_dungeon_boss_cutting_grow",transform);
    }

    public void PlayCuttingShot()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_attack");
    }
}
