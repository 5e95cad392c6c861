/*
 * One public method fires a single unpositioned MasterAudio chest sound by name.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsBossChest : MonoBehaviour
{
    public void PlayBossChestSound()
    {
        MasterAudio.PlaySound("dungeon_general_boss_chest");
    }
}
