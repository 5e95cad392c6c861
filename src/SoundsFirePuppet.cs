/*
 * The appear and disappear sounds play as 3D audio at this object's transform, while the two
 * attack sounds and the sparks sound play unpositioned. No handles are kept, so none of them can
 * be stopped here.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundsFirePuppet : MonoBehaviour
{
    public void PlayFirePuppetAppear()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_fire_puppet_appear",transform);
    }
    public void PlayFirePuppetDisappear()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_fire_puppet_disappear",transform);
    }
    public void PlayFirePuppetAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_fire_puppet_attack");
    }
    public void PlayFirePuppetAttack2()
    {
        MasterAudio.PlaySound("desert_dungeon_fire_puppet_attack2");
    }
    public void PlayFirePuppetSparks()
    {
        MasterAudio.PlaySound("desert_dungeon_fire_puppet_sparks");
    }
}
