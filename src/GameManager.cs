using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using EvsaLin.Platforms;
using FullSerializer;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's core: owns the current game slot and its saving, moves the game between the main menu, the town
/// and the dungeon, and keeps the pause and the game speed. Lives in the "Managers" scene, which stays loaded;
/// the main menu, the town and the dungeon are loaded beside it and made the active scene in turn.
/// </summary>
public class GameManager : MonoBehaviour
{
    public const string MainMenuScene = "MainMenu";
    public const string TownScene = "Town";
    public const string DungeonScene = "Dungeon";

    private static GameManager _instance;

    public static GameManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The debug shortcuts and overlays are on.
    /// </summary>
    public static bool IsDebugEnabled
    {
        get { return _instance != null && _instance.debug; }
    }

    [Header("Debug")]
    public bool debug;
    public bool consoleDebug;
    /// <summary>
    /// The hero starts in dungeon mode, for testing dungeons.
    /// </summary>
    public bool isTest;

    [Header("Prefabs")]
    public GameObject heroMerchantPrefab;
    public GameObject emblemPortalPrefab;

    [Header("Game")]
    public GameSlot currentGameSlot;
    /// <summary>
    /// The culture whose boss was beaten in the last run, until the town has played its unlock; Developer
    /// when there is none.
    /// </summary>
    public ItemMaster.Culture bossDefeatedCulture = ItemMaster.Culture.Developer;
    /// <summary>
    /// The portal the merchant emblem (or a beaten boss) opened in the dungeon.
    /// </summary>
    public EmblemPortal _dungeonPortal;
    public bool isSceneLoadedFromEmblemPortal;
    public bool isTownLoadedFromMainmenu;
    /// <summary>
    /// False from the moment a scene change is asked for until it has been done.
    /// </summary>
    public bool NotLoadingScene = true;
    /// <summary>
    /// Saving is allowed (it is not during the first tutorial).
    /// </summary>
    public bool CanSave = true;
    public bool isGamePaused;

    public event Action OnTownLoaded;
    public event Action OnTownLoadedFromMainMenu;
    /// <summary>
    /// Raised once the dungeon scene is loaded; true when it is the tutorial's dungeon.
    /// </summary>
    public event Action<bool> OnDungeonLoaded;
    /// <summary>
    /// Raised on leaving the town (and on sleeping): everything the town holds writes itself into the slot.
    /// </summary>
    public event Action<GameSlot> OnSaveToDungeon;
    /// <summary>
    /// Raised on coming back from the dungeon: what the hero brings writes itself into the slot.
    /// </summary>
    public event Action<GameSlot> OnSaveFromDungeon;
    public event Action OnExitToMainMenu;
    public static event Action<bool> OnGamePaused;

    private int _slotIndex;
    private GameObject _hero;
    private string _loadedScene;
    private bool _willInDungeon;
    private float _gameSpeed = 1f;
    private Coroutine _speedForTime;
    private bool _creditsInGame;

    #region Unity
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        // The platform first: the saves and the options are read through it.
        Platform.Init();
        Platform.Achievements.Init(new MoonlighterAchievements());

        Constants.ReadDefaultFile();
        ItemDatabase.Init();
        ItemDatabase.ReadDefaultFile();
        // The chests' weight tables, from the catalogue and the constants just read.
        Chest.RefreshWeightLists();
        RecipeManager.Instance.LoadFromFile("recipes");
    }

    private void Start()
    {
        float defaultSpeed = Constants.GetFloat("defaultGameTimeScale");
        SetGameSpeed(defaultSpeed > 0f ? defaultSpeed : 1f);

        OptionsManager.ReadDefaultFile();
        string bindings = ReadText("bindings");
        if (!string.IsNullOrEmpty(bindings))
        {
            InputActionsManager.Instance.actions.Load(bindings);
        }
        string guiBindings = ReadText("guiBindings");
        if (!string.IsNullOrEmpty(guiBindings))
        {
            GUIManager.Instance.input.Load(guiBindings);
        }

        StartCoroutine(LoadMainMenu());
    }

    private void Update()
    {
        // The developer's console (HUDDebug opens and closes the panel as this flag says; the panel clears it).
        if (debug && Input.GetKeyDown(KeyCode.BackQuote))
        {
            consoleDebug = !consoleDebug;
        }

        if (currentGameSlot != null && _hero != null)
        {
            currentGameSlot.achievements.totalPlayTime += Time.unscaledDeltaTime;
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
            OnGamePaused = null;
        }
    }
    #endregion

    #region Scene checks
    public bool IsTownSceneLoaded()
    {
        return _loadedScene == TownScene;
    }

    /// <summary>
    /// False while a dungeon floor is being loaded, also when the floor before it is still there.
    /// </summary>
    public bool IsDungeonSceneLoaded()
    {
        return _loadedScene == DungeonScene;
    }

    /// <summary>
    /// The hero is in a dungeon and not on his way out of it.
    /// </summary>
    public bool IsWillInDungeon()
    {
        return _willInDungeon && IsDungeonSceneLoaded();
    }

    /// <summary>
    /// Runs the callback once the dungeon scene has been loaded.
    /// </summary>
    public static IEnumerator WaitUntilDungeonSceneIsLoaded(Action callback)
    {
        while (_instance == null || !_instance.IsDungeonSceneLoaded())
        {
            yield return null;
        }

        if (callback != null)
        {
            callback();
        }
    }
    #endregion

    #region Game slot
    static string SlotFile(int index)
    {
        return "slot" + index + ".json";
    }

    const string GlobalStatsFile = "globalStats.json";

    /// <summary>
    /// A new game: the slot as it is before anything has been played.
    /// </summary>
    GameSlot NewGameSlot(int index)
    {
        GameSlot slot = new GameSlot();
        slot.slotIndex = index;
        slot.seed = Environment.TickCount & int.MaxValue;
        slot.willGold = Constants.GetInt("kInitGold");
        return slot;
    }

    /// <summary>
    /// Picks the slot the game goes on with and reads it (a new one when it has never been saved).
    /// </summary>
    public void SelectGameSlot(int index)
    {
        _slotIndex = index;
        PreloadGameSlot();
    }

    /// <summary>
    /// Reads the current slot back from its file; a slot never saved, or one that can't be read, starts anew.
    /// </summary>
    public void PreloadGameSlot()
    {
        string json = ReadText(SlotFile(_slotIndex));
        GameSlot slot = null;

        if (!string.IsNullOrEmpty(json) && !FsJSONManager.Deserialize<GameSlot>(json, ref slot))
        {
            Debug.LogError("GameManager - Slot " + _slotIndex + " can't be read; a new game starts in it");
            slot = null;
        }

        // A new game hands the achievements no stats of its own: they start at 0.
        LoadStats(slot != null ? slot.achievements.localStats : null);
        if (slot == null)
        {
            slot = NewGameSlot(_slotIndex);
        }
        slot.slotIndex = _slotIndex;
        currentGameSlot = slot;
    }

    /// <summary>
    /// The achievements' stats as kept: the slot's own (IsGlobal false) and those kept once for every slot,
    /// beside the slots. The stats of a slot played before in this run go first.
    /// </summary>
    void LoadStats(Dictionary<string, float> localStats)
    {
        Dictionary<string, float> globalStats = null;
        string json = ReadText(GlobalStatsFile);
        if (!string.IsNullOrEmpty(json))
        {
            FsJSONManager.Deserialize(json, ref globalStats);
        }
        Platform.Achievements.ResetAchievementsAndStats();
        Platform.Achievements.LoadStats(localStats, globalStats);
    }

    /// <summary>
    /// Writes the current slot to its file.
    /// </summary>
    public void SerializeGameSlot()
    {
        if (currentGameSlot == null)
        {
            return;
        }

        fsData data;
        currentGameSlot.achievements.localStats = new Dictionary<string, float>(Platform.Achievements.GetLocalStats());
        if (FsJSONManager.Serialize<GameSlot>(currentGameSlot, out data))
        {
            WriteText(SlotFile(currentGameSlot.slotIndex), fsJsonPrinter.PrettyJson(data));
            Debug.Log("GameManager - Slot " + currentGameSlot.slotIndex + " saved");
        }
        if (FsJSONManager.Serialize(Platform.Achievements.GetGlobalStats(), out data))
        {
            WriteText(GlobalStatsFile, fsJsonPrinter.PrettyJson(data));
        }
    }

    /// <summary>
    /// Starts the current slot again from a new game.
    /// </summary>
    public void ResetSlot()
    {
        LoadStats(null);
        currentGameSlot = NewGameSlot(_slotIndex);
    }

    /// <summary>
    /// Collects the town's state into the slot (as on leaving the town) and writes it when asked to.
    /// </summary>
    public void SaveSlotOnGoToDungeon(bool serialize)
    {
        if (OnSaveToDungeon != null)
        {
            OnSaveToDungeon(currentGameSlot);
        }

        if (serialize && CanSave)
        {
            SaveCultureInfo();
            SerializeGameSlot();
        }
    }

    void SaveSlotOnReturnFromDungeon()
    {
        if (OnSaveFromDungeon != null)
        {
            OnSaveFromDungeon(currentGameSlot);
        }

        SaveCultureInfo();

        if (CanSave)
        {
            SerializeGameSlot();
        }
    }

    /// <summary>
    /// Collects everything into the slot from where the hero is, and writes it.
    /// </summary>
    public void SaveAll()
    {
        if (IsTownSceneLoaded())
        {
            SaveLastPrizePerItem();
            SaveSlotOnGoToDungeon(false);
        }
        else if (OnSaveFromDungeon != null)
        {
            OnSaveFromDungeon(currentGameSlot);
        }

        SaveCultureInfo();
        SerializeGameSlot();
    }

    /// <summary>
    /// The items discovered (and seen) in the notebook and the recipes seen, into the slot.
    /// </summary>
    public void SaveCultureInfo()
    {
        if (currentGameSlot == null)
        {
            return;
        }

        currentGameSlot.itemsDiscovered.Clear();
        CultureManager cultureManager = CultureManager.Instance;
        foreach (ItemMaster.Culture culture in Enum.GetValues(typeof(ItemMaster.Culture)))
        {
            CultureManager.CultureInfo info = cultureManager.GetCultureInfo(culture);
            if (info == null || info.culture != culture)
            {
                continue;
            }

            foreach (ItemMaster item in info.GetDiscoveredItems())
            {
                currentGameSlot.itemsDiscovered.Add(new ItemDiscoverSaveInfo(item, info.IsSeen(item)));
            }
        }

        RecipeManager recipeManager = RecipeManager.Instance;
        currentGameSlot.recipesSeen.Clear();
        foreach (RecipeCollection collection in recipeManager.blacksmithRecipes)
        {
            SaveRecipesSeen(collection);
        }
        foreach (RecipeCollection collection in recipeManager.witchRecipes)
        {
            SaveRecipesSeen(collection);
        }

        currentGameSlot.enchantmentsSeen.Clear();
        foreach (EnchantmentRecipe enchantment in recipeManager.enchantmentRecipes)
        {
            if (enchantment.IsSeen())
            {
                currentGameSlot.enchantmentsSeen.Add(new RecipeDiscoverSaveInfo(enchantment));
            }
        }
    }

    void SaveRecipesSeen(RecipeCollection collection)
    {
        foreach (Recipe recipe in collection.recipes)
        {
            if (recipe.IsSeen())
            {
                currentGameSlot.recipesSeen.Add(new RecipeDiscoverSaveInfo(recipe));
            }
        }
    }

    /// <summary>
    /// The price each item on show in the shop is being sold at, into the slot.
    /// </summary>
    public void SaveLastPrizePerItem()
    {
        if (currentGameSlot == null || !ShopManager.Instance)
        {
            return;
        }

        foreach (ShowcaseSlot slot in ShopManager.Instance.itemPoints)
        {
            if (!slot.itemStack)
            {
                continue;
            }

            string itemName = slot.itemStack.master.name;
            currentGameSlot.lastPrizePerItem.RemoveAll(x => x.name == itemName);
            currentGameSlot.lastPrizePerItem.Add(new ShowcasePrizeSaveInfo(itemName, slot.itemStack.unitSellingPrice));
        }
    }
    #endregion

    #region Files
    public static void SaveOptions(string file, byte[] bytes)
    {
        if (bytes != null)
        {
            Platform.CloudSave.WriteBytes(file, bytes);
        }
    }

    /// <summary>
    /// Null when the file has never been saved.
    /// </summary>
    public static byte[] LoadOptions(string file)
    {
        return Platform.CloudSave.Exists(file) ? Platform.CloudSave.ReadBytes(file) : null;
    }

    public static void SaveBindings(string file, string bindings)
    {
        WriteText(file, bindings);
    }

    public static void SaveGUIBindings(string file, string bindings)
    {
        WriteText(file, bindings);
    }

    static void WriteText(string file, string text)
    {
        if (!Platform.CloudSave.WriteBytes(file, Encoding.UTF8.GetBytes(text ?? string.Empty)))
        {
            Debug.LogError("GameManager - " + file + " could not be written");
        }
    }

    static string ReadText(string file)
    {
        byte[] bytes = LoadOptions(file);
        return bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }
    #endregion

    #region Scenes
    IEnumerator LoadMainMenu()
    {
        yield return SceneManager.LoadSceneAsync(MainMenuScene, LoadSceneMode.Additive);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(MainMenuScene));
        _loadedScene = MainMenuScene;
        PlaylistManager.Instance.StartMainMenuPlaylist();
    }

    public void UnloadMainMenuScene()
    {
        if (SceneManager.GetSceneByName(MainMenuScene).isLoaded)
        {
            SceneManager.UnloadSceneAsync(MainMenuScene);
        }
    }

    /// <summary>
    /// A scene change starts: until the new scene is in, neither the town nor the dungeon counts as loaded.
    /// Returns the scene to be replaced.
    /// </summary>
    string LeaveScene()
    {
        string previous = _loadedScene;
        _loadedScene = null;
        NotLoadingScene = false;
        // A panel that has just closed itself (the results) still holds the GUI's slot until the GUI's next
        // frame; it is let go now, so that the loading panel can open.
        if (GUIManager.Instance && GUIManager.Instance.currentInventory && !GUIManager.Instance.currentInventory.IsActive())
        {
            GUIManager.Instance.currentInventory = null;
        }
        _willInDungeon = false;
        _dungeonPortal = null;
        return previous;
    }

    /// <summary>
    /// Unloads the scene being left, loads the new one beside the managers and makes it the active one.
    /// </summary>
    IEnumerator SwapScene(string previous, string sceneName)
    {
        if (previous != null && SceneManager.GetSceneByName(previous).isLoaded)
        {
            yield return SceneManager.UnloadSceneAsync(previous);
        }

        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        _loadedScene = sceneName;
    }

    /// <summary>
    /// The hero of this slot, made when the slot starts to be played.
    /// </summary>
    void CreateHero()
    {
        if (_hero != null)
        {
            Destroy(_hero);
        }

        _hero = Instantiate(heroMerchantPrefab);
        _hero.name = heroMerchantPrefab.name;
        SceneManager.MoveGameObjectToScene(_hero, gameObject.scene);
    }

    /// <summary>
    /// The managers that keep the slot's state read it, and the hero is made from it.
    /// </summary>
    void InitFromGameSlot()
    {
        MoonlighterCalendar.Instance.Init(currentGameSlot.daysPassed);
        CultureManager.Instance.Init();
        ItemPriceManager.Instance.Init();
        RecipeManager.Instance.Init();
        TimeManagerV2.Instance.Init();

        HeroStatistics.Instance.ResetDungeonThisRunStatistics();
        HeroStatistics.Instance.ResetShopThisRunStatistics();

        bossDefeatedCulture = ItemMaster.Culture.Developer;
        CreateHero();
        HeroMerchant.Instance.Init();
    }

    /// <summary>
    /// A tutorial scene that starts a new game from the main menu (a slot played from the tutorial) goes
    /// straight to the dungeon or the town: the slot's managers and hero are made from it first.
    /// </summary>
    void InitFromGameSlotForTutorial(string previous)
    {
        if (previous == MainMenuScene)
        {
            InitFromGameSlot();
        }
    }

    /// <summary>
    /// Plays the selected slot from the main menu: the town is loaded and the slot's state put into it.
    /// </summary>
    public void LoadTownSceneFromMainMenu()
    {
        if (!NotLoadingScene || currentGameSlot == null)
        {
            return;
        }

        isTownLoadedFromMainmenu = true;
        StartCoroutine(LoadTown(LeaveScene(), true, null, null));
    }

    /// <summary>
    /// Back to the town from the dungeon (by the pendant, by dying, or from the results); without the
    /// loading panel the town comes in behind the fade alone.
    /// </summary>
    public void LoadTownSceneFromDungeon(bool showLoadingPanel = true)
    {
        if (!NotLoadingScene)
        {
            return;
        }

        isTownLoadedFromMainmenu = false;
        isSceneLoadedFromEmblemPortal = false;
        string previous = LeaveScene();
        if (showLoadingPanel)
        {
            GUIManager.Instance.GoToDungeonLoadingPanel(false, ItemMaster.Culture.Merchant);
        }
        StartCoroutine(LoadTown(previous, false, null, null));
    }

    /// <summary>
    /// Through the emblem's portal: the dungeon floor is kept in the slot to be gone back to.
    /// </summary>
    public void LoadTownSceneFromEmblemPortal()
    {
        if (!NotLoadingScene)
        {
            return;
        }

        // The floor is kept to go back to, unless its boss has just been beaten.
        DungeonSaveInfo info = null;
        if (bossDefeatedCulture == ItemMaster.Culture.Developer && DungeonGenerator.currentFloor != null)
        {
            info = new DungeonSaveInfo();
            info.culture = DungeonGenerator.currentFloor.culture;
            info.floor = DungeonGenerator.currentFloor.floor;
            info.seed = DungeonGenerator.currentFloor.seed;
            info.camp = DungeonGenerator.currentFloor.camp;
            info.portalPosition = _dungeonPortal ? _dungeonPortal.transform.position : HeroMerchant.Instance.transform.position;
        }
        currentGameSlot.emblemDungeon = info;

        isTownLoadedFromMainmenu = false;
        isSceneLoadedFromEmblemPortal = true;
        string previous = LeaveScene();
        GUIManager.Instance.GoToDungeonLoadingPanel(false, ItemMaster.Culture.Merchant);
        StartCoroutine(LoadTown(previous, false, null, null));
    }

    /// <summary>
    /// The tutorial's way into the town: prepare runs as soon as the town is there, behind the fade, and
    /// onLoaded once it is shown.
    /// </summary>
    public void LoadTownSceneFromTutorial(Action prepare, Action onLoaded)
    {
        isTownLoadedFromMainmenu = false;
        string previous = LeaveScene();
        InitFromGameSlotForTutorial(previous);
        GUIManager.Instance.GoToDungeonLoadingPanel(false, ItemMaster.Culture.Merchant);
        StartCoroutine(LoadTown(previous, false, prepare, onLoaded));
    }

    IEnumerator LoadTown(string previous, bool fromMainMenu, Action prepare, Action onLoaded)
    {
        bool fromDungeon = previous == DungeonScene;

        yield return SwapScene(previous, TownScene);
        UnloadMainMenuScene();

        if (fromMainMenu)
        {
            InitFromGameSlot();
        }
        else if (fromDungeon)
        {
            SaveSlotOnReturnFromDungeon();
        }

        ShopManager.Instance.Init();

        // The dungeons' gates show how far the slot has come.
        TownCinematics cinematics = FindObjectOfType<TownCinematics>();
        if (cinematics)
        {
            cinematics.UpdateLastDungeonDoorAnimation();
        }

        if (prepare != null)
        {
            // What the tutorial prepares is its own: made among the managers, where the tutorial runs, it outlives
            // the town when the tutorial goes on to the dungeon.
            SceneManager.SetActiveScene(gameObject.scene);
            prepare();
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(TownScene));
        }

        if (fromMainMenu)
        {
            if (OnTownLoadedFromMainMenu != null)
            {
                OnTownLoadedFromMainMenu();
            }
            // The game is handed to the player.
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.canOpenPause = true;
        }
        else if (OnTownLoaded != null)
        {
            OnTownLoaded();
        }

        GUIManager.Instance.DisableCurrentPanel();
        EndLoading();

        if (onLoaded != null)
        {
            // Once the town is shown: what prepare made has started by then.
            yield return null;
            onLoaded();
        }

        bool bossDefeated = fromDungeon && bossDefeatedCulture != ItemMaster.Culture.Developer && bossDefeatedCulture != ItemMaster.Culture.Unknown;
        if (bossDefeated && !isSceneLoadedFromEmblemPortal)
        {
            PlayUnlockBossAnimationAfterEmblem(HeroMerchant.Instance.heroMerchantStats.isDead);
        }
        else if (bossDefeated)
        {
            // Through the portal after a boss, the hero comes out of his culture's gate: at the end of its spit
            // (WorldDungeonDoor.OnFinishedSpitAnimation) the gate's unlock cinematic plays.
            foreach (WorldDungeonDoor gate in FindObjectsOfType<WorldDungeonDoor>())
            {
                if (gate.dungeonType == bossDefeatedCulture)
                {
                    gate.PlaySpitAnimation();
                }
            }
        }
        else if (fromDungeon && bossDefeatedCulture == ItemMaster.Culture.Unknown && cinematics)
        {
            // The final boss beaten, the ending is set up behind the loading panel and plays once the town is shown.
            cinematics.PrepareEndGameAnimation();
            while (!NotLoadingScene)
            {
                yield return null;
            }
            cinematics.PlayEndGameAnimation(bossDefeatedCulture);
        }
        else if (fromDungeon && HeroMerchant.Instance.heroMerchantStats.isDead)
        {
            // Dead in the dungeon, the hero wakes up in his bed in the shop (ChangeToShopMode revives him).
            HeroMerchant.Instance.ChangeToShopMode();
            HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
            CameraManager.Instance.TeleportCameraToPoint(ShopManager.Instance.references.shopCameraPoint.gameObject, false);
            ShopManager.Instance.PlayWillBedAnimation();
        }
    }

    /// <summary>
    /// Goes down to the given floor of a culture's dungeon, from the town or from the floor above.
    /// </summary>
    public void LoadDungeonScene(ItemMaster.Culture culture, int level, bool isStairs = false, bool isTest = false, bool saveBeforeLoading = true)
    {
        if (IsTownSceneLoaded())
        {
            // The town is about to go: what it holds is kept in the slot first.
            SaveLastPrizePerItem();
            SaveSlotOnGoToDungeon(saveBeforeLoading);
        }

        isSceneLoadedFromEmblemPortal = false;
        isTownLoadedFromMainmenu = false;
        string previous = LeaveScene();
        GUIManager.Instance.GoToDungeonLoadingPanel(true, culture, level, isTest);
        // The floor counts as reached once it stands: its generator tells a first visit by it (the camp's).
        StartCoroutine(LoadDungeon(previous, false, () => RecordDungeonLevel(culture, level), null));
    }

    /// <summary>
    /// Back through the emblem's portal to the floor kept in the slot.
    /// </summary>
    public void LoadDungeonSceneFromEmblemPortal()
    {
        DungeonSaveInfo info = currentGameSlot.emblemDungeon;
        if (info == null)
        {
            return;
        }

        SaveLastPrizePerItem();
        SaveSlotOnGoToDungeon(true);

        isTownLoadedFromMainmenu = false;
        string previous = LeaveScene();
        GUIManager.Instance.GoToDungeonLoadingPanel(true, info);
        StartCoroutine(LoadDungeonFromEmblemPortal(previous));
    }

    /// <summary>
    /// The floor's manager and its loading panel read isSceneLoadedFromEmblemPortal as it comes in, to put the hero
    /// back at the portal; the portal's user (HeroMerchant.SwapScene) lets the flag down once it has asked for this
    /// load, so it is raised as the load goes on, and the next load lets it down.
    /// </summary>
    IEnumerator LoadDungeonFromEmblemPortal(string previous)
    {
        yield return null;
        isSceneLoadedFromEmblemPortal = true;
        yield return LoadDungeon(previous, false, null, null);
    }

    /// <summary>
    /// The tutorial's dungeon, made from its prefab: onGenerated runs once it is in place and afterGenerated
    /// on the frame after.
    /// </summary>
    public void LoadDungeonSceneFromTutorial(GameObject dungeonPrefab, Action onGenerated, Action afterGenerated)
    {
        isTownLoadedFromMainmenu = false;
        string previous = LeaveScene();
        InitFromGameSlotForTutorial(previous);
        GUIManager.Instance.GoToDungeonLoadingPanel(true, dungeonPrefab);
        StartCoroutine(LoadDungeon(previous, true, onGenerated, afterGenerated));
    }

    /// <summary>
    /// As LoadDungeonSceneFromTutorial, with the hero going in through the dungeon gate's portal.
    /// </summary>
    public void LoadDungeonSceneFromTutorialWithPortalAnimation(GameObject dungeonPrefab, Action onGenerated)
    {
        if (IsTownSceneLoaded())
        {
            SaveSlotOnGoToDungeon(false);
        }

        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        GUIManager.Instance.FadeOut(() => LoadDungeonSceneFromTutorial(dungeonPrefab, onGenerated, null));
    }

    IEnumerator LoadDungeon(string previous, bool isTutorial, Action onGenerated, Action afterGenerated)
    {
        bool generated = false;
        Action onDungeonGenerated = () => generated = true;
        DungeonGenerator.OnGeneratedDungeon += onDungeonGenerated;

        yield return SwapScene(previous, DungeonScene);
        UnloadMainMenuScene();
        _willInDungeon = true;

        if (OnDungeonLoaded != null)
        {
            OnDungeonLoaded(isTutorial);
        }

        while (!generated && IsDungeonSceneLoaded())
        {
            yield return null;
        }
        DungeonGenerator.OnGeneratedDungeon -= onDungeonGenerated;
        EndLoading();

        if (isTutorial)
        {
            // A floor made by hand (the tutorial's) closes its loading panel here, where a generated floor's
            // panel closes itself as the floor stands.
            GUIManager.Instance.DisableCurrentPanel();
        }

        if (onGenerated != null)
        {
            onGenerated();
        }

        if (afterGenerated != null)
        {
            yield return null;
            afterGenerated();
        }
    }

    /// <summary>
    /// The scene is in: the loading ends, unless it went on behind the loading panel, whose fade ends it
    /// (DungeonLoadingPanel.Disable). Until then the panel holds the GUI, and a trip started sooner would find no
    /// loading panel to open (the one that generates a floor).
    /// </summary>
    void EndLoading()
    {
        if (GUIManager.Instance.currentInventory != GUIManager.Instance.dungeonLoadingPanel)
        {
            NotLoadingScene = true;
        }
    }

    void RecordDungeonLevel(ItemMaster.Culture culture, int level)
    {
        int[] levels = currentGameSlot.maxDungeonLevelVisited;
        int index = (int)culture;
        if (index >= levels.Length)
        {
            Array.Resize(ref levels, index + 1);
            currentGameSlot.maxDungeonLevelVisited = levels;
        }
        levels[index] = Mathf.Max(levels[index], level);
    }

    /// <summary>
    /// Leaves the game being played for the main menu; what was not saved is lost.
    /// </summary>
    public void ReturnToMainMenu()
    {
        if (OnExitToMainMenu != null)
        {
            OnExitToMainMenu();
        }

        StartCoroutine(ReturnToMainMenuRoutine());
    }

    IEnumerator ReturnToMainMenuRoutine()
    {
        string previous = LeaveScene();
        isTownLoadedFromMainmenu = false;
        isSceneLoadedFromEmblemPortal = false;
        bossDefeatedCulture = ItemMaster.Culture.Developer;
        GUIManager.Instance.DisableCurrentPanel();

        if (_hero != null)
        {
            Destroy(_hero);
            _hero = null;
        }

        yield return SwapScene(previous, MainMenuScene);
        currentGameSlot = null;
        NotLoadingScene = true;
        PlaylistManager.Instance.StartMainMenuPlaylist();
    }
    #endregion

    #region Portals and cinematics
    /// <summary>
    /// Opens the portal back to the town where the hero stands in the dungeon.
    /// </summary>
    public void OpenPortalInDungeon(Vector3 position)
    {
        if (_dungeonPortal)
        {
            return;
        }

        _dungeonPortal = Instantiate(emblemPortalPrefab, position, Quaternion.identity).GetComponent<EmblemPortal>();
        if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
        {
            _dungeonPortal.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform, true);
            DungeonManager.Instance.currentDungeonRoom.portal = _dungeonPortal;
        }
    }

    /// <summary>
    /// Opens, in the town, the portal back to the dungeon floor kept in the slot.
    /// </summary>
    public void OpenPortalInTown(Vector3 position)
    {
        Instantiate(emblemPortalPrefab, position, Quaternion.identity);
    }

    /// <summary>
    /// The town's cinematic of the gate unlocked by the boss just beaten.
    /// </summary>
    public void PlayUnlockBossAnimationAfterEmblem(bool isWillDead)
    {
        TownCinematics cinematics = FindObjectOfType<TownCinematics>();
        if (cinematics)
        {
            cinematics.PlayBossDoorUnlockAnimation(isWillDead);
        }
    }
    #endregion

    #region Pause and speed
    /// <summary>
    /// Stops the game (or slows it to the time scale given) until UnpauseGame.
    /// </summary>
    public void PauseGame(float timeScale = 0f)
    {
        isGamePaused = true;
        Time.timeScale = timeScale;

        if (OnGamePaused != null)
        {
            OnGamePaused(true);
        }
    }

    public void UnpauseGame()
    {
        isGamePaused = false;
        Time.timeScale = _gameSpeed;

        if (OnGamePaused != null)
        {
            OnGamePaused(false);
        }
    }

    public void SetGameSpeed(float speed)
    {
        _gameSpeed = speed;
        if (!isGamePaused)
        {
            Time.timeScale = speed;
        }
    }

    public float GetCurrentGameSpeed()
    {
        return Time.timeScale;
    }

    /// <summary>
    /// Runs the game at another speed for a while (seconds of real time), as for hits and deaths. An effect
    /// that does not override leaves one already running alone.
    /// </summary>
    public void SetGameSpeedForTime(float speed, float time, bool overrideCurrent = true)
    {
        if (isGamePaused)
        {
            return;
        }

        if (_speedForTime != null)
        {
            if (!overrideCurrent)
            {
                return;
            }
            StopCoroutine(_speedForTime);
        }

        _speedForTime = StartCoroutine(SpeedForTime(speed, time));
    }

    IEnumerator SpeedForTime(float speed, float time)
    {
        Time.timeScale = speed;
        yield return new WaitForSecondsRealtime(time);
        _speedForTime = null;

        if (!isGamePaused)
        {
            Time.timeScale = _gameSpeed;
        }
    }
    #endregion

    #region Credits and exit
    public void GoToCredits()
    {
        _creditsInGame = false;
        GUIManager.Instance.ShowCreditsPopUp();
    }

    /// <summary>
    /// The credits at the end of the game: the ending is saved once they are closed.
    /// </summary>
    public void GoToCreditsInGame()
    {
        _creditsInGame = true;
        GUIManager.Instance.ShowCreditsPopUp();
    }

    public void ClosedCreditsPopup()
    {
        GUIManager guiManager = GUIManager.Instance;
        guiManager.currentPopUp = null;
        if (guiManager.currentInventory)
        {
            guiManager.currentInventory.RegainFocus();
        }

        if (_creditsInGame)
        {
            _creditsInGame = false;
            SerializeGameSlot();
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }
    #endregion
}
