/*
 * Drives the door of the dungeon's starting room, choosing its animator per dungeon level and
 * closing it shortly after the dungeon is generated. OnEnable replays the saved closed flag and
 * calls OnGeneratedDungeon. That method hooks the initial room's enter and exit events and
 * schedules CloseDoor after 2.5 seconds. OnRoomExit marks the door as closed, which stops
 * PlayCloseDoorSound from playing again.
 */
using DG.Tweening;
using UnityEngine;

public class DungeonLastLevelDoor : MonoBehaviour
{
    public ParticleSystem doorEffect;

    public Animator doorAnimator;

    public RuntimeAnimatorController level0Animator, level1Animator, level2Animator;

    private bool isFromGeneration, isClosed;

    private void OnEnable()
    {
        // Applies the saved closed state before OnGeneratedDungeon runs, so a door that was
        // already passed is shown as closed.
        doorAnimator.SetBool("IsClosed", isClosed);
        OnGeneratedDungeon();
    }

    private void OnDisable()
    {
    }

    public void Initialize()
    {
        // Level 0 and level 1 get their own controllers, and any other value, negative ones
        // included, gets the level 2 controller.
        int level = DungeonManager.Instance.level;
        if (level == 0)
        {
            doorAnimator.runtimeAnimatorController = level0Animator;
        }
        else if (level == 1)
        {
            doorAnimator.runtimeAnimatorController = level1Animator;
        }
        else
        {
            doorAnimator.runtimeAnimatorController = level2Animator;
        }
        
        // Floor is one below the level, so level 0 sends -1 and level 2 sends 1.
        doorAnimator.SetInteger("Floor", level - 1);
    }

    public void OnGeneratedDungeon()
    {
        isFromGeneration = true;
        if (DungeonManager.Instance && DungeonManager.Instance.initialDungeonRoom)
        {
            // Subscribes again each time the object is enabled, because OnEnable calls this
            // method.
            DungeonManager.Instance.initialDungeonRoom.OnRoomEnter += CloseDoor;
            DungeonManager.Instance.initialDungeonRoom.OnRoomExit += OnRoomExit;
        }
        
        // CloseDoor runs after 2.5 seconds even if the hero never enters the room, so the door
        // closes either way.
        Invoke("CloseDoor", 2.5f);

        if (doorEffect != null)
        {
            doorEffect.Play();
        }
    }

    private void CloseDoor()
    {
        if (doorEffect != null)
        {
            doorEffect.Stop();
        }

        doorAnimator.SetTrigger("Close");

        // Removes this method from the generator's static event once the door has closed.
        DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;
    }

    private void OnRoomExit()
    {
        // Set only once the hero leaves the initial room.
        isClosed = true;
    }
    
    public void OnClosedDoor()
    {
    }

    private void OnDestroy()
    {
        DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;
        // Unhooks CloseDoor only when OnGeneratedDungeon has subscribed it and the manager and
        // initial room still exist.
        if (isFromGeneration && DungeonManager.Instance && DungeonManager.Instance.initialDungeonRoom)
        {
            DungeonManager.Instance.initialDungeonRoom.OnRoomEnter -= CloseDoor;
        }
    }
    
    void PlayCloseDoorSound()
    {
        // Plays the culture's door-closing sound only while the hero has not yet left the initial
        // room.
        if (!isClosed)
        {
            SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
        }
    }
}
