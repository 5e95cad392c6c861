/*
 * Runs the player character as a scene singleton. It caches the stats, inventory and controller
 * components on its own GameObject and switches between shop and dungeon modes. It drives scene
 * swaps and the dungeon floor counter, prices and applies the pendant, emblem and mirror, and
 * resolves incoming hits through shield, absorption and health. Init must run before the rest,
 * since it fetches the sibling components, restores quests and the wishlist from the current
 * GameSlot and subscribes to GameManager, portal and time-of-day events, which OnDestroy removes.
 * Gold changes go through addGold, and quest lists are kept here until OnSave copies them into the
 * slot.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroMerchant : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance. Awake and Init set it, and OnDestroy clears it so the next
    /// lookup searches the scene again.
    /// </summary>
    private static HeroMerchant _instance;

    [HideInInspector]
    public HeroMerchantInventory heroMerchantInventory;

    [HideInInspector]
    public HeroMerchantStats heroMerchantStats;

    public HeroMerchantController heroMerchantController;

    public HeroMerchantMode currentMode = HeroMerchantMode.ShopMode;

    /// <summary>
    /// Manual switch for the emblem. The CanUseEmblem property ANDs it with the other conditions,
    /// and UseMerchantEmblem checks it on its own.
    /// </summary>
    public bool canUseEmblem = true;

    public bool canUseMirror = true;

    public bool canUsePendant = true;

    /// <summary>
    /// True only inside a dungeon, with the flag set and gold at least the current pendant price
    /// from GetPendantCost.
    /// </summary>
    public bool CanUsePendant => GameManager.Instance.IsWillInDungeon() && heroMerchantStats.gold.Value >= GetPendantCost() && canUsePendant;

    public bool CanUseEmblem
    {
        get
        {
            // Every condition must hold: inside a dungeon, no dungeon portal already open, enough
            // gold, flag set, current room neither secret nor a boss room, emblem unlocked, and
            // the dungeon's culture known.
            return GameManager.Instance.IsWillInDungeon() &&
                !GameManager.Instance._dungeonPortal &&
                GetEmblemCost() <= Instance.heroMerchantStats.gold.Value &&
                canUseEmblem &&
                !DungeonManager.Instance.currentDungeonRoom.isSecret &&
                !(DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom) &&
                UnlockedEmblem &&
                DungeonManager.Instance.culture != ItemMaster.Culture.Unknown;
        }
    }

    /// <summary>
    /// Requires the second entry of maxDungeonLevelVisited to be above 1. UnlockedMirror uses the
    /// same entry but only needs it above 0, so the mirror unlocks before the emblem.
    /// </summary>
    public bool UnlockedEmblem => GameManager.Instance.currentGameSlot.maxDungeonLevelVisited.Length > 1 && GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[1] > 1;

    public bool CanUseMirror => GameManager.Instance.IsWillInDungeon() && canUseMirror && UnlockedMirror;

    public bool UnlockedMirror => GameManager.Instance.currentGameSlot.maxDungeonLevelVisited.Length > 1 && GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[1] > 0;

    private float timeToExitCombat = 5;

    /// <summary>
    /// Quests still running. Init fills this from the save slot, and CheckQuestsCompletion and
    /// CompleteQuest remove entries once they end or expire.
    /// </summary>
    public List<ActiveQuest> activeQuests;
    /// <summary>
    /// Quests finished since the last save. OnSave moves them into the slot's completedQuests and
    /// then empties this list.
    /// </summary>
    public List<ActiveQuest> completedQuests;

    public string localizationFile;
    private bool _isGodModeEnabled;

    /// <summary>
    /// Floor counter within the current dungeon run. LoadDungeonScene sets it to -1 and the
    /// following increment makes the first floor 0. It is reset to 0 on returning to town and feeds
    /// both pendant and emblem pricing.
    /// </summary>
    private int _currentDungeonLevel;
    private Vector3 _lastPendantPosition;
    private DungeonManager _lastPendantDungeon;
    /// <summary>
    /// Culture of the last dungeon entered, starting as Golem after Init. Pendant pricing and the
    /// scene-swap helpers use it to re-enter the same dungeon.
    /// </summary>
    private ItemMaster.Culture _lastDungeonCulture;

    public SpriteDepthOrderRender depthOrderer;

    /// <summary>
    /// Name passed as damageSource by the latest DealDamageToPlayer call, readable through
    /// GetLastObjectToDealDamage.
    /// </summary>
    private string _lastObjectToDealDamage;

    private bool isInCombat;

    /// <summary>
    /// Raised with the new floor index right after a dungeon floor load is requested.
    /// </summary>
    public static event Action<int> OnFloorChange;

    public static event Action OnDie;

    /// <summary>
    /// Raised on every assignment to IsInCombat, even when the value does not change.
    /// </summary>
    public static event Action<bool> OnCombatStanceChange;

    /// <summary>
    /// Instance events, unlike the static ones. They fire only on a real transition out of or into
    /// combat.
    /// </summary>
    public event Action ExitInCombat;

    public event Action EnteredInCombat;

    /// <summary>
    /// True when no active quest ends on the given day. Checking against activeQuests lets a caller
    /// avoid scheduling two quests for the same completion day.
    /// </summary>
    public bool IsDayFreeOfQuests(int completeDay) => activeQuests.Find(x => x.completeDay == completeDay) == null;

    /// <summary>
    /// Receives the health damage left after the shield and absorption (0 when a shield charge took
    /// the hit) and the source name.
    /// </summary>
    public static event Action<float, string> OnDealedDamage;
    public WishlistManager wishlistManager;

    public enum DamageType
    {
        Normal,
        ItemDrain,
        Slam,
        Bite
    }

    public enum HeroMerchantMode
    {
        DungeonMode,
        ShopMode
    }

    #region Properties
    public bool isGodModeEnabled => _isGodModeEnabled;

    /// <summary>
    /// Lazily finds the component in the scene when no instance is registered. After OnDestroy the
    /// next access searches again and may return null if none exists.
    /// </summary>
    public static HeroMerchant Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HeroMerchant>();
            }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Clones the given effect's GameObject, activates the Effect on the clone and returns the
    /// clone. Null input returns null without creating anything.
    /// </summary>
    public Effect AddEffect(Effect effect)
    {
        if (effect != null)
        {
            GameObject newGameObject = Instantiate(effect.gameObject);
            Effect ef = newGameObject.GetComponent<Effect>();
            ef.SetActive(true);
            return ef;
        }
        return null;
    }

    public bool IsInCombat
    {
        get
        {
            return isInCombat;
        }
        // Side effects run only on a change of state: entering combat hides the bag info, and
        // leaving combat shows it again when panels may open. The field is updated after those
        // handlers run, so they still see the old value.
        set
        {
            if (value)
            {
                if (!isInCombat)
                {
                    EnteredInCombat?.Invoke();
                    HUDManager.Instance.HideBagInfo();
                }
            }
            else
            {
                if (isInCombat)
                {
                    ExitInCombat?.Invoke();
                    if (GUIManager.Instance.canOpenPanels)
                    {
                        HUDManager.Instance.ShowBagInfo();
                    }
                }
            }
            isInCombat = value;
            OnCombatStanceChange?.Invoke(isInCombat);
        }
    }

    public static int GetPendantCost()
    {
        // Price is the configured base for the last dungeon culture scaled by floor. For example,
        // a base of 1000 with an increment of 0.1 on floor 2 gives 1000 * 1.2 = 1200, truncated to
        // int. It reads _instance directly rather than Instance.
        return (int)(Constants.GetIntArray("merchantPendantNeededMoney")[(int)_instance._lastDungeonCulture] * (1 + (Constants.GetFloat("pendantIncrementPerLevel") * _instance._currentDungeonLevel)));
    }

    public static int GetEmblemCost()
    {
        // Same formula as the pendant, but the base is indexed by the live DungeonManager culture
        // and the floor comes from GetDungeonLevel.
        return (int)(Constants.GetIntArray("merchantEmblemNeededMoney")[(int)DungeonManager.Instance.culture] * (1 + (Constants.GetFloat("emblemIncrementPerLevel") * Instance.GetDungeonLevel())));
    }

    public void ExitCombatState()
    {
        Debug.Log("Exiting combat state");
        IsInCombat = false;
    }

    /// <summary>
    /// Keeps the first instance found. Any later HeroMerchant destroys its whole GameObject, so
    /// only one survives across scenes.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = gameObject.GetComponent<HeroMerchant>();
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }


    /// <summary>
    /// Must run before anything else here, because the sibling components are fetched and
    /// initialised first and the mode change below already uses the controller and stats.
    /// </summary>
    public void Init()
    {
        _instance = this;
        heroMerchantStats = this.gameObject.GetComponent<HeroMerchantStats>();
        heroMerchantInventory = this.gameObject.GetComponent<HeroMerchantInventory>();
        heroMerchantController = this.gameObject.GetComponent<HeroMerchantController>();

        heroMerchantStats.Init();
        heroMerchantInventory.Init();
        heroMerchantController.Init();

        // Test sessions start directly in dungeon mode, and every other start is placed in shop
        // mode at the InitialPosition marker.
        if (GameManager.Instance.isTest)
        {
            ChangeToDungeonModeWithReposition();
        }
        else
        {
            ChangeToShopModeWithReposition();
        }

        _lastDungeonCulture = ItemMaster.Culture.Golem;

        // Rebuilds the active quest list from the save, and also regenerates each quest's item
        // through QuestManager.
        activeQuests = new List<ActiveQuest>();
        foreach (var quest in GameManager.Instance.currentGameSlot.willActiveQuests)
        {
            activeQuests.Add(quest);
            QuestManager.GenerateItemForQuest(quest.quest);
        }

        wishlistManager = new WishlistManager();
        wishlistManager.LoadFromString(GameManager.Instance.currentGameSlot.willWishlistedRecipes);

        // Sets the field directly so no combat events fire during setup. Each subscription below
        // has a matching removal in OnDestroy.
        this.isInCombat = false;
        WorldDungeonDoor.OnDungeonPortalActivate += LoadDungeonScene;
        GameManager.Instance.OnTownLoaded += this.OnLevelTownWasLoaded;
        GameManager.Instance.OnTownLoaded += RepositionInShopPortal;
        GameManager.Instance.OnTownLoadedFromMainMenu += RepositionInShopOrDungeon;
        GameManager.Instance.OnDungeonLoaded += OnLevelDungeonWasLoaded;
        GameManager.Instance.OnTownLoaded += ChangeModeOnSceneLoaded;
        GameManager.Instance.OnTownLoadedFromMainMenu += ChangeModeOnSceneLoaded;
        GameManager.Instance.OnSaveToDungeon += OnSave;
        GameManager.Instance.OnSaveFromDungeon += OnSave;
        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
    }

    /// <summary>
    /// Every time-of-day change re-checks quests, so expired ones fail as soon as their deadline
    /// passes.
    /// </summary>
    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        CheckQuestsCompletion();
    }

    /// <summary>
    /// Drops one random item at the player's position and schedules itself again 1.5 seconds later.
    /// CancelInvoke first keeps repeated calls from stacking several timers.
    /// </summary>
    private void DropRandomItem()
    {
        ItemMaster item = ItemDatabase.GetItems(null).GetRandom();
        if (item != null)
        {
            var stack = ItemStack.Create(item, 1);
            stack.Drop(transform.position, 30, null);
        }
        CancelInvoke(nameof(DropRandomItem));
        Invoke(nameof(DropRandomItem), 1.5f);
    }

    /// <summary>
    /// Expires overdue quests first so they are saved as completed rather than active. It then
    /// rewrites the slot's active list and adds the completed quests keyed by completeDay.
    /// </summary>
    private void OnSave(GameSlot slot)
    {
        CheckQuestsCompletion();
        slot.willActiveQuests.Clear();
        for (int i = 0; i < activeQuests.Count; i++)
        {
            slot.willActiveQuests.Add(activeQuests[i]);
        }
        for (int i = 0; i < completedQuests.Count; i++)
        {
            slot.completedQuests.Add(completedQuests[i].completeDay, completedQuests[i]);
        }
        // Clearing after the copy keeps a later save from adding the same completed quests again.
        this.completedQuests.Clear();
        slot.willWishlistedRecipes = this.wishlistManager.SaveToString();
    }

    /// <summary>
    /// A quest expires when its day is in the past, or is today and it is now afternoon. Such
    /// quests are marked failed and finished through CompleteQuest.
    /// </summary>
    public void CheckQuestsCompletion()
    {
        int currentTotalDays = MoonlighterCalendar.TotalDays;
        for (int i = 0; i < activeQuests.Count; i++)
        {
            var activeQuest = activeQuests[i];
            if (activeQuest.completeDay < currentTotalDays || (activeQuest.completeDay == currentTotalDays && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon))
            {
                activeQuest.failed = true;
                CompleteQuest(activeQuest);
                // CompleteQuest removes the quest from activeQuests, which shifts the later
                // entries down one place. Stepping i back keeps the next quest from being skipped.
                i--;
            }
        }
        activeQuests.RemoveAll(x => x.completeDay < currentTotalDays || (x.completeDay == currentTotalDays && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon));
    }

    /// <summary>
    /// Marks the quest done, removes every copy of its kill-target item from the shop and records
    /// it in completedQuests, but only the first time. It always removes the quest from
    /// activeQuests, so calling it twice is harmless.
    /// </summary>
    public void CompleteQuest(ActiveQuest activeQuest)
    {
        if (!activeQuest.completed)
        {
            activeQuest.completed = true;

            var item = ItemDatabase.GetItemByName(activeQuest.quest.killQuestTarget);
            if (item != null)
            {
                ShopManager.Instance.RemoveItems(item, ShopManager.Instance.GetItemCount(item));
            }

            completedQuests.Add(activeQuest);
        }
        activeQuests.RemoveAll(x => x == activeQuest);
    }

    /// <summary>
    /// Unsubscribes only while the managers still exist. The bool casts use Unity's
    /// destroyed-object check, which matters during scene teardown.
    /// </summary>
    public void OnDestroy()
    {
        _instance = null;
        if ((bool)GameManager.Instance)
        {
            WorldDungeonDoor.OnDungeonPortalActivate -= LoadDungeonScene;
            GameManager.Instance.OnTownLoaded -= this.OnLevelTownWasLoaded;
            GameManager.Instance.OnTownLoaded -= RepositionInShopPortal;
            GameManager.Instance.OnTownLoadedFromMainMenu -= RepositionInShopOrDungeon;
            GameManager.Instance.OnDungeonLoaded -= OnLevelDungeonWasLoaded;
            GameManager.Instance.OnTownLoaded -= ChangeModeOnSceneLoaded;
            GameManager.Instance.OnTownLoadedFromMainMenu -= ChangeModeOnSceneLoaded;
            GameManager.Instance.OnSaveToDungeon -= OnSave;
            GameManager.Instance.OnSaveFromDungeon -= OnSave;
        }

        if ((bool)TimeManagerV2.Instance)
        {
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
        }
    }

    /// <summary>
    /// Debug-only shortcuts, each needing Left Shift held: C repositions, H adds a potion, Q
    /// teleports to the room's camera point, T swaps scenes and B jumps to the floor's end.
    /// </summary>
    private void Update()
    {
        if (GameManager.IsDebugEnabled)
        {
            if (Input.GetKeyDown(KeyCode.C) && Input.GetKey(KeyCode.LeftShift))
            {
                RepositionInShopOrDungeon();
            }

            if (Input.GetKeyDown(KeyCode.H) && Input.GetKey(KeyCode.LeftShift))
            {
                ItemStack item = heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
                // Three cases: an equipped potion stack with room gets one more, an empty slot
                // gets a new one-potion stack, and a full stack sends a new potion to the bag.
                if (item && item.FreeStack > 0)
                {
                    item.Quantity += 1;
                    heroMerchantInventory.SetEquippedItemByType(item, HeroMerchantInventory.EquipmentSlot.Potion);
                }
                else if (!item)
                {
                    ItemMaster itemMaster = ItemDatabase.GetItemByName("HP Potion I");
                    item = ItemStack.Create(itemMaster, 1);
                    heroMerchantInventory.SetEquippedItemByType(item, HeroMerchantInventory.EquipmentSlot.Potion);
                }
                else
                {
                    ItemMaster itemMaster = ItemDatabase.GetItemByName("HP Potion I");
                    item = ItemStack.Create(itemMaster, 1);
                    // When the bag takes the potion by merging it into an existing stack, the new
                    // stack is left with quantity 0 and its GameObject is destroyed.
                    if (heroMerchantInventory.TryAddItem(item) && item.Quantity == 0)
                    {
                        Destroy(item.gameObject);
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.Q) && Input.GetKey(KeyCode.LeftShift))
            {
                DungeonManager _dungeonManager = DungeonManager.Instance;
                if (_dungeonManager != null)
                {
                    heroMerchantController.TeleportTo(_dungeonManager.currentDungeonRoom.cameraObjective.transform.position);
                }
            }

            if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.LeftShift) && GameManager.Instance.NotLoadingScene && GUIManager.Instance.canOpenPanels)
            {
                SwapTestScene();
            }

            if (Input.GetKeyDown(KeyCode.B) && Input.GetKey(KeyCode.LeftShift))
            {
                TeleportToFloorEnd();
            }
        }
    }

    /// <summary>
    /// Leaves the current room and jumps near the exit of the floor. With a boss room it lands 40
    /// units below the boss door, and without one it lands a quarter of the way from the next-level
    /// door toward its room's centre. In both cases the camera and current room switch to match,
    /// and the room is activated because it may be inactive.
    /// </summary>
    public void TeleportToFloorEnd()
    {
        DungeonManager _dungeonManager = DungeonManager.Instance;
        if (_dungeonManager != null)
        {
            _dungeonManager.currentDungeonRoom.ExitRoom();

            if (_dungeonManager.bossRoom != null)
            {
                heroMerchantController.TeleportTo(_dungeonManager.bossRoom.bossRoomEnterDoor.transform.position - new Vector3(0, 40, 0));
                CameraManager.Instance.followTarget = _dungeonManager.bossRoom.bossRoomEnterDoor.previousRoom.cameraObjective.gameObject;
                CameraManager.Instance.TeleportCameraToPoint(_dungeonManager.bossRoom.bossRoomEnterDoor.previousRoom.cameraObjective.gameObject);
                _dungeonManager.currentDungeonRoom = _dungeonManager.bossRoom.bossRoomEnterDoor.doorRoom;
                _dungeonManager.currentDungeonRoom.gameObject.SetActive(true);
            }
            else
            {
                // Searches inactive children too, since the door's room may not be active yet.
                NextLevelDoor nextLevelDoor = DungeonManager.Instance.GetComponentInChildren<NextLevelDoor>(true);
                heroMerchantController.TeleportTo(nextLevelDoor.transform.position + (nextLevelDoor.doorRoom.transform.position - nextLevelDoor.transform.position) * 0.25f);
                CameraManager.Instance.followTarget = nextLevelDoor.doorRoom.cameraObjective.gameObject;
                CameraManager.Instance.TeleportCameraToPoint(nextLevelDoor.doorRoom.cameraObjective.gameObject);
                _dungeonManager.currentDungeonRoom = nextLevelDoor.doorRoom;
                _dungeonManager.currentDungeonRoom.gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// Starts a new run in a dungeon. The level is set to -1 so the increment in
    /// LoadNextLevelDungeonScene makes the first floor 0.
    /// </summary>
    public void LoadDungeonScene(ItemMaster.Culture culture, bool istest = false)
    {
        _lastDungeonCulture = culture;
        _currentDungeonLevel = -1;
        LoadNextLevelDungeonScene(culture, istest);
        heroMerchantController.UpdateTrailByCulture(culture);
    }

    /// <summary>
    /// Carrega a cena da próxima fase da dungeon
    /// </summary>
    public void LoadNextLevelDungeonScene(ItemMaster.Culture culture, bool istest = false)
    {
        _currentDungeonLevel++;

        // Reaching floor 1 of the Golem dungeon outside test mode unlocks the rival, once.
        if (!istest && culture == ItemMaster.Culture.Golem && _currentDungeonLevel == 1)
        {
            if (!GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalAvailable)
            {
                GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockRival();
            }
        }

        // Requests the load and then announces the new floor. The slot is not saved before
        // loading.
        GameManager.Instance.LoadDungeonScene(culture, _currentDungeonLevel, isStairs: true, isTest: istest, saveBeforeLoading: false);
        OnFloorChange?.Invoke(_currentDungeonLevel);
    }

    public void LoadDungeonSceneWithLastCulture()
    {
        LoadNextLevelDungeonScene(this._lastDungeonCulture);
    }

    /// <summary>
    /// Returns to town, resets the floor counter and switches the trail to the Merchant culture.
    /// </summary>
    public void LoadTownScene()
    {
        GameManager.Instance.LoadTownSceneFromDungeon();
        _currentDungeonLevel = 0;
        heroMerchantController.UpdateTrailByCulture(ItemMaster.Culture.Merchant);
    }

    public void SwapTestScene()
    {
        if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            LoadTownScene();
        }
        else
        {
            LoadDungeonScene(_lastDungeonCulture, false);
        }
    }

    /// <summary>
    /// Going from town to dungeon, a town visit reached through the emblem portal returns through
    /// that portal and clears the flag, while other visits start a fresh run in the last culture.
    /// From a dungeon it returns to town.
    /// </summary>
    public void SwapScene()
    {
        if (GameManager.Instance.IsTownSceneLoaded())
        {
            if (GameManager.Instance.isSceneLoadedFromEmblemPortal)
            {
                GameManager.Instance.LoadDungeonSceneFromEmblemPortal();
                ChangeToDungeonMode();
                GameManager.Instance.isSceneLoadedFromEmblemPortal = false;
            }
            else
            {
                LoadDungeonScene(_lastDungeonCulture);
            }
        }
        else if (GameManager.Instance.IsDungeonSceneLoaded())
        {
            LoadTownScene();
        }
    }

    public void DestroyEffects()
    {
        // Destroys every registered effect that targets the player. Entries whose objects are
        // already gone are skipped by the Unity null check.
        MoonlighterEffectRegistry.GetEffects(MoonlighterEffect.EffectDamageTarget.Player).ForEach(x =>
        {
            if (x)
            {
                x.Destroy();
            }
        });
    }

    /// <summary>
    /// Death cleanup: plays the pixel effect, unlocks panels, removes player effects, deactivates
    /// any active trigger and raises OnDie. An achievement unlocks when the bag is full at death.
    /// </summary>
    public void OnWillDeathAnimationEnded()
    {
        PlayPixelatedEffect(1.5f);
        GUIManager.Instance.AllowPanelChange();

        DestroyEffects();

        if (heroMerchantController._activatedTrigger && heroMerchantController._activatedTrigger.IsActive)
        {
            heroMerchantController._activatedTrigger.DeactivateWithCollider();
        }

        OnDie?.Invoke();

        if (heroMerchantInventory.GetBagItemCount() >= heroMerchantInventory.slots.Length)
        {
            EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("DEATH_INVENTORY_FULL");
        }
    }

    /// <summary>
    /// Charges the pendant price and clears the active trigger so it cannot be used again. It then
    /// closes the open panel and pauses, and the controller's pendant sequence calls OnPendantUsed
    /// when it finishes.
    /// </summary>
    public void UseMerchantPendant()
    {
        if (CanUsePendant)
        {
            addGold(-GetPendantCost());

            if (heroMerchantController._activatedTrigger != null)
            {
                heroMerchantController._activatedTrigger.DeactivateWithCollider();
                heroMerchantController._activatedTrigger.BlockInteraction();
                heroMerchantController._activatedTrigger = null;
            }

            // Disable panels
            GUIManager.Instance.canOpenPause = false;
            // Panel changes are allowed just long enough to close the current panel, then locked
            // again so nothing opens during the pendant sequence.
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.PreventPanelChange();
            HUDManager.Instance.DisableBossHealthBarAndName();
            heroMerchantController.UsePendant(OnPendantUsed);
            GameManager.Instance.PauseGame(0f);
        }
    }

    /// <summary>
    /// Opens the results panel under the same allow, change, lock pattern used when the pendant was
    /// triggered.
    /// </summary>
    private void OnPendantUsed()
    {
        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.GoToResultsPanel(false, false);
        GUIManager.Instance.PreventPanelChange();
    }

    /// <summary>
    /// Checks its own conditions instead of CanUseEmblem. It also needs the room cleared and the
    /// player out of combat, and charges gold before the portal opens at the player's position.
    /// </summary>
    public void UseMerchantEmblem()
    {
        if (!canUseEmblem)
        {
            return;
        }

        if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom.isSecret)
        {
            return;
        }

        UnityEngine.Debug.Log("Using merchant emblem");

        int emblemCost = GetEmblemCost();
        if (GameManager.Instance.IsDungeonSceneLoaded() && heroMerchantStats.gold.Value >= emblemCost && DungeonManager.Instance.currentDungeonRoom.isRoomCleared && !IsInCombat)
        {
            addGold(-emblemCost);
            GameManager.Instance.OpenPortalInDungeon(transform.position);
            GUIManager.Instance.DisableCurrentPanel();
        }
    }

    /// <summary>
    /// Pays a random share of the stack's value, floored at a configured minimum. For example, a
    /// price of 100, a quantity of 3 and a multiplier of 0.5 give 150. The stack itself is not
    /// removed here.
    /// </summary>
    public void UseMerchantMirror(ItemStack stack)
    {
        float random = UnityEngine.Random.Range(Constants.GetFloat("minMirrorPercentage"), Constants.GetFloat("maxMirrorPercentage"));
        int itemValue = ItemPriceManager.Instance.GetCorrectPrice(stack.master);

        int totalValue = (int)(itemValue * stack.Quantity * random);
        totalValue = Mathf.Max(Constants.GetInt("minMirrorTotalGold"), totalValue);

        addGold(totalValue);
    }

    /// <summary>
    /// Puts the character into town state: wooden step sound, armour hidden, animators set to shop
    /// mode, weapon, attack and speed state reset, attacks off and health restored.
    /// </summary>
    public void ChangeToShopMode()
    {
        Debug.Log("Changing to shop mode");
        heroMerchantController.SetStepSound("will_step_town_wood");
        currentMode = HeroMerchantMode.ShopMode;
        heroMerchantController.HideHeroMerchantArmor();

        //Animator Change
        if (heroMerchantController.characterAnimator != null)
        {
            heroMerchantController.characterAnimator.SetTrigger("ChangeToShopMode");
            heroMerchantController.characterAnimator.SetBool("IsShopMode", true);
            heroMerchantController.SetArmorAnimatorTrigger("ChangeToShopMode");
        }

        heroMerchantController.SetDefaultMode();
        Instance.heroMerchantController.ResetCurrentWeaponAnimator();
        Instance.heroMerchantController.ResetCharacterSecondaryAttacks();
        Instance.heroMerchantController.ResetSpeedFactor();
        Instance.heroMerchantController.StopVibration();
        Instance.heroMerchantController.DisableAbilityTrail();
        heroMerchantController.canAttack = false;
        heroMerchantStats.RecoverAllHealth();
    }

    /// <summary>
    /// Shows the armour and enables attacks. Setting IsInCombat to false raises ExitInCombat if the
    /// character was in combat.
    /// </summary>
    public void ChangeToDungeonMode()
    {
        Debug.Log("Changing to dungeon mode");
        currentMode = HeroMerchantMode.DungeonMode;
        heroMerchantController.ShowHeroMerchantArmor();

        //Animator Change
        if (heroMerchantController.characterAnimator != null)
        {
            heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
            heroMerchantController.characterAnimator.SetBool("IsShopMode", false);
        }

        heroMerchantController.SetDefaultMode();
        heroMerchantController.canAttack = true;

        IsInCombat = false;
        heroMerchantController.ResetSpeedFactor();
    }

    private void InitializeLocalization(string filepath)
    {
    }

    /// <summary>
    /// Runs only when a boss culture was recorded and the character is alive. It restores control
    /// and places the character at the first PortalInitialPosition marker, or at the origin if
    /// there is none.
    /// </summary>
    private void OnLevelTownWasLoaded()
    {
        // Se acabou de testar e está morto por algum motivo, não queremos ativar esse tipo de movimento inicial na cidade
        if (!heroMerchantStats.isDead && GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Unknown)
        {
            heroMerchantStats.RecoverAllHealth();
            heroMerchantController.ResetSpeedFactor();
            heroMerchantController.ResetCurrentWeaponAnimator();
            heroMerchantController.EnableMoveInput();
            heroMerchantController.canAttack = true;
            List<GameObject> objs = new List<GameObject>(GameObject.FindGameObjectsWithTag("PortalInitialPosition"));
            if (objs.Count != 0)
            {
                this.transform.localPosition = objs[0].transform.position;
            }
            else
            {
                this.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// The tutorial and emblem-portal arrivals keep their own setup, so the art, movement and
    /// attacks are enabled only for normal dungeon loads.
    /// </summary>
    private void OnLevelDungeonWasLoaded(bool isTutorial)
    {
        if (!isTutorial && !GameManager.Instance.isSceneLoadedFromEmblemPortal)
        {
            heroMerchantController.EnableHeroMerchantArt(true);
            heroMerchantController.EnableMoveInput();
            heroMerchantController.canAttack = true;
        }
    }

    /// <summary>
    /// Shop mode plus placement at the first InitialPosition marker (the origin if there is none).
    /// It then refreshes the InControl input setup and restores health.
    /// </summary>
    public void ChangeToShopModeWithReposition()
    {
        ChangeToShopMode();
        List<GameObject> objs = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));
        if (objs.Count != 0)
        {
            this.transform.localPosition = objs[0].transform.position;
        }
        else
        {
            this.transform.localPosition = Vector3.zero;
        }
        InputManager.SetupInternal();
        heroMerchantStats.RecoverAllHealth();
    }

    /// <summary>
    /// Dungeon mode version of the above. It ends by clearing invincibility through SetVencible
    /// instead of healing.
    /// </summary>
    public void ChangeToDungeonModeWithReposition()
    {
        ChangeToDungeonMode();
        List<GameObject> objs = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));
        if (objs.Count != 0)
        {
            this.transform.localPosition = objs[0].transform.position;
        }
        else
        {
            this.transform.localPosition = Vector3.zero;
        }
        InputManager.SetupInternal();
        heroMerchantStats.SetVencible();
    }

    /// <summary>
    /// With the Developer culture recorded and the character alive, the camera is set to the town
    /// area and the character moves to the portal marker. With any other culture only the camera
    /// changes, to the dungeon entrances area.
    /// </summary>
    public void RepositionInShopPortal()
    {
        if (GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Developer && !heroMerchantStats.isDead)
        {
            List<GameObject> objs = new List<GameObject>(GameObject.FindGameObjectsWithTag("PortalInitialPosition"));
            CameraManager.Instance.SetTownArea();
            CameraManager.Instance.SetFollowTarget(null);
            if (objs.Count != 0)
            {
                transform.position = objs[0].transform.position;
                // Sets the transform and asks the Rigidbody2D to move there too, so the physics
                // body ends up at the same place.
                GetComponent<Rigidbody2D>().MovePosition(objs[0].transform.position);
            }
            else
            {
                transform.position = Vector3.zero;
                GetComponent<Rigidbody2D>().MovePosition(Vector3.zero);
            }
        }
        else if (GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer)
        {
            CameraManager.Instance.SetDungeonEntrancesArea();
            CameraManager.Instance.SetFollowTarget(null);
        }
    }

    /// <summary>
    /// In town the camera first moves to the shop's storage point. The character then goes to the
    /// first InitialPosition marker, and only when no marker exists does it go to the origin and
    /// show the bag info.
    /// </summary>
    public void RepositionInShopOrDungeon()
    {
        if (GameManager.Instance.IsTownSceneLoaded())
        {
            CameraManager.Instance.MoveTo(position: ShopManager.Instance.references.storageCameraPoint.position);
        }

        List<GameObject> objs = new List<GameObject>(GameObject.FindGameObjectsWithTag("InitialPosition"));
        if (objs.Count != 0)
        {
            transform.position = objs[0].transform.position;
            GetComponent<Rigidbody2D>().MovePosition(objs[0].transform.position);
        }
        else
        {
            transform.position = Vector3.zero;
            GetComponent<Rigidbody2D>().MovePosition(Vector3.zero);
            HUDManager.Instance.ShowBagInfo();
        }
    }

    /// <summary>
    /// Skips dead characters. The scene named Dungeon and any town entry not from the main menu
    /// give dungeon mode, while a town reached from the main menu gives shop mode.
    /// </summary>
    public void ChangeModeOnSceneLoaded()
    {
        if (!heroMerchantStats.isDead)
        {
            if (Application.loadedLevelName == "Dungeon")
            {
                ChangeToDungeonMode();
            }
            else if (GameManager.Instance.isTownLoadedFromMainmenu)
            {
                ChangeToShopMode();
            }
            else
            {
                ChangeToDungeonMode();
            }
        }
    }

    public void PlayPixelatedEffect(float duration)
    {
        CameraManager.Instance.PlayPixelatedEffect(duration);
    }

    public void SetPixelatedEffet(float value)
    {
        CameraManager.Instance.SetPixelBoyShaderValue(value);
    }

    /// <summary>
    /// Applies a signed change and floors the total at 0. For example, 50 gold with -80 becomes 0.
    /// The HUD receives the requested amount even when the floor cut it short.
    /// </summary>
    public void addGold(int amount)
    {
        if ((int)heroMerchantStats.gold.Value + amount > 0)
        {
            heroMerchantStats.gold.Value += amount;
        }
        else
        {
            heroMerchantStats.gold.Value = 0;
        }
        GUIManager.Instance.HUDSPanel.UpdateGoldQuantity(amount, heroMerchantStats.gold.Value);
    }

    public string GetLastObjectToDealDamage()
    {
        return this._lastObjectToDealDamage;
    }

    /// <summary>
    /// Sets both the cap and the current value, so the absorption pool starts full.
    /// </summary>
    public void SetAbsorption(float absorption)
    {
        this.heroMerchantStats.absorption.maxValue = absorption;
        this.heroMerchantStats.absorption.Value = absorption;
    }

    /// <summary>
    /// Resolves a hit in order: shield charge, then absorption, then health. Dead characters ignore
    /// hits.
    /// </summary>
    public void DealDamageToPlayer(float attackStrength, string damageSource, DamageType type = DamageType.Normal)
    {
        if (!heroMerchantStats.isDead)
        {
            float hitStrength = attackStrength;
            float targetDefense = heroMerchantStats.defense.Value;
            float calculatedDamage = CalcHitDamage(hitStrength, targetDefense);
            float targetCurrentHealthPlusShield = heroMerchantStats.currentHealth.Value + heroMerchantStats.absorption.Value;
            // This reduces to calculatedDamage clamped to [0, health + absorption]. For example,
            // 100 health, 20 absorption and 30 calculated damage give 30.
            float healthAfterHit = Mathf.Clamp(targetCurrentHealthPlusShield - (targetCurrentHealthPlusShield - calculatedDamage), 0, targetCurrentHealthPlusShield);

            // While an inventory panel is open, the hit closes it and starts a delayed slow-motion
            // effect that runs on real time.
            if (healthAfterHit >= 0 && GUIManager.Instance.CurrentInventory)
            {
                GUIManager.Instance.DisableCurrentPanel();
                DOVirtual.DelayedCall(Constants.GetFloat("damagedEffectTimeScaleDelay"), this.PlayDamagedTimeScaleEffect, true);
                heroMerchantController.VibrateForTime(Constants.GetFloat("willDamagedVibrationIntensity"), Constants.GetFloat("willDamagedVibrationDuration"));
            }

            this._lastObjectToDealDamage = damageSource;

            // A shield charge absorbs the whole hit: one charge is used, damage drops to 0 and a
            // one-second invincibility window starts.
            if (heroMerchantStats.shield.Value > 0)
            {
                heroMerchantStats.shield.Value--;
                healthAfterHit = 0;
                heroMerchantStats.SetInvencible(1);
                heroMerchantController.StartPlayingInvencibilityEffect(1f, 0.2f);
                heroMerchantController.SetIntangibleMode();
                PlayShieldAnimation();
                QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(calculatedDamage, transform.position, (float)heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);
            }

            // Absorption takes the hit first and the rest reaches health. For example, 30 damage
            // against 20 absorption leaves 10 for health.
            if (healthAfterHit > 0 && heroMerchantStats.absorption.Value > 0)
            {
                float newHealthAfterHit = Mathf.Max(0, healthAfterHit - heroMerchantStats.absorption.Value);
                heroMerchantStats.absorption.Value -= healthAfterHit;
                healthAfterHit = newHealthAfterHit;

                MasterAudio.PlaySound("will_damaged");
                QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(calculatedDamage, transform.position, heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);

                heroMerchantStats.SetInvencible(1);
                heroMerchantController.StartPlayingInvencibilityEffect(1f, 0.2f);
                heroMerchantController.SetIntangibleMode();
            }

            if (healthAfterHit > 0)
            {
                heroMerchantStats.currentHealth.Value -= healthAfterHit;
                MasterAudio.PlaySound("will_damaged");
                QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(calculatedDamage, transform.position, heroMerchantStats.currentHealth.maxValue, heroMerchantStats.currentHealth.Value, gameObject, false);

                heroMerchantStats.SetInvencible(1);
                heroMerchantController.StartPlayingInvencibilityEffect(1f, 0.2f);
                heroMerchantController.SetIntangibleMode();

                // Damage over time skips the screen shake and the red flash. Shake strength scales
                // with damage as a share of max health.
                if (damageSource != "DamageOverTime")
                {
                    CameraManager.Instance.Rumble(Constants.GetFloat("damagedScreenShakeDuration"), (healthAfterHit / heroMerchantStats.currentHealth.maxValue) * Constants.GetFloat("damagedScreenShakeForce"), UnityEngine.Random.insideUnitSphere.normalized);

                    // Outline vermelha igual do doom
                    GUIManager.Instance.Flash(new Color(1f, 0f, 0f, 0.5f), 0.02f);
                }
            }

            // Listeners receive the health damage after shield and absorption, which is 0 when a
            // shield charge blocked the hit.
            OnDealedDamage?.Invoke(healthAfterHit, damageSource);

            heroMerchantController.VibrateForTime(Constants.GetFloat("willDamagedVibrationIntensity"), Constants.GetFloat("willDamagedVibrationDuration"));

            // Item-drain hits also make the inventory drop three random items.
            if (type == DamageType.ItemDrain)
            {
                heroMerchantInventory.DropRandomItems(3);
            }
        }
    }

    public void PlayDamagedTimeScaleEffect()
    {
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("damagedEffectTimeScale"), Constants.GetFloat("damagedEffectTimeScaleDuration"));
    }

    /// <summary>
    /// Defense reduces a hit by that percentage, and the reduction is rounded to an integer. For
    /// example, strength 50 and defense 25 give RoundToInt(12.5) = 12, so 38 damage, and the result
    /// never goes below 0.
    /// </summary>
    public virtual float CalcHitDamage(float hitStrength, float targetDefense)
    {
        float damage = Mathf.RoundToInt(hitStrength * (targetDefense / 100));
        return Mathf.Clamp(hitStrength - damage, 0, Mathf.Infinity);
    }

    public int GetDungeonLevel()
    {
        return _currentDungeonLevel;
    }

    public void ResetDungeonLevel()
    {
        _currentDungeonLevel = 0;
    }

    public void DoDeathVibration()
    {
        heroMerchantController.DoDeathVibration();
    }

    #region Debug

    /// <summary>
    /// Debug helper that heals, calls SetInvencible(0) and enables flying.
    /// </summary>
    [ContextMenu("Set God Mode")]
    public void SetGodMode()
    {
        heroMerchantStats.RecoverAllHealth();
        heroMerchantStats.SetInvencible(0);
        SetFlying(true);
        _isGodModeEnabled = true;
    }

    private bool _flying;
    private LayerMask previousLayerToGodMode;
    /// <summary>
    /// Enabling saves the current layer before the controller switches to the flying layer, and
    /// disabling restores the saved layer, so disabling relies on an earlier enable.
    /// </summary>
    public void SetFlying(bool newFlying)
    {
        _flying = newFlying;
        if (_flying)
        {
            previousLayerToGodMode = gameObject.layer;
            heroMerchantController.SetFlyingLayer();
        }
        else
        {
            gameObject.layer = previousLayerToGodMode;
        }
    }

    [ContextMenu("Set Normal Mode")]
    public void SetNormalMode()
    {
        heroMerchantStats.SetVencible();
        SetFlying(false);
        _isGodModeEnabled = false;
    }

    public bool IsGodModeEnabled()
    {
        return _isGodModeEnabled;
    }

    #endregion

    internal bool IsFlying()
    {
        return _flying;
    }

    #region ShieldLoss

    public SpriteAnimationData willShieldLossAnimation;

    public SpriteAnimationData willShieldLossWaveAnimation;

    public SpriteRenderer spriteRendererWillShieldLoss;
    public SpriteRenderer spriteRendererWillShieldLossWave;

    private Tween _tweenShieldLoss;
    private Tween _tweenShieldLossWave;

    /// <summary>
    /// Reuses live tweens by restarting them. When a tween is killed, its OnKill callback clears
    /// the reference and hides its renderer, so the next hit builds a fresh tween.
    /// </summary>
    private void PlayShieldAnimation()
    {
        if (_tweenShieldLoss != null)
        {
            _tweenShieldLoss.Restart(true);
        }
        else
        {
            spriteRendererWillShieldLoss.enabled = true;
            // SetUpdate(true) makes the tween run on unscaled time, so it keeps playing during the
            // damage slow-motion.
            _tweenShieldLoss = willShieldLossAnimation.PlayOnSpriteRenderer(spriteRendererWillShieldLoss).SetUpdate(true);
            _tweenShieldLoss.OnKill(() =>
            {
                _tweenShieldLoss = null;
                spriteRendererWillShieldLoss.enabled = false;
            });
        }

        // The wave starts 2 / fps seconds after the shield-loss animation, with fps taken from
        // that animation.
        float delay = 2 / willShieldLossAnimation.fps;

        if (_tweenShieldLossWave != null)
        {
            _tweenShieldLossWave.Restart(true);
        }
        else
        {
            spriteRendererWillShieldLossWave.enabled = true;
            _tweenShieldLossWave = willShieldLossWaveAnimation.PlayOnSpriteRenderer(spriteRendererWillShieldLossWave).SetUpdate(true).SetDelay(delay);
            _tweenShieldLossWave.OnKill(() =>
            {
                _tweenShieldLossWave = null;
                spriteRendererWillShieldLossWave.enabled = false;
            });
        }
    }

    #endregion
}
