/*
 * Tests of the crafting rules: a recipe unlocking on discovered ingredients and its crafter's
 * sign, a craft refused for want of gold, a recipe's total cost taking in its ingredient's recipe,
 * the witch's afternoon price, and the enchantment cap and a missing ore. Most tests start the
 * town, hire the crafter, talk to its stand and drive the opened panel with key presses; those
 * helpers come from the statically imported TestGame and TownTests. One test instead loads the
 * town from a folder holding its own recipes file.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.TestGame;
using static Game.Tests.TownTests;

namespace Game.Tests
{
    // The rules the blacksmith's and the witch's work rests on; their jobs are in TownTests.
    public class CraftingTests
    {
        [Fact]
        public void ARecipeUnlocksOnceTwoOfItsIngredientsAreDiscoveredAndTheSignShowsUntilItIsSeen()
        {
            PlayTown();
            var blacksmith = Hired<BlackSmithInteractive>(VillageManager.Instance.Blacksmith);
            Recipe vest = RecipeManager.Instance.GetRecipe("Cloth Vest");
            Assert.False(vest.IsUnlocked());
            Assert.False(blacksmith.gameObjectWarningSignal.activeSelf);

            CultureManager.Instance.DiscoverItem(ItemDatabase.GetItemByName("Vine Fibre"));
            Assert.False(vest.IsUnlocked());
            // Vine Fibre alone left the vest locked; this second discovery unlocks it, so two
            // discovered ingredients are needed, not one.
            CultureManager.Instance.DiscoverItem(ItemDatabase.GetItemByName("Slime Jelly"));
            Assert.True(vest.IsUnlocked());
            // The sign is brought up to date as the day's time changes.
            TimeManagerV2.Instance.ChangeToAfternoon();
            // No check of the sign is made between the unlock and the time change; the change is
            // what brings the sign up here.
            Assert.True(blacksmith.gameObjectWarningSignal.activeSelf);

            // The panel opens on the armour, the vest first: looking at it is seeing it.
            Talk(blacksmith.stand);
            var panel = Opened<BlacksmithPanel>();
            Assert.Same(vest, panel.selectedRecipe);
            Assert.True(vest.IsSeen());
            // The tab's one recipe stands in the grid, after the slot kept for a common item.
            Assert.Same(ItemDatabase.GetSprite(vest.GetCraftedItem()), panel.itemSelector.slots[1].imageItem.overrideSprite);
            // L leaves the panel; with the vest seen, the sign stays down afterwards.
            Press(KeyCode.L, 30);
            Assert.False(blacksmith.gameObjectWarningSignal.activeSelf);
        }

        [Fact]
        public void WithoutTheGoldTheBlacksmithOnlySaysSoAndTakesNothing()
        {
            PlayTown();
            var blacksmith = Hired<BlackSmithInteractive>(VillageManager.Instance.Blacksmith);
            ItemStack sword = ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1);
            // This sword is checked after the refusal: a craft that fails must leave the equipped
            // weapon in place.
            Bag.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            Give("Iron Ore", 3);
            Give("Golem Shard", 1);
            // The ingredients suffice, as asserted below, so the refusal can only come from the
            // gold falling short.
            HeroMerchant.Instance.addGold(769);

            Talk(blacksmith.stand);
            var panel = Opened<BlacksmithPanel>();
            Press(KeyCode.C);
            Press(KeyCode.J, 20);
            // The confirmation is up but takes no answer: it is a message, not a yes-or-no
            // question.
            Assert.True(Confirmation(panel).IsActive());
            Assert.False(Confirmation(panel).IsWaitingForUserInput());
            Assert.True(panel.selectedRecipe.hasEnoughIngredients());
            // This press dismisses the message; gold, sword and ore are then all found as they
            // were.
            Press(KeyCode.J, 60);

            Assert.False(Confirmation(panel).IsActive());
            Assert.Equal(769, Gold);
            Assert.Same(sword, Bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1));
            Assert.Equal(3, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
        }

        // The recipes' file may list a recipe before the one that makes its ingredient: the sword forged from the
        // training sword still counts what that sword's own recipe costs.
        [Fact]
        public void ARecipeCountsTheCostOfItsIngredientsRecipeListedAfterIt()
        {
            // A game folder of its own, whose recipes file lists the Iron Sword before the
            // Training Sword, the recipe that makes its ingredient.
            string folder = NewFolder();
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "game_Data", "Resources"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "game_Data", "Resources", "recipes.json"),
                @"{""blacksmithRecipes"": [{""collectionName"": ""Short Swords"", ""recipes"": [
                {""ingredients"": [{""itemName"": ""Training Sword"", ""quantity"": 1}, {""itemName"": ""Iron Ore"", ""quantity"": 3}],
                 ""labourCostGold"": 200, ""unlockedAtStart"": true, ""craftedItemName"": ""Iron Sword"", ""craftedItemNameKey"": ""IRON_SWORD""},
                {""ingredients"": [{""itemName"": ""Iron Ore"", ""quantity"": 1}],
                 ""labourCostGold"": 50, ""unlockedAtStart"": true, ""craftedItemName"": ""Training Sword"", ""craftedItemNameKey"": ""TRAINING_SWORD""}]}],
                ""witchRecipes"": [], ""enchantmentRecipes"": []}");
            PlayTown(0, folder);
            int ore = ItemDatabase.GetItemByName("Iron Ore").goldValue;
            // The Training Sword costs its labour plus one ore; if an ore were worth 10, that is
            // 50 + 10 = 60.
            Assert.Equal(50 + ore, RecipeManager.Instance.GetRecipe("Training Sword").GetTotalCost());
            // The Iron Sword adds its labour, the Training Sword's whole cost and three ores; with
            // an ore at 10, that is 200 + 60 + 30 = 290, which holds only if the later-listed
            // recipe is counted.
            Assert.Equal(200 + 50 + ore + 3 * ore, RecipeManager.Instance.GetRecipe("Iron Sword").GetTotalCost());
        }

        [Fact]
        public void TheWitchsPotionsCostHalfAgainInTheAfternoon()
        {
            PlayTown();
            var witch = Hired<WitchInteractive>(VillageManager.Instance.Witch);
            TimeManagerV2.Instance.ChangeToAfternoon();
            Give("Slime Jelly", 2);
            Give("Amber Resin", 1);
            HeroMerchant.Instance.addGold(1000);

            Talk(witch.stand);
            // The first option opens the WitchPanel, whose potions part is read below.
            ChooseOption(1);
            var panel = Opened<WitchPanel>();
            // The base price of 600 is raised by half in the afternoon: 600 × 1.5 = 900, cast to
            // int and shown with thousands separators as "900".
            Assert.Equal(((int)(600 * 1.5f)).ToString("N0"), panel.panelWitchPotions.buyDetailsPanel.textCost.text);
            Press(KeyCode.J);
            AcceptConfirmation(panel.panelWitchPotions);
            EngineLoop.Run(60);

            // The 900 shown is exactly what is taken, leaving 100 of the 1000.
            Assert.Equal(1000 - 900, Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("HP Potion II")));
        }

        [Fact]
        public void ASwordEnchantedToTheCapIsNoLongerOfferedAndEnchantingWithoutOreTakesNothing()
        {
            PlayTown();
            var witch = Hired<WitchInteractive>(VillageManager.Instance.Witch);
            ItemStack capped = ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1);
            EnchantmentRecipe enchantment = RecipeManager.Instance.GetEnchantment("Training Sword");
            // Four enchantments must reach the cap read from the constants; the assertion below
            // fails if that cap and this count drift apart.
            for (int i = 0; i < 4; i++)
                capped.Equipment.EnchantWith(enchantment);
            Assert.Equal(Constants.GetInt("maxWeaponEnchantmentLevel"), capped.Equipment.enchantmentLevel);
            Bag.SetEquippedItemByType(capped, HeroMerchantInventory.EquipmentSlot.Weapon1);
            ItemStack sword = ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1);
            Bag.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon2);
            // A single ore, with gold enough, makes the ore the only thing lacking.
            Give("Iron Ore", 1);
            HeroMerchant.Instance.addGold(500);

            Talk(witch.stand);
            ChooseOption(2);
            var panel = Opened<WitchPanel>();
            Press(KeyCode.C);
            var selector = panel.panelWitchEnchantments.itemSelector;
            // The capped sword in the first weapon slot is left out, so the uncapped one takes the
            // first slot and the second stays empty.
            Assert.Same(sword.master, selector.slots[0].item);
            Assert.Null(selector.slots[1].item);
            // One ore of the two asked for: a message, no enchantment.
            Press(KeyCode.J, 20);
            // No question is put, and the level, the gold and the ore are all found unchanged.
            Assert.False(Confirmation(panel.panelWitchEnchantments).IsWaitingForUserInput());
            Assert.Equal(0, sword.Equipment.enchantmentLevel);
            Assert.Equal(500, Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
        }
    }
}
