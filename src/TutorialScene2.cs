/*
 * Runs a scripted shop tutorial sequence. StartScene loads the town with PrepareScene as the setup
 * callback and Scene7 as the first step. From there, each step passes the next method as a
 * completion callback to an agent move, a conversation, an animator state exit, a static event,
 * Invoke or a DOTween delayed call, so the steps run one after another. The shared _count selects
 * numbered localization keys for conversation loops that call themselves again after each line.
 * Two pairs of flags let whichever of two independent events finishes last move the chain on.
 * EndScene, InterruptScene and Dispose undo the subscriptions, objects and highlights that the
 * steps leave behind.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.UI;
using EvsaLin.Languages.I2;

public class TutorialScene2 : TutorialScene
{
    public GameObject willStartAnimationPrefab;
    public GameObject greenOldManPrefab;
    public GameObject greenOldManReferencePrefab;
    public GameObject firstVisitorPrefab;
    public GameObject secondVisitorPrefab;
    public GameObject thirdVisitorPrefab;
    public Sprite papersSprite;

    private GameObject _willStartAnimationInstance;
    private GameObject _greenOldManInstance;
    private GameObject _greenOldManReferenceInstance;
    private Animator _animator;
    private Animator _oldManReferenceAnimator;
    private SMAnimatorHandler _SMHandler;

    /// <summary>
    /// Agent and mind of the walking old man; every conversation and move in the chain goes through
    /// _greenOldManMind.
    /// </summary>
    private DummyAgent _greenOldManAgent;
    private DummyMind _greenOldManMind;
    /// <summary>
    /// The bool cast uses Unity's destroyed-object check, so this returns null when the mind is
    /// missing or destroyed.
    /// </summary>
    private CitizenDialog _greenOldManDialog { get { return (bool)_greenOldManMind ? _greenOldManMind.Dialog : null; } }

    /// <summary>
    /// Watches whether the hero is inside the shop rectangle built in Scene9_1; it is destroyed in
    /// Scene9_4.
    /// </summary>
    private ContinuosPositionChecker _willInShopChecker;
    /// <summary>
    /// Arrival of the old man (Scene9_2) and the hero being in the area (checker callback) can
    /// happen in either order, and whichever happens second starts Scene9_3.
    /// </summary>
    private bool _agentArrived = false;
    private bool _willInArea = false;

    /// <summary>
    /// Holds only the pending delayed call that restarts the jump loop, which is what StopJumping
    /// kills.
    /// </summary>
    private Tween _jumpSequence;

    private ActivationChecker _notebookActivationChecker;
    private ActivationChecker _inventoryActivationChecker;

    private ActionTrigger _oldManTrigger;
    private OldManActionable actionable = new OldManActionable();

	private ItemMaster itemToSell;

	/// <summary>
	/// Shared conversation index: set to 4 in Scene8_7 for keys 8_4 to 8_7, reset to 1 in Scene9,
	/// then carried through keys 9_1 to 9_9 by Scene9_3, Scene9_6, Scene9_8_1, Scene9_9 and
	/// Scene9_17.
	/// </summary>
	private int _count = 1;
    /// <summary>
    /// Scene9_8_1 waits for both the visitor leaving and its conversation ending, in either order,
    /// before LaunchScene9_9.
    /// </summary>
    private bool _visitorLeft = false;
    private bool _greenGranpaConversationEnd = false;

    /// <summary>
    /// Loads the town with two callbacks: PrepareScene builds the tutorial objects and Scene7
    /// starts the scripted chain. The bag is blocked before anything appears.
    /// </summary>
    public override void StartScene()
    {
        // Deactivate UI, Force Morning, Start Loading Town
        GUIManager.Instance.fade.color = Color.black;
        TimeManagerV2.Instance.ChangeToMorning();
        GameManager.Instance.LoadTownSceneFromTutorial(PrepareScene, Scene7);
        HUDManager.Instance.isBagBlocked = true;
    }

    /// <summary>
    /// Replaces the bed with the animated hero instance, spawns the walking old man and his sitting
    /// reference copy, stocks the first showcase and locks down the shop before the first animation
    /// trigger.
    /// </summary>
    private void PrepareScene()
    {
        _willStartAnimationInstance = GameObject.Instantiate(willStartAnimationPrefab, ShopManager.Instance.references.bedSpawnPoint);
        // Parented to the bed spawn point, so the instance sits at that point once its local
        // transform is reset.
        _willStartAnimationInstance.transform.Reset();
        GameObject.Destroy(ShopManager.Instance.bed.gameObject);
        RemoveNonTutorialGranpa();
        _greenOldManInstance = GameObject.Instantiate(greenOldManPrefab);
        _greenOldManReferenceInstance = GameObject.Instantiate(greenOldManReferencePrefab);

        _oldManTrigger = _greenOldManInstance.GetComponent<ActionTrigger>();
        _oldManTrigger.SetActionable(actionable);
        // The old man's trigger stays blocked for the whole scene; LaunchScene9_17 deactivates and
        // blocks it again before each later conversation line.
        _oldManTrigger.BlockInteraction();
        _animator = _willStartAnimationInstance.GetComponent<Animator>();
        _SMHandler = _animator.GetComponent<SMAnimatorHandler>();
        _oldManReferenceAnimator = _greenOldManReferenceInstance.GetComponent<Animator>();

        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        TutorialUtils.PreventWillMovement();

        _greenOldManAgent = _greenOldManInstance.GetComponent<Agent>() as DummyAgent;
        // The dummy agent is registered with the AgentSystem on the TutorialManager object; Mind()
        // is read only after this Init.
        _greenOldManAgent.Init(GameObject.FindObjectOfType<TutorialManager>().GetComponent<AgentSystem>(), null, null);
        _greenOldManMind = _greenOldManAgent.Mind() as DummyMind;

        DiagramInteractive diagramInteractive = FindObjectOfType<DiagramInteractive>();
        if (diagramInteractive)
        {
            diagramInteractive.gameObject.SetActive(false);
        }

		itemToSell = ItemDatabase.GetItemByName("Crystalized Energy");
		ItemStack itemStack1 = ItemStack.Create(itemToSell);
        ItemStack itemStack2 = ItemStack.Create(itemToSell);
        CultureManager.Instance.DiscoverItem(itemToSell);

		// Price is rounded to whole hundreds. For example, a correct price of 1234 gives 1234 /
		// 100 = 12, so the unit price becomes 1200.
		itemStack1.unitSellingPrice = 100 * Mathf.RoundToInt(ItemPriceManager.Instance.GetCorrectPrice(itemToSell) / 100);
        // Sums the slightly overpriced and correct prices before rounding to hundreds. For
        // example, 1500 + 1200 = 2700 gives 27, so the unit price becomes 2700.
        itemStack2.unitSellingPrice = 100 * Mathf.RoundToInt(((ItemPriceManager.Instance.GetSlightlyOverpricedPrice(itemToSell) + ItemPriceManager.Instance.GetCorrectPrice(itemToSell)) / 100));

		Showcase showcase = ShopManager.Instance.references.shopShowcases[0];
        showcase.SetItemInPosition(itemStack1, 1);
        showcase.SetItemInPosition(itemStack2, 2);
        // The showcase stays blocked until EndScene unblocks showcase 0.
        showcase.blocked = true;

		ItemPriceManager.Instance.SetPopularity(itemToSell, ItemPriceInfo.Popularity.Neutral);

        // Gives the generator an empty parameter list, so it has no entries to generate visitors
        // from; the tutorial visitors come from the explicit spawns in Scene9_5 and Scene9_7.
        FindObjectOfType<VisitorGenerator>().visitorGeneration = new List<VisitorGenerator.VisitorGenerationParams>();
		
		BlockShopInteractions();
        _animator.SetTrigger("Scene91");
        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Front);
        // The flag is cleared only around this one DisableCurrentPanel call, so closing the
        // loading panel now does not bring the HUDs back, and later closes behave as before.
        GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = false;
        GUIManager.Instance.DisableCurrentPanel();
        GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = true;
    }

    /// <summary>
    /// Static so other code can reuse it; removes the scene object with this name when it exists
    /// and does nothing otherwise.
    /// </summary>
    public static void RemoveNonTutorialGranpa()
    {
        GameObject nonTutorialGranpa = GameObject.Find("Grandpa - Zenon");
        if (nonTutorialGranpa != null)
        {
            GameObject.Destroy(nonTutorialGranpa);
        }
    }
    /// <summary>
    /// Locks the entrance door, the bed chest and every shop chest, and stops the shop from
    /// opening; later steps reopen the shop through canOpenShop only.
    /// </summary>
    public static void BlockShopInteractions()
    {
        ShopManager.Instance.references.shopEntranceDoor.blocked = true;
        ShopManager.Instance.bedChest.isLocked = true;
        for (int i = 0; i < ShopManager.Instance.references.shopChests.Count; i++)
        {
            ShopManager.Instance.references.shopChests[i].isLocked = true;
        }
        ShopManager.Instance.canOpenShop = false;
    }
    /// <summary>
    /// Places the old man at the shop exit with the camera following him, then walks him to a point
    /// near the bed; Scene7_1 runs on arrival.
    /// </summary>
    private void Scene7()
    {
        HeroMerchant.Instance.ChangeToShopMode();
        HUDManager.Instance.DisableMinimap();
        PlaylistManager.Instance.StartShopPlaylistInFixedTime();

        Vector3 usedOldManPosition = ShopManager.Instance.references.shopExit.position;
        _greenOldManInstance.transform.position = usedOldManPosition;
        CameraManager.Instance.MoveTo(usedOldManPosition);
		CameraManager.Instance.SetArea(ShopManager.Instance.references.shopCameraPoint.position, Vector2.one * 1024);
		CameraManager.Instance.SetFollowTarget(_greenOldManInstance.transform);

		// Vector3.down * -16 points up, so the target is the bed spawn point moved 90 units left
		// and 16 units up.
		Vector3 targetPos = ShopManager.Instance.references.bedSpawnPoint.position + Vector3.left * 90 + Vector3.down * -16;
        TutorialUtils.MoveAgentTo(targetPos, _greenOldManMind, Scene7_1);
    }

    private void Scene7_1()
    {
        TutorialUtils.SetAgentLookAtDirection(Vector3.left, _greenOldManMind);
        Scene8();
    }

    private void Scene8()
    {
        string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_8_1");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene8_1);
    }

    /// <summary>
    /// Shows the papers image and waits for the static confirmation event before the next
    /// conversation.
    /// </summary>
    private void Scene8_1()
    {
        GUIManager.Instance.ShowImageConfirmationPopUp(papersSprite, 1.5f, 0.785f);
        ImageConfirmationPanel.OnImageConfirmed += Scene8_1_1;
    }

    private void Scene8_1_1()
    {
        // Unsubscribes first so a later confirmation does not run this step again; Dispose also
        // unsubscribes in case the scene ends before the image is confirmed.
        ImageConfirmationPanel.OnImageConfirmed -= Scene8_1_1;

        string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_8_1_DESK");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene8_1_2);
    }

    private void Scene8_1_2()
    {
        TutorialUtils.SetAgentLookAtFree(_greenOldManMind);

        // Walks the old man 35 units up from wherever he is now.
        Vector3 usedOldManTargetPosition = _greenOldManMind.transform.position + Vector3.up * 35;
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        TutorialUtils.MoveAgentTo(usedOldManTargetPosition, _greenOldManMind, Scene8_2);
    }

    private void Scene8_2()
    {
        TutorialUtils.SetAgentLookAtDirection(Vector3.left, _greenOldManMind);
        Scene8_3();
    }

    private void Scene8_3()
    {
        Scene8_4();
    }

    private void Scene8_4()
    {
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        _animator.SetTrigger("Scene92");
        // Invoke looks the method up by its name string, so renaming Scene8_5 would stop this step
        // without a compile error.
        Invoke("Scene8_5", 3f);
    }

    private void Scene8_5()
    {
		TutorialUtils.SetAgentLookAtDirection(Vector3.right, _greenOldManMind);

		string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_8_2");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene8_6);
    }

    private void Scene8_6()
    {
        string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_8_3");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene8_7);
    }

    private void Scene8_7()
    {
        Vector3 usedOldManTargetPosition = ShopManager.Instance.references.bedSpawnPoint.position + Vector3.left * 12 + Vector3.down * 1;
        // Scene8_9 starts at key GREEN_MAN_SCENE_8_4 because of this value.
        _count = 4;
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        TutorialUtils.MoveAgentTo(usedOldManTargetPosition, _greenOldManMind, Scene8_8);
    }

    /// <summary>
    /// Swaps the walking old man for the sitting reference copy beside the bed and starts the
    /// random beard animation loop before the conversation loop in Scene8_9.
    /// </summary>
    private void Scene8_8()
    {
        _greenOldManInstance.SetActive(false);
        _oldManReferenceAnimator.transform.position = ShopManager.Instance.references.bedSpawnPoint.position + Vector3.left * 15 + Vector3.down * 1;
        _oldManReferenceAnimator.SetTrigger("Sit");
        // With integer arguments, Random.Range returns 0 to 9, so the next beard animation comes
        // after a whole number of seconds in that range.
        Invoke("OldManBeard", Random.Range(0, 10));
        CameraManager.Instance.MoveCamera(ShopManager.Instance.references.storageCameraPoint);

        _greenOldManDialog.IsFlippedHorizontal = true;
        Scene8_9();
    }

    private void OldManBeard()
    {
        // Cancels any pending call first, so only one beard call is ever queued.
        CancelInvoke("OldManBeard");
        _oldManReferenceAnimator.SetTrigger("DoTheBeard");
        Invoke("OldManBeard", Random.Range(0, 10));
    }

    /// <summary>
    /// Conversation loop that calls itself as the conversation callback. With _count at 4, 5 and 6
    /// it plays keys 8_4, 8_5 and 8_6. At 7 with an empty Weapon2 slot, it hands over the training
    /// sword and comes back here; with Weapon2 now filled, it plays 8_7, and at 8 it moves on to
    /// Scene8_10.
    /// </summary>
    private void Scene8_9()
    {
        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
        // The Unity bool conversion on the returned item is false for an empty slot, so the sword
        // is handed over only when Weapon2 is empty.
        if (_count == 7 && !inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2))
        {
            _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
            ItemStack trainingSword = ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"));
            // move training sword to world canvas so it doesn't have the shop's sorting layer effect
            trainingSword.transform.parent = GameObject.Find("@WorldCanvas").transform;
            trainingSword.itemImage.sortingLayerName = "Effects";
            trainingSword.pickOnWalk.CanPick = false;
            trainingSword.ShowArt();
            trainingSword.transform.position = _greenOldManAgent.transform.position;
            // The sword flies from the old man to 8 units past the hero animation instance on
            // every axis, over 4 seconds after a 1 second delay; SetUpdate(false) keeps the tween
            // on the scaled-time update.
            trainingSword.transform.DOMove(_willStartAnimationInstance.transform.position + ((Vector3.one) * 8f), 4f).SetUpdate(false).SetDelay(1).OnComplete(() =>
            {
                // The current Weapon1 item moves to Weapon2 before the sword takes Weapon1, so the
                // old weapon is kept and the sword check at 7 fails on the next pass.
                inventory.SetEquippedItemByType(inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1), HeroMerchantInventory.EquipmentSlot.Weapon2);
                inventory.SetEquippedItemByType(trainingSword, HeroMerchantInventory.EquipmentSlot.Weapon1);

                Scene8_9();
            });
        }
        else if (_count >= 8)
        {
            Scene8_10();
        }
        else
        {
            // The key is built from _count before the increment below.
            string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_8_" + _count);
            TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene8_9);
            _count++;
        }
    }

    private void Scene8_10()
    {
        // Stops the beard loop and clears any beard trigger already set, so it cannot fire during
        // the stand-up animation.
        CancelInvoke("OldManBeard");
        _oldManReferenceAnimator.ResetTrigger("DoTheBeard");

        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        // The exit callback is registered before the Stand trigger, so it is in place when the
        // StandFromBed state ends.
        _greenOldManReferenceInstance.GetComponent<SMAnimatorHandler>().RegisterOnExit("StandFromBed", Scene8_11);
        _oldManReferenceAnimator.SetTrigger("Stand");
    }

    private void Scene8_11()
    {
        // Vector3.down * -2 points up: the walking old man reappears 14 units left of and 2 units
        // above the bed spawn point.
        _greenOldManInstance.transform.position = ShopManager.Instance.references.bedSpawnPoint.transform.position + Vector3.left * 14 + Vector3.down * -2;
        _greenOldManInstance.SetActive(true);
        TutorialUtils.SetAgentLookAtDirection(Vector3.down, _greenOldManMind);

        Vector3 usedOldManTargetPosition = ShopManager.Instance.references.salesBox.transform.position + Vector3.up * 20 + Vector3.right * 15;
        // Two branches start here: arrival at the sales box runs Scene9_2, and Scene9 runs after 3
        // seconds whether or not he has arrived.
        TutorialUtils.MoveAgentTo(usedOldManTargetPosition, _greenOldManMind, Scene9_2);
        Invoke("Scene9", 3);
    }

    private void Scene9()
    {
        ItemStack willWeapon = HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
        // Undoes the Effects sorting layer given to the flying training sword; this is that sword
        // whenever it was equipped into Weapon1.
        willWeapon.itemImage.sortingLayerName = "Default";
        // Scene9_3 starts at key GREEN_MAN_SCENE_9_1 because of this value.
        _count = 1;
        TutorialUtils.SetAgentLookAtFree(_greenOldManMind);
        _animator.SetTrigger("Scene93");
        _SMHandler.RegisterOnExit("Scene_9_3", Scene9_1);
    }

    /// <summary>
    /// Runs when the hero animation leaves its Scene_9_3 state. It gives control back to the hero
    /// at the start point and starts watching for him inside the shop area.
    /// </summary>
    private void Scene9_1()
    {
        ShopManager.Instance.canOpenShop = false;
        HeroMerchant.Instance.ChangeToShopMode();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
        HeroMerchant.Instance.heroMerchantController.TeleportTo(GameObject.Find("WillStartPoint").transform.position);
        TutorialUtils.AllowWillMovement();

        Vector2 minArea = ShopManager.Instance.references.shopCameraPoint.transform.position;
        Vector2 size = new Vector2(225, 129);
        // Centered on the shop camera point: with that point at (0,0), the rectangle runs from
        // (-112.5,-64.5) to (112.5,64.5).
        Rect area = new Rect(minArea - (size * 0.5f), size);

        _willInShopChecker = TutorialChecker.Create<ContinuosPositionChecker>(HeroMerchant.Instance.gameObject);
        // Stores the current in-area state on every report, and schedules Scene9_3 only when the
        // old man has already arrived.
        _willInShopChecker.Init(area, (bool b) =>
        {
            _willInArea = b;
            if (_agentArrived && _willInArea)
            {
                Invoke("Scene9_3", 0.2f);
                _greenOldManDialog.IsFlippedHorizontal = true;
            }
        });

        CameraManager.Instance.nightFilter.SetFade(0.25f, 75);
        ShopManager.Instance.ApplySpeedFactor();
        HUDManager.Instance.ShowAll();
    }

    /// <summary>
    /// Arrival half of the two-condition start; if the hero is already in the area it schedules
    /// Scene9_3 here, otherwise the checker callback will.
    /// </summary>
    private void Scene9_2()
    {
        _agentArrived = true;
        TutorialUtils.SetAgentLookAtDirection(Vector3.left, _greenOldManMind);

        if (_agentArrived && _willInArea)
        {
            Invoke("Scene9_3", 0.9f);
			_greenOldManDialog.IsFlippedHorizontal = true;
        }
    }

    /// <summary>
    /// Plays keys 9_1 and 9_2 with the hero held still, then moves on once _count reaches 3.
    /// </summary>
    private void Scene9_3()
    {
        if (_count >= (3))
        {
            Scene9_4();
        }
        else
        {
            TutorialUtils.PreventWillMovement();
			string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_" + _count);
            TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene9_3);
            _count++;
        }
    }

    /// <summary>
    /// Frees the hero, removes the area checker and highlights the door. Subscribing to OnShopOpen
    /// is the only way forward from here.
    /// </summary>
    private void Scene9_4()
    {
        TutorialUtils.AllowWillMovement();
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        _willInShopChecker.Destroy();

        Color highlightColor = Constants.GetColor("greenMoonlighter");
		SpriteRenderer storeDoor = GameObject.Find("Door_Sprite").GetComponentInChildren<SpriteRenderer>();
        TutorialUtils.HighlightSprite(storeDoor, Color.white, highlightColor, 0.75f);

        // Opening the shop is now allowed; Scene9_5 disables it again right after the shop opens.
        ShopManager.Instance.canOpenShop = true;

        ShopManager.OnShopOpen += Scene9_5;
    }

    private void Scene9_5()
    {
        // Unsubscribes at once so a later shop opening does not run this step again.
        ShopManager.OnShopOpen -= Scene9_5;
        ShopManager.Instance.canOpenShop = false;

        TutorialUtils.StopHighlightingSprite();
        GUIManager.Instance.dayAfternoonPanel.StopWheelAnimation();
        // The first visitor is spawned expecting a Cheap price judgement, and Scene9_6 runs once
        // that visitor gives an opinion.
        TutorialUtils.SpawnVisitorAndWaitToOpinion(firstVisitorPrefab, Scene9_6, ItemPriceValoration.Cheap);
		CameraManager.Instance.nightFilter.SetFade(0.25f, 3); // Dummy to create the effect with the delay
		// The night filter steps up one quarter per phase: 0.25 here, then 0.5, 0.75 and 1 in
		// Scene9_7 and LaunchScene9_9.
		CameraManager.Instance.nightFilter.SetFade(0.50f, 75).SetDelay(3);
	}

	/// <summary>
	/// Plays keys 9_3 and 9_4, then moves on once _count reaches 5.
	/// </summary>
	private void Scene9_6()
	{
		if (_count >= ( 5))
		{
			Scene9_7();
		}
		else
		{
			TutorialUtils.PreventWillMovement();
			string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_" + _count);
			TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene9_6);
			_count++;
		}
    }
    private void Scene9_7()
    {
        TutorialUtils.AllowWillMovement();
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());

		// The second visitor is spawned expecting a TooExpensive judgement; its opinion leads to
		// Scene9_8 and then, 3 seconds later, Scene9_8_1.
		TutorialUtils.SpawnVisitorAndWaitToOpinion(secondVisitorPrefab, Scene9_8, ItemPriceValoration.TooExpensive);
		CameraManager.Instance.nightFilter.SetFade(0.5f, 3); // Dummy to create the effect with the delay
		CameraManager.Instance.nightFilter.SetFade(0.75f, 75).SetDelay(3);
	}
	private void Scene9_8() {
		Invoke("Scene9_8_1",3f);
	}
	
	private void Scene9_8_1()
    {
        TutorialUtils.PreventWillMovement();

        // Sends the close message to the first entry in the generator's list of generated
        // visitors, and then starts waiting for a visitor to leave.
        FindObjectOfType<VisitorGenerator>().generatedVisitors[0].SendAgentMessage<CloseShopMessage>();
        string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_5");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, GreeenGranpaSecene9_5ConversationEnd);
        // Key 9_5 is used directly, so _count goes from 5 to 6 for Scene9_9.
        _count++;

        VisitorGenerator.OnVisitorLeft += OnVisitorLeftInScene8_1;
    }

    /// <summary>
    /// If the visitor has not left yet, the hero is freed while waiting; OnVisitorLeftInScene8_1
    /// then holds him still again before going on.
    /// </summary>
    private void GreeenGranpaSecene9_5ConversationEnd()
    {
        _greenGranpaConversationEnd = true;

        if (_visitorLeft)
        {
            LaunchScene9_9();
        }
        else
        {
            _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
            TutorialUtils.AllowWillMovement();
        }
    }

    /// <summary>
    /// Leaving-visitor half of the join. It only acts once the conversation has ended; otherwise
    /// GreeenGranpaSecene9_5ConversationEnd starts the next step.
    /// </summary>
    private void OnVisitorLeftInScene8_1(Agent agent)
    {
        _visitorLeft = true;

        if (_greenGranpaConversationEnd)
        {
            TutorialUtils.PreventWillMovement();
            LaunchScene9_9();
        }
    }

    private void LaunchScene9_9()
    {
        // Unsubscribes before the next phase so further visitors leaving do nothing.
        VisitorGenerator.OnVisitorLeft -= OnVisitorLeftInScene8_1;

		CameraManager.Instance.nightFilter.SetFade(0.75f, 3); // Dummy to create the effect with the delay
		CameraManager.Instance.nightFilter.SetFade(1f, 75).SetDelay(3);
        Scene9_9();
    }

    /// <summary>
    /// Plays keys 9_6 and 9_7, then moves on once _count reaches 8.
    /// </summary>
    private void Scene9_9()
    {
        if (_count >= 8)
        {
            Scene9_10();
        }
        else
        {
            string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_" + _count);
			TutorialUtils.StartConversation(conversationKey, _greenOldManMind, Scene9_9);
			_count++;
		}
    }

    /// <summary>
    /// Waits for the inventory panel content to become active. Meanwhile the HUD bag is highlighted
    /// and made to jump, and a repeating reminder runs.
    /// </summary>
    private void Scene9_10()
    {
        TutorialUtils.AllowWillMovement();
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        GUIManager.Instance.dayAfternoonPanel.Hide();
        HeroInventoryPanel inventoryPanel = GameObject.FindObjectOfType<HeroInventoryPanel>();
        // With no first selected object, opening the panel selects nothing while its input is
        // blocked.
        inventoryPanel.firstSelectedGameObject = null;
        _inventoryActivationChecker = TutorialChecker.Create<ActivationChecker>(inventoryPanel.Content);
        _inventoryActivationChecker.Init((bool b) =>
        {
            if (b)
            {
                Scene9_12();
            }
        });
        inventoryPanel.blockInput = true;
        HUDManager.Instance.ShowBagInfo();
        HighlightHUDBag();
        ShowGreenMan97ReminderDelayed();
    }

    private void ShopManager_OnShopClose()
    {
        ShopManager.Instance.canOpenShop = false;
        PlaylistManager.Instance.StartCloseShopTrack(1.0f);
    }

    /// <summary>
    /// The reminder loop: this step frees the hero and panels for 6 seconds, and
    /// ShowGreenMan97Reminder passes this method back as its callback. Scene9_12 cancels the
    /// pending call.
    /// </summary>
    public void ShowGreenMan97ReminderDelayed()
    {
        TutorialUtils.AllowWillMovement();
        GUIManager.Instance.AllowPanelChange();
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        Invoke("ShowGreenMan97Reminder", 6.0f);
    }

    public void ShowGreenMan97Reminder()
    {
        GUIManager.Instance.PreventPanelChange();
        TutorialUtils.PreventWillMovement();
        string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_7_REMINDER");
        TutorialUtils.StartConversation(conversationKey, _greenOldManMind, ShowGreenMan97ReminderDelayed);
    }

    private void HighlightHUDBag()
    {
        TutorialUtils.StopHighlightingImage();
        Color highlightColor = Constants.GetColor("greenMoonlighter");
        TutorialUtils.HighlightImage(HUDManager.Instance.imageBackgroundBag, Color.white, highlightColor, 0.75f);
        TutorialUtils.HighlightImage(HUDManager.Instance.imageButtonBag, Color.white, highlightColor, 0.75f);
        StartJumping(HUDManager.Instance.transformBagInfo);
    }

    /// <summary>
    /// Restarts itself 0.25 seconds after the jump tween's full duration, so the element keeps
    /// jumping until StopJumping kills the stored delayed call; a jump already under way is not
    /// killed.
    /// </summary>
    private void StartJumping(RectTransform rect)
    {
        Tween t = rect.DOAnchorJump(0, 20, 5, 0.525f, 0.75f).SetDelay(0.25f);
        _jumpSequence = DOVirtual.DelayedCall(t.Duration(true) + 0.25f, () =>
        {
            StartJumping(rect);
        });
    }

    private void StopJumping()
    {
        if (_jumpSequence != null)
        {
            _jumpSequence.Kill();
        }
    }

    /// <summary>
    /// Runs once the inventory opens. It ends the reminder, highlight and checker, then waits for
    /// the right trigger to switch to the notebook half.
    /// </summary>
    private void Scene9_12()
    {
        CancelInvoke("ShowGreenMan97Reminder");

        if (_inventoryActivationChecker)
        {
            _inventoryActivationChecker.Destroy();
            _inventoryActivationChecker = null;
        }
        StopJumping();
        TutorialUtils.StopHighlightingImage();
        HUDManager.Instance.ShowBagInfo();
        NotebookPanel notebookPanel = GameObject.FindObjectOfType<NotebookPanel>();
        notebookPanel.firstSelectedGameObject = null;

        HighlightInventoryHalfBook();
        GUIManager.Instance.PreventPanelChange();
        KeyPressedChecker tc = TutorialChecker.Create<KeyPressedChecker>(gameObject, () =>
        {
            HeroInventoryPanel panel = FindObjectOfType<HeroInventoryPanel>();
            // The ActivePanel value of 1 and the right half being enabled are set by hand here,
            // before Scene9_13 opens the item in the notebook.
            panel.animator.SetInteger("ActivePanel", 1);
            panel.Hide();
            panel.right.Enable();
            MasterAudio.PlaySoundAndForget("gui_inventory_notebook_section");
            Scene9_13();
        });
        tc.Init(new InControl.PlayerAction[] { GUIManager.Instance.input.RightTrigger });
    }

    private void HighlightInventoryHalfBook()
    {
        Color highlightColor = Constants.GetColor("greenMoonlighter");
        RectTransform halfBook = GameObject.FindObjectOfType<HeroInventoryPanel>().animatorRightHalfBook.transform as RectTransform;
        TutorialUtils.HighlightImage(halfBook.GetChild(1).GetComponent<Image>(), Color.white, highlightColor, 0.75f);
        TutorialUtils.HighlightImage(halfBook.GetChild(2).GetComponent<Image>(), Color.white, highlightColor, 0.75f);
        StartJumping(halfBook);
    }

    /// <summary>
    /// GUI input stays off for 4 seconds: the notebook opens on the sold item after 0.1 seconds,
    /// the highlights appear at 0.5 seconds, and Scene9_14 turns input back on.
    /// </summary>
    private void Scene9_13()
    {
        StopJumping();
        TutorialUtils.StopHighlightingImage();
        GUIManager.Instance.input.Enabled = false;

        DOVirtual.DelayedCall(0.1f, () =>
        {
            NotebookPanel notebookPanel = GameObject.FindObjectOfType<NotebookPanel>();
			notebookPanel.SearchItem(itemToSell);
            notebookPanel.DetailItem(itemToSell, true);
            notebookPanel.blockInput = true;
        });
        DOVirtual.DelayedCall(0.5f, SelectPotionNotebookSlot);
        DOVirtual.DelayedCall(4.0f, Scene9_14);
    }

    public void SelectPotionNotebookSlot()
    {
        NotebookPanel notebookPanel = GameObject.FindObjectOfType<NotebookPanel>();
        Color highlightColor = Constants.GetColor("greenMoonlighter");
        // Find returns the notebook slot holding the sold item; the other two highlights are
        // reached through fixed parent levels of the cheap-price text and the popularity object.
        TutorialUtils.HighlightImage(notebookPanel.notebookSlots.Find(x => x.item == itemToSell).imageItem, Color.white, highlightColor, 0.75f);
        TutorialUtils.HighlightImage(notebookPanel.textLastCheap.transform.parent.parent.GetComponent<Image>(), Color.white, highlightColor, 0.75f);
        TutorialUtils.HighlightImage(notebookPanel.lowPopularityGO.transform.parent.GetComponent<Image>(), Color.white, highlightColor, 0.75f);
    }

    private void Scene9_14()
    {
        StopJumping();
        TutorialUtils.StopHighlightingImage();
        HUDManager.Instance.ShowBagInfo();

        Color highlightColor = Constants.GetColor("greenMoonlighter");
        // Highlights children 0 and 2 of the bag info, so their order under that transform
        // matters.
        TutorialUtils.HighlightImage(HUDManager.Instance.transformBagInfo.GetChild(0).GetComponent<Image>(), Color.white, highlightColor, 0.75f);
        TutorialUtils.HighlightImage(HUDManager.Instance.transformBagInfo.GetChild(2).GetComponent<Image>(), Color.white, highlightColor, 0.75f);
        StartJumping(HUDManager.Instance.transformBagInfo);

        SideInventoryPanelContainer.Initial = GameObject.FindObjectOfType<NotebookPanel>();
        // Either Action4 or Action2 leads to Scene9_16.
        KeyPressedChecker tcc = TutorialChecker.Create<KeyPressedChecker>(gameObject, Scene9_16);
        tcc.Init(new InControl.PlayerAction[] { GUIManager.Instance.input.Action4, GUIManager.Instance.input.Action2 });

        GUIManager.Instance.input.Enabled = true;
    }

    /// <summary>
    /// Closes the side panels, restores the default selections and unblocks both panels before the
    /// last conversation loop starts one second later.
    /// </summary>
    private void Scene9_16()
    {
        SidePanelCarousel.Hide();
        StopJumping();
        TutorialUtils.StopHighlightingImage();
        HUDManager.Instance.ShowBagInfo();

        HeroInventoryPanel heroPanel = GameObject.FindObjectOfType<HeroInventoryPanel>();
        heroPanel.firstSelectedGameObject = heroPanel.slots[0].gameObject;

        NotebookPanel notebookPanel = GameObject.FindObjectOfType<NotebookPanel>();
        notebookPanel.firstSelectedGameObject = notebookPanel.notebookSlots[0].gameObject;

        heroPanel.blockInput = false;
        notebookPanel.blockInput = false;
        // Panel changes are allowed only while the notebook is disabled, then prevented again for
        // the conversation.
        GUIManager.Instance.AllowPanelChange();

        notebookPanel.Disable();

        GUIManager.Instance.PreventPanelChange();

		DOVirtual.DelayedCall(1, () =>
		{
            Scene9_17();
		});

		HUDManager.Instance.HideAll();
    }

    /// <summary>
    /// Deactivates and blocks the old man's trigger before each line of the last loop.
    /// </summary>
    private void LaunchScene9_17()
    {
        _oldManTrigger.Deactivate();
        _oldManTrigger.BlockInteraction();
        Scene9_17();
    }

    /// <summary>
    /// Plays keys 9_8 and 9_9, then moves on once _count reaches 10.
    /// </summary>
    private void Scene9_17()
    {
        if (_count >= ( 10))
        {
            Scene9_18();
        }
        else
        {
			TutorialUtils.PreventWillMovement();
			string conversationKey = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_9_" + _count);
			TutorialUtils.StartConversation(conversationKey, _greenOldManMind, LaunchScene9_17);
			_count++;
		}
    }

    private void Scene9_18()
    {
        ShopManager.Instance.canOpenShop = true;

        ShopManager.OnShopClose += ShopManager_OnShopClose;
        // Cancels the ShopManager's pending ChangeTimeAndCloseShop call by its method name, so it
        // does not run on its own while the old man walks to the exit.
        ShopManager.Instance.CancelInvoke("ChangeTimeAndCloseShop");

        Vector3 targetpos = ShopManager.Instance.references.shopExit.position;
        TutorialUtils.SetAgentLookAtFree(_greenOldManMind);
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        // EndScene runs only when the old man reaches the shop exit.
        TutorialUtils.MoveAgentTo(targetpos, _greenOldManMind, EndScene);
        Destroy(_willStartAnimationInstance);
    }

    /// <summary>
    /// Unblocks the showcase locked in PrepareScene, allows panel changes, reports the finish to
    /// analytics and saves the game slot.
    /// </summary>
    protected override void EndScene()
    {
        base.EndScene();
        ShopManager.Instance.references.shopShowcases[0].blocked = false;
        GUIManager.Instance.AllowPanelChange();
        MoonlighterAnalytics.TutorialShopFinished();
        GameManager.Instance.CanSave = true;
        GameManager.Instance.SaveSlotOnGoToDungeon(false);
        GameManager.Instance.SerializeGameSlot();
    }

    /// <summary>
    /// Removes only the shop-close handler added in Scene9_18.
    /// </summary>
    public override void InterruptScene()
    {
        ShopManager.OnShopClose -= ShopManager_OnShopClose;
    }

    /// <summary>
    /// Destroys both old man instances and clears any highlight, jump loop or checker still alive;
    /// the checkers are destroyed only when they exist.
    /// </summary>
    public override void Dispose()
    {
        ImageConfirmationPanel.OnImageConfirmed -= Scene8_1_1;

        Destroy(_greenOldManInstance);
        Destroy(_greenOldManReferenceInstance);

        TutorialUtils.StopHighlightingImage();
        StopJumping();

        if (_inventoryActivationChecker)
        {
            _inventoryActivationChecker.Destroy();
        }

        if (_notebookActivationChecker)
        {
            _notebookActivationChecker.Destroy();
        }
    }
}
