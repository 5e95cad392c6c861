/*
 * Locks the current room on Start. The first press unlocks the room, opens all its doors and plays
 * the Open animation. A press is reported blocked while enemies remain. Each time the room is
 * entered again after use, the Close trigger is set.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class Shrine : MonoBehaviour, IActionable {

    DungeonRoom myRoom;

    Animator animator;

    bool used;

    void Start () {
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        myRoom.OnRoomEnter += Reset;
        myRoom.isLocked = true;

        animator = GetComponent<Animator> ();
    }

    void Reset () {
        if (used) {
            animator.SetTrigger ("Close");
        }
    }

    public void OnButtonPressed () {
        if (!used) {
            myRoom.isLocked = false;
            myRoom.OpenAllDoors ();
            used = true;
            animator.SetTrigger ("Open");
        }
    }

    public bool IsInstantActionBlocked () {
        return !myRoom.AreAllEnemiesDefeated ();
    }

    public string GetInstantActionText () {
        return EvsaLin.Languages.I2.Localization.Get ("GUI/ACTION_TRIGGER_USE");
    }

    public string GetLongPressedActionText () {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked () {
        return false;
    }


}
