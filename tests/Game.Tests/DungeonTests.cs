/*
 * These tests drive the game through whole dungeon trips. Each one starts the town with
 * TestGame.PlayTown and seeds Unity's Random. It then enters a dungeon through the gate or
 * GameManager.LoadDungeonScene and takes the DungeonManager that TestGame.WaitForFloor returns.
 * From there the tests walk through doors by calling OnPlayerEnter directly, kill enemies by
 * setting their health to zero, and advance frames with EngineLoop and TestGame.RunUntil until a
 * condition holds. The helpers keep no state of their own and read singletons such as
 * HeroMerchant.Instance, GameManager.Instance and DungeonGenerator.currentFloor, so each step
 * relies on the one before it having finished. Animation events the engine would send are called
 * by hand at the points where the game waits for them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DungeonTests
    {
        // The town's dungeon gate: the hero goes down into the dungeon of that culture.
        static DungeonManager EnterDungeon(ItemMaster.Culture culture, int seed)
        {
            TestGame.PlayTown(1);
            // The seed is set after the town is up, so any random draws the town makes cannot
            // shift the sequence the generator starts from.
            Random.InitState(seed);
            WorldDungeonDoor.OnDungeonPortalActivate(culture, false);
            // WaitForFloor runs frames until the floor exists and returns its manager, which the
            // callers then read for rooms and doors.
            return TestGame.WaitForFloor();
        }

        // The rooms reached from the first one by passing doors.
        static HashSet<DungeonRoom> Reachable(DungeonRoom first)
        {
            // This is a breadth-first search in which seen is also the visited set. HashSet.Add
            // returns false for a room already seen, so rooms joined in a cycle of doors are
            // queued once and the loop ends.
            var seen = new HashSet<DungeonRoom> { first };
            var open = new Queue<DungeonRoom>(seen);
            while (open.Count > 0)
            {
                foreach (DungeonDoor door in open.Dequeue().roomDoors)
                {
                    // A slot may be null, or hold a door with no destination, and both are
                    // skipped.
                    if (door != null && door.destinationRoom != null && seen.Add(door.destinationRoom))
                        open.Enqueue(door.destinationRoom);
                }
            }
            // The result includes first itself. For example, eight rooms with one secret room that
            // no door leads to give a count of 7.
            return seen;
        }

        /// <summary>
        /// Writes each room in list order as "x,y:name:" followed by one character per door slot:
        /// "-" for an empty slot, "x" for a door with no destination, "d" for a connected door.
        /// Rooms are joined by ";". For example, a room at 0,1 named Camp with slots [null,
        /// connected, unconnected, null] gives "0,1:Camp:-dx-". Two floors give equal strings only
        /// when their rooms come in the same order with the same positions, names and door shapes.
        /// </summary>
        static string Layout(DungeonManager manager)
        {
            return string.Join(";", manager.dungeonRooms.Select(r => r.x + "," + r.y + ":" + r.roomInfo.name + ":"
                + string.Join("", r.roomDoors.Select(d => d == null ? "-" : d.destinationRoom == null ? "x" : "d"))));
        }

        [Fact]
        public void EnteringTheDungeonFromTheTownGeneratesAFloorWithTheHeroInItsFirstRoom()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 5);

            // level counts from zero, so the first floor entered from the town is 0.
            // TheExitOfAFloorLeadsToTheNextOne expects 1 after the exit.
            Assert.Equal(0, manager.level);
            Assert.Equal(ItemMaster.Culture.Golem, manager.culture);
            // Eight rooms is what Golem with seed 5 yields; a change to generation or to the order
            // of random draws changes it.
            Assert.Equal(8, manager.dungeonRooms.Count);
            Assert.Equal(manager.initialDungeonRoom, manager.currentDungeonRoom);
            Assert.True(manager.initialDungeonRoom.isInit);
            Assert.Equal(HeroMerchant.HeroMerchantMode.DungeonMode, HeroMerchant.Instance.currentMode);
            // A loose 100-unit check that the hero stands somewhere in the first room, not at an
            // exact point.
            Assert.True(Vector2.Distance(HeroMerchant.Instance.transform.position, manager.initialDungeonRoom.transform.position) < 100f);

            // Every room but the secret one is reached through doors, and every door leads back through the facing one.
            Assert.Equal(manager.dungeonRooms.Count - 1, Reachable(manager.initialDungeonRoom).Count);
            // For each connected door, its doorRoom must be the room that lists it, and the
            // destination must hold some door leading back here.
            foreach (DungeonRoom room in manager.dungeonRooms)
            {
                foreach (DungeonDoor door in room.roomDoors.Where(d => d != null && d.destinationRoom != null))
                {
                    Assert.Equal(room, door.doorRoom);
                    Assert.Contains(door.destinationRoom.roomDoors, back => back != null && back.destinationRoom == room);
                }
            }

            // The entrance is behind the hero in the first room; the way down is in the last one.
            Assert.NotNull(manager.initialDungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>());
            // true includes inactive objects, since rooms other than the current one can be
            // inactive and the exit lies in the end room.
            NextLevelDoor exit = manager.GetComponentInChildren<NextLevelDoor>(true);
            Assert.True(exit.doorRoom.isEnd);
            // specialRoomIndex is a slot in the end room's door list, and that slot holds the exit
            // door itself.
            Assert.Equal(exit, exit.doorRoom.roomDoors[exit.doorRoom.specialRoomIndex]);
            Assert.Equal(ItemMaster.Culture.Golem, DungeonGenerator.currentFloor.culture);
        }

        // The Golem dungeon's second floor, reached for the first time (the camp's), from a seed.
        static DungeonManager EnterGolemsSecondFloor()
        {
            TestGame.PlayTown(1);
            Random.InitState(1);
            // Loads floor index 1 directly without the gate. With seed 1 this floor holds the
            // Camp, Golem_Chest, Golem_Timed, Forest_Pillars and AbandonedItems rooms that the
            // callers look up by name.
            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 1);
            return TestGame.WaitForFloor();
        }

        // The hero goes through the door into the room behind it, whose enemies are then defeated.
        static DungeonRoom ClearTheRoomBehind(DungeonDoor door)
        {
            HeroMerchant hero = HeroMerchant.Instance;
            DungeonRoom room = door.destinationRoom;
            // OnPlayerEnter moves the hero into the destination at once; the combat test sees
            // currentDungeonRoom change right after this call.
            door.OnPlayerEnter(hero.gameObject);
            // Enemies appear over later frames, so this waits up to 120 frames; the last argument
            // names what was awaited.
            TestGame.RunUntil(() => room.roomEnemies.Count > 0, 120, "the enemies");
            // The loop runs over a copy, so a death that changes roomEnemies cannot break it; a
            // List changed during its foreach throws.
            foreach (Enemy enemy in new List<Enemy>(room.roomEnemies))
                enemy.enemyStats.CurrentHealth = 0;
            // canMove comes back once the room's entry has finished, so the caller gets a room the
            // hero can act in.
            TestGame.RunUntil(() => hero.heroMerchantController.canMove, 120, "the hero in the room");
            return room;
        }

        [Fact]
        public void AFloorGeneratedFromASeedHoldsItsSpecialRooms()
        {
            DungeonManager manager = EnterGolemsSecondFloor();
            List<DungeonRoom> rooms = manager.dungeonRooms;

            // The camp where the mirror lies, a chest room's chest of the floor's tier, a timed room's sinking chest,
            // and a room of the Forest that corrupts the floor; the map counts the chests.
            Assert.NotNull(rooms.Single(r => r.roomInfo.name == "Camp").GetComponentInChildren<UnlockUtilityCampGenerator>(true));
            // Assert.Single returns the only chest and fails on zero or several, so the chest room
            // holds exactly one, of tier IRON.
            Assert.Equal(Chest.chestType.IRON, Assert.Single(rooms.Single(r => r.roomInfo.name == "Golem_Chest").roomChests).type);
            Assert.NotNull(rooms.Single(r => r.roomInfo.name == "Golem_Timed").GetComponentInChildren<TimedChestSlime>(true));
            Assert.Equal(ItemMaster.Culture.Forest, rooms.Single(r => r.roomInfo.name == "Forest_Pillars").roomInfo.culture);
            // chestCount counts only chests outside secret rooms.
            Assert.Equal(rooms.Where(r => !r.isSecret).Sum(r => r.roomChests.Count), manager.chestCount);
            // The array is indexed by the culture cast to int, and 1 is the floor index just
            // loaded.
            Assert.Equal(1, GameManager.Instance.currentGameSlot.maxDungeonLevelVisited[(int)ItemMaster.Culture.Golem]);

            // Under the room beside the first one lies the abandoned items' secret room.
            DungeonRoom secret = rooms.Single(r => r.isSecret);
            Assert.Equal("AbandonedItems", secret.roomInfo.name);
            // Every door slot of the secret room is empty, so it is reached only by falling in,
            // never through a door.
            Assert.All(secret.roomDoors, d => Assert.Null(d));
            HeroMerchant hero = HeroMerchant.Instance;
            // secretRoom marks the room above the secret one; the door taken is the first room's
            // door to that room.
            DungeonDoor door = manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom == rooms.Single(r => r.secretRoom == secret));
            DungeonRoom room = ClearTheRoomBehind(door);

            // He falls into it through the hole that its advisor shows...
            Assert.Equal((int)DungeonLevelBlueprint.Object.HOLE, room.obstaclesGrid[room.secretHoleTile]);
            Assert.NotNull(room.GetComponentInChildren<DungeonRoomSecretAdvisor>());
            // TranslateTileToPosition gives a position relative to the room, so the room's own
            // position is added before teleporting onto the hole.
            hero.heroMerchantController.TeleportTo(room.transform.position + (Vector3)room.TranslateTileToPosition(room.secretHoleTile));
            hero.heroMerchantController.PlayFallAnimation();
            TestGame.RunUntil(() => secret.gameObject.activeSelf && hero.heroMerchantController.canMove, 300, "the secret room");
            Assert.Equal(secret, manager.currentDungeonRoom);
            Assert.False(room.gameObject.activeSelf);
            // Health is still at its maximum after the fall, so falling into the secret room costs
            // nothing.
            Assert.Equal(hero.heroMerchantStats.currentHealth.maxValue, hero.heroMerchantStats.currentHealth.Value);
            // What it holds starts there: the abandoned items lie among their cages.
            EngineLoop.Run(2);
            Assert.NotEmpty(secret.GetComponentsInChildren<ItemStack>());

            // ... and climbs back up its rope, to the door he came in by.
            secret.GetComponentInChildren<DungeonRoomSecretRope>().trigger.onExecuteAction.Invoke();
            TestGame.RunUntil(() => room.gameObject.activeSelf && hero.heroMerchantController.canMove, 300, "the room above");
            Assert.Equal(room, manager.currentDungeonRoom);
            Assert.True(room.gameObject.activeSelf);
            Assert.False(secret.gameObject.activeSelf);
            // The hero comes back at the entry point of the door he first used, within one unit.
            Assert.True(Vector2.Distance(hero.transform.position, door.playerEnterDestinyRoomPoint.position) < 1f);
        }

        [Fact]
        public void TheSameSeedGivesTheSameFloor()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Forest, 11);
            // currentFloor keeps the culture, floor and seed of the floor just generated.
            DungeonSaveInfo floor = DungeonGenerator.currentFloor;
            string layout = Layout(manager);

            // A fresh DungeonSaveInfo carrying only culture, floor and seed, so the layout can
            // come from nothing but the seed.
            DungeonGenerator.GenerateSavedDungeon(new DungeonSaveInfo { culture = floor.culture, floor = floor.floor, seed = floor.seed });
            // One frame lets the regenerated rooms settle before the layout is read again.
            EngineLoop.Step();

            Assert.Equal(layout, Layout(manager));
            // Counting children, inactive ones included, shows that no rooms from the first
            // generation are left beside the listed ones.
            Assert.Equal(manager.dungeonRooms.Count, manager.GetComponentsInChildren<DungeonRoom>(true).Length);
        }

        [Fact]
        public void ARoomStaysClosedUntilItsEnemiesAreDefeated()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 10);
            DungeonRoom first = manager.currentDungeonRoom;
            // The healing room is left out because the test needs a room whose enemies arrive.
            DungeonDoor door = first.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom);
            DungeonRoom next = door.destinationRoom;

            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            Assert.Equal(next, manager.currentDungeonRoom);
            Assert.True(first.hasBeenVisited);
            // Combat starts on entry, before any enemy has appeared.
            Assert.True(HeroMerchant.Instance.IsInCombat);
            // Every door of the new room is closed as soon as the hero enters.
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.False(d.isOpened));

            TestGame.RunUntil(() => next.roomEnemies.Count > 0, 120, "the enemies");
            Assert.False(next.AreAllEnemiesDefeated());
            List<Enemy> enemies = new List<Enemy>(next.roomEnemies);
            // Enemies are killed one at a time, and the room counts as defeated only after the
            // last. With three enemies the checks expect false, false, true.
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].enemyStats.CurrentHealth = 0;
                Assert.Equal(i == enemies.Count - 1, next.AreAllEnemiesDefeated());
            }

            // Once all enemies are dead, every door opens and combat ends on its own.
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.True(d.isOpened));
            Assert.False(HeroMerchant.Instance.IsInCombat);
            Assert.Equal(enemies.Count, next.deadEnemies.Count);
            // The door back to the first room counts among the new room's used doors.
            Assert.Contains(door.destinationRoom.GetUsedDoors(), d => d.destinationRoom == first);
        }

        [Fact]
        public void ALockedRoomKeepsItsDoorsClosedWhenCleared()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Desert, 3);
            DungeonDoor door = manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom);
            DungeonRoom next = door.destinationRoom;
            // The lock is set by hand before entry, so clearing the room is the only change the
            // test makes.
            next.isLocked = true;

            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            TestGame.RunUntil(() => next.roomEnemies.Count > 0, 120, "the enemies");
            foreach (Enemy enemy in new List<Enemy>(next.roomEnemies))
                enemy.enemyStats.CurrentHealth = 0;

            // The room is cleared, yet a locked room's doors stay shut.
            Assert.True(next.isRoomCleared);
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.False(d.isOpened));
            next.isLocked = false;
            // After unlocking, OpenAllDoors has to be called for the doors to open.
            next.OpenAllDoors();
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.True(d.isOpened));
        }
    
        [Fact]
        public void TheExitOfAFloorLeadsToTheNextOne()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Tech, 9);
            // Puts the hero in the floor's end room, as the next assert confirms.
            HeroMerchant.Instance.TeleportToFloorEnd();
            NextLevelDoor exit = manager.GetComponentInChildren<NextLevelDoor>(true);
            Assert.Equal(exit.doorRoom, manager.currentDungeonRoom);

            exit.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            // The end of the door's closing animation.
            exit.OnDoorClosed();
            // The manager is taken again because WaitForFloor returns the manager of the new
            // floor.
            manager = TestGame.WaitForFloor();

            Assert.Equal(1, manager.level);
            Assert.Equal(ItemMaster.Culture.Tech, manager.culture);
            // This seed on level 1 of Tech gives ten rooms.
            Assert.Equal(10, manager.dungeonRooms.Count);
        }

        [Fact]
        public void TheLastFloorsBossBeatenByTheHerosHitsLeavesHisChestAndAWayHome()
        {
            TestGame.PlayTown(1);
            HeroMerchant hero = HeroMerchant.Instance;
            ItemStack sword = ItemStack.Create(ItemDatabase.GetItemByName("Iron Sword"), 1);
            // The sword is equipped before the dungeon loads so the hero carries it in; the boss
            // test needs it to hit.
            hero.heroMerchantInventory.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            // Floor index 2, the floor that holds this boss room.
            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 2);
            DungeonManager manager = TestGame.WaitForFloor();
            DungeonBossRoom room = manager.bossRoom;
            // The boss room's entry door lies in the end room, which TeleportToFloorEnd reaches.
            Assert.True(room.bossRoomEnterDoor.doorRoom.isEnd);

            hero.TeleportToFloorEnd();
            EngineLoop.Run(2);
            room.bossRoomEnterDoor.OnPlayerEnter(hero.gameObject);
            // The floor waits for this event from the door's closing animation, so it is sent by
            // hand.
            room.bossRoomEnterDoor.OnDoorClosed();
            EngineLoop.Run(2);
            Assert.Equal(room, manager.currentDungeonRoom);
            // The way back south is shut once the hero is inside.
            Assert.False(room.GetSouthDoor().isOpened);

            // The room wakes the boss, whose animations end as their events say.
            room.StartBossAwakeAnimation();
            room.Boss.EndedBossStartAnimation();
            Assert.Equal(EnemyBehaviour.EnemyState.PursuingPlayer, room.Boss.enemyState);
            // J swings the sword, whose hitbox lies on the boss (the engine's trigger message) and hits him again
            // every tick until he falls.
            Input.PressKey(KeyCode.J);
            EngineLoop.Run(2);
            // Tells the hero's animator handler that the attack state was entered, as the animator
            // would on the swing.
            hero.GetComponent<SMAnimatorHandler>().InternalStateEnter(Animator.StringToHash("ShortSwordMainFirstDown"));
            // Takes the sword's first main-attack detector, inactive ones included, and delivers
            // the trigger message with the boss's collider.
            sword.GetComponentsInChildren<WeaponCollisionDetection>(true).First(x => x.weaponAttackType == WeaponCollisionDetection.WeaponAttackType.MAINATTACK)
                .SendMessage("OnTriggerEnter2D", room.Boss.GetComponent<Collider2D>());
            // Repeated hits bring the boss down within at most 3000 frames.
            TestGame.RunUntil(() => !room.Boss.enemy.enemyStats.isAlive, 3000, "the boss's death");
            // The defeat is not yet recorded when the boss dies; it is only recorded when his
            // death animation ends.
            Assert.NotEqual(ItemMaster.Culture.Golem, GameManager.Instance.bossDefeatedCulture);
            // The chest draws its content as it shows, from a seed known to draw the culture's items (a draw may find
            // only tiers that hold none of them, and leave it empty).
            Random.InitState(0);
            room.Boss.EndedBossDieAnimation();
            // Ending the death animation records the culture of the beaten boss.
            Assert.Equal(ItemMaster.Culture.Golem, GameManager.Instance.bossDefeatedCulture);
            Assert.False(hero.IsInCombat);

            // His key flies to the hero; then the chest, filled from the boss chests' table, opens to him.
            Chest chest = room.bossChest;
            Assert.True(chest.gameObject.activeSelf);
            Assert.NotEmpty(chest.ChestContent.Where(s => s != null));
            // The chest unlocks once the key has reached the hero, within 900 frames.
            TestGame.RunUntil(() => !chest.isLocked, 900, "the chest's unlocking");
            chest.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            Assert.True(chest.isChestOpened);
            // Opening the chest counts one boss chest for this run.
            Assert.Equal(1, HeroStatistics.Instance.bossChestsOpenedThisRun);
            // The end of its opening animation shows its panel; B closes it, and the portal home opens.
            chest.OpenChestGUI();
            EngineLoop.Run(2);
            Input.PressKey(KeyCode.L);
            EngineLoop.Run(30);
            Assert.False(chest.isChestOpened);
            EmblemPortal portal = room.portal;
            Assert.NotNull(portal);
            // Panels are refused until canOpenPanels is set again, so the portal is only used
            // after that.
            TestGame.RunUntil(() => GUIManager.Instance.canOpenPanels, 600, "the camera back on the hero");

            portal.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            // The results screen opens with no replay button and the portal as its reason.
            OpenResults(false, "PORTAL");
            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            Assert.Equal("Town", TestGame.ActiveScene);
        }

        // The results screen takes input once its animator is in the open state (the controller's move on "Opened"),
        // which its opening enters.
        static DungeonResultsPanel OpenResults(bool died, string reason)
        {
            EngineLoop.Run(2);
            // The cast throws if any other panel is current, so this also checks which panel
            // opened.
            DungeonResultsPanel panel = (DungeonResultsPanel)GUIManager.Instance.CurrentInventory;
            Assert.True(panel.IsActive());
            // The replay button shows only after a death: died true expects it active.
            Assert.Equal(died, panel.replayButton.activeSelf);
            // The key is built from the reason, so "PORTAL" looks up
            // "GUI/RESULT_SCREEN_REASON_PORTAL", and its localized text must match what the panel
            // shows.
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get("GUI/RESULT_SCREEN_REASON_" + reason), panel.textReason.text);
            Assert.True(panel.receiveInput);
            return panel;
        }

        // A GUI button (J = A, Backspace = B), and the town or dungeon it leads to.
        static void PressAndWait(KeyCode key, System.Func<bool> arrived)
        {
            Input.PressKey(key);
            // Arriving is not enough: loading must also have ended, within 900 frames, and the
            // label names the key pressed.
            TestGame.RunUntil(() => arrived() && GameManager.Instance.NotLoadingScene, 900, "the trip after " + key);
            // Sixty more frames let the new scene settle before the caller asserts on it.
            EngineLoop.Run(60);
        }

        static ItemStack Stack(string item, int quantity, int slot)
        {
            // The stack is set into the slot and returned, so tests can later compare that same
            // instance.
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(item), quantity);
            HeroMerchant.Instance.heroMerchantInventory.SetItem(stack, slot);
            return stack;
        }

        [Fact]
        public void HoldingBTheHeroPaysThePendantAndGoesHomeWithHisWholeBag()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            // Slot 12 lies beyond the pocket: the death test keeps slot 1 and loses slot 12.
            ItemStack loot = Stack("Iron Ore", 3, 12);
            hero.heroMerchantStats.gold.Value = 1000;

            Input.HoldKey(KeyCode.L, true);
            TestGame.RunUntil(() => HUDManager.Instance.pendantShortcutHUD.IsChargingPendant, 60, "the pendant's charge");
            // No gold is taken while the pendant charges.
            Assert.Equal(1000, hero.heroMerchantStats.gold.Value);
            // The price is paid only when the charge completes, within 120 frames.
            TestGame.RunUntil(() => hero.heroMerchantStats.gold.Value < 1000, 120, "the pendant's use");
            Input.HoldKey(KeyCode.L, false);
            EngineLoop.Run(2);
            // The price is read per culture from the merchantPendantNeededMoney array, indexed by
            // the culture cast to int.
            Assert.Equal(1000 - Constants.GetIntArray("merchantPendantNeededMoney")[(int)ItemMaster.Culture.Golem], hero.heroMerchantStats.gold.Value);
            // Time is stopped while the pendant is used.
            Assert.Equal(0f, Time.timeScale);

            // The end of the pendant's animation, as the hero's animator state tells his handler.
            hero.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("UsePendant"));
            DungeonResultsPanel panel = OpenResults(false, "PENDANT");
            // The results screen shows the same stack instance in slot 12.
            Assert.Equal(loot, panel.resultSlots[12].itemStack);

            Input.PressKey(KeyCode.Backspace);
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene, 900, "the town");
            Assert.Equal("Town", TestGame.ActiveScene);
            Assert.Equal(loot, hero.heroMerchantInventory.GetItem(12));
            Assert.Equal(3, loot.Quantity);
            // Returning to town restores normal time.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(panel.IsActive());

            // Straight back through the gate, as soon as the town is there: the next trip has its floor.
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            Assert.NotEmpty(TestGame.WaitForFloor("the second trip").dungeonRooms);
        }

        [Fact]
        public void WithoutGoldForThePendantHoldingBKeepsTheHeroInTheDungeon()
        {
            EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            // 99 gold, with 180 frames of holding. The previous test needed 60 frames to start
            // charging and 120 more to pay.
            hero.heroMerchantStats.gold.Value = 99;

            Input.HoldKey(KeyCode.L, true);
            EngineLoop.Run(180);
            Input.HoldKey(KeyCode.L, false);
            EngineLoop.Run(2);

            Assert.Equal(99, hero.heroMerchantStats.gold.Value);
            // With too little gold the charge never starts and no panel opens.
            Assert.False(HUDManager.Instance.pendantShortcutHUD.IsChargingPendant);
            Assert.Null(GUIManager.Instance.CurrentInventory);
            Assert.True(GameManager.Instance.IsWillInDungeon());
        }

        // Dies to a hit, and the death animation ends (its event by hand).
        static DungeonResultsPanel Die()
        {
            HeroMerchant hero = HeroMerchant.Instance;
            // Damage far beyond the hero's health, so one hit kills him.
            hero.DealDamageToPlayer(100000f, "Slime");
            Assert.True(hero.heroMerchantStats.isDead);
            EngineLoop.Run(2);
            // The results screen waits for the end of the death animation, which is called by hand
            // here.
            hero.OnWillDeathAnimationEnded();
            return OpenResults(true, "DIED");
        }

        [Fact]
        public void DyingLosesTheBagBeyondThePocketButSetsItsEquipmentAside()
        {
            EnterDungeon(ItemMaster.Culture.Golem, 5);
            ItemStack pocket = Stack("Iron Ore", 2, 1);
            ItemStack sword = Stack("Iron Sword", 1, 7);
            // Slots 1, 7 and 12 cover three outcomes: pocket, equipment and loot.
            ItemStack loot = Stack("Golem Shard", 3, 12);

            DungeonResultsPanel panel = Die();
            // The lost slots fill up as the bag's part of the screen plays.
            EngineLoop.Run(300);
            // fillAmount 1 marks slot 12 lost, and 0 marks slot 1 kept.
            Assert.Equal(1f, panel.resultSlots[12].imageLost.fillAmount);
            Assert.Equal(0f, panel.resultSlots[1].imageLost.fillAmount);

            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            HeroMerchantInventory bag = HeroMerchant.Instance.heroMerchantInventory;
            Assert.Equal(pocket, bag.GetItem(1));
            Assert.Null(bag.GetItem(7));
            Assert.Null(bag.GetItem(12));
            // ItemStack is a component, so it is checked with Unity's == null, which is true once
            // the object is destroyed. Assert.Null checks only the C# reference, which remains
            // non-null.
            Assert.True(loot == null);
            // The sword leaves the bag but is moved under the RecuperableItems object instead of
            // being destroyed.
            Assert.Equal(GameObject.Find("RecuperableItems").transform, sword.transform.parent);
        }

        [Fact]
        public void DeadTheHeroWakesUpInHisBedAndWalksTheShopAgain()
        {
            EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            Die();
            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());

            Assert.False(hero.heroMerchantStats.isDead);
            // The hero comes back alive at full health and in shop mode.
            Assert.Equal(hero.heroMerchantStats.currentHealth.maxValue, hero.heroMerchantStats.currentHealth.Value);
            Assert.Equal(HeroMerchant.HeroMerchantMode.ShopMode, hero.currentMode);
            Bed bed = ShopManager.Instance.bed;
            Assert.True(bed.GetComponent<Animator>().GetBool("WakeUp"));
            // He cannot move until the bed's wake-up ends.
            Assert.False(hero.heroMerchantController.canMove);

            // The end of the bed's wake-up clip, as its state tells the bed's handler.
            bed.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("Bed_WakeUp"));
            // The end of the wake-up puts him at the shop's start point.
            Assert.True(Vector2.Distance(hero.transform.position, ShopManager.Instance.willStartPoint.position) < 1f);
            // Walking rests on the animator's state tags, which the stand-in has not: the controller lets him.
            Assert.True(hero.heroMerchantController.canMove && hero.heroMerchantController.IsMoveInputEnabled());
            // The pause menu is available again once he is up.
            Assert.True(GUIManager.Instance.canOpenPause);
        }

        [Fact]
        public void RetryingAfterDeathStartsTheDungeonAgainAtTheNextDayTime()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Forest, 5);
            // The day time is recorded so a change can be seen after the retry.
            DayTime before = TimeManagerV2.Instance.CurrrentDayTime;
            Die();

            // J chooses replay on the results screen; the wait also covers the loading panel's
            // animation hiding.
            PressAndWait(KeyCode.J, () => GameManager.Instance.IsWillInDungeon() && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf);
            // The manager is read from Instance because the retry builds a new floor.
            manager = DungeonManager.Instance;
            Assert.Equal(0, manager.level);
            Assert.Equal(ItemMaster.Culture.Forest, manager.culture);
            // The retry moves time on, so the day time differs from before.
            Assert.NotEqual(before, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.False(HeroMerchant.Instance.heroMerchantStats.isDead);
            Assert.Equal(HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue, HeroMerchant.Instance.heroMerchantStats.currentHealth.Value);
        }

        [Fact]
        public void TheEmblemsPortalKeepsTheFloorToComeBackTo()
        {
            // The Golem dungeon's second floor, first made with its camp, which comes back with it.
            DungeonManager manager = EnterGolemsSecondFloor();
            string layout = Layout(manager);
            Assert.Contains(":Camp:", layout);
            HeroMerchant hero = HeroMerchant.Instance;
            // The seed is kept so the floor seen after the trip home can be compared with this
            // one.
            int seed = DungeonGenerator.currentFloor.seed;
            // It is used in the room beside the first.
            DungeonRoom room = ClearTheRoomBehind(manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom != null));
            hero.heroMerchantStats.gold.Value = 1000;
            // Using the emblem costs the price stored for this culture in
            // merchantEmblemNeededMoney.
            hero.UseMerchantEmblem();
            Assert.Equal(1000 - Constants.GetIntArray("merchantEmblemNeededMoney")[(int)ItemMaster.Culture.Golem], hero.heroMerchantStats.gold.Value);
            EmblemPortal portal = room.portal;
            // The portal's position is kept, since the room is rebuilt after the trip.
            Vector3 place = portal.transform.position;
            EngineLoop.Run(2);

            portal.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            OpenResults(false, "PORTAL");
            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            // The game slot keeps the floor's seed while the hero is in town.
            Assert.Equal(seed, GameManager.Instance.currentGameSlot.emblemDungeon.seed);

            // The portal waits in the town and leads back to the same floor.
            TestGame.RunUntil(() => Object.FindObjectOfType<EmblemPortal>() != null, 300, "the town's portal");
            EngineLoop.Run(2);
            Object.FindObjectOfType<EmblemPortal>().GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            TestGame.RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene, 900, "the way back");
            Assert.Equal(seed, DungeonGenerator.currentFloor.seed);
            Assert.Equal(layout, Layout(DungeonManager.Instance));

            // The hero steps out of a portal at its place in that room, and the floor kept is used once.
            manager = DungeonManager.Instance;
            TestGame.RunUntil(() => hero.heroMerchantController.canMove, 120, "the hero out of the portal");
            // Rooms are compared by coordinates because the room is a new object after
            // regeneration.
            Assert.Equal(room.x + "," + room.y, manager.currentDungeonRoom.x + "," + manager.currentDungeonRoom.y);
            Assert.NotNull(manager.currentDungeonRoom.portal);
            Assert.True(Vector2.Distance(place, manager.currentDungeonRoom.portal.transform.position) < 1f);
            Assert.True(Vector2.Distance(place, hero.transform.position) < 1f);
            // The kept floor is cleared once it has been used to come back.
            Assert.Null(GameManager.Instance.currentGameSlot.emblemDungeon);
        }

        [Fact]
        public void TheMapKeyOpensTheDetailMapWithTheRoomsEnteredSoFarAndClosesItAgain()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 7);
            DungeonRoom first = manager.currentDungeonRoom;
            DungeonDoor door = first.roomDoors.First(d => d != null && d.destinationRoom != null);
            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            MinimapPanel minimap = HUDManager.Instance.minimap;
            // The small minimap is shown while the hero is in the dungeon.
            Assert.True(minimap.IsActive());

            TestGame.Press(KeyCode.M, 70);
            // IsType both checks the current panel's type and returns it cast.
            MinimapDetailPanel detail = Assert.IsType<MinimapDetailPanel>(GUIManager.Instance.currentInventory);
            Assert.True(detail.receiveInput);
            Assert.False(minimap.IsActive());
            // Names of the detail map's children that start with "Room_", sorted.
            var rooms = detail.minimapContainer.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith("Room_")).OrderBy(n => n);
            // Only the two rooms entered so far appear, matched by their minimap image names.
            Assert.Equal(new[] { first, door.destinationRoom }.Select(r => minimap.minimapGraphics[r].roomImage.name).OrderBy(n => n), rooms);

            TestGame.Press(KeyCode.M, 20);
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.False(detail.IsActive());
            // Closing the detail map brings the small minimap back.
            Assert.True(minimap.IsActive());
        }
    }
}
