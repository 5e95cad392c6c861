/*
 * Links a dungeon room to a destination room and moves the player between them. Opening and
 * closing set animator triggers and report the change to the door's room. A collision with the
 * player sends the player through only while the door is open and the hero is in intangible mode.
 * Passing through stops the hero, raises the static leaving event and teleports to the entry
 * point. CanBeConnected reports whether the door is still free to be linked to another room.
 */
using UnityEngine;

public class DungeonDoor : MonoBehaviour
{
    public DungeonRoom doorRoom;              ///<<< The room where the door is located
    public DungeonRoom destinationRoom;       ///<<< The destination of the door. This is the room that contains this door as a destination door
    public Transform playerEnterDestinyRoomPoint;
    public bool isClosedAtStart;
    public GameObject closedPatriclesPrefab;
    public bool isOpened = true;
    Animator animator;
    private bool isDisabled;


    /// <summary>
    /// The static event is shared by all doors; handlers get the destination room and the door
    /// used.
    /// </summary>
    public delegate void LeavingRoomWithDoor(DungeonRoom toRoom, DungeonDoor door);
    public static event LeavingRoomWithDoor OnLeavingRoomWithDoor;

	void Start()
    {
        animator = this.gameObject.GetComponent<Animator>();

        if (isClosedAtStart)
        {
            // CloseDoor also notifies doorRoom, so doorRoom must be set when the door starts
            // closed.
            CloseDoor();
        }

		_collider = GetComponent<Collider2D>();
		// The collider is made solid so that OnCollisionEnter2D fires instead of trigger
		// callbacks.
		_collider.isTrigger = false;
	}

    private bool _markClosed;
    private Collider2D _collider;
    public virtual bool CanBeConnected
    {
        // A door is free to link only when it is not marked closed and has no destination room,
        // where a null or destroyed Unity object counts as none.
        get { return !_markClosed && !destinationRoom; }
    }

    public void SetAsClosed()
    {
        _markClosed = true;
    }

    public virtual void OnPlayerEnter(GameObject player)
    {
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

        // The teleport happens only from the door's own room; otherwise the hero is only stopped
        // with input disabled.
        if (DungeonManager.Instance.currentDungeonRoom == doorRoom)
        {
            // The leaving event is raised only when both rooms are set.
            if(destinationRoom != null && doorRoom != null)
                OnLeavingRoomWithDoor(destinationRoom, this);

            HeroMerchant.Instance.heroMerchantController.TeleportTo(playerEnterDestinyRoomPoint.position);
        }
    }

	public void PlayClosedParticlesEffect()
    {
        // Disabled doors and doors with no particle prefab play neither particles nor vibration.
        if (!isDisabled && closedPatriclesPrefab != null)
        {
            Instantiate(closedPatriclesPrefab.gameObject, transform.position, transform.rotation, transform);
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("doorClosingVibrationIntensity"), Constants.GetFloat("doorClosingVibrationDuration"));
        }
    }

	public void CloseDoorAfterTime(float time)
	{
		Invoke("CloseDoor", time);
	}

	public virtual void CloseDoor()
	{
        isOpened = false;
        // CloseDoor can be called before Start has cached the animator, such as through
        // CloseDoorAfterTime.
        if (animator == null)
        {
            animator = this.gameObject.GetComponent<Animator>();
        }
        // Resetting the opposite trigger keeps a queued Open from overriding the Close.
        animator.ResetTrigger("Open");
        animator.SetTrigger("Close");
        doorRoom.OnDoorClosed(this);
    }
    public virtual void OpenDoor()
    {
        isOpened = true;
        Animator animator = this.gameObject.GetComponent<Animator>();
        animator.ResetTrigger("Close");
        animator.SetTrigger("Open");
        doorRoom.OnDoorOpened(this);
    }

    private void OnCollisionEnter2D(Collision2D collider)
    {
        // The door must be open and the hero intangible; any other collision does nothing.
        if (collider.gameObject.tag == "Player" && HeroMerchant.Instance.heroMerchantController.GetIntangibleMode() && isOpened)
        {
            OnPlayerEnter(collider.gameObject);
        }
    }

    public void EnableDoor()
    {
        isDisabled = false;
        // Enabling and disabling toggle the BoxCollider2D and every child SpriteRenderer together.
        gameObject.GetComponent<BoxCollider2D>().enabled = true;

        var renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();

        foreach (var renderer in renderers)
        {
            renderer.enabled = true;
        }
    }

    public void DisableDoor()
    {
        isDisabled = true;
        gameObject.GetComponent<BoxCollider2D>().enabled = false;

        var renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();

        foreach(var renderer in renderers)
        {
            renderer.enabled = false;
        }
    }

    public void PlayCloseDoorSound()
    {
        // The sound uses the current room's culture when it differs from the dungeon's, else the
        // destination's culture when that differs, else the current room's culture.
        if(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture != DungeonManager.Instance.culture)
        {
            SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
        }
        else if (destinationRoom && DungeonManager.Instance.currentDungeonRoom.roomInfo.culture != destinationRoom.roomInfo.culture)
        {
            SoundManager.Instance.PlayNormalDoorClosing(destinationRoom.roomInfo.culture);
        }
        else
        {
            SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
        }

    }
}
