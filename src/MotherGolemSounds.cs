/*
 * Five public methods each fire one named MasterAudio sound. Only the move method plays as a 3D
 * sound at this object's transform; the others play unpositioned.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class MotherGolemSounds : MonoBehaviour
{
    public void PlayMothergolemMove()
    {
        // Positioned at this transform at the moment it is triggered.
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_patrol_golem_move",transform);
    }
    public void PlayMotherGolemOpen()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_open");
    }
    public void PlayMotherGolemAttack()
    {
        MasterAudio.PlaySound("desert_dungeon_lava_catapult_attack");
    }
    public void PlayMotherGolemClose()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_close");
    }
    public void PlayMotherGolemFire()
    {
        MasterAudio.PlaySound("desert_dungeon_mother_golem_fire");
    }
}
