/*
 * Covers cloning items in the database, pricing an item from its recipe, and the price and
 * popularity memory kept per item across a day's close and a save. Each test starts the town on a
 * new data folder from TestGame.NewFolder, so state saved elsewhere does not carry in. The last
 * test reuses its own folder after SaveAll to see what was written.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Builds a stack with a set unit selling price, which is the price
        /// RegisterItemPricePerOpinion records.
        /// </summary>
        static ItemStack Priced(ItemMaster item, int quantity, int price)
        {
            ItemStack stack = ItemStack.Create(item, quantity);
            stack.unitSellingPrice = price;
            return stack;
        }

        [Fact]
        public void AClonedItemCopiesOnlyItsLookAndStackAndATakenNameStillFindsTheFirst()
        {
            TestGame.PlayTown(0, TestGame.NewFolder());
            ItemMaster sword = ItemDatabase.GetItemByName("Iron Sword");
            int count = ItemDatabase.GetItems().Count;

            ItemMaster copy = ItemDatabase.CloneItem("Sword Notes", "SWORD_NOTES", sword);
            // The clone is exactly an ItemMaster; it takes the look, description key and max
            // stack, while its gold value is 0.
            Assert.Equal(typeof(ItemMaster), copy.GetType());
            Assert.Equal(sword.worldSpriteName, copy.worldSpriteName);
            Assert.Equal(sword.descriptionKey, copy.descriptionKey);
            Assert.Equal(sword.maxStack, copy.maxStack);
            Assert.Equal(0, copy.goldValue);
            Assert.Same(copy, ItemDatabase.GetItemByName("Sword Notes"));
            Assert.True(ItemDatabase.IsGenerated(copy));
            Assert.False(ItemDatabase.IsGenerated(sword));

            // A clone under a name already taken is added, but lookups keep finding the first item.
            ItemMaster again = ItemDatabase.CloneItem("Iron Sword", "IRON_SWORD", ItemDatabase.GetItemByName("Coin"));
            Assert.NotNull(again);
            Assert.Same(sword, ItemDatabase.GetItemByName("Iron Sword"));
            // Both clones were added, the one under the taken name too, so the count rises by 2.
            Assert.Equal(count + 2, ItemDatabase.GetItems().Count);
            Assert.Null(ItemDatabase.CloneItem("Nothing", "NOTHING", null));
        }

        [Fact]
        public void ACraftedItemIsWorthItsRecipesCostOnceDiscovered()
        {
            TestGame.PlayTown(0, TestGame.NewFolder());
            ItemMaster sword = ItemDatabase.GetItemByName("Iron Sword");
            // Before the item is discovered, its price is just its gold value.
            Assert.Equal(sword.goldValue, ItemPriceManager.Instance.GetCorrectPrice(sword));

            CultureManager.Instance.DiscoverItem(sword);
            // The recipe: 200 of labour, a Training Sword (150), three Iron Ore (40 each) and a Golem Shard (300).
            Assert.Equal(200 + 150 + 3 * 40 + 300, ItemPriceManager.Instance.GetCorrectPrice(sword));
            // An item with no recipe is worth its gold value.
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            CultureManager.Instance.DiscoverItem(ore);
            Assert.Equal(ore.goldValue, ItemPriceManager.Instance.GetCorrectPrice(ore));
        }

        [Fact]
        public void SalesRememberTheirPricesAndClosingTheShopMovesPopularityBySalesUntilTheSlotIsSaved()
        {
            string data = TestGame.NewFolder();
            TestGame.PlayTown(0, data);
            ItemPriceManager prices = ItemPriceManager.Instance;
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore"), jelly = ItemDatabase.GetItemByName("Slime Jelly"), shard = ItemDatabase.GetItemByName("Golem Shard");
            // Nothing is recorded for an item not discovered yet.
            prices.RegisterItemPricePerOpinion(Priced(shard, 1, 999), ItemPriceValoration.Cheap);
            // The shard is undiscovered, so its last price stays 0 and its popularity stays None.
            Assert.Equal(0, prices.GetLastPrice(shard, ItemPriceValoration.Cheap));
            Assert.Equal(ItemPriceInfo.Popularity.None, prices.GetPopularity(shard));

            CultureManager.Instance.DiscoverItem(ore);
            CultureManager.Instance.DiscoverItem(jelly);
            // A price bought at is remembered at its highest; a price refused, at its lowest.
            prices.RegisterItemPricePerOpinion(Priced(ore, 4, 50), ItemPriceValoration.Cheap);
            prices.RegisterItemPricePerOpinion(Priced(ore, 3, 45), ItemPriceValoration.Cheap);
            prices.RegisterItemPricePerOpinion(Priced(ore, 1, 120), ItemPriceValoration.TooExpensive);
            prices.RegisterItemPricePerOpinion(Priced(ore, 1, 90), ItemPriceValoration.TooExpensive);
            prices.RegisterItemPricePerOpinion(Priced(jelly, 1, 30), ItemPriceValoration.Cheap);
            // Cheap registrations at 50 and 45 keep 50; too-expensive ones at 120 and 90 keep 90.
            Assert.Equal(50, prices.GetLastPrice(ore, ItemPriceValoration.Cheap));
            Assert.Equal(90, prices.GetLastPrice(ore, ItemPriceValoration.TooExpensive));
            // Units from every registration count, refused ones included: 4 + 3 + 1 + 1 = 9.
            Assert.Equal(9, prices.GetTimesSold(ore));
            Assert.Equal(ItemPriceInfo.Popularity.Neutral, prices.GetPopularity(ore));

            // The day's close: above numberOfUnitSalesToDropPopularity (5) units sold the item falls out of fashion;
            // below it, it gains.
            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            // The shop is opened and then closed, which runs the day's close that moves
            // popularity.
            ShopManager.Instance.CloseShop();
            // Ore, with 9 units sold, drops to Low; jelly, with 1, becomes Popular; the
            // undiscovered shard stays None.
            Assert.Equal(ItemPriceInfo.Popularity.Low, prices.GetPopularity(ore));
            Assert.Equal(ItemPriceInfo.Popularity.Popular, prices.GetPopularity(jelly));
            Assert.Equal(ItemPriceInfo.Popularity.None, prices.GetPopularity(shard));

            GameManager.Instance.SaveAll();
            // The town is restarted on the same folder, so the last price and the popularity seen
            // after it come from the save.
            TestGame.PlayTown(0, data);
            Assert.Equal(90, ItemPriceManager.Instance.GetLastPrice(ore, ItemPriceValoration.TooExpensive));
            Assert.Equal(ItemPriceInfo.Popularity.Popular, ItemPriceManager.Instance.GetPopularity(jelly));
        }
    }
}
