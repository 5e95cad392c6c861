using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DungeonTests
    {
        // As the start's --slot N: the hero in the town.
        static void PlayInTown()
        {
            global::Start.Program.Setup(TestGame.Start(), 1);
            TestGame.RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded()
                && GameManager.Instance.NotLoadingScene, 900, "the town");
        }

        // The loading panel closes once the floor stands and puts the hero in its first room.
        static DungeonManager WaitForFloor()
        {
            TestGame.RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene
                && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf, 900, "the dungeon");
            // The GUI lets the closed panel go on its next frame.
            EngineLoop.Run(2);
            return DungeonManager.Instance;
        }

        // The town's dungeon gate: the hero goes down into the dungeon of that culture.
        static DungeonManager EnterDungeon(ItemMaster.Culture culture, int seed)
        {
            PlayInTown();
            Random.InitState(seed);
            WorldDungeonDoor.OnDungeonPortalActivate(culture, false);
            return WaitForFloor();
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
            manager = WaitForFloor();

            Assert.Equal(1, manager.level);
            Assert.Equal(ItemMaster.Culture.Tech, manager.culture);
            Assert.Equal(9, manager.dungeonRooms.Count);
        }

        [Fact]
        public void TheLastFloorsBossRoomRewardsTheBossDeath()
        {
            PlayInTown();
            HeroMerchant hero = HeroMerchant.Instance;
            hero.heroMerchantInventory.SetEquippedItemByType(ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1), HeroMerchantInventory.EquipmentSlot.Weapon1);
            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 2);
            DungeonManager manager = WaitForFloor();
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
    }
}
