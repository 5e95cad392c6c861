/*
 * A rope that takes the hero to _upsideRoom. Init shifts the rope two units right, stores both
 * rooms, finds the child ActionTrigger and subscribes to the room's enter and exit events;
 * OnDestroy removes both subscriptions. Entering repositions the rope and re-enables its trigger,
 * exiting blocks the trigger, and GoUp plays the climb sound, switches rooms and deactivates the
 * trigger.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;

public class DungeonRoomSecretRope : MonoBehaviour, IActionable {
    public DungeonRoom _upsideRoom;
    public DungeonRoom _room;

    public ActionTrigger trigger;
    public Transform ropeTransform;

    public void Init (DungeonRoom room, DungeonRoom upsideRoom) {
        ropeTransform.transform.position += Vector3.right * 2;
        _room = room;
        _upsideRoom = upsideRoom;

        trigger = GetComponentInChildren<ActionTrigger> ();

        room.OnRoomEnter += OnRoomEnter;
        room.OnRoomExit += OnRoomExit;
    }

    void OnRoomExit()
    {
        trigger.BlockInteraction ();
    }

    public void OnRoomEnter () {
        Vector3 heroPos = HeroMerchant.Instance.transform.position;
        Vector3 roomPos = _room.transform.position;

        // (roomPos - heroPos).normalized * -80 points from the room centre toward the hero, so the
        // rope lands 80 units from the centre on the side the hero entered from. A hero directly
        // right of the centre puts the rope 80 units to the right.
        Vector3 ropePos = roomPos + (roomPos - heroPos).normalized * -80;

        transform.position = ropePos;
        trigger.UnblockInteraction ();
        trigger.ActivateWithCollider ();
    }

    void OnDestroy()
    {
        _room.OnRoomEnter -= OnRoomEnter;
        _room.OnRoomExit -= OnRoomExit;
    }

    public void GoUp () {
        MasterAudio.PlaySound ("dungeon_general_climb_rope");
        DungeonManager.Instance.ChangeRoomToSpecial (_upsideRoom, true);
        trigger.DeactivateWithCollider ();
    }
        

    public bool IsInstantActionBlocked () {
        return _room && DungeonManager.Instance.currentDungeonRoom == _room && !_room.AreAllEnemiesDefeated ();
    }

    public string GetInstantActionText () {
        return EvsaLin.Languages.I2.Localization.Get ("GUI/ACTION_TRIGGER_CLIMB");
    }

    public string GetLongPressedActionText () {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked () {
        return false;
    }

}
