/*
 * Tracks sales history and popularity for each item and derives reference prices. ItemPriceManager
 * keeps ItemPriceInfo records in a dictionary keyed by item name. Init loads the records from the
 * current GameSlot, and discovering an item adds a record. Each sale registered with a customer
 * opinion updates the counters and the remembered price for that opinion. RegisterEndOfRun counts
 * runs down and, at the end of a cycle, shifts each item's popularity by how much it sold. On save
 * to dungeon, the records are copied back into the GameSlot's ItemPriceManagerInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemPriceInfo
{
    public string name;
    public int timesSold;
    public int soldThisRun;
    /// <summary>
    /// Indexed by (int)ItemPriceValoration and sized to the number of enum names, so the indexing
    /// relies on the enum values running from 0 to n-1.
    /// </summary>
    public int[] lastPricePerOpinion;
    /// <summary>
    /// The order matters for the arithmetic: None is 0, Low 1, Neutral 2 and Popular 3.
    /// RegisterEndOfRun moves tracked items only between 1 and 3.
    /// </summary>
    public enum Popularity { None, Low, Neutral, Popular };
    public Popularity popularity;

    public ItemPriceInfo(string name)
    {
        this.name = name;
        this.timesSold = 0;
        this.soldThisRun = 0;
        this.popularity = Popularity.None;
        this.lastPricePerOpinion = new int[System.Enum.GetNames(typeof(ItemPriceValoration)).Length];
    }
}

[Serializable]
public class ItemPriceManagerInfo
{
    public int runsToEndCycle;
    public List<ItemPriceInfo> itemPrizeInfos;

    public ItemPriceManagerInfo(int cyclesToResetPopularity)
    {
        // The parameter becomes the starting countdown of runs for the current cycle.
        this.runsToEndCycle = cyclesToResetPopularity;
        this.itemPrizeInfos = new List<ItemPriceInfo>();
    }

    public ItemPriceManagerInfo()
    {
        // With a countdown of zero, the first RegisterEndOfRun after Init ends a cycle at once,
        // because 0 - 1 is at most 0.
        this.runsToEndCycle = 0;
        this.itemPrizeInfos = new List<ItemPriceInfo>();
    }
}

public class ItemPriceManager : ScriptableObject, ISerializationCallbackReceiver
{
    #region Singleton
    static ItemPriceManager _instance;

    public static ItemPriceManager Instance
    {
        get
        {
            if (!_instance)
            {
                var tmp = Resources.FindObjectsOfTypeAll<ItemPriceManager>();
                _instance = tmp.Length > 0 ? tmp[0] : null;
            }

            // Only an instance created here subscribes to the save and discovery events; an
            // instance found by FindObjectsOfTypeAll is returned as it is. GameManager.Instance
            // and CultureManager.Instance must be available at this point.
            if (!_instance)
            {
                _instance = ScriptableObject.CreateInstance<ItemPriceManager>();
                GameManager.Instance.OnSaveToDungeon += _instance.GameManager_OnSaveToDungeon;
                CultureManager.Instance.OnItemDiscovered += _instance.CultureManager_OnItemDiscovered;
            }

            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// The live store, keyed by item name. priceInfos only mirrors it for Unity serialization.
    /// </summary>
    Dictionary<string, ItemPriceInfo> _itemPrizeInfos = new Dictionary<string, ItemPriceInfo>();
    public int runsToEndCycle;

    [SerializeField]
    private List<ItemPriceInfo> priceInfos = new List<ItemPriceInfo>();

    public event Action<ItemMaster, int, ItemPriceValoration> OnValorationMade;

    public void OnBeforeSerialize()
    {
        // Copies the records into the serialized list just before Unity writes the object.
        if (_itemPrizeInfos != null)
        {
            priceInfos.Clear();
            foreach (var entry in _itemPrizeInfos.Values)
            {
                priceInfos.Add(entry);
            }
        }
    }

    /// <summary>
    /// Reads nothing back. The dictionary is filled by Init from the game slot and by item
    /// discoveries.
    /// </summary>
    public void OnAfterDeserialize()
    {
    }

    public void Init()
    {
        // Clearing first stops records from a previous slot from mixing in. Dictionary.Add throws
        // if the slot holds two records with the same name.
        _itemPrizeInfos.Clear();
        GameSlot gs = GameManager.Instance.currentGameSlot;
        runsToEndCycle = gs.itemPriceInfo.runsToEndCycle;

        for (int i = 0; i < gs.itemPriceInfo.itemPrizeInfos.Count; i++)
        {
            ItemPriceInfo itemPriceInfo = gs.itemPriceInfo.itemPrizeInfos[i];
            _itemPrizeInfos.Add(itemPriceInfo.name, itemPriceInfo);
        }
    }

    void CultureManager_OnItemDiscovered(ItemMaster obj)
    {
        // A repeated discovery is ignored, so an item's existing sales history is kept.
        if (_itemPrizeInfos.ContainsKey(obj.name)) return;
        _itemPrizeInfos.Add(obj.name, new ItemPriceInfo(obj.name));
    }

    private void GameManager_OnSaveToDungeon(GameSlot obj)
    {
        obj.itemPriceInfo.runsToEndCycle = runsToEndCycle;
        // Replaces the slot's list instead of appending to it, so repeated saves do not duplicate
        // records.
        obj.itemPriceInfo.itemPrizeInfos.Clear();
        foreach (var one in _itemPrizeInfos)
        {
            obj.itemPriceInfo.itemPrizeInfos.Add(one.Value);
        }
    }

    public void RegisterItemPricePerOpinion(ItemStack item, ItemPriceValoration opinion)
    {
        ItemPriceInfo itemInfo;
        // For an untracked item, no counters change, but the event below still fires.
        if (_itemPrizeInfos.TryGetValue(item.master.name, out itemInfo))
        {
            itemInfo.timesSold += item.Quantity;
            itemInfo.soldThisRun += item.Quantity;
            int optionIndex = (int)opinion;
            // A new record starts at 0 here, so the first Max stores the current price.
            int lastPriceForOpinion = itemInfo.lastPricePerOpinion[optionIndex];
            switch (opinion)
            {
                case ItemPriceValoration.TooCheap:
                    //If its "Muy barato" then save the price of it even if there was another one saved before with a lower price
                    lastPriceForOpinion = Mathf.Max(lastPriceForOpinion, item.unitSellingPrice);
                    break;
                case ItemPriceValoration.Cheap:
                    //If its "Barato" then save the price of it only if there is not a saved item price for "cheap" or if the current price is grater than the saved one
                    lastPriceForOpinion = Mathf.Max(lastPriceForOpinion, item.unitSellingPrice);
                    break;
                case ItemPriceValoration.Expensive:
                    //If its "Caro" then save the price of it only if there is not a saved item price for "expensive" or if the current price is greater than the saved one
                    lastPriceForOpinion = Mathf.Max(lastPriceForOpinion, item.unitSellingPrice);
                    break;
                // A stored 0 means no price has been saved yet. For example, from 0 a sale at 50
                // stores 50, then a sale at 40 stores 40, then a sale at 60 keeps 40.
                case ItemPriceValoration.TooExpensive:
                    //If its "Muy caro" then save the price of it even if there was another one saved before with a higher price
                    lastPriceForOpinion = (lastPriceForOpinion > 0) ? Mathf.Min(lastPriceForOpinion, item.unitSellingPrice) : item.unitSellingPrice;
                    break;
            }
            itemInfo.lastPricePerOpinion[optionIndex] = lastPriceForOpinion;
            // The first registered sale moves an item from None to Neutral, which lets
            // RegisterEndOfRun shift its popularity.
            if (itemInfo.popularity == ItemPriceInfo.Popularity.None)
            {
                itemInfo.popularity = ItemPriceInfo.Popularity.Neutral;
            }
        }

        if (OnValorationMade != null)
            OnValorationMade(item.master, item.unitSellingPrice, opinion);
    }

    public int GetCorrectPrice(ItemMaster item)
    {
        if (item == null) return 0;

        ItemPriceInfo itemInfo;
        // An item that was never discovered is priced at goldValue without a recipe lookup.
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemInfo))
        {
            return (int)item.goldValue;
        }

        // For a tracked item, a recipe's total cost takes priority over goldValue.
        Recipe recipe = RecipeManager.Instance.GetRecipe(item.name);
        if(recipe != null)
        {
            return recipe.GetTotalCost();
        }
        else
        {
            return (int)item.goldValue;
        }
    }

    public int GetExpensivePrice(ItemMaster item, float overprice)
    {
        // If the constant were 0.2 and overprice 0.1, a correct price of 100 gives 100 * 1.3 =
        // 130. The cast to int truncates any fraction.
        return (int)(GetCorrectPrice(item) * (1f + Constants.GetFloat("expensivePrizeLimitPercentage") + overprice));
    }

    public int GetCheapPrice(ItemMaster item, float overprice)
    {
        // Same formula as GetExpensivePrice, using the cheap-limit constant instead.
        return (int)(GetCorrectPrice(item) * (1f + Constants.GetFloat("cheapPrizeLimitPercentage") + overprice));
    }

    public int GetSlightlyOverpricedPrice(ItemMaster item, float overprice = 0f)
    {
        int correctPrice = GetCorrectPrice(item);
        int expensivePrice = GetExpensivePrice(item, overprice);
        // With a correct price of 100 and an expensive price of 120, this returns 120 + 20/2 =
        // 130. Integer division drops any odd half, so 121 gives 121 + 10 = 131.
        return expensivePrice + ((expensivePrice - correctPrice) / 2);
    }

    public ItemPriceInfo.Popularity GetPopularity(ItemMaster item)
    {
        if (item == null) return ItemPriceInfo.Popularity.None;
        ItemPriceInfo itemInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemInfo))
        {
            return ItemPriceInfo.Popularity.None;
        }

        return itemInfo.popularity;
    }

    public void SetPopularity(ItemMaster item, ItemPriceInfo.Popularity pop)
    {
        if (item == null) return;
        ItemPriceInfo itemInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemInfo))
        {
            // Unknown items are ignored, so popularity can be set only on items already tracked.
            return;
        }
        itemInfo.popularity = pop;
    }

    public int GetLastPrice(ItemMaster item, ItemPriceValoration opinion)
    {
        if (item == null) return 0;

        ItemPriceInfo itemInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemInfo))
        {
            return 0;
        }

        int optionIndex = (int)opinion;
        // Returns 0 when no sale has been recorded for that opinion.
        return itemInfo.lastPricePerOpinion[optionIndex];
    }

    public int GetTimesSold(ItemMaster item)
    {
        ItemPriceInfo itemInfo;
        int toRet = 0;
        // Returns 0 for an untracked item.
        if (_itemPrizeInfos.TryGetValue(item.name, out itemInfo))
        {
            toRet = _itemPrizeInfos[item.name].timesSold;
        }
        return toRet;
    }

    public void RegisterEndOfRun()
    {
        runsToEndCycle -= 1;
        // The test is <= 0, so a countdown that starts at 0 or below also ends the cycle.
        if (runsToEndCycle <= 0)
        {
            int numberOfUnitSalesToDropPopularity = Constants.GetInt("numberOfUnitSalesToDropPopularity");
            foreach (var itemInfo in _itemPrizeInfos)
            {
                ItemPriceInfo ip = itemInfo.Value;

                if (ip.popularity != ItemPriceInfo.Popularity.None)
                {
                    ItemPriceInfo.Popularity old = ip.popularity;
                    // Selling more than the threshold lowers popularity, selling fewer raises it,
                    // and selling exactly the threshold leaves it unchanged. With a threshold of
                    // 5, a Neutral item with 8 sales becomes Low, with 3 sales becomes Popular,
                    // and with 5 stays Neutral.
                    if (ip.soldThisRun > numberOfUnitSalesToDropPopularity)
                    {
                        // Max(1, ...) stops at Low, so a tracked item never falls back to None.
                        // Min(3, ...) caps the rise at Popular.
                        ip.popularity = (ItemPriceInfo.Popularity)Math.Max(1, (int)ip.popularity - 1);
                    }
                    else if (ip.soldThisRun < numberOfUnitSalesToDropPopularity)
                    {
                        ip.popularity = (ItemPriceInfo.Popularity)Math.Min(3, (int)ip.popularity + 1);
                    }

                    if (ip.popularity != old) //change in popularity
                    {
                        // GetItemByName returns null when no item has this name, and that value is
                        // passed to HeroStatistics as it is.
                        var m = ItemDatabase.GetItemByName(ip.name);
                        switch (ip.popularity)
                        {
                            case ItemPriceInfo.Popularity.Low:
                                HeroStatistics.Instance.RegisterPopulatityDescendedToLow(m);
                                break;
                            case ItemPriceInfo.Popularity.Neutral:
                                // Reaching Neutral from Low counts as an ascent; reaching it from
                                // Popular counts as a descent.
                                if ((int)old < (int)ItemPriceInfo.Popularity.Neutral)
                                {
                                    HeroStatistics.Instance.RegisterPopularityAscendedToNeutral(m);
                                }
                                else
                                {
                                    HeroStatistics.Instance.RegisterPopularityDescendedToNeutral(m);
                                }
                                break;
                            case ItemPriceInfo.Popularity.Popular:
                                HeroStatistics.Instance.RegisterPopularityAscendedToPopular(m);
                                break;
                        }
                    }
                }

                // Reset for every record, including those still at None, so sale counts restart
                // with each cycle.
                ip.soldThisRun = 0;
            }

            // Restarts the countdown from the configured number of runs per cycle.
            runsToEndCycle = Constants.GetInt("cyclesToResetPopularity");
        }
    }
}
