/*
 * Serializable item definitions. ItemMaster holds the data shared by every item: name,
 * localization keys, sprite name, gold value, tier, culture, stack size and chest-generation
 * settings. Subclasses form one inheritance chain that adds equipment, ability, consumable,
 * decorative and weapon data. Display text is built on request from the keys through the I2
 * localization layer.
 */
using I2.Loc;
using UnityEngine;

[System.Serializable]
public class ItemMaster
{
    public enum Tier
    {
        Tier1, Tier2, Tier3, Tier4, Tier5
    }

    public enum Culture
    {
        Merchant, Golem, Forest, Desert, Tech, Unknown, Developer
    }

    [Header("Item Master")]
    public string name;
    /// <summary>
    /// It is prefixed with "ITEMS/" to form the localization term that displayName reads.
    /// </summary>
    public string nameKey;
    /// <summary>
    /// ItemDatabase.GetSprite loads the asset with this name from the asset bundle.
    /// </summary>
    public string worldSpriteName;
    public string description;
    public string descriptionKey;
    /// <summary>
    /// ItemPriceManager.GetCorrectPrice returns this value when an item is untracked or has no
    /// recipe.
    /// </summary>
    public int goldValue;
    public Tier tier;
    public Culture culture;
    public int maxStack;

    [Header("Chest Generation")]
    public bool canAppearInChest;
    public float chestWeight;
    public int minChestStack, maxChestStack;
    public int fixedChestStack;

    public string displayName
    {
        get
        {
            // Contains is a substring match, so a code such as "ja-JP" takes the first branch and
            // "zh-TW" does not. Those three languages pass 9 instead of 10 as the second argument.
            if (LocalizationManager.CurrentLanguageCode.Contains("ja") || LocalizationManager.CurrentLanguageCode.Contains("zh-CN") || LocalizationManager.CurrentLanguageCode.Contains("ko")) return EvsaLin.Languages.I2.Localization.Get("ITEMS/" + nameKey, 9);

            else return EvsaLin.Languages.I2.Localization.Get("ITEMS/" + nameKey, 10);
        }
    }
    public string displayDescription
    {
        get
        {
            // Uses the same language test as displayName, applied to descriptionKey.
            if (LocalizationManager.CurrentLanguageCode.Contains("ja") || LocalizationManager.CurrentLanguageCode.Contains("zh-CN") || LocalizationManager.CurrentLanguageCode.Contains("ko")) return EvsaLin.Languages.I2.Localization.Get("ITEMS/" + descriptionKey, 9);
            else return EvsaLin.Languages.I2.Localization.Get("ITEMS/" + descriptionKey, 10);
        }
    }
}

[System.Serializable]
public class EquipmentItemMaster : ItemMaster
{
    [Header("Equipment Master")]
    public string inGameArtPrefabName;
    /// <summary>
    /// Count is the last member, so (int)EquipmentSlot.Count equals 6, the number of slots declared
    /// before it.
    /// </summary>
    public enum EquipmentSlot { Head, Body, Boots, Weapon, Ability, Potion, Count }
    public EquipmentSlot equipmentSlot;
    public StatsModificator stats;
}

[System.Serializable]
public class AbilityItemMaster : EquipmentItemMaster
{
    [Header("Ability Master")]
    public float cooldown;
    public string guiSpriteName;
}
[System.Serializable]
public class ConsumableItemMaster : EquipmentItemMaster
{
    [Header("Consumable Master")]
    public string consumableEffectName;
}

/// <summary>
/// A consumable item that gets consumed without need to be activated manually.
/// </summary>
[System.Serializable]
public class AutoConsumableItemMaster : ConsumableItemMaster
{
}

/// <summary>
/// A comsumable item used to decorate the shop.
/// </summary>
[System.Serializable]
public class DecorativeItemMaster : AutoConsumableItemMaster
{
    [Header("Decorative Master")]
    public string decorativePrefabName;
    public enum DecorationPlace { Wall, Table, }
    public DecorationPlace place;
    public bool isFromBoss;
    /// <summary>
    /// Nested and marked serializable, so its values are stored inline as part of the decorative
    /// item's data.
    /// </summary>
    [System.Serializable]
    public class ShopStatMod
    {
        public float fasterWalkers;
        public float generousCustomers, repelThieves, luxury, longerDays, patientCustomers, overcapacity, delay;
    }
    public ShopStatMod shopStats;
}

[System.Serializable]
public class WeaponEquipmentMaster : EquipmentItemMaster
{
    /// <summary>
    /// None comes first, so a weaponType that is never set defaults to None.
    /// </summary>
    public enum WeaponType { None, ShortSword, BigSword, Spear, Gloves, Bow }
    [Header("Weapon Master")]
    public WeaponType weaponType;
    public float mainAttackCooldown;
    public float secondaryAttackCooldown;
    public float mainAttackPushBackwardsForce;
    public float secondaryAttackPushBackwardsForce;
    /// <summary>
    /// The field initializer gives each new instance a multiplier of 2.
    /// </summary>
    public float secondaryAttackDamageMultiplier = 2.0f;

    public string mainAttackEffectCombo1;
    public string mainAttackEffectCombo2;
    public string mainAttackEffectCombo3;
    public string secondaryAttackEffect;
    public string secondaryAttackChargedEffect;
    public string missAttackEffect;

    public string combatEffect;
}

[System.Serializable]
public class BowWeaponMaster : WeaponEquipmentMaster
{
    [Header("Bow Master")]
    public string arrowPrefabName;
    public float mainAttackArrowReackTime;
    public float secondaryAttackArrowReachTime;
}
[System.Serializable]
public class ShortSwordWeaponMaster : WeaponEquipmentMaster
{
    public int shieldHits;
}
[System.Serializable]
public class BigSwordWeaponMaster : WeaponEquipmentMaster
{

}
[System.Serializable]
public class GlovesWeaponMaster : WeaponEquipmentMaster
{

}
[System.Serializable]
public class SpearWeaponMaster : WeaponEquipmentMaster
{

}
