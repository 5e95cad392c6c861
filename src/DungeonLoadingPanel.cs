/*
 * Shows a loading screen while the game moves into or out of a dungeon, then closes it and places
 * camera and hero. Each Enable variant stops ambient sound, fades every playlist to silence,
 * freezes the hero, shows the animated holder, starts the looping dots label and records
 * destination, culture and floor. When heading into a dungeon, it waits for the dungeon scene and
 * then generates a new, prefab-based or saved dungeon. The panel is closed through
 * GUIManager.DisableCurrentPanel, which runs when the generator reports completion or when a
 * delayed fallback fires. Disable then hands two delegates to FadeBoth: the first sets up room,
 * camera and hero, and the second returns control and clears the loading flag. Disable reads the
 * fields that Enable sets, so an Enable call must come first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine.SceneManagement;
using EvsaLin.Languages.I2;

public class DungeonLoadingPanel : Panel
{
    /// <summary>
    /// Receives the Load and Disappear triggers; every use is null-checked, so the panel also runs
    /// without an Animator.
    /// </summary>
    public Animator animator;
    public GameObject animationHolder;
    public Text text;

    /// <summary>
    /// Floor being loaded. Zero marks the first floor: it resets the run statistics in Enable and
    /// restores full health in Disable.
    /// </summary>
    int _level;
    bool _enabled;
    /// <summary>
    /// True when heading into a dungeon. Disable repositions camera and hero, and re-enables
    /// dungeon features, only in that case.
    /// </summary>
    bool _toDungeon;
    bool _finished;
    ItemMaster.Culture _culture;
    /// <summary>
    /// Set only by DummyEnable. It sends the next Disable down a short plain-fade path that skips
    /// all dungeon and town setup, and that path clears it again.
    /// </summary>
    bool _dummy;

    /// <summary>
    /// The running dots tween. StartTextAnimation replaces it on every loop, and EndTextAnimation
    /// sets it to null.
    /// </summary>
    Tweener textAnim;

    /// <summary>
    /// Passed to both FadeBoth calls in Disable.
    /// </summary>
    public bool showHUDSOnDisable = true;

    /// <summary>
    /// Unity calls this in the editor when the component is added or reset. It assumes the animated
    /// holder is the first child and that the Animator sits on this object.
    /// </summary>
    void Reset()
    {
        animationHolder = transform.GetChild(0).gameObject;
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Shows the loading screen without loading anything. Nothing here schedules a close, so the
    /// screen stays up until Disable is called, and Disable then takes the dummy path.
    /// </summary>
    public void DummyEnable()
    {
        _dummy = true;
        // Stop music
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1.0f);

        // The hero may not exist yet, so movement is frozen only when an instance is present.
        if(HeroMerchant.Instance)
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        animationHolder.SetActive(true);

        StartTextAnimation();

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = false;
        _enabled = true;
        _culture = ItemMaster.Culture.Golem;
        _level = 0;

        _finished = false;



    }      
    
    /// <summary>
    /// Loads a dungeon built from the given prefab. Because _level is 0 here, run statistics are
    /// reset whenever toDungeon is true, and Disable later restores full health.
    /// </summary>
    public void Enable(bool toDungeon, GameObject prefab)
    {
        
        // Stop music
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1.0f);

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        animationHolder.SetActive(true);

        StartTextAnimation();

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _culture = ItemMaster.Culture.Golem;
        _level = 0;

        _finished = false;
        // A DOTween delayed call sets _finished three seconds after Enable.
        DOVirtual.DelayedCall(3.0f, () =>
        {
            _finished = true;
        });

        if (toDungeon)
        {
            HeroStatistics.Instance.ResetDungeonThisRunStatistics();
            // The callback runs only once GameManager reports the dungeon scene as loaded, so
            // generation happens in the new scene.
            StartCoroutine(GameManager.WaitUntilDungeonSceneIsLoaded( delegate ()
            { 
                DungeonGenerator.GenerateDungeonPrefab(prefab);
            }));
        }
    }

    /// <summary>
    /// Loads a freshly generated dungeon of the given culture and floor; isTest is passed straight
    /// through to the generator.
    /// </summary>
    public void Enable(bool toDungeon, ItemMaster.Culture culture, int level = 0, bool isTest = false)
    {
        // Stop music
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1.0f);
        
        if(HeroMerchant.Instance)
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        animationHolder.SetActive(true);

        StartTextAnimation();

        _level = level;

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _finished = false;
        _culture = culture;

        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();

        if (toDungeon)
        {
            // Run statistics are reset only when entering at floor 0, so moving to deeper floors
            // keeps the run's totals.
            if(_level == 0)
                HeroStatistics.Instance.ResetDungeonThisRunStatistics();

            StartCoroutine(GameManager.WaitUntilDungeonSceneIsLoaded(delegate ()
            {
                DungeonGenerator.GenerateDungeon(_culture, _level, isTest);
                // The handler closes the panel once generation reports completion. Disable removes
                // it again, so handlers from earlier loads don't pile up after the panel has
                // closed.
                DungeonGenerator.OnGeneratedDungeon += Generator_OnGeneratedDungeon;
            }));
        }
    }

    /// <summary>
    /// Loads a saved dungeon, taking its floor and culture from info.
    /// </summary>
    public void Enable(bool toDungeon, DungeonSaveInfo info, bool isTest)
    {
        // Stop music
        AmbientSoundManager.StopCurrentAmbient();
        MasterAudio.FadeAllPlaylistsToVolume(0, 1.0f);

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        animationHolder.SetActive(true);
        StartTextAnimation();

        _level = info.floor;

        if (animator != null)
        {
            animator.SetTrigger("Load");
        }

        if(!toDungeon)
        {
            // When leaving, no generator event will fire, so a tagged five-second delayed call
            // closes the panel instead. The final true makes the delay ignore Time.timeScale.
            // Disable kills the call by its id if the panel closes first.
            DOVirtual.DelayedCall(5.0f, GUIManager.Instance.DisableCurrentPanel, true).id = "DungeonLoadingPanel-CheckDisable";
        }

        _toDungeon = toDungeon;
        _enabled = true;
        _finished = false;
        _culture = info.culture;

        HUDManager.Instance.pendantShortcutHUD.DeactiveAdvice();

        if (toDungeon)
        {
            if(_level == 0)
                HeroStatistics.Instance.ResetDungeonThisRunStatistics();

            StartCoroutine(GameManager.WaitUntilDungeonSceneIsLoaded(delegate ()
            {
                DungeonGenerator.GenerateSavedDungeon(info);
                DungeonGenerator.OnGeneratedDungeon += Generator_OnGeneratedDungeon;
            }));

        }

    }

    void Generator_OnGeneratedDungeon()
    {
        GUIManager.Instance.DisableCurrentPanel();
    }

    public override void Disable()
    {
        if(GameManager.Instance.isGamePaused)
            GameManager.Instance.UnpauseGame();

        DungeonGenerator.OnGeneratedDungeon -= Generator_OnGeneratedDungeon;

        // Cancels the fallback close scheduled by the saved-dungeon Enable, so it can't fire after
        // this close.
        DOTween.Kill("DungeonLoadingPanel-CheckDisable");

        if (animator != null)
        {
            animator.SetTrigger("Disappear");
        }

        _enabled = false;

        EndTextAnimation();

        HeroMerchant heroMerchant = HeroMerchant.Instance;

        GameManager gameManager = GameManager.Instance;
        // Read once before fading, so both delegates see the value as it was when Disable began.
        bool isFromEmblem = gameManager.isSceneLoadedFromEmblemPortal;

        // Dummy path: fade out, hide the holder, clear the flag and return before any dungeon or
        // town setup.
        if (_dummy)
        {
            GUIManager.Instance.FadeBoth(delegate ()
            {
                base.Disable();
                animationHolder.SetActive(false);
            },
            null, 0.3f, showHUDSOnDisable);

            _dummy = false;
            return;
        }

        GUIManager.Instance.FadeBoth(delegate ()
        {
            if (_toDungeon)
            {
                CameraManager.Instance.StopFollowingTarget();
                
                // Following stops before the camera is moved to the current room's objective
                // point.
                DungeonRoom dungeonRoom = DungeonManager.Instance.currentDungeonRoom;

                CameraManager.Instance.TeleportCameraToPoint(dungeonRoom.cameraObjective.gameObject, false);
                
                if(!isFromEmblem)
                {
                    dungeonRoom.EnterRoom();

                    // May be null; the ability branch below runs only when both this door and an
                    // equipped ability exist.
                    DungeonLastLevelDoor startDoor = dungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>();

                    if (_level == 0)
                    {
                        heroMerchant.heroMerchantStats.RecoverAllHealth();
                    }

                    // With an ability equipped, the hero is placed 64 units from the start door on
                    // the side given by specialRoomIndex and faced that way, then the ability
                    // fires. For example, a door at (100, 200) with index 0 puts the hero at (100,
                    // 136) facing Front. Any index other than 0 to 3 leaves the hero in place but
                    // still fires the ability.
                    float moveAmount = 64f;

                    if (heroMerchant.heroMerchantController.currentEquipedAbility != null && startDoor != null)
                    {
                        switch (dungeonRoom.specialRoomIndex)
                        {
                            case 0:
                                {
                                    heroMerchant.heroMerchantController.TeleportTo(startDoor.transform.position + Vector3.down * moveAmount);
                                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Front;
                                    break;
                                }
                            case 1:
                                {
                                    heroMerchant.heroMerchantController.TeleportTo(startDoor.transform.position + Vector3.up * moveAmount);
                                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Back;
                                    break;
                                }
                            case 2:
                                {
                                    heroMerchant.heroMerchantController.TeleportTo(startDoor.transform.position + Vector3.right * moveAmount);
                                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Right;
                                    break;
                                }
                            case 3:
                                {
                                    heroMerchant.heroMerchantController.TeleportTo(startDoor.transform.position + Vector3.left * moveAmount);
                                    heroMerchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Left;
                                    break;
                                }
                        }

                        heroMerchant.heroMerchantController.UseAbility();
                    }
                    else
                    {
                        // Without an ability or a start door, the hero is placed at the room's
                        // origin.
                        heroMerchant.heroMerchantController.TeleportTo(dungeonRoom.transform.position);
                    }
                }
                else
                {

                    // Computed before emblemDungeon is cleared below, because pos is read from it.
                    var pos = !isFromEmblem ? DungeonManager.Instance.currentDungeonRoom.transform.position : GameManager.Instance.currentGameSlot.emblemDungeon.portalPosition;

                    // The hero is hidden and input disabled, then moved to the room origin before
                    // EnterRoom and only afterwards to pos, where a dungeon portal is opened.
                    heroMerchant.heroMerchantController.DisableMoveInput();
                    heroMerchant.heroMerchantController.DisableHeroMerchantArt();
                    heroMerchant.heroMerchantController.TeleportTo(DungeonManager.Instance.currentDungeonRoom.transform.position);
                    dungeonRoom.EnterRoom();
                    heroMerchant.heroMerchantController.TeleportTo(pos);
                    GameManager.Instance.currentGameSlot.emblemDungeon = null;
                    GameManager.Instance.OpenPortalInDungeon(pos);

                    if (dungeonRoom is DungeonBossRoom)
                    {
                        (dungeonRoom as DungeonBossRoom).CameraFollowPlayer();
                    }

                    var emblemPortal = FindObjectOfType<EmblemPortal>();
                    emblemPortal.spawnWill = true;
                }


                GUIManager.Instance.canOpenPause = true;

                // Panels stay locked while an UnlockUtilityCampGenerator exists in the scene.
                if(!FindObjectOfType<UnlockUtilityCampGenerator>())
                {
                    GUIManager.Instance.canOpenPanels = true;
                }
            }

            animationHolder.SetActive(false);
            base.Disable();


        },
        delegate ()
        {

            // Second delegate: returns control to the player and announces the floor.
            if (_toDungeon)
            {
                heroMerchant.canUsePendant = true;
                
                GUIManager.Instance.ShowDungeonWelcomeScroll(_culture, _level);

                // Movement is restored only when GameManager holds no dungeon portal.
                if (GameManager.Instance._dungeonPortal == null)
                {
                    HeroMerchant.Instance.heroMerchantController.AllowMovement();
                    HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                }
                // Forward-looking camera following is switched on only for dungeons of Unknown
                // culture.
                if (DungeonManager.Instance.culture == ItemMaster.Culture.Unknown)
                    CameraManager.Instance.followForwardPlayer = true;

                DungeonManager.Instance.OnGeneratedDungeon();
                MoonlighterAnalytics.GoToDungeonLogEvent();

                HUDManager.Instance.pendantShortcutHUD.ActiveAdvice();
            }
            else if (gameManager.currentGameSlot.emblemDungeon != null && gameManager.currentGameSlot.emblemDungeon.culture != ItemMaster.Culture.Unknown)
            {
                // Back in town with a stored emblem dungeon of known culture, a town portal opens
                // at the object named EmblemPortalPosition, and the portal's trigger is unblocked.
                gameManager.OpenPortalInTown(GameObject.Find("EmblemPortalPosition").transform.position);
                FindObjectOfType<EmblemPortal>().GetComponentInChildren<ActionTrigger>().UnblockInteraction();
            }

            // When the town was loaded from the main menu, pause and panel access are left
            // unchanged here.
            if (!GameManager.Instance.isTownLoadedFromMainmenu)
            {
                GUIManager.Instance.canOpenPause = true;
                GUIManager.Instance.canOpenPanels = true;

            }

            // Marks loading as over, after every other step of the close.
            GameManager.Instance.NotLoadingScene = true;

        },
        .8f, showHUDSOnDisable);
    }


    /// <summary>
    /// Tweens a string from empty to three dots over two seconds and appends it to the localized
    /// loading label on each update. OnComplete calls this method again, which pauses the old tween
    /// and starts a new one, so the dots cycle until EndTextAnimation runs.
    /// </summary>
    void StartTextAnimation()
    {

        if (textAnim != null)
        {
            textAnim.Pause();
        }

        string s = string.Empty;
        textAnim = DOTween.To(() => s,
                                  (value) => {
                                                s = value;
                                                text.text = Localization.Get("GUI/LOADING_PANEL") + s;
                                            },
                                  "...",
                                  2).OnComplete(StartTextAnimation);

    }

    /// <summary>
    /// A paused tween never completes, so pausing ends the OnComplete restart loop.
    /// </summary>
    void EndTextAnimation()
    {
        if (textAnim != null)
        {
            textAnim.Pause();
        }

        textAnim = null;
    }
}
