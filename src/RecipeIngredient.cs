/*
 * Names one required item and its quantity. Init resolves the item by name, and GetRequiredItem
 * returns that cached result. GetIngredientCount totals the owned copies across the hero's bag,
 * the hero's equipment and the shop chest; recipes compare this total with the quantity.
 */
using UnityEngine;

[System.Serializable]
public class RecipeIngredient
{
    public string itemName;
    public int quantity;

    private ItemMaster _requiredItem;

    public RecipeIngredient()
    {
		itemName = string.Empty;
		quantity = 0;
    }

    public RecipeIngredient(string name, int q)
    {
        itemName = name;
        quantity = q;
    }

    public ItemMaster GetRequiredItem()
    {
        return _requiredItem;
    }

    public void Init()
    {
        _requiredItem = ItemDatabase.GetItemByName(itemName);
    }

    /// <summary>
    /// Equipped copies and copies stored in the shop chest both count toward the total, not only
    /// the bag.
    /// </summary>
    public int GetIngredientCount()
    {
        int count = 0;
        count += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(_requiredItem);
        count += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(_requiredItem);
        count += ShopManager.Instance.GetChestItemCount(_requiredItem);
        return count;
    }
}
