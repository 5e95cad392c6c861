/*
 * One public method fires a single unpositioned MasterAudio sound by name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsBeetly : MonoBehaviour
{
    public void PlayBugExplode()
    {
        MasterAudio.PlaySound("desert_dungeon_bug");
    }
}
