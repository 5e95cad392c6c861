/*
 * Models a crafting recipe and a named group of recipes. Init resolves the items, resets unlock
 * progress, counts already discovered ingredients and subscribes to further discoveries. It also
 * computes the total cost from labour plus ingredient cost, using a sub-recipe's total when an
 * ingredient is itself craftable. A recipe unlocks once its discovery count reaches a configured
 * threshold. A recipe with no ingredients that is not unlocked at start takes its unlocked and
 * seen state from other recipes for the same item.
 */
using UnityEngine;
using System.Collections.Generic;
using EvsaLin;
using EvsaLin.Languages;
using Localization = EvsaLin.Languages.I2.Localization;

[System.Serializable]
public class Recipe
{
    public List<RecipeIngredient> ingredients;
    public int labourCostGold;
    public bool unlockedAtStart;
    public string craftedItemName;
    public string craftedItemNameKey;
    public string craftedItemNameDisplay
    {
        // The display name is the localized term made from the "RECIPES/" prefix and the name key.
        get { return Localization.Get("RECIPES/" + craftedItemNameKey); }
    }

    private ItemMaster _craftedItem;

    /// <summary>
    /// Counts discovered ingredients; IsUnlocked compares it with the ingredientsDiscoveredToUnlock
    /// constant.
    /// </summary>
    private int _unlocked;
    private bool _seen;
    private bool _hasIngredients;
    private List<RecipeIngredient> lackingIngredients;
    private bool _hasGold;
    private int _totalCost;

    public bool hasEnoughIngredients()
    {
        return _hasIngredients;
    }

    /// <summary>
    /// Returns true when the two recipes make the same item, or when this recipe's item appears
    /// anywhere in other's crafting tree through craftable ingredients. Example: this makes X,
    /// other needs Y, and Y's recipe needs X; the recursion into Y's recipe finds X's recipe and
    /// returns true.
    /// </summary>
    public bool IsIngredientOf(Recipe other)
    {
        if (craftedItemName == other.craftedItemName)
        {
            return true;
        }

        for (int i = 0; i < other.ingredients.Count; ++i)
        {
            Recipe ingredientRecipe = RecipeManager.Instance.GetRecipe(other.ingredients[i].itemName);
            if (ingredientRecipe != null)
            {
                if (ingredientRecipe.GetCraftedItem() == _craftedItem)
                {
                    return true;
                }
                else if (IsIngredientOf(ingredientRecipe))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public List<RecipeIngredient> GetLackingIngredients()
    {
        return lackingIngredients;
    }

    public bool hasEnoughGold(float priceMod = 1)
    {
        // The total is scaled by priceMod and truncated: 155 at 0.9 gives 139.5, which becomes
        // 139.
        _hasGold = HeroMerchant.Instance.heroMerchantStats.gold.Value >= (int)((float)GetTotalCost()*priceMod);
        return _hasGold;
    }

    public ItemMaster GetCraftedItem()
    {
        return _craftedItem;
    }

    /// <summary>
    /// Restores only the unlock and seen state; cost, caches and the event subscription are left as
    /// Init set them.
    /// </summary>
    public void Reset()
    {
        _unlocked = 0;
        _seen = false;

        if (unlockedAtStart)
        {
            _unlocked = Constants.GetInt("ingredientsDiscoveredToUnlock");
            _seen = true;
        }
    }

    public void RegisterIngredientUnlock()
    {
        _unlocked++;
    }

    public bool IsUnlocked()
    {
        // Only other recipes for the same item that have ingredients or start unlocked are
        // consulted, which keeps the check from bouncing between ingredient-less recipes.
        if (ingredients.Count == 0 && !unlockedAtStart)
        {
            List<Recipe> otherRecipes = RecipeManager.Instance.GetRecipes(craftedItemName);
            otherRecipes.Remove(this);
            return otherRecipes.Find(x => (x.ingredients.Count > 0 || x.unlockedAtStart) && x.IsUnlocked()) != null;
        }
        return _unlocked >= Constants.GetInt("ingredientsDiscoveredToUnlock");
    }

    public void Init()
    {
        int i = 0;
        // Each ingredient must be initialised before GetRequiredItem is read in the cost loop
        // below.
        for (i = 0; i < ingredients.Count; ++i)
        {
            ingredients[i].Init();
        }

        if (_craftedItem == null)
        {
            _craftedItem = ItemDatabase.GetItemByName(craftedItemName);
        }
        // Progress is reset here, so a repeated Init recounts from current discoveries.
        _unlocked = 0;
        _seen = false;
        if (unlockedAtStart)
        {
            _unlocked = Constants.GetInt("ingredientsDiscoveredToUnlock");
            _seen = true;
        }
        _hasIngredients = false;
        _hasGold = false;
        lackingIngredients = new List<RecipeIngredient>();

        _totalCost = 0;
        int ingredientsCost = 0;

        for (i = 0; i < ingredients.Count; ++i)
        {
            RecipeIngredient ingredient = ingredients[i];
            // An ingredient's recipe not yet initialised (its lists are made by Init) is
            // initialised first, or its total cost would still be 0.
            Recipe ingredientRecipe = RecipeManager.Instance.GetRecipe(ingredient.GetRequiredItem().name);
            if (ingredientRecipe != null)
            {
                if (ingredientRecipe.lackingIngredients == null)
                {
                    ingredientRecipe.Init();
                }
                // A craftable ingredient adds its recipe's total cost; any other ingredient adds
                // gold value times quantity. Example: labour 50, a plain ingredient worth 10 ×3,
                // and a craftable one with total 80 give 50 + 30 + 80 = 160.
                ingredientsCost += ingredientRecipe.GetTotalCost();
            }
            else
            {
                ingredientsCost += ingredient.GetRequiredItem().goldValue * ingredient.quantity;
            }

            // Recipes unlocked at start are already at the threshold, so their discoveries are not
            // counted.
            if (!unlockedAtStart)
            {

                if (CultureManager.Instance.IsItemDiscovered(ingredient.GetRequiredItem()))
                {
                    _unlocked++;
                }
            }
        }

        // Removes any earlier handler before subscribing, so repeated calls keep a single handler.
        CultureManager.Instance.OnItemDiscovered -= CultureManager_OnItemDiscovered;
        CultureManager.Instance.OnItemDiscovered += CultureManager_OnItemDiscovered;

        _totalCost = labourCostGold + ingredientsCost;
    }

    private void CultureManager_OnItemDiscovered(ItemMaster obj)
    {
        // Returns after the first matching ingredient, so one discovery adds at most 1 even if the
        // item is listed twice.
        for (int i = 0; i < ingredients.Count; ++i)
        {
            RecipeIngredient ingredient = ingredients[i];
            if (ingredient.GetRequiredItem() == obj)
            {
                _unlocked++;
                return;
            }
        }
    }

    public int GetTotalCost()
    {
        return _totalCost;
    }

    public bool CanCraft(float priceMod = 1)
    {
        _hasIngredients = true;
        // Needs the list created by Init; it is refilled on each call.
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

        _hasGold = HeroMerchant.Instance.heroMerchantStats.gold.Value >= (int)((float)GetTotalCost() * priceMod);
        return _hasIngredients && _hasGold;
    }

    public void MarkAsSeen()
    {
        _seen = true;
    }

    public bool IsSeen()
    {
        // Mirrors IsUnlocked: an ingredient-less recipe that is not unlocked at start counts as
        // seen when another qualifying recipe for the same item is seen.
        if (ingredients.Count == 0 && !unlockedAtStart)
        {
            List<Recipe> otherRecipes = RecipeManager.Instance.GetRecipes(craftedItemName);
            otherRecipes.Remove(this);
            return otherRecipes.Find(x => (x.ingredients.Count > 0 || x.unlockedAtStart) && x.IsSeen()) != null;
        }
        return _seen;
    }
}
/// <summary>
/// Named, serializable list of recipes; the parameterless constructor leaves the name empty and the
/// list empty.
/// </summary>
[System.Serializable]
public class RecipeCollection
{
    public string collectionName;
    public List<Recipe> recipes;

    public RecipeCollection()
    {
        collectionName = string.Empty;
        recipes = new List<Recipe>();
    }

    public RecipeCollection(string n)
    {
        collectionName = n;
        recipes = new List<Recipe>();
    }

    /// <summary>
    /// Exchanges the recipes at two indices in place.
    /// </summary>
    void Swap(int from, int to)
    {
        Recipe temp = recipes[to];
        recipes[to] = recipes[from];
        recipes[from] = temp;
    }
}
