using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One save slot: everything of a game that outlives the scenes. GameManager writes it to the data folder as
/// JSON (FsJSONManager) through the platform's cloud save controller and reads it back the same way.
/// </summary>
[Serializable]
public class GameSlot
{
    public int slotIndex;
    /// <summary>
    /// Fixed when the slot is made; the banker's daily interest is drawn from it.
    /// </summary>
    public int seed;
    /// <summary>
    /// 0 until the tutorial has been played; TutorialTypes tells its stages apart.
    /// </summary>
    public int playedTutorial;
    public int daysPassed;
    public DayTime dayTime = DayTime.Morning;
    /// <summary>
    /// Bit (int)culture is set once that culture's boss has been beaten (Golem = 2, Forest = 4, ...).
    /// </summary>
    public int culturesDefeated;
    /// <summary>
    /// Deepest floor reached, indexed by (int)ItemMaster.Culture.
    /// </summary>
    public int[] maxDungeonLevelVisited = new int[Enum.GetValues(typeof(ItemMaster.Culture)).Length];

    public int willGold;
    public int equippedWeaponSet;
    public List<ItemSaveInfo> willInventory = new List<ItemSaveInfo>();
    public List<ItemSaveInfo> willEquippedItems = new List<ItemSaveInfo>();
    public List<ActiveQuest> willActiveQuests = new List<ActiveQuest>();
    /// <summary>
    /// Finished quests by the day they were due.
    /// </summary>
    public Dictionary<int, ActiveQuest> completedQuests = new Dictionary<int, ActiveQuest>();
    public string willWishlistedRecipes = string.Empty;

    public List<ItemDiscoverSaveInfo> itemsDiscovered = new List<ItemDiscoverSaveInfo>();
    public List<RecipeDiscoverSaveInfo> recipesSeen = new List<RecipeDiscoverSaveInfo>();
    public List<RecipeDiscoverSaveInfo> enchantmentsSeen = new List<RecipeDiscoverSaveInfo>();
    public List<ShowcasePrizeSaveInfo> lastPrizePerItem = new List<ShowcasePrizeSaveInfo>();
    public List<string> decorativeItemsDiscovered = new List<string>();
    public ItemPriceManagerInfo itemPriceInfo = new ItemPriceManagerInfo();

    public TownboardSaveInfo townboardSaveInfo = new TownboardSaveInfo();
    public BankerSaveInfo bankerSaveInfo = new BankerSaveInfo();
    public ShopSaveInfo shopSaveInfo = new ShopSaveInfo();
    /// <summary>
    /// The dungeon left through the merchant emblem's portal, to go back to; null when there is none.
    /// </summary>
    public DungeonSaveInfo emblemDungeon;
    public AchievementsSaveInfo achievements = new AchievementsSaveInfo();
}

/// <summary>
/// One inventory, chest or showcase slot; an empty slot keeps null names.
/// </summary>
[Serializable]
public class ItemSaveInfo
{
    public string name;
    /// <summary>
    /// The prefab the stack is made from (found by name in PrefabRegister); null for an empty slot.
    /// </summary>
    public string prefabName;
    public int quantity;
    public int enchantmentLevel;
    public int sellingPrize;

    public ItemSaveInfo()
    {
    }

    public ItemSaveInfo(ItemStack stack)
    {
        if (stack == null || stack.master == null)
            return;

        name = stack.master.name;
        // Every stack is made from the one stack prefab (ItemStack.Create); its object is renamed after the item.
        prefabName = "ItemStack";
        quantity = stack.Quantity;
        sellingPrize = stack.unitSellingPrice;

        Equipment equipment = stack.GetComponent<Equipment>();
        if (equipment != null)
            enchantmentLevel = equipment.enchantmentLevel;
    }
}

[Serializable]
public class ChestSaveInfo
{
    public List<ItemSaveInfo> items = new List<ItemSaveInfo>();
}

[Serializable]
public class ShopSaveInfo
{
    public List<ChestSaveInfo> shopChests = new List<ChestSaveInfo>();
    public List<ItemSaveInfo> shopShowcases = new List<ItemSaveInfo>();
    /// <summary>
    /// Decoration names by decorative slot; null for an empty slot.
    /// </summary>
    public List<string> shopDecorativeItems = new List<string>();
    public ChestSaveInfo salesBox = new ChestSaveInfo();
    public ChestSaveInfo bedChest = new ChestSaveInfo();
    public ChestSaveInfo helperChest = new ChestSaveInfo();
    /// <summary>
    /// Set once the shop helper's chest has been handed over for the day.
    /// </summary>
    public bool helperSoldItems;
}

[Serializable]
public class BankerSaveInfo
{
    public int moneyInvested;
    /// <summary>
    /// The day the investment was made; -1 when there is none.
    /// </summary>
    public int dayAccepted = -1;
    public bool gathered;
}

[Serializable]
public class DungeonSaveInfo
{
    public ItemMaster.Culture culture = ItemMaster.Culture.Unknown;
    public int floor;
    /// <summary>
    /// The floor's layout is generated again from it.
    /// </summary>
    public int seed;
    /// <summary>
    /// Whether the floor was first made with the camp (its first visit), which its rebuilding keeps.
    /// </summary>
    public bool camp;
    public Vector3 portalPosition;
}

[Serializable]
public class AchievementsSaveInfo
{
    public List<int> crazyPeteNotesRead = new List<int>();
    public int willDeaths;
    /// <summary>
    /// Seconds played in this slot.
    /// </summary>
    public float totalPlayTime;
    /// <summary>
    /// The achievements' stats of this slot (those not global), as the achievement controller holds them.
    /// </summary>
    public Dictionary<string, float> localStats;
}

/// <summary>
/// The town board: the shop's upgrades (each with the level bought, how many levels may be bought, and the
/// first level whose unlock the player has not looked at yet) and the staff who can be hired.
/// </summary>
[Serializable]
public class TownboardSaveInfo
{
    public int shopLevel;
    public int shopUnlocked;
    public int shopSeen;
    public int salesBoxLevel;
    public int salesBoxUnlocked;
    public int salesBoxSeen;
    public int cashMachineLevel;
    public int cashMachineUnlocked;
    public int cashMachineSeen;
    public int bedLevel;
    public int bedUnlocked;
    public int bedSeen;
    public int bedChestLevel;
    public int bedChestUnlocked;
    public int bedChestSeen;

    public bool blacksmithAvailable = true;
    public bool blacksmithUnlocked;
    public bool blacksmithUnlockSeen;
    public bool blacksmithPlayedUnlockedText;
    public bool witchAvailable = true;
    public bool witchUnlocked;
    public bool witchUnlockSeen;
    public bool witchPlayedUnlockedText;
    public bool rivalAvailable;
    public bool rivalUnlocked;
    public bool rivalUnlockSeen;
    public bool rivalPlayedUnlockedText;
    public bool hawkerAvailable;
    public bool hawkerUnlocked;
    public bool hawkerUnlockSeen;
    public bool hawkerPlayedUnlockedText;
    public bool bankerAvailable;
    public bool bankerUnlocked;
    public bool bankerUnlockSeen;
    public bool bankerPlayedUnlockedText;

    public int GetShopLevel() { return shopLevel; }
    public int GetSalesBoxLevel() { return salesBoxLevel; }
    public int GetCashMachineLevel() { return cashMachineLevel; }
    public int GetBedLevel() { return bedLevel; }
    public int GetBedChestLevel() { return bedChestLevel; }

    public void UpgradeShop(int level) { shopLevel = level; }
    public void UpgradeSalesBox(int level) { salesBoxLevel = level; }
    public void UpgradeCashMachine(int level) { cashMachineLevel = level; }
    public void UpgradeBed(int level) { bedLevel = level; }
    public void UpgradeBedChest(int level) { bedChestLevel = level; }

    /// <summary>
    /// Lets the first <paramref name="count"/> upgrade levels be bought; never takes any back.
    /// </summary>
    public void UnlockShop(int count) { shopUnlocked = Mathf.Max(shopUnlocked, count); }
    public void UnlockSalesBox(int count) { salesBoxUnlocked = Mathf.Max(salesBoxUnlocked, count); }
    public void UnlockCashMachine(int count) { cashMachineUnlocked = Mathf.Max(cashMachineUnlocked, count); }
    public void UnlockBed(int count) { bedUnlocked = Mathf.Max(bedUnlocked, count); }
    public void UnlockBedChest(int count) { bedChestUnlocked = Mathf.Max(bedChestUnlocked, count); }

    /// <summary>
    /// Whether the upgrade at this index (to level index + 1) may be bought. The shop grows with the town's
    /// progress: one level for each dungeon whose boss is beaten (as HUDDebug.UpgradeShopTo lays levels and bosses
    /// out), or as far as the debug tools unlocked it; the others follow the shop's level when it is bought.
    /// </summary>
    public bool IsShopAvailable(int index) { return index < Mathf.Max(shopUnlocked, BossesBeaten()); }
    public bool IsSalesBoxAvailable(int index) { return index < salesBoxUnlocked; }
    public bool IsCashMachineAvailable(int index) { return index < cashMachineUnlocked; }
    public bool IsBedAvailable(int index) { return index < bedUnlocked; }
    public bool IsBedChestAvailable(int index) { return index < bedChestUnlocked; }

    /// <summary>
    /// The first upgrade index whose unlock has not been looked at.
    /// </summary>
    public int GetShopSeen() { return shopSeen; }
    public int GetSalesBoxSeen() { return salesBoxSeen; }
    public int GetCashMachineSeen() { return cashMachineSeen; }
    public int GetBedSeen() { return bedSeen; }
    public int GetBedChestSeen() { return bedChestSeen; }

    public void MarkShopUnlockAsSeen(int index) { shopSeen = Mathf.Max(shopSeen, index + 1); }
    public void MarkSalesBoxUnlockAsSeen(int index) { salesBoxSeen = Mathf.Max(salesBoxSeen, index + 1); }
    public void MarkCashMachineUnlockAsSeen(int index) { cashMachineSeen = Mathf.Max(cashMachineSeen, index + 1); }
    public void MarkBedUnlockAsSeen(int index) { bedSeen = Mathf.Max(bedSeen, index + 1); }
    public void MarkBedChestUnlockAsSeen(int index) { bedChestSeen = Mathf.Max(bedChestSeen, index + 1); }

    /// <summary>
    /// Unlock: the character may be hired on the town board; Upgrade: the character has been hired.
    /// </summary>
    public void UnlockBlacksmith() { blacksmithAvailable = true; }
    public void UnlockWitch() { witchAvailable = true; }
    public void UnlockRival() { rivalAvailable = true; }
    public void UnlockHawker() { hawkerAvailable = true; }

    public void UpgradeBlacksmith() { blacksmithUnlocked = true; }
    public void UpgradeWitch() { witchUnlocked = true; }
    public void UpgradeRival() { rivalUnlocked = true; }
    public void UpgradeHawker() { hawkerUnlocked = true; }
    public void UpgradeBanker() { bankerUnlocked = true; }

    public bool IsBlacksmithAvailable() { return blacksmithAvailable; }
    public bool IsWitchAvailable() { return witchAvailable; }
    public bool IsRivalAvailable() { return rivalAvailable; }
    public bool IsHawkerAvailable() { return hawkerAvailable; }
    /// <summary>
    /// The banker comes to town with the shop's second level (HUDDebug.UpgradeShopTo), or as the debug tools set.
    /// </summary>
    public bool IsBankerAvailable() { return bankerAvailable || shopLevel >= 2; }

    public bool IsBlacksmithUnlocked() { return blacksmithUnlocked; }
    public bool IsWitchUnlocked() { return witchUnlocked; }
    public bool IsRivalUnlocked() { return rivalUnlocked; }
    public bool IsHawkerUnlocked() { return hawkerUnlocked; }
    public bool IsBankerUnlocked() { return bankerUnlocked; }

    /// <summary>
    /// True while the character can be hired and the player has not looked at it yet.
    /// </summary>
    public bool HasBlacksmithUnlockToSee() { return blacksmithAvailable && !blacksmithUnlocked && !blacksmithUnlockSeen; }
    public bool HasWitchUnlockToSee() { return witchAvailable && !witchUnlocked && !witchUnlockSeen; }
    public bool HasRivalUnlockToSee() { return rivalAvailable && !rivalUnlocked && !rivalUnlockSeen; }
    public bool HasHawkerUnlockToSee() { return hawkerAvailable && !hawkerUnlocked && !hawkerUnlockSeen; }
    public bool HasBankerUnlockToSee() { return IsBankerAvailable() && !bankerUnlocked && !bankerUnlockSeen; }

    public void MarkBlacksmithUnlockAsSeen() { blacksmithUnlockSeen = true; }
    public void MarkWitchUnlockAsSeen() { witchUnlockSeen = true; }
    public void MarkRivalUnlockAsSeen() { rivalUnlockSeen = true; }
    public void MarkHawkerUnlockAsSeen() { hawkerUnlockSeen = true; }
    public void MarkBankerUnlockAsSeen() { bankerUnlockSeen = true; }

    // The bosses of the four dungeons (Golem to Tech) that the current slot records as beaten.
    static int BossesBeaten()
    {
        int beaten = 0;
        for (ItemMaster.Culture culture = ItemMaster.Culture.Golem; culture <= ItemMaster.Culture.Tech; culture++)
        {
            if ((GameManager.Instance.currentGameSlot.culturesDefeated & (1 << (int)culture)) != 0)
                beaten++;
        }
        return beaten;
    }
}
