/*
 * Plays the patrol golem's move and lava sounds at its transform, and its lava start, lava end,
 * beam and beam off sounds without a position. The lava sound is stopped by transform and group
 * name, not through a stored handle. StopPatrolGolemLava therefore halts only the lava instances
 * played for this object's transform. Disabling or destroying the component calls it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsPatrolGolem : MonoBehaviour
{
    void OnDestroy()
    {
        StopPatrolGolemLava();
    }

    void OnDisable()
    {
        StopPatrolGolemLava();
    }
    public void PlayPatrolGolemMove()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_patrol_golem_move", transform);
    }

    public void PlayPatrolGolemLava()
    {
        MasterAudio.PlaySound3DAtTransform("desert_dungeon_patrol_golem_lava", transform);
    }

    public void StopPatrolGolemLava()
    {
        MasterAudio.StopSoundGroupOfTransform(transform, "desert_dungeon_patrol_golem_lava");
    }

    public void PlayPatrolGolemLavaStart()
    {
        MasterAudio.PlaySound("desert_dungeon_patrol_golem_lava_start");
    }

    public void PlayPatrolGolemLavaEnd()
    {
        MasterAudio.PlaySound("desert_dungeon_patrol_golem_lava_end");
    }

    public void PlayPatrolGolemBeam()
    {
        MasterAudio.PlaySound("desert_dungeon_patrol_golem_beam");
    }

    public void PlayPatrolGolemBeamOff()
    {
        MasterAudio.PlaySound("desert_dungeon_patrol_golem_beam_off");
    }
}
