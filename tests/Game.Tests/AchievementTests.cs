/*
 * Checks that the game's achievement tracking reaches the platform's user stats. It covers four
 * cases: the notebook achievement unlocking when the last dungeon item is discovered, enemy kills
 * counted both per culture and overall across a save and a new start, one shared stat unlocking
 * two achievements, and the hero's deaths being saved into the slot. Each test starts a game
 * through TestGame and writes through Platform.Achievements or through gameplay. It reads the
 * platform back through the two helpers below, which query SteamUserStats directly, and reads the
 * game's own copy of a stat through Platform.Achievements.GetStatValue.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaLin.Platforms;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        /// <summary>
        /// An achievement counts as unlocked only when the query succeeds and its flag is set, so a
        /// failed query reads as locked.
        /// </summary>
        static bool Unlocked(string id)
        {
            bool achieved;
            return SteamUserStats.GetAchievement(id, out achieved) && achieved;
        }

        /// <summary>
        /// The call's success result is ignored, so a failed query returns whatever the call left
        /// in value.
        /// </summary>
        static float Stat(string id)
        {
            float value;
            SteamUserStats.GetStat(id, out value);
            return value;
        }

        [Fact]
        public void PickingUpTheLastUnknownItemOfTheDungeonsCompletesTheNotebookAchievementOnThePlatform()
        {
            TestGame.PlayTown();
            // Takes the items of the cultures from Golem to Tech in enum order, leaving out
            // generated items and auto-consumable items.
            List<ItemMaster> dungeonItems = ItemDatabase.GetItems(x => x.culture >= ItemMaster.Culture.Golem && x.culture <= ItemMaster.Culture.Tech
                && !ItemDatabase.IsGenerated(x) && !(x is AutoConsumableItemMaster));
            // There must be more than one item so that the loop can show the achievement still
            // locked before the last pickup.
            Assert.True(dungeonItems.Count > 1);

            // Each item the hero picks up is written in the notebook.
            foreach (ItemMaster item in dungeonItems)
            {
                // This is checked before every pickup, so only the final add can be the one that
                // unlocks it.
                Assert.False(Unlocked("COMPLETE_NOTEBOOK"));
                Assert.True(HeroMerchant.Instance.heroMerchantInventory.TryAddItem(ItemStack.Create(item, 1)));
                Assert.True(CultureManager.Instance.IsItemDiscovered(item));
            }

            Assert.True(Unlocked("COMPLETE_NOTEBOOK"));
            // The unlock is stored with the platform's stats on a later frame.
            EngineLoop.Run(3);
            // Searches the platform's achievement names, indexes 0 to count minus 1, for the
            // unlocked one.
            Assert.Contains(Enumerable.Range(0, (int)SteamUserStats.GetNumAchievements()), i => SteamUserStats.GetAchievementName((uint)i) == "COMPLETE_NOTEBOOK");
        }

        [Fact]
        public void EnemiesKilledInADungeonCountOnThePlatformsStatsAndTheThousandthGolemUnlocksItsAchievementBothKeptForANewStart()
        {
            string folder = TestGame.PlayTown();
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            DungeonManager manager = TestGame.WaitForFloor();
            // Picks a door into a Golem room that is not the healing room.
            DungeonDoor door = manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom
                && d.destinationRoom.roomInfo.culture == ItemMaster.Culture.Golem);
            DungeonRoom room = door.destinationRoom;
            door.OnPlayerEnter(HeroMerchant.Instance.gameObject);
            // Waits for at least two enemies, because two are killed below.
            TestGame.RunUntil(() => room.roomEnemies.Count > 1, 120, "the enemies");

            // The hero has beaten 998 golems in earlier games.
            Platform.Achievements.SetStatValue("GOLEM_ENEMIES_KILLED_NUM", 998f);
            // The total kill count before this test, used as the baseline for every later check.
            float killed = Stat("ENEMIES_KILLED");
            List<Enemy> enemies = new List<Enemy>(room.roomEnemies);
            // Setting health to zero is enough for the kill to be counted at once, since the stats
            // are read on the next line without running a frame.
            enemies[0].enemyStats.CurrentHealth = 0;
            Assert.Equal(killed + 1, Stat("ENEMIES_KILLED"));
            // 998 plus one kill gives 999, still below the 1000 target.
            Assert.Equal(999f, Stat("GOLEM_ENEMIES_KILLED_NUM"));
            Assert.False(Unlocked("KILL_GOLEM_ENEMIES_TIMES"));

            enemies[1].enemyStats.CurrentHealth = 0;
            Assert.Equal(1000f, Stat("GOLEM_ENEMIES_KILLED_NUM"));
            Assert.True(Unlocked("KILL_GOLEM_ENEMIES_TIMES"));
            // The overall kill achievement stays locked at this count.
            Assert.False(Unlocked("KILL_A_LOT_OF_ENEMIES"));

            // Kept with the slot (the Golem's count is the slot's own, the enemies killed count for every slot), they
            // are counted on after a new start on the same data: the next kill stores the sum on the platform.
            GameManager.Instance.SaveAll();
            // Starts again from the same folder and the same slot, reloading the saved values.
            TestGame.PlayTown(folder: folder);
            Assert.Equal(killed + 2, Platform.Achievements.GetStatValue("ENEMIES_KILLED"));
            Assert.Equal(1000f, Platform.Achievements.GetStatValue("GOLEM_ENEMIES_KILLED_NUM"));
            Assert.True(Unlocked("KILL_GOLEM_ENEMIES_TIMES"));
            // Adds one to the saved total, killed+2, so the platform holds killed+3.
            Platform.Achievements.AddToStatValue("ENEMIES_KILLED", 1);
            Assert.Equal(killed + 3, Stat("ENEMIES_KILLED"));

            // Another slot, a new game: the Golem's count starts again, the enemies killed go on.
            TestGame.PlayTown(1, folder);
            // No save follows that add, so the new slot sees killed+2 and a Golem count reset to
            // 0.
            Assert.Equal(0f, Platform.Achievements.GetStatValue("GOLEM_ENEMIES_KILLED_NUM"));
            Assert.Equal(killed + 2, Platform.Achievements.GetStatValue("ENEMIES_KILLED"));
        }

        [Fact]
        public void AStatSharedByTwoAchievementsUnlocksEachAtItsOwnTarget()
        {
            TestGame.PlayTown();
            // A tree's coins, as TreeBehaviour counts them.
            Platform.Achievements.AddToStatValue("MONEY_TREE_NUM", 1);
            Assert.True(Unlocked("MONEY_TREE_ONCE"));
            Assert.False(Unlocked("MONEY_TREE_TIMES"));

            // 1 + 98 = 99 leaves MONEY_TREE_TIMES one short; the next add reaches 100.
            Platform.Achievements.AddToStatValue("MONEY_TREE_NUM", 98);
            Assert.False(Unlocked("MONEY_TREE_TIMES"));
            Platform.Achievements.AddToStatValue("MONEY_TREE_NUM", 1);
            Assert.True(Unlocked("MONEY_TREE_TIMES"));
            Assert.Equal(100f, Platform.Achievements.GetStatValue("MONEY_TREE_NUM"));
            Assert.Equal(100f, Stat("MONEY_TREE_NUM"));
        }

        [Fact]
        public void TheHerosDeathsAreCountedIntoTheSlotAndDyingWithAFullBagUnlocksItsAchievement()
        {
            TestGame.PlayTown();
            HeroMerchant hero = HeroMerchant.Instance;
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            // Fills every bag slot with a full stack of ore, so the bag is full when he dies.
            for (int i = 0; i < hero.heroMerchantInventory.slots.Length; i++)
            {
                Assert.True(hero.heroMerchantInventory.TryAddItem(ItemStack.Create(ore, ore.maxStack)));
            }
            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 0);
            TestGame.WaitForFloor();

            // A blow that takes his last health; the death animation's end event tells the game he is dead.
            hero.heroMerchantStats.currentHealth.Value = 0f;
            Assert.True(hero.heroMerchantStats.isDead);
            // The death animation's end event, called by hand as the animator would.
            hero.OnWillDeathAnimationEnded();

            Assert.Equal(1, HeroStatistics.Instance.totalWillDeaths);
            Assert.True(Unlocked("DEATH_INVENTORY_FULL"));
            // The slot only holds the death count once it is serialized.
            GameManager.Instance.SerializeGameSlot();
            Assert.Equal(1, GameManager.Instance.currentGameSlot.achievements.willDeaths);
        }
    }
}
