/*
 * Drives the whole game through TestGame and EngineLoop from the outside. The tests cover start-up
 * to the main menu, playing a slot in town, saving and reloading it, a dungeon round trip, a
 * damaged slot file, and pause and timed speed changes. Some tests get a fresh data folder from
 * TestGame.NewFolder and hand it to PlayTown; the rest take the folder that TestGame.Start
 * returns. The tests tell whether the game wrote a slot by looking for its JSON file in that
 * folder.
 */
using System.IO;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Builds the save path of one slot in a data folder, so slot 3 gives
        /// data/steam_remote/slot3.json.
        /// </summary>
        static string SlotPath(string data, int slot)
        {
            return Path.Combine(data, "steam_remote", "slot" + slot + ".json");
        }

        [Fact]
        public void StartUpGoesFromTheSplashThroughTheManagersToTheMainMenu()
        {
            TestGame.Start();
            TestGame.RunToMainMenu();

            Assert.True(SceneManager.GetSceneByName("Managers").isLoaded);
            Assert.True(Platform.IsControllerInitialized);
            Assert.NotNull(Object.FindObjectOfType<MainMenuLogoSequence>());
            Assert.NotNull(Object.FindObjectOfType<MainMenuCloud>().moveTween);
            Assert.NotNull(GUIManager.Instance);
            // At the main menu no slot is being played, so there is no hero singleton yet.
            Assert.Null(HeroMerchant.Instance);
        }

        [Fact]
        public void ANewSlotIsPlayedInTheTownWithTheHeroInShopMode()
        {
            string data = TestGame.NewFolder();
            TestGame.PlayTown(3, data);

            Assert.Equal(GameManager.TownScene, TestGame.ActiveScene);
            Assert.False(SceneManager.GetSceneByName(GameManager.MainMenuScene).isLoaded);
            Assert.Equal(3, GameManager.Instance.currentGameSlot.slotIndex);
            Assert.True(GameManager.Instance.isTownLoadedFromMainmenu);
            Assert.False(GameManager.Instance.IsWillInDungeon());
            Assert.Equal(HeroMerchant.HeroMerchantMode.ShopMode, HeroMerchant.Instance.currentMode);
            Assert.Equal(Constants.GetInt("kInitGold"), (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value);
            Assert.Equal(DayTime.Morning, TimeManagerV2.Instance.CurrrentDayTime);
            // Entering the town from the menu does not write the slot; the file appears only after
            // SaveAll or a return from the dungeon, as the next tests show.
            Assert.False(File.Exists(SlotPath(data, 3)));
        }

        [Fact]
        public void ASavedSlotIsReadBackFromDiskWithItsGoldAndItems()
        {
            string data = TestGame.NewFolder();
            TestGame.PlayTown(1, data);
            HeroMerchant hero = HeroMerchant.Instance;
            // Adds the difference so the gold ends at exactly 1234 whatever the start; from 100 it
            // would add 1134.
            hero.addGold(1234 - (int)(float)hero.heroMerchantStats.gold.Value);
            // Picks an item that stacks above one so both units can share a single stack.
            ItemMaster master = ItemDatabase.GetItems(null).Find(x => x.maxStack > 1 && !ItemDatabase.IsGenerated(x));
            Assert.True(hero.heroMerchantInventory.TryAddItem(ItemStack.Create(master, 2)));

            GameManager.Instance.SaveAll();
            Assert.True(File.Exists(SlotPath(data, 1)));

            // The program started again on the same data folder.
            TestGame.PlayTown(1, data);
            hero = HeroMerchant.Instance;
            Assert.Equal(1234, (int)(float)hero.heroMerchantStats.gold.Value);
            ItemSaveInfo saved = GameManager.Instance.currentGameSlot.willInventory.Find(x => x.name == master.name);
            Assert.Equal(2, saved.quantity);
            var stacks = new System.Collections.Generic.List<ItemStack>();
            hero.heroMerchantInventory.GetAllItemsNonAlloc(ItemDatabase.GetItemByName(master.name), stacks);
            // Becomes -1 when the items came back split across several stacks or not at all, so
            // the check passes only for exactly one stack of 2.
            Assert.Equal(2, stacks.Count == 1 ? stacks[0].Quantity : -1);
        }

        [Fact]
        public void ComingBackFromTheDungeonWritesTheSlotAndLeavingForTheMenuDropsTheHero()
        {
            string data = TestGame.NewFolder();
            TestGame.PlayTown(2, data);
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            TestGame.RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene, 900, "the dungeon");
            // Leaving the town for the dungeon writes nothing yet.
            Assert.False(File.Exists(SlotPath(data, 2)));
            HeroMerchant.Instance.addGold(777);

            // The merchant pendant: back home with what he carries.
            HeroMerchant.Instance.LoadTownScene();
            Assert.False(GameManager.Instance.IsWillInDungeon());
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene, 900, "the town again");
            Assert.True(File.Exists(SlotPath(data, 2)));
            // Matches the raw JSON text, so it relies on the writer putting a space after the
            // colon; the expected value is the starting gold plus the 777 picked up in the
            // dungeon.
            Assert.Contains("\"willGold\": " + (Constants.GetInt("kInitGold") + 777), File.ReadAllText(SlotPath(data, 2)));
            Assert.False(GameManager.Instance.isTownLoadedFromMainmenu);

            GameManager.Instance.ReturnToMainMenu();
            TestGame.RunToMainMenu();
            Assert.Null(HeroMerchant.Instance);
            Assert.False(SceneManager.GetSceneByName(GameManager.TownScene).isLoaded);
        }

        [Fact]
        public void AnUnreadableSlotFileStartsANewGameInThatSlot()
        {
            string data = TestGame.Start();
            TestGame.RunToMainMenu();
            Directory.CreateDirectory(Path.GetDirectoryName(SlotPath(data, 5)));
            // The JSON stops after the daysPassed key, so the file cannot be parsed.
            File.WriteAllText(SlotPath(data, 5), "{ \"willGold\": 500, \"daysPassed\": ");

            GameManager.Instance.SelectGameSlot(5);

            GameSlot slot = GameManager.Instance.currentGameSlot;
            Assert.Equal(5, slot.slotIndex);
            // The 500 gold in the broken file is ignored; the slot starts with the initial gold
            // and zero days.
            Assert.Equal(Constants.GetInt("kInitGold"), slot.willGold);
            Assert.Equal(0, slot.daysPassed);
        }

        [Fact]
        public void PauseAndShortSpeedEffectsGiveTheGameSpeedBack()
        {
            TestGame.Start();
            TestGame.RunToMainMenu();
            GameManager manager = GameManager.Instance;
            // This is the base speed that unpausing and the end of a timed effect both go back to.
            manager.SetGameSpeed(0.8f);

            manager.PauseGame();
            Assert.Equal(0f, Time.timeScale);
            // No speed effect while paused.
            manager.SetGameSpeedForTime(0.1f, 0.2f);
            Assert.Equal(0f, Time.timeScale);
            manager.UnpauseGame();
            // The effect asked for while paused left no trace, and the base speed is back.
            Assert.Equal(0.8f, manager.GetCurrentGameSpeed());

            manager.SetGameSpeedForTime(0.1f, 0.5f);
            // One that does not override leaves the running effect alone.
            manager.SetGameSpeedForTime(0.5f, 2f, false);
            Assert.Equal(0.1f, Time.timeScale);
            // After 20 frames the 0.5-second effect at 0.1 is still running.
            EngineLoop.Run(20);
            Assert.Equal(0.1f, Time.timeScale);
            EngineLoop.Run(20);
            // After 40 frames in all, that effect has ended. The speed returns to the base 0.8,
            // not to the 0.5 of the effect that did not override.
            Assert.Equal(0.8f, Time.timeScale);
        }
    }
}
