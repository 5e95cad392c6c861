/*
 * Controls the shop entrance: the physical door, whether the shop is open to visitors, and the
 * transitions between shop and village. Two animator flags are kept separately, "ShopOpened" for
 * the visitor-facing open state and "DoorOpened" for the door itself, and several sound methods
 * read "DoorOpened" so they play only on a real change. Leaving and entering both fade the screen
 * out and run GoToVillage or GoToShop to move the hero, camera, navigation and music. The screen
 * then fades back in and input and panels are unlocked.
 */
using EvsaLin.Languages.I2;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

using UnityEngine;
using UnityEngine.SceneManagement;

public class ShopEntranceDoor : MonoBehaviour, IActionable
{
	[HideInInspector]
	public bool playerOnDoorEntranceTrigger;

	/// <summary>
	/// True while the shop is open to visitors; set by OpenShop and cleared by CloseShop.
	/// </summary>
	public bool opened;
	public PolyNavObstacle obstacle;
	public Animator doorAnimator;
	/// <summary>
	/// Blocks the instant action whatever the shop state.
	/// </summary>
	public bool blocked;

	/// <summary>
	/// All ActionTriggers on this object, switched off on leaving and back on when entering.
	/// </summary>
	List<ActionTrigger> _actionTriggers = new List<ActionTrigger>();
	string _actionText;

	void Awake()
	{
		_actionText = Localization.Get("GUI/ACTION_TRIGGER_EXIT");
	}

	void Start()
	{
		// Starts closed without any sounds.
		CloseShopWithoutSound();
		playerOnDoorEntranceTrigger = false;
		_actionTriggers.AddRange(this.GetComponents<ActionTrigger>());
	}

	public void VisitiorOpenShop()
	{
		OpenDoor();
		// Cancelling first restarts the 4 s timer, so the door stays open for 4 s after the last
		// visitor passes.
		CancelInvoke("CloseDoor");
		Invoke("CloseDoor", 4f);
	}

	public void ExitShop()
	{
		// Leaving only happens while the shop is closed.
		if (ShopManager.Instance.IsShopClosed)
		{
			PlaylistManager.Instance.FadeOutAllMusic(1f);
			OpenDoor();
			for (int i = 0; i < ShopManager.Instance.visitorGenerator.generatedVisitors.Count; i++)
			{
				var visitor = (ShopManager.Instance.visitorGenerator.generatedVisitors[i]) as Visitor;
				// Each generated visitor is told that the shop closes.
				visitor.SendAgentMessage<CloseShopMessage>();
			}
			// Panels and pause stay locked until the fade-in in GoToVillage finishes.
			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause = false;
			GUIManager.Instance.FadeOut(GoToVillage, 0.5f);
			_actionTriggers.ForEach(trigger => trigger.DeactivateWithCollider());
		}
	}

	public void SwapShopOpenOrClose()
	{
		if (opened)
		{
			CloseShop();
		}
		else
		{
			OpenShop();
		}
	}

	public void OpenShop()
	{
		ShopManager.Instance.OpenShop();
		opened = true;
		PlayOpenShopSound();
		OpenVisitorDoor();
	}

	public void CloseShop()
	{
		ShopManager.Instance.CloseShop();
		opened = false;
		CloseVisitorDoor();
		// If a visitor's close timer is pending, that timer closes the door instead.
		if (!IsInvoking("CloseDoor"))
		{
			CloseDoor();
		}
		PlayCloseShopSound();
	}

	void CloseShopWithoutSound() //Doesnt play any sound
	{
		opened = false;
		doorAnimator.SetBool("ShopOpened", opened);
		doorAnimator.SetBool("DoorOpened", false);
	}

	public void OpenDoorFromOutside()
	{
		MasterAudio.PlaySound("shop_door_opening", 1f, null, 0f, null, false, false);
		HUDManager.Instance.HideAll();
		GUIManager.Instance.canOpenPanels = false;
		GUIManager.Instance.canOpenPause = false;
		GUIManager.Instance.FadeOut(GoToShop, 0.5f);
		// Triggers are re-enabled for use inside the shop.
		_actionTriggers.ForEach(trigger => trigger.ActivateWithCollider());
	}

	public void OpenVisitorDoor()
	{
		PlayOpenShopSound();
		doorAnimator.SetBool("ShopOpened", true);
	}

	public void CloseVisitorDoor()
	{
		doorAnimator.SetBool("ShopOpened", false);
		PlayCloseShopSound();
	}

	public void CloseDoor()
	{
		doorAnimator.SetBool("DoorOpened", false);
		PlayShopDoorClosing();
	}

	public void OpenDoor()
	{
		// The sound runs before the flag is set, because PlayShopDoorOpening only plays while
		// "DoorOpened" is still false.
		PlayShopDoorOpening();
		doorAnimator.SetBool("DoorOpened", true);
	}

	public void GoToVillage()
	{
		GUIManager.Instance.GoToDungeonLoadingPanel();
		GUIManager.Instance.DisableCurrentPanel();
		HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_town_pavement");
		HeroMerchant.Instance.heroMerchantController.TeleportTo(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position);
		HeroMerchant.Instance.ChangeToDungeonMode();
		ShopManager.Instance.PlacePolynavInEnvironment();
		CameraManager.Instance.TeleportCameraToPoint(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position, true);
		CameraManager.Instance.SetTownArea();
		CameraManager.Instance.SetFollowTarget(null);
		PlaylistManager.Instance.StopAllMusic(false);
		HeroMerchant.Instance.heroMerchantController.ShowHeroMerchantArmor();
		// Movement, input and panels come back only once the fade-in completes.
		GUIManager.Instance.FadeIn(() =>
		{
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
			_actionText = Localization.Get("GUI/ACTION_TRIGGER_ENTER");
			GUIManager.Instance.canOpenPanels = true;
			GUIManager.Instance.canOpenPause = true;
		}, 0.5f);

		//play effects
		PlayShopDoorClosing();
		PlaylistManager.Instance.StartTownPlaylist();
		// Morning gets the morning ambient; any other time of day gets the night one.
		if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
		{

			AmbientSoundManager.PlayTownMorningAmbient();
		}
		else
		{
			AmbientSoundManager.PlayTownNightAmbient();
		}
	}

	public void GoToShop()
	{
		HeroMerchant.Instance.heroMerchantController.TeleportTo(ShopManager.Instance.references.shopEntrancePoint.position);
		CameraManager.Instance.StopFollowingTarget();
		HeroMerchant.Instance.ChangeToShopMode();
		ShopManager.Instance.PlacePolynavInShop();
		// The camera moves 0.5 s later through Invoke by name, and that call also fades back in
		// and restores control.
		Invoke("TeleportCameraToShop", 0.5f);
		doorAnimator.SetBool("DoorOpened", false);
		_actionText = Localization.Get("GUI/ACTION_TRIGGER_EXIT");
		AmbientSoundManager.StopCurrentAmbient();
		PlaylistManager.Instance.StartShopPlaylist();
	}

	void TeleportCameraToShop()
	{
		this.PlayShopDoorClosing();
		CameraManager.Instance.TeleportCameraToPoint(ShopManager.Instance.references.shopCameraPoint.gameObject, false);
		GUIManager.Instance.FadeIn(() =>
		{
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
			GUIManager.Instance.canOpenPanels = true;
			GUIManager.Instance.canOpenPause = true;
		}, 0.5f);
	}

	public void PlayShopDoorBell()
	{
		// The bell rings only while the door is shut, the hero is in the shop and the shop is
		// open.
		if (!doorAnimator.GetBool("DoorOpened") && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
		{
			MasterAudio.PlaySound("shop_visitor_enters_shop_bell", 1f, null, 0f, null, false, false);
		}
	}
	public void PlayOpenShopSound()
	{
		// Skipped while the door is already open.
		if (!doorAnimator.GetBool("DoorOpened"))
		{
			MasterAudio.PlaySound("shop_open_action", 1f, null, 0f, null, false, false);
		}
	}

	public void PlayCloseShopSound()
	{
		MasterAudio.PlaySound("shop_open_action", 1f, null, 0f, null, false, false);
	}

	public void PlayShopDoorOpening()
	{
		if (!doorAnimator.GetBool("DoorOpened"))
		{
			PlayShopDoorBell();
			MasterAudio.PlaySound("shop_door_opening", 1f, null, 0f, null, false, false);
		}
	}

	public void PlayShopDoorClosing()
	{
		MasterAudio.PlaySound("shop_door_closing", 1f, null, 0f, null, false, false);
	}

	public void ResetHUD()
	{

	}

	public bool IsInstantActionBlocked()
	{
		// Blocked when flagged, while the shop is open, while any visitors remain, or while the
		// shop waits for a result.
		return blocked ||
			 !ShopManager.Instance.IsShopClosed ||
			ShopManager.Instance.visitorGenerator.generatedVisitors.Count > 0 ||
			ShopManager.Instance.IsShopWaitingForResult;
	}

	public string GetInstantActionText()
	{
		return ShopManager.Instance.isWillInShop ? Localization.Get("GUI/ACTION_TRIGGER_EXIT") : Localization.Get("GUI/ACTION_TRIGGER_ENTER");
	}

	public string GetLongPressedActionText()
	{
		return ShopManager.Instance.IsShopClosed ? Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_OPEN_SHOP") : Localization.Get("GUI/ACTION_TRIGGER_HOLD_TO_CLOSE_SHOP");
	}

	public bool IsLongPressedActionBlocked()
	{
		// Needs canOpenShop, and is refused while the shop is closed but visitors are still
		// present.
		return !ShopManager.Instance.canOpenShop || (ShopManager.Instance.IsShopClosed && ShopManager.Instance.visitorGenerator.generatedVisitors.Count > 0);
	}
}
