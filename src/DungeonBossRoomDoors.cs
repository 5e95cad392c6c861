/*
 * Provides the doors into and out of a boss room. The enter door, on the player's first entry from
 * its own room, blocks panels, pause and movement, hides the hero and plays a closing animation. A
 * later call to OnDoorClosed gives control back, stops the music, stores the destination as
 * DungeonManager's boss room and runs the base door transition. The exit door reads that stored
 * room in its Start to open on the boss's death. When the player enters the exit door, it runs the
 * boss room's exit callback, then moves the player, the current room, the camera and the
 * navigation area to the destination room.
 */
using DG.Tweening;
using UnityEngine;
using static DungeonBossRoom;

public class DungeonBossRoomEnterDoor : DungeonDoor
{
    public BossBehaviour Boss;
    public float cameraMoveDuration;
    public Sprite openedEyesSprite;
    public GameObject levelDoorArt;
    public GameObject bossRoomDoor;
    private Animator doorAnimator;

    public DungeonRoom previousRoom;

    public PolyNav2D polyNavInstance;
    public bool isBossDefeated;
    public bool willChallengedBoss;

    internal DungeonBossRoom bossRoom;

    void Start()
    {
        doorAnimator = GetComponent<Animator>();
        polyNavInstance = FindObjectOfType<PolyNav2D>();
    }

    public float delayToStartCameraMove = 1;

    private void OnBossDeath()
    {
        isBossDefeated = true;
        doorAnimator.ResetTrigger("Close");
        doorAnimator.SetTrigger("Open");
    }

    public override void OnPlayerEnter(GameObject player)
    {
        // The closing cutscene plays only once and only while the player is in this door's room;
        // any later entry goes straight to OnDoorClosed.
        if(!willChallengedBoss && DungeonManager.Instance.currentDungeonRoom == doorRoom)
        {
            // A Wanderer found in the scene is told the player is leaving before the door closes.
            Wanderer wanderer = FindObjectOfType<Wanderer>();
            if (wanderer)
            {
                wanderer.OnPlayerLeaveRoom();
            }

            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.canOpenPanels = false;
            GUIManager.Instance.canOpenPause = false;
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
            // Control stays blocked until OnDoorClosed runs.
            doorAnimator.SetTrigger("CloseSpecial");
            willChallengedBoss = true;
        }
        else
        {
            OnDoorClosed();
        }
    }

    public void OnDoorClosed()
    {
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);

        PlaylistManager.Instance.StopAllMusic(false);

        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;

        // The exit door's Start reads this field, so it must be set first; the as cast leaves it
        // null if the destination is not a DungeonBossRoom.
        DungeonManager.Instance.bossRoom = destinationRoom as DungeonBossRoom;
        // The base transition teleports the hero only if the current room is still this door's
        // room.
        base.OnPlayerEnter(HeroMerchant.Instance.gameObject);
    }

    public void PlayClosingDoorSound()
    {
    }
}
public class DungeonBossRoomExitDoor : DungeonDoor
{
    public BossBehaviour Boss;
    public float cameraMoveDuration;
    public Sprite openedEyesSprite;
    public GameObject levelDoorArt;
    public GameObject bossRoomDoor;
    private Animator doorAnimator;

    public PolyNav2D polyNavInstance;

    public float delayToStartCameraMove = 1;

    void Start()
    {
        doorAnimator = GetComponent<Animator>();
        polyNavInstance = FindObjectOfType<PolyNav2D>();
        // Requires DungeonManager.bossRoom and its Boss to be set before this door starts.
        DungeonManager.Instance.bossRoom.Boss.OnBossDeath += OnBossDeath;
        // The door starts shut and opens only when the boss dies.
        doorAnimator.SetTrigger("Closed");
    }
    private void OnBossDeath()
    {
        // Clearing a pending Close trigger keeps it from firing after Open.
        doorAnimator.ResetTrigger("Close");
        doorAnimator.SetTrigger("Open");
    }

    public override void OnPlayerEnter(GameObject player)
    {
        OnDoorClosed();
    }

    public void OnDoorClosed()
    {
        DungeonBossRoom exitingRoom = DungeonManager.Instance.bossRoom;

        // The exit callback runs first, while the boss room is still the current room.
        if (exitingRoom.OnPlayerExitRoom != null)
        {
            exitingRoom.OnPlayerExitRoom();
        }

        ResetCamera();

        // The destination is entered before the teleport and before it becomes DungeonManager's
        // current room.
        destinationRoom.EnterRoom();
        HeroMerchant.Instance.heroMerchantController.TeleportTo(playerEnterDestinyRoomPoint.position);
        destinationRoom.DisableRoomDoorsColliders();
        DungeonManager.Instance.currentDungeonRoom = destinationRoom;
        CameraManager.Instance.MoveTo(destinationRoom.cameraObjective.position, 2f, true, false, false);

        // Finds the navigation object again in case none was found in Start.
        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }
        // The navigation area is centred on the new room's camera point and sized to the room.
        polyNavInstance.transform.position = destinationRoom.cameraObjective.gameObject.transform.position;
        polyNavInstance.GetComponent<BoxCollider2D>().size = destinationRoom.size;
    }


    public void ResetCamera()
    {
        CameraManager.Instance.StopFollowingTarget();
    }

    public void StartBossAwakeAnimationWithDelay()
    {
        Invoke("StartBossAwakeAnimation", 1f);
    }
    public void CloseDoorAndOpenEyes()
    {
        doorAnimator.SetTrigger("Close");
    }

    public void PlayClosingDoorSound()
    {
    }
}
