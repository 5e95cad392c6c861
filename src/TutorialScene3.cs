/*
 * Runs a tutorial stage that starts in town and moves into a dungeon. In town, an old man gives an
 * opening line and a repeatable reminder. Entering the dungeon portal loads a dungeon. Once it is
 * generated, the camp room is set up with two speaking characters, spawned items and a death
 * reset. The two characters' dialogs are chained by a counter over numbered localization keys. A
 * diagram popup, a drop of items and a pendant hint follow. The scene ends on the next town load
 * by unlocking town features and saving. Steps are linked through static events that each handler
 * unsubscribes when it runs, and `Dispose` removes the rest and restores the default portal
 * handler.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TutorialManager))]
public class TutorialScene3 : TutorialScene
{
    #region Fields
    /// <summary>
    /// Passed to `GameManager` when the portal is activated, as the dungeon to load for this stage.
    /// </summary>
    public GameObject dungeonPrefab;
    public GameObject pendantShortcutScrollPrefab;
    public GameObject greenOldManPrefab;
    /// <summary>
    /// Town object found by name in `PrepareTown` and deactivated there, so only the instantiated
    /// old man is visible.
    /// </summary>
    GameObject _originalGreenGrampa;
    DummyAgent _greenOldManAgent;
    DummyMind _greenOldManMind;
    /// <summary>
    /// Yields null while the old man's mind is missing or destroyed, using Unity's object truth
    /// test.
    /// </summary>
    CitizenDialog _greenOldManDialog { get { return !_greenOldManMind ? null : _greenOldManMind.Dialog; } }
    GameObject _greenOldManInstance;
    ActionTrigger _oldManTrigger;

    public Sprite darkLayer;
    public GameObject sparkles;
    ParticleSystem _sparkleEmit;

    OldManActionable actionable = new OldManActionable();
    public GameObject chestPrefab;
    public Sprite diagramSprite;
    HeroMerchant heroMerchant;

    Transform _peteTransform;
    Transform _minionTransform;
    SpriteRenderer _fade;
    private Tween _jumpSequence;
    private TutorialDialog _mirrorTooltip;
    private TutorialDialog _emblemTooltip;
    private TutorialDialog _pendantTooltip;
    /// <summary>
    /// Set while the old man's reminder is playing so `GranpaTalk` ignores repeat triggers; it is
    /// cleared 0.2 seconds after `Scene0_2`.
    /// </summary>
    private bool isTalking = false;

    DungeonManager manager;
    DungeonRoom campRoom;

    CitizenDialog _dialog;
    ActionTrigger _peteTriggrer;
    ActionTrigger _minionTriggrer;
    public GameObject firstLevelDoor;
    /// <summary>
    /// Position that `Update` pins `_dialog` to every frame; it is set to Pete's trigger point in
    /// `Scene11` and to the minion's in `Scene11_4`.
    /// </summary>
    Vector3 _desiredPosition;
    /// <summary>
    /// Numeric suffix of the next localization key; it starts at 1 for Pete's lines and 5 for the
    /// minion's.
    /// </summary>
    int _count;

    public Sprite pendantHint;
    #endregion

    /// <summary>
    /// For every `InventoryPanel` that has at least one utility slot, sets the first slot's
    /// `CanvasGroup` alpha back to 1 and activates all slots; panels with an empty list are
    /// skipped.
    /// </summary>
    public static void UnblockMerchantUtilities()
    {
        InventoryPanel[] arr = FindObjectsOfType<InventoryPanel>();
        foreach (InventoryPanel panel in arr)
        {
            if (panel.utilitySlots.Count > 0)
            {
                panel.utilitySlots[0].GetComponent<CanvasGroup>().alpha = 1;
                panel.utilitySlots.ForEach(x =>
                {
                    x.gameObject.SetActive(true);
                });
            }
        }
    }

    public override void StartScene()
    {
        // If the town is not loaded, utilities are blocked and the HUD is initialized before
        // loading the town with `PrepareTown` as the callback; otherwise the existing town is
        // reused through a 0.5 second fade.
        if (!GameManager.Instance.IsTownSceneLoaded())
        {
            TutorialScene1.BlockMerchantUtilities();
            HUDManager.Instance.Init();
            GameManager.Instance.LoadTownSceneFromTutorial(PrepareTown, GUIManager.Instance.DisableCurrentPanel);
        }
        else
        {
            GUIManager.Instance.FadeBoth(PrepareTown, null, 0.5f, false);
        }
    }

    private void PrepareTown()
    {
        TutorialScene2.RemoveNonTutorialGranpa();
        _greenOldManInstance = Instantiate(greenOldManPrefab);
        // The `as` cast yields null if the agent is not a `DummyAgent`, and the following `Init`
        // call then throws.
        _greenOldManAgent = _greenOldManInstance.GetComponent<Agent>() as DummyAgent;
        _greenOldManAgent.Init(FindObjectOfType<TutorialManager>().GetComponent<AgentSystem>(), null, null);
        _greenOldManMind = _greenOldManAgent.Mind() as DummyMind;
        _oldManTrigger = _greenOldManInstance.GetComponent<ActionTrigger>();
        _oldManTrigger.SetActionable(actionable);
        _greenOldManInstance.transform.position = VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position;
        _originalGreenGrampa = GameObject.Find("Green Grandpa");
        if (_originalGreenGrampa) _originalGreenGrampa.SetActive(false);
        PrepareDungeonEntrances();
        // Clearing the static event before subscribing leaves `OnDungeonPortalActivate` as its
        // only handler, so any portal starts the tutorial dungeon; `Dispose` puts the hero's own
        // handler back.
        WorldDungeonDoor.OnDungeonPortalActivate = null;
        WorldDungeonDoor.OnDungeonPortalActivate += OnDungeonPortalActivate;
        heroMerchant = HeroMerchant.Instance;
        TutorialUtils.PreventWillMovement();
        _dialog = (Instantiate(Resources.Load("Citizen/CitizenDialog")) as GameObject).GetComponent<CitizenDialog>();
        GameObject tutorialDialogObject = Resources.Load("Tutorial/TutorialDialog") as GameObject;
        _mirrorTooltip = Instantiate(tutorialDialogObject).GetComponent<TutorialDialog>();
        _emblemTooltip = Instantiate(tutorialDialogObject).GetComponent<TutorialDialog>();
        _pendantTooltip = Instantiate(tutorialDialogObject).GetComponent<TutorialDialog>();
        ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
        CameraManager.Instance.nightFilter.SetFade(1f);
        TimeManagerV2.Instance.ChangeToAfternoon();
        PlaylistManager.Instance.StartTownPlaylist();
        FindObjectOfType<TownBoardInteractive>().GetComponentInChildren<ActionTrigger>().BlockInteraction();
        // `Scene0_1` runs after a 0.1 second tween delay instead of in the same call.
        DOVirtual.DelayedCall(0.1f, Scene0_1);
    }

    /// <summary>
    /// Places Will at the shop entrance with his art hidden and walks him 50 units down over 0.7
    /// seconds. Meanwhile the old man's opening line plays, and `Scene0_2` runs when it finishes.
    /// From here on, using the old man's trigger calls `GranpaTalk`.
    /// </summary>
    private void Scene0_1()
    {
        HUDManager.Instance.HideAll();
        HeroMerchant.Instance.heroMerchantController.TeleportTo(VillageManager.Instance.willShopOutdoorEntrancePoint.transform.position);
        HeroMerchant.Instance.ChangeToDungeonMode();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(false);
        ShopManager.Instance.PlacePolynavInEnvironment();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
        CameraManager.Instance.TeleportCameraToPoint(HeroMerchant.Instance.transform.position, true);
        GUIManager.Instance.canOpenPanels = true;
        _oldManTrigger.UnblockInteraction();
        _oldManTrigger.onExecuteAction.AddListener(GranpaTalk);
        heroMerchant.heroMerchantController.SetDirection(HeroMerchantController.Direction.Front);
        heroMerchant.heroMerchantController.MoveAutomaticallyToPoint(heroMerchant.transform.position + Vector3.down * 50f, 0.7f, true);
        string text = "TUTORIAL/GREEN_MAN_SCENE_9_10";
        string texttranslated = Localization.Get(text);
        TutorialUtils.StartConversation(texttranslated, _greenOldManMind, Scene0_2);
    }

    /// <summary>
    /// Plays the reminder line and deactivates the trigger's collider so it cannot fire again
    /// mid-talk; the reminder shares `Scene0_2` as its completion.
    /// </summary>
    private void GranpaTalk()
    {
        if (isTalking) return;
        TutorialUtils.PreventWillMovement();
        string text = "TUTORIAL/GREEN_MAN_SCENE_9_10_REMINDER";
        string texttranslated = Localization.Get(text);
        TutorialUtils.StartConversation(texttranslated, _greenOldManMind, Scene0_2);
        _oldManTrigger.DeactivateWithCollider();
        isTalking = true;
    }

    /// <summary>
    /// Shared completion for the opening line and the reminder. It restores HUD and movement, hides
    /// the bubble and reactivates the trigger. `isTalking` stays true for 0.2 seconds of scaled
    /// time (the `false` argument), so triggers in that window are ignored.
    /// </summary>
    private void Scene0_2()
    {
        HUDManager.Instance.ShowAll();
        TutorialUtils.AllowWillMovement();
        _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        _oldManTrigger.ActivateWithCollider();
        DOVirtual.DelayedCall(0.2f, () =>
        {
            isTalking = false;
        }, false);
    }

    #region Scene 0 methods

    private void PrepareDungeonEntrances()
    {
        FindObjectOfType<TownCinematics>().UpdateDoorsByCultureDefeated(); ;
    }

    /// <summary>
    /// Both arguments are ignored. `Scene10` is subscribed after the load is requested and
    /// unsubscribes itself on its first call, so it handles one generated dungeon per activation.
    /// </summary>
    private void OnDungeonPortalActivate(ItemMaster.Culture culture, bool istest)
    {
        GameManager.Instance.LoadDungeonSceneFromTutorialWithPortalAnimation(dungeonPrefab, null);
        DungeonGenerator.OnGeneratedDungeon += Scene10;
    }

    #endregion

    #region Scene 10 Methods

    /// <summary>
    /// Sets up the generated dungeon: places Will, wires the death reset, and locates Pete, the
    /// minion and the spawn points in the camp room. Entering that room starts `Scene11`.
    /// </summary>
    private void Scene10()
    {
        DungeonGenerator.OnGeneratedDungeon -= Scene10;
        GUIManager.Instance.DisableCurrentPanel();
        manager = DungeonManager.Instance;
        PrepareDungeon();
        heroMerchant.heroMerchantController.EnableHeroMerchantArt(true);
        heroMerchant.heroMerchantController.EnableMoveInput();
        heroMerchant.heroMerchantController.AllowMovement();
        HeroMerchant.OnDie += HeroMerchant_OnDieInScene10;
        // The camp room is the child at index 6 of the manager. Under its child at index 3, paths
        // 0/0/1 and 0/0/0 are the minion and Pete, and children 2 to 4 are the spawn points, so
        // these indices depend on the prefab hierarchy.
        campRoom = manager.transform.GetChild(6).GetComponent<DungeonRoom>();
        _minionTransform = campRoom.transform.GetChild(3).GetChild(0).GetChild(1);
        _minionTriggrer = _minionTransform.GetComponent<ActionTrigger>();
        _minionTriggrer.BlockInteraction();
        _peteTransform = campRoom.transform.GetChild(3).GetChild(0).GetChild(0);
        _peteTriggrer = _peteTransform.GetComponent<ActionTrigger>();
        _peteTriggrer.BlockInteraction();
        campRoom.OnRoomEnter += Scene11;
        // Spawns 10 Vine, 5 Root and 3 Teethstone, each as a single stack.
        SpawnItem("Vine", campRoom.transform.GetChild(3).GetChild(2), 10);
        SpawnItem("Root", campRoom.transform.GetChild(3).GetChild(3), 5);
        SpawnItem("Teethstone", campRoom.transform.GetChild(3).GetChild(4), 3);
        // A darkening sprite scaled to the screen's pixel size, tinted near black at alpha 200 of
        // 255 and left disabled.
        _fade = gameObject.AddChild("Fade", true).AddComponent<SpriteRenderer>();
        _fade.transform.localScale = new Vector3(Screen.width, Screen.height, 0);
        _fade.enabled = false;
        _fade.sprite = darkLayer;
        _fade.color = new Color32(8, 8, 8, 200);
        GUIManager.Instance.OnFadeIn += GameManager_OnFadeIn;
        // The pendant advice is turned off as soon as the HUD first reports it active.
        StartCoroutine(WaitUntilPendantShortcutIsAvailable(DeactivatePendantShortcut));
    }

    /// <summary>
    /// Unsubscribes itself, so only the first fade-in after `Scene10` matters; 0.1 seconds later it
    /// blocks the pendant.
    /// </summary>
    private void GameManager_OnFadeIn()
    {
        GUIManager.Instance.OnFadeIn -= GameManager_OnFadeIn;
        DOVirtual.DelayedCall(0.1f, () =>
        {
            HeroMerchant.Instance.canUsePendant = false;
        });
    }

    private void DeactivatePendantShortcut()
    {
        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();
    }

    /// <summary>
    /// Polls once per frame and calls `callback` a single time once the advice becomes active;
    /// until then the coroutine keeps waiting.
    /// </summary>
    private System.Collections.IEnumerator WaitUntilPendantShortcutIsAvailable(Action callback)
    {
        while (!HUDManager.Instance.pendantShortcutHUD.IsAdviceActive)
        {
            yield return null;
        }

        callback();

    }

    /// <summary>
    /// Builds a stack of `quantity` of the named item and offers it to the chest at slot index 0
    /// through `TryAddItem`.
    /// </summary>
    private void AddItemToChest(Chest chest, string item, int quantity = 1)
    {
        var itemMaster = ItemDatabase.GetItemByName(item);
        var itemStack = ItemStack.Create(itemMaster, quantity);
        chest.TryAddItem(itemStack, 0);
    }

    /// <summary>
    /// The parent's world position is read before `SetParent` with `reset: false` and reassigned
    /// afterwards, so the stack ends exactly on the spawn point, shown and pickable by walking over
    /// it.
    /// </summary>
    private void SpawnItem(string item, Transform parent, int quantity = 1)
    {
        var itemMaster = ItemDatabase.GetItemByName(item);
        var itemStack = ItemStack.Create(itemMaster, quantity);
        var worldPosition = parent.position;
        itemStack.SetParent(parent, reset: false);
        itemStack.transform.position = worldPosition;
        itemStack.Show();
        itemStack.pickOnWalk.CanPick = true;
    }

    /// <summary>
    /// Teleports Will to the initial room facing back and uses his ability. It then adds
    /// `firstLevelDoor` as the special door at index 1 and lets the room's last-level door react to
    /// the generated dungeon.
    /// </summary>
    private void PrepareDungeon()
    {
        DungeonDoor exitDoor = manager.initialDungeonRoom.roomDoors[1];
        heroMerchant.heroMerchantController.TeleportTo(manager.initialDungeonRoom.transform.position);
        heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Back;
        heroMerchant.heroMerchantController.UseAbility();
        manager.initialDungeonRoom.AddSpecialInitDoor(firstLevelDoor, 1);
        DungeonLastLevelDoor lastLevelDoor = manager.initialDungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>();
        lastLevelDoor.OnGeneratedDungeon();
    }

    /// <summary>
    /// Death recovery runs `HeroMerchant_OnDieInScene10`, then this method 1.7 seconds later, then
    /// the fade. `ResetWill` is passed as the fade's first callback and `ActivateWill` as its
    /// second, and the Golem dungeon playlist restarts.
    /// </summary>
    private void ResetCurrentRoom()
    {
        GameManager.Instance.UnpauseGame();
        CameraManager.Instance.RewindPixelatedEffect(0.3f);
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        GUIManager.Instance.FadeBoth(ResetWill, ActivateWill, 0.5f, activeHUDOnFadeIn: true);
        PlaylistManager.Instance.StartDungeonPlaylist(0, ItemMaster.Culture.Golem);
    }

    private void ActivateWill()
    {
        DungeonManager.Instance.currentDungeonRoom.EnterRoom();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
    }

    /// <summary>
    /// Fully heals Will, returns him to dungeon mode and moves him to the last door used. The
    /// current room is exited so that `ActivateWill` can enter it again.
    /// </summary>
    private void ResetWill()
    {
        HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
        HeroMerchant.Instance.ChangeToDungeonMode();
        DungeonManager.Instance.TeleportHeroToLastDoorUsed();
        DungeonManager.Instance.currentDungeonRoom.ExitRoom();
    }

    /// <summary>
    /// Items that are not safe are removed at once, while the room reset waits 1.7 seconds.
    /// </summary>
    private void HeroMerchant_OnDieInScene10()
    {
        HeroMerchant.Instance.heroMerchantInventory.RemoveAllNotSafeItems();
        DOVirtual.DelayedCall(1.7f, ResetCurrentRoom);
    }

    /// <summary>
    /// Unsubscribes itself, so only the first entry into the camp room counts. It locks the room,
    /// closes any open inventory, unblocks the bag and places the dialog and sparkles on Pete. It
    /// then waits for Pete to be clicked.
    /// </summary>
    private void Scene11()
    {
        campRoom.OnRoomEnter -= Scene11;
        campRoom.isLocked = true;
        PlaylistManager.Instance.FadeOutAllMusic(1f);
        if (GUIManager.Instance.currentInventory) GUIManager.Instance.DisableCurrentPanel();
        HUDManager.Instance.isBagBlocked = false;
        HUDManager.Instance.ShowBagInfo();
        _count = 1;
        _desiredPosition = _peteTransform.position + _peteTriggrer._worldOffset;
        _peteTriggrer.UnblockInteraction();
        _sparkleEmit = Instantiate(sparkles).GetComponent<ParticleSystem>();
        _sparkleEmit.transform.position = _peteTriggrer.transform.position;
        _sparkleEmit.Play();
        _dialog.transform.position = _desiredPosition;
        _dialog.IsFlippedVertical = true;
        CrazyPeteChecker.OnClickPete += Scene11_1;
        GUIManager.Instance.PreventPanelChange();
    }
    /// <summary>
    /// Re-applies `_desiredPosition` each frame, so changing that field is enough to move the
    /// bubble to the next speaker.
    /// </summary>
    private void Update()
    {
        if (_dialog) _dialog.transform.position = _desiredPosition;
    }
    private void Scene11_1()
    {
        CrazyPeteChecker.OnClickPete -= Scene11_1;
        Scene11_2();
        _peteTriggrer.DeactivateWithCollider();
        TutorialUtils.PreventWillMovement();
    }

    /// <summary>
    /// Loops through Pete's numbered lines. With `_count` at 1 the key is `CRAZY_PETE_SCENE_11_1`;
    /// a non-empty translation is shown, `_count` becomes 2, and this method is the completion
    /// callback. If keys 1 to 4 exist, key 5 comes back null or empty, and then the dialog hides
    /// and `Scene11_3` runs.
    /// </summary>
    private void Scene11_2()
    {
        _peteTriggrer.BlockInteraction();
        string text = "TUTORIAL/CRAZY_PETE_SCENE_11_" + _count;
        string texttranslated = Localization.Get(text);
        if (string.IsNullOrEmpty(texttranslated))
        {
            _dialog.HideDialog();
            Scene11_3();
        }
        else
        {
            TutorialUtils.StartConversation(texttranslated, _dialog, Scene11_2);
            _count++;
        }
    }

    /// <summary>
    /// Lets Will move again, unblocks the minion and moves the sparkles onto it before waiting for
    /// the minion to be clicked.
    /// </summary>
    private void Scene11_3()
    {
        TutorialUtils.AllowWillMovement();
        _minionTriggrer.UnblockInteraction();
        _sparkleEmit.transform.position = _minionTriggrer.transform.position;
        CrazyPeteChecker.OnClickMinion += Scene11_4;
    }

    /// <summary>
    /// Removes the sparkles and flips the bubble both ways over the minion. Setting `_count` to 5
    /// makes the minion's lines start at key `MINION_SCENE_11_5`.
    /// </summary>
    private void Scene11_4()
    {
        Destroy(_sparkleEmit.gameObject);
        Debug.Log("Scene11_4");
        CrazyPeteChecker.OnClickMinion -= Scene11_4;
        _desiredPosition = _minionTransform.position + _minionTriggrer._worldOffset;
        _dialog.transform.position = _desiredPosition;
        _dialog.IsFlippedHorizontal = true;
        _dialog.IsFlippedVertical = true;
        _minionTriggrer.DeactivateWithCollider();
        TutorialUtils.PreventWillMovement();
        _count = 5;
        Scene11_5();
    }

    /// <summary>
    /// Same loop as `Scene11_2` over `MINION_SCENE_11_` keys; the first empty translation hides the
    /// dialog and moves to `Scene11_6`.
    /// </summary>
    private void Scene11_5()
    {
        _minionTriggrer.BlockInteraction();
        string text = "TUTORIAL/MINION_SCENE_11_" + _count;
        string texttranslated = Localization.Get(text);
        if (string.IsNullOrEmpty(texttranslated))
        {
            _dialog.HideDialog();
            Scene11_6();
        }
        else
        {
            TutorialUtils.StartConversation(texttranslated, _dialog, Scene11_5);
            _count++;
        }
    }

    /// <summary>
    /// Shows the diagram popup; confirming it runs `Scene11_6_1` once.
    /// </summary>
    private void Scene11_6()
    {
        GUIManager.Instance.ShowImageConfirmationPopUp(diagramSprite);
        ImageConfirmationPanel.OnImageConfirmed += Scene11_6_1;
    }

    private void Scene11_6_1()
    {
        ImageConfirmationPanel.OnImageConfirmed -= Scene11_6_1;

        DOVirtual.DelayedCall(1.8f, () =>
        {
            // Counts filled inventory slots and drops enough stacks to reach the
            // `itemsToShowPendant` constant. For example, a constant of 10 with 4 filled slots
            // drops 6 stacks. If the slots already meet the constant, the loop does not run.
            int amountOfItems = new List<InventorySlot>(HeroMerchant.Instance.heroMerchantInventory.slots).FindAll(x => x.item != null).Count;
            int itemsToGenerate = Constants.GetInt("itemsToShowPendant") - amountOfItems;
            var possibleItems = ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.Golem && x.tier == ItemMaster.Tier.Tier5);
            for (int i = 0; i < itemsToGenerate; i++)
            {
                // Each stack is a random Golem tier-5 item at its maximum stack size, dropped at
                // the minion's position and parented to the current room.
                ItemStack itemStack = ItemStack.Create(possibleItems.GetRandom());
                itemStack.Quantity = itemStack.master.maxStack;
                itemStack.Drop(_minionTransform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);
            }

            HeroMerchant.Instance.canUsePendant = true;
            HUDManager.Instance.pendantShortcutHUD.ActiveAdvice();
            HeroMerchant.Instance.heroMerchantController.canUseMirrorShortcut = true;
            GUIManager.Instance.AllowPanelChange();
            // The scene ends on the next town load, after the pendant, the advice, the mirror
            // shortcut and panel changes have been enabled.
            GameManager.Instance.OnTownLoaded += EndScene;
            Invoke("ShowPendantHint", 1f);
        });
    }

    /// <summary>
    /// `CancelInvoke` clears any other pending `ShowPendantHint` call. The hint popup hides the HUD
    /// until `OnImageConfirmed` restores it.
    /// </summary>
    private void ShowPendantHint()
    {
        CancelInvoke("ShowPendantHint");
        ImageConfirmationPanel.OnImageConfirmed += OnImageConfirmed;
        GUIManager.Instance.ShowImageConfirmationPopUp(pendantShortcutScrollPrefab, 2, 0.785f);
        HUDManager.Instance.HideAll();
    }

    /// <summary>
    /// Undoes `ShowPendantHint`: it restores movement and the HUD and unsubscribes, so a later
    /// popup confirmation does not reach it.
    /// </summary>
    void OnImageConfirmed()
    {
        heroMerchant.heroMerchantController.EnableMoveInput();
        heroMerchant.heroMerchantController.AllowMovement();
        ImageConfirmationPanel.OnImageConfirmed -= OnImageConfirmed;
        HUDManager.Instance.ShowAll();
    }


    #endregion

    /// <summary>
    /// Unsubscribes from town loading and destroys every `TutorialChecker` that
    /// `Resources.FindObjectsOfTypeAll` returns, which includes inactive ones. It sets the defeated
    /// culture, unlocks the blacksmith and witch, and saves the slot as the last step so the
    /// unlocks are stored.
    /// </summary>
    protected override void EndScene()
    {
        GameManager.Instance.OnTownLoaded -= EndScene;
        base.EndScene();
        TutorialChecker[] tutorialObjects = Resources.FindObjectsOfTypeAll<TutorialChecker>();
        for (int i = 0; i < tutorialObjects.Length; i++)
        {
            Destroy(tutorialObjects[i]);
        }

        StopJumping();
        TutorialUtils.StopHighlightingImage();
        HeroMerchant.Instance.canUseEmblem = true;
        GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Merchant;
        MoonlighterAnalytics.TutorialFinished();
        GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockBlacksmith();
        GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockWitch();
        GameManager.Instance.SerializeGameSlot();
    }

    public override void InterruptScene()
    {
    }

    /// <summary>
    /// Cancels the pending hint and swaps `TUTORIAL` for `GUI` in the tooltip keys of the active
    /// utility slots. It destroys the created objects and detaches the static handlers this scene
    /// added.
    /// </summary>
    public override void Dispose()
    {
        CancelInvoke("ShowPendantHint");
        List<UtilityInventorySlot> utilitySlots = new List<UtilityInventorySlot>(FindObjectsOfType<UtilityInventorySlot>());
        utilitySlots.ForEach(x =>
        {
            x.I2TooltipKey = x.I2TooltipKey.Replace("TUTORIAL", "GUI");
        });
        HUDManager.Instance.isBagBlocked = false;
        TutorialUtils.StopHighlightingImage();
        StopJumping();
        if (_mirrorTooltip) Destroy(_mirrorTooltip.gameObject);
        if (_emblemTooltip) Destroy(_emblemTooltip.gameObject);
        if (_dialog) Destroy(_dialog.gameObject);
        if (_greenOldManInstance) Destroy(_greenOldManInstance.gameObject);
        ImageConfirmationPanel.OnImageConfirmed -= Scene11_6_1;
        HeroMerchant.OnDie -= HeroMerchant_OnDieInScene10;

        // Once the tutorial handler is removed, portals load dungeons through the hero's
        // `LoadDungeonScene`, but only if a hero instance still exists.
        WorldDungeonDoor.OnDungeonPortalActivate -= OnDungeonPortalActivate;
        if (HeroMerchant.Instance)
        {
            WorldDungeonDoor.OnDungeonPortalActivate += HeroMerchant.Instance.LoadDungeonScene;
        }
    }

    /// <summary>
    /// Starts a jump tween after a 0.25 second delay and schedules the next `StartJumping` call for
    /// its duration plus 0.25 seconds. Only that delayed call is stored in `_jumpSequence`.
    /// </summary>
    private void StartJumping(RectTransform rect)
    {
        var b = rect.DOAnchorJump(0, 20, 5, 0.525f, 0.75f).SetDelay(0.25f);
        _jumpSequence = DOVirtual.DelayedCall(b.Duration() + 0.25f, () =>
        {
            StartJumping(rect);
        });
    }
    /// <summary>
    /// `Kill(false)` stops the stored delayed call without completing it, so its callback never
    /// fires and no further `StartJumping` is scheduled.
    /// </summary>
    private void StopJumping()
    {
        if (_jumpSequence != null)
        {
            _jumpSequence.Kill(false);
        }
    }

}
