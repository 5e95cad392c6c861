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
            Random.InitState(seed);
            WorldDungeonDoor.OnDungeonPortalActivate(culture, false);
            return TestGame.WaitForFloor();
        }

        // The rooms reached from the first one by passing doors.
        static HashSet<DungeonRoom> Reachable(DungeonRoom first)
        {
            var seen = new HashSet<DungeonRoom> { first };
            var open = new Queue<DungeonRoom>(seen);
            while (open.Count > 0)
            {
                foreach (DungeonDoor door in open.Dequeue().roomDoors)
                {
                    if (door != null && door.destinationRoom != null && seen.Add(door.destinationRoom))
                        open.Enqueue(door.destinationRoom);
                }
            }
            return seen;
        }

        static string Layout(DungeonManager manager)
        {
            return string.Join(";", manager.dungeonRooms.Select(r => r.x + "," + r.y + ":" + r.roomInfo.name + ":"
                + string.Join("", r.roomDoors.Select(d => d == null ? "-" : d.destinationRoom == null ? "x" : "d"))));
        }

        [Fact]
        public void EnteringTheDungeonFromTheTownGeneratesAFloorWithTheHeroInItsFirstRoom()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 5);

            Assert.Equal(0, manager.level);
            Assert.Equal(ItemMaster.Culture.Golem, manager.culture);
            Assert.Equal(7, manager.dungeonRooms.Count);
            Assert.Equal(manager.initialDungeonRoom, manager.currentDungeonRoom);
            Assert.True(manager.initialDungeonRoom.isInit);
            Assert.Equal(HeroMerchant.HeroMerchantMode.DungeonMode, HeroMerchant.Instance.currentMode);
            Assert.True(Vector2.Distance(HeroMerchant.Instance.transform.position, manager.initialDungeonRoom.transform.position) < 100f);

            // Every room is reached through doors, and every door leads back through the facing one.
            Assert.Equal(manager.dungeonRooms.Count, Reachable(manager.initialDungeonRoom).Count);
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
            NextLevelDoor exit = manager.GetComponentInChildren<NextLevelDoor>(true);
            Assert.True(exit.doorRoom.isEnd);
            Assert.Equal(exit, exit.doorRoom.roomDoors[exit.doorRoom.specialRoomIndex]);
            Assert.Equal(ItemMaster.Culture.Golem, DungeonGenerator.currentFloor.culture);
        }

        [Fact]
        public void TheSameSeedGivesTheSameFloor()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Forest, 11);
            DungeonSaveInfo floor = DungeonGenerator.currentFloor;
            string layout = Layout(manager);

            DungeonGenerator.GenerateSavedDungeon(new DungeonSaveInfo { culture = floor.culture, floor = floor.floor, seed = floor.seed });
            EngineLoop.Step();

            Assert.Equal(layout, Layout(manager));
            Assert.Equal(7, manager.GetComponentsInChildren<DungeonRoom>(true).Length);
        }

        [Fact]
        public void ARoomStaysClosedUntilItsEnemiesAreDefeated()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 7);
            DungeonRoom first = manager.currentDungeonRoom;
            DungeonDoor door = first.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom);
            DungeonRoom next = door.destinationRoom;

            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            Assert.Equal(next, manager.currentDungeonRoom);
            Assert.True(first.hasBeenVisited);
            Assert.True(HeroMerchant.Instance.IsInCombat);
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.False(d.isOpened));

            TestGame.RunUntil(() => next.roomEnemies.Count > 0, 120, "the enemies");
            Assert.False(next.AreAllEnemiesDefeated());
            List<Enemy> enemies = new List<Enemy>(next.roomEnemies);
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].enemyStats.CurrentHealth = 0;
                Assert.Equal(i == enemies.Count - 1, next.AreAllEnemiesDefeated());
            }

            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.True(d.isOpened));
            Assert.False(HeroMerchant.Instance.IsInCombat);
            Assert.Equal(enemies.Count, next.deadEnemies.Count);
            Assert.Contains(door.destinationRoom.GetUsedDoors(), d => d.destinationRoom == first);
        }

        [Fact]
        public void ALockedRoomKeepsItsDoorsClosedWhenCleared()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Desert, 3);
            DungeonDoor door = manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom);
            DungeonRoom next = door.destinationRoom;
            next.isLocked = true;

            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            TestGame.RunUntil(() => next.roomEnemies.Count > 0, 120, "the enemies");
            foreach (Enemy enemy in new List<Enemy>(next.roomEnemies))
                enemy.enemyStats.CurrentHealth = 0;

            Assert.True(next.isRoomCleared);
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.False(d.isOpened));
            next.isLocked = false;
            next.OpenAllDoors();
            Assert.All(next.roomDoors.Where(d => d != null), d => Assert.True(d.isOpened));
        }
    
        [Fact]
        public void TheExitOfAFloorLeadsToTheNextOne()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Tech, 9);
            HeroMerchant.Instance.TeleportToFloorEnd();
            NextLevelDoor exit = manager.GetComponentInChildren<NextLevelDoor>(true);
            Assert.Equal(exit.doorRoom, manager.currentDungeonRoom);

            exit.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            // The end of the door's closing animation.
            exit.OnDoorClosed();
            manager = TestGame.WaitForFloor();

            Assert.Equal(1, manager.level);
            Assert.Equal(ItemMaster.Culture.Tech, manager.culture);
            Assert.Equal(9, manager.dungeonRooms.Count);
        }

        [Fact]
        public void TheLastFloorsBossRoomRewardsTheBossDeath()
        {
            TestGame.PlayTown(1);
            HeroMerchant hero = HeroMerchant.Instance;
            hero.heroMerchantInventory.SetEquippedItemByType(ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1), HeroMerchantInventory.EquipmentSlot.Weapon1);
            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 2);
            DungeonManager manager = TestGame.WaitForFloor();
            DungeonBossRoom room = manager.bossRoom;
            Assert.True(room.bossRoomEnterDoor.doorRoom.isEnd);

            hero.TeleportToFloorEnd();
            EngineLoop.Run(2);
            room.bossRoomEnterDoor.OnPlayerEnter(hero.gameObject);
            room.bossRoomEnterDoor.OnDoorClosed();
            EngineLoop.Run(2);
            Assert.Equal(room, manager.currentDungeonRoom);
            Assert.False(room.GetSouthDoor().isOpened);

            // The room wakes the boss, whose animations end as their events say.
            room.StartBossAwakeAnimation();
            room.Boss.EndedBossStartAnimation();
            Assert.Equal(EnemyBehaviour.EnemyState.PursuingPlayer, room.Boss.enemyState);
            room.Boss.enemy.enemyStats.CurrentHealth = 0;
            Assert.NotEqual(ItemMaster.Culture.Golem, GameManager.Instance.bossDefeatedCulture);
            room.Boss.EndedBossDieAnimation();

            Assert.Equal(ItemMaster.Culture.Golem, GameManager.Instance.bossDefeatedCulture);
            Assert.True(room.bossChest.gameObject.activeSelf);
            Assert.False(hero.IsInCombat);
        }

        // The results screen takes input once its animator is in the open state (the controller's move on "Opened"),
        // which its opening enters.
        static DungeonResultsPanel OpenResults(bool died, string reason)
        {
            EngineLoop.Run(2);
            DungeonResultsPanel panel = (DungeonResultsPanel)GUIManager.Instance.CurrentInventory;
            Assert.True(panel.IsActive());
            Assert.Equal(died, panel.replayButton.activeSelf);
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get("GUI/RESULT_SCREEN_REASON_" + reason), panel.textReason.text);
            Assert.True(panel.receiveInput);
            return panel;
        }

        // A GUI button (J = A, Backspace = B), and the town or dungeon it leads to.
        static void PressAndWait(KeyCode key, System.Func<bool> arrived)
        {
            Input.PressKey(key);
            TestGame.RunUntil(() => arrived() && GameManager.Instance.NotLoadingScene, 900, "the trip after " + key);
            EngineLoop.Run(60);
        }

        static ItemStack Stack(string item, int quantity, int slot)
        {
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(item), quantity);
            HeroMerchant.Instance.heroMerchantInventory.SetItem(stack, slot);
            return stack;
        }

        [Fact]
        public void HoldingBTheHeroPaysThePendantAndGoesHomeWithHisWholeBag()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            ItemStack loot = Stack("Iron Ore", 3, 12);
            hero.heroMerchantStats.gold.Value = 1000;

            Input.HoldKey(KeyCode.L, true);
            TestGame.RunUntil(() => HUDManager.Instance.pendantShortcutHUD.IsChargingPendant, 60, "the pendant's charge");
            Assert.Equal(1000, hero.heroMerchantStats.gold.Value);
            TestGame.RunUntil(() => hero.heroMerchantStats.gold.Value < 1000, 120, "the pendant's use");
            Input.HoldKey(KeyCode.L, false);
            EngineLoop.Run(2);
            Assert.Equal(1000 - Constants.GetIntArray("merchantPendantNeededMoney")[(int)ItemMaster.Culture.Golem], hero.heroMerchantStats.gold.Value);
            Assert.Equal(0f, Time.timeScale);

            // The end of the pendant's animation, as the hero's animator state tells his handler.
            hero.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("UsePendant"));
            DungeonResultsPanel panel = OpenResults(false, "PENDANT");
            Assert.Equal(loot, panel.resultSlots[12].itemStack);

            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            Assert.Equal("Town", TestGame.ActiveScene);
            Assert.Equal(loot, hero.heroMerchantInventory.GetItem(12));
            Assert.Equal(3, loot.Quantity);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(panel.IsActive());
        }

        [Fact]
        public void WithoutGoldForThePendantHoldingBKeepsTheHeroInTheDungeon()
        {
            EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            hero.heroMerchantStats.gold.Value = 99;

            Input.HoldKey(KeyCode.L, true);
            EngineLoop.Run(180);
            Input.HoldKey(KeyCode.L, false);
            EngineLoop.Run(2);

            Assert.Equal(99, hero.heroMerchantStats.gold.Value);
            Assert.False(HUDManager.Instance.pendantShortcutHUD.IsChargingPendant);
            Assert.Null(GUIManager.Instance.CurrentInventory);
            Assert.True(GameManager.Instance.IsWillInDungeon());
        }

        // Dies to a hit, and the death animation ends (its event by hand).
        static DungeonResultsPanel Die()
        {
            HeroMerchant hero = HeroMerchant.Instance;
            hero.DealDamageToPlayer(100000f, "Slime");
            Assert.True(hero.heroMerchantStats.isDead);
            EngineLoop.Run(2);
            hero.OnWillDeathAnimationEnded();
            return OpenResults(true, "DIED");
        }

        [Fact]
        public void DyingLosesTheBagBeyondThePocketButSetsItsEquipmentAside()
        {
            EnterDungeon(ItemMaster.Culture.Golem, 5);
            ItemStack pocket = Stack("Iron Ore", 2, 1);
            ItemStack sword = Stack("Iron Sword", 1, 7);
            ItemStack loot = Stack("Golem Shard", 3, 12);

            DungeonResultsPanel panel = Die();
            // The lost slots fill up as the bag's part of the screen plays.
            EngineLoop.Run(300);
            Assert.Equal(1f, panel.resultSlots[12].imageLost.fillAmount);
            Assert.Equal(0f, panel.resultSlots[1].imageLost.fillAmount);

            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            HeroMerchantInventory bag = HeroMerchant.Instance.heroMerchantInventory;
            Assert.Equal(pocket, bag.GetItem(1));
            Assert.Null(bag.GetItem(7));
            Assert.Null(bag.GetItem(12));
            Assert.True(loot == null);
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
            Assert.Equal(hero.heroMerchantStats.currentHealth.maxValue, hero.heroMerchantStats.currentHealth.Value);
            Assert.Equal(HeroMerchant.HeroMerchantMode.ShopMode, hero.currentMode);
            Bed bed = ShopManager.Instance.bed;
            Assert.True(bed.GetComponent<Animator>().GetBool("WakeUp"));
            Assert.False(hero.heroMerchantController.canMove);

            // The end of the bed's wake-up clip, as its state tells the bed's handler.
            bed.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("Bed_WakeUp"));
            Assert.True(Vector2.Distance(hero.transform.position, ShopManager.Instance.willStartPoint.position) < 1f);
            // Walking rests on the animator's state tags, which the stand-in has not: the controller lets him.
            Assert.True(hero.heroMerchantController.canMove && hero.heroMerchantController.IsMoveInputEnabled());
            Assert.True(GUIManager.Instance.canOpenPause);
        }

        [Fact]
        public void RetryingAfterDeathStartsTheDungeonAgainAtTheNextDayTime()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Forest, 5);
            DayTime before = TimeManagerV2.Instance.CurrrentDayTime;
            Die();

            PressAndWait(KeyCode.J, () => GameManager.Instance.IsWillInDungeon() && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf);
            manager = DungeonManager.Instance;
            Assert.Equal(0, manager.level);
            Assert.Equal(ItemMaster.Culture.Forest, manager.culture);
            Assert.NotEqual(before, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.False(HeroMerchant.Instance.heroMerchantStats.isDead);
            Assert.Equal(HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue, HeroMerchant.Instance.heroMerchantStats.currentHealth.Value);
        }

        [Fact]
        public void TheEmblemsPortalKeepsTheFloorToComeBackTo()
        {
            DungeonManager manager = EnterDungeon(ItemMaster.Culture.Golem, 5);
            HeroMerchant hero = HeroMerchant.Instance;
            int seed = DungeonGenerator.currentFloor.seed;
            hero.heroMerchantStats.gold.Value = 1000;
            hero.UseMerchantEmblem();
            Assert.Equal(1000 - Constants.GetIntArray("merchantEmblemNeededMoney")[(int)ItemMaster.Culture.Golem], hero.heroMerchantStats.gold.Value);
            EmblemPortal portal = manager.currentDungeonRoom.portal;
            EngineLoop.Run(2);

            portal.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            OpenResults(false, "PORTAL");
            PressAndWait(KeyCode.Backspace, () => GameManager.Instance.IsTownSceneLoaded());
            Assert.Equal(seed, GameManager.Instance.currentGameSlot.emblemDungeon.seed);

            // The portal waits in the town and leads back to the same floor.
            TestGame.RunUntil(() => Object.FindObjectOfType<EmblemPortal>() != null, 300, "the town's portal");
            EngineLoop.Run(2);
            Object.FindObjectOfType<EmblemPortal>().GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            TestGame.RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene, 900, "the way back");
            Assert.Equal(seed, DungeonGenerator.currentFloor.seed);
            Assert.Equal(ItemMaster.Culture.Golem, DungeonManager.Instance.culture);
        }
    }
}
