using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class NotebookTests
    {
        // The hero's inventory (I), then the right trigger (E) pages right through the book to the section asked for.
        internal static T OpenSection<T>() where T : SideInventoryPanelContainer
        {
            TestGame.Press(KeyCode.I, 2);
            for (int i = 0; i < 4 && !(GUIManager.Instance.currentInventory is T); i++)
            {
                Input.PressKey(KeyCode.E);
                EngineLoop.Run(2);
            }
            return Assert.IsType<T>(GUIManager.Instance.currentInventory);
        }

        [Fact]
        public void TheRightTriggerOnAnItemOfTheBagOpensTheNotebookOnThatItemsPage()
        {
            TestGame.PlayTown();
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            Assert.True(HeroMerchant.Instance.heroMerchantInventory.TryAddItem(ItemStack.Create(ore, 2)));

            NotebookPanel notebook = OpenSection<NotebookPanel>();

            // The Golem tab, dearest first: only the item the hero has found is named.
            Assert.Equal(ItemMaster.Culture.Golem, notebook.culture);
            Assert.Equal(new[] { "Golem Core", "Crystalized Energy", "Golem Shard", "Iron Ore" },
                notebook.notebookSlots.GetRange(0, 4).ConvertAll(s => s.item.name).ToArray());
            NotebookSlotGUI oreSlot = notebook.notebookSlots[3];
            Assert.Equal(ore.displayName, oreSlot.textQuantity.text);
            Assert.Equal("???", notebook.notebookSlots[0].textQuantity.text);
            Assert.Equal("1/1", notebook.labelPage.text);
            // The item is selected and described; looking at it marks it as seen.
            Assert.Equal(oreSlot.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(ore.displayDescription, notebook.labelDescription.text);
            Assert.Equal("????", notebook.textLastCheap.text);
            Assert.False(oreSlot.imageExclamation.enabled);
            Assert.True(CultureManager.Instance.IsSeen(oreSlot.item));
            Assert.True(GameManager.Instance.isGamePaused);

            // The right bumper turns to the next culture's tab, where nothing has been found yet.
            TestGame.Press(KeyCode.C);
            Assert.Equal(ItemMaster.Culture.Forest, notebook.culture);
            Assert.Equal("Amber Resin", notebook.notebookSlots[0].item.name);
            Assert.Equal("???", notebook.notebookSlots[0].textQuantity.text);
            Assert.Null(notebook.notebookSlots[2].item);

            // B on the notebook opened from the bag pages back to the bag.
            TestGame.Press(KeyCode.L);
            Assert.IsType<HeroInventoryPanel>(GUIManager.Instance.currentInventory);
            Assert.False(notebook.IsActive());
        }

        [Fact]
        public void TheWishlistShowsWhatAWishedRecipeAsksForAndXTakesItOff()
        {
            TestGame.PlayTown();
            // The blacksmith's X on a recipe puts it on the wishlist.
            HeroMerchant.Instance.wishlistManager.AddRecipe(RecipeManager.Instance.GetRecipe("Iron Sword"));

            WishlistPanel wishlist = OpenSection<WishlistPanel>();

            Assert.Equal("Iron Sword", wishlist.wishlistSlots[0].item.name);
            Assert.Null(wishlist.wishlistSlots[1].item);
            Assert.Equal("1/1", wishlist.labelPage.text);
            Assert.Equal(new[] { true, true, true, false }, wishlist.ingredientDetails.ConvertAll(d => d.gameObjectIngredient.activeSelf).ToArray());
            Assert.Equal("3", wishlist.ingredientDetails[1].textRequired.text);
            Assert.Equal("0", wishlist.ingredientDetails[1].textOwned.text);
            Assert.Equal(wishlist.spriteCross, wishlist.ingredientDetails[1].imageStatus.overrideSprite);

            TestGame.Press(KeyCode.K);
            Assert.Equal(0, HeroMerchant.Instance.wishlistManager.Count);
            Assert.Null(wishlist.wishlistSlots[0].item);
            Assert.False(wishlist.ingredientDetails[0].gameObjectIngredient.activeSelf);
        }
    }
}
