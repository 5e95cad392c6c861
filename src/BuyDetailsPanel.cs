/*
 * Fills a shop details panel with either a recipe (crafted item, cost and required ingredients) or
 * a plain item offer with a gold price. Both entry points first call ResetDetails, which blanks
 * the texts and hides every ingredient slot. Fields left unfilled after an early return therefore
 * show the reset values. Owned counts come from GetIngredientCount, which sums the item across the
 * merchant's bag, equipment, shop chests and bed chest.
 */
using System.Collections.Generic;
using EvsaLin;
using UnityEngine;
using UnityEngine.UI;

public class BuyDetailsPanel : MonoBehaviour
{
	[Header("References")]
	public Text textName;

	public Image itemImage;

	public Text textOwned;

	public Text textDescription;

	public Text textCost;

	public List<RequiredIngredientSlotGUI> ingredientSlots;

	public RichTextColorTable colorTable;

	public Sprite spriteIngredientNotOwned;

	public Sprite spriteIngredientOwned;

	/// <summary>
	/// Returns right after the reset when the recipe or its crafted item is null, leaving an empty
	/// panel with cost "-" and owned "0".
	/// </summary>
	public void DetailRecipe(Recipe recipe, float priceMod = 1f)
	{
		ResetDetails();
		if (recipe == null)
		{
			return;
		}
		ItemMaster craftedItem = recipe.GetCraftedItem();
		if (craftedItem == null)
		{
			return;
		}
		textName.text = craftedItem.displayName;
		itemImage.overrideSprite = ItemDatabase.GetSprite(craftedItem);
		textOwned.text = GetIngredientCount(craftedItem).ToString("N0");
		textDescription.text = colorTable.CheckTable(craftedItem.displayDescription);
		// The scaled cost is truncated toward zero: a total of 101 with priceMod 0.5 gives 50.5,
		// shown as 50.
		textCost.text = ((int)(recipe.GetTotalCost() * priceMod)).ToString("N0");
		List<RecipeIngredient> ingredients = recipe.ingredients;
		for (int i = 0; i < ingredientSlots.Count; i++)
		{
			RequiredIngredientSlotGUI requiredIngredientSlotGUI = ingredientSlots[i];
			// Slots beyond the recipe's ingredient count stay hidden from the reset, and
			// ingredients beyond the slot count are not shown at all.
			if (i >= ingredients.Count)
			{
				continue;
			}
			requiredIngredientSlotGUI.gameObject.SetActive(value: true);
			bool flag = CultureManager.Instance.IsItemDiscovered(ingredients[i].GetRequiredItem());
			requiredIngredientSlotGUI.ingredient = ingredients[i];
			requiredIngredientSlotGUI.discovered = flag;
			// Undiscovered ingredients are drawn with a black tint at 0.2 alpha; discovered ones
			// are drawn in full white.
			Color color = ((!flag) ? Color.black : Color.white);
			color.a = ((!flag) ? 0.2f : 1f);
			requiredIngredientSlotGUI.RequiredItemImage.color = color;
			Sprite spriteByItemName = ItemDatabase.GetSpriteByItemName(ingredients[i].GetRequiredItem().worldSpriteName);
			requiredIngredientSlotGUI.RequiredItemImage.sprite = spriteByItemName;
			requiredIngredientSlotGUI.RequiredQuantity.text = ingredients[i].quantity.ToString("N0");
			int ingredientCount = ingredients[i].GetIngredientCount();
			requiredIngredientSlotGUI.OwnQuantity.text = ingredientCount.ToString("N0");
			// The owned check passes when the held count meets the requirement: needing 3 and
			// holding 3 counts as owned.
			if (ingredientCount >= ingredients[i].quantity)
			{
				requiredIngredientSlotGUI.CheckRequired.sprite = spriteIngredientOwned;
				requiredIngredientSlotGUI.CheckRequired.enabled = true;
			}
			else
			{
				requiredIngredientSlotGUI.CheckRequired.sprite = spriteIngredientNotOwned;
				requiredIngredientSlotGUI.CheckRequired.enabled = true;
			}
		}
	}

	public void DetailItemOffer(ItemMaster item, int gold)
	{
		ResetDetails();
		if (item != null)
		{
			textName.text = item.displayName;
			Sprite overrideSprite = (itemImage.overrideSprite = ItemDatabase.GetSpriteByItemName(item.worldSpriteName));
			textOwned.text = GetIngredientCount(item).ToString("N0");
			textDescription.text = colorTable.CheckTable(item.displayDescription);
		}
		// The price is shown even when item is null.
		textCost.text = gold.ToString("N0");
	}

	private void ResetDetails()
	{
		textName.text = string.Empty;
		itemImage.overrideSprite = null;
		textCost.text = "-";
		textOwned.text = "0";
		textDescription.text = string.Empty;
		for (int i = 0; i < ingredientSlots.Count; i++)
		{
			RequiredIngredientSlotGUI requiredIngredientSlotGUI = ingredientSlots[i];
			requiredIngredientSlotGUI.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Decorative items count as 1 if their name has been discovered and 0 otherwise, regardless of
	/// how many are held. Any other item sums bag, equipment, every shop chest and the bed chest if
	/// present: 2 in the bag and 5 in one chest give 7.
	/// </summary>
	public int GetIngredientCount(ItemMaster item)
	{
		if (item is DecorativeItemMaster)
		{
			return GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains((item as DecorativeItemMaster).name) ? 1 : 0;
		}
		int num = 0;
		num += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(item);
		num += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(item);
		for (int i = 0; i < ShopManager.Instance.references.shopChests.Count; i++)
		{
			Chest chest = ShopManager.Instance.references.shopChests[i];
			for (int j = 0; j < chest.ChestContent.Count; j++)
			{
				ItemStack itemStack = chest.ChestContent[j];
				// Empty stack entries are skipped, and a stack matches only when its master is the
				// very same object as item.
				if ((bool)itemStack && (object)itemStack.master == (object)item)
				{
					num += itemStack.Quantity;
				}
			}
		}
		if ((bool)ShopManager.Instance.bedChest)
		{
			Chest bedChest = ShopManager.Instance.bedChest;
			for (int k = 0; k < bedChest.ChestContent.Count; k++)
			{
				ItemStack itemStack2 = bedChest.ChestContent[k];
				if ((bool)itemStack2 && (object)itemStack2.master == (object)item)
				{
					num += itemStack2.Quantity;
				}
			}
		}
		return num;
	}
}
