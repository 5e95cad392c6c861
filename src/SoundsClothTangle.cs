/*
 * One public method fires a single unpositioned MasterAudio attack sound by name.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsClothTangle : MonoBehaviour
{
    public void PlayClothTangleAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_clothtangle_attack");
    }
}
