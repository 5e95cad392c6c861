/*
 * Builds and plays the end-of-run results screen for a dungeon run and then loads the next scene.
 * Enable records how the run ended, hides the HUD, resets the slot and background visuals, and
 * calls PlayAnimations. PlayAnimations fills a paused master sequence, _total, with the bag-slot
 * effects. The reason, chest and enemy animations run as separate tweens, mostly tagged with
 * _resutTweenId or with "portal" and "boss_animation". Building the bag animation also changes the
 * hero's inventory: exploded neighbours are cleared at once, and transmuted slots are rewritten by
 * a callback when the timeline reaches them. A or B input finishes any running tweens, and
 * EndResult strips lost items and picks the replay dungeon, the emblem-portal town load or the
 * plain town load.
 */
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DungeonResultsPanel : InventoryPanel
{
    /// <summary>
    /// Reason and result art: willDeathAnimation plays on imageResult when the hero died, and
    /// dungeonPortalAnimation loops there otherwise.
    /// </summary>
    [Header("-Dungeon Results Panel")]
    public SpriteAnimationData willDeathAnimation;
    public SpriteAnimationData dungeonPortalAnimation;

    /// <summary>
    /// Shown on imageHow when the hero survived. The pendant sprite is used when Enable was called
    /// with fromEmblem false, the emblem sprite when it was true.
    /// </summary>
    public Sprite spritePendant;
    public Sprite spriteEmblem;

    /// <summary>
    /// chestAnimations is looked up by the keys WoodenChest, IronChest, GoldChest, PurpleChest and
    /// BossChest. A missing key skips that chest type.
    /// </summary>
    [Header("-Chests Animations")]
    public SpriteAnimationDataCollection chestAnimations;
    /// <summary>
    /// Total time in seconds over which all chest animations are staggered. It is divided evenly by
    /// the run's opened-chest count.
    /// </summary>
    public float chestOpenDuration;
    /// <summary>
    /// Total time in seconds over which all enemy fade-ins are staggered. It is divided evenly by
    /// the run's kill count.
    /// </summary>
    public float enemiesDuration;

    /// <summary>
    /// Per-culture data whose base sprites ResetAnimations copies onto imageReason, imageChest and
    /// imageEnemies. The common data is not read by this class.
    /// </summary>
    [Header("-Enemy Animations")]
    [Header("  Common")]
    public CommonDungeonData commonDungeonData;
    [Header("  Golem")]
    public GolemDungeonData golemDungeonData;
    [Header("  Forest")]
    public ForestDungeonData forestDungeonData;
    [Header("  Desert")]
    public DesertDungeonData desertDungeonData;
    [Header("  Tesla")]
    public TeslaDungeonData teslaDungeonData;

    /// <summary>
    /// textReason gets a localized reason string, and imageResult shows the death or portal
    /// animation.
    /// </summary>
    [Header("-References")]
    // Result panel
    public Text textReason;
    public Image imageResult;
    /// <summary>
    /// Shows what ended the run: a boss or killer animation, or the pendant or emblem sprite.
    /// </summary>
    public Image imageHow;
    public Image imageReason;
    public Image imageChest;
    public Image imageEnemies;
    public Text textChestsCount;
    public Text textEnemiesCount;
    /// <summary>
    /// Trail widget set to the furthest dungeon level reached, or to Boss when the boss door was
    /// challenged.
    /// </summary>
    public DungeonTrailGizmo dungeonTrailGizmo;
    /// <summary>
    /// Containers that receive one generated Image child per opened chest and per killed enemy.
    /// Disable destroys those children again.
    /// </summary>
    public RectTransform rectTransformChestsBackground;
    public RectTransform rectTransformEnemiesBackground;
    // Other
    public GameObject replayButton;
    /// <summary>
    /// The replay button and text are shown only after a death where no boss was just defeated. The
    /// return button and text are always shown.
    /// </summary>
    public GameObject replayText;
    public GameObject returnButton;
    public GameObject returnText;
    /// <summary>
    /// One GUI slot per inventory index, kept in the same order. The inventory events below and
    /// SetBagResult index this list directly with inventory indices.
    /// </summary>
    public List<ResultSlotGUI> resultSlots;

    /// <summary>
    /// Set only by the A button. EndResult replays the dungeon only when this is true and the death
    /// and boss conditions allow it.
    /// </summary>
    private bool _ReplayPressed;
    /// <summary>
    /// _fromEmblem picks the reason text and sprite, and on return it picks
    /// LoadTownSceneFromEmblemPortal over LoadTownSceneFromDungeon.
    /// </summary>
    private bool _fromEmblem;
    /// <summary>
    /// Copied from the hero's isDead flag. It decides the death or portal art, whether slots at or
    /// beyond pocketSize are lost, and the inventory cleanup in EndResult.
    /// </summary>
    private bool _willDied;
    /// <summary>
    /// True whenever GameManager.bossDefeatedCulture holds any value other than Culture.Developer.
    /// It suppresses the replay option.
    /// </summary>
    private bool _bossJustDefeated;
    private bool _animationsEnded;
    /// <summary>
    /// Master sequence holding the bag-slot timeline. It is built paused with auto-kill off, so
    /// IsPlaying can still be queried after it finishes, and EndResult kills it explicitly.
    /// </summary>
    private Sequence _total;
    /// <summary>
    /// Scene object that receives equipment removed from the inventory by explosions or by death,
    /// so those objects are moved under it rather than lost with their slot.
    /// </summary>
    private Transform _recuperableParent;
    /// <summary>
    /// Shared DOTween id for the bag sequence, chest tweens and enemy fade tweens. DOTween.Complete
    /// with this id fast-forwards all of them at once when input skips the screen.
    /// </summary>
    private string _resutTweenId = "RESUTL_TWEEN_ID";

    /// <summary>
    /// Must run before Enable or EndResult, because both rely on _recuperableParent.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // GameObject.Find returns null when no active object has this name, and reading .transform
        // would then throw. The scene must therefore contain an active RecuperableItems object.
        _recuperableParent = GameObject.Find("RecuperableItems").transform;
    }

    public override void Init()
    {
        base.Init();
        dungeonTrailGizmo.Init();
    }

    /// <summary>
    /// Entry point for showing the screen. fromEmblem tells whether the run ended through the
    /// emblem portal.
    /// </summary>
    public void Enable(bool fromEmblem)
    {
        _fromEmblem = fromEmblem;
        // Compared before any animation, so both button visibility and EndResult's replay choice
        // see the same value.
        _bossJustDefeated = GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer;

        GUIManager.Instance.HUDSPanel.HideAll();

        if (DungeonManager.Instance != null)
        {
            // DungeonManager.Instance is checked here, but ResetAnimations and SetWillResult read
            // it right after without a check, so in practice the manager must exist.
            DungeonManager.Instance.RemoveWandererFromDungeon();
        }

        // Read here so the buttons below can be set before ResetAnimations reads the flag again.
        _willDied = HeroMerchant.Instance.heroMerchantStats.isDead;
        replayButton.SetActive(_willDied && !_bossJustDefeated);
        replayText.SetActive(_willDied && !_bossJustDefeated);
        returnButton.SetActive(true);
        returnText.SetActive(true);

        // Reset must come first: it sets each slot's inventory index and clears lost fills, and
        // SetBagResult depends on both.
        ResetAnimations();
        PlayAnimations();
    }

    /// <summary>
    /// Tears down the generated chest and enemy images and the two looping tweens that are not in
    /// _total. Unity's Destroy takes effect at the end of the frame.
    /// </summary>
    public override void Disable()
    {
        // Destroy all childs
        foreach (Transform child in rectTransformChestsBackground)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in rectTransformEnemiesBackground)
        {
            Destroy(child.gameObject);
        }

        // These ids belong to the portal loop and the boss animation started in SetWillResult.
        // Their tweens use unscaled update and would otherwise keep running.
        DOTween.Kill("portal");
        DOTween.Kill("boss_animation");

        // Called last so the child cleanup above happens while this panel is still active.
        base.Disable();
    }

    public override bool OnYButtonPressed()
    {
        // El botón Y no hace nada aún.
        return false;
    }

    /// <summary>
    /// A confirms with the replay intent. If the timeline is still running, it is forced to its end
    /// state first, so every inventory change queued in callbacks is applied before EndResult reads
    /// the inventory.
    /// </summary>
    public override bool OnAButtonReleased()
    {
        if (base.OnAButtonReleased())
        {
            MasterAudio.PlaySound("gui_press_button");
            // Complete(true) fires the queued InsertCallback steps, and DOTween.Complete on the
            // shared id finishes the chest and enemy tweens. OnAnimationsEnded is then called
            // directly to refresh slots and buttons.
            if (_total.IsPlaying())
            {
                _total.Complete(true);
                DOTween.Complete(_resutTweenId, true);
                OnAnimationsEnded();
            }
            // Set on every A release, but EndResult replays only after a death with no boss just
            // defeated. Otherwise A behaves like B.
            _ReplayPressed = true;
            EndResult();
            return true;
        }

        return false;
    }

    /// <summary>
    /// B always closes the screen and never replays. The click sound plays only when a running
    /// timeline is being skipped.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        // Si siguen los animaciones las complete todas y muestra lo no animado
        if (_total.IsPlaying())
        {
            MasterAudio.PlaySound("gui_press_button");
            _total.Complete(true);
            DOTween.Complete(_resutTweenId, true);
            OnAnimationsEnded();
        }
        EndResult();
        return true;
    }

    #region Events

    /// <summary>
    /// Mirrors inventory additions into the result slot with the same index.
    /// </summary>
    protected override void OnItemAddedToInventory(ItemStack obj, int index)
    {
        base.OnItemAddedToInventory(obj, index);
        resultSlots[index].SetItemStack(obj);
    }

    /// <summary>
    /// Keeps the result slot's display in step when the inventory item at that index changes,
    /// including the SetItem calls made while the bag sequence is built.
    /// </summary>
    protected override void OnItemChanged(int index)
    {
        base.OnItemChanged(index);
        resultSlots[index].UpdateItem();
    }

    #endregion

    #region Animations

    /// <summary>
    /// Restores per-run visual state before a new PlayAnimations. It also gives each result slot
    /// its list position as its inventory index, so slotIndex equals the loop index i in
    /// SetBagResult.
    /// </summary>
    public void ResetAnimations()
    {    
        if (HeroMerchant.Instance)
        {
            // Refreshed here as well as in Enable, so a direct call to this method still sees the
            // current death state.
            _willDied = HeroMerchant.Instance.heroMerchantStats.isDead;
        }

        _animationsEnded = false;
        _ReplayPressed = false;

        // Lost overlays start empty, and SetBagResult fills them to 1 for lost or exploded slots.
        for (int i = 0; i < resultSlots.Count; i++)
        {
            ResultSlotGUI slot = resultSlots[i];
            slot.SetInventorySlotIndex(i);
            slot.imageLost.fillAmount = 0f;
        }
        DungeonData data = null;

        // Merchant, Unknown and any other culture leave data null. The reason, chest and enemy
        // base sprites then keep whatever they showed before.
        switch (DungeonManager.Instance.culture)
        {
            case ItemMaster.Culture.Merchant:
                break;
            case ItemMaster.Culture.Golem:
                data = golemDungeonData;
                break;
            case ItemMaster.Culture.Forest:
                data = forestDungeonData;
                break;
            case ItemMaster.Culture.Desert:
                data = desertDungeonData;
                break;
            case ItemMaster.Culture.Tech:
                data = teslaDungeonData;
                break;
            case ItemMaster.Culture.Unknown:
                break;
            default:
                break;
        }

        if (data)
        {
            imageReason.sprite = data.resultBaseReason;
            imageChest.sprite = data.resultBaseChests;
            imageEnemies.sprite = data.resultBaseEnemies;
        }
        // Cleared here, and SetWillResult sets the new progress during PlayAnimations.
        dungeonTrailGizmo.ClearProgress();
        
    }

    /// <summary>
    /// Builds the whole screen's animations in one pass. Only the bag timeline is inserted into
    /// _total, so _total's OnComplete marks the end of the bag effects alone.
    /// </summary>
    public void PlayAnimations()
    {
        // SetUpdate(true) runs the sequence on unscaled time, so it still plays if the game's time
        // scale is zero while the screen is open.
        _total = DOTween.Sequence().SetUpdate(true).SetAutoKill(false).Pause();
        // Starts its own tweens outside _total and updates the trail gizmo.
        SetWillResult();
        // Inserted at time 0 so the bag timeline's internal offsets, which start at 1 second,
        // become _total's own timing.
        _total.Insert(0f, SetBagResult());
        // Chest and enemy tweens are created here and start on their own delays right away, in
        // parallel with _total.
        SetChestResult();
        SetEnemiesResult();
        // Attached after all inserts so it fires only once the full bag timeline has played.
        _total.OnComplete(OnAnimationsEnded);
        _total.Play();
    }

    /// <summary>
    /// Fills the reason text and art. A death with no current room counts as a boss-room death.
    /// Otherwise the last damage source is shown, or the pendant or emblem when the hero left
    /// alive.
    /// </summary>
    public void SetWillResult()
    {
        if (_willDied)
        {
            // A null current room is the only test used for dying in the boss fight.
            if (DungeonManager.Instance.currentDungeonRoom == null)
            {
                // Only the Golem and Forest cultures have a boss animation here. For the others
                // imageHow keeps its previous image.
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_DIED_IN_BOSS");
                SpriteAnimationData enemyAnimation = null;
                switch (DungeonManager.Instance.culture)
                {
                    case ItemMaster.Culture.Golem:
                        enemyAnimation = EnemiesPrefabRegister.GetEnemyAnimation(ItemMaster.Culture.Golem, "Boss");
                        break;
                    case ItemMaster.Culture.Forest:
                        enemyAnimation = EnemiesPrefabRegister.GetEnemyAnimation(ItemMaster.Culture.Forest, "BossDown");
                        break;
                    case ItemMaster.Culture.Desert:
                        break;
                    case ItemMaster.Culture.Tech:
                        break;
                    case ItemMaster.Culture.Unknown:
                    default:
                        break;
                }
                
                if (enemyAnimation != null)
                {
                    enemyAnimation.PlayOnImage(imageHow, true).SetId("boss_animation").SetUpdate(true);
                    // Centered pivot and a fixed 200 by 200 box, rather than native size, for the
                    // boss art.
                    imageHow.rectTransform.pivot = Vector2.one * 0.5f;
                    imageHow.rectTransform.sizeDelta = Vector2.one * 200;
                }
            }
            else
            {
                // Per-axis cap in pixels for the killer image. For example a native size of 160 by
                // 96 becomes 128 by 96, while 100 by 100 stays unchanged.
                float imageHowMaxSize = 128;
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_DIED");
                SpriteAnimationData data = GetKillerAnimation();
                if (data)
                {
                    data.PlayOnImage(imageHow, false).SetLoops(-1).SetUpdate(true);
                    // Native size is taken from the sprite that PlayOnImage has just put on the
                    // image, and then clamped below.
                    imageHow.SetNativeSize();
                    Vector2 size = imageHow.rectTransform.sizeDelta;
                    size.x = Mathf.Min(size.x, imageHowMaxSize);
                    size.y = Mathf.Min(size.y, imageHowMaxSize);
                    imageHow.rectTransform.sizeDelta = size;
                }
            }

            // Short delay before the death animation. It is neither looped nor tagged, so skipping
            // and Disable leave it to run out.
            willDeathAnimation.PlayOnImage(imageResult, false).SetDelay(0.2f).SetUpdate(true);
        }
        else
        {
            // Looping portal animation, tagged "portal" so Disable can kill it.
            dungeonPortalAnimation.PlayOnImage(imageResult, false).SetLoops(-1).SetDelay(0.2f).SetUpdate(true).SetId("portal");
            // The pendant text and sprite go with a non-emblem exit, and the portal text with the
            // emblem sprite goes with an emblem exit.
            if (!_fromEmblem)
            {
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_PENDANT");
                imageHow.overrideSprite = spritePendant;
            }
            else
            {
                textReason.text = Localization.Get("GUI/RESULT_SCREEN_REASON_PORTAL");
                imageHow.overrideSprite = spriteEmblem;
            }
            imageHow.SetNativeSize();
        }
        
        // The trail is only updated when a hero exists.
        if (HeroMerchant.Instance)
        {
            DungeonBossRoomEnterDoor door = DungeonManager.Instance.dungeonBoosEnterDoor;
            // A challenged boss door shows full Boss progress. Otherwise the hero's dungeon level
            // is cast straight to the Progress enum, so the enum values must line up with level
            // numbers.
            if (door && door.willChallengedBoss)
            {
                dungeonTrailGizmo.UpdateProgress(DungeonTrailGizmo.Progress.Boss);
            }
            else
            {
                dungeonTrailGizmo.UpdateProgress((DungeonTrailGizmo.Progress)HeroMerchant.Instance.GetDungeonLevel());
            }
        }  
    }

    /// <summary>
    /// Builds the bag timeline and applies item effects to the inventory. Each slot's effect steps
    /// are placed at a running offset that starts at 1 second. Slots consumed by an earlier
    /// explosion or transmute are skipped.
    /// </summary>
    public Sequence SetBagResult()
    {
        // Reused buffer filled by the actions' GetAffectedDirectionsNonAlloc calls.
        List<InventorySlotAction.Direction> directions = new List<InventorySlotAction.Direction>();
        Sequence total = DOTween.Sequence().SetUpdate(true).SetId(_resutTweenId);

        // Timeline cursor in seconds. Each processed slot advances it by 0.2. An explosion adds
        // another 0.4, a transmute another 0.4 and an unknown effect another 0.6. Two plain pocket
        // items therefore land at 1.0 and 1.2.
        float offsetIndex = 1;
        // Slots below pocketSize are pockets and survive a death. Slots from pocketSize up to
        // bagSize are lost when the hero died.
        int size = Constants.GetInt("bagSize");
        int pocketSize = Constants.GetInt("pocketSize");
        // Marks slots already handled as explosion victims or transmute targets. Only higher
        // indices matter, since lower ones have already been visited.
        bool[] shouldSkip = new bool[size];

        // Iterates bagSize entries of resultSlots, so resultSlots must hold at least bagSize
        // slots.
        for (int i = 0; i < size; i++)
        {
            // Si ya se aplico algun efecto no continuar iterando
            if (shouldSkip[i])
            {
                continue;
            }
            ResultSlotGUI currentSlot = resultSlots[i];

            // No poner ni efectos ni rotura si toco muerte y no es de la mochila
            if (!_willDied || i < pocketSize)
            {
                // Effects only run on slots that hold an item with an effect. The cast leaves
                // action null for non-slot actions, which then match none of the branches.
                if (currentSlot.itemStack != null && currentSlot.itemStack.effect)
                {
                    InventorySlotAction action = currentSlot.itemStack.effect.GetAction() as InventorySlotAction;

                    // Explosion: the source item shakes and pulses at the current offset. After
                    // 0.2 seconds, each valid neighbour's lost overlay fills and its item is
                    // removed from the inventory immediately.
                    if (action is ExplodeInventoryAction)
                    {
                        total.Insert(
                            offsetIndex,
                            currentSlot.imageItem.rectTransform.DOPunchRotation(Vector3.forward * 10, 1, 20)
                        );
                        total.Insert(
                            offsetIndex,
                            currentSlot.imageItem.rectTransform.DOPunchSizeDelta(Vector3.one * 10, 1, 20)
                        );
                        offsetIndex += 0.2f;

                        // Same action cast to the explode type so its affected-direction query can
                        // be used.
                        ExplodeInventoryAction answer = currentSlot.itemStack.effect.GetAction() as ExplodeInventoryAction;
                        answer.GetAffectedDirectionsNonAlloc(directions);

                        for (int d = 0; d < directions.Count; d++)
                        {
                            // A direction becomes an index offset. Both the bounds check and
                            // CanAffectSlotFrom must pass, the latter covering cases where the
                            // offset would reach an unrelated slot.
                            int index = currentSlot.slotIndex + InventorySlotAction.GetIndexByDirection(directions[d]);
                            if (index >= 0 && index < resultSlots.Count && InventorySlotAction.CanAffectSlotFrom(currentSlot.slotIndex, directions[d]))
                            {
                                // Equipment is moved under the recuperable parent before the slot
                                // is cleared, so the item object survives the removal.
                                ItemStack itemLost = HeroMerchant.Instance.heroMerchantInventory.GetItem(index);
                                if (itemLost != null && itemLost.Equipment)
                                {
                                    itemLost.SetParent(_recuperableParent, false);
                                }
                                // Removal happens while the timeline is being built, not when the
                                // fill tween plays, so skipping the animation does not undo it.
                                HeroMerchant.Instance.heroMerchantInventory.SetItem(null, index);
                                total.Insert(
                                    offsetIndex,
                                    resultSlots[index].imageLost.DOFillAmount(1, 0.5f)
                                );
                                // The victim's own effect, lost fill and DestroyEffect callback
                                // are not processed later.
                                shouldSkip[index] = true;
                            }
                        }
                        // Second 0.2 step after the neighbour fills, so the next slot starts after
                        // the explosion's visuals.
                        offsetIndex += 0.2f;
                    }
                    // Transmute: only the first affected direction is used. The target item is
                    // squeezed to zero width, swapped at the midpoint and then restored to full
                    // width.
                    if (action is TransmuteSlotAction)
                    {
                        action.GetAffectedDirectionsNonAlloc(directions);
                        // The CanAffectSlotFrom check below passes i, which equals
                        // currentSlot.slotIndex because ResetAnimations assigns indices in list
                        // order.
                        int directionIndex = currentSlot.slotIndex + InventorySlotAction.GetIndexByDirection(directions[0]);
                        if (directionIndex >= 0 && directionIndex < resultSlots.Count)
                        {
                            if (InventorySlotAction.CanAffectSlotFrom(i, directions[0]))
                            {
                                ResultSlotGUI directionSlot = resultSlots[directionIndex];
                                total.Insert(
                                    offsetIndex,
                                    directionSlot.imageItem.rectTransform.DOScaleX(0, 0.2f)
                                );
                                offsetIndex += 0.2f;
                                // Marking the target stops its own effect from running later in
                                // this pass.
                                shouldSkip[directionIndex] = true;
                                // Runs when the timeline reaches the midpoint, or when it is
                                // completed. The source effect is removed, and the target receives
                                // a copy of the source stack.
                                total.InsertCallback(offsetIndex, () => {
                                    currentSlot.DestroyEffect();

                                    ItemStack item = HeroMerchant.Instance.heroMerchantInventory.GetItem(directionIndex);
                                    if (item)
                                    {
                                        // The new quantity is the smaller of the replaced item's
                                        // quantity and the source item's maxStack. For example, 7
                                        // old items with a maxStack of 5 become a stack of 5.
                                        HeroMerchant.Instance.heroMerchantInventory.SetItem(currentSlot.itemStack.Clone(null, Mathf.Min(item.Quantity, currentSlot.item.maxStack)), directionIndex);
                                        Destroy(item);
                                    }
                                });
                                // The width returns to 1 after the swap, so the change reads as a
                                // flip.
                                total.Insert(
                                    offsetIndex,
                                    directionSlot.imageItem.rectTransform.DOScaleX(1, 0.2f)
                                );
                                offsetIndex += 0.2f;
                            }
                        }
                    }

                    // Unknown effect: the same flip, with the effect removed and the slot redrawn
                    // at the midpoint.
                    if (action is UknownAction)
                    {
                        total.Insert(
                            offsetIndex,
                            currentSlot.imageItem.rectTransform.DOScaleX(0, 0.2f)
                        );
                        offsetIndex += 0.2f;
                        total.InsertCallback(offsetIndex, () => {
                            currentSlot.DestroyEffect();
                            currentSlot.UpdateItem();
                        });
                        offsetIndex += 0.2f;
                        total.Insert(
                            offsetIndex,
                            currentSlot.imageItem.rectTransform.DOScaleX(1, 0.2f)
                        );
                        offsetIndex += 0.2f;
                    }
                }
                // Base 0.2 spacing for every slot processed in this branch, with or without an
                // effect.
                offsetIndex += 0.2f;
            }

            // Si esta diseñado a perder y no corresponde a las de la mochila, entonces perdes
            if (_willDied && i >= Constants.GetInt("pocketSize"))
            {
                // Death loss: bag slots beyond the pockets fill their lost overlay at this slot's
                // offset.
                total.Insert(
                    offsetIndex,
                    currentSlot.imageLost.DOFillAmount(1, 0.5f)
                );
            }
            // Si se aplico algun efecto o se destruyo, destruir el efecto
            total.InsertCallback(offsetIndex, currentSlot.DestroyEffect);
        }

        // The caller inserts this sequence into _total at time 0.
        return total;
    }

    /// <summary>
    /// Creates one animated image per opened chest, grouped by chest type in a fixed order, with
    /// start delays spaced evenly across chestOpenDuration.
    /// </summary>
    public void SetChestResult()
    {
        // The per-type counters below add up to the displayed chest total only if statistics keep
        // them in step.
        int totalChests = HeroStatistics.Instance.chestsOpenedThisRun;
        textChestsCount.text = "x " + totalChests;
        // For example, a duration of 2 seconds with 5 chests gives a step of 0.4, so the delays
        // are 0, 0.4, 0.8, 1.2 and 1.6.
        float step = chestOpenDuration / totalChests;
        Debug.Log("Chest open step " + step);
        float lapse = 0;

        SpriteAnimationData data;
        // Each type is appended after the previous ones. A missing key skips that type without
        // advancing lapse, so the later types close the gap.
        if (chestAnimations.TryGetValue("WoodenChest", out data))
        {
            // Each image shows its first frame at once, and only its sprite animation waits for
            // the delay.
            for (int i = 0; i < HeroStatistics.Instance.woodenChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data)
                    .SetDelay(lapse)
                    .SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("IronChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.ironChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data)
                    .SetDelay(lapse)
                    .SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("GoldChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.goldChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data)
                    .SetDelay(lapse)
                    .SetId(_resutTweenId);
                lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("PurpleChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.purpleChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data)
                    .SetDelay(lapse)
                    .SetId(_resutTweenId);
                 lapse += step;
            }
        }
        if (chestAnimations.TryGetValue("BossChest", out data))
        {
            for (int i = 0; i < HeroStatistics.Instance.bossChestsOpenedThisRun; i++)
            {
                AddImageWithAnimation(rectTransformChestsBackground, data)
                    .SetDelay(lapse)
                    .SetId(_resutTweenId);
                lapse += step;
            }
        }

        // The grid layout is recalculated once, after all children have been added, so the new
        // images are arranged together.
        rectTransformChestsBackground.GetComponent<FlexibleGridLayout>().Recalculate();
    }

    /// <summary>
    /// Creates one fading, looping image per killed enemy across the fixed list of enemy types,
    /// with fade delays spaced evenly across enemiesDuration.
    /// </summary>
    public void SetEnemiesResult()
    {
        // The step is derived from this total, so if it is larger than the sum of the counts
        // passed below, the fade-ins finish before enemiesDuration.
        int totalEnemies = HeroStatistics.Instance.enemiesKilledThisRun;
        textEnemiesCount.text = "x" + totalEnemies;
        // For example, a duration of 3 seconds with 6 kills gives a step of 0.5, and lapse is
        // carried through every call so the types follow each other.
        float step = enemiesDuration / totalEnemies;
        float lapse = 0;

        // Common

        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.golemBabySlimeKilledThisRun, "BabySlime");
        // Common enemies are looked up without a culture, and the remaining groups are looked up
        // by the culture passed with each call.
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSlimeKilledThisRun, "Slime");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.woodMimicKilledThisRun, "WoodMimic");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.ironMimicKilledThisRun, "IronMimic");
        lapse = PlayCommonEnemyAnimation(step, lapse, HeroStatistics.Instance.goldMimicKilledThisRun, "GoldMimic");
        
        // Forest

        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestBabySlimeKilledThisRun, "ForestBabySlime", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestSlimeKilledThisRun, "ForestSlime", ItemMaster.Culture.Forest);

        // Desert

        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.desertBabySlimeKilledThisRun, "DesertBabySlime", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.desertSlimeKilledThisRun, "DesertSlime", ItemMaster.Culture.Desert);

        // Tech

        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techBabySlimeKilledThisRun, "TechBabySlime", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techSlimeKilledThisRun, "TechSlime", ItemMaster.Culture.Tech);

        // Golem // NÚMEROS PROVISIONALES

        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemTanglesKilledThisRun, "Tangle", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.flyingRepairGolemsKilledThisRun, "FlyingRepairGolem", ItemMaster.Culture.Golem); // OJO: Cortocircuita con el repair drone de Tech
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSoldiersKilledThisRun, "GolemSoldier", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemButlersKilledThisRun, "GolemButler", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemHeadsKilledThisRun, "GolemHead", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemKamikazesKilledThisRun, "KamikazeGolem", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.flyingKamikazesKilledThisRun, "FlyingKamikazeGolem", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemHermitsKilledThisRun, "HermitSlime", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemTurretsKilledThisRun, "GolemTurret", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemSlimeTrapsKilledThisRun, "SlimeTrap_Slime", ItemMaster.Culture.Golem);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.golemKingsKilledThisRun, "GolemKingBoss", ItemMaster.Culture.Golem);


        // Forest NÚMEROS PROVISIONALES
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestTanglesKilledThisRun, "ForestTangle", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.fruitTurretsKilledThisRun, "FruitTurret", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.venomousTanglesKilledThisRun, "VenomousTangle", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.sporeBushesKilledThisRun, "SporeBush", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.bladeTreeSproutsKilledThisRun, "BladeTreeSprout", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.windTreeSproutsKilledThisRun, "WindTreeSprout", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.spinningMushroomsKilledThisRun, "SpiningMushroom", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestSeedersKilledThisRun, "ForestSeeder", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.forestLandscaperKilledThisRun, "ForestLandscaper", ItemMaster.Culture.Forest);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.carnivorousMutaesKilledThisRun, "CarnivorousMutaeBoss", ItemMaster.Culture.Forest);

        // Desert
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.clothTanglesKilledThisRun, "ClothTangle", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.bardPuppetsKilledThisRun, "BardPuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.najaKilledThisRun, "Naja", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.firePuppetKilledThisRun, "FirePuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.katamarisKilledThisRun, "KatamariGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.lavaCatapultsKilledThisRun, "LavaCatapultGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.magicianPuppetsKilledThisRun, "MagicianPuppet", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.motherGolemsKilledThisRun, "MotherGolem", ItemMaster.Culture.Desert);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.patrolGolemsKilledThisRun, "PatrolGolem", ItemMaster.Culture.Desert);

        // Tesla
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.teslaTanglesKilledThisRun, "TeslaTangle", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.deathGeneratorsKilledThisRun, "DeathGenerator", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.electricPostsKilledThisRun, "ElectricPost", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.rechargersKilledThisRun, "Recharger", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.repairDronesKilledThisRun, "RepairDrone", ItemMaster.Culture.Tech);  // Cortocircuita con flying repair golem
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.techTurretKilledThisRun, "TechTurret", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.graafGeneratorKilledThisRun, "GraafGenerator", ItemMaster.Culture.Tech);
        lapse = PlayEnemyAnimation(step, lapse, HeroStatistics.Instance.teslaBossesKilledThisRun, "TeslaBoss", ItemMaster.Culture.Tech);

        // Run once after all enemy images exist, as for chests.
        rectTransformEnemiesBackground.GetComponent<FlexibleGridLayout>().Recalculate();
    }

    /// <summary>
    /// Returns lapse unchanged when the count is zero or no animation is registered, so absent
    /// types add no delay.
    /// </summary>
    private float PlayEnemyAnimation(float step, float lapse, int count, string name, ItemMaster.Culture culture)
    {
        if (count <= 0)
        {
            return lapse;
        }

        SpriteAnimationData data = EnemiesPrefabRegister.GetEnemyAnimation(culture, name);
        if (!data)
        {
            return lapse;
        }

        return CreateNewEnemyAnimation(step, lapse, count, data);
    }

    /// <summary>
    /// Same as PlayEnemyAnimation, but resolves the animation from the common enemy registry by
    /// name alone.
    /// </summary>
    private float PlayCommonEnemyAnimation(float step, float lapse, int count, string name)
    {
        if (count <= 0)
        {
            return lapse;
        }

        SpriteAnimationData data = EnemiesPrefabRegister.GetCommonEnemyAnimation(name);
        if (!data)
        {
            return lapse;
        }

        return CreateNewEnemyAnimation(step, lapse, count, data);
    }

    /// <summary>
    /// Adds count images that share one animation and returns the advanced lapse. For example, 3
    /// enemies with a step of 0.5 starting at 1.0 get fade delays of 1.0, 1.5 and 2.0, and the
    /// method returns 2.5.
    /// </summary>
    private float CreateNewEnemyAnimation(float step, float lapse, int count, SpriteAnimationData animation)
    {
        for (int i = 0; i < count; i++)
        {
            // Each enemy gets its own child object and Image, which Disable later destroys.
            GameObject go = rectTransformEnemiesBackground.gameObject.AddChild("Animation", true, typeof(RectTransform));
            Image image = go.AddComponent<Image>();
            image.sprite = animation.sprites[0];
            image.SetNativeSize();
            // Native size capped at 128 on each axis, then centered.
            image.rectTransform.sizeDelta = new Vector2(Mathf.Min(image.rectTransform.sizeDelta.x, 128), Mathf.Min(image.rectTransform.sizeDelta.y, 128));
            image.rectTransform.pivot = Vector2.one * 0.5f;
            // Starts fully transparent, so the sprite animation can loop from the start while the
            // fade below decides when the enemy appears.
            image.color = new Color32(255, 255, 255, 0);
            // The looping sprite tween is not tagged with _resutTweenId, so skipping completes
            // only the fade.
            animation.PlayOnImage(image, false).SetLoops(-1).SetUpdate(true);
            image.DOFade(1, 0.5f).SetUpdate(true).SetDelay(lapse).SetId(_resutTweenId);
            lapse += step;
        }
        return lapse;
    }

    /// <summary>
    /// Final state of the bag display. Runs as _total's OnComplete and is also called directly when
    /// input skips the timeline.
    /// </summary>
    private void OnAnimationsEnded()
    {
        _animationsEnded = false;

        // After a death only pocket slots are refreshed. Lost bag slots keep their filled overlay
        // until EndResult clears them.
        if (!_willDied)
        {
            for (int i = 0; i < resultSlots.Count; i++)
            {
                resultSlots[i].DestroyEffect();
                resultSlots[i].UpdateItem();
            }
        }
        else
        {
            for (int i = 0; i < Constants.GetInt("pocketSize"); i++)
            {
                resultSlots[i].DestroyEffect();
                resultSlots[i].UpdateItem();
            }
        }

        // Same visibility rule as Enable, reapplied at the end of the animations.
        replayButton.SetActive(_willDied && !_bossJustDefeated);
        replayText.SetActive(_willDied && !_bossJustDefeated);
        returnButton.SetActive(true);
        returnText.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Leaves the screen: it tears down the visuals, applies death losses to the inventory,
    /// restores default slot safety, and loads the next scene.
    /// </summary>
    private void EndResult()
    {
        // Disable runs before the kill, so the generated images and the looping portal and boss
        // tweens are cleaned up before the sequence is killed.
        Disable();
        // Kill(true) completes the sequence first, so any queued transmute or unknown-effect
        // callbacks still apply to the inventory before it is read below.
        _total.Kill(true);

        HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
        // Death cleanup: equipment in unsafe slots is moved under the recuperable parent and
        // hidden before the slot is cleared. The inventory then drops every remaining unsafe item
        // and clears its affected-slot state.
        if (_willDied)
        {
            for (int i = 0; i < inventory.slots.Length; i++)
            {
                InventorySlot slot = inventory.slots[i];
                // Only EquipmentItemMaster items are moved this way, and other unsafe items are
                // left for RemoveAllNotSafeItems.
                if (slot.item != null && !slot.isSafe && slot.item.master is EquipmentItemMaster)
                {
                    slot.item.SetParent(_recuperableParent, false);
                    slot.item.Hide();
                    inventory.SetItem(null, i);
                }
            }
            inventory.RemoveAllNotSafeItems();
            inventory.ResetAffectedSlots();
        }
        // Runs for every exit, including a survived run.
        inventory.SetDefaultSafeCondition();

        // A replay needs all three conditions, so pressing A after a survived run or a boss kill
        // goes to town.
        if (_willDied && !_bossJustDefeated && _ReplayPressed)
        {
            // Replay starts the same culture's dungeon from level 0 after resetting the hero's
            // level. It then swaps the time of day and grants the bed benefits for the saved bed
            // level.
            CameraManager.Instance.RewindPixelatedEffect(0.5f);
            HeroMerchant.Instance.ResetDungeonLevel();
            GameManager.Instance.LoadDungeonScene(DungeonManager.Instance.culture, 0, true, false, false);
            TimeManagerV2.Instance.SwapDayTime();
            // New day bonification
            ShopManager.GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
        }
        else if (_fromEmblem)
        {
            // The emblem exit uses a separate town load from the normal dungeon exit below.
            GameManager.Instance.LoadTownSceneFromEmblemPortal();
        }
        else
        {
            GameManager.Instance.LoadTownSceneFromDungeon();
        }

        // Cleared so a later EndResult call does not inherit the replay intent.
        _ReplayPressed = false;
    }


    #region Utility

    /// <summary>
    /// Adds an Image child showing the first frame at native size and returns the unscaled
    /// sprite-animation tween, so callers can add a delay and id.
    /// </summary>
    public Tween AddImageWithAnimation(RectTransform transform, SpriteAnimationData data)
    {
        GameObject go = transform.gameObject.AddChild("Animation", true, typeof(RectTransform));
        Image image = go.AddComponent<Image>();
        image.sprite = data.sprites[0];
        image.SetNativeSize();
        return data.PlayOnImage(image, false).SetUpdate(true);
    }

    /// <summary>
    /// Resolves the last damage source's animation in this order: the common registry, then the
    /// dungeon's culture, then the current room's culture. The first match wins.
    /// </summary>
    private SpriteAnimationData GetKillerAnimation()
    {
        // The name is used directly as the registry key in each lookup.
        string name = HeroMerchant.Instance.GetLastObjectToDealDamage();
        SpriteAnimationData data = EnemiesPrefabRegister.GetCommonEnemyAnimation(name);
        if (!data)
        {
            data = EnemiesPrefabRegister.GetEnemyAnimation(DungeonManager.Instance.culture, name);
        }
        if (!data)
        {
            // Only reached from SetWillResult's branch where currentDungeonRoom is not null, so
            // roomInfo can be read here.
            data = EnemiesPrefabRegister.GetEnemyAnimation(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture, name);  
        }

        return data;
    }

    #endregion

    /// <summary>
    /// Editor context-menu shortcut that runs the same teardown as closing the screen.
    /// </summary>
    [ContextMenu("Disable")]
    private void EditorDisable()
    {
        Disable();
    }

    /// <summary>
    /// Editor context-menu test: fills the run statistics with random chest and Golem-enemy counts,
    /// then opens the screen as a non-emblem exit.
    /// </summary>
    [ContextMenu("Enable")]
    private void EditorEnable()
    {
        // Random.Range with int arguments excludes the upper bound, so wood is 1 to 19, iron is 1
        // to 9, bronce is 0 to 4 and boss is 0 or 1.
        int wood = UnityEngine.Random.Range(1, 20);
        int iron = UnityEngine.Random.Range(1, 10);
        int bronce = UnityEngine.Random.Range(0, 5);
        int boss = UnityEngine.Random.Range(0, 2);
        // The total is the sum of the four counts set below. The gold chest count is not assigned,
        // so it keeps its current value.
        HeroStatistics.Instance.chestsOpenedThisRun = wood + iron + bronce + boss;
        HeroStatistics.Instance.woodenChestsOpenedThisRun = wood;
        HeroStatistics.Instance.ironChestsOpenedThisRun = iron;
        HeroStatistics.Instance.purpleChestsOpenedThisRun = bronce;
        HeroStatistics.Instance.bossChestsOpenedThisRun = boss;

        int slimes = UnityEngine.Random.Range(0, 5);
        int babySlimes = UnityEngine.Random.Range(0, 5);
        int tangles = UnityEngine.Random.Range(0, 5);
        int flyingRepairs = UnityEngine.Random.Range(0, 5);
        int soldiers = UnityEngine.Random.Range(0, 5);
        int heads = UnityEngine.Random.Range(0, 5);
        int repairs = UnityEngine.Random.Range(0, 5);

        int kamikazes = UnityEngine.Random.Range(0, 5);
        int hermits = UnityEngine.Random.Range(0, 5);
        int turrets = UnityEngine.Random.Range(0, 5);
        int traps = UnityEngine.Random.Range(0, 5);
        int kings = UnityEngine.Random.Range(0, 2);

        // Sum of all twelve random counts, so the enemy step matches the images created for these
        // types.
        int total = slimes + babySlimes + tangles + soldiers + heads + repairs + kamikazes + flyingRepairs + hermits + turrets + traps + kings;

        HeroStatistics.Instance.enemiesKilledThisRun = total;
        HeroStatistics.Instance.golemSlimeKilledThisRun = slimes;
        HeroStatistics.Instance.golemBabySlimeKilledThisRun = babySlimes;
        HeroStatistics.Instance.golemTanglesKilledThisRun = tangles;
        HeroStatistics.Instance.golemHeadsKilledThisRun = heads;
        // repairs is stored as the golem butler count, while flyingRepairs goes to the flying
        // repair golem counter.
        HeroStatistics.Instance.golemButlersKilledThisRun = repairs;
        HeroStatistics.Instance.golemSoldiersKilledThisRun = soldiers;
        HeroStatistics.Instance.flyingRepairGolemsKilledThisRun = flyingRepairs;
        HeroStatistics.Instance.golemKamikazesKilledThisRun = kamikazes;
        HeroStatistics.Instance.golemHermitsKilledThisRun = hermits;
        HeroStatistics.Instance.golemTurretsKilledThisRun = turrets;
        HeroStatistics.Instance.golemSlimeTrapsKilledThisRun = traps;
        HeroStatistics.Instance.golemKingsKilledThisRun = kings;

        // Goes through the normal Enable path, so it also reads the hero's death state and the
        // current dungeon culture.
        Enable(false);
    }
}
