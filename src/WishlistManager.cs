/*
 * Keeps wishlisted crafted items, each paired with a copy of its ingredient list, and saves them
 * as item names joined by semicolons. LoadFromString rebuilds the list from that form. The query
 * methods tell whether an item is wishlisted or is needed as an ingredient.
 */
using System.Collections.Generic;

public class WishlistManager
{
	private List<KeyValuePair<ItemMaster, List<RecipeIngredient>>> _whislistedItems;

	public int Count => _whislistedItems.Count;

	public KeyValuePair<ItemMaster, List<RecipeIngredient>> this[int index] => _whislistedItems[index];

	public WishlistManager()
	{
		_whislistedItems = new List<KeyValuePair<ItemMaster, List<RecipeIngredient>>>();
	}

	public void LoadFromString(string info)
	{
		// Clears first, so null or empty input leaves the wishlist empty. Each name is tried with
		// GetRecipe, then with GetEnchantment and 0; a name matching neither is dropped.
		_whislistedItems.Clear();
		if (string.IsNullOrEmpty(info))
		{
			return;
		}
		string[] array = info.Split(new string[1]
		{
			";"
		}, System.StringSplitOptions.None);
		foreach (string itemName in array)
		{
			Recipe recipe = RecipeManager.Instance.GetRecipe(itemName);
			if (recipe != null)
			{
				AddRecipe(recipe);
				continue;
			}
			EnchantmentRecipe enchantment = RecipeManager.Instance.GetEnchantment(itemName, 0);
			if (enchantment != null)
			{
				AddEnchantment(enchantment);
			}
		}
	}

	public void AddEnchantment(EnchantmentRecipe enchantment)
	{
		// Skips the add if an entry whose item name equals enchantment.itemName is already listed,
		// or if there are no ingredients.
		if (!_whislistedItems.Exists((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Key.name == enchantment.itemName) && enchantment.ingredients.Count != 0)
		{
			_whislistedItems.Add(new KeyValuePair<ItemMaster, List<RecipeIngredient>>(enchantment.GetCraftedItem(), new List<RecipeIngredient>(enchantment.ingredients)));
		}
	}

	public void AddRecipe(Recipe recipe)
	{
		if (!_whislistedItems.Exists((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Key.name == recipe.craftedItemName) && recipe.ingredients.Count != 0)
		{
			_whislistedItems.Add(new KeyValuePair<ItemMaster, List<RecipeIngredient>>(recipe.GetCraftedItem(), new List<RecipeIngredient>(recipe.ingredients)));
		}
	}

	public void Remove(ItemMaster item)
	{
		// Matches entries with == on the item, not by name, and removes every match.
		_whislistedItems.RemoveAll((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Key == item);
	}

	public void Remove(int index)
	{
		_whislistedItems.RemoveAt(index);
	}

	public bool ContainsRecipeFor(ItemMaster item)
	{
		if (item == null)
		{
			return false;
		}
		return _whislistedItems.Exists((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Key == item);
	}

	public bool IsIngredient(ItemMaster master)
	{
		if (master == null)
		{
			return false;
		}
		return _whislistedItems.Exists((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Value.Exists((RecipeIngredient y) => y.GetRequiredItem() == master));
	}

	public string SaveToString()
	{
		// Example: entries named A and B give A;B, which LoadFromString splits back into the two
		// names.
		return string.Join(";", _whislistedItems.ConvertAll((KeyValuePair<ItemMaster, List<RecipeIngredient>> x) => x.Key.name).ToArray());
	}
}
