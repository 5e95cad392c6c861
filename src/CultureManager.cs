/*
 * Tracks which catalog items the player has discovered and seen, grouped by item culture, as a
 * Unity ScriptableObject singleton. Init rebuilds one CultureInfo per culture index from the item
 * database, leaving out auto-consumable and generated items. It then replays the current game
 * slot's saved discoveries, so each saved item comes back both discovered and seen. After that,
 * inventory add and equip events feed DiscoverItem and ask GameManager to save. Cultures are found
 * by casting the enum to an index into infos, so list order must match enum values.
 */
using UnityEngine;
using EvsaLin;
using System;
using System.Collections;
using System.Collections.Generic;
using EvsaLin.Platforms;

#region Culture Manager
/// <summary>
/// Class that manages the knowledge a user has uncovered and what items have been discovered
/// </summary>
public class CultureManager : ScriptableObject
{
    static CultureManager _instance;

    /// <summary>
    /// Lazily resolves the shared instance: first any loaded CultureManager found by
    /// Resources.FindObjectsOfTypeAll, taking the first, otherwise a new in-memory instance. Both
    /// checks use Unity's object truthiness, so a destroyed instance counts as missing.
    /// </summary>
    public static CultureManager Instance
    {
        get
        {
            if (!_instance)
            {
                var x = Resources.FindObjectsOfTypeAll<CultureManager>();
                _instance = x.Length > 0 ? x[0] : null;
            }
            if (!_instance)
            {
                _instance = CreateInstance<CultureManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Raised before the item's flag is set, so a handler that calls IsItemDiscovered for the same
    /// item still gets false.
    /// </summary>
    public event Action<ItemMaster> OnItemDiscovered;

    [SerializeField]
    List<CultureInfo> infos = new List<CultureInfo>();

    void ResetCultureInfo()
    {
        infos.Clear();

        int numCultures = Enum.GetValues(typeof(ItemMaster.Culture)).Length;

        // Builds entries for index 0 up to the smaller of 4 and the enum's value count; with 7
        // enum values, for example, indexes 0 to 4 exist and items of cultures 5 and 6 get no
        // entry.
        for (int i = 0; i <= numCultures; i++)
        {
            if (i >= 5)
                break; // Hardcoded to 5 cultures.

            CultureInfo info = new CultureInfo();
            info.Init((ItemMaster.Culture)i);
            infos.Add(info);
        }

        // Each database item that is neither auto-consumable nor generated is appended,
        // undiscovered, to its culture's entry; an item whose culture index has no entry is
        // dropped, so later lookups for it return null or false.
        var items = ItemDatabase.GetItems(null);
        foreach (var item in items)
        {
            if (!(item is AutoConsumableItemMaster) && !ItemDatabase.IsGenerated(item))
            {
                int cultureIndex = (int)item.culture;
                if (cultureIndex < infos.Count)
                {
                    CultureInfo cultureInfo = infos[cultureIndex];
                    cultureInfo.AddItem(item);
                }
            }
        }
    }

    void Awake()
    {
        HeroMerchantInventory.OnItemAddedToInventory += OnItemAddedToInventory;
        HeroMerchantInventory.OnItemEquipped += OnItemEquipped;
    }

    /// <summary>
    /// Needs GameManager.Instance.currentGameSlot to be set. The lists are rebuilt from scratch
    /// before the saved entries are replayed, so OnItemDiscovered fires for each saved item the
    /// first time it is replayed.
    /// </summary>
    public void Init()
    {
        Debug.Log("Culture Info Init");

        for (int i = 0; i < infos.Count; i++)
            infos[i].Clear();

        ResetCultureInfo();

        GameSlot gameSlot = GameManager.Instance.currentGameSlot;

        for (int i = 0; i < gameSlot.itemsDiscovered.Count; i++)
        {
            ItemDiscoverSaveInfo discoverInfo = gameSlot.itemsDiscovered[i];

            DiscoverItem(discoverInfo);

            MarkAsSeen(discoverInfo);
        }
    }

    /// <summary>
    /// Null stacks are ignored; otherwise the culture data is saved on every add or equip, even
    /// when the item was already discovered.
    /// </summary>
    void OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot arg2)
    {
        if (stack)
        {
            DiscoverItem(stack.master);

            GameManager.Instance.SaveCultureInfo();
        }
    }

    void OnItemAddedToInventory(ItemStack stack, int arg2)
    {
        if (stack)
        {
            DiscoverItem(stack.master);

            GameManager.Instance.SaveCultureInfo();
        }
    }

    public void DiscoverItem(ItemMaster master)
    {
        // Uses the same exclusions as ResetCultureInfo, so excluded or null items never reach the
        // lists. The event and the flag change happen only on first discovery.
        if (master == null || master is AutoConsumableItemMaster || ItemDatabase.IsGenerated(master)) return;

        var culture = GetCultureInfo(master.culture);
        if (culture != null)
        {
            if (!culture.IsItemDiscovered(master))
            {
                if (OnItemDiscovered != null)
                {
                    OnItemDiscovered(master);
                }

                culture.DiscoverItem(master);
            }

            // Runs on every call, even for an already discovered item. Culture 0 is left out, and
            // a culture with no items counts as complete because TrueForAll is true on an empty
            // list. With zero or one entry the achievement unlocks at once.
            bool cultureUnlocked = true;
            for (int i = 1; i < infos.Count; ++i)
            {
                cultureUnlocked &= infos[i].DiscoveredList().TrueForAll(x => x);
            }
            if (cultureUnlocked)
                Platform.Achievements.UnlockAchievement("COMPLETE_NOTEBOOK");
        }
    }

    /// <summary>
    /// Replays one saved entry looked up by name. An unknown name skips discovery but still runs
    /// the achievement check. The culture's DiscoverItem is called even when the item is already
    /// discovered, so a duplicate saved entry registers the recipe unlock again.
    /// </summary>
    void DiscoverItem(ItemDiscoverSaveInfo discoverInfo)
    {
        ItemMaster item = ItemDatabase.GetItemByName(discoverInfo.name);

        if (item != null && !(item is AutoConsumableItemMaster) && !ItemDatabase.IsGenerated(item))
        {
            var culture = GetCultureInfo(item.culture);
            if (culture == null)
                return;

            if (!culture.IsItemDiscovered(item) && OnItemDiscovered != null)
            {
                OnItemDiscovered(item);
            }

            culture.DiscoverItem(item);
        }

        bool cultureUnlocked = true;
        for (int i = 1; i < infos.Count; ++i)
        {
            cultureUnlocked &= infos[i].DiscoveredList().TrueForAll(x => x);
        }
        if (cultureUnlocked)
            Platform.Achievements.UnlockAchievement("COMPLETE_NOTEBOOK");
    }

    /// <summary>
    /// No exclusion filter here; auto-consumable or generated items have no entry, so
    /// CultureInfo.MarkAsSeen finds nothing for them.
    /// </summary>
    void MarkAsSeen(ItemDiscoverSaveInfo discoverInfo)
    {
        ItemMaster item = ItemDatabase.GetItemByName(discoverInfo.name);

        if (item != null)
        {
            var culture = GetCultureInfo(item.culture);
            if (culture != null)
            {
                culture.MarkAsSeen(item);
            }
        }
    }

    public void MarkAsSeen(ItemMaster master)
    {
        if (master != null)
        {
            var culture = GetCultureInfo(master.culture);
            if (culture != null)
            {
                culture.MarkAsSeen(master);
            }
        }
    }

    public bool IsSeen(ItemMaster master)
    {
        if (master != null)
        {
            var culture = GetCultureInfo(master.culture);
            if (culture != null)
            {
                return culture.IsSeen(master);
            }
        }

        return false;
    }

    /// <summary>
    /// Gets the culture info for the given culture
    /// </summary>
    /// <returns></returns>
    public CultureInfo GetCultureInfo(ItemMaster.Culture culture)
    {
        // Maps the enum value straight to a list index. A value at or past the entry count, such
        // as 5 with five entries, returns null.
        int cultureIndex = (int)culture;
        if (cultureIndex < infos.Count)
        {
            return infos[cultureIndex];
        }
        
        return null;
    }

    /// <summary>
    /// Check whether an item has been discovered
    /// </summary>
    public bool IsItemDiscovered(ItemMaster item)
    {
        if (item != null)
        {
            var culture = GetCultureInfo(item.culture);
            if (culture != null)
            {
                return culture.IsItemDiscovered(item);
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the ItemStack component; an object without one counts as undiscovered.
    /// </summary>
    public bool IsItemDiscovered(GameObject itemgo)
    {
        if (itemgo != null)
        {
            ItemStack stack = itemgo.GetComponent<ItemStack>();
            if (stack != null)
            {
                return IsItemDiscovered(stack.master);
            }
        }

        return false;
    }

    #region CultureInfo
    /// <summary>
    /// Holds one culture's items in database order, each paired with its discovered and seen flags.
    /// </summary>
    [Serializable]
    public class CultureInfo
    {
        [Serializable]
        public class ItemDiscovery
        {
            /// <summary>
            /// recipe and recipeCollection are looked up from RecipeManager by item name when the
            /// entry is added.
            /// </summary>
            public ItemMaster master;
            public bool discovered;
            public bool seen;
            public Recipe recipe;
            public RecipeCollection recipeCollection;
        }

        [SerializeField]
        public ItemMaster.Culture culture;
        [SerializeField]
        List<ItemDiscovery> _discoveries;
        [SerializeField]
        int _knowledge;

        //Check if Knowledege has changed
        [SerializeField]
        bool _knowledgeChanged;

        public void Init(ItemMaster.Culture culture)
        {
            this.culture = culture;
            _discoveries = new List<ItemDiscovery>();
            _knowledge = 0;
            _knowledgeChanged = false;
        }

        /**
         * Add an item to the internal list of items of this object.
         */
        public void AddItem(ItemMaster item)
        {
            // There is no duplicate check. Adding an item twice creates two entries, and the
            // Find-based lookups below only ever touch the first.
            if (item != null)
            {
                _discoveries.Add(new ItemDiscovery()
                {
                    master = item,
                    discovered = false,
                    seen = false,
                    recipe = RecipeManager.Instance.GetRecipe(item.name),
                    recipeCollection = RecipeManager.Instance.GetRecipeCollection(item.name),
                });
            }
        }

        //Return the list of my discoveries
        public List<ItemDiscovery> Items(Comparison<ItemDiscovery> comp = null)
        {
            // With a comparer, a sorted copy is returned. Without one, the live list itself is
            // returned, so callers that change it change this culture's state.
            if (comp != null)
            {
                var copy = new List<ItemDiscovery>(_discoveries);
                copy.Sort((a, b) => { return comp(a, b); });
                return copy;
            }

            return _discoveries;
        }

        //Return if the items was discovered 
        public List<bool> DiscoveredList(Comparison<ItemMaster> comp = null)
        {
            if (comp != null)
            {
                var copy = new List<ItemDiscovery>(_discoveries);
                copy.Sort((a, b) => { return comp(a.master, b.master); });
                return copy.ConvertAll(d => d.discovered);
            }

            return _discoveries.ConvertAll(d => d.discovered);
        }

        /**
         * Check if a particular item has been discovered before.
         */
        public bool IsItemDiscovered(ItemMaster item)
        {
            // Matches entries with == on the master; an item that was never added reads as
            // undiscovered.
            ItemDiscovery discovery = _discoveries.Find(x => x.master == item);
            return (discovery != null && discovery.discovered);
        }

        public ICollection<ItemMaster> GetDiscoveredItems(Predicate<ItemMaster> filter = null)
        {
            // Discovered items are collected first, then narrowed by the optional filter.
            var c = _discoveries.FindAll(x => x.discovered).ConvertAll(d => d.master);
            if (filter != null)
            {
                c = c.FindAll(filter);
            }
            return c;
        }

        /**
         * Set an item to be discovered.
         */
        public void DiscoverItem(ItemMaster item)
        {
            // Sets the flag and registers the recipe's ingredient unlock on every call for a
            // listed item, so callers must decide whether it is already discovered. Unlisted items
            // are ignored.
            ItemDiscovery discovery = _discoveries.Find(x => x.master == item);
            if (discovery != null)
            {
                discovery.discovered = true;

                if (discovery.recipe != null)
                {
                    discovery.recipe.RegisterIngredientUnlock();
                }
            }
        }

        public bool IsSeen(ItemMaster item)
        {
            ItemDiscovery discovery = _discoveries.Find(x => x.master == item);
            return (discovery != null && discovery.seen);
        }

        public void MarkAsSeen(ItemMaster item)
        {
            ItemDiscovery discovery = _discoveries.Find(x => x.master == item);
            if (discovery != null)
            {
                discovery.seen = true;
            }
        }

        /**
         * Reset discoveries
         */
        public void Clear()
        {
            // Only discovered flags are reset; seen flags stay.
            for (int i = 0; i < _discoveries.Count; i++)
            {
                _discoveries[i].discovered = false;
            }
        }
    }
    #endregion
}
#endregion // CultureManager
