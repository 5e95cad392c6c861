/*
 * Drives a dungeon entrance portal. Update opens it when the hero comes within
 * distanceToOpenPortal and closes it when they leave, enabling the action trigger only while open.
 * AbsorbPlayerAndTeleportPlayerToDungeon walks the hero to the absorb point and then plays the
 * absorb animation. isPortalAbsorbingPlayer pauses the distance check until
 * FinishedPlayingAbsorbAnimation. LoadDungeon raises OnDungeonPortalActivate, the spit methods
 * bring the hero back out, and OnFinishedSpitAnimation restores control.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class WorldDungeonDoor : MonoBehaviour, IActionable {
	/// <summary>
	/// Static, so listeners get the dungeon type from whichever door fires; LoadDungeon always
	/// passes false.
	/// </summary>
	public static System.Action<ItemMaster.Culture, bool> OnDungeonPortalActivate;
	public System.Action<ItemMaster.Culture> OnWillHitTheFloorOnSpit;

	public ItemMaster.Culture dungeonType;
	public Transform sign;
	public GameObject blockedGameObject;
	public bool isCinematic;

	public bool isPortalOpen;
	private bool isPortalAbsorbingPlayer;
	[HideInInspector]
	public Animator portalAnimator;

	/// <summary>
	/// Distance in world units between door and hero, checked every frame.
	/// </summary>
	private float distanceToOpenPortal = 70;
	public bool openByDistance = true;

	public Transform pointToAbsorbPlayer;
	public Transform pointToSpawnPlayer;
	public ParticleSystem warpParticleSystem;

	private ActionTrigger trigger;
	private BoxCollider2D triggerCollider;
	/// <summary>
	/// Captured in Awake so UnlockDoor can restore the sign after LockDoor moves it.
	/// </summary>
	private Vector2 signPos;


    /// <summary>
    /// Handle of the opened-state loop sound. It is stopped before being replaced, on close and on
    /// absorb, so at most one loop from this door plays.
    /// </summary>
    DarkTonic.MasterAudio.PlaySoundResult doorOpenned;

	public void Awake() {
		if (sign) {
			signPos = sign.position;
		}

		Init();
	}

	public void Init() {
		portalAnimator = GetComponent<Animator>();

		isPortalOpen = false;
		isPortalAbsorbingPlayer = false;

		trigger = GetComponent<ActionTrigger>();
		triggerCollider = GetComponent<BoxCollider2D>();
		// The trigger stays off until OpenPortal, so the door can't be used while closed.
		trigger.enabled = false;
		triggerCollider.enabled = false;
	}

	public void UpdateByCulturesDefeated() {
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;

		ItemMaster.Culture lastCulture = ItemMaster.Culture.Merchant;
		ItemMaster.Culture nextCulture = ItemMaster.Culture.Golem;

		// Scans bits 0 to 4, and the highest set bit i wins, giving last culture value i and next
		// i+1. Example: culturesDefeated 5 (bits 0 and 2) yields last 2 and next 3. With no bits
		// set, the defaults stay.
		for (int i = 0; i < 5; i++) {
			if (((int)Mathf.Pow(2, i) & currentGameSlot.culturesDefeated) > 0) {
				lastCulture = (ItemMaster.Culture)i;
				nextCulture = (ItemMaster.Culture)i + 1;
			}
		}

		if (dungeonType != ItemMaster.Culture.Unknown && lastCulture != ItemMaster.Culture.Developer) {
			// Enum values are compared numerically, so doors beyond the next culture lock. The
			// Golem door is never locked here, Unknown doors are left untouched, and nothing
			// changes once the last culture is Developer.
			if ((dungeonType > nextCulture) && dungeonType != ItemMaster.Culture.Golem) {
				LockDoor();
			}
			else {
				UnlockDoor();
			}
		}
	}

	public void LockDoor() {
		if (sign) {
			// Slides the sign to the door's x, keeping its height, and sets z to 0.
			sign.transform.position = new Vector3(transform.position.x, sign.position.y, 0);
		}

		blockedGameObject.SetActive(true);
		trigger.DeactivateWithCollider();
		// Turning off openByDistance stops Update from reopening a locked door.
		openByDistance = false;
	}

	public void UnlockDoor() {
		if (sign) {
			sign.transform.position = signPos;
		}

		blockedGameObject.SetActive(false);
		openByDistance = true;
		trigger.ActivateWithCollider();
	}

	public void PlaySpitAnimation() {
		HeroMerchantController _controller = HeroMerchant.Instance.heroMerchantController;
		_controller.ForbidMovement();
		GUIManager.Instance.PreventPanelChange();
		// Both pending triggers are cleared so a queued open or close can't override the spit.
		portalAnimator.ResetTrigger("ClosePortal");
		portalAnimator.ResetTrigger("OpenPortal");
		portalAnimator.SetTrigger("SpitPlayerOut");
		MasterAudio.PlaySound("dungeon_entrance_slime_door_spit");
	}

	public void OnWillHitTheFloor() {
		if (OnWillHitTheFloorOnSpit != null) {
			OnWillHitTheFloorOnSpit(dungeonType);
		}
	}

	public void OnFinishedSpitAnimation() {
        // In cinematic mode only isPortalOpen is reset, and the hero keeps the locks set by
        // PlaySpitAnimation.
        if (!isCinematic) {
            HeroMerchantController _controller = HeroMerchant.Instance.heroMerchantController;

            HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();

            HeroMerchant.Instance.ChangeToDungeonMode();

            _controller.TeleportTo(pointToSpawnPlayer.position);

            _controller.EnableHeroMerchantArt(true);
            _controller.AllowMovement();
            _controller.EnableMoveInput();
            _controller.SetDirection(HeroMerchantController.Direction.Front);

            GUIManager.Instance.AllowPanelChange();
            CameraManager.Instance.SetDungeonEntrancesArea();
            CameraManager.Instance.SetFollowTarget(null);

            ShopManager.GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());

            if (GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer && GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Unknown) {
                GameManager.Instance.PlayUnlockBossAnimationAfterEmblem(true);
            }
        }

		// With isPortalOpen false, the next Update reopens the portal if the hero stands in range.
		isPortalOpen = false;
	}

	public void AbsorbPlayerAndTeleportPlayerToDungeon() {
		GUIManager.Instance.canOpenPanels = false;
		GUIManager.Instance.canOpenPause = false;
		HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
		HeroMerchant.Instance.heroMerchantController.ForbidMovement();

		// Absorption starts only when the half-second walk to the absorb point completes. The
		// trigger is disabled at once so it can't fire again in the meantime.
		HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(pointToAbsorbPlayer.position.x, pointToAbsorbPlayer.position.y), 0.5f).OnComplete(PlayAbsorbAnimation);
		trigger.DeactivateWithCollider();
	}

	public void LoadDungeon() {
		switch (dungeonType) {
		case ItemMaster.Culture.Merchant:
			break;
		case ItemMaster.Culture.Golem:
			HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");
			break;
		case ItemMaster.Culture.Forest:
			HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_forest_dungeon");
			break;
		case ItemMaster.Culture.Desert:
			HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
			break;
		case ItemMaster.Culture.Tech:
			HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_tech_dungeon");
			break;
		// Unknown dungeons reuse the desert step sound, while Merchant and Developer keep the
		// current one.
		case ItemMaster.Culture.Unknown:
			HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_desert_dungeon");
			break;
		case ItemMaster.Culture.Developer:
			break;
		}

		if (OnDungeonPortalActivate != null) {
			OnDungeonPortalActivate(dungeonType, false);
		}
	}

	public void PlayAbsorbAnimation() {
		MasterAudio.PlaySound("dungeon_entrance_slime_door_absorb");

        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop();
        }

		// Blocks the distance check, so walking out of range during absorption won't close the
		// portal.
		isPortalAbsorbingPlayer = true;

		portalAnimator.SetTrigger("AbsorbPlayer");

		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceAbsorbVibrationIntensity"), Constants.GetFloat("dungeonEntranceAbsorbVibrationDuration"));
	}

	public void DisableHeroMerchantArtFromPortalAnimation() {
		HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
	}

	public void FinishedPlayingAbsorbAnimation() {
		isPortalAbsorbingPlayer = false;

		warpParticleSystem.Stop();
	}

	public void Update() {
		if (openByDistance && !isPortalAbsorbingPlayer) {
			// A missing hero counts as out of range, so an open portal closes.
			if (HeroMerchant.Instance != null && Vector2.Distance(transform.position, HeroMerchant.Instance.transform.position) < distanceToOpenPortal) {
				if (!isPortalOpen) {
					isPortalOpen = true;
					OpenPortal();
					warpParticleSystem.Play();
				}
			}
			else {
				if (isPortalOpen) {
					isPortalOpen = false;
					ClosePortal();
					warpParticleSystem.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Marks the portal open without playing the open sound or enabling the trigger.
	/// </summary>
	public void OpennedPortal() {
		portalAnimator.SetTrigger("OpennedPortal");

		isPortalOpen = true;
	}

	public void OpenPortal() {
		MasterAudio.PlaySound("dungeon_entrance_slime_door_open");

		portalAnimator.ResetTrigger("ClosePortal");
		portalAnimator.SetTrigger("OpenPortal");

		trigger.enabled = true;
		triggerCollider.enabled = true;

		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceOpenVibrationIntensity"), Constants.GetFloat("dungeonEntranceOpenVibrationDuration"));
	}

	public void ClosePortal() {
		MasterAudio.PlaySound("dungeon_entrance_slime_door_close");

        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop();
        }

		portalAnimator.ResetTrigger("OpenPortal");
		portalAnimator.SetTrigger("ClosePortal");

		trigger.enabled = false;
		triggerCollider.enabled = false;

		// The vibration is delayed by 0.2 seconds after the close starts.
		DOVirtual.DelayedCall(0.2f, () => {
			HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("dungeonEntranceOpenVibrationIntensity"), Constants.GetFloat("dungeonEntranceOpenVibrationDuration"));
		});
	}

	public void UpdatePortalState() {
		portalAnimator.SetBool("isPortalOpen", isPortalOpen);
	}

	public void PlayPortalDoorOpenedSound() {
        if (doorOpenned != null) {
            doorOpenned.ActingVariation.Stop();
        }

        doorOpenned = MasterAudio.PlaySound("dungeon_entrance_slime_door_opened_loop");
	}

    /// <summary>
    /// The enter action is always offered, and the long-press action is always blocked with empty
    /// text.
    /// </summary>
    public bool IsInstantActionBlocked() {
        return false;
    }

    public string GetInstantActionText() {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_ENTER");
    }

    public string GetLongPressedActionText() {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked() {
        return true;
    }
}
