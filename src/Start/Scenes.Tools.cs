// The start's tools part: the developer's debug tools among the managers (HUDDebug and the console panel under the
// GUI canvas, opened while GameManager.debug is on) and the "RoomEditor" developer scene (the dungeon room editor
// with its menus, tile grid and the prefabs of its buttons), which --scene RoomEditor opens instead of the main menu,
// and the "MarkupChecker" developer scene (the language data's markup checker).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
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

            Prefab.Make("RoomEditor/RoomButton", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<DungeonRoomEditorButton>().textHolder = Child(go, "Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            });
            Prefab.Make("RoomEditor/EnemyButton", go => go.AddComponent<RoomEditorEnemyButton>().image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/ObstacleButton", go => go.AddComponent<RoomEditorObstacleButton>().image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/PrefabButton", go => go.AddComponent<RoomEditorPrefabButton>().image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/EnemyInRoom", go => go.AddComponent<RoomEditorEnemyMoveButton>().image = go.AddComponent<Image>());
            Prefab.Make("RoomEditor/PrefabInRoom", go =>
            {
                RoomEditorPrefabInRoom prefab = go.AddComponent<RoomEditorPrefabInRoom>();
                prefab.image = go.AddComponent<Image>();
                prefab.button = go.AddComponent<Button>();
                GameObject info = Child(go, "Info", typeof(RectTransform));
                info.SetActive(false);
                prefab.infoHolder = (RectTransform)info.transform;
                prefab.X = Child(info, "X", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
                prefab.Y = Child(info, "Y", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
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

            // The arrows move within the console: its choices, then the item giver's page and grid, then the enemy
            // spawner's (the grids' rows linked as the panel's command links them).
            var rows = new List<Selectable[]>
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

        /// <summary>
        /// The dungeon room editor: its culture buttons, menus of rooms, enemies, obstacles and prefabs, the tile view
        /// (a pixel is a unit of the room) and the room's fields. Its test play needs a game: the managers'
        /// GameManager plays a new slot in test mode (the hero starts in dungeon mode).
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
            editor.enemiesHolder = RectChild(root, "Enemies");
            editor.obstaclesHolder = RectChild(root, "Obstacles");
            editor.PrefabsHolder = RectChild(root, "Prefabs");
            foreach (RectTransform menu in new[] { editor.enemiesHolder, editor.obstaclesHolder, editor.PrefabsHolder })
            {
                RectChild(menu.gameObject, "Content");
                menu.gameObject.SetActive(false);
            }
            GameObject cultures = Child(root, "Cultures", typeof(RectTransform));
            foreach (ItemMaster.Culture culture in new[] { ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech })
            {
                RoomEditorCultureButton button = Child(cultures, culture.ToString(), typeof(RectTransform), typeof(Button)).AddComponent<RoomEditorCultureButton>();
                button.culture = culture;
                button.roomEditor = editor;
            }
            editor.tilesHolder = RectChild(root, "Tiles");
            editor.tilesHolder.gameObject.AddComponent<GridLayoutGroup>();
            // A pixel of the tile view is a unit of the room.
            editor.tilesHolder.sizeDelta = new Vector2(RoomFloorWidth, RoomFloorHeight);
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

            editor.holesSprite = Resources.Load<Sprite>("RoomEditor/Holes");
            editor.noneHolesSprite = Resources.Load<Sprite>("RoomEditor/NoneHoles");
            editor.rocksSprite = Resources.Load<Sprite>("RoomEditor/Rocks");
            editor.rocksHolesSprite = Resources.Load<Sprite>("RoomEditor/RocksHoles");
            editor.fallingFloorsSprite = Resources.Load<Sprite>("RoomEditor/FallingFloors");
            editor.slimeSprite = Resources.Load<Sprite>("RoomEditor/Slime");
            editor.chestSprite = Resources.Load<Sprite>("RoomEditor/Chest");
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
