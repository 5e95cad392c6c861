/*
 * Marks a secret room's location with particles. Init places it at the given tile of the host
 * room, sets the particle duration and subscribes to that room's entry event.
 */
using UnityEngine;

public class DungeonRoomSecretAdvisor : MonoBehaviour
{

    bool notEnteredYet = true;

    DungeonRoom _secretRoom;
    DungeonRoom _room;

    public ParticleSystem particles;

    public void Init (DungeonRoom room, DungeonRoom secret, int tile) {
        _room = room;
        _secretRoom = secret;

        _room.OnRoomEnter += OnRoomEnter;

        transform.localPosition = room.TranslateTileToPosition(tile);
        ParticleSystem.MainModule main = particles.main;
        main.duration = Constants.GetFloat ("SecretRoomAdvisorDuration");
    }

    private void OnRoomEnter()
    {
        // The flag turns every later entry into a no-op, so the effect plays once per instance.
        if (notEnteredYet) {
            notEnteredYet = false;
            particles.Play ();
        }
    }
}
