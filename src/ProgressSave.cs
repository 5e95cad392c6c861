/*
 * Plain serializable save records. Discovered items and recipes keep a name and a seen flag, and
 * showcase prizes keep a name with its last prize value.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemDiscoverSaveInfo
{
	public string name;
	public bool seen;

	public ItemDiscoverSaveInfo(ItemMaster master, bool seen)
	{
		name = master.name;
		this.seen = seen;
	}
}

[Serializable]
public class RecipeDiscoverSaveInfo
{
	public string name;
	public bool seen;


    /// <summary>
    /// Converts a Recipe to Save
    /// </summary>
    /// <param name="recipe"></param>
	public RecipeDiscoverSaveInfo(Recipe recipe)
	{
		// A crafting recipe is saved under its crafted item's name, and an enchantment recipe
		// under its itemName.
		name = recipe.craftedItemName;
		seen = recipe.IsSeen();
	}

    public RecipeDiscoverSaveInfo(EnchantmentRecipe recipe)
    {
        name = recipe.itemName;
        seen = recipe.IsSeen();
    }
}

[Serializable]
public class ShowcasePrizeSaveInfo
{
	public string name;
	public int lastPrize;

	public ShowcasePrizeSaveInfo(string n, int p)
	{
		name = n;
		lastPrize = p;
	}
}
