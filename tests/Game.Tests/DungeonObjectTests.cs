using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // What the rooms hold besides enemies: chests, boxes, shrines, floors that give way, traps, and the chests of
    // the special rooms. Animation events and trigger messages are called by hand, as the engine would.
    public class DungeonObjectTests
    {
        // The Golem dungeon's first floor, the hero carrying the gold given; beside the first room, seed 40 puts a
        // treasure room, 6 a timed room and a collapsing room, 30 a slime trap's room, 4 a shrine's, 169 a hall and 100
        // a timed room and a corner room.
        static DungeonManager EnterGolemDungeon(int seed, int gold = 0)
        {
            TestGame.PlayTown(1);
            HeroMerchant.Instance.heroMerchantStats.gold.Value = gold;
            Random.InitState(seed);
            HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem);
            TestGame.RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene
                && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf && GUIManager.Instance.fade.color.a <= 0f, 900, "the dungeon");
            EngineLoop.Run(2);
            return DungeonManager.Instance;
        }

        // Through the first room's door into the room of that layout; its enemies appear.
        static DungeonRoom WalkInto(string layout)
        {
            DungeonRoom first = DungeonManager.Instance.currentDungeonRoom;
            DungeonDoor door = first.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom.roomInfo.name == layout);
            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            EngineLoop.Run(60);
            Assert.Equal(door.destinationRoom, DungeonManager.Instance.currentDungeonRoom);
            return door.destinationRoom;
        }

        // Some are invincible until their moves open them up (a golem's head): that is cleared first.
        static void DefeatEnemies(DungeonRoom room)
        {
            foreach (Enemy enemy in new List<Enemy>(room.roomEnemies))
            {
                enemy.enemyStats.Invencible = false;
                enemy.enemyStats.CurrentHealth = 0;
            }
            Assert.True(room.isRoomCleared);
        }

        // As a layout places it, in the room the hero is in.
        static T Place<T>(string name, Vector2 position) where T : Component
        {
            DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
            GameObject instance = Object.Instantiate(ObstaclePrefabRegister.GetCommonObstacleByName(name), room.transform);
            instance.transform.localPosition = position;
            EngineLoop.Run(2);
            return instance.GetComponentInChildren<T>();
        }

        static void Open(Chest chest)
        {
            chest.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
        }

        [Fact]
        public void ARoomsChestOpensOnlyOnceItsEnemiesAreDefeatedAndCountsForTheRun()
        {
            EnterGolemDungeon(40);
            DungeonRoom room = WalkInto("Golem_Treasure");
            Chest chest = Assert.Single(room.roomChests);
            List<ItemStack> content = chest.ChestContent.Where(s => s != null).ToList();
            Assert.NotEmpty(content);
            Assert.All(content, s => Assert.Equal(ItemMaster.Culture.Golem, s.master.culture));
            Assert.True(chest.isLocked);
            Assert.True(chest.GetComponentInChildren<ActionTrigger>().IsBlocked);

            Open(chest);
            Assert.False(chest.isChestOpened);

            DefeatEnemies(room);
            Assert.False(chest.isLocked);
            Assert.False(chest.GetComponentInChildren<ActionTrigger>().IsBlocked);
            Open(chest);
            Assert.True(chest.isChestOpened);
            Assert.Equal(1, HeroStatistics.Instance.woodenChestsOpenedThisRun);
            Assert.Equal(1, HeroStatistics.Instance.chestsOpenedThisRun);

            // A second opening of the same chest counts no more.
            chest.CloseChest();
            Open(chest);
            Assert.Equal(1, HeroStatistics.Instance.chestsOpenedThisRun);
        }

        [Fact]
        public void AnOpenedChestsPanelTakesItsItemIntoTheBag()
        {
            EnterGolemDungeon(40);
            DungeonRoom room = WalkInto("Golem_Treasure");
            Chest chest = room.roomChests[0];
            DefeatEnemies(room);
            Open(chest);
            // The end of the chest's opening animation; the panel's "Opened" then leads its animator into "Open".
            chest.OpenChestGUI();
            ChestInventoryPanel panel = Assert.IsType<ChestInventoryPanel>(GUIManager.Instance.CurrentInventory);
            Assert.Same(chest, panel.currentOppenedChest);
            EngineLoop.Run(2);

            int index = chest.ChestContent.FindIndex(s => s != null);
            ItemStack item = chest.ChestContent[index];
            Assert.Same(item, panel.chestSlots[index].itemStack);
            // The stick selects its slot; C (the right bumper) sends it to the bag's first free slot.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(panel.chestSlots[index].gameObject);
            Input.PressKey(KeyCode.C);
            EngineLoop.Run(40);
            Assert.Null(chest.ChestContent[index]);
            Assert.Same(item, HeroMerchant.Instance.heroMerchantInventory.GetItem(0));
            Assert.Same(item, panel.slots[0].itemStack);
            // And back into the chest from the bag.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(panel.slots[0].gameObject);
            Input.PressKey(KeyCode.C);
            EngineLoop.Run(40);
            Assert.Null(HeroMerchant.Instance.heroMerchantInventory.GetItem(0));
            Assert.Contains(item, chest.ChestContent);

            // B closes the panel and the chest; the game goes on.
            Input.PressKey(KeyCode.L);
            EngineLoop.Run(30);
            Assert.Null(GUIManager.Instance.CurrentInventory);
            Assert.False(chest.isChestOpened);
            Assert.False(GameManager.Instance.isGamePaused);
        }

        [Fact]
        public void ABrokenBoxStopsBlockingAndLeavesAtMostOneItemOfTheFloorsTable()
        {
            // The hall's boxes come after the floor's first two, which lie as skeletons.
            EnterGolemDungeon(169);
            DungeonRoom room = WalkInto("Golem_Hall");
            BreakableObject[] boxes = room.GetComponentsInChildren<BreakableObject>();
            Assert.Equal(2, boxes.Length);
            Assert.DoesNotContain(boxes, b => room.roomEnemies.Contains(b));

            foreach (BreakableObject box in boxes)
            {
                SpriteRenderer art = box.GetComponentInChildren<SpriteRenderer>();
                Assert.Equal(box.GetComponent<BreakableBoxBehaviour>().skins[0].fullHealthSprite, art.sprite);
                box.enemyStats.CurrentHealth = 0;
                Assert.Equal(box.GetComponent<BreakableBoxBehaviour>().skins[0].breakSprite, art.sprite);
                Assert.All(box.GetComponentsInChildren<Collider2D>(), c => Assert.False(c.enabled));
                Assert.False(box.GetComponentInChildren<PolyNavObstacle>().enabled);
                List<ItemStack> drops = box.GetComponentsInChildren<ItemStack>().ToList();
                drops.AddRange(room.GetComponentsInChildren<ItemStack>().Where(s => Vector2.Distance(s.transform.position, box.transform.position) < 100f));
                Assert.True(drops.Distinct().Count() <= 1);
                Assert.All(drops, s => Assert.Contains(s.master.name, DungeonManager.Instance.breakableObjectNames));
            }
            Assert.False(room.isRoomCleared);
        }

        [Fact]
        public void CrazyPetesNotesKeepThePursuerOutASkeletonLeavesItsNoteAndAChestEnemyCountsForTheRun()
        {
            DungeonManager manager = EnterGolemDungeon(100, 1000);
            // The timed room's gold chest enemy falls, and the run's results count it.
            DungeonRoom timed = WalkInto("Golem_Timed");
            Assert.NotNull(timed.GetComponentInChildren<GoldMimic>());
            DefeatEnemies(timed);
            Assert.Equal(1, HeroStatistics.Instance.goldMimicKilledThisRun);

            // In the corner room, among Crazy Pete's things, the floor's first boxes lie as skeletons; one leaves a note.
            WalkInto("Init");
            DungeonRoom corner = WalkInto("Golem_Corner");
            DefeatEnemies(corner);
            foreach (BreakableObjectBehaviour skeleton in corner.GetComponentsInChildren<BreakableObjectBehaviour>())
            {
                Assert.True(skeleton.isSkeleton);
                skeleton.enemy.enemyStats.CurrentHealth = 0;
                EngineLoop.Run(2);
            }
            Assert.True(corner.GetComponentInChildren<SkeletonNotes>().advisor.activeSelf);

            // Reading Crazy Pete's note counts toward the achievement.
            ActionTrigger note = corner.GetComponentInChildren<CrazyPeteNotes>().GetComponentInChildren<ActionTrigger>();
            note.onExecuteAction.Invoke();
            Assert.Equal(new List<int> { 0 }, GameManager.Instance.currentGameSlot.achievements.crazyPeteNotesRead);
            float read;
            Steamworks.SteamUserStats.GetStat("CRAZY_PETE_READ_NOTES", out read);
            Assert.Equal(1f, read);
            // Read to its end and opened again at once, as its bubble still fades out, the note holds the conversation.
            CitizenDialog bubble = CitizenDialog.conversationOpened;
            for (int i = 0; i < 40 && bubble.Active; i++)
                note.onExecuteAction.Invoke();
            note.onExecuteAction.Invoke();
            Assert.Same(bubble, CitizenDialog.conversationOpened);

            // The pursuer comes for the hero who stays, with its music, but keeps out of the room.
            TestGame.RunUntil(() => manager.isWandererActive, 200 * 60, "the pursuer");
            Assert.Equal("WandererPlaylist", PlaylistManager.Instance.genericDungeonPlaylistController.PlaylistName);
            Wanderer wanderer = manager.GetComponentInChildren<Wanderer>(true);
            EngineLoop.Run(300);
            Assert.True(wanderer.isMovingThoughtRooms);
            Assert.Equal(manager.transform, wanderer.transform.parent);
        }

        [Fact]
        public void AShrinesRoomStaysShutAfterItsFightUntilTheShrineIsUsed()
        {
            EnterGolemDungeon(4);
            DungeonRoom room = WalkInto("Golem_Shrine");
            Shrine shrine = room.GetComponentInChildren<Shrine>();
            Assert.True(room.isLocked);
            Assert.True(shrine.IsInstantActionBlocked());

            DefeatEnemies(room);
            Assert.All(room.roomDoors.Where(d => d != null), d => Assert.False(d.isOpened));
            Assert.False(shrine.IsInstantActionBlocked());

            shrine.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            Assert.False(room.isLocked);
            Assert.All(room.roomDoors.Where(d => d != null), d => Assert.True(d.isOpened));
        }

        [Fact]
        public void AFallingFloorGivesWayUnderTheHeroAndIsWholeAgainWhenHeComesBack()
        {
            DungeonManager manager = EnterGolemDungeon(6);
            DungeonRoom first = manager.currentDungeonRoom;
            DungeonRoom room = WalkInto("Golem_Collapse");
            FallingFloor[] floors = room.GetComponentsInChildren<FallingFloor>();
            Assert.Equal(12, floors.Length);
            FallingFloor floor = floors[0];
            int tile = room.TranslatePositionToTile(floor.transform.position);
            Assert.Equal((int)DungeonLevelBlueprint.Object.FALLING_FLOOR, room.obstaclesGrid[tile]);

            bool fell = false;
            FallingFloor.OnFallingFloorFall += () => fell = true;
            floor.SendMessage("OnTriggerEnter2D", HeroMerchant.Instance.GetComponent<Collider2D>());
            Assert.True(fell);
            Assert.Equal((int)DungeonLevelBlueprint.Object.HOLE, room.obstaclesGrid[tile]);
            Assert.Equal((int)DungeonLevelBlueprint.Object.FALLING_FLOOR, room.obstaclesGrid[room.TranslatePositionToTile(floors[1].transform.position)]);

            DefeatEnemies(room);
            room.roomDoors.First(d => d != null && d.destinationRoom == first).OnPlayerEnter(HeroMerchant.Instance.gameObject);
            EngineLoop.Run(30);
            first.roomDoors.First(d => d != null && d.destinationRoom == room).OnPlayerEnter(HeroMerchant.Instance.gameObject);
            EngineLoop.Run(30);
            Assert.Equal((int)DungeonLevelBlueprint.Object.FALLING_FLOOR, room.obstaclesGrid[tile]);
            FallingFloor.OnFallingFloorFall = null;
        }

        [Fact]
        public void ASlimeTrapSpawnsAtMostFiveSlimesWhileTheHeroKeepsAway()
        {
            EnterGolemDungeon(30);
            DungeonRoom room = WalkInto("Golem_SlimeTrap");
            SlimeTrapBehaviour trap = room.roomEnemies.Select(e => e.GetComponent<SlimeTrapBehaviour>()).First(t => t != null);
            Assert.NotNull(trap.pairedScissors);

            // Far from the trap and its scissors, the hero sees it get ready to spawn.
            HeroMerchant.Instance.transform.position = room.transform.position + new Vector3(200f, -110f);
            Animator animator = trap.GetComponent<Animator>();
            TestGame.RunUntil(() => animator.GetBool("SpawnSlime"), 700, "the trap's spawn");
            for (int i = 0; i < 7; i++)
                trap.SpawnSlime();
            Assert.Equal(5, room.GetComponentsInChildren<Slime2_0Behaviour>().Length);

            SlimeTrapScissorsBehaviour scissors = trap.pairedScissors;
            trap.enemy.enemyStats.CurrentHealth = 0;
            EngineLoop.Run(120);
            Assert.Null(scissors.pairedSlimeTrapSlime);
            Assert.Equal(1, HeroStatistics.Instance.golemSlimeTrapsKilledThisRun);
        }

        [Fact]
        public void ATimedChestSinksAwayUnlessItsRoomIsClearedInTime()
        {
            // The timed room's own chest sinks for five seconds an enemy, and is lost.
            EnterGolemDungeon(6);
            DungeonRoom room = WalkInto("Golem_Timed");
            int enemies = room.roomEnemies.Count;
            Assert.True(enemies > 0);
            Chest lost = room.GetComponentInChildren<TimedChestSlime>().chest;
            Assert.Contains(lost, room.roomChests);
            Assert.False(lost.GetComponent<Collider2D>().enabled);
            EngineLoop.Run(enemies * 5 * 60 - 60);
            Assert.True(lost != null);
            EngineLoop.Run(60);
            Assert.True(lost == null);
            Assert.DoesNotContain(lost, room.roomChests);

            TimedChestSlime saved = Place<TimedChestSlime>("TimedChest", new Vector2(96f, 0f));
            Chest chest = saved.chest;
            EngineLoop.Run(60);
            DefeatEnemies(room);
            EngineLoop.Run(enemies * 5 * 60);
            Assert.True(chest != null);
            Assert.True(chest.GetComponent<Collider2D>().enabled);
            Assert.False(chest.isLocked);
        }

        [Fact]
        public void TheNextFloorChestFedFiveStacksOpensAWayDownToTheNextFloor()
        {
            EnterGolemDungeon(30);
            NextFloorChest chest = Place<NextFloorChest>("NextFloorChest", new Vector2(0f, 48f));
            Assert.Contains(chest, DungeonManager.Instance.currentDungeonRoom.roomChests);

            // Four stacks are not enough.
            Open(chest);
            for (int i = 0; i < 4; i++)
                chest.TryAddItem(ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 10));
            chest.CloseChest();
            Assert.False(chest.GetComponent<Animator>().GetBool("DeSpawn"));

            Open(chest);
            chest.TryAddItem(ItemStack.Create(ItemDatabase.GetItemByName("Slime Jelly"), 10));
            chest.CloseChest();
            Assert.True(chest.GetComponent<Animator>().GetBool("DeSpawn"));
            // The end of its going away.
            chest.CreatePortal();
            Assert.NotNull(DungeonManager.Instance.currentDungeonRoom.GetComponentInChildren<NextLevelPortal>());
            EngineLoop.Run(2);

            // The hero drops through it.
            HeroMerchant.Instance.heroMerchantController.PlayFallAnimation();
            TestGame.RunUntil(() => DungeonManager.Instance != null && DungeonManager.Instance.level == 1 && GameManager.Instance.NotLoadingScene, 900, "the next floor");
            Assert.Equal(ItemMaster.Culture.Golem, DungeonManager.Instance.culture);
        }

        [Fact]
        public void TheHomeChestSendsToTheShopWhatItsChestsHaveRoomForAndDropsTheRest()
        {
            EnterGolemDungeon(30);
            GameSlot slot = GameManager.Instance.currentGameSlot;
            Transform rescued = GameObject.Find("RescuedItems").transform;
            // What was sent home before leaves three places in the shop's chests.
            int free = slot.shopSaveInfo.shopChests.Sum(c => c.items.Count(i => string.IsNullOrEmpty(i.name))) - rescued.childCount;
            for (int i = 0; i < free - 3; i++)
                ItemStack.Create(ItemDatabase.GetItemByName("Coin"), 1).transform.SetParent(rescued);
            int before = rescued.childCount;
            DungeonToHomeChest chest = Place<DungeonToHomeChest>("DungeonToHomeChest", new Vector2(0f, 48f));

            Open(chest);
            for (int i = 0; i < 5; i++)
                chest.SetItem(ItemStack.Create(ItemDatabase.GetItemByName(i % 2 == 0 ? "Iron Ore" : "Golem Shard"), 1), i);
            chest.CloseChest();
            // Its closing, then its going away, end in these events.
            chest.TeleportChest();
            chest.DropUnteleportedItems();

            Assert.Equal(before + 3, rescued.childCount);
            Assert.Equal(2, DungeonManager.Instance.currentDungeonRoom.GetComponentsInChildren<ItemStack>().Length);
            Assert.True(chest.GetComponent<Animator>().GetBool("DeSpawn"));
        }

        // Sent home beyond the room in the shop's chests (the send-to-shop effect asks for none), a stack lies
        // before the first chest once the town has loaded.
        [Fact]
        public void WhatTheShopsChestsHaveNoRoomForIsDroppedBeforeThemAsTheTownLoads()
        {
            EnterGolemDungeon(30);
            Transform rescued = GameObject.Find("RescuedItems").transform;
            int free = GameManager.Instance.currentGameSlot.shopSaveInfo.shopChests.Sum(c => c.items.Count(i => string.IsNullOrEmpty(i.name)));
            var swords = new List<ItemStack>();
            for (int i = 0; i <= free; i++)
            {
                swords.Add(ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1));
                swords[i].transform.SetParent(rescued);
            }

            HeroMerchant.Instance.LoadTownScene();
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene && ShopManager.Instance != null, 900, "the town");
            Assert.Equal(0, rescued.childCount);
            Assert.Equal(free, ShopManager.Instance.references.shopChests.Sum(c => c.ChestContent.Count(x => x)));
            Assert.Single(swords, x => x.transform.parent == GameObject.FindGameObjectWithTag("ItemCanvas").transform);
        }
    }
}
