/*
 * Runs the town's scripted cutscenes by chaining DOTween delayed calls, GUI fade callbacks, camera
 * moves and agent movement callbacks, so each step starts the next. After a boss falls, one chain
 * brings the hero to the last dungeon door or the village, has Zenon walk in and talk, shows a
 * newly built dungeon door, and finally records the boss in the save's culturesDefeated bitmask.
 * Other chains have a worker walk to the shop or a staff building, play build effects, and return.
 * Most chains block hero input, panel changes and citizen interaction at the start and restore
 * them in their last callback. Fields such as controller, upgradePath, unlock and
 * currentWorkerPath carry state between these steps.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TownCinematics : MonoBehaviour
{
    /// <summary>
    /// Start replaces whatever is assigned here with the citizen whose Animator uses the same
    /// controller as the cutscene Zenon; the boss unlock chain hides this object while the cutscene
    /// copy plays and shows it again at the end.
    /// </summary>
    public GameObject worldGranpaZenon;
    public ActionTrigger townboardTrigger;

    [Header("Unlock boss")] public VisitorAnimations unlockBossZenonAnimations;
    public WorldDungeonDoor lastLevelDungeonDoor;
    public Transform unlockBossGranpaBegin;
    public Transform unlockBossGranpaEnd;
    /// <summary>
    /// Spot the hero walks to so that Zenon can talk to them in front of the door.
    /// </summary>
    public Transform willSpot;
    public DummyMind unlockBossZenonMind;
    public ParticleSystem newDungeonParticles;
    /// <summary>
    /// willOffsetDoor and willOffsetDoor2 are offsets from the last dungeon door; in this class
    /// they only set the ends of the gizmo line.
    /// </summary>
    public Vector2 willOffsetDoor;
    public Vector2 willOffsetDoor2;

    [Header("shopUpgrade")] public Transform ShopAnimationOuterPoint;
    public Transform ShopAnimationShopCameraPoint;
    public Transform ShopAnimationShopPoint;

    public ParticleSystem shopCraftParticles;
    public ParticleSystem shopShinyParticles;
    public DummyMind workerMind;
    public ActionTrigger workerTrigger;
    public WorkerCinematicActionable worker;
    public List<Vector2> updgradeShopPath;
    [FormerlySerializedAs("updgradeBlacksmithPath")] public List<Vector2> upgradeBlacksmithPath;
    [FormerlySerializedAs("updgradeWitchPath")] public List<Vector2> upgradeWitchPath;
    [FormerlySerializedAs("updgradeHawkerPath")] public List<Vector2> upgradeHawkerPath;
    [FormerlySerializedAs("updgradeBankerPath")] public List<Vector2> upgradeBankerPath;
    [FormerlySerializedAs("updgradeRivalPath")] public List<Vector2> upgradeRivalPath;
    /// <summary>
    /// Path chosen by PlayUnlockCharacterAnimation for the staff type; the worker walks it forwards
    /// and then backwards.
    /// </summary>
    private List<Vector2> upgradePath;

    public AgentSystem agentSystem;

    /// <summary>
    /// Set in UnlockBossEndDialog and read by UnlockBossEndAnimation, so the end animation relies
    /// on the dialog step running first. PlayBossDoorUnlockAnimation uses its own local variable of
    /// the same name.
    /// </summary>
    private HeroMerchantController controller;
    /// <summary>
    /// Set only by PrepareEndGameAnimation; PlayEndGameAnimation uses it.
    /// </summary>
    private EndGameCinematic cinematic;

    /// <summary>
    /// Target of the character unlock cutscene: the camera moves to it and the effects are placed
    /// above it.
    /// </summary>
    private Transform unlock;
    /// <summary>
    /// Index of the next path point the worker walks to. It counts up on the way out and down on
    /// the way back.
    /// </summary>
    private int currentWorkerPath;
    private bool unlockWithPathFinding = true;

    private void OnDrawGizmos()
    {
        // Draws the editor line between the two offsets from the last dungeon door.
        Gizmos.DrawLine(lastLevelDungeonDoor.transform.position + (Vector3) willOffsetDoor,
            lastLevelDungeonDoor.transform.position + (Vector3) willOffsetDoor2);

        // Each path is drawn as a polyline joining consecutive points, so a path with zero or one
        // point draws nothing.
        for (int i = 0; i < updgradeShopPath.Count - 1; i++)
        {
            Gizmos.DrawLine(updgradeShopPath[i], updgradeShopPath[i + 1]);
        }

        for (int i = 0; i < upgradeBlacksmithPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeBlacksmithPath[i], upgradeBlacksmithPath[i + 1]);
        }

        for (int i = 0; i < upgradeWitchPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeWitchPath[i], upgradeWitchPath[i + 1]);
        }

        for (int i = 0; i < upgradeHawkerPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeHawkerPath[i], upgradeHawkerPath[i + 1]);
        }

        for (int i = 0; i < upgradeBankerPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeBankerPath[i], upgradeBankerPath[i + 1]);
        }

        for (int i = 0; i < upgradeRivalPath.Count - 1; i++)
        {
            Gizmos.DrawLine(upgradeRivalPath[i], upgradeRivalPath[i + 1]);
        }
    }

    void Start()
    {
        //Ensure to activate gameobject to make sure agent component is isntantiated
        workerMind.gameObject.SetActive(true);
        // The worker's agent is set up while its object is active, then hidden until a cutscene
        // needs it.
        DummyAgent a = workerMind.GetComponent(typeof(Agent)) as DummyAgent;
        a.Init(agentSystem, null, null);
        (a.Body() as DummyBody).speed = 45;
        workerMind.gameObject.SetActive(false);

        // Save the granpa npc
        Animator animator = unlockBossZenonMind.GetComponent<Animator>();
        // Looks for the world Zenon among the citizen generator's children by comparing Animator
        // controllers; if several match, the last one wins.
        Animator[] arr = FindObjectOfType<CitizenGenerator>().GetComponentsInChildren<Animator>();

        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i].runtimeAnimatorController == animator.runtimeAnimatorController)
            {
                worldGranpaZenon = arr[i].gameObject;
            }
        }
    }

    public void UpdateLastDungeonDoorAnimation()
    {
        // Restores the door's look from the save: one trigger per boss bit already set, then the
        // portal opens if the mask is complete.
        var saveFile = GameManager.Instance.currentGameSlot;

        int pow0 = 1;
        int cultureDefeated = saveFile.culturesDefeated;

        // Each culture owns bit 2^(enum value); for example, a culture whose value is 3 has the
        // mask 8, and (culturesDefeated & 8) > 0 means that boss is down.
        int pow1 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Golem);
        int pow2 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Forest);
        int pow3 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Desert);
        int pow4 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Tech);

        if ((cultureDefeated & pow1) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("GolemBossDefeated");
        }

        if ((cultureDefeated & pow2) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("ForestBossDefeated");
        }

        if ((cultureDefeated & pow3) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("DesertBossDefeated");
        }

        if ((cultureDefeated & pow4) > 0)
        {
            lastLevelDungeonDoor.portalAnimator.SetTrigger("TechBossDefeated");
        }

        cultureDefeated = saveFile.culturesDefeated;

        float totalCultureDefeated = pow0 + pow1 + pow3 + pow2 + pow4; // don't change the order
        // Only an exact match opens the portal: every one of the five bits must be set and no
        // other bit. The int is compared with the float sum.
        if (cultureDefeated == totalCultureDefeated)
        {
            // Opening the portal also turns on the door's ActionTrigger and BoxCollider2D so the
            // player can use it.
            lastLevelDungeonDoor.OpennedPortal();

            lastLevelDungeonDoor.GetComponent<ActionTrigger>().enabled = true;
            lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = true;
        }

        // Other dungeon doors update their own state from the same bitmask.
        UpdateDoorsByCultureDefeated();

    }

    public void UpdateDoorsByCultureDefeated()
    {
        // Asks every WorldDungeonDoor in the scene to update itself from the save's
        // culturesDefeated.
        WorldDungeonDoor[] all = FindObjectsOfType<WorldDungeonDoor>();
        foreach (WorldDungeonDoor wdd in all)
        {
            wdd.UpdateByCulturesDefeated();
        }
    }

    #region Unlock Dungeon

    /// <summary>
    /// Starts the boss unlock chain. Developer as bossDefeatedCulture takes the village path: after
    /// 0.8 s, a dead Will with a village zone present fades out, travels to the village, and
    /// TeleportGranpaToSpot runs on the next fade-in; otherwise Zenon's scene starts where the hero
    /// is. Any other culture takes the hero to the last dungeon door.
    /// </summary>
    public void PlayBossDoorUnlockAnimation(bool isWillDead = false)
    {
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.PreventPanelChange();

        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

        if (GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Developer)
        {
            DOVirtual.DelayedCall(
                0.8f, delegate
                {
                    TravelToVillageZone goToVillageZone = FindObjectOfType<TravelToVillageZone>();

                    if (isWillDead && goToVillageZone != null)
                    {
                        GUIManager.Instance.canOpenPanels = false;
                        GUIManager.Instance.canOpenPause = false;
                        GUIManager.Instance.FadeOut(
                            delegate
                            {
                                goToVillageZone.GoToVillage(true);
                                GUIManager.Instance.OnFadeIn += TeleportGranpaToSpot;
                            },
                            0.5f);
                    }
                    else
                    {
                        TeleportGranpaToSpot();
                    }
                });
        }
        else
        {
            // Without a TravelToDungeonZone in the scene, this branch schedules nothing.
            var zone = FindObjectOfType<TravelToDungeonZone>();
            if (zone != null)
            {
                CameraManager.Instance.SetDungeonEntrancesArea(); //we going to the dungeons
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;

                    var controller = HeroMerchant.Instance.heroMerchantController;
                    controller.EnableHeroMerchantArt(true);
                    HeroMerchant.Instance.heroMerchantStats.RecoverAllHealth();
                    HeroMerchant.Instance.ChangeToDungeonMode();
                    // The hero appears 600 units below the door and walks up to 100 units below it
                    // in 1.5 s.
                    controller.TeleportTo(lastLevelDungeonDoor.transform.position + new Vector3(0, -600, 0));
                    controller.SetDirection(HeroMerchantController.Direction.Back);
                    controller.MoveAutomaticallyToPoint(lastLevelDungeonDoor.transform.position + new Vector3(0, -100, 0),
                        1.5f, useAnimation:true, timeIndependent:false);
                    // After 0.1 s the camera follows the door, and after 3 s the door's unlock
                    // animation continues.
                    DOVirtual.DelayedCall(0.1f, delegate
                    {
                        CameraManager.Instance.SetFollowTarget(lastLevelDungeonDoor.transform);
                    });

                    DOVirtual.DelayedCall(3f, delegate
                    {
                        ContinueUnlockAnimationInDungeonEntrance();
                    });

            }
        }
    }
    /// <summary>
    /// Plays the door's unlock animation with the hero facing it and input off, waits, then fades
    /// out to the village. GoToVillage runs while the screen is black, and TeleportGranpaToSpot
    /// runs on the following fade-in.
    /// </summary>
    private void ContinueUnlockAnimationInDungeonEntrance()
    {
        int pow0 = 1;
        int pow1 = (int)Mathf.Pow(2, 1);
        int pow2 = (int)Mathf.Pow(2, 2);
        int pow3 = (int)Mathf.Pow(2, 3);
        int pow4 = (int)Mathf.Pow(2, 4);
        var controller = HeroMerchant.Instance.heroMerchantController;
        controller.SetDirection(HeroMerchantController.Direction.Back);
        controller.ForbidMovement();
        controller.DisableMoveInput();
        PlayLastDungeonDoorUnlockAnimation();

        // The final portal opening takes longer, so the scene waits 15 s instead of 6.
        // culturesDefeated is not yet updated here, so this boss's bit is added before comparing.
        float time = 6;
        // Example: culturesDefeated 15 (bits 0 to 3) with the boss bit 16 gives 31, which equals
        // 1+2+8+4+16, so the wait is 15 s.
        if ((GameManager.Instance.currentGameSlot.culturesDefeated |
             (int)Mathf.Pow(2, (int)GameManager.Instance.bossDefeatedCulture)) == pow0 + pow1 + pow3 + pow2 + pow4)
        {
            time = 15;
        }
        DOVirtual.DelayedCall(time, delegate
        {
            TravelToVillageZone goToVillageZone = FindObjectOfType<TravelToVillageZone>();
            if (goToVillageZone != null)
            {
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;
                // The handler is subscribed before the fade starts so that it catches the fade-in
                // after GoToVillage.
                GUIManager.Instance.OnFadeIn += TeleportGranpaToSpot;
                GUIManager.Instance.FadeOut(delegate
                {
                    goToVillageZone.GoToVillage(true);
                    controller.EnableHeroMerchantArt(true);
                }, 0.5f);
            }
        });
    }

    /// <summary>
    /// Runs once per subscription because it removes itself from OnFadeIn first. It hides the world
    /// Zenon, locks hero movement, input, attacks and panels, and places the cutscene Zenon at the
    /// start point with a fresh agent moving at speed 50.
    /// </summary>
    private void TeleportGranpaToSpot()
    {
        GUIManager.Instance.OnFadeIn -= TeleportGranpaToSpot;
        worldGranpaZenon.SetActive(false);

        var controller = HeroMerchant.Instance.heroMerchantController;
        controller.ForbidMovement();
        controller.DisableMoveInput();
        controller.ForbidAttack();
        GUIManager.Instance.PreventPanelChange();

        GUIManager.Instance.OnFadeIn -= TeleportGranpaToSpot;

        // show granpa animation
        unlockBossZenonAnimations.transform.position = unlockBossGranpaBegin.position;
        unlockBossZenonAnimations.gameObject.SetActive(true);

        // setup the granpa agent & mind/dialog
        DummyAgent a = unlockBossZenonMind.GetComponent(typeof(Agent)) as DummyAgent;
        a.Init(agentSystem, null, null);
        unlockBossZenonMind.Init(a);
        (a.Body() as DummyBody).speed = 50;

        DOVirtual.DelayedCall(0.1f, delegate
        {
            string[] zenonDialogs = new string[]
            {
                "ZENON_TALK_POSTTUT", "ZENON_TALK_GOLEM", "ZENON_TALK_FOREST", "ZENON_TALK_DESERT", "ZENON_TALK_TECH"
            };
            // The defeated culture's enum value picks the dialog key, so it must be 0 to 4 to
            // index the five entries.
            int currentDialog = (int) GameManager.Instance.bossDefeatedCulture;

            controller.MoveAutomaticallyToPoint(willSpot.position, 2);
            Vector2 dir = willSpot.position - HeroMerchant.Instance.transform.position;
            // The hero faces Front when the spot is mostly above or below them, and Left
            // otherwise.
            if (Mathf.Abs(dir.y) > Mathf.Abs(dir.x))
            {
                controller.SetDirection(HeroMerchantController.Direction.Front);
            }
            else
            {
                controller.SetDirection(HeroMerchantController.Direction.Left);
            }

            TutorialUtils.SetAgentLookAtDirection(Vector3.right, unlockBossZenonMind);
            TutorialUtils.MoveAgentToNoPathfinding(unlockBossGranpaEnd.position, unlockBossZenonMind,
                delegate
                {
                    controller.SetDirection(HeroMerchantController.Direction.Left);

                    //  this is to bubble dialog
                    string dialogueToUse = "CITIZENS/" + zenonDialogs[currentDialog];

                    string blackKey = dialogueToUse + "_BLACK"
                                                    + (GameManager.Instance.currentGameSlot.townboardSaveInfo
                                                        .blacksmithUnlocked
                                                        ? "YES"
                                                        : "NO");

                    string conversation = Localization.Get(dialogueToUse);
                    if (String.IsNullOrEmpty(conversation))
                    {
                        conversation = Localization.Get(blackKey);
                        Debug.Log("No key found. Trying with " + blackKey);
                    }

                    string witchKey = dialogueToUse + "_WITCH"
                                                    + (GameManager.Instance.currentGameSlot.townboardSaveInfo
                                                        .witchUnlocked
                                                        ? "YES"
                                                        : "NO");
                    if (String.IsNullOrEmpty(conversation))
                    {
                        conversation = Localization.Get(witchKey);
                        Debug.Log("No key found. Trying with " + witchKey);
                    }

                    string rivalKey = dialogueToUse + "_RETAIL"
                                                    + (GameManager.Instance.currentGameSlot.townboardSaveInfo
                                                        .rivalUnlocked
                                                        ? "YES"
                                                        : "NO");
                    if (String.IsNullOrEmpty(conversation))
                    {
                        conversation = Localization.Get(rivalKey);
                        Debug.Log("No key found. Trying with " + rivalKey);
                    }

                    // The dialog ends in UnlockBossEndDialog, which goes on with the chain.
                    TutorialUtils.StartConversation(conversation, unlockBossZenonMind, UnlockBossEndDialog);
                });
        });
    }

    /// <summary>
    /// Hides the speech bubble and walks Zenon back to the start, then picks an ending. Outside
    /// demo mode, a culture other than Developer and below Tech shows the next dungeon door being
    /// built. Demo mode ends the cutscene and returns to the main menu. Other non-Developer
    /// cultures end at once. Developer pans the camera to the town board first.
    /// </summary>
    private void UnlockBossEndDialog()
    {
        unlockBossZenonMind.Owner.SendAgentMessage(new HideTextDialogMessage());
        unlockBossZenonAnimations.LookTo(unlockBossZenonMind.transform.position + Vector3.right * -3);

        controller = HeroMerchant.Instance.heroMerchantController;

        //Granpa return to next points
        TutorialUtils.MoveAgentToNoPathfinding(unlockBossGranpaBegin.position, unlockBossZenonMind,
            delegate
            {
                unlockBossZenonMind.transform.position = unlockBossGranpaBegin.position;
                bool demoEnabled = Constants.GetBool("demoModeEnabled");
                if (!demoEnabled && GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer &&
                    GameManager.Instance.bossDefeatedCulture < ItemMaster.Culture.Tech)
                {
                    Vector2 doorPosition = Vector2.zero;
                    var all = FindObjectsOfType<WorldDungeonDoor>();

                    for (var i = 0; i < all.Length; i++)
                    {
                        // The new door is the one whose dungeonType equals the defeated culture
                        // plus one. If none matches, doorPosition stays at zero; if several match,
                        // the last one wins.
                        if ((int) all[i].dungeonType == (int) GameManager.Instance.bossDefeatedCulture + 1)
                        {
                            doorPosition = all[i].transform.position;
                        }
                    }
                    GUIManager.Instance.FadeOut(delegate
                    {
                        CameraManager.Instance.SetDungeonEntrancesArea();
                        CameraManager.Instance.StopFollowingTarget();
                        // The camera jumps while the screen is black, so the cut is hidden.
                        CameraManager.Instance.TeleportCameraToPoint(doorPosition, moveCharacterToOrigin: false);

                        workerMind.gameObject.SetActive(true);
                        // The worker starts 80 units below the door and walks to 30 units below it
                        // before the build effects play.
                        workerMind.transform.position = doorPosition - Vector2.up * 80;
                        GUIManager.Instance.FadeIn(delegate
                            {
                                TutorialUtils.MoveAgentToNoPathfinding(doorPosition - Vector2.up * 30, workerMind,
                                    () =>
                                    {
                                        TutorialUtils.SetAgentLookAtDirection(Vector3.up, workerMind);
                                        newDungeonParticles.transform.position = doorPosition;
                                        newDungeonParticles.Play();
                                        PlayBuildSound();
                                        // The doors refresh during the effects, so the newly
                                        // opened door appears as the particles play.
                                        UpdateDoorsByCultureDefeated();
                                        DOVirtual.DelayedCall(0.5f, () =>
                                        {
                                            StopBuildSound();
                                            // Each DelayedCall in this chain passes true for
                                            // DOTween's ignoreTimeScale, so the timings hold even
                                            // while the time scale is changed.
                                            DOVirtual.DelayedCall(1.5f, () =>
                                            {
                                                GUIManager.Instance.FadeOut(() =>
                                                {
                                                    unlockBossZenonAnimations.gameObject.SetActive(false);
                                                    workerMind.gameObject.SetActive(false);

                                                    CameraManager.Instance.SetTownArea();
                                                    CameraManager.Instance.SetFollowTarget(HeroMerchant.Instance
                                                        .transform);
                                                    CameraManager.Instance.TeleportCameraToPoint(
                                                        HeroMerchant.Instance.transform.position,
                                                        moveCharacterToOrigin: true);
                                                    GUIManager.Instance.FadeIn(() =>
                                                        {
                                                            UnlockBossEndAnimation();
                                                        }, 0.5f,
                                                        activeHUD: true);
                                                }, 0.5f);
                                            }, true);
                                        }, true);
                                    });
                            }, 0.5f, true);
                    }, 0.5f);
                }
                else if (demoEnabled)
                {
                    UnlockBossEndAnimation();
                    GameManager.Instance.ReturnToMainMenu();
                }
                else if(GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer)
                {
                    UnlockBossEndAnimation();
                }
                else
                {
                    CameraManager.Instance.StopFollowingTarget();
                    unlockBossZenonAnimations.gameObject.SetActive(false);
                    // The camera pans for 2 s to the town board; the board refreshes, and 2 s
                    // later the end animation runs.
                    CameraManager.Instance.MoveTo(FindObjectOfType<TownBoardInteractive>().transform.position,2,false,false)
                        .OnComplete(()=>
                        {
                            TownBoardInteractive townBoardInteractive =
                                FindObjectOfType<TownBoardInteractive>();
                            if (townBoardInteractive)
                            {
                                townBoardInteractive.RefreshHasToSeeSomething();                                
                            }

                            DOVirtual.DelayedCall(2, () =>
                            {
                                CameraManager.Instance.SetFollowTarget(null);
                                    UnlockBossEndAnimation();
                            }, true);
                        });
                }
            });
    }

    /// <summary>
    /// Final step of every boss unlock ending. It shows the world Zenon again, gives back control
    /// and panels, and sets the defeated culture's bit in the save. For example, culturesDefeated 3
    /// with a culture whose value is 2 becomes 7.
    /// </summary>
    private void UnlockBossEndAnimation()
    {
        worldGranpaZenon.SetActive(true);
        UpdateDoorsByCultureDefeated();

        unlockBossZenonAnimations.gameObject.SetActive(false);
        controller.AllowMovement();
        controller.EnableMoveInput();
        controller.AllowAttack();
        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.canOpenPause = true;

        TownBoardInteractive townBoardInteractive = FindObjectOfType<TownBoardInteractive>();
        if ((bool) townBoardInteractive)
        {
            townBoardInteractive.RefreshHasToSeeSomething();
        }

        if (GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer)
        {
            var unlockedCulture = GameManager.Instance.bossDefeatedCulture;
            var save = GameManager.Instance.currentGameSlot;
            save.culturesDefeated =
                save.culturesDefeated | (int) Mathf.Pow(2, (int) unlockedCulture);
        }

        // Resetting to Developer means a second call records no bit, and a later
        // PlayBossDoorUnlockAnimation takes the village branch.
        GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Developer;
    }

    /// <summary>
    /// Plays only the door animation for the boss just beaten; Developer does nothing. The save is
    /// not changed here.
    /// </summary>
    public void PlayLastDungeonDoorUnlockAnimation()
    {
        var saveFile = GameManager.Instance.currentGameSlot;
        var culture = GameManager.Instance.bossDefeatedCulture;

        if (culture != ItemMaster.Culture.Developer)
        {
            int pow0 = 1;
            int pow1 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Golem);
            int pow2 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Forest);
            int pow3 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Desert);
            int pow4 = (int) Mathf.Pow(2, (int) ItemMaster.Culture.Tech);

            switch (culture)
            {
                case ItemMaster.Culture.Golem:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("GolemUnlockAnimation", 1f);
                    break;
                case ItemMaster.Culture.Forest:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("ForestUnlockAnimation", 1f);
                    break;
                case ItemMaster.Culture.Desert:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("DesertUnlockAnimation", 1f);
                    break;
                case ItemMaster.Culture.Tech:
                    lastLevelDungeonDoor.portalAnimator.SetFloat("TechUnlockAnimation", 1f);
                    break;
            }

            // The current boss's bit is added to the saved mask because the save only records it
            // in UnlockBossEndAnimation.
            int newCultureDefeated = saveFile.culturesDefeated | (int) Mathf.Pow(2, (int) culture);

            float totalCultureDefeated = pow0 + pow1 + pow3 + pow2 + pow4; // don't change the order
            // When this boss completes the mask, the portal opens 2 s later and its trigger and
            // collider are turned on.
            if (newCultureDefeated == totalCultureDefeated)
            {
                DOVirtual.DelayedCall(
                    2f, delegate
                    {
                        lastLevelDungeonDoor.OpenPortal();

                        lastLevelDungeonDoor.GetComponent<ActionTrigger>().enabled = true;
                        lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = true;
                    });
            }
        }
    }

    #endregion

    /// <summary>
    /// Editor context-menu entry: fades out, builds the end-game cinematic while the screen is
    /// black, then plays it with Unknown after the fade back, using 3 as the fade duration
    /// argument.
    /// </summary>
    [ContextMenu("Play tha thing!!!")]
    public void FakeEndGame()
    {
        GUIManager.Instance.FadeBoth(
            () =>
            {
                PrepareEndGameAnimation();
            },
            () => { PlayEndGameAnimation(ItemMaster.Culture.Unknown); },
            3,
            true);
    }

    /// <summary>
    /// Loads the cinematic prefab from Resources and passes it this scene's agent system and last
    /// door; PlayEndGameAnimation needs this to run first.
    /// </summary>
    public void PrepareEndGameAnimation()
    {
        GameObject go = Instantiate(Resources.Load("Cinematics/EndGameAnimation")) as GameObject;
        cinematic = go.GetComponent<EndGameCinematic>();
        cinematic.agentSystem = agentSystem;
        cinematic.lastLevelDungeonDoor = lastLevelDungeonDoor;
        cinematic.PrepareEndGameAnimation();
    }

    public void PlayEndGameAnimation(ItemMaster.Culture culture)
    {
        // Only Unknown is forwarded to the cinematic; any other culture does nothing here.
        if (culture == ItemMaster.Culture.Unknown)
        {
            cinematic.PlayEndGameAnimation(culture);
        }
    }

    [ContextMenu("ShopAnimation")]
    public void PlayShopUpgradeAnimation()
    {
        // Citizens, the town board and the village entrance are blocked so nothing else can start
        // during the cutscene.
        foreach (Citizen c in FindObjectsOfType<Citizen>())
        {
            c.ActionTrigger.BlockInteraction();
        }

        townboardTrigger.DeactivateWithCollider();
        GUIManager.Instance.DisableCurrentPanel();
        var heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        heroMerchantController.ForbidMovement();
        heroMerchantController.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();
        ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();

        // Camera arrival starts the chain: OnCameraArrivedToShop, then OnWorkerArrivedShop.
        CameraManager.Instance.MoveCamera(ShopAnimationShopCameraPoint, OnCameraArrivedToShop);
    }

    /// <summary>
    /// The worker appears at the outer point and walks to the shop after 0.5 s.
    /// </summary>
    private void OnCameraArrivedToShop()
    {
        workerMind.gameObject.SetActive(true);

        workerMind.transform.position = ShopAnimationOuterPoint.position;

        DOVirtual.DelayedCall(0.5f, delegate
        {
            TutorialUtils.MoveAgentToNoPathfinding(ShopAnimationShopPoint.position, workerMind, OnWorkerArrivedShop);
        });
    }

    /// <summary>
    /// During a fade-out the build sound plays for 3 s, then the shiny particles play and the
    /// screen fades back in. 2 s later control returns and the worker becomes interactable.
    /// </summary>
    private void OnWorkerArrivedShop()
    {
        shopCraftParticles.transform.position = ShopAnimationShopCameraPoint.position;
        shopShinyParticles.transform.position = ShopAnimationShopCameraPoint.position;
        GUIManager.Instance.FadeOut(
            () =>
            {
                PlayBuildSound();

                DOVirtual.DelayedCall(3, delegate
                {
                    workerMind.gameObject.SetActive(true);
                    TutorialUtils.SetAgentLookAtDirection(Vector3.down, workerMind);
                    shopShinyParticles.Play();
                    StopBuildSound();
                    GUIManager.Instance.FadeIn(() =>
                    {
                        shopShinyParticles.Stop();
                        //we finish the animation
                        DOVirtual.DelayedCall(2, () =>
                        {
                            HeroMerchantController heroMerchantController =
                                HeroMerchant.Instance.heroMerchantController;
                            heroMerchantController.AllowMovement();
                            heroMerchantController.EnableMoveInput();
                            townboardTrigger.ActivateWithCollider();
                            GUIManager.Instance.AllowPanelChange();
                            CameraManager.Instance.SetTownArea();
                            CameraManager.Instance.SetFollowTarget(null);
                            worker.isActive = true;
                            // The village entrance stays off here; OnWorkerReturned turns it back
                            // on after the worker talks and leaves.
                            ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
                            workerTrigger.ActivateWithCollider();
                            foreach (Citizen c in FindObjectsOfType<Citizen>())
                            {
                                c.ActionTrigger.UnblockInteraction();
                            }
                        }, true);
                    }, 0.5f, true);
                }, true);
            }, 0.5f);
    }

    /// <summary>
    /// Called when the hero talks to the worker after the shop upgrade. The dialog key uses the
    /// shop level plus one; for example, level 2 reads "GUI/SHOP_EVOLUTION_WOKER_VERSION_3".
    /// </summary>
    public void OnWorkerInteract()
    {
        worker.isActive = false;

        HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        heroMerchantController.ForbidMovement();
        heroMerchantController.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();

        string conversation =
            Localization.Get("GUI/SHOP_EVOLUTION_WOKER_VERSION_" +
                         (GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel() + 1));

        workerTrigger.DeactivateWithCollider();
        TutorialUtils.StartConversation(conversation, workerMind, OnWorkerFinishedDialog);

        ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
    }

    /// <summary>
    /// After the dialog the worker walks back to the outer point, and OnWorkerReturned restores
    /// control.
    /// </summary>
    public void OnWorkerFinishedDialog()
    {
        workerMind.Owner.SendAgentMessage(new HideTextDialogMessage());

        TutorialUtils.MoveAgentToNoPathfinding(ShopAnimationOuterPoint.position, workerMind, OnWorkerReturned);
    }

    /// <summary>
    /// Hides the worker, gives back hero control and panels, turns the village entrance back on and
    /// resets town music volumes.
    /// </summary>
    public void OnWorkerReturned()
    {
        workerTrigger.ActivateWithCollider();

        worker.gameObject.SetActive(false);

        HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        heroMerchantController.AllowMovement();
        heroMerchantController.EnableMoveInput();
        GUIManager.Instance.AllowPanelChange();
        ShopManager.Instance.villageEntranceDoor.ActivateWithCollider();
        FadeAllTownMusic();
    }

    private void FadeAllTownMusic()
    {
        PlaylistManager.Instance.TownResetVolumes();
    }

    /// <summary>
    /// Starts the staff unlock cutscene: it blocks interaction, picks the worker path for the staff
    /// type, and moves the camera to upgradeObject. Types not listed in the switch keep the
    /// previous upgradePath.
    /// </summary>
    public void PlayUnlockCharacterAnimation(GameObject upgradeObject, bool _unlockWithPathFinding = true,
        TownBoardStaffPanel.TownBoardStaffEntry.Type type = TownBoardStaffPanel.TownBoardStaffEntry.Type.Blacksmith)
    {
        townboardTrigger.DeactivateWithCollider();
        foreach (Citizen c in FindObjectsOfType<Citizen>())
        {
            c.ActionTrigger.BlockInteraction();
        }

        unlockWithPathFinding = _unlockWithPathFinding;
        unlock = upgradeObject.transform;
        GUIManager.Instance.DisableCurrentPanel();
        var heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        heroMerchantController.ForbidMovement();
        heroMerchantController.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();
        switch (type)
        {
            case TownBoardStaffPanel.TownBoardStaffEntry.Type.Blacksmith:
                upgradePath = upgradeBlacksmithPath;
                break;

            case TownBoardStaffPanel.TownBoardStaffEntry.Type.Witch:
                upgradePath = upgradeWitchPath;
                break;

            case TownBoardStaffPanel.TownBoardStaffEntry.Type.Rival:
                upgradePath = upgradeRivalPath;
                break;

            case TownBoardStaffPanel.TownBoardStaffEntry.Type.Banker:
                upgradePath = upgradeBankerPath;
                break;

            case TownBoardStaffPanel.TownBoardStaffEntry.Type.Hawker:
                upgradePath = upgradeHawkerPath;
                break;
        }

        ShopManager.Instance.villageEntranceDoor.DeactivateWithCollider();
        CameraManager.Instance.MoveCamera(unlock, OnCameraArrivedToUnlock);
    }

    /// <summary>
    /// The worker is placed on the path's first point, so the path needs at least one point;
    /// walking starts from index 1.
    /// </summary>
    private void OnCameraArrivedToUnlock()
    {
        workerMind.gameObject.SetActive(true);

        workerMind.transform.position = upgradePath[0];
        currentWorkerPath = 1;

        DOVirtual.DelayedCall(0.5f, delegate { MoveWorkerToNextSpot(); });
    }

    /// <summary>
    /// Walks the path by calling itself from each arrival callback. Example with three points:
    /// starting on [0] it walks to [1] and [2]; currentWorkerPath becomes 3, which is not below 3,
    /// so OnWorkerArrivedUnlock runs.
    /// </summary>
    private void MoveWorkerToNextSpot()
    {
        if (currentWorkerPath >= upgradePath.Count)
        {
            OnWorkerArrivedUnlock();
            return;
        }

        if (currentWorkerPath < upgradePath.Count)
        {
            TutorialUtils.MoveAgentToNoPathfinding(upgradePath[currentWorkerPath++], workerMind,
                MoveWorkerToNextSpot);
        }
    }

    private void OnWorkerArrivedUnlock()
    {
        // Effects are placed 75 units above the unlocked object.
        shopCraftParticles.transform.position = unlock.position + Vector3.up * 75;
        shopShinyParticles.transform.position = unlock.position + Vector3.up * 75;
        GUIManager.Instance.FadeOut(
            () =>
            {
                PlayBuildSound();
                DOVirtual.DelayedCall(3, delegate
                {
                    // Characters are updated while the screen is black, so the new staff member is
                    // already in place at the fade-in.
                    VillageManager.Instance.UpdateCharacters();
                    workerMind.gameObject.SetActive(true);
                    TutorialUtils.SetAgentLookAtDirection(Vector3.down, workerMind);
                    shopShinyParticles.Play();
                    StopBuildSound();
                    GUIManager.Instance.FadeIn(() =>
                    {
                        DOVirtual.DelayedCall(2, delegate
                        {
                            shopShinyParticles.Stop();
                            worker.isActive = true;
                            // The way back starts at the last point, where the worker already
                            // stands.
                            currentWorkerPath = upgradePath.Count - 1;
                            MoveWorkerToLastSpot();
                        }, true);
                    }, 0.5f, true);
                }, true);
            }, 0.5f);
    }

    /// <summary>
    /// Walks the path backwards via the arrival callbacks. With three points it visits [2], [1] and
    /// [0]; once the index reaches -1, OnWorkerReturnedUnlock runs.
    /// </summary>
    private void MoveWorkerToLastSpot()
    {
        if (currentWorkerPath < 0)
        {
            OnWorkerReturnedUnlock();
            return;
        }

        TutorialUtils.MoveAgentToNoPathfinding(upgradePath[currentWorkerPath--], workerMind,
            MoveWorkerToLastSpot);
    }

    private void PlayBuildSound()
    {
        MasterAudio.PlaySound("town_building");
    }

    private void StopBuildSound()
    {
        // Fades out every playing instance of the build sound over 0.1 s.
        MasterAudio.FadeOutAllOfSound("town_building", 0.1f);
    }

    /// <summary>
    /// Ends the staff unlock: hides the worker and gives back everything
    /// PlayUnlockCharacterAnimation blocked. It also sets the camera back to the town area and
    /// clears its follow target.
    /// </summary>
    public void OnWorkerReturnedUnlock()
    {
        worker.gameObject.SetActive(false);
        HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
        heroMerchantController.AllowMovement();
        heroMerchantController.EnableMoveInput();
        GUIManager.Instance.AllowPanelChange();
        ShopManager.Instance.villageEntranceDoor.ActivateWithCollider();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
        townboardTrigger.ActivateWithCollider();
        foreach (Citizen c in FindObjectsOfType<Citizen>())
        {
            c.ActionTrigger.UnblockInteraction();
        }
    }
}
