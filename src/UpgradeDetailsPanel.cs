using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows what a blacksmith recipe or a witch enchantment makes: the resulting item's name, stats
/// and cost. For a blacksmith upgrade it also compares against one of the hero's copies of the
/// item upgraded, and next/previous step through those copies.
/// </summary>
public class UpgradeDetailsPanel : MonoBehaviour
{
    public Text textName;
    public Text textHealth;
    public Text textStrength;
    public Text textArmor;
    public Text textSpeed;
    public Text textCost;

    private ItemMaster _item;
    private List<ItemStack> _ownedItems = new List<ItemStack>();
    private int _ownedIndex;
    private Recipe _recipe;
    private EnchantmentRecipe _enchantment;
    private int _enchantmentLevel;
    private float _priceMod = 1f;

    public void DetailItem(ItemMaster item, Recipe recipe, float priceMod = 1f)
    {
        Detail(item, null, recipe, null, 0, priceMod);
    }

    /// <summary>
    /// item is the ingredient upgraded and ownedItems the hero's copies of it.
    /// </summary>
    public void DetailItem(ItemMaster item, List<ItemStack> ownedItems, Recipe recipe)
    {
        Detail(item, ownedItems, recipe, null, 0, 1f);
    }

    public void DetailItem(ItemMaster item, int enchantmentLevel, EnchantmentRecipe enchantment)
    {
        Detail(item, null, null, enchantment, enchantmentLevel, 1f);
    }

    public void DetailNextItem()
    {
        // An empty list would make the modulo below divide by zero.
        if (_ownedItems.Count == 0) return;
        _ownedIndex = (_ownedIndex + 1) % _ownedItems.Count;
        Refresh();
    }

    public void DetailPreviousItem()
    {
        if (_ownedItems.Count == 0) return;
        // Count is added first so the result never goes negative: index 0 of 3 gives (0 + 3 - 1) %
        // 3 = 2, the last copy.
        _ownedIndex = (_ownedIndex + _ownedItems.Count - 1) % _ownedItems.Count;
        Refresh();
    }

    private void Detail(ItemMaster item, List<ItemStack> ownedItems, Recipe recipe, EnchantmentRecipe enchantment, int enchantmentLevel, float priceMod)
    {
        _item = item;
        // A new list of only the entries that test true, so later changes to the caller's list
        // cannot move _ownedIndex out of range.
        _ownedItems = ownedItems != null ? ownedItems.FindAll(x => x) : new List<ItemStack>();
        _ownedIndex = 0;
        _recipe = recipe;
        _enchantment = enchantment;
        _enchantmentLevel = enchantmentLevel;
        _priceMod = priceMod;
        Refresh();
    }

    private void Refresh()
    {
        // With a recipe the crafted item is shown; for an enchantment, the item itself.
        ItemMaster result = _recipe != null ? _recipe.GetCraftedItem() : _item;
        EquipmentItemMaster equipment = result as EquipmentItemMaster;
        if (result == null)
        {
            SetTexts(string.Empty, null, null, string.Empty);
            return;
        }

        StatsModificator stats = new StatsModificator();
        string name = result.displayName;
        int cost = 0;
        if (equipment != null && equipment.stats != null)
        {
            Add(stats, equipment.stats);
        }
        if (_enchantment != null)
        {
            // The item as it will be after this enchantment, one level up.
            Add(stats, _enchantment.stats);
            // Level 2 gives three plus signs, as in "Sword +++".
            name += " " + new string('+', _enchantmentLevel + 1);
            cost = _enchantment.labourCost;
        }
        else if (_recipe != null)
        {
            // The cast truncates: a cost of 99 at priceMod 1.5 shows 148, not 149. An
            // enchantment's labour cost is never scaled by priceMod.
            cost = (int)(_recipe.GetTotalCost() * _priceMod);
        }

        StatsModificator owned = null;
        // The comparison needs an owned copy with equipment; otherwise the stats show without a
        // change.
        if (_ownedItems.Count > 0 && _ownedItems[_ownedIndex].Equipment)
        {
            owned = new StatsModificator();
            Add(owned, _ownedItems[_ownedIndex].Equipment.equipmentMaster.stats);
        }
        // A cost of zero or less leaves the cost text empty.
        SetTexts(name, stats, owned, cost > 0 ? cost.ToString("N0") : string.Empty);
    }

    private void SetTexts(string name, StatsModificator stats, StatsModificator owned, string cost)
    {
        if (textName) textName.text = name;
        if (textCost) textCost.text = cost;
        // Null stats, from a missing result item, blank every stat text.
        SetStat(textHealth, stats == null ? (int?)null : stats.health, owned == null ? (int?)null : owned.health);
        SetStat(textStrength, stats == null ? (int?)null : stats.strength, owned == null ? (int?)null : owned.strength);
        SetStat(textArmor, stats == null ? (int?)null : stats.armor, owned == null ? (int?)null : owned.armor);
        SetStat(textSpeed, stats == null ? (int?)null : stats.speed, owned == null ? (int?)null : owned.speed);
    }

    /// <summary>
    /// "30 (+5)": the resulting value and, against an owned copy, the change.
    /// </summary>
    private static void SetStat(Text text, int? value, int? owned)
    {
        if (!text) return;
        if (!value.HasValue)
        {
            text.text = string.Empty;
            return;
        }
        text.text = value.Value.ToString("N0");
        // An equal value shows no bracket. N0 already puts the minus on a drop, so 30 against 35
        // gives "30 (-5)".
        if (owned.HasValue && owned.Value != value.Value)
        {
            int change = value.Value - owned.Value;
            text.text += " (" + (change > 0 ? "+" : string.Empty) + change.ToString("N0") + ")";
        }
    }

    private static void Add(StatsModificator to, StatsModificator from)
    {
        if (from == null) return;
        to.health += from.health;
        to.strength += from.strength;
        to.armor += from.armor;
        to.speed += from.speed;
        to.intelligence += from.intelligence;
    }
}
