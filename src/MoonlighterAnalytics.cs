/*
 * Builds analytics events for tutorials, dungeon runs, the hero, enemies, crafting traders and
 * menus, and hands them to AnalyticsManager.LogEvent. Every method fills one shared parameter
 * dictionary with category, action, label and value, and the action string also serves as the
 * event name. Richer events also fill shared dimension and metric dictionaries, keyed by the enum
 * numbers below. The dictionaries are written whether or not isEnabled is set; when it is false,
 * only the LogEvent call is skipped. All methods reuse the same three static dictionaries and pass
 * those instances themselves, so each call overwrites whatever keys it sets.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MoonlighterAnalytics
{
    //GLOBAL
    public static bool isEnabled = false;

    /// <summary>
    /// Holds category, action, label and value for the event being built. Every path that logs sets
    /// all four keys first, so an earlier call's values are overwritten before anything is sent.
    /// </summary>
    private static Dictionary<string, object> simpleEventParams = new Dictionary<string, object>();
    /// <summary>
    /// Numeric measurements keyed by the int value of a Metrics member. The values are floats, so
    /// the int counts and amounts stored here are widened implicitly.
    /// </summary>
    private static Dictionary<int, float> metrics = new Dictionary<int, float>();
    /// <summary>
    /// Text attributes keyed by the int value of a Dimensions member. Every method that fills it
    /// clears it first, so only that event's keys are present.
    /// </summary>
    private static Dictionary<int, string> dimensions = new Dictionary<int, string>();

    public enum Metrics
    {
        /// <summary>
        /// These explicit numbers are the keys actually placed in the dictionaries, so changing
        /// them changes which slot each value is sent under.
        /// </summary>
        NUM_ITEMS = 1, NUM_POTIONS = 2, REMAINING_HEALTH = 3, REMAINING_GOLD = 4, FLOOR = 5
    }
    public enum Dimensions
    {
        ROOM_NAME = 1, ENEMY_NAME = 2, DUNGEON_CULTURE = 3, WEAPON_NAME = 4
    }

    //TUTORIALS
    public static void TutorialFirstDungeonFinished()
    {
        simpleEventParams["category"] = "Tutorial";
        simpleEventParams["action"] = "tutorial_first_dungeon_finished";
        simpleEventParams["label"] = string.Empty;
        // Simple events carry no numeric value, so value is 0 and label is empty. Only the
        // category and action distinguish them.
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void TutorialShopFinished()
    {
        simpleEventParams["category"] = "Tutorial";
        simpleEventParams["action"] = "tutorial_shop_finished";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void TutorialFinished()
    {
        simpleEventParams["category"] = "Tutorial";
        simpleEventParams["action"] = "tutorial_finished";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }

    public static void EnemyKilled(string enemyName)
    {
        // Clearing first drops any room, culture or weapon entries an earlier event left, so only
        // ENEMY_NAME goes with this event.
        dimensions.Clear();
        dimensions[(int)Dimensions.ENEMY_NAME] = enemyName;

        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["action"] = "enemy_killed";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        // Sent under the Dungeon category with one dimension, while EnemyKilledLogEvent sends the
        // same action under Enemy with weapon, culture and enemy dimensions.
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions);
    }

        //DUNGEON

    public static void GoToDungeonLogEvent()
    {
        //log go inside dungeon
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["action"] = "go_to_dungeon";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        // This is the first of two events. The second reuses the same dictionary and replaces only
        // the action, and only when a TimeManagerV2 instance exists. Without one, go_to_dungeon is
        // sent again unchanged.
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);

        //log night/day
        if (TimeManagerV2.Instance)
        {
            // Only Morning counts as day; every other DayTime value logs go_to_dungeon_night.
            if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
                simpleEventParams["action"] = "go_to_dungeon_day";
            else
                simpleEventParams["action"] = "go_to_dungeon_night";
        }
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void DungeonLoadedLogEvent(int level)
    {
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;

        // DungeonLoadedLogEvent(1) logs arrived_second_floor and DungeonLoadedLogEvent(2) logs
        // arrived_third_floor. Any other level, such as 0 or 3, logs nothing but still overwrites
        // category, label and value.
        if (level == 1)
        {
            simpleEventParams["action"] = "arrived_second_floor";
            if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
        }
        else if (level == 2)
        {
            simpleEventParams["action"] = "arrived_third_floor";
            if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
        }
    }
    public static void EnterBossRoomLogEvent()
    {
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "arrived_boss_room";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void WandererLogEvent()
    {
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "wanderer_appears";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void FellOnHoleLogEvent()
    {
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "fell_on_hole";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void MirrorUsed(string itemName, int moneyReceived)
    {
        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["action"] = "mirror_used";
        // The label carries the item name and the value carries the money received. For example, a
        // call with 150 money sends value 150 under the mirror_used action.
        simpleEventParams["label"] = itemName;
        simpleEventParams["value"] = moneyReceived;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void UsedPendantLogEvent()
    {
        // HeroMerchant.Instance and its inventory and stats must exist when this runs, since none
        // of them is null-checked before use.
        HeroMerchant hero = HeroMerchant.Instance; //get hero info
        int dungeonLevel = hero.GetDungeonLevel();
        // The room name becomes empty when there is no DungeonManager instance or it has no
        // current room.
        string roomName = DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom ? DungeonManager.Instance.currentDungeonRoom.roomInfo.name : string.Empty;
        string mobName = hero.GetLastObjectToDealDamage();
        int numItems = hero.heroMerchantInventory.GetBagItemCount();
        ItemStack potionStack = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
        // With no equipped potion stack, the potion count is recorded as zero.
        int numPotions = potionStack ? potionStack.Quantity : 0;
        int gold = (int)hero.heroMerchantStats.gold.Value;
        int hp = (int)hero.heroMerchantStats.currentHealth.Value;

        // Both dictionaries are cleared so entries from earlier events are not sent with this
        // snapshot of the hero.
        dimensions.Clear();
        dimensions[(int)Dimensions.ENEMY_NAME] = mobName;
        dimensions[(int)Dimensions.ROOM_NAME] = roomName;
        metrics.Clear();
        metrics[(int)Metrics.FLOOR] = dungeonLevel;
        metrics[(int)Metrics.NUM_POTIONS] = numPotions;
        metrics[(int)Metrics.NUM_ITEMS] = numItems;
        metrics[(int)Metrics.REMAINING_GOLD] = gold;
        metrics[(int)Metrics.REMAINING_HEALTH] = hp;

        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = "used_pendant";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "used_pendant";
        // This sends all three dictionaries: five metrics and two dimensions describing the hero
        // at the moment of use.
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions, metrics);
    }
    public static void UsedPortalLogEvent()
    {
        // Gathers the same hero snapshot as UsedPendantLogEvent. Only the label and action differ.
        HeroMerchant hero = HeroMerchant.Instance; //get hero info
        int dungeonLevel = hero.GetDungeonLevel();
        string roomName = DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom ? DungeonManager.Instance.currentDungeonRoom.roomInfo.name : string.Empty;
        string mobName = hero.GetLastObjectToDealDamage();
        int numItems = hero.heroMerchantInventory.GetBagItemCount();
        ItemStack potionStack = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
        int numPotions = potionStack ? potionStack.Quantity : 0;
        int gold = (int)hero.heroMerchantStats.gold.Value;
        int hp = (int)hero.heroMerchantStats.currentHealth.Value;

        dimensions.Clear();
        dimensions[(int)Dimensions.ENEMY_NAME] = mobName;
        dimensions[(int)Dimensions.ROOM_NAME] = roomName;
        metrics.Clear();
        metrics[(int)Metrics.FLOOR] = dungeonLevel;
        metrics[(int)Metrics.NUM_POTIONS] = numPotions;
        metrics[(int)Metrics.NUM_ITEMS] = numItems;
        metrics[(int)Metrics.REMAINING_GOLD] = gold;
        metrics[(int)Metrics.REMAINING_HEALTH] = hp;

        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = "used_portal";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "used_portal";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions, metrics);
    }
    public static void UnlockChest()
    {
        dimensions.Clear();
        // The culture comes from the dungeon manager, or falls back to the Merchant culture when
        // no DungeonManager instance exists.
        dimensions[(int)Dimensions.DUNGEON_CULTURE] = DungeonManager.Instance ? DungeonManager.Instance.culture.ToString() : ItemMaster.Culture.Merchant.ToString();

        simpleEventParams["category"] = "Dungeon";
        simpleEventParams["label"] = "unlock_chest";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "unlock_chest";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions);
    }

        //WILL
    public static void OpenInventory()
    {
        simpleEventParams["category"] = "Will";
        simpleEventParams["action"] = "open_inventory";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void OpenBook()
    {
        simpleEventParams["category"] = "Will";
        simpleEventParams["action"] = "open_book";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }

    public static void DeathLogEvent()
    {
        HeroMerchant hero = HeroMerchant.Instance; //get hero info
        int dungeonLevel = hero.GetDungeonLevel();
        string roomName = DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom ? DungeonManager.Instance.currentDungeonRoom.roomInfo.name : string.Empty;
        string mobName = hero.GetLastObjectToDealDamage();
        int numItems = hero.heroMerchantInventory.GetBagItemCount();
        ItemStack potionStack = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
        int numPotions = potionStack ? potionStack.Quantity : 0;
        // The gold held at the moment of death is recorded here and stored under REMAINING_GOLD.
        int goldLost = (int)hero.heroMerchantStats.gold.Value;

        dimensions.Clear();
        dimensions[(int)Dimensions.ENEMY_NAME] = mobName;
        dimensions[(int)Dimensions.ROOM_NAME] = roomName;
        // No REMAINING_HEALTH metric is set here. Because of the clear above, a health value left
        // by an earlier pendant or portal event is not carried over.
        metrics.Clear();
        metrics[(int)Metrics.FLOOR] = dungeonLevel;
        metrics[(int)Metrics.NUM_POTIONS] = numPotions;
        metrics[(int)Metrics.NUM_ITEMS] = numItems;
        metrics[(int)Metrics.REMAINING_GOLD] = goldLost;

        simpleEventParams["category"] = "Will";
        simpleEventParams["label"] = "death_on_dungeon";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "death_on_dungeon";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions, metrics);
    }

    //COMBAT
    public static void EnemySpawnLogEvent(string enemyName)
    {
        dimensions.Clear();
        dimensions[(int)Dimensions.ENEMY_NAME] = enemyName;

        metrics.Clear();
        // The floor falls back to 0 without a dungeon manager. It is read from
        // DungeonManager.level, whereas the hero-snapshot events use GetDungeonLevel.
        metrics[(int)Metrics.FLOOR] = DungeonManager.Instance ? DungeonManager.Instance.level : 0;

        simpleEventParams["category"] = "Enemy";
        simpleEventParams["label"] = "enemy_appeared";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "enemy_appeared";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions, metrics);
    }
    public static void EnemyKilledLogEvent(string enemyName)
    {
        // The weapon name comes from the master of the equipped weapon's ItemStack. It is empty
        // when there is no controller or no equipped weapon.
        string weaponName = HeroMerchant.Instance.heroMerchantController && HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon
            ? HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon.GetComponent<ItemStack>().master.name : string.Empty;

        dimensions.Clear();
        dimensions[(int)Dimensions.WEAPON_NAME] = weaponName;
        dimensions[(int)Dimensions.DUNGEON_CULTURE] = DungeonManager.Instance ? DungeonManager.Instance.culture.ToString() : ItemMaster.Culture.Merchant.ToString();
        dimensions[(int)Dimensions.ENEMY_NAME] = enemyName;

        simpleEventParams["category"] = "Enemy";
        simpleEventParams["label"] = "enemy_killed";
        simpleEventParams["value"] = 0;
        simpleEventParams["action"] = "enemy_killed";
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams, dimensions, metrics);
    }

    //TRADERS
    public static void BlacksmithOpenPanelLogEvent()
    {
        simpleEventParams["category"] = "Blacksmith";
        simpleEventParams["action"] = "open_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void BlacksmithClosePanelLogEvent()
    {
        simpleEventParams["category"] = "Blacksmith";
        simpleEventParams["action"] = "close_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    /// <summary>
    /// Crafting events put the item name in label and the caller's number in value. The blacksmith,
    /// witch and LeRetalier all share the craft_item action and differ only by category.
    /// </summary>
    public static void BlacksmithCraftItemLogEvent(string itemName, int value)
    {
        simpleEventParams["category"] = "Blacksmith";
        simpleEventParams["action"] = "craft_item";
        simpleEventParams["label"] = itemName;
        simpleEventParams["value"] = value;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }

    public static void WitchOpenPanelLogEvent()
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "open_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void WitchOpenEnchantmentPanelLogEvent()
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "open_Enchantment";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void WitchClosePanelLogEvent()
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "close_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void WitchEnchantLogEvent(string itemName, int value)
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "enchant_item";
        // The enchant event uses the same label and value layout as the craft events.
        simpleEventParams["label"] = itemName;
        simpleEventParams["value"] = value;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void WitchCraftItemLogEvent(string itemName, int value)
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "craft_item";
        simpleEventParams["label"] = itemName;
        simpleEventParams["value"] = value;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }

    public static void LeRetalierOpenPanelLogEvent()
    {
        simpleEventParams["category"] = "LeRetalier";
        simpleEventParams["action"] = "open_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void LeRetalierClosePanelLogEvent()
    {
        simpleEventParams["category"] = "LeRetalier";
        simpleEventParams["action"] = "close_UI";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void LeRetalierCraftItemLogEvent(string itemName, int value)
    {
        simpleEventParams["category"] = "LeRetalier";
        simpleEventParams["action"] = "craft_item";
        simpleEventParams["label"] = itemName;
        simpleEventParams["value"] = value;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }

    public static void OpenPausePanelLogEvent()
    {
        // OpenPausePanelLogEvent is the only event sent under the General category.
        simpleEventParams["category"] = "General";
        simpleEventParams["action"] = "open_pause";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
    public static void OpenOptionPanelLogEvent()
    {
        simpleEventParams["category"] = "Witch";
        simpleEventParams["action"] = "open_options";
        simpleEventParams["label"] = string.Empty;
        simpleEventParams["value"] = 0;
        if (isEnabled) AnalyticsManager.LogEvent(simpleEventParams["action"].ToString(), simpleEventParams);
    }
}
