/*
 * Two public methods, one per roots sound, each firing an unpositioned MasterAudio sound by name
 * and keeping no state.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundRoots : MonoBehaviour
{
    public void PlayRootsAttackSound()
    {
        MasterAudio.PlaySound("forest_dungeon_roots_attack");
    }
    public void PlayRootsEndSound()
    {
        MasterAudio.PlaySound("forest_dungeon_roots_end");
    }
}
