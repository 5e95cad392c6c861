/*
 * Four public methods fire named MasterAudio sounds. The first dance sound plays unpositioned,
 * while the second dance, appear and disappear sounds play as 3D sounds at this object's
 * transform.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
public class SoundsBardPuppet : MonoBehaviour
{
    public void PlayBardPuppetDance1()
    {
        MasterAudio.PlaySound("desert_dungeon_bard_puppet_dance_01");
    }
    public void PlayBardPuppetDance2()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_bardpuppet_dance_02",transform);
    }
    public void PlayBardPuppetAppear()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_bard_puppet_appear",transform);
    }
    public void PlayBardPuppetDisappear()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_bard_puppet_disappear",transform);
    }
}
