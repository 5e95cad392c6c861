using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset holding the item catalogue. Every public member is static and routes through a single
/// shared instance, so callers never hold a reference.
/// </summary>
public class ItemDatabase : ScriptableObject
{
    #region Singleton
    static ItemDatabase _instance;
    static ItemDatabase Instance
    {
        get
        {
            if(!_instance)
            {
                // Reuses an instance that is already loaded, including one not placed in any
                // scene, before falling back to creating a new one.
                var tmp = Resources.FindObjectsOfTypeAll<ItemDatabase>();
                _instance = tmp.Length > 0 ? tmp[0] : null;
            }

            if(!_instance) { 
                _instance = ScriptableObject.CreateInstance<ItemDatabase>();
                // A created fallback is hidden and left out of saving, so it never shows in the
                // editor or gets written to disk.
                _instance.hideFlags = HideFlags.HideAndDontSave;
            }
                
            return _instance;
        }
    }
    #endregion

    private AssetBundle _bundle;

    [SerializeField]
    List<ItemMaster> items = new List<ItemMaster>();

    [SerializeField]
    List<ItemMaster> createdItems = new List<ItemMaster>();

    public static void Init()
    {
        ItemDatabase instance = Instance;
        // Replaces both lists instead of clearing them, so lists handed out earlier by GetItems
        // keep their old contents.
        instance.items = new List<ItemMaster>();
        instance.createdItems = new List<ItemMaster>();
    }


    public static void ReadDefaultFile()
    {
        ItemDatabase instance = Instance;
        // Loads the "items" text asset from Resources and records it as the file that Reload reads
        // again.
        ReadFile("items");
    }

    public static void SetAssetBundle(AssetBundle obj)
    {
        ItemDatabase instance = Instance;
        instance._bundle = obj;
        if(instance._bundle)
        {
        }
    }

    string _lastFile;
    static void ReadFile(string file)
    {
        var instance = Instance;
        // Throws if no text asset with that name is found under Resources.
        FsJSONManager.Deserialize<List<ItemMaster>>(Resources.Load<TextAsset>(file).text, ref instance.items);
        instance._lastFile = file;
    }

    public static void Reload()
    {
        ItemDatabase instance = Instance;
        instance.items.Clear();
        // Throws if nothing was read earlier, because _lastFile is still null. Clearing items also
        // drops any cloned items, though createdItems still lists them.
        ReadFile(instance._lastFile);
    }

    public static ItemMaster GetItemByName(string name)
    {
        // Returns the first item with a matching name, or null when none matches.
        ItemMaster res = Instance.items.Find(x => x.name == name);
        return res;
    }

    /// <summary>
    /// Creates a clone of another item with worldSpriteName, descriptionKey and maxStack copied.
    /// </summary>
    /// <param name="newName">New name of the item to be created.</param>
    /// <param name="newNameKey">NameKey of the new item.</param>
    /// <param name="from">Item to copy from.</param>
    /// <returns></returns>
    public static ItemMaster CloneItem(string newName, string newNameKey, ItemMaster from)
    {
        if(string.IsNullOrEmpty(newName) || string.IsNullOrEmpty(newNameKey))
        {
            Debug.Log("Item name cannot be null or empty.");
            return null;
        }

        if(GetItemByName(newName) != null)
        {
            // A duplicate name is only logged, not rejected. The clone is still added, and lookups
            // by name keep returning the earlier item.
            Debug.LogFormat("ItemMaster with name {0} already exists.", newName);
        }

        if(from == null)
        {
            Debug.Log("Item to clone is null.");
            return null;
        }

        // Copies only the fields listed in the summary. The copy is always a plain ItemMaster, so
        // gold value, tier, chest settings and subclass fields keep their defaults.
        ItemMaster copy = new ItemMaster();
        copy.name = newName;
        copy.nameKey = newNameKey;
        copy.worldSpriteName = from.worldSpriteName;
        copy.descriptionKey = from.descriptionKey;
        copy.maxStack = from.maxStack;

        // Registering the copy in createdItems is what lets IsGenerated tell it apart from items
        // read from file.
        Instance.createdItems.Add(copy);
        Instance.items.Add(copy);

        return copy;
    }

    /// <summary>
    /// Returns whether an item with the given name exists.
    /// </summary>
    /// <param name="name">The name of the item.</param>
    /// <returns></returns>
    public static bool HasItem(string name)
    {
        return Instance.items.Find(x => x.name == name) != null;
    }

    public static List<ItemMaster> GetItems(System.Predicate<ItemMaster> predicate = null)
    {
        var instance = Instance;
        // Without a predicate this returns the live list itself, so changes made by the caller
        // also change the catalogue.
        return predicate != null ? instance.items.FindAll(predicate) : instance.items;
    }

    /// <summary>
    /// Fetches and returns a sprite asset based on a item name.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static Sprite GetSpriteByItemName(string name)
    {
        return LoadFromBundle<Sprite>(name);
    }

    /// <summary>
    /// Fetches the sprite asset referenced by the given item master.
    /// </summary>
    /// <param name="master"></param>
    /// <returns></returns>
    public static Sprite GetSprite(ItemMaster master)
    {
        if (master == null) return null;
        return LoadFromBundle<Sprite>(master.worldSpriteName);
    }

    public static GameObject GetPrefab(string name)
    {
        return LoadFromBundle<GameObject>(name);
    }

    Dictionary<string, Sprite> _spriteDatabase;
    public static T LoadFromBundle<T>(string name) where T : Object
    {
        var instance = Instance;
        // Returns null until SetAssetBundle has been given a bundle.
        if (instance._bundle == null) return null;
        if (string.IsNullOrEmpty(name)) return null;
        return instance._bundle.LoadAsset<T>(name);
    }

    /// <summary>
    /// Returns if the item was generated or read from file.
    /// </summary>
    /// <param name="master"></param>
    /// <returns></returns>
    public static bool IsGenerated(ItemMaster master)
    {
        var instance = Instance;
        return Instance.createdItems.Contains(master);
    }
}
