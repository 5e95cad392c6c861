// The start's tools part: the developer's debug tools among the managers (HUDDebug and the console panel under the
// GUI canvas, opened while GameManager.debug is on) and the "RoomEditor" developer scene (the dungeon room editor
// with its menus, tile grid and the prefabs of its buttons), which --scene RoomEditor opens instead of the main menu,
// and the "MarkupChecker" developer scene (the language data's markup checker).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        public const string RoomEditorScene = "RoomEditor";
        public const string MarkupCheckerScene = "MarkupChecker";

        /// <summary>
        /// The scene the start opens once the main menu is up, in its place (--scene NAME); null for none.
        /// </summary>
        public static string SceneToOpen;

        /// <summary>
        /// The debug shortcuts, overlays and console are on (--debug): GameManager.debug.
        /// </summary>
        public static bool DebugTools;

        /// <summary>
        /// The gold and the health that the console's buttons give the hero.
        /// </summary>
        public const int ConsoleCoins = 1000, ConsoleHealth = 50;

        static partial void RegisterTools()
        {
            SceneManager.RegisterBuilder(RoomEditorScene, BuildRoomEditor);
            // The markup checker (Main), which logs its report on the language data's tags: those the data uses.
            SceneManager.RegisterBuilder(MarkupCheckerScene, () =>
                new GameObject("Main").AddComponent<Main>().validTokensList = new List<string> { "<color>", "<b>" });
            // The editor's test play makes the hero from "HeroMerchant".
            Resources.RegisterPrefab("HeroMerchant", Resources.Load<GameObject>(HeroPrefab));
            // ... and moves the entry points of its room's doors, unconnected: the room prefab's doors start with
            // their own entry points (the floor generator points them at the facing doors' when it connects rooms).
            foreach (DungeonDoor door in Resources.Load<GameObject>(DungeonRoomPrefab).GetComponentsInChildren<DungeonDoor>(true))
            {
                if (!door.playerEnterDestinyRoomPoint)
                    door.playerEnterDestinyRoomPoint = door.transform.Find("EnterPoint");
            }

            // The buttons of the editor's lists call their scripts, as the scene's buttons do.
            Prefab.Make("RoomEditor/RoomButton", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                ListButton<DungeonRoomEditorButton>(go, "OnButtonClick").textHolder = Child(go, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            });
            Prefab.Make("RoomEditor/EnemyButton", go => ListButton<RoomEditorEnemyButton>(go, "OnButtonClick").image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/ObstacleButton", go => ListButton<RoomEditorObstacleButton>(go, "OnButtonClick").image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/PrefabButton", go => ListButton<RoomEditorPrefabButton>(go, "OnButtonclick").image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/EnemyInRoom", go => go.AddComponent<RoomEditorEnemyMoveButton>().image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/PrefabInRoom", go =>
            {
                RoomEditorPrefabInRoom prefab = go.AddComponent<RoomEditorPrefabInRoom>();
                prefab.image = go.AddComponent<Image>();
                // The image takes its sprite's size, none for the blank art: the button is a tile's size over it.
                prefab.button = Part<Button>(go, "Button");
                Place(prefab.button, Vector2.zero, Vector2.one * RoomTileSize);
                Calls(prefab.button, prefab, "OnButtonClick");
                GameObject info = Child(go, "Info", typeof(RectTransform));
                info.SetActive(false);
                prefab.infoHolder = (RectTransform)info.transform;
                prefab.X = Child(info, "X", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
                prefab.Y = Child(info, "Y", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
                Button delete = Part<Button>(info, "Delete");
                // Its fields under it: the position's, taken when an edit ends, and its delete button.
                Calls(prefab.X, prefab, "OnPositionChanged");
                Calls(prefab.Y, prefab, "OnPositionChanged");
                Calls(delete, prefab, "OnDelete");
                Component[] fields = { prefab.X, prefab.Y, delete };
                for (int i = 0; i < fields.Length; i++)
                    Place(fields[i], new Vector2(0f, -62f - 22f * i), new Vector2(60f, 20f));
            });
            Prefab.Make("RoomEditor/Tile", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Canvas>();
                RoomEditorTileButton tile = go.AddComponent<RoomEditorTileButton>();
                tile.obstacleImage = Child(go, "Obstacle", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                tile.enemyImage = Child(go, "Enemy", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            });
        }

        /// <summary>
        /// HUDDebug (the debug overlay and shortcuts) and the console debug panel it opens and closes as
        /// GameManager.consoleDebug says, under the GUI canvas, closed until then.
        /// </summary>
        static partial void AddManagersTools(GameManager gameManager, GUIManager gui)
        {
            gameManager.debug = DebugTools;

            GameObject panelObject = Child(gui.gameObject, "ConsoleDebugPanel", typeof(RectTransform));
            panelObject.SetActive(false);
            MoonlighterConsoleDebugPanel panel = panelObject.AddComponent<MoonlighterConsoleDebugPanel>();
            panel.shopSelector = Child(panelObject, "Shop", typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            panel.starterPackSelector = Child(panelObject, "StarterPack", typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            panel.teleportToSelector = Child(panelObject, "TeleportTo", typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            panel.itemGiverPageSelector = Child(panelObject, "ItemPage", typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            panel.itemGiverFullStackCheck = Child(panelObject, "FullStack", typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
            panel.enemySpawnerPageSelector = Child(panelObject, "EnemyPage", typeof(RectTransform), typeof(Dropdown)).GetComponent<Dropdown>();
            // The grids' references, as the panel's editor command filled them in the scene: it reads the grids'
            // active parts, so they are made beside the closed panel and put under it once it has read them.
            panel.itemGiverHolder = Grid(gui.gameObject, "ItemGiver", 4, 5);
            panel.enemySpawnerHolder = Grid(gui.gameObject, "EnemySpawner", 3, 4);
            panel.SendMessage("GetButtonReferences");
            panel.itemGiverHolder.SetParent(panelObject.transform, false);
            panel.enemySpawnerHolder.SetParent(panelObject.transform, false);
            panel.firstSelectedGameObject = panel.itemGiverButtons[0].button.gameObject;

            // The trailer shots' buttons.
            var trailers = new Selectable[3];
            for (int i = 0; i < trailers.Length; i++)
            {
                int index = i + 1;
                Button button = Part<Button>(panelObject, "Trailer" + index);
                button.onClick.AddListener(() => panel.PlayTrailerScene(index));
                trailers[i] = button;
            }

            // Its actions' buttons: the hero's (coins and health given with their amounts) and the slot's.
            UnityEngine.Events.UnityAction[][] actions =
            {
                new UnityEngine.Events.UnityAction[] { panel.OnSerializeButton, panel.OnNewSlotButton, panel.OnFakeContinueButton, panel.OnLoadSlotButton, panel.OnSaveSlotButton },
                new UnityEngine.Events.UnityAction[] { () => panel.OnAddCoins(ConsoleCoins), () => panel.OnAddHealth(ConsoleHealth), panel.OnAdditionalPotion, panel.OnFreeEmblemUse }
            };
            var actionRows = new Selectable[actions.Length][];
            for (int i = 0; i < actions.Length; i++)
            {
                actionRows[i] = new Selectable[actions[i].Length];
                for (int j = 0; j < actions[i].Length; j++)
                {
                    Button button = Part<Button>(panelObject, "Action" + i + j);
                    button.onClick.AddListener(actions[i][j]);
                    actionRows[i][j] = button;
                }
            }

            // The arrows move within the console: its actions, its choices, then the item giver's page and grid,
            // then the enemy spawner's (the grids' rows linked as the panel's command links them).
            var rows = new List<Selectable[]>(actionRows)
            {
                new Selectable[] { panel.shopSelector, panel.starterPackSelector, panel.teleportToSelector },
                trailers,
                new Selectable[] { panel.itemGiverPageSelector, panel.itemGiverFullStackCheck }
            };
            foreach (Transform row in panel.itemGiverHolder)
                rows.Add(row.GetComponentsInChildren<Selectable>(true));
            rows.Add(new Selectable[] { panel.enemySpawnerPageSelector });
            foreach (Transform row in panel.enemySpawnerHolder)
                rows.Add(row.GetComponentsInChildren<Selectable>(true));
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    rows[i][j].navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnLeft = j > 0 ? rows[i][j - 1] : null,
                        selectOnRight = j + 1 < rows[i].Length ? rows[i][j + 1] : null,
                        selectOnUp = i > 0 ? rows[i - 1][Mathf.Min(j, rows[i - 1].Length - 1)] : null,
                        selectOnDown = i + 1 < rows.Count ? rows[i + 1][Mathf.Min(j, rows[i + 1].Length - 1)] : null
                    };
                }
            }

            new GameObject("HUDDebug").AddComponent<HUDDebug>().consoleDebugPanel = panel;

            if (SceneToOpen != null)
                new GameObject("SceneFromStart").AddComponent<SceneFromStart>().scene = SceneToOpen;
        }

        // A grid of rows of buttons, each with its icon (child 0) and label, as the panel's command reads them.
        static Transform Grid(GameObject parent, string name, int rows, int columns)
        {
            RectTransform holder = RectChild(parent, name);
            for (int i = 0; i < rows; i++)
            {
                GameObject row = RectChild(holder.gameObject, "Row" + i).gameObject;
                for (int j = 0; j < columns; j++)
                {
                    GameObject button = Part<Button>(row, "Button" + j).gameObject;
                    Part<Image>(button, "Icon");
                    Part<Text>(button, "Label");
                }
            }
            return holder;
        }

        static T ListButton<T>(GameObject go, string method) where T : Component
        {
            T script = go.AddComponent<T>();
            Calls(go.AddComponent<Button>(), script, method);
            return script;
        }

        /// <summary>
        /// The dungeon room editor: its culture buttons, menus of rooms, enemies, obstacles and prefabs, the tile view
        /// (a pixel is a unit of the room) and the room's fields. Its test play needs a game: the managers'
        /// GameManager plays a new slot in test mode (the hero starts in dungeon mode). Its parts lie where the
        /// pointer finds them (README): the tile view around the centre, two rows of buttons above it, the rooms on
        /// its left, the chosen menu's choices under it and the room's fields on its right.
        /// </summary>
        static void BuildRoomEditor()
        {
            GameManager.Instance.isTest = true;
            GameManager.Instance.ResetSlot();

            // The test play's navigation area, which the dungeon manager moves from room to room.
            GameObject polyNav = new GameObject("PolyNav");
            polyNav.AddComponent<BoxCollider2D>().size = new Vector2(RoomFloorWidth, RoomFloorHeight);
            polyNav.AddComponent<PolyNav2D>();

            GameObject root = new GameObject("DungeonRoomEditor", typeof(RectTransform));
            DungeonRoomEditorGUI editor = root.AddComponent<DungeonRoomEditorGUI>();
            editor.group = root.AddComponent<CanvasGroup>();
            editor.database = Resources.Load<DungeonRoomDatabase>(DungeonGenerator.DatabasePath);
            editor.dungeonroomPrefab = Resources.Load<GameObject>(DungeonRoomPrefab);
            editor.roomPrefab = Resources.Load<GameObject>("RoomEditor/RoomButton");
            editor.enemyPrefab = Resources.Load<GameObject>("RoomEditor/EnemyButton");
            editor.obstaclePrefab = Resources.Load<GameObject>("RoomEditor/ObstacleButton");
            editor.prefabPrefab = Resources.Load<GameObject>("RoomEditor/PrefabButton");
            editor.prefabInRoomPrefab = Resources.Load<GameObject>("RoomEditor/PrefabInRoom");
            editor.enemyInRoomPrefab = Resources.Load<GameObject>("RoomEditor/EnemyInRoom");
            editor.tilePrefab = Resources.Load<GameObject>("RoomEditor/Tile");

            editor.RoomsHolder = RectChild(root, "Rooms");
            EditorList.Lay(editor.RoomsHolder, new Vector2(-330f, 120f), new Vector2(0f, -22f), new Vector2(120f, 20f));
            editor.enemiesHolder = RectChild(root, "Enemies");
            editor.obstaclesHolder = RectChild(root, "Obstacles");
            editor.PrefabsHolder = RectChild(root, "Prefabs");
            foreach (RectTransform menu in new[] { editor.enemiesHolder, editor.obstaclesHolder, editor.PrefabsHolder })
            {
                EditorList.Lay(RectChild(menu.gameObject, "Content"), Vector2.zero, new Vector2(44f, 0f), new Vector2(40f, 40f));
                menu.anchoredPosition = new Vector2(-220f, -168f);
                menu.gameObject.SetActive(false);
            }

            // The buttons: a row of the room's actions, and under it the editing modes and the cultures.
            UnityEngine.Events.UnityAction[] actions = { editor.SaveAll, editor.AddRoom, editor.Play, editor.DeleteRoom, editor.Clear, editor.FlipX, editor.FlipY, editor.AddPack, editor.DeletePack, editor.RenameRoom };
            for (int i = 0; i < actions.Length; i++)
                EditorButton(root, actions[i].Method.Name, i, 156f).onClick.AddListener(actions[i]);
            foreach (DungeonRoomEditorGUI.RoomEditionMode mode in System.Enum.GetValues(typeof(DungeonRoomEditorGUI.RoomEditionMode)))
                EditorButton(root, mode.ToString(), (int)mode, 188f).onClick.AddListener(() => editor.ChangeEditionMode((int)mode));
            ItemMaster.Culture[] cultures = { ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech };
            for (int i = 0; i < cultures.Length; i++)
            {
                Button button = EditorButton(root, cultures[i].ToString(), 4 + i, 188f);
                RoomEditorCultureButton culture = button.gameObject.AddComponent<RoomEditorCultureButton>();
                culture.culture = cultures[i];
                culture.roomEditor = editor;
                button.onClick.AddListener(culture.OnButtonClick);
            }

            editor.tilesHolder = RectChild(root, "Tiles");
            editor.tilesHolder.gameObject.AddComponent<GridLayoutGroup>();
            // A pixel of the tile view is a unit of the room.
            editor.tilesHolder.sizeDelta = new Vector2(RoomFloorWidth, RoomFloorHeight);
            editor.tilesHolder.gameObject.AddComponent<TileViewPointer>().editor = editor;
            editor.prefabsInRoomHolder = RectChild(root, "PrefabsInRoom");

            editor.inputRoomName = Child(root, "RoomName", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
            editor.inputWeight = Child(root, "Weight", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
            editor.packSlider = Child(root, "Pack", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>();
            editor.level1 = Part<Toggle>(root, "Level1");
            editor.level2 = Part<Toggle>(root, "Level2");
            editor.level3 = Part<Toggle>(root, "Level3");
            editor.isChampion = Part<Toggle>(root, "Champion");
            editor.isTimed = Part<Toggle>(root, "Timed");
            editor.NorthDoor = Part<Toggle>(root, "NorthDoor");
            editor.SouthDoor = Part<Toggle>(root, "SouthDoor");
            editor.WestDoor = Part<Toggle>(root, "WestDoor");
            editor.EastDoor = Part<Toggle>(root, "EastDoor");
            // The room's fields lie in a column on the tile view's right, 22 units apart from y 120.
            Component[] fields = { editor.inputRoomName, editor.inputWeight, editor.packSlider, editor.level1, editor.level2, editor.level3,
                editor.isChampion, editor.isTimed, editor.NorthDoor, editor.SouthDoor, editor.WestDoor, editor.EastDoor };
            for (int i = 0; i < fields.Length; i++)
                Place(fields[i], new Vector2(330f, 120f - 22f * i), new Vector2(120f, 20f));
            // Their listeners, as the scene's: the name is read by RenameRoom and AddRoom, the weight is taken when
            // its edit ends, the toggles and the pack's slider (a pack a step) on each change.
            editor.inputWeight.onEndEdit.AddListener(text => editor.OnWeightChanged());
            editor.packSlider.wholeNumbers = true;
            editor.packSlider.onValueChanged.AddListener(value => editor.OnPackChanged());
            editor.level1.onValueChanged.AddListener(on => editor.OnLevel1Changed());
            editor.level2.onValueChanged.AddListener(on => editor.OnLevel2Changed());
            editor.level3.onValueChanged.AddListener(on => editor.OnLevel3Changed());
            editor.isChampion.onValueChanged.AddListener(on => editor.OnPropertyChanged());
            editor.isTimed.onValueChanged.AddListener(on => editor.OnPropertyChanged());
            foreach (Toggle door in new[] { editor.NorthDoor, editor.SouthDoor, editor.WestDoor, editor.EastDoor })
                door.onValueChanged.AddListener(editor.OnDoorChanged);

            editor.holesSprite = Resources.Load<Sprite>("RoomEditor/Holes");
            editor.noneHolesSprite = Resources.Load<Sprite>("RoomEditor/NoneHoles");
            editor.rocksSprite = Resources.Load<Sprite>("RoomEditor/Rocks");
            editor.rocksHolesSprite = Resources.Load<Sprite>("RoomEditor/RocksHoles");
            editor.fallingFloorsSprite = Resources.Load<Sprite>("RoomEditor/FallingFloors");
            editor.slimeSprite = Resources.Load<Sprite>("RoomEditor/Slime");
            editor.chestSprite = Resources.Load<Sprite>("RoomEditor/Chest");
        }

        // A button of the editor's rows above the tile view, 60 units apart from x -210.
        static Button EditorButton(GameObject root, string name, int column, float y)
        {
            Button button = Part<Button>(root, name);
            Place(button, new Vector2(-210f + 60f * column, y), new Vector2(56f, 24f));
            return button;
        }

        static void Place(Component part, Vector2 position, Vector2 size)
        {
            ((RectTransform)part.transform).anchoredPosition = position;
            ((RectTransform)part.transform).sizeDelta = size;
        }
    }

    /// <summary>
    /// The scene's layout group under one of the room editor's lists: its children, a cell each, one step apart.
    /// </summary>
    public class EditorList : MonoBehaviour
    {
        public Vector2 step;
        public Vector2 cell;

        public static void Lay(RectTransform list, Vector2 position, Vector2 step, Vector2 cell)
        {
            list.anchoredPosition = position;
            EditorList layout = list.gameObject.AddComponent<EditorList>();
            layout.step = step;
            layout.cell = cell;
        }

        void LateUpdate()
        {
            int i = 0;
            foreach (Transform child in transform)
            {
                RectTransform rect = (RectTransform)child;
                rect.sizeDelta = cell;
                rect.localPosition = step * i++;
            }
        }
    }

    /// <summary>
    /// The room editor's tile view takes the pointer as the scene's event trigger does: a click picks up the enemy
    /// under it (with Left Shift) and paints its tile.
    /// </summary>
    public class TileViewPointer : MonoBehaviour, IPointerClickHandler
    {
        public DungeonRoomEditorGUI editor;

        public void OnPointerClick(PointerEventData eventData)
        {
            editor.OnClickInsideTileView();
            editor.OnDragInsideTileView();
        }
    }

    /// <summary>
    /// Opens the developer scene given to the start (--scene NAME) once the main menu is up, in its place: the main
    /// menu is unloaded and the scene loaded beside the managers as the active one.
    /// </summary>
    public class SceneFromStart : MonoBehaviour
    {
        public string scene;

        IEnumerator Start()
        {
            yield return Scenes.WaitForMainMenu();

            Debug.Log("Opening scene " + scene);
            GameManager.Instance.UnloadMainMenuScene();
            yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        }
    }
}
