/*
 * The methods named for a magician puppet fire elemental sounds for born, attack and dash death,
 * while the dash-attack method fires the magician puppet move sound. All play unpositioned.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsElemental : MonoBehaviour
{
    public void PlayMagicianPuppetBorn()
    {
        MasterAudio.PlaySound("desert_dungeon_elemental_born");
    }
    public void PlayMagicianPuppetAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_elemental_attack");
    }
    public void PlayMagicianPuppetDashAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
    }
    public void PlayMagicianPuppetDashDead()
    {
        MasterAudio.PlaySound("desert_dungeon_elemental_dash_dead");
    }
}
