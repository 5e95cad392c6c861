/*
 * Draws a developer overlay of draggable IMGUI windows that read and change live game state:
 * saves, calendar day, hero stats, shop level and unlocks, audio, item grants, enemy and visitor
 * spawning, and Steam stats. Update does its work only while GameManager.IsDebugEnabled. It
 * mirrors GameManager's debug and consoleDebug flags, starts or stops the FPS sampling coroutine,
 * rebuilds the per-culture enemy lists and keeps guiScale matched to the screen width. OnGUI
 * scales the GUI matrix by guiScale and, while _showDebugInfo is set, opens each window with a
 * sequential id and a callback. Static helpers for shop upgrades, item and weapon grants and enemy
 * spawning can be called without an instance.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;
using Steamworks;
using UnityEngine;

/// <summary>
/// Singleton component that keeps each window's position in a field. GUI.Window returns the dragged
/// rect on every pass, and writing it back to the field is what keeps a window where it was
/// dropped.
/// </summary>
[AddComponentMenu("Utilities/HUDFPS")]
public class HUDDebug : MonoBehaviour
{
    public Rect FPSstartRect = new Rect(10, 10, 75, 50); // The rect the window is initially displayed at.
    public bool updateColor = true; // Do you want the color to change if the FPS gets low
    public bool allowDrag = true; // Do you want to allow the dragging of the FPS window
    public float frequency = 0.5f; // The update frequency of the fps
    public int nbDecimal = 1; // How many decimal do you want to display

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private Color color = Color.white; // The color of the GUI, depending of the FPS ( R < 10, Y < 30, G >= 30 )
    private string sFPS = "";// The fps formatted into a string.
    private GUIStyle style; // The style the text will be displayed at, based en the current GUI skin.
    /// <summary>
    /// Start rects are in unscaled GUI units, because OnGUI multiplies every coordinate by
    /// guiScale. At scale 2 the Will window at (15, 210) is drawn at pixel (30, 420).
    /// </summary>
    public Rect gameSlotStartRect = new Rect(15, 130, 150, 75);
    public Rect willStartRect = new Rect(15, 210, 125, 100);
    public Rect shortcutsRect = new Rect(15, 265, 285, 1000);
    public Rect effectsRect = new Rect(300, 265, 150, 150);
    public Rect shopManagerRect = new Rect(195, 105, 150, 150);
    /// <summary>
    /// musicRect and giveItem start with identical rects, so those two windows open on top of each
    /// other until one is dragged.
    /// </summary>
    public Rect musicRect = new Rect(95, 10, 75, 50);
    public Rect giveItem = new Rect(95, 10, 75, 50);
    public Rect starterRect = new Rect(250, 105, 75, 150);
    public Rect rectSteam = new Rect(250, 200, 200, 350);
    /// <summary>
    /// Day typed into the shortcuts window. A failed parse there stores 0 in it.
    /// </summary>
    private int _day;

    private string giveItemName = string.Empty;
    /// <summary>
    /// Mirrors GameManager.Instance.debug. Update acts only when the two differ, and this field
    /// gates every window in OnGUI.
    /// </summary>
    private bool _showDebugInfo;
    /// <summary>
    /// Mirrors GameManager.Instance.consoleDebug in the same way, but it only changes while
    /// consoleDebugPanel is assigned.
    /// </summary>
    private bool _showConsoleDebugInfo;
    /// <summary>
    /// Flipped from the Will window. ShowEnemiesInfo draws stat labels only while it is true.
    /// </summary>
    private bool _showDebugEnemyStats;
    public MoonlighterConsoleDebugPanel consoleDebugPanel;

    private static HUDDebug _instance;

    /// <summary>
    /// Culture that SpawnEnemy(string) uses to look up prefabs. Each enemy window sets it to its
    /// own culture before drawing its buttons, so a click inside that window resolves against the
    /// matching culture.
    /// </summary>
    private static ItemMaster.Culture enemyCulture;
    /// <summary>
    /// Enemy window rects are recomputed from the screen width whenever Update rebuilds the enemy
    /// arrays, which resets any dragging done before that.
    /// </summary>
    private Rect golemEnemiesRect;
    private Rect forestEnemiesRect;
    private Rect desertEnemiesRect;
    private Rect techEnemiesRect;
    private Rect rectShopVisitors;
    private Vector2 shopVisitorScrollPos;
    /// <summary>
    /// Resolution that guiScale was last computed for. Update recomputes the scale only when this
    /// width differs from the current one.
    /// </summary>
    private Resolution res;
    /// <summary>
    /// Uniform GUI scale. It is 1 up to a width of 1980, 1.5 above 1980, 2 above 2560 and 4 above
    /// 3840. A 2560-wide screen gets 1.5, a 3840-wide one gets 2, and a 5120-wide one gets 4.
    /// </summary>
    private float guiScale = 1;
    private CustomSteamAchievementController steamAchievementController;
    /// <summary>
    /// Enemy prefabs per culture. They are filled while the hero is in a dungeon and set back to
    /// null whenever debug mode is off.
    /// </summary>
    private GameObject[] golemEnemies;
    private GameObject[] forestEnemies;
    private GameObject[] desertEnemies;
    private GameObject[] techEnemies;
    private string debugString;
    /// <summary>
    /// Scratch slider values. Each is reloaded from the live setting right before its slider is
    /// drawn, so changes made elsewhere show up in the overlay.
    /// </summary>
    private float timeScaleSliderValue;
    private float soundVolumeSlider;
    private float playlistVolumeSlider;

    public static HUDDebug Instance
    {
        // Returns the cached instance, or finds one in the scene if none is cached. Only this lazy
        // lookup path marks the object DontDestroyOnLoad; an instance registered by Awake is not
        // marked here.
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HUDDebug>();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }


    void Awake()
    {
        // The first instance to wake becomes _instance. Any later one destroys its whole
        // GameObject, not just this component.
        if (_instance == null)
        {
            //If I am the first instance, make me the Singleton
            _instance = gameObject.GetComponent<HUDDebug>();
        }
        else
        {
            //If a Singleton already exists and you find
            //another reference in scene, destroy it!
            if (this != _instance)
                Destroy(gameObject);
        }
    }

    void Start()
    {
        // Starting false means the first Update that sees GameManager.Instance.debug set treats it
        // as a change and starts the FPS coroutine.
        _showDebugInfo = false;
        res = Screen.currentResolution;
        float scale = 1;
        // The same threshold ladder is repeated in Update for resolution changes, so both copies
        // must be changed together.
        if (res.width > 1980)
        {
            scale = 1.5f;
            if (res.width > 2560)
            {
                scale = 2f;
            }

            if (res.width > 3840)
            {
                scale = 4f;
            }

        }

        guiScale = scale;
            
        
        
        // Looked up only once here. If no controller exists when Start runs, the Steam report
        // button stays inert and is never retried.
        steamAchievementController = GameObject.FindObjectOfType<CustomSteamAchievementController>();
    }

    void Update()
    {
        if (GameManager.IsDebugEnabled)
        {
            if (GameManager.Instance.IsWillInDungeon())
            {
                // All four lists are refetched when any one is missing or empty. If a culture has
                // no registered enemies, this condition stays true and the lists and rects are
                // rebuilt every frame.
                if (golemEnemies == null || golemEnemies.Length == 0 ||
                    forestEnemies == null || forestEnemies.Length == 0 ||
                    desertEnemies == null || desertEnemies.Length == 0 ||
                    techEnemies == null || techEnemies.Length == 0)
                {
                    golemEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Golem).ToArray();
                    forestEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Forest).ToArray();
                    desertEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Desert).ToArray();
                    techEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Tech).ToArray();
                    // Screen.width / guiScale turns pixels into scaled GUI units, so subtracting
                    // 200 puts a 200-wide window flush with the right edge. For example, width
                    // 3000 at scale 2 gives x 1300, which is drawn at pixels 2600–3000. Golem and
                    // forest stack in the rightmost column, desert and tech in the column to its
                    // left.
                    golemEnemiesRect = new Rect(Screen.width / guiScale - 200, 0, 200, 600);
                    forestEnemiesRect = new Rect(Screen.width / guiScale - 200, 600, 200, 600);
                    desertEnemiesRect = new Rect(Screen.width / guiScale - 400, 0, 200, 600);
                    techEnemiesRect = new Rect(Screen.width / guiScale - 400, 600, 200, 600);
                }
            }
            else if(ShopManager.Instance && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
            {
                // Reassigned every frame while the shop is open, which pins the visitors window to
                // the top-right corner.
                rectShopVisitors = new Rect(Screen.width / guiScale - 200, 0, 200, 600);
            }

            // Each frame adds timeScale / deltaTime, so the reported rate is scaled by game speed.
            // A 1/60 s frame adds 60 at timeScale 1 and 30 at timeScale 0.5.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            // Recomputes the scale only when the monitor width changes, using the same thresholds
            // as Start.
            if (res.width != Screen.currentResolution.width)
            {
                res = Screen.currentResolution;
                float scale = 1;
                if (res.width > 1980)
                {
                    scale = 1.5f;
                    if (res.width > 2560)
                    {
                        scale = 2f;
                    }

                    if (res.width > 3840)
                    {
                        scale = 4f;
                    }

                }
                guiScale = scale;
            }

            // The coroutine is touched only when the flag flips, so it starts once and stops once
            // instead of every frame. The string overloads tie both calls to the method name FPS,
            // so renaming that method breaks them.
            if (_showDebugInfo != GameManager.Instance.debug)
            {
                _showDebugInfo = GameManager.Instance.debug;
                if (_showDebugInfo)
                    StartCoroutine("FPS");
                else
                    StopCoroutine("FPS");
            }

            // When no panel is assigned, the mirror field is left unchanged, so the toggle is
            // applied as soon as a panel is assigned.
            if (_showConsoleDebugInfo != GameManager.Instance.consoleDebug && consoleDebugPanel)
            {
                _showConsoleDebugInfo = GameManager.Instance.consoleDebug;
                if (_showConsoleDebugInfo)
                    consoleDebugPanel.Enable();
                else
                    consoleDebugPanel.Disable();
            }

            // Only Left Shift counts. S must go down during this frame while Shift is already
            // held.
            if (Input.GetKeyDown("s") && Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log("Saving game with shrotcut");
                GameManager.Instance.SaveAll();
            }

            if (Input.GetKeyDown("r") && Input.GetKey(KeyCode.LeftShift))
            {
                Debug.Log("Resetting save game with shrotcut");
                // The reset is followed by SerializeGameSlot so the cleared slot is also written
                // out.
                GameManager.Instance.ResetSlot();
                GameManager.Instance.SerializeGameSlot();
            }
        }
        else
        {
            // Dropping the arrays forces Update to reload them the next time debug mode is on and
            // the hero is in a dungeon.
            golemEnemies = null;
            forestEnemies = null;
            desertEnemies = null;
            techEnemies = null;
        }
    }

    /// <summary>
    /// Each pass publishes the average of accum over frames, then zeroes both so the next pass
    /// averages only newer frames. For example, 30 frames summing to 1800 report 60.0 with
    /// nbDecimal 1.
    /// </summary>
    private IEnumerator FPS()
    {
        for (; ; )
        {
            // Update the FPS
            float fps = accum / frames;
            // nbDecimal is clamped to 0–10 before the format string is built. A value of 1 gives
            // "f1", such as "59.8", and -2 gives "f0".
            sFPS = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10));

            // Green at 30 or more, yellow above 10 and below 30, red at 10 or less. Exactly 10
            // shows red.
            color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.yellow : Color.red);

            accum = 0.0f;
            frames = 0;

            // WaitForSeconds counts scaled time, so the refresh follows Time.timeScale. At
            // timeScale 2, a frequency of 0.5 refreshes every 0.25 real seconds.
            yield return new WaitForSeconds(frequency);
        }
    }

    void OnGUI()
    {
        // The matrix is set before any drawing, including ShowEnemiesInfo, so every rect is in
        // scaled units and pixel positions must be divided by guiScale.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * guiScale);
        
        if (_showDebugInfo)
        {
            // Copy the default label skin, change the color and the alignement
            if (style == null)
            {
                // Built lazily inside OnGUI because GUI.skin is only usable during a GUI call.
                style = new GUIStyle(GUI.skin.label);
                style.normal.textColor = Color.white;
                style.alignment = TextAnchor.MiddleCenter;
            }

            // When updateColor is set, every window drawn after this is tinted with the FPS
            // colour.
            GUI.color = updateColor ? color : Color.white;

            // Window ids come from a running counter, so they are unique within one pass but
            // depend on order. The ten fixed windows take ids 0–9 and the conditional ones follow,
            // so inserting a window shifts every id after it.
            int rectCount = 0;
            FPSstartRect = GUI.Window(rectCount++, FPSstartRect, DoFPSWindow, sFPS + " FPS");
            gameSlotStartRect = GUI.Window(rectCount++, gameSlotStartRect, DoGameSlotWindow, "GameSlot");
            willStartRect = GUI.Window(rectCount++, willStartRect, DoWillWindow, "Will");
            shortcutsRect = GUI.Window(rectCount++, shortcutsRect, DoShorcutsWindow, "Shortcuts");
            effectsRect = GUI.Window(rectCount++, effectsRect, DoEffectsWindow, "Effects");
            shopManagerRect = GUI.Window(rectCount++, shopManagerRect, DOShopManagerWindow, "Shop");
            musicRect = GUI.Window(rectCount++, musicRect, DoMusicSoundWindow, "Music and Sound");
            giveItem = GUI.Window(rectCount++, giveItem, DOGiveItemWindow, "Item Giver");
            starterRect = GUI.Window(rectCount++, starterRect, DoStarterWindow, "Starter Packs");
            rectSteam = GUI.Window(rectCount++, rectSteam, DoSteamWindow, "Steam");
            // Requires the same in-dungeon state under which Update fills the enemy arrays these
            // windows iterate.
            if (DungeonManager.Instance != null && GameManager.Instance.IsWillInDungeon())
            {
                golemEnemiesRect = GUI.Window(rectCount++, golemEnemiesRect, DOGolemEnemiesWindow, enemyCulture.ToString());
                forestEnemiesRect = GUI.Window(rectCount++, forestEnemiesRect, DOForestEnemiesWindow, enemyCulture.ToString());
                desertEnemiesRect = GUI.Window(rectCount++, desertEnemiesRect, DODesertEnemiesWindow, enemyCulture.ToString());
                techEnemiesRect = GUI.Window(rectCount++, techEnemiesRect, DOTechEnemiesWindow, enemyCulture.ToString());
            }
            if(ShopManager.Instance && ShopManager.Instance.isWillInShop && !ShopManager.Instance.IsShopClosed)
            {
                rectShopVisitors = GUI.Window(rectCount++, rectShopVisitors, DOShopVisitorsWindow, "VISITORS");
            }
            
        }
        // Called outside the _showDebugInfo block, so the enemy labels depend only on
        // _showDebugEnemyStats.
        ShowEnemiesInfo();

    }

    void DOShopVisitorsWindow(int id)
    {
        // Lists the generator's four visitor lists in one scroll view, and each button spawns that
        // entry's agent GameObject through SpawnVisitor. The scroll position is kept in a field so
        // it survives between GUI passes.
        VisitorGenerator generator = ShopManager.Instance.visitorGenerator;
        shopVisitorScrollPos = GUILayout.BeginScrollView(shopVisitorScrollPos);
        GUILayout.BeginVertical();
        GUILayout.Label("Normal Visitors");
        GUILayout.Space(5);
        for (int i = 0; i < generator.visitorGeneration.Count; i++)
        {
            var item = generator.visitorGeneration[i];
            if (GUILayout.Button(item.agent.name))
            {
                generator.SpawnVisitor(item.agent.gameObject);
            }
        }
        GUILayout.Space(5);
        GUILayout.Label("Ps4 Spcecials");
        GUILayout.Space(5);
        for (int i = 0; i < generator.ps4SpecialVisitors.Count; i++)
        {
            var item = generator.ps4SpecialVisitors[i];
            if (GUILayout.Button(item.agent.name))
            {
                generator.SpawnVisitor(item.agent.gameObject);
            }
        }
        GUILayout.Space(5);
        GUILayout.Label("Xbox Spcecials");
        GUILayout.Space(5);
        for (int i = 0; i < generator.xboxSpecialVisitors.Count; i++)
        {
            var item = generator.xboxSpecialVisitors[i];
            if (GUILayout.Button(item.agent.name))
            {
                generator.SpawnVisitor(item.agent.gameObject);
            }
        }
        GUILayout.Space(5);
        GUILayout.Label("Nintendo Spcecials");
        GUILayout.Space(5);
        for (int i = 0; i < generator.nintendoSpecialVisitors.Count; i++)
        {
            var item = generator.nintendoSpecialVisitors[i];
            if (GUILayout.Button(item.agent.name))
            {
                generator.SpawnVisitor(item.agent.gameObject);
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndScrollView();
    }
    

    void DoEffectsWindow(int id)
    {
        if (HeroMerchant.Instance != null)
        {
            GUILayout.Label("NightFade");
            // The slider's return value is discarded, so it only displays nightFilter.GetFade()
            // and dragging it changes nothing.
            GUILayout.HorizontalSlider(CameraManager.Instance.nightFilter.GetFade(), 0, 1);

            if (GUILayout.Button("Do Night"))
            {
                TimeManagerV2.Instance.ChangeToAfternoon();
            }

            if (GUILayout.Button("Do Day"))
            {
                TimeManagerV2.Instance.ChangeToMorning();
            }
        }

        if (allowDrag)
        {
            // The drag area is given in window-local coordinates and covers the whole screen, so
            // the entire window acts as a drag handle.
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DoShorcutsWindow(int id)
    {
        if (HeroMerchant.Instance != null)
        {
            // The bed teleport and fake ending are offered only while the town scene is loaded.
            if (GameManager.Instance.IsTownSceneLoaded())
            {
                if (GUILayout.Button("Shift + C: Teleport to bed"))
                {
                    HeroMerchant.Instance.RepositionInShopOrDungeon();
                }

                if (GUILayout.Button("¡¡¡END GAME!!!"))
                {
                    // bossDefeatedCulture is set to Unknown before FakeEndGame runs, so the ending
                    // sees that value.
                    GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Unknown;
                    FindObjectOfType<TownCinematics>().FakeEndGame();
                }
            }
            else
                GUILayout.Label("Will is not in Town.");

            GUILayout.BeginHorizontal();
            // The text field shows _day, and TryParse writes the parsed result back into it. Set
            // Day is disabled while the text is not an integer. A failed parse stores 0, so typing
            // "abc" makes the next pass show "0".
            GUI.enabled = int.TryParse(GUILayout.TextField("" + _day), out _day);
            if (GUILayout.Button("Set Day"))
            {
                // The calendar and the save slot's daysPassed are set together.
                MoonlighterCalendar.Instance.Init(_day);
                GameManager.Instance.currentGameSlot.daysPassed = _day;
            }

            // Re-enables GUI so the controls after the day row are not left disabled.
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+100000 coins"))
            {
                HeroMerchant.Instance.addGold(100000);
            }

            if (GUILayout.Button("0 coins"))
            {
                // Adds the negative of the current gold, read as a float and then cast to int.
                // With gold at 1500 this calls addGold(-1500), which leaves 0.
                HeroMerchant.Instance.addGold((int) -(float) HeroMerchant.Instance.heroMerchantStats.gold.Value);
            }

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+10 health"))
            {
                HeroMerchant.Instance.heroMerchantStats.currentHealth.Value += 10;
            }

            if (GUILayout.Button("-10 health"))
            {
                HeroMerchant.Instance.heroMerchantStats.currentHealth.Value -= 10;
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+10 Absorption"))
            {
                // The increase goes through SetAbsorption with the current value plus 10, while
                // the decrease writes the stat value directly.
                HeroMerchant.Instance.SetAbsorption((float) HeroMerchant.Instance.heroMerchantStats.absorption.Value +
                                                    10);
            }

            if (GUILayout.Button("-10 Absorption"))
            {
                HeroMerchant.Instance.heroMerchantStats.absorption.Value -= 10;
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("+1 Shield"))
            {
                HeroMerchant.Instance.heroMerchantStats.shield.Value += 1f;
            }

            if (GUILayout.Button("-1 Shield"))
            {
                HeroMerchant.Instance.heroMerchantStats.shield.Value -= 1f;
            }

            GUILayout.EndHorizontal();
            // The automap, room-centre teleport and free emblem are offered only while a
            // DungeonManager exists.
            DungeonManager dungeonManager = DungeonManager.Instance;
            if (dungeonManager != null)
            {
                if (GUILayout.Button("Automap"))
                {
                    HUDManager.Instance.minimap.Reveal();
                }

                if (GUILayout.Button("Shift + Q: Teleport to room center"))
                {
                    // Moves the hero to the current room's cameraObjective position.
                    HeroMerchant.Instance.heroMerchantController.TeleportTo(dungeonManager.currentDungeonRoom
                        .cameraObjective.transform.position);
                }

                if (GUILayout.Button("Use Emblem for free"))
                {
                    // Opens a portal at the hero's position, then closes whatever GUI panel is
                    // current.
                    GameManager.Instance.OpenPortalInDungeon(HeroMerchant.Instance.transform.position);
                    GUIManager.Instance.DisableCurrentPanel();
                }
            }
            else
            {
                GUILayout.Label("Will not in dungeon");
            }

            if (GUILayout.Button("Shift + H: Potion"))
            {
                // Instantiates the named prefab and offers it to the inventory. After a successful
                // add, an instance left at Quantity 0 holds nothing and is destroyed. If the add
                // fails, the instance stays in the scene.
                GameObject itemMaster = PrefabRegister.Instance.GetPrefabByName("HPPotionI");
                GameObject gameObject = Instantiate(itemMaster);
                if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(gameObject) &&
                    gameObject.GetComponent<ItemStack>().Quantity == 0)
                {
                    Destroy(gameObject);
                }
            }

            if (GUILayout.Button("Shift + T: Test dungeon \n Return to town"))
            {
                HeroMerchant.Instance.SwapTestScene();
            }

            if (GUILayout.Button("Teleport to Golem Dungeon"))
            {
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem);
            }

            if (GUILayout.Button("Teleport to Forest Dungeon"))
            {
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Forest);
            }

            if (GUILayout.Button("Teleport to Desert Dungeon"))
            {
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Desert);
            }

            if (GUILayout.Button("Teleport to Tesla Dungeon"))
            {
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Tech);
            }

            if (GUILayout.Button("Teleport to Unknown Dungeon"))
            {
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Unknown);
            }

            if (GUILayout.Button("Teleport to Test Dungeon"))
            {
                // Same call as the Golem button plus a true second argument, which the label ties
                // to the test dungeon.
                HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, true);
            }

            if (GUILayout.Button("Shift + B: Teleport to floor end room"))
            {
                HeroMerchant.Instance.TeleportToFloorEnd();
            }
        }
        else
        {
            GUILayout.Label("Will Instance not found.");
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DoGameSlotWindow(int id)
    {
        // ResetSlot is followed by SerializeGameSlot so the cleared slot is written out.
        if (GUILayout.Button("Reset Save"))
        {
            GameManager.Instance.ResetSlot();
            GameManager.Instance.SerializeGameSlot();
        }

        if (GUILayout.Button("Finished tutorial Save"))
        {
            // Sets playedTutorial to 4 and unlocks the blacksmith and witch in the slot's
            // townboard data, then serializes so the change persists.
            GameManager.Instance.currentGameSlot.playedTutorial = 4;
            GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockBlacksmith();
            GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockWitch();
            GameManager.Instance.SerializeGameSlot();
        }

        if (GUILayout.Button("Do Save"))
        {
            GameManager.Instance.SaveAll();
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    private void DoWillWindow(int id)
    {
        if (HeroMerchant.Instance != null)
        {
            // Only one of the two buttons is drawn, chosen from the current god-mode state.
            if (HeroMerchant.Instance.IsGodModeEnabled())
            {
                if (GUILayout.Button("Unset GodMode"))
                {
                    HeroMerchant.Instance.SetNormalMode();
                }
            }
            else
            {
                if (GUILayout.Button("Set GodMode"))
                {
                    HeroMerchant.Instance.SetGodMode();
                }
            }
            // The label shows the current verbose value, and a click flips it.
            if (GUILayout.Button($"Display Physics toggle: {DebugColliders.instance.verbose}"))
            {
                DebugColliders.instance.verbose =  !DebugColliders.instance.verbose;
            }

            // Flips the flag that ShowEnemiesInfo checks on every GUI pass.
            if (GUILayout.Button($"Display Enemy stats: {_showDebugEnemyStats}"))
            {
                _showDebugEnemyStats = !_showDebugEnemyStats;
            }

            // The Button call comes first in the condition, so the button is drawn even without a
            // ShopManager and the click is then ignored. A random quest is chosen first, then a
            // random quest visitor whose questVisitorType matches its giverType. The ActiveQuest
            // takes that visitor's isMale and animator controller name.
            if (GUILayout.Button("GiveRandomQuest") && ShopManager.Instance)
            {
                Quest quest = QuestManager.GetQuests().GetRandom();
                var questParams =
                    ShopManager.Instance.visitorGenerator.questVisitors.GetRandom(x =>
                        quest.giverType == x.questVisitorType);

                var questAux =
                    new ActiveQuest(quest, questParams.isMale, questParams.runtimeAnimatorController.name);
                HeroMerchant.Instance.activeQuests.Add(questAux);
            }
        }
        else
        {
            GUILayout.Label("Will Instance not found.");
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DOShopManagerWindow(int windowID)
    {
        if (ShopManager.Instance)
        {
            GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
            // Each button applies a whole shop level through the static UpgradeShopTo, including
            // the save-data unlocks.
            if (GUILayout.Button("Level 0"))
            {
                UpgradeShopTo(0);
            }
            if (GUILayout.Button("Level 1"))
            {
                UpgradeShopTo(1);
            }

            if (GUILayout.Button("Level 2"))
            {
                UpgradeShopTo(2);
            }

            if (GUILayout.Button("Level 3"))
            {
                UpgradeShopTo(3);
            }

            if (GUILayout.Button("Level 4"))
            {
                UpgradeShopTo(4);
            }
        }
        else
        {
            GUILayout.Label("No Shop Manager Instance");
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    //Only for debug purposes, this method corresponds to shop manager but be careful
    public static void UpgradeShopTo(int lvl)
    {
        // Applies the level to the live ShopManager, then rewrites the slot's unlock data as if
        // the game had progressed to that level. Higher levels include every effect of lower ones,
        // and because flags and the culture mask are assigned rather than only added, choosing a
        // lower level takes later unlocks back.
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        var townboardSaveInfo = currentGameSlot.townboardSaveInfo;
        ShopManager.Instance.UpgradeShopTo(lvl);
        townboardSaveInfo.UnlockShop(lvl);
        townboardSaveInfo.UpgradeShop(lvl);
        // Blacksmith and witch are available at any level of 0 or more, rival and hawker from
        // level 1, and the banker from level 2.
        townboardSaveInfo.blacksmithAvailable = lvl >= 0;
        townboardSaveInfo.witchAvailable = lvl >= 0;
        townboardSaveInfo.rivalAvailable = lvl >= 1;
        townboardSaveInfo.hawkerAvailable = lvl >= 1;
        townboardSaveInfo.bankerAvailable = lvl >= 2;
        // Furniture unlocks sit one step below the shop level, clamped to 0–3. Levels 0 and 1 give
        // 0, level 2 gives 1, and level 4 gives 3.
        int lvlAux = Mathf.Clamp(lvl - 1, 0, 3);
        townboardSaveInfo.UnlockBed(lvlAux);
        townboardSaveInfo.UnlockBedChest(lvlAux);
        townboardSaveInfo.UnlockCashMachine(lvlAux);
        townboardSaveInfo.UnlockSalesBox(lvlAux);
        // culturesDefeated is a bitmask that restarts at 1 and gains one bit per level. Levels 0
        // through 4 give 1, 3, 7, 15 and 31. Each step also sets its maxDungeonLevelVisited slot
        // (index 0 for Golem through 3 for Tech) to 2 and discovers every item of that culture.
        currentGameSlot.culturesDefeated = 1;
        if (lvl > 0)
        {
            currentGameSlot.culturesDefeated |= 2;
            currentGameSlot.maxDungeonLevelVisited[0] = 2;

            ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.Golem).ForEach(y =>
                CultureManager.Instance.DiscoverItem(y));
        }

        if (lvl > 1)
        {
            currentGameSlot.culturesDefeated |= 4;
            currentGameSlot.maxDungeonLevelVisited[1] = 2;
            ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.Forest).ForEach(y =>
                CultureManager.Instance.DiscoverItem(y));
        }

        if (lvl > 2)
        {
            currentGameSlot.culturesDefeated |= 8;
            currentGameSlot.maxDungeonLevelVisited[2] = 2;
            ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.Desert).ForEach(y =>
                CultureManager.Instance.DiscoverItem(y));
        }

        if (lvl > 3)
        {
            currentGameSlot.culturesDefeated |= 16;
            currentGameSlot.maxDungeonLevelVisited[3] = 2;
            ItemDatabase.GetItems(x => x.culture == ItemMaster.Culture.Tech).ForEach(y =>
                CultureManager.Instance.DiscoverItem(y));
        }
        // Refreshes the town doors from the new mask. This expects a TownCinematics in the loaded
        // scene.
        FindObjectOfType<TownCinematics>().UpdateDoorsByCultureDefeated();
    }

    void DoFPSWindow(int windowID)
    {
        // The slider is fed Time.timeScale on every pass, so it tracks speed changes made
        // elsewhere. SetGameSpeed runs only when the returned value differs, which happens when
        // the user drags within 0–10.
        timeScaleSliderValue = GUILayout.HorizontalSlider(Time.timeScale, 0, 10);
        if (timeScaleSliderValue != Time.timeScale)
        {
            GameManager.Instance.SetGameSpeed(timeScaleSliderValue);
        }

        GUILayout.Label("Time scale: " + Time.timeScale.ToString("0.00"));
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DoMusicSoundWindow(int windowID)
    {
        if (GUILayout.Button("Toogle mute music"))
        {
            // Flips the mute state of all playlists; the separate sound toggle below flips
            // MixerMuted.
            MasterAudio.ToggleMuteAllPlaylists();
        }

        // Each volume is read from MasterAudio, passed through a 0–1 slider and written back on
        // every pass, so an untouched slider rewrites the same value.
        playlistVolumeSlider = MasterAudio.PlaylistMasterVolume;
        playlistVolumeSlider = GUILayout.HorizontalSlider(playlistVolumeSlider, 0, 1);
        MasterAudio.PlaylistMasterVolume = playlistVolumeSlider;
        if (GUILayout.Button("Toogle sounds"))
        {
            MasterAudio.MixerMuted = !MasterAudio.MixerMuted;
        }

        soundVolumeSlider = MasterAudio.MasterVolumeLevel;
        soundVolumeSlider = GUILayout.HorizontalSlider(soundVolumeSlider, 0, 1);
        MasterAudio.MasterVolumeLevel = soundVolumeSlider;

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    public static void GiveItemToWill(string name, bool fullStack)
    {
        // An unknown name yields a null master, and the overload below then does nothing.
        ItemMaster itemMaster = ItemDatabase.GetItemByName(name);
        GiveItemToWill(itemMaster, fullStack);
    }

    public static void GiveItemToWill(ItemMaster master, bool fullStack)
    {
        // Returns before creating anything when no hero exists. Otherwise it creates a stack of 1,
        // raises it to MaxStack for fullStack, and drops the stack at the hero's position if the
        // inventory refuses it.
        if (!HeroMerchant.Instance) 
            return;
        if (master != null)
        {
            ItemStack stack = ItemStack.Create(master, 1);
            if (fullStack)
                stack.Quantity = stack.MaxStack;
            if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack))
                stack.Drop(HeroMerchant.Instance.transform.position, 30);
        }
    }
    
    private static void GiveWeaponToWill(string name, bool fullStack, int level = 1)
    {
        // Like GiveItemToWill, except that after a successful add it applies the enchantment
        // recipe whose itemName equals the item's master name.
        ItemMaster master = ItemDatabase.GetItemByName(name);

        if (master != null)
        {
            ItemStack stack = ItemStack.Create(master, 1);
            if (fullStack)
                stack.Quantity = stack.MaxStack;
            if (HeroMerchant.Instance)
            {
                if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack))
                {
                    EnchantmentRecipe recipe =
                        RecipeManager.Instance.enchantmentRecipes.Find(x => x.itemName == stack.master.name);
                    Equipment equipment = stack.GetComponent<Equipment>();
                    if (recipe != null && equipment != null)
                    {
                        // The loop runs level − 1 times: level 4 gives three EnchantWith calls and
                        // level 1 gives none. Dropped stacks, a missing recipe or a missing
                        // Equipment component mean no enchanting.
                        for (int c = 1; c < level; c++)
                        {
                            equipment.EnchantWith(recipe);
                        }
                    }
                }
                else
                    stack.Drop(HeroMerchant.Instance.transform.position, 30);
            }
        }
    }

    void DOGiveItemWindow(int windowId)
    {
        giveItemName = GUILayout.TextField(giveItemName);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Give One"))
        {
            GiveItemToWill(giveItemName, false);
        }

        if (GUILayout.Button("Give Full Stack"))
        {
            GiveItemToWill(giveItemName, true);
        }

        GUILayout.EndHorizontal();
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }



    void DoStarterWindow(int windowId)
    {
        // Each button grants one starter pack. Every pack calls the static helpers, which give
        // nothing while no hero exists.
        if (GUILayout.Button("GolemStarterPack"))
        {
            GiveGolemStarterPack();
        }

        if (GUILayout.Button("ForestStarterPack"))
        {
            GiveForestStarterPack();
        }

        if (GUILayout.Button("DesertStarterPack"))
        {
            GiveDesertStarterPack();
        }

        if (GUILayout.Button("TechStarterPack"))
        {
            GiveTechStarterPack();
        }

        if (GUILayout.Button("PirateStarterPack"))
        {
            GivePirateStarterPack();
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

     public static void GivePirateStarterPack()
    {
        // Gives the IV armour as full stacks and ten weapons, each enchanted three times through
        // GiveWeaponToWill with level 4.
        GiveItemToWill("Iron Boots IV", true);
        GiveItemToWill("Iron Chestplate IV", true);
        GiveItemToWill("Iron Helmet IV", true);
        GiveWeaponToWill("King Sword", true, 4);
        GiveWeaponToWill("Tesla Sword", true, 4);
        GiveWeaponToWill("Fusion Big Sword", true, 4);
        GiveWeaponToWill("Storm Big Sword", true, 4);
        GiveWeaponToWill("Fighter Spear", true, 4);
        GiveWeaponToWill("Lightning Rod Spear", true, 4);
        GiveWeaponToWill("Star Platinum Gloves", true, 4);
        GiveWeaponToWill("Thunder Gloves", true, 4);
        GiveWeaponToWill("Exeter Bow", true, 4);
        GiveWeaponToWill("Lightning Bow", true, 4);
    }

    public static void GiveTechStarterPack()
    {
        // Gives its own armour and enchanted weapons, then the weapons listed under the pirate
        // comment as plain full stacks. The Golem, Forest and Desert packs follow the same
        // pattern, each ending with the next list in the chain.
        GiveItemToWill("Iron Boots IV", true);
        GiveItemToWill("Iron Chestplate IV", true);
        GiveItemToWill("Iron Helmet IV", true);
        GiveWeaponToWill("Commander Sword", true, 4);
        GiveWeaponToWill("Reborn Sword", true, 4);
        GiveWeaponToWill("Vulcan Big Sword", true, 4);
        GiveWeaponToWill("Blaze Big Sword", true, 4);
        GiveWeaponToWill("Monkey Spear", true, 4);
        GiveWeaponToWill("Hell Spear", true, 4);
        GiveWeaponToWill("Captain Gloves", true, 4);
        GiveWeaponToWill("Flame Gloves", true, 4);
        GiveWeaponToWill("Soldier Bow", true, 4);
        GiveWeaponToWill("Flamethrower Bow", true, 4);

        //pirate
        GiveItemToWill("King Sword", true);
        GiveItemToWill("Tesla Sword", true);
        GiveItemToWill("Fusion Big Sword", true);
        GiveItemToWill("Storm Big Sword", true);
        GiveItemToWill("Fighter Spear", true);
        GiveItemToWill("Lightning Rod Spear", true);
        GiveItemToWill("Star Platinum Gloves", true);
        GiveItemToWill("Thunder Gloves", true);
        GiveItemToWill("Exeter Bow", true);
        GiveItemToWill("Lightning Bow", true);
    }
     public static void GiveDesertStarterPack()
    {
        // Gives III armour and enchanted weapons, then the weapons listed under the tech comment
        // unenchanted.
        GiveItemToWill("Iron Boots III", true);
        GiveItemToWill("Iron Chestplate III", true);
        GiveItemToWill("Iron Helmet III", true);
        GiveWeaponToWill("Knight Sword", true, 4);
        GiveWeaponToWill("Venom Sword", true, 4);
        GiveWeaponToWill("Wild Big Sword", true, 4);
        GiveWeaponToWill("Toxic Big Sword", true, 4);
        GiveWeaponToWill("Woods Spear", true, 4);
        GiveWeaponToWill("Venom Sting Spear", true, 4);
        GiveWeaponToWill("Forest Spirit Gloves", true, 4);
        GiveWeaponToWill("Venom Twins Gloves", true, 4);
        GiveWeaponToWill("Natural Bow", true, 4);
        GiveWeaponToWill("Poison Bow", true, 4);

        //tech
        GiveItemToWill("Commander Sword", true);
        GiveItemToWill("Reborn Sword", true);
        GiveItemToWill("Vulcan Big Sword", true);
        GiveItemToWill("Blaze Big Sword", true);
        GiveItemToWill("Monkey Spear", true);
        GiveItemToWill("Hell Spear", true);
        GiveItemToWill("Captain Gloves", true);
        GiveItemToWill("Flame Gloves", true);
        GiveItemToWill("Soldier Bow", true);
        GiveItemToWill("Flamethrower Bow", true);
    }

    public static void GiveForestStarterPack()
    {
        // Gives II armour and enchanted weapons, then the weapons listed under the desert comment
        // unenchanted.
        GiveItemToWill("Iron Boots II", true);
        GiveItemToWill("Iron Chestplate II", true);
        GiveItemToWill("Iron Helmet II", true);
        GiveWeaponToWill("Soldier Sword", true, 4);
        GiveWeaponToWill("Buster Big Sword", true, 4);
        GiveWeaponToWill("Rock Big Sword", true, 4);
        GiveWeaponToWill("Warrior Spear", true, 4);
        GiveWeaponToWill("Golem Drill Spear", true, 4);
        GiveWeaponToWill("Fighter Gloves", true, 4);
        GiveWeaponToWill("Rough Gloves", true, 4);
        GiveWeaponToWill("Hunter Bow", true, 4);
        GiveWeaponToWill("Catapult Bow", true, 4);

        //desert
        GiveItemToWill("Knight Sword", true);
        GiveItemToWill("Venom Sword", true);
        GiveItemToWill("Wild Big Sword", true);
        GiveItemToWill("Toxic Big Sword", true);
        GiveItemToWill("Woods Spear", true);
        GiveItemToWill("Venom Sting Spear", true);
        GiveItemToWill("Forest Spirit Gloves", true);
        GiveItemToWill("Venom Twins Gloves", true);
        GiveItemToWill("Natural Bow", true);
        GiveItemToWill("Poison Bow", true);
    }

    public static void GiveGolemStarterPack()
    {
        // Golem Drill Spear is given twice: enchanted in the first group and plain in the forest
        // group.
        GiveItemToWill("Iron Boots", true);
        GiveItemToWill("Iron Chestplate", true);
        GiveItemToWill("Iron Helmet", true);
        GiveWeaponToWill("Training Sword", true, 4);
        GiveWeaponToWill("Training Big Sword", true, 4);
        GiveWeaponToWill("Training Spear", true, 4);
        GiveWeaponToWill("Golem Drill Spear", true, 4);
        GiveWeaponToWill("Training Gloves", true, 4);
        GiveWeaponToWill("Training Bow", true, 4);

        //forest
        GiveItemToWill("Soldier Sword", true);
        GiveItemToWill("Buster Big Sword", true);
        GiveItemToWill("Rock Big Sword", true);
        GiveItemToWill("Warrior Spear", true);
        GiveItemToWill("Golem Drill Spear", true);
        GiveItemToWill("Fighter Gloves", true);
        GiveItemToWill("Rough Gloves", true);
        GiveItemToWill("Hunter Bow", true);
        GiveItemToWill("Catapult Bow", true);
    }

    void DOGolemEnemiesWindow(int windowId)
    {
        // The culture is set before the buttons are drawn, so a click in this window makes
        // SpawnEnemy resolve names against Golem.
        enemyCulture = ItemMaster.Culture.Golem;
        GUILayout.BeginVertical();
        foreach (var enemy in golemEnemies)
        {
            if (GUILayout.Button(enemy.name))
            {
                SpawnEnemy(enemy.name);
            }
        }

        GUILayout.EndVertical();
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DOForestEnemiesWindow(int windowId)
    {
        // Sets the culture to Forest before the buttons, so clicks here resolve against the forest
        // list.
        enemyCulture = ItemMaster.Culture.Forest;
        GUILayout.BeginVertical();
        foreach (var enemy in forestEnemies)
        {
            if (GUILayout.Button(enemy.name))
            {
                SpawnEnemy(enemy.name);
            }
        }

        GUILayout.EndVertical();
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DODesertEnemiesWindow(int windowId)
    {
        // Sets the culture to Desert before the buttons, for the same lookup reason.
        enemyCulture = ItemMaster.Culture.Desert;
        GUILayout.BeginVertical();
        foreach (var enemy in desertEnemies)
        {
            if (GUILayout.Button(enemy.name))
            {
                SpawnEnemy(enemy.name);
            }
        }

        GUILayout.EndVertical();
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void DOTechEnemiesWindow(int windowId)
    {
        // Sets the culture to Tech before the buttons, for the same lookup reason.
        enemyCulture = ItemMaster.Culture.Tech;
        GUILayout.BeginVertical();
        foreach (var enemy in techEnemies)
        {
            if (GUILayout.Button(enemy.name))
            {
                SpawnEnemy(enemy.name);
            }
        }

        GUILayout.EndVertical();
        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    public static void SpawnEnemy(string enemyName)
    {
        // Uses the static enemyCulture. Called outside an enemy window, it resolves against
        // whichever window last set it.
        GameObject prefab = EnemiesPrefabRegister.GetEnemyByName(enemyCulture, enemyName);
        SpawnEnemy(enemyName, prefab);
    }

    public static void SpawnEnemy(string enemyName, GameObject prefab)
    {
        // Requires DungeonManager.Instance with a current room. The enemy spawns at the room's
        // position, gets its room before Init, starts targeting the player and is then parented
        // under the room's transform.
        GameObject enemy = Instantiate(prefab, DungeonManager.Instance.currentDungeonRoom.transform.position,
            Quaternion.identity);
        Enemy enemyComponent = enemy.GetComponent<Enemy>();
        enemyComponent.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
        enemyComponent.Init(enemyName);
        enemyComponent.enemyBehaviour.StartTargetingPlayer();
        enemyComponent.transform.parent = enemyComponent.enemyRoom.transform;
    }

    private void ShowEnemiesInfo()
    {
        if (_showDebugEnemyStats && DungeonManager.Instance != null)
        {
            // Collects every Enemy in the DungeonManager's hierarchy on every GUI pass while stats
            // are shown.
            Enemy[] enemies = DungeonManager.Instance.GetComponentsInChildren<Enemy>();
            foreach (var enemy in enemies)
            {
                // Get Viewport Position
                Vector2 viewportPosition = Camera.main.WorldToScreenPoint(enemy.transform.position +
                                                                          Vector3.right * 16f + Vector3.up * -16f);
                // WorldToScreenPoint measures y from the bottom and GUI measures from the top, so
                // y is flipped. The sampled point is shifted 16 world units right and 16 down. On
                // a 1080-high screen, y 800 becomes 280.
                viewportPosition.y = Screen.height - viewportPosition.y;
                float offset = 10;
                // Pixel coordinates are divided by guiScale because the GUI matrix scales them
                // again. At scale 2, pixel (600, 280) becomes GUI (300, 140).
                Rect rect = new Rect(viewportPosition.x / guiScale, viewportPosition.y / guiScale, 100, 200);

                GUI.Label(rect,
                    $"Health:{enemy.enemyStats.CurrentHealth}");
                // Each label moves 10 units down, stacking health, damage, defense and weight as
                // four lines.
                rect.position =
                    rect.position + Vector2.up * offset;
                GUI.Label(rect,
                    $"Damage:{enemy.enemyStats.strength}");
                rect.position =
                    rect.position + Vector2.up * offset;
                GUI.Label(rect,
                    $"Defense:{enemy.enemyStats.defense}");
                rect.position =
                    rect.position + Vector2.up * offset;
                GUI.Label(rect,
                    $"Weight:{enemy.enemyStats.weight}");
            }
        }
    }

    /// <summary>
    /// One call-result handle serves every player-count query, and Set rebinds it to the newest
    /// call.
    /// </summary>
    CallResult<NumberOfCurrentPlayers_t> m_NumberOfCurrentPlayers;
    /// <summary>
    /// Last count stored by the callback. It is 0 before the first reply and after a failed one.
    /// </summary>
    int numberOfCurrentSteamPlayers;

    void DoSteamWindow(int id)
    {

        // Everything except the drag area requires SteamManager to report initialization.
        if (SteamManager.Instance.Initialized)
        {
            GUILayout.Label("Steam Player Name: " + SteamFriends.GetPersonaName());

            // Ask how many players are playing - NumberOfCurrentPlayers
            if (m_NumberOfCurrentPlayers == null)
            {
                // Created here when OnEnable ran before Steam was initialized.
                m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
            }
            // A new query is issued on every GUI pass while this window is drawn. The label shows
            // whatever the last completed reply stored.
            SteamAPICall_t hSteamAPICall = SteamUserStats.GetNumberOfCurrentPlayers();
            m_NumberOfCurrentPlayers.Set(hSteamAPICall);

            GUILayout.Label("Number of players playing Moonlighter: " + numberOfCurrentSteamPlayers);
            
            // The Button call comes first, so the button is drawn even without a controller and
            // the click is then ignored.
            if (GUILayout.Button("Report of Achievements\n and Stats", GUILayout.Height(50)) && steamAchievementController != null)
            {
                steamAchievementController.DisplaySteamAchievementsAndStatsState();
            }

            if (GUILayout.Button("SECURITY\n DISTANCE\n BUTTON"))
            {
            }
            
            if (GUILayout.Button("Reset Achievements \n and Stats"))
            {
                // The reset goes through Platform.Achievements rather than the achievement
                // controller.
                Platform.Achievements.ResetAchievementsAndStats();
            }
            
            if (GUILayout.Button("Give all achievements \n except 100%"))
            {
                steamAchievementController.UnlockAllAchievementsBut100();
            }
        }
        else
        {
            GUILayout.Label("Steam is not initialized");
        }

        if (allowDrag)
        {
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
        }
    }

    void OnEnable()
    {
        // The handle is created only if Steam is initialized at enable time; otherwise
        // DoSteamWindow creates it on first use.
        if (SteamManager.Instance.Initialized)
        {
            m_NumberOfCurrentPlayers = CallResult<NumberOfCurrentPlayers_t>.Create(OnNumberOfCurrentPlayers);
        }
    }

    // Callbacks - How many people are playing
    void OnNumberOfCurrentPlayers(NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
    {
        // Init
        if (pCallback.m_bSuccess != 1 || bIOFailure)
        {
            // A reply counts as failed on an I/O failure or an m_bSuccess other than 1. The count
            // is then set to 0, so the label reads 0.
            Debug.Log("There was an error retreiveing the NumberOfCurrentPlayers.");
            numberOfCurrentSteamPlayers = 0;
        }
        else
        {
            // On success, the player count from the reply replaces the previous value.
            numberOfCurrentSteamPlayers = pCallback.m_cPlayers;
        }
    }
}
