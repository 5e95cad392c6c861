/*
 * Loads blacksmith, witch and enchantment recipes from a JSON text resource into a single
 * scene-wide component, then indexes them by item name for lookup. LoadFromFile must run first: it
 * strips comments from the text, overwrites the public lists, fills the name dictionaries and
 * raises OnLoad. Init then initializes every indexed recipe and restores seen flags from the
 * current save slot. The Get methods read the dictionaries after that. ResetRecipes and the
 * seen-list queries walk the public lists directly rather than the dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RecipeManager : MonoBehaviour
{
    private static RecipeManager _instance;

    /// <summary>
    /// These public lists are what JsonUtility fills in LoadFromFile; the dictionaries below are
    /// derived from them and are not serialized.
    /// </summary>
    public List<RecipeCollection> blacksmithRecipes = new List<RecipeCollection>();
    public List<RecipeCollection> witchRecipes = new List<RecipeCollection>();
    public List<EnchantmentRecipe> enchantmentRecipes = new List<EnchantmentRecipe>();

    /// <summary>
    /// Maps an item name to the collection holding its recipe; when two collections craft the same
    /// item, the one indexed last wins.
    /// </summary>
    private Dictionary<string, RecipeCollection> _recipeCollectionByItemName = new Dictionary<string, RecipeCollection>();
    /// <summary>
    /// Several recipes can craft the same item, so each name maps to a list whose order follows
    /// load order, with blacksmith collections before witch ones.
    /// </summary>
    private Dictionary<string, List<Recipe>> _recipeByItemName = new Dictionary<string, List<Recipe>>();
    private Dictionary<string, List<EnchantmentRecipe>> _enchantmentsByItemName = new Dictionary<string, List<EnchantmentRecipe>>();

    private string _lastFile = string.Empty;

    //Singleton
    public static RecipeManager Instance
    {
        // Unity's overloaded bool test treats a destroyed component as missing, so a destroyed
        // instance is replaced by a found or newly created one.
        get
        {
            //Let the instance field always be accesed the same way, no matter where it's called
            if (!_instance)
            {
                //First look for an existing object, a way of doing that is with FindObjectOfType<T> where T is the class I want to find
                _instance = FindObjectOfType<RecipeManager>();
            }

            if (!_instance)
            {
                // No component exists in the scene, so a new GameObject is created with one
                // attached.
                GameObject go = new GameObject("@RecipeManager", typeof(RecipeManager));
                _instance = go.GetComponent<RecipeManager>();
            }

            return _instance;
        }
    }

    public event Action OnLoad;

    public void LoadFromFile(string file)
    {
        string json = string.Empty;

        // The path is a Resources-relative asset name, and comments are removed before parsing
        // because JsonUtility expects plain JSON.
        json = Resources.Load<TextAsset>(file).text;
        json = RemoveComments(json);

        // Only fields present in the JSON are overwritten on the singleton; fields missing from
        // the text keep their current values.
        JsonUtility.FromJsonOverwrite(json, Instance);
        _lastFile = file;

        for (int i = 0; i < blacksmithRecipes.Count; i++)
        {
            RecipeCollection collection = blacksmithRecipes[i];
            for (int j = 0; j < collection.recipes.Count; j++)
            {
                Recipe recipe = collection.recipes[j];
                // The list is created the first time an item name appears, so later recipes for
                // the same item append to it.
                if (!_recipeByItemName.ContainsKey(recipe.craftedItemName))
                {
                    _recipeByItemName.Add(recipe.craftedItemName, new List<Recipe>());
                }
                _recipeByItemName[recipe.craftedItemName].Add(recipe);

                _recipeCollectionByItemName[recipe.craftedItemName] = collection;
            }
        }

        // Witch recipes go into the same dictionaries after the blacksmith ones, so GetRecipe
        // returns the blacksmith recipe when both craft an item.
        for (int i = 0; i < witchRecipes.Count; i++)
        {
            RecipeCollection collection = witchRecipes[i];
            for (int j = 0; j < collection.recipes.Count; j++)
            {
                Recipe recipe = collection.recipes[j];
                if (!_recipeByItemName.ContainsKey(recipe.craftedItemName))
                {
                    _recipeByItemName.Add(recipe.craftedItemName, new List<Recipe>());
                }
                _recipeByItemName[recipe.craftedItemName].Add(recipe);

                _recipeCollectionByItemName[recipe.craftedItemName] = collection;
            }
        }

        // Enchantments are grouped per item, and the position in each list, in file order, is the
        // level index that GetEnchantment takes.
        for (int i = 0; i < enchantmentRecipes.Count; i++)
        {
            EnchantmentRecipe recipe = enchantmentRecipes[i];
            if (!_enchantmentsByItemName.ContainsKey(recipe.itemName))
            {
                _enchantmentsByItemName.Add(recipe.itemName, new List<EnchantmentRecipe>());
            }
            _enchantmentsByItemName[recipe.itemName].Add(recipe);
        }

        // Subscribers are notified only after all three indexes are built.
        if (OnLoad != null)
        {
            OnLoad();
        }
    }

    /// <summary>
    /// Must run after LoadFromFile, because it walks the dictionaries, and it needs GameManager's
    /// current game slot to be set.
    /// </summary>
    public void Init()
    {
        foreach (List<Recipe> recipes in _recipeByItemName.Values)
        {
            recipes.ForEach(x =>
            {
                x.Init();
            });
        }

        foreach (List<EnchantmentRecipe> enchantments in _enchantmentsByItemName.Values)
        {
            enchantments.ForEach(x =>
            {
                x.Init();
            });
        }

        //Mark seen recipes as seen
        {
            // Restores seen flags from the save: names with no recipe are skipped, and entries
            // stored as unseen leave the recipe untouched.
            GameSlot gs = GameManager.Instance.currentGameSlot;
            for (int i = 0; i < gs.recipesSeen.Count; i++)
            {
                RecipeDiscoverSaveInfo info = gs.recipesSeen[i];
                Recipe recipe = GetRecipe(info.name);

                if (recipe != null)
                {
                    if (info.seen)
                    {
                        recipe.MarkAsSeen();
                    }
                }
            }
            for (int i = 0; i < gs.enchantmentsSeen.Count; i++)
            {
                RecipeDiscoverSaveInfo info = gs.enchantmentsSeen[i];
                // Only the level-0 enchantment for each saved name is marked as seen.
                EnchantmentRecipe recipe = GetEnchantment(info.name, 0);

                if (recipe != null)
                {
                    if (info.seen)
                    {
                        recipe.MarkAsSeen();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recreates the lookup dictionaries when the component wakes, before any load fills them.
    /// </summary>
    private void Awake()
    {
        //Init any private fields with classes
        _recipeByItemName = new Dictionary<string, List<Recipe>>();
        _enchantmentsByItemName = new Dictionary<string, List<EnchantmentRecipe>>();
    }

    /// <summary>
    /// Returns the first recipe for the item in load order, or null when the name was never
    /// indexed.
    /// </summary>
    public Recipe GetRecipe(string itemName)
    {
        if (_recipeByItemName.ContainsKey(itemName))
        {
            return (_recipeByItemName[itemName])[0];
        }
        else
        {
            return null;
        }
    }

    public List<Recipe> GetRecipes(string itemName)
    {
        if (_recipeByItemName.ContainsKey(itemName))
        {
            // Returns a copy, so callers can add or remove entries without changing the index; the
            // recipes themselves are shared.
            return new List<Recipe>(_recipeByItemName[itemName]);
        }
        else
        {
            return null;
        }
    }

    public RecipeCollection GetRecipeCollection(string itemName)
    {
        if (_recipeCollectionByItemName.ContainsKey(itemName))
        {
            return _recipeCollectionByItemName[itemName];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// The level indexes the per-item list: for an item with two entries, level 1 returns the
    /// second, and level 2 throws ArgumentOutOfRangeException.
    /// </summary>
    public EnchantmentRecipe GetEnchantment(string itemName, int level = 0)
    {
        if (_enchantmentsByItemName.ContainsKey(itemName))
        {
            return _enchantmentsByItemName[itemName][level];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Names without enchantments are skipped, so the result can be shorter than itemNames. Every
    /// listed item that has entries must have one at the given level, or the indexer throws.
    /// </summary>
    public List<EnchantmentRecipe> GetEnchantments(List<string> itemNames, int level)
    {
        List<EnchantmentRecipe> result = new List<EnchantmentRecipe>();

        for (int i = 0; i < itemNames.Count; i++)
        {
            string name = itemNames[i];
            if (_enchantmentsByItemName.ContainsKey(name))
            {
                result.Add(_enchantmentsByItemName[name][level]);
            }
        }

        return result;
    }

    public void PrintJSON()
    {
        // Logs the singleton's serializable fields as JSON, which leaves out the private
        // dictionaries.
        Debug.Log(JsonUtility.ToJson(Instance));
    }

    // Removes c-style comments like  /*  */   and    //
    private static string RemoveComments(string text)
    {
        //Remove line comments
        int index = text.IndexOf("//");
        // Line comments are stripped first. Each removal takes the text from // through its
        // newline, or to the end when no newline follows.
        while (index != -1)
        {
            int endOfLineIndex = text.IndexOf('\n', index);
            if (endOfLineIndex == -1)
            {
                text = text.Remove(index);
            }
            else
            {
                text = text.Remove(index, endOfLineIndex - index + 1);
            }

            index = text.IndexOf("//");
        }

        //Remove block comments, supports nested
        index = text.IndexOf("/*");
        while (index != -1)
        {
            int endOfBlockCommentMarkerIndex = text.IndexOf("*/", index);
            if (endOfBlockCommentMarkerIndex == -1)
            {
                text = text.Remove(index);
            }
            else
            {
                //This accounts for nested block comments
                int nextBlockCommentMarkerIndex = text.IndexOf("/*", index + 2);
                while (nextBlockCommentMarkerIndex != -1 && nextBlockCommentMarkerIndex < endOfBlockCommentMarkerIndex)
                {
                    endOfBlockCommentMarkerIndex = text.IndexOf("*/", endOfBlockCommentMarkerIndex + 2);
                    nextBlockCommentMarkerIndex = text.IndexOf("/*", nextBlockCommentMarkerIndex + 2);
                }
                text = text.Remove(index, endOfBlockCommentMarkerIndex - index + 2);
            }
            index = text.IndexOf("/*");
        }

        return text;
    }

    /// <summary>
    /// Calls Reset on every blacksmith and witch recipe; enchantment recipes are not touched.
    /// </summary>
    public void ResetRecipes()
    {
        blacksmithRecipes.ForEach(x =>
        {
            x.recipes.ForEach(y =>
            {
                y.Reset();
            });
        });

        witchRecipes.ForEach(x =>
        {
            x.recipes.ForEach(y =>
            {
                y.Reset();
            });
        });
    }
	
	/// <summary>
	/// Scans the public lists rather than the dictionaries, so the result keeps collection order:
	/// blacksmith recipes first, then witch recipes.
	/// </summary>
	public List<Recipe> GetSeenRecipes()
	{
		List<Recipe> recipes = new List<Recipe>();
		for(int i = 0; i < blacksmithRecipes.Count; ++i)
		{
			recipes.AddRange(blacksmithRecipes[i].recipes.FindAll(x => x.IsSeen()));
		}
		for(int i = 0; i < witchRecipes.Count; ++i)
		{
			recipes.AddRange(witchRecipes[i].recipes.FindAll(x => x.IsSeen()));
		}
		return recipes;
	}
	
	public List<EnchantmentRecipe> GetSeenEnchantments()
	{
		// Returns seen enchantments for all items and levels, in list order.
		return enchantmentRecipes.FindAll(x => x.IsSeen());
	}
}
