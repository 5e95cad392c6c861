/*
 * Holds the data for one enchantment: its ingredients, a labour cost and a set of stat changes.
 * Init resolves the ingredient items and the crafted item by name. CanCraft recomputes the cached
 * ingredient and gold flags and the list of lacking ingredients. The getters return those cached
 * values, so they reflect the most recent CanCraft call.
 */
using UnityEngine;
using System.Collections.Generic;
using EvsaLin;

[System.Serializable]
public class EnchantmentRecipe
{
    public string itemName;

    public List<RecipeIngredient> ingredients;
    public int labourCost;

    public StatsModificator stats;

    private GameObject _craftedItemGO;
    private ItemMaster _craftedItem;

    private bool _seen;
    private bool _hasIngredients;
    private List<RecipeIngredient> lackingIngredients = new List<RecipeIngredient>();
    private bool _hasGold;

    public bool hasEnoughIngredients()
    {
        return _hasIngredients;
    }

    public List<RecipeIngredient> GetLackingIngredients()
    {
        return lackingIngredients;
    }

    public bool hasEnoughGold()
    {
        return _hasGold;
    }

    public GameObject GetCraftedItemGameObject()
    {
        return _craftedItemGO;
    }

    public ItemMaster GetCraftedItem()
    {
        return _craftedItem;
    }

    public void Init()
    {
        for (int i = 0; i < ingredients.Count; ++i)
        {
            ingredients[i].Init();
        }
        // The crafted item is looked up only once, so later Init calls keep the first result.
        if (_craftedItem == null)
        {
            _craftedItem = ItemDatabase.GetItemByName(itemName);
        }
    }

    /// <summary>
    /// Every ingredient is checked with no early exit, so the lacking list is complete. Example: if
    /// 3 are needed and 2 are owned, that ingredient is added and the ingredient flag becomes
    /// false.
    /// </summary>
    public bool CanCraft()
    {
        _hasIngredients = true;
        lackingIngredients.Clear();
        for (int i = 0; i < ingredients.Count; ++i)
        {
            int hasIngredient = ingredients[i].GetIngredientCount();
            if (hasIngredient < ingredients[i].quantity)
            {
                lackingIngredients.Add(ingredients[i]);
            }
            _hasIngredients &= hasIngredient >= ingredients[i].quantity;
        }

        // Gold is compared with the labour cost alone; ingredient value is not included.
        _hasGold = HeroMerchant.Instance.heroMerchantStats.gold.Value >= this.labourCost;
        return _hasIngredients && _hasGold;
    }

    public void MarkAsSeen()
    {
        _seen = true;
    }

    public bool IsSeen()
    {
        return _seen;
    }
}
