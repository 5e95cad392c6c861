/*
 * Runs the first tutorial as a chain of timed steps. StartScene loads a dungeon with Scene1 and
 * Scene1_1 as callbacks, and each later step schedules the next through animator exit callbacks,
 * Invoke by method name, DOTween delayed calls, GUI fades or position checkers. Scene3 gives
 * control to the hero: dying outside the end room rewinds that room, and dying inside it moves on
 * to Scene4. From Scene4 on, the dungeon is discarded and an entrance scene plays in which the
 * green old man walks off and speaks, then EndScene fades to the dungeon loading panel. Update
 * runs every frame alongside this chain, and Dispose destroys the instantiated prefabs.
 */
using System;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class TutorialScene1 : TutorialScene
{

    /// <summary>
    /// Cleared by StartScene and set again only by EnableWeapons, when the hero enters the
    /// dungeon's child room 5.
    /// </summary>
    public static bool isWeaponActive = true;

    public GameObject dungeonPrefab;

    public GameObject specialDoor;

    public GameObject willStartAnimationPrefab;

    public GameObject dungeonEntrancePrefab;

    public GameObject greenOldManPrefab;

    public GameObject popupPrefab;

    /// <summary>
    /// Real time when Update last saw the flag fall to false; -1 while it is true. Starting at -1
    /// means a flag that is false from the first frame is restored once real time passes 4 seconds.
    /// </summary>
    private float lastTimeInvencible = -1;

    /// <summary>
    /// Index of the next Scene6 dialogue line, counted from 1; it is never reset, so the dialogue
    /// runs once per instance.
    /// </summary>
    private int _count = 1;

    GameObject _willStartAnimationInstance;

    GameObject _dungeonEntranceInstance;

    GameObject _greenOldManInstance;

    Animator _animator;

    SMAnimatorHandler _SMHandler;

    DummyAgent _greenOldManAgent;

    DummyMind _greenOldManMind;

    Animator _scrollAnimator;

    Animator _popupanimator;

    ParticleSystem _scrollParticles;

    DungeonRoom endRoom;

    HeroMerchantStats stats;
    /// <summary>
    /// Whether the flag was true on the previous frame; its fall to false starts the 5-second
    /// timer.
    /// </summary>
    bool isVencible = false;

    /// <summary>
    /// Sets stats.currentHealth.variableStat back to true once it has stayed false for more than 5
    /// real seconds. Example: the flag drops at t=10 and that frame records 10; at t=15.2 the
    /// difference of 5.2 exceeds 5, so the flag is set again. Real time is used, so pausing does
    /// not stop the timer.
    /// </summary>
    void Update()
    {
        if (stats == null)
        {
            stats = HeroMerchant.Instance.heroMerchantStats;
        }
        if (stats.currentHealth.variableStat)
        {
            lastTimeInvencible = -1;
            isVencible = true;
        }
        else
        {
            if (isVencible)
            {
                lastTimeInvencible = Time.realtimeSinceStartup;
            }
            else if (Time.realtimeSinceStartup - lastTimeInvencible > 5)
            {
                Debug.Log("Vencible Fixed");
                stats.currentHealth.variableStat = true;
            }
            isVencible = false;
        }
    }

    /// <summary>
    /// In every InventoryPanel in the scene, leaves only the Pendant utility slot active and hides
    /// the rest; panels with no utility slots are skipped.
    /// </summary>
    public static void BlockMerchantUtilities()
    {
        foreach (InventoryPanel inventoryPanel in UnityEngine.Object.FindObjectsOfType<InventoryPanel>())
        {
            if (inventoryPanel.utilitySlots.Count > 0)
            {
                foreach (UtilityInventorySlot slot in inventoryPanel.utilitySlots)
                {
                    slot.gameObject.SetActive(slot.utility == UtilityItem.Pendant);
                }
            }
        }
    }

    public override void StartScene()
    {
        TutorialScene1.isWeaponActive = false;
        TutorialScene1.BlockMerchantUtilities();
        // The dungeon load is given Scene1 and Scene1_1 as its two callbacks, and the rest of the
        // chain grows from Scene1.
        GameManager.Instance.LoadDungeonSceneFromTutorial(dungeonPrefab, new Action(Scene1), new Action(Scene1_1));
    }

    /// <summary>
    /// Removes the death and room-5 handlers and restores the HUD (attack hidden, bag unblocked,
    /// minimap label shown); the room-5 unsubscribe is skipped when no DungeonManager exists.
    /// </summary>
    public override void InterruptScene()
    {
        HeroMerchant.OnDie -= HeroMerchant_OnDieInScene3;
        if (DungeonManager.Instance)
        {
            DungeonManager.Instance.transform.GetChild(5).GetComponent<DungeonRoom>().OnRoomEnter -= EnableWeapons;
        }

        HUDManager.Instance.HideAttack();
        HUDManager.Instance.isBagBlocked = false;
        HUDManager.Instance.minimap.minimapDetailLabel.alpha = 1;
    }

    /// <summary>
    /// Builds the opening and wires room events by fixed child indices of the DungeonManager (0, 4,
    /// 5, 7), so the dungeon prefab's child order must match these indices.
    /// </summary>
    void Scene1()
    {
        CameraManager.Instance.TeleportCameraToPoint(Vector3.zero, false);

        DungeonManager.Instance.initialDungeonRoom.AddSpecialInitDoor(specialDoor, 2);
        DungeonLastLevelDoor lastDoor = UnityEngine.Object.FindObjectOfType<DungeonLastLevelDoor>();
        lastDoor.Initialize();
        lastDoor.OnGeneratedDungeon();

        _popupanimator = UnityEngine.Object.Instantiate(popupPrefab).GetComponent<Animator>();

        _willStartAnimationInstance = UnityEngine.Object.Instantiate(willStartAnimationPrefab);
        _dungeonEntranceInstance = UnityEngine.Object.Instantiate(dungeonEntrancePrefab);
        _greenOldManInstance = UnityEngine.Object.Instantiate(greenOldManPrefab);

        _animator = _willStartAnimationInstance.GetComponent<Animator>();
        _SMHandler = _animator.GetComponent<SMAnimatorHandler>();

        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Right);
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        
        _greenOldManAgent = _greenOldManInstance.GetComponent<Agent>() as DummyAgent;
        _greenOldManAgent.Init(UnityEngine.Object.FindObjectOfType<AgentSystem>());
        _greenOldManMind = _greenOldManAgent.Mind() as DummyMind;

        // The entrance and the old man stay hidden until Scene4_1 turns them on after the dungeon
        // is gone.
        _dungeonEntranceInstance.gameObject.SetActive(false);
        _greenOldManInstance.gameObject.SetActive(false);

        // Vector3.right is (1,0,0), so this places the intro animation at the room position minus
        // (114,0,0), 114 units to its left.
        _willStartAnimationInstance.transform.position = DungeonManager.Instance.currentDungeonRoom.transform.position - new Vector3(114 * Vector3.right.x, 114 * Vector3.right.y);

        _animator.SetTrigger("Scene2");
        // When the animator leaves the Scene2 state, the handler calls Scene2, which continues the
        // chain.
        _SMHandler.RegisterOnExit("Scene2", Scene2);

        DungeonManager.Instance.transform.GetChild(5).GetComponent<DungeonRoom>().OnRoomEnter += EnableWeapons;

        DungeonManager.Instance.transform.GetChild(4).GetComponent<DungeonRoom>().enemiesAppearDelay = 0.001f;

        // The scroll animator and its particle child come from a fixed path under child 0;
        // Scene2_2 and Scene2_3 use them later.
        _scrollAnimator = DungeonManager.Instance.transform.GetChild(0).GetChild(1).GetChild(2).GetComponent<Animator>();
        _scrollParticles = DungeonManager.Instance.transform.GetChild(0).GetChild(1).GetChild(2).GetChild(0).GetComponent<ParticleSystem>();

        endRoom = DungeonManager.Instance.transform.GetChild(7).GetComponent<DungeonRoom>();
        endRoom.OnRoomEnter += LockEndRoom;

        EnemyWarpSpawner[] spawners = endRoom.GetComponentsInChildren<EnemyWarpSpawner>();

        foreach (EnemyWarpSpawner spawner in spawners)
        {
            spawner.room = endRoom;
        }

        HUDManager.Instance.Init();
        HUDManager.Instance.minimap.minimapDetailLabel.alpha = 0;
    }

    /// <summary>
    /// Static, so it is built once on first use and shared by every instance.
    /// </summary>
    static System.Predicate<ItemMaster> eligibleItemPredicate;

    /// <summary>
    /// Runs on every entry to the end room. Adds 10 stacks of randomly chosen Golem tier-5 items to
    /// the hero's inventory, each filled to its maxStack, then locks the room; an item with
    /// maxStack 5 arrives as one stack of 5.
    /// </summary>
    void LockEndRoom()
    {
        int extraLoot = 10;
        if (eligibleItemPredicate == null)
            eligibleItemPredicate = x => x.culture == ItemMaster.Culture.Golem && x.tier == ItemMaster.Tier.Tier5;

        var elegibleItems = ItemDatabase.GetItems(eligibleItemPredicate);
        for (int i = 0; i < extraLoot; i++)
        {
            ItemStack itemStack = ItemStack.Create(elegibleItems.GetRandom<ItemMaster>(null), 1);
            itemStack.Quantity = itemStack.master.maxStack;

            HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack);
        }

        endRoom.isLocked = true;
    }

    /// <summary>
    /// Drops one "HP Potion I", looked up by that exact name, at a fixed point under room 5 and
    /// lets the hero pick it up by walking over it.
    /// </summary>
    void Scene1_1()
    {
        ItemMaster masterPotion = ItemDatabase.GetItemByName("HP Potion I");

        ItemStack itemStack = ItemStack.Create(masterPotion, 1);
        Vector3 position = DungeonManager.Instance.transform.GetChild(5).GetChild(4).GetChild(0).transform.position;
        itemStack.transform.position = position;
        itemStack.Show();
        itemStack.pickOnWalk.CanPick = true;

        GUIManager.Instance.PreventPanelChange();
    }

    /// <summary>
    /// Subscribed to room 5's OnRoomEnter. Attack input and the forbidden-bag notice are enabled
    /// only if the hero still exists.
    /// </summary>
    void EnableWeapons()
    {
        TutorialScene1.isWeaponActive = true;

        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.heroMerchantController.EnableAttackInput();
            HUDManager.Instance.ShowForbiddenBagInfo();
        }
    }

    /// <summary>
    /// Moves the hero onto the intro animation's sprite, hides the animation and shows the real
    /// hero art in its place.
    /// </summary>
    void Scene2()
    {
        HeroMerchant.Instance.heroMerchantController.transform.position = _willStartAnimationInstance.GetComponentInChildren<SpriteRenderer>().transform.position;

        _willStartAnimationInstance.SetActive(false);

        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);

        // Invoke finds Scene2_1 by name, so renaming any step method breaks the chain without a
        // compile error.
        Invoke("Scene2_1", 0.3f);
    }

    void Scene2_1()
    {
        HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);

        // The bubble goes 27 units right of and 27 units above the hero: a hero at (100,50) puts
        // it at (127,77).
        _popupanimator.transform.position = (Vector2)HeroMerchant.Instance.heroMerchantController.transform.position + 27 * Vector2.one;

        _popupanimator.speed = 1.2f;
        _popupanimator.SetTrigger("ShowBubble");
        _popupanimator.SetTrigger("Warning");

        Invoke("Scene2_2", 0.8f);
    }

    void Scene2_2()
    {
        EvsaLin.Platforms.SupportedControllerLayout currentPlatform = ButtonPlatformIconManager.Instance.currentPlatform;

        // Emulator and generic layouts get the PC scroll animation; every other layout gets the
        // default one.
        if (currentPlatform == EvsaLin.Platforms.SupportedControllerLayout.EMULATOR_CONTROLS
            || currentPlatform == EvsaLin.Platforms.SupportedControllerLayout.GENERIC)
        {
            _scrollAnimator.SetBool("PlayScrollAnimationPC", true);
        }
        else
        {
            _scrollAnimator.SetBool("PlayScrollAnimation", true);
        }

        Invoke("Scene2_3", 0.5f);
    }

    void Scene2_3()
    {
        PlaylistManager.Instance.StartDungeonPlaylist(0, ItemMaster.Culture.Golem);

        _scrollParticles.Play();

        this.PlayScrollSound();

        Invoke("Scene3", 1.5f);
    }

    /// <summary>
    /// Attack stays off until room 5, the bag and pendant are blocked, and from here on deaths go
    /// to HeroMerchant_OnDieInScene3.
    /// </summary>
    void Scene3()
    {
        HeroMerchant.Instance.heroMerchantController.DisableAttackInput();

        ActivateWill();
        HeroMerchant.Instance.heroMerchantController.SetStepSound("will_step_golem_dungeon");

        HUDManager.Instance.ShowAll();
        HUDManager.Instance.HideBagInfo();
        HUDManager.Instance.isBagBlocked = true;

        HeroMerchant.Instance.canUsePendant = false;

        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();

        HeroMerchant.OnDie += HeroMerchant_OnDieInScene3;

        GUIManager.Instance.canOpenPause = true;
    }

    /// <summary>
    /// In the end room, death leads to Scene4 and the handler unsubscribes, so it fires once there.
    /// Anywhere else the room is reset and the handler stays attached for later deaths.
    /// DelayedCall's true argument makes the 1.7-second wait use unscaled time, so it still runs
    /// while the game is paused.
    /// </summary>
    void HeroMerchant_OnDieInScene3()
    {
        if (DungeonManager.Instance.currentDungeonRoom == endRoom)
        {
            GUIManager.Instance.PreventPanelChange();
            DOVirtual.DelayedCall(1.7f, Scene4, true);
            HeroMerchant.OnDie -= HeroMerchant_OnDieInScene3;
        }
        else
        {
            GUIManager.Instance.PreventPanelChange();
            DOVirtual.DelayedCall(1.7f, ResetCurrentRoom, true);
        }
    }

    void ResetCurrentRoom()
    {
        GameManager.Instance.UnpauseGame();
        CameraManager.Instance.RewindPixelatedEffect();

        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();

        // ResetWill and the delegate are passed to FadeBoth; the delegate restarts the music and
        // calls ActivateWill to enter the room again.
        GUIManager.Instance.FadeBoth(ResetWill,
            delegate
            {
                GUIManager.Instance.PreventPanelChange();
                PlaylistManager.Instance.StartDungeonPlaylist(0, ItemMaster.Culture.Golem);
                this.ActivateWill();
            }, 0.5f, true);
    }

    /// <summary>
    /// Shared by Scene3 and the room reset: enters the current room and gives back the art, move
    /// input and movement.
    /// </summary>
    void ActivateWill()
    {
        DungeonManager.Instance.currentDungeonRoom.EnterRoom();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
    }

    void ResetWill()
    {
        HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
        HeroMerchant.Instance.ChangeToDungeonMode();
        DungeonManager.Instance.TeleportHeroToLastDoorUsed();
        // Exiting here pairs with the EnterRoom that ActivateWill calls after the fade.
        DungeonManager.Instance.currentDungeonRoom.ExitRoom();
    }

    void Scene4()
    {
        GameManager.Instance.UnpauseGame();
        CameraManager.Instance.RewindPixelatedEffect();
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        // Puts the hidden hero at (0,1000,0), away from the scene, during the transition.
        HeroMerchant.Instance.heroMerchantController.TeleportTo(Vector3.up * 1000);
        HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();

        GUIManager.Instance.FadeBoth(Scene4_1, null, 0.5f, false);
    }

    void Scene4_1()
    {
        PlaylistManager.Instance.PauseAllPlaylists();
        AmbientSoundManager.StopCurrentAmbient();

        GUIManager.Instance.fade.color = Color.black;

        // Scene4_2 runs as the callback of this black fade-in, with 2 passed as its duration.
        GUIManager.Instance.FadeIn(Scene4_2, 2);

        TimeManagerV2.Instance.ChangeToAfternoon();

        // The dungeon is deactivated and then destroyed below. The entrance scene that follows
        // uses only the instantiated prefabs.
        DungeonManager.Instance.gameObject.SetActive(false);

        _dungeonEntranceInstance.gameObject.SetActive(true);
        _greenOldManAgent.gameObject.SetActive(true);

        // Entrance child 1 is the old man's start point, and child 0 is where the intro animation
        // plays again.
        var vec = _dungeonEntranceInstance.transform.GetChild(1).position;
        _greenOldManAgent.transform.position = vec;

        vec = _dungeonEntranceInstance.transform.GetChild(0).position; ;
        _willStartAnimationInstance.transform.position = vec;

        if (DungeonManager.Instance)
        {
            UnityEngine.Object.Destroy(DungeonManager.Instance.gameObject);
        }

        AmbientSoundManager.PlayDungeonEntranceAmbient(true);

        CameraManager.Instance.TeleportCameraToPoint(_willStartAnimationInstance);
    }

    void Scene4_2()
    {
        _willStartAnimationInstance.SetActive(true);
        _SMHandler.RegisterOnExit("Scene5", Scene5);
        _animator.SetTrigger("Scene5");
    }

    void Scene5()
    {
        // Camera bounds become a 2048-unit square from the origin, then the camera pans to the old
        // man, with 3 as the MoveTo duration, and follows him.
        CameraManager.Instance.SetArea(Vector2.zero, Vector2.one * 2048, true);
        CameraManager.Instance.MoveTo(_greenOldManInstance.transform.position, 3);
        CameraManager.Instance.SetFollowTarget(_greenOldManInstance.transform);

        Vector3 vec = _dungeonEntranceInstance.transform.GetChild(1).GetChild(0).position;
        _greenOldManAgent.SendAgentMessage(new MoveToMessage(vec));

        // The checker gets Scene5_1 as its callback and, through Init, the point the old man is
        // walking to.
        PositionChecker positionChecker = TutorialChecker.Create<PositionChecker>(_greenOldManAgent.gameObject, Scene5_1);
        positionChecker.Init(vec);
    }

    void Scene5_1()
    {
        _greenOldManMind.VisitorAnimations.PlayBubbleAnimation(BubbleAnimation.Warning);
        Invoke("Scene5_2", 1);
    }

    void Scene5_2()
    {
        (_greenOldManAgent.Body() as DummyBody).speed *= 2;
        // The body speed is doubled on the line above and the walk animation runs at 1.4 to match.
        // Scene6 runs when he reaches entrance child 1/1.
        _greenOldManInstance.GetComponent<Animator>().speed = 1.4f;

        Vector3 vec = _dungeonEntranceInstance.transform.GetChild(1).GetChild(1).position;
        _greenOldManAgent.SendAgentMessage(new MoveToMessage(vec));
        PositionChecker positionChecker = TutorialChecker.Create<PositionChecker>(_greenOldManAgent.gameObject, Scene6);
        positionChecker.Init(vec);
    }

    /// <summary>
    /// Passes itself as the conversation callback. With _count 1 it shows key ..._6_1 and moves to
    /// 2, then shows ..._6_2 and moves to 3; at 3 it hides the dialog and calls Scene6_1 after 1
    /// second.
    /// </summary>
    void Scene6()
    {
        if (_count >= 3)
        {
            _greenOldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());

            Invoke("Scene6_1", 1);
        }
        else
        {
            string def = Localization.Get("TUTORIAL/GREEN_MAN_SCENE_6_" + _count);

            TutorialUtils.StartConversation(def, _greenOldManMind, Scene6);

            _count++;
        }
    }

    void Scene6_1()
    {
        AmbientSoundManager.StopCurrentAmbient();

        // FadeBoth gets the switch to the dungeon loading panel and EndScene as its two callbacks.
        GUIManager.Instance.FadeBoth(GUIManager.Instance.GoToDungeonLoadingPanel, EndScene, 0.5f, false);
    }

    /// <summary>
    /// Delays the base teardown by 2 seconds through TrulyEndScene. Meanwhile it sets PixelBoy's
    /// width to 2160 and disables it, shows the minimap label and reports the tutorial as finished.
    /// </summary>
    protected override void EndScene()
    {
        base.Invoke("TrulyEndScene", 2f);

        Camera.main.GetComponent<PixelBoy>().w = 2160;
        Camera.main.GetComponent<PixelBoy>().enabled = false;

        HUDManager.Instance.minimap.minimapDetailLabel.alpha = 1;

        MoonlighterAnalytics.TutorialFirstDungeonFinished();
    }

    /// <summary>
    /// Gives Invoke a name to call. Invoking "EndScene" by name would run this override again, not
    /// the base version.
    /// </summary>
    void TrulyEndScene()
    {
        base.EndScene();
    }

    /// <summary>
    /// Each instance is checked with Unity's object test, so instances never created or already
    /// destroyed are skipped. The popup field holds the Animator, so its GameObject is what gets
    /// destroyed.
    /// </summary>
    public override void Dispose()
    {
        if (_popupanimator)
        {
            UnityEngine.Object.Destroy(_popupanimator.gameObject);
        }

        if (_willStartAnimationInstance)
        {
            UnityEngine.Object.Destroy(_willStartAnimationInstance);
        }

        if (_greenOldManInstance)
        {
            UnityEngine.Object.Destroy(_greenOldManInstance);
        }

        if (_dungeonEntranceInstance)
        {
            UnityEngine.Object.Destroy(_dungeonEntranceInstance);
        }
    }

    private void PlayScrollSound()
    {
        // Called once, from Scene2_3.
        MasterAudio.PlaySound("tutorial_scroll");
    }
}
