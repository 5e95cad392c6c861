/*
 * Runs the end-of-game cutscene as a chain of dialog lines and staged beats.
 * PrepareEndGameAnimation sets up the actors, camera and audio, and it flattens the localized
 * dialog into one list of lines. PlayEndGameAnimation with Culture.Unknown locks the hero and sets
 * the line index to 0, and a delayed ContinueDialog then shows the first line. After that, Update
 * passes each Action1 press to OnWillInteract. OnWillInteract either shows the next line or, when
 * a threshold entry has just ended, runs one beat with allowDialog off; each beat resumes through
 * ContinueDialog from a delay, move or fade callback.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using UnityEngine;
using System.Collections.Generic;
using EvsaLin.Platforms;
using System.Linq;

public class EndGameCinematic : MonoBehaviour
{
    [Header("Actors")]
    public List<VisitorAnimations> endGameVisitors;
    public List<VisitorAnimations> childs;
    public VisitorAnimations zenonAnimations;
    public DummyMind ultraCopMind;
    public DummyMind granpaMind;

    [Header("Positions")]
    public Transform cameraInitialPos;
    public Transform willWalkToSpot;
    public Transform ultraCopMoveTowards;
    public Transform willCopSpot;
    public Transform granpaCopSpot;
    public Transform willEndSpot;
    public Transform granpaEndSpot;

    [Header("Animations")]
    public EndSceneVillagerAnimation initialVillagersAnimation;
    public EndSceneVillagerAnimation disperseCopsAnimation;
    public EndSceneVillagerAnimation copsDispersingPeopleAnimation;

    [Header("Holders")]
    public GameObject endGamePeople;
    public GameObject endGameCops;
    public GameObject Cops1;
    public GameObject Cops2;

    [HideInInspector]
    public WorldDungeonDoor lastLevelDungeonDoor;
    [HideInInspector]
    public AgentSystem agentSystem;

    /// <summary>
    /// Dialog keys in spoken order. inputWhoDialogs runs parallel to it, with 25 entries each, and
    /// gives each entry's speaker as an index into characterConversations: keys naming the cop use
    /// 0, the grandpa 1 and the subordinate cop 2.
    /// </summary>
    private string[] inputDialogs = new string[]
    {
        "GAME_ENDING/END_GAME_GRANDPA_1",
        "GAME_ENDING/END_GAME_COP_1",
        "GAME_ENDING/END_GAME_GRANDPA_2",
        "GAME_ENDING/END_GAME_COP_2",
        "GAME_ENDING/END_GAME_GRANDPA_3",
        "GAME_ENDING/END_GAME_COP_3",
        "GAME_ENDING/END_GAME_GRANDPA_4",
        "GAME_ENDING/END_GAME_COP_4",
        "GAME_ENDING/END_GAME_COP_5",
        "GAME_ENDING/END_GAME_COP_6",
        "GAME_ENDING/END_GAME_GRANDPA_5",
        "GAME_ENDING/END_GAME_COP_7",
        "GAME_ENDING/END_GAME_COP_8",
        "GAME_ENDING/END_GAME_COP_9",
        "GAME_ENDING/END_GAME_SUBORDINATE_COP_1",
        "GAME_ENDING/END_GAME_COP_10",
        "GAME_ENDING/END_GAME_COP_11",
        "GAME_ENDING/END_GAME_SUBORDINATE_COP_2",
        "GAME_ENDING/END_GAME_COP_12",
        "GAME_ENDING/END_GAME_COP_13",
        "GAME_ENDING/END_GAME_COP_14",
        "GAME_ENDING/END_GAME_COP_15",
        "GAME_ENDING/END_GAME_COP_16",
        "GAME_ENDING/END_GAME_COP_17",
        "GAME_ENDING/END_GAME_GRANDPA_6",
    };
    private int[] inputWhoDialogs = new int[]
    {
        1,
        0,
        1,
        0,
        1,
        0,
        1,
        0,
        0,
        0,
        1,
        0,
        0,
        0,
        2,
        0,
        0,
        2,
        0,
        0,
        0,
        0,
        0,
        0,
        1,
    };
    /// <summary>
    /// These thresholds index inputDialogs, not the flattened line list. A beat runs once the last
    /// line of that entry has been dismissed and the next line belongs to a later entry. For
    /// example, 8 is COP_5, so EndGameSpawnWill runs right after COP_5's final line.
    /// </summary>
    private int surprisedCitizensWhenFinishedDialog = 5;
    private int spawnWillWhenFinishedDialog = 8;
    private int getUpWillWhenFinishedDialog = 10;
    private int captaiOrderToDisperseWhenFinishedDialog = 12;
    private int captainContinuesAfterOrderWhenFinishedDialog = 15;
    private int dispersePeopleWhenFinishedDialog = 17;
    private int disperseCopsWhenFinishedDialog = 23;

    private string peopleDialog = "GAME_ENDING/END_GAME_PEOPLE_1";

    /// <summary>
    /// Indexed by the speaker values 0 to 2 from inputWhoDialogs, so it needs at least three
    /// entries.
    /// </summary>
    public I2Conversation[] characterConversations;
    // line number to dialog index
    private Dictionary<int, int> lineToDialog;
    private List<string> dialogs;
    private List<int> whoDialogs;
    private I2Conversation currentConversation;
    /// <summary>
    /// Index of the next line to show, because ContinueDialog post-increments it. It stays -1 until
    /// PlayEndGameAnimation sets it to 0, and Update treats -1 as not started.
    /// </summary>
    private int currentConversationIndex = -1;
    /// <summary>
    /// Gates input in Update. Every beat clears it so presses are ignored while actors move, and
    /// ContinueDialog sets it again.
    /// </summary>
    private bool allowDialog;

    private HeroMerchantController controller;

    public void PrepareEndGameAnimation()
    {
        // prepare day time
        ActionTrigger actionTrigger = lastLevelDungeonDoor.GetComponent<ActionTrigger>();
        actionTrigger.enabled = false;
        lastLevelDungeonDoor.GetComponent<BoxCollider2D>().enabled = false;

        // copsDispersingPeopleAnimation gets its AgentSystem later, in EndGameDispersePeople.
        initialVillagersAnimation.agentSystem = agentSystem;
        disperseCopsAnimation.agentSystem = agentSystem;

        controller = HeroMerchant.Instance.heroMerchantController;
        controller.HideHeroMerchantArmor();
        CameraManager.Instance.TimeManagerV2_OnDayTimeChange(DayTime.Morning);

        // Needed because DummyAgent not initialized by Ai manager because is a dummy.
        Agent modifyAgent = ultraCopMind.GetComponent<Agent>() as DummyAgent;
        modifyAgent.Init(agentSystem, null, null);
        ultraCopMind.Init(modifyAgent);
        modifyAgent = granpaMind.GetComponent<Agent>() as DummyAgent;
        modifyAgent.Init(agentSystem, null, null);
        granpaMind.Init(modifyAgent);

        // get m:n relationship between dialog indexes and line numbers
        lineToDialog = new Dictionary<int, int>();
        dialogs = new List<string>();
        whoDialogs = new List<int>();
        for (int i = 0; i < inputDialogs.Length; i++)
        {
            string dialog = inputDialogs[i];
            string line = EvsaLin.Languages.I2.Localization.Get(dialog);
            // Splits one localized entry into display lines at each "(n)". With
            // StringSplitOptions.None, empty pieces are kept and become lines of their own.
            string[] lines = line.Split(new string[] {"(n)"}, System.StringSplitOptions.None);
            for (int j = 0; j < lines.Length; j++)
            {
                lineToDialog[dialogs.Count] = i;
                dialogs.Add(lines[j]);
                whoDialogs.Add(inputWhoDialogs[i]);
            }
        }

        CameraManager.Instance.SetDungeonEntrancesArea();
        CameraManager.Instance.TeleportCameraToPoint(cameraInitialPos.position);
        CameraManager.Instance.SetDungeonEntrancesArea();
        // The camera pan below and the first line share this 8.5 s, so the dialog starts as the
        // pan ends.
        float delay = 8.5f;
        DOVirtual.DelayedCall(0.5f, delegate
        {
            TutorialUtils.SetAgentLookAtDirection(Vector3.left, ultraCopMind);
            zenonAnimations.LookTo(zenonAnimations.transform.position + Vector3.right);
        });
        DOVirtual.DelayedCall(delay, delegate
        {
            ContinueDialog();
        });

        CameraManager.Instance.MoveTo(willWalkToSpot.position + Vector3.down * 30f, delay, true);
        var zenonPos = controller.transform.position;

        // Every visitor faces a point 30 units below the walk spot, the same point the camera pans
        // to. A null slot in the list is logged and skipped.
        foreach (var visitor in endGameVisitors)
        {
            if (visitor)
            {
                visitor.LookTo(willWalkToSpot.position - Vector3.up * 30f, true);
            }
            else
            {
                Debug.LogError("Wrong");
            }
        }

        PlaylistManager.Instance.StopAllMusic(false);
        AmbientSoundManager.PlayDungeonEntranceAmbient(true);

        initialVillagersAnimation.Init();
        initialVillagersAnimation.Play();
    }

    public void PlayEndGameAnimation(ItemMaster.Culture culture)
    {
        // Only Culture.Unknown starts the cutscene; any other culture does nothing here.
        if (culture == ItemMaster.Culture.Unknown)
        {
            HUDManager.Instance.HideAll();
            currentConversationIndex = 0;
            lastLevelDungeonDoor.isCinematic = true;
            controller.DisableMoveInput();
            controller.ForbidMovement();
            controller.DisableHeroMerchantArt();
            GUIManager.Instance.PreventPanelChange();

            Platform.Achievements.UnlockAchievement("FINISH_GAME");
            // Compares the slot's stored totals: play time of at most 36000 (10*60*60) here, and
            // at most 40 deaths below.
            if (GameManager.Instance.currentGameSlot.achievements.totalPlayTime <= 10 * 60 * 60)
            {
                Platform.Achievements.UnlockAchievement("BEAT_GAME_UNDER_TIME");
            }
            if (GameManager.Instance.currentGameSlot.achievements.willDeaths <= 40)
            {
                Platform.Achievements.UnlockAchievement("COMPLETE_GAME_UNDER_DEATHS");
            }

        }
    }

    /// <summary>
    /// Handles one confirmed press. Since ContinueDialog post-increments, currentConversationIndex
    /// is the line to show next and index-1 is the one on screen. When CompleteTextAnimation
    /// returns true, nothing else happens on this press.
    /// </summary>
    private void OnWillInteract()
    {
        if (!currentConversation.CompleteTextAnimation())
        {
            MasterAudio.PlaySound("gui_press_button");

            // The Count check keeps whoDialogs in range after the last line. A change of speaker
            // hides the bubble of whoever spoke the line on screen.
            if (currentConversationIndex < dialogs.Count && whoDialogs[currentConversationIndex] != whoDialogs[currentConversationIndex-1])
            {
                characterConversations[whoDialogs[currentConversationIndex - 1]].HideDialog();
            }

            // playing last dialog
            if (currentConversationIndex >= dialogs.Count)
            {
                FinishDialogScene();
            }
            else if (currentConversationIndex >= (dialogs.Count - 1))
            {
                // With one line left, the grandpa walks off first, and GranpaMoveAfterLeaving's
                // callback shows the final line. The press after that line reaches
                // FinishDialogScene.
                GranpaMoveAfterLeaving();
            }
            else if (lineToDialog[currentConversationIndex] > surprisedCitizensWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= surprisedCitizensWhenFinishedDialog)
            {
                // Each threshold branch fires only on the press that crosses an entry boundary.
                // Because this is an else-if chain, at most one beat runs per press, and each beat
                // shows the following line itself through ContinueDialog.
                SurprisedCitizens();
            }
            else if (lineToDialog[currentConversationIndex] > spawnWillWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= spawnWillWhenFinishedDialog)
            {
                EndGameSpawnWill();
            }
            else if (lineToDialog[currentConversationIndex] > getUpWillWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= getUpWillWhenFinishedDialog)
            {
                EndGameWillGetUp();
            }
            else if (lineToDialog[currentConversationIndex] > captaiOrderToDisperseWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= captaiOrderToDisperseWhenFinishedDialog)
            {
                EndGameCaptaiOrderToDisperse();
            }
            else if (lineToDialog[currentConversationIndex] > captainContinuesAfterOrderWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= captainContinuesAfterOrderWhenFinishedDialog)
            {
                EndGameCaptainContinuesAfterOrder();
            }
            else if (lineToDialog[currentConversationIndex] > dispersePeopleWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= dispersePeopleWhenFinishedDialog)
            {
                EndGameDispersePeople();
            }
            else if (lineToDialog[currentConversationIndex] > disperseCopsWhenFinishedDialog && lineToDialog[currentConversationIndex-1] <= disperseCopsWhenFinishedDialog)
            {
                EndGameDisperseCops();
            }
            else
            {
                // No beat is due: hide the current bubble only when the next line uses a different
                // conversation, then show that line.
                if (currentConversation != characterConversations[whoDialogs[currentConversationIndex]])
                {
                    currentConversation.HideDialog();
                }
                ContinueDialog();
            }
        }
    }

    /// <summary>
    /// Shows dialogs[currentConversationIndex] in its speaker's conversation and advances the
    /// index. If SpawnOneShotDialog returns false, the index is moved back so the next call retries
    /// the same line.
    /// </summary>
    private void ContinueDialog()
    {
        allowDialog = true;
        currentConversation = characterConversations[whoDialogs[currentConversationIndex]];
        if (!currentConversation.SpawnOneShotDialog(dialogs[currentConversationIndex++]))
        {
            currentConversationIndex--;
        }
        currentConversation.ChangeFlippedHorizontallyState(true);
    }

    private void SurprisedCitizens()
    {
        allowDialog = false;
        currentConversation.HideDialog();
        float delay = 2.0f;
        foreach (var animation in endGameVisitors)
        {
            // Each visitor has a 40% chance to show a warning bubble, cleared after the same 2 s
            // that delays the next line.
            if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
            {
                animation.PlayBubbleAnimation(BubbleAnimation.Warning);

                DOVirtual.DelayedCall(delay, delegate
                {
                    animation.PlayBubbleAnimation(BubbleAnimation.Disable);
                });
            }
        }

        DOVirtual.DelayedCall(delay, delegate
        {
            ContinueDialog();
        });
    }

    /// <summary>
    /// No timer resumes the dialog here. It continues only when the door raises
    /// OnWillHitTheFloorOnSpit and OnWillSpawned runs.
    /// </summary>
    private void EndGameSpawnWill()
    {
        currentConversation.HideDialog();
        allowDialog = false;

        lastLevelDungeonDoor.PlaySpitAnimation();

        lastLevelDungeonDoor.OnWillHitTheFloorOnSpit += OnWillSpawned;

        zenonAnimations.LookTo(zenonAnimations.transform.position + Vector3.up);
        TutorialUtils.SetAgentLookAtDirection(Vector3.up, ultraCopMind);

        // After 1.2 s every child looks up and shows a warning bubble for 0.6 s, while the camera
        // moves to the door over 0.8 s.
        DOVirtual.DelayedCall(1.2f, delegate
        {
            foreach (var animation in childs)
            {
                animation.LookTo(animation.transform.position + Vector3.up * 10f);
                animation.PlayBubbleAnimation(BubbleAnimation.Warning);
                DOVirtual.DelayedCall(0.6f, delegate
                {
                    animation.PlayBubbleAnimation(BubbleAnimation.Disable);
                });
            }
        });

        CameraManager.Instance.MoveTo(lastLevelDungeonDoor.transform.position, 0.8f);
    }

    private void OnWillSpawned(ItemMaster.Culture culture)
    {
        // Unsubscribes first, so the handler runs once per spit.
        lastLevelDungeonDoor.OnWillHitTheFloorOnSpit -= OnWillSpawned;
        CameraManager.Instance.MoveTo(willWalkToSpot.position, 0.8f);
        
        controller.ForbidMovement();
        controller.DisableMoveInput();

        ContinueDialog();
    }

    private void EndGameWillGetUp()
    {
        allowDialog = false;
        currentConversation.HideDialog();
        foreach (var animation in childs)
        {
            animation.LookTo(animation.transform.position + Vector3.down);
        }

        // 4.5 s is both the hero's automatic walk time and the delay before the next line, so the
        // line appears when the walk ends.
        float delay = 4.5f;
        controller.EnableHeroMerchantArt(true);
        controller.SetDirection(HeroMerchantController.Direction.Front);
        controller.MoveAutomaticallyToPoint(willWalkToSpot.position, delay, true);
        disperseCopsAnimation.Init();
        disperseCopsAnimation.Play();

        // for cinematic
        DOVirtual.DelayedCall(delay, delegate
        {
            zenonAnimations.LookTo(willWalkToSpot.position);
            ContinueDialog();
        });
    }

    private void EndGameCaptaiOrderToDisperse()
    {
        allowDialog = false;
        currentConversation.HideDialog();

        // The cop's Agent is initialised again before the move order.
        Agent modifyAgent = ultraCopMind.GetComponent<Agent>() as DummyAgent;
        modifyAgent.Init(agentSystem, null, null);

        DOVirtual.DelayedCall(0.5f, delegate
        {
            // Moves without pathfinding; OnCopArrivesToSpot shows the next line after a further
            // 0.5 s.
            TutorialUtils.MoveAgentToNoPathfinding(ultraCopMoveTowards.position, ultraCopMind, OnCopArrivesToSpot);
        });
    }

    private void OnCopArrivesToSpot()
    {
        DOVirtual.DelayedCall(0.5f, delegate
        {
            TutorialUtils.SetAgentLookAtDirection(Vector3.down, ultraCopMind);
            ContinueDialog();
        });
    }

    private void EndGameCaptainContinuesAfterOrder()
    {
        allowDialog = false;
        currentConversation.HideDialog();

        // The cop turns up, and the next line comes after a fixed 2 s.
        TutorialUtils.SetAgentLookAtDirection(Vector3.up, ultraCopMind);
        DOVirtual.DelayedCall(2.0f, delegate
        {
            ContinueDialog();
        });
    }

    private void EndGameDispersePeople()
    {
        allowDialog = false;
        // Builds an EndSceneVillagerAnimation at runtime on a new GameObject to walk the crowd
        // away, while the scene's copsDispersingPeopleAnimation plays alongside it.
        GameObject endGameCinematicDisperseCops = new GameObject();
        EndSceneVillagerAnimation endSceneVillagerAnimation = endGameCinematicDisperseCops .AddComponent<EndSceneVillagerAnimation>();
        copsDispersingPeopleAnimation.agentSystem = agentSystem;
        copsDispersingPeopleAnimation.Init();
        copsDispersingPeopleAnimation.Play();
        endSceneVillagerAnimation.agentSystem = agentSystem;
        endSceneVillagerAnimation.animations = new List<EndSceneVillagerAnimation.VillagerAnimation>();

        foreach (var villager in endGameVisitors)
        {
            if (villager)
            {
                var dummyMind = villager.GetComponent<DummyMind>();
                if (dummyMind != null)
                {
                    endSceneVillagerAnimation.animations.Add(new EndSceneVillagerAnimation.VillagerAnimation());
                    // Each visitor with a DummyMind starts after a random 0 to 14.5 s delay. It
                    // walks to a point 100 units below the walk spot, scattered within 40 units,
                    // and then to 1000 units below. Visitors without a DummyMind are left in
                    // place.
                    endSceneVillagerAnimation.animations[endSceneVillagerAnimation.animations.Count - 1].delay = UnityEngine.Random.Range(0, 14.5f);
                    endSceneVillagerAnimation.animations[endSceneVillagerAnimation.animations.Count - 1].villager = dummyMind;
                    endSceneVillagerAnimation.animations[endSceneVillagerAnimation.animations.Count - 1].path = new List<Vector3>
                        {
                            willWalkToSpot.position - Vector3.up * 100f + (Vector3)UnityEngine.Random.insideUnitCircle * 40f,
                            willWalkToSpot.position - Vector3.up * 1000f
                        };
                }
            }        
        }

        endSceneVillagerAnimation.Init();
        endSceneVillagerAnimation.Play();

        // The current line stays up for 3.1 s. The fade's first callback then swaps Cops1 for
        // Cops2, places Will and the grandpa at the cop spots facing right, hides the crowd and
        // turns the cop left. The second callback shows the next line.
        DOVirtual.DelayedCall(3.1f, delegate
        {
            allowDialog = false;
            currentConversation.HideDialog();
            GUIManager.Instance.FadeBoth(delegate
            {
                Cops1.SetActive(false);
                Cops2.SetActive(true);
                controller.TeleportTo(willCopSpot.position);
                zenonAnimations.transform.position = granpaCopSpot.position;
                controller.SetDirection(HeroMerchantController.Direction.Right);
                TutorialUtils.SetAgentLookAtDirection(Vector3.right, zenonAnimations.GetComponent<DummyMind>());
                endGamePeople.SetActive(false);

                TutorialUtils.SetAgentLookAtDirection(Vector3.left, ultraCopMind);
            }, delegate
            {
                ContinueDialog();
            }, 4.0f, false);

        });
    }

    private void EndGameDisperseCops()
    {
        allowDialog = false;
        currentConversation.HideDialog();

        // The cop walks 100 units down and 50 left with no callback. The fade's first callback
        // hides the cop group, puts Will and the grandpa at their end spots with the grandpa
        // looking at Will, and centres the camera between them over 0.1 s. The second callback
        // shows the next line.
        TutorialUtils.MoveAgentToNoPathfinding(ultraCopMind.transform.position - Vector3.up * 100f - Vector3.right * 50f, ultraCopMind, null);

        GUIManager.Instance.FadeBoth(delegate
        {
            endGameCops.SetActive(false);
            controller.TeleportTo(willEndSpot.position);
            controller.SetDirection(HeroMerchantController.Direction.Left);
            zenonAnimations.transform.position = granpaEndSpot.position;
            zenonAnimations.LookTo(willEndSpot.position);
            CameraManager.Instance.MoveTo((willEndSpot.position + granpaEndSpot.position) * 0.5f, 0.1f);
        }, delegate
        {
            ContinueDialog();
        }, 4.0f, false);


    }

    private void GranpaMoveAfterLeaving()
    {
        allowDialog = false;
        currentConversation.HideDialog();

        // Runs before the final line: the grandpa walks to 30 units below his end spot, and the
        // line is shown when he arrives.
        TutorialUtils.MoveAgentToNoPathfinding(granpaEndSpot.position + Vector3.down * 30f, granpaMind, delegate { ContinueDialog(); });
    }

    private void FinishDialogScene()
    {
        allowDialog = false;
        currentConversation.HideDialog();
        // Clearing currentConversation stops Update from reacting to further presses. The hero
        // faces front and starts walking down after 1 s, and the exit runs 1 s after that.
        currentConversation = null;

        TutorialUtils.MoveAgentToNoPathfinding(granpaMind.transform.position + Vector3.down * 150f, granpaMind, null);

        controller.SetDirection(HeroMerchantController.Direction.Front);
        DOVirtual.DelayedCall(1.0f, delegate
        {
            controller.MoveAutomaticallyToPoint(controller.transform.position + Vector3.down * 100f, 2.5f, true);

            DOVirtual.DelayedCall(1.0f, delegate
            {
                TravelToVillageZone travelZone = FindObjectOfType<TravelToVillageZone>();
                // Without a TravelToVillageZone in the scene, the fade, village travel, credits
                // and self-destroy are skipped, but the defeat record below is still written.
                if (travelZone)
                {
                    GUIManager.Instance.canOpenPanels = false;
                    GUIManager.Instance.canOpenPause = false;

                    GUIManager.Instance.FadeOut(delegate
                    {
                        FindObjectOfType<TownCinematics>().UpdateLastDungeonDoorAnimation();
                        lastLevelDungeonDoor.ClosePortal();

                        HeroMerchant.Instance.heroMerchantController.EnableAttackInput();
                        HeroMerchant.Instance.heroMerchantController.StopMovement();
                        // Kills tweens on the hero's transform, including the automatic walk
                        // started above, before travelling.
                        HeroMerchant.Instance.heroMerchantController.transform.DOKill(false);
                        travelZone.GoToVillage(false);

                        // Credits are requested 0.1 s after GoToVillage.
                        DOVirtual.DelayedCall(0.1f, delegate
                        {
                            GameManager.Instance.GoToCreditsInGame();
                        });

                        Destroy(this.gameObject);
                    }, 0.5f);
                }

                GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Developer;
                // Sets the bit for Culture.Developer in the defeated-cultures mask. Pow(2, n)
                // equals 1 << n, so a value of 3 would OR in 8.
                GameManager.Instance.currentGameSlot.culturesDefeated |= (int)Mathf.Pow(2, (int)ItemMaster.Culture.Developer);
            });
        });

    }

    private void Update()
    {
        // Forwards Action1 presses only while a line is allowed, a conversation exists and the
        // cutscene has started.
        if (allowDialog && currentConversation != null && currentConversationIndex != -1 && GUIManager.Instance.input.Action1.WasPressed)
        {
            OnWillInteract();
        }
    }
}
