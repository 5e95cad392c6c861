using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The developer's tools: the dungeon room editor (--scene RoomEditor) and the debug console (--debug).
    public class ToolsTests : IDisposable
    {
        // The editor's Start subscribes it to the hero's static death event and nothing takes it off: the editors
        // of a test are taken off when it ends, so that a later test's death does not reach them.
        readonly List<DungeonRoomEditorGUI> editors = new List<DungeonRoomEditorGUI>();

        public void Dispose()
        {
            foreach (DungeonRoomEditorGUI editor in editors)
                HeroMerchant.OnDie -= editor.TestFinished;
        }

        // As the start's --scene RoomEditor: the editor in place of the main menu.
        DungeonRoomEditorGUI OpenRoomEditor(string folder = null)
        {
            global::Start.Program.Setup(folder ?? TestGame.NewFolder(), -1, "RoomEditor");
            TestGame.RunUntil(() => TestGame.ActiveScene == "RoomEditor", 600, "the room editor");
            EngineLoop.Run(2);
            editors.Add(UnityEngine.Object.FindObjectOfType<DungeonRoomEditorGUI>());
            return editors[editors.Count - 1];
        }

        // A button of the editor's menu of enemies, obstacles or prefabs.
        static T Button<T>(RectTransform menu, System.Func<T, bool> which) where T : Component
        {
            return menu.GetChild(0).GetComponentsInChildren<T>().First(which);
        }

        static DungeonRoomEditorButton Room(DungeonRoomEditorGUI editor, string name)
        {
            return editor.RoomsHolder.GetComponentsInChildren<DungeonRoomEditorButton>().First(x => x.roomInfo.name == name);
        }

        static DungeonRoomInfo Select(DungeonRoomEditorGUI editor, string name)
        {
            Room(editor, name).OnButtonClick();
            return Room(editor, name).roomInfo;
        }

        // The mouse over a tile (column, row) of the 20 x 11 grid, whose view is 480 x 264 pixels around its centre.
        static void MouseOnTile(int column, int row)
        {
            Input.mousePosition = new Vector3(-240 + 24 * column + 12, -132 + 24 * row + 12);
        }

        // The tile view's drag event over a tile.
        static void Paint(DungeonRoomEditorGUI editor, int column, int row)
        {
            MouseOnTile(column, row);
            editor.OnDragInsideTileView();
        }

        static void PaintObstacle(DungeonRoomEditorGUI editor, DungeonRoomInfo.DungeonTile tile, int column, int row)
        {
            editor.ChangeEditionMode((int)DungeonRoomEditorGUI.RoomEditionMode.Obstacles);
            Button<RoomEditorObstacleButton>(editor.obstaclesHolder, x => x.tile == tile).OnButtonClick();
            Paint(editor, column, row);
        }

        static void PaintEnemy(DungeonRoomEditorGUI editor, string enemy, int column, int row)
        {
            editor.ChangeEditionMode((int)DungeonRoomEditorGUI.RoomEditionMode.Enemies);
            Button<RoomEditorEnemyButton>(editor.enemiesHolder, x => x.enemyName == enemy).OnButtonClick();
            Paint(editor, column, row);
        }

        // A prefab picked from the menu follows the mouse until the click that puts it down.
        static RoomEditorPrefabInRoom PlacePrefab(DungeonRoomEditorGUI editor, string prefab, Vector3 mouse)
        {
            editor.ChangeEditionMode((int)DungeonRoomEditorGUI.RoomEditionMode.Prefabs);
            Button<RoomEditorPrefabButton>(editor.PrefabsHolder, x => x.prefabName == prefab).OnButtonclick();
            Input.mousePosition = mouse;
            EngineLoop.Step();
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.Run(2);
            return editor.prefabsInRoomHolder.GetComponentsInChildren<RoomEditorPrefabInRoom>().Last();
        }

        static void Click(float x, float y)
        {
            Input.mousePosition = new Vector3(x, y);
            TestGame.Press(KeyCode.Mouse0);
        }

        static void Hold(KeyCode key, bool down)
        {
            Input.HoldKey(key, down);
            EngineLoop.Step();
        }

        static int[] Indexes(DungeonRoomInfo.EnemyPack pack)
        {
            return pack.spawns.Select(x => x.index).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void ARoomLaidOutInTheEditorIsSavedToTheRoomsFileAndLoadedBack()
        {
            string folder = TestGame.NewFolder();
            DungeonRoomEditorGUI editor = OpenRoomEditor(folder);
            DungeonRoomInfo room = Select(editor, "Golem_Open");
            int[] layout = Indexes(room.enemiesSpawnPacks[0]);
            int packs = room.enemiesSpawnPacks.Count;

            PaintObstacle(editor, DungeonRoomInfo.DungeonTile.Rocks, 3, 2);
            PaintEnemy(editor, "Tangle", 2, 8);
            // Shift and a click pick the enemy up; it goes down where the mouse button is let go.
            Hold(KeyCode.LeftShift, true);
            editor.OnClickInsideTileView();
            Hold(KeyCode.LeftShift, false);
            MouseOnTile(6, 7);
            Input.PressKey(KeyCode.Mouse0);
            EngineLoop.Run(3);
            // Control turns the brush into an eraser: the layout's first enemy goes.
            Hold(KeyCode.LeftControl, true);
            Paint(editor, layout[0] % 20, layout[0] / 20);
            Hold(KeyCode.LeftControl, false);
            // The rock is put down on the centre of the tile under the mouse.
            PlacePrefab(editor, "GolemRock", new Vector3(-100, 50));

            editor.SaveAll();
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "Resources", "rooms.json")));

            // The editor opened again reads the saved rooms.
            editor = OpenRoomEditor(folder);
            room = Room(editor, "Golem_Open").roomInfo;
            Assert.Equal(DungeonRoomInfo.DungeonTile.Rocks, room.obstaclesSpawnPacks[0].spawns.Single(x => x.index == 3 + 2 * 20).tile);
            Assert.Equal(layout.Skip(1).Concat(new[] { 6 + 7 * 20 }).OrderBy(x => x), Indexes(room.enemiesSpawnPacks[0]));
            Assert.Equal("Tangle", room.enemiesSpawnPacks[0].spawns.Single(x => x.index == 6 + 7 * 20).enemy.name);
            Assert.Equal(packs, room.enemiesSpawnPacks.Count);
            DungeonRoomInfo.PrefabSpawn rock = room.prefabSpawnPacks.Single();
            Assert.Equal("GolemRock", rock.prefab.name);
            Assert.Equal(new Vector2(-108, 48), rock.position);
        }

        [Fact]
        public void AKeyScriptPlacesAnEnemyInTheEditorAndTheNextFloorIsMadeFromTheSavedRooms()
        {
            // The editor opens on its first room (Golem_Chest) by frame 200; the pointer goes to the second enemy of
            // the menu under the tile view, to the tile of column 3 and row 2, and to Save above it, a click each.
            string folder = TestGame.NewFolder();
            Directory.CreateDirectory(folder);
            string keys = Path.Combine(folder, "keys.txt");
            File.WriteAllLines(keys, new[] { "200 pointer -176 -168", "201 mouse 0", "210 pointer -156 -72", "211 mouse 0", "220 pointer -210 156", "221 mouse 0" });
            Assert.Equal(0, global::Start.Program.Main(new[] { "--data", folder, "--scene", "RoomEditor", "--frames", "240", "--keys", keys }));
            string enemy = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Golem)[1].name;

            // The Golem dungeon's next floor: its chest room has the enemy there, and the special rooms are kept.
            TestGame.PlayTown(1, folder);
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            DungeonManager manager = TestGame.WaitForFloor();
            DungeonRoomInfo room = manager.dungeonRooms.Single(r => r.roomInfo.name == "Golem_Chest").roomInfo;
            Assert.Equal(enemy, room.enemiesSpawnPacks[0].spawns.Single(x => x.index == 3 + 2 * 20).enemy.name);
            Assert.NotEmpty(manager.dungeonRooms.Single(r => r.isSecret).roomInfo.prefabSpawnPacks);
        }

        [Fact]
        public void AKeyScriptSetsARoomsFieldsAndSecondPackInTheEditorAndTheSavedRoomsHaveThem()
        {
            // The pointer picks Golem_Open, the fifth room, and its name field, where the keys type the new name over
            // the old, and Rename; it picks the room again and its weight field, typed over; S goes down to the pack's
            // slider, and D steps it to the second pack; the pointer unticks the second floor and the north door, puts
            // the first enemy on the tile of column 3, row 2, and saves.
            string folder = TestGame.NewFolder();
            Directory.CreateDirectory(folder);
            string keys = Path.Combine(folder, "keys.txt");
            File.WriteAllLines(keys, new[] { "200 pointer -330 32", "201 mouse 0", "203 pointer 330 120", "204 mouse 0",
                "206 v", "207 a", "208 u", "209 l", "210 t", "212 Return", "214 pointer 330 156", "215 mouse 0",
                "217 pointer -330 32", "218 mouse 0", "220 pointer 330 98", "221 mouse 0", "223 3", "225 Return", "227 s", "231 d",
                "234 pointer 330 32", "235 mouse 0", "237 pointer 330 -56", "238 mouse 0", "240 pointer -156 -72", "241 mouse 0",
                "243 pointer -210 156", "244 mouse 0" });
            Assert.Equal(0, global::Start.Program.Main(new[] { "--data", folder, "--scene", "RoomEditor", "--frames", "250", "--keys", keys }));

            DungeonRoomInfo room = Room(OpenRoomEditor(folder), "vault").roomInfo;
            Assert.Equal(3f, room.weight);
            Assert.Equal(new[] { true, false, true }, new[] { room.isOnLevel1, room.isOnLevel2, room.isOnLevel3 });
            Assert.Equal(new[] { DungeonRoomInfo.Doors.South, DungeonRoomInfo.Doors.West, DungeonRoomInfo.Doors.East }, room.availableDoors);
            string enemy = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Golem)[0].name;
            Assert.Equal(enemy, room.enemiesSpawnPacks[1].spawns.Single(x => x.index == 3 + 2 * 20).enemy.name);
            Assert.DoesNotContain(room.enemiesSpawnPacks[0].spawns, x => x.index == 3 + 2 * 20);
        }

        [Fact]
        public void ARoomAddedAsACopyKeepsItsOwnLayoutAndADeletedRoomLeavesTheSavedRooms()
        {
            string folder = TestGame.NewFolder();
            DungeonRoomEditorGUI editor = OpenRoomEditor(folder);
            DungeonRoomInfo source = Select(editor, "Golem_Pits");
            int tiles = source.obstaclesSpawnPacks[0].spawns.Count;

            editor.inputRoomName.text = "Golem_Pits2";
            editor.AddRoom();
            DungeonRoomInfo copy = Room(editor, "Golem_Pits2").roomInfo;
            Assert.Equal("Golem_Pits2", editor.inputRoomName.text);
            Assert.Equal(source.availableDoors, copy.availableDoors);
            // The copy, selected, is painted; the room it came from is not.
            PaintObstacle(editor, DungeonRoomInfo.DungeonTile.Holes, 0, 0);
            Assert.Equal(tiles + 1, copy.obstaclesSpawnPacks[0].spawns.Count);
            Assert.Equal(tiles, source.obstaclesSpawnPacks[0].spawns.Count);

            Select(editor, "Golem_Pits");
            editor.DeleteRoom();
            editor.SaveAll();

            editor = OpenRoomEditor(folder);
            var names = editor.database.database.rooms.Where(x => x.culture == ItemMaster.Culture.Golem).Select(x => x.name).ToList();
            Assert.Contains("Golem_Pits2", names);
            Assert.DoesNotContain("Golem_Pits", names);
            Assert.Equal(tiles + 1, Room(editor, "Golem_Pits2").roomInfo.obstaclesSpawnPacks[0].spawns.Count);
        }

        [Fact]
        public void ACultureButtonListsThatCulturesRoomsAndEnemiesAndTheArrowsStepThroughThem()
        {
            DungeonRoomEditorGUI editor = OpenRoomEditor();
            UnityEngine.Object.FindObjectsOfType<RoomEditorCultureButton>().Single(x => x.culture == ItemMaster.Culture.Forest).OnButtonClick();
            EngineLoop.Step();

            // The culture's rooms in the order of their names, the first one selected.
            var names = editor.RoomsHolder.GetComponentsInChildren<DungeonRoomEditorButton>().Select(x => x.roomInfo.name).ToList();
            Assert.Equal(editor.database.database.rooms.Where(x => x.culture == ItemMaster.Culture.Forest).Select(x => x.name).OrderBy(x => x), names);
            Assert.Equal(names[0], editor.inputRoomName.text);
            var enemies = editor.enemiesHolder.GetChild(0).GetComponentsInChildren<RoomEditorEnemyButton>().Select(x => x.enemyName).ToList();
            Assert.Contains("ForestSlime", enemies);
            Assert.DoesNotContain("Slime", enemies);

            // Up from the first room goes round to the last.
            Hold(KeyCode.UpArrow, true);
            TestGame.RunUntil(() => editor.inputRoomName.text != names[0], 20, "the next room");
            Hold(KeyCode.UpArrow, false);
            Assert.Equal(names.Last(), editor.inputRoomName.text);
        }

        [Fact]
        public void EnemiesArePaintedIntoTheChosenPackAndTheLastPackIsNeverDeleted()
        {
            DungeonRoomEditorGUI editor = OpenRoomEditor();
            DungeonRoomInfo room = Select(editor, "Golem_Open");
            int[] first = Indexes(room.enemiesSpawnPacks[0]);
            int packs = room.enemiesSpawnPacks.Count;
            Assert.Equal(packs - 1, editor.packSlider.maxValue);

            editor.AddPack();
            editor.packSlider.value = packs;
            PaintEnemy(editor, "Slime", 0, 0);
            // A drag that stays on its tile paints it once.
            editor.OnDragInsideTileView();
            Assert.Equal(new[] { 0 }, Indexes(room.enemiesSpawnPacks[packs]));
            Assert.Equal(first, Indexes(room.enemiesSpawnPacks[0]));

            // The slider, moved back into the packs left, shows the last.
            editor.DeletePack();
            Assert.Equal(packs - 1, editor.currentPack);
            Assert.Equal(packs, room.enemiesSpawnPacks.Count);
            for (int i = 0; i < packs; i++)
                editor.DeletePack();
            Assert.Single(room.enemiesSpawnPacks);
        }

        [Fact]
        public void FlippingMirrorsTheTilesAndEnemiesOfAClearedRoomButNotItsPrefabs()
        {
            DungeonRoomEditorGUI editor = OpenRoomEditor();
            DungeonRoomInfo room = Select(editor, "Golem_Pillars");
            // Cleared: four doors, one empty pack of tiles and one of enemies.
            editor.Clear();
            Assert.Equal("Golem_Pillars", editor.inputRoomName.text);
            Assert.Equal(4, room.availableDoors.Count);
            Assert.Empty(room.obstaclesSpawnPacks.Single().spawns);
            Assert.Empty(room.enemiesSpawnPacks.Single().spawns);
            PaintObstacle(editor, DungeonRoomInfo.DungeonTile.Rocks, 1, 2);
            PaintEnemy(editor, "Slime", 0, 0);
            Vector2 rock = PlacePrefab(editor, "GolemRock", new Vector3(-100, 50)).info.position;

            editor.FlipX();
            Assert.Equal(18 + 2 * 20, room.obstaclesSpawnPacks[0].spawns.Single().index);
            Assert.Equal(19, room.enemiesSpawnPacks[0].spawns.Single().index);
            editor.FlipY();
            Assert.Equal(18 + 8 * 20, room.obstaclesSpawnPacks[0].spawns.Single().index);
            Assert.Equal(19 + 10 * 20, room.enemiesSpawnPacks[0].spawns.Single().index);
            Assert.Equal(rock, room.prefabSpawnPacks.Single().position);
        }

        [Fact]
        public void APrefabsTypedPositionIsKeptAsTypedAndItsDeleteButtonTakesItOutOfTheRoom()
        {
            DungeonRoomEditorGUI editor = OpenRoomEditor();
            DungeonRoomInfo room = Select(editor, "Golem_Open");
            RoomEditorPrefabInRoom prefab = PlacePrefab(editor, "GolemRock", new Vector3(-100, 50));
            Assert.Equal("-108.0", prefab.X.text);

            // A click on it shows its fields under it: X, Y and its delete button, 22 apart from 62 below it.
            Click(-100, 50);
            Assert.True(prefab.infoHolder.gameObject.activeSelf);
            // The X typed over the field's text, which an edit's end takes; the Y emptied keeps its coordinate.
            Click(-100, -12);
            Keys(KeyCode.Alpha3, KeyCode.Alpha0, KeyCode.Return);
            Assert.Equal(new Vector3(30, 48), prefab.transform.position);
            Click(30, -36);
            Keys(KeyCode.Backspace, KeyCode.Return);
            Assert.Equal(new Vector2(30, 48), room.prefabSpawnPacks.Single().position);

            Click(30, -58);
            Assert.Empty(room.prefabSpawnPacks);
            Assert.True(prefab == null);
        }

        [Fact]
        public void TheEditorsTestPlayPutsTheHeroInTheRoomAndEndsWhenHeLeavesThroughADoor()
        {
            DungeonRoomEditorGUI editor = OpenRoomEditor();
            Select(editor, "Golem_Pits");
            editor.Play();
            EngineLoop.Run(40);

            DungeonRoom room = DungeonManager.Instance.initialDungeonRoom;
            Assert.Equal("Golem_Pits", room.roomInfo.name);
            Assert.Equal(0f, editor.group.alpha);
            Assert.Equal(HeroMerchant.HeroMerchantMode.DungeonMode, HeroMerchant.Instance.currentMode);
            // The room's doors open, and lead out of the room.
            DungeonDoor door = room.roomDoors.First(x => x != null);
            Assert.Equal(room.roomInfo.availableDoors.Count, room.roomDoors.Count(x => x != null));
            Assert.True(door.isOpened);

            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            EngineLoop.Run(2);
            Assert.Equal(1f, editor.group.alpha);
            Assert.False(HeroMerchant.Instance.gameObject.activeSelf);
            Assert.Null(UnityEngine.Object.FindObjectOfType<DungeonManager>());

            // A second play makes its rooms and manager again.
            editor.Play();
            EngineLoop.Run(40);
            Assert.True(HeroMerchant.Instance.gameObject.activeSelf);
            Assert.Equal("Golem_Pits", DungeonManager.Instance.initialDungeonRoom.roomInfo.name);
        }

        // As the start's --slot 0 --debug: the hero in the town of a developer's game.
        internal static MoonlighterConsoleDebugPanel PlayTownDebugging()
        {
            TestGame.PlayTown(debug: true);
            return GUIManager.Instance.GetComponentInChildren<MoonlighterConsoleDebugPanel>(true);
        }

        internal static void Keys(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
                TestGame.Press(key);
        }

        [Fact]
        public void TheConsoleOpensWithItsKeyAndItsFirstButtonGivesTheHeroThatItem()
        {
            MoonlighterConsoleDebugPanel panel = PlayTownDebugging();
            TestGame.Press(KeyCode.BackQuote);
            Assert.True(panel.gameObject.activeSelf);
            Assert.False(InputActionsManager.Instance.actions.Enabled);

            // The first page lists the items of the first culture; submit presses the first, selected button.
            ItemMaster first = ItemDatabase.GetItems(null).OrderBy(x => x.culture).First();
            Assert.Equal(first.name, panel.itemGiverButtons[0].text.text);
            int before = HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(first);
            TestGame.Press(KeyCode.J);
            Assert.Equal(before + 1, HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(first));

            // Escape closes it and gives the game its input back.
            TestGame.Press(KeyCode.Escape);
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(GameManager.Instance.consoleDebug);
            Assert.True(InputActionsManager.Instance.actions.Enabled);
        }

        const KeyCode Up = KeyCode.UpArrow, Down = KeyCode.DownArrow, Right = KeyCode.RightArrow, Submit = KeyCode.Return;

        [Fact]
        public void TheConsolesShopSelectorUpgradesTheShopAndTheTownToThatLevel()
        {
            MoonlighterConsoleDebugPanel panel = PlayTownDebugging();
            // Up from the item grid's first button: its page, the trailers, the shop's level, whose list submit shows.
            Keys(KeyCode.BackQuote, Up, Up, Up, Submit);
            Assert.NotNull(panel.shopSelector.transform.Find("Dropdown List"));
            // Escape hides the list and leaves the console open.
            TestGame.Press(KeyCode.Escape);
            Assert.Null(panel.shopSelector.transform.Find("Dropdown List"));
            Assert.True(panel.gameObject.activeSelf);

            // "ShopLvl3" is the third level above the first, 2; the selector goes back to its placeholder.
            Keys(Submit, Down, Down, Down, Submit);
            Assert.Equal(0, panel.shopSelector.value);
            GameSlot slot = GameManager.Instance.currentGameSlot;
            Assert.StartsWith("Shop_Lvl2", ShopManager.Instance.references.name);
            Assert.Equal(2, slot.townboardSaveInfo.GetShopLevel());
            Assert.True(slot.townboardSaveInfo.bankerAvailable);
            Assert.Equal(1 | 2 | 4, slot.culturesDefeated);
            Assert.Equal(new[] { 2, 2, 0, 0 }, slot.maxDungeonLevelVisited.Take(4));
        }

        // Down from the item grid's first button to the enemy spawner's page: its Forest page, then that page's fifth
        // enemy (the grid's second row), the forest slime.
        static readonly KeyCode[] ForestSlime = { Down, Down, Down, Down, Submit, Down, Submit, Down, Down, Submit };

        [Fact]
        public void TheConsoleTakesTheHeroToADungeonOfTheChosenCultureAndSpawnsTheChosenEnemyInHisRoomThere()
        {
            MoonlighterConsoleDebugPanel panel = PlayTownDebugging();
            // No enemy comes out of the spawner in the town.
            TestGame.Press(KeyCode.BackQuote);
            Keys(ForestSlime);
            Assert.Equal(new[] { "BladeTreeSprout", "ForestBabySlime", "ForestLandscaper", "ForestSeeder", "ForestSlime", "ForestTangle",
                "FruitTurret", "SpiningMushroom", "SporeBush", "VenomousTangle", "WindTreeSprout", "-" }, panel.enemySpawnerButtons.Select(x => x.text.text));
            Assert.Null(UnityEngine.Object.FindObjectOfType<Enemy>());

            // "Forest" in the teleport list, right of the shop's level: the dropdown goes back to its placeholder and
            // the hero to the dungeon.
            Keys(KeyCode.Escape, KeyCode.BackQuote, Up, Up, Up, Right, Right, Submit, Down, Down, Submit);
            Assert.Equal(0, panel.teleportToSelector.value);
            TestGame.WaitForFloor();
            Assert.Equal(ItemMaster.Culture.Forest, DungeonManager.Instance.culture);

            DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
            Enemy[] before = room.GetComponentsInChildren<Enemy>();
            Keys(KeyCode.Escape, KeyCode.BackQuote);
            Keys(ForestSlime);
            Enemy slime = room.GetComponentsInChildren<Enemy>().Except(before).Single();
            Assert.StartsWith("ForestSlime", slime.name);
            Assert.Equal(room.transform.position, slime.transform.position);
            Assert.Equal(room, slime.enemyRoom);
        }

        [Fact]
        public void TheConsolesGoldButtonGivesItsCoinsAndItsSaveButtonWritesTheSlot()
        {
            PlayTownDebugging();
            string file = Path.Combine(EngineLoop.DataFolder, "steam_remote", "slot0.json");
            int gold = (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value + global::Start.Scenes.ConsoleCoins;

            // Up from the item grid's first button: its page, the trailers, the choices, then the hero's buttons, the
            // first giving coins; above them the slot's, the fifth saving it.
            Keys(KeyCode.BackQuote, Up, Up, Up, Up, Submit);
            Assert.Equal(gold, (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value);
            Keys(Up, Right, Right, Right, Right, Submit);
            GameSlot saved = null;
            Assert.True(FsJSONManager.Deserialize(File.ReadAllText(file), ref saved));
            Assert.Equal(gold, saved.willGold);
        }

        [Fact]
        public void TheDebugShortcutsSaveTheSlotAndStartItAnew()
        {
            PlayTownDebugging();
            string file = Path.Combine(EngineLoop.DataFolder, "steam_remote", "slot0.json");
            HeroMerchant.Instance.addGold(1234);
            int gold = (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value;

            Hold(KeyCode.LeftShift, true);
            TestGame.Press(KeyCode.S);
            GameSlot saved = null;
            Assert.True(FsJSONManager.Deserialize(File.ReadAllText(file), ref saved));
            Assert.Equal(gold, saved.willGold);

            TestGame.Press(KeyCode.R);
            Hold(KeyCode.LeftShift, false);
            saved = null;
            Assert.True(FsJSONManager.Deserialize(File.ReadAllText(file), ref saved));
            Assert.Equal(Constants.GetInt("kInitGold"), saved.willGold);
        }
    }
}
