/*
 * Holds the hero's bag and equipped items. The bag is an array of slots sized from the "bagSize"
 * constant, and equipment is an eight-entry list indexed by the EquipmentSlot enum. Awake must run
 * before Init, because Init clears the index dictionary that Awake creates. Init then builds the
 * slots, restores both containers from the current game slot and subscribes to save events.
 * Changes to the bag go through SetItem, and changes to equipment go through
 * SetEquippedItemByType; both send per-stack container events, raise the static events, reparent
 * the stack and keep the bag index current. Two weapon sets share the weapon and ability slots,
 * and _currentWeaponSet decides which pair receives equip and unequip events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroMerchantInventory : MonoBehaviour
{
    /// <summary>
    /// Raised by SetItem after a stack has been stored in a bag slot, with that slot's index.
    /// </summary>
    public static event Action<ItemStack, int> OnItemAddedToInventory;

    /// <summary>
    /// Receives only a bag slot index. It is raised when a slot's flags change, when TryAddItem
    /// merges quantity into an existing stack, and by RefreshSlotAt.
    /// </summary>
    public static event Action<int> OnItemChanged;

    /// <summary>
    /// Raised by SetItem when a filled slot is cleared with null. It fires before the slot is
    /// emptied, so the stack it passes still sits in the slot.
    /// </summary>
    public static event Action<ItemStack, int> OnItemRemovedFromInventory;

    /// <summary>
    /// Raised by SetEquippedItemByType for every slot type, including the weapon and ability slots
    /// of the inactive set, unlike the stack's own SendEquippedEvent.
    /// </summary>
    public static event Action<ItemStack, HeroMerchantInventory.EquipmentSlot> OnItemEquipped;

    public static event Action<ItemStack, HeroMerchantInventory.EquipmentSlot> OnItemUnequipped;

    /// <summary>
    /// Raised by EquipWeaponSet after _currentWeaponSet has taken the new value, so listeners read
    /// the set now active.
    /// </summary>
    public static event Action<int> OnEquippedWeaponSetChange;

    [Header("-Hero Inventory")]
    public List<ItemStack> equippedItems;
    /// <summary>
    /// Created by Init with one InventorySlot per unit of "bagSize". Each slot holds at most one
    /// stack and carries the blocked, safe and affected flags.
    /// </summary>
    public InventorySlot[] slots;
    /// <summary>
    /// Every stack placed in the bag is reparented under this object by SetItem, keeping its world
    /// position.
    /// </summary>
    public GameObject bagInventoryParent;
    /// <summary>
    /// The equipment parents are chosen by GetEquipmentParentGameObjectByType; both weapon slots
    /// share weaponParent and both ability slots share abilityParent.
    /// </summary>
    public GameObject headParent;
    public GameObject bodyParent;
    public GameObject bootsParent;
    public GameObject weaponParent;
    public GameObject abilityParent;
    public GameObject potionParent;
    /// <summary>
    /// 0 makes Weapon1 and Ability1 the active pair, and 1 makes the 2 slots active. Init reads it
    /// from the game slot and GameManager_OnSave writes it back.
    /// </summary>
    private int _currentWeaponSet;
    public const int width = 5;
    public const int height = 4;
    /// <summary>
    /// Read only by RefreshArmorEnabled, which applies it to the head, body and boots slots.
    /// </summary>
    private bool _showArmor;
    /// <summary>
    /// Maps each item master to the bag slot indexes where SetItem stored a stack of it. Quantity
    /// merged into a stack that is already in a slot leaves the entry unchanged, because that index
    /// is already recorded.
    /// </summary>
    private Dictionary<ItemMaster, HashSet<int>> _itemIndex;
    /// <summary>
    /// Counts filled bag slots whatever their flags, so 3 filled slots out of 20 give 3, the same
    /// as GetBagItemCount().
    /// </summary>
    public int OccupiedSlots
    {
        get
        {
            int num = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                // Unity's bool conversion treats a destroyed stack as empty, as well as a null
                // one.
                if (slots[i].item)
                {
                    ++num;
                }
            }
            return num;
        }
    }

    private void Awake()
    {
        // Created here rather than in Init because Init only clears it, and it must already exist
        // at that point.
        _itemIndex = new Dictionary<ItemMaster, HashSet<int>>();
    }

    /// <summary>
    /// The order matters here. The slots must exist before SetInitialItems writes to them and
    /// before SetDefaultSafeCondition reads them. The weapon set is read before the equipped items
    /// are restored, so only the active pair gets equip events.
    /// </summary>
    public void Init()
    {
        // SetInitialItems and SetDefaultSafeCondition read this constant again and index slots
        // with it, so it has to match the array length.
        int integer = Constants.GetInt("bagSize");
        slots = new InventorySlot[integer];
        for (int index = 0; index < integer; ++index)
        {
            slots[index] = new InventorySlot();
            slots[index].SetItem(null);
        }
        // Adds one entry for each slot from Head to Potion; Count is not a real slot.
        for (int index = 0; index < 8; ++index) equippedItems.Add(null);
        _currentWeaponSet = GameManager.Instance.currentGameSlot.equippedWeaponSet;
        _itemIndex.Clear();
        SetInitialItems();
        SetInitialEquippedItems();
        SetDefaultSafeCondition();
        // Both save directions use the same handler, so entering and leaving a dungeon persist the
        // same state.
        GameManager.Instance.OnSaveToDungeon += new Action<GameSlot>(GameManager_OnSave);
        GameManager.Instance.OnSaveFromDungeon += new Action<GameSlot>(GameManager_OnSave);
    }

    /// <summary>
    /// Collects the equipped stacks in the requested slots, in the order given, then every bag
    /// stack whose master maps to any requested slot. Asking for Weapon1 returns the Weapon1 stack
    /// plus every bag weapon, because weapon masters map to both Weapon1 and Weapon2.
    /// </summary>
    public List<ItemStack> GetAllItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<HeroMerchantInventory.EquipmentSlot> typesList = new List<HeroMerchantInventory.EquipmentSlot>(types);
        List<ItemStack> itemStackList = new List<ItemStack>();
        for (int index = 0; index < types.Length; ++index)
        {
            HeroMerchantInventory.EquipmentSlot equipmentSlot = types[index];
            if (equippedItems[(int)equipmentSlot])
            {
                ItemStack equippedItem = equippedItems[(int)equipmentSlot];
                if (equippedItem) itemStackList.Add(equippedItems[(int)equipmentSlot]);
            }
        }
        for (int index = 0; index < slots.Length; ++index)
        {
            // FindIndex returns something other than -1 when at least one slot the item can use is
            // among the requested types.
            if (slots[index].item && GetEquipmentSlotsByItem(slots[index].item.master).FindIndex((Predicate<HeroMerchantInventory.EquipmentSlot>)(x => typesList.Contains(x))) != -1)
                itemStackList.Add(slots[index].item);
        }
        return itemStackList;
    }

    /// <summary>
    /// Appends matches to the caller's list without clearing it, first from equipment and then from
    /// the bag, comparing masters by reference. A null master leaves the list untouched.
    /// </summary>
    public void GetAllItemsNonAlloc(ItemMaster searchItem, List<ItemStack> result)
    {
        if (searchItem == null) return;

        ItemStack itstk = null;
        for (int i = 0; i < 8; ++i)
        {
            if (equippedItems[i])
            {
                itstk = equippedItems[i].GetComponent<ItemStack>();
                if (searchItem == itstk.master)
                {
                    result.Add(itstk);
                }
            }
        }
        for (int i = 0; i < slots.Length; ++i)
        {
            if (slots[i].item)
            {
                itstk = slots[i].item;
                if (searchItem == itstk.master)
                {
                    result.Add(itstk);
                }
            }
        }
    }

    /// <summary>
    /// Writes one entry for every bag slot, empty ones included, so a position in willInventory
    /// equals a slot index. Likewise a position in willEquippedItems equals an EquipmentSlot value.
    /// SetInitialItems and SetInitialEquippedItems rely on these positions when restoring.
    /// </summary>
    private void GameManager_OnSave(GameSlot obj)
    {
        obj.equippedWeaponSet = _currentWeaponSet;
        // Clearing first keeps the saved lists from growing each time the game is saved.
        obj.willInventory.Clear();
        for (int index = 0; index < slots.Length; ++index)
        {
            ItemSaveInfo itemSaveInfo = new ItemSaveInfo(slots[index].item);
            obj.willInventory.Add(itemSaveInfo);
        }
        obj.willEquippedItems.Clear();
        for (int index = 0; index < equippedItems.Count; ++index)
        {
            ItemSaveInfo itemSaveInfo = new ItemSaveInfo(equippedItems[index]);
            obj.willEquippedItems.Add(itemSaveInfo);
        }
        // The cast to int truncates, so 12.9 gold is saved as 12.
        obj.willGold = (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value;
    }

    /// <summary>
    /// Matches on master, not on the exact stack, so any stack of the same item counts. The loop
    /// condition stops at the first match.
    /// </summary>
    public bool HasItemInBag(GameObject itemGO)
    {
        if (itemGO == null) return false;
        ItemStack itemStack = itemGO.GetComponent<ItemStack>();
        if (itemStack == null) return false;

        bool result = false;
        for (int i = 0; i < slots.Length && !result; ++i)
        {
            InventorySlot invSlo = slots[i];
            result = invSlo.item && invSlo.item.master == itemStack.master;
        }
        return result;
    }

    internal InventorySlot GetInventorySlot(int index)
    {
        // An out-of-range index returns null instead of throwing.
        if (index < 0 || index >= slots.Length) return null;
        return slots[index];
    }

    /// <summary>
    /// Takes the slot number from the item's equipment master and compares that equipped entry with
    /// the item's Equipment component; a GameObject without Equipment returns false.
    /// </summary>
    public bool HasItemEquipped(GameObject item)
    {
        Equipment equipment = item.GetComponent<Equipment>();
        return equipment != null && equippedItems[(int)equipment.equipmentMaster.equipmentSlot] == equipment;
    }

    /// <summary>
    /// Returns false and changes nothing for an out-of-range or blocked index. Otherwise it returns
    /// true, even when clearing an already empty slot. Removal events and _itemIndex cleanup run
    /// only when stack is null, so placing a stack over an existing one does neither for the old
    /// stack.
    /// </summary>
    public bool SetItem(ItemStack stack, int index)
    {
        if (index < 0 || index >= slots.Length) return false;
        InventorySlot slot = slots[index];
        if (slot.isBlocked) return false;
        ItemStack item = slot.item;
        if (item != null && stack == null)
        {
            item.SendRemovedFromContainerEvent();
            item.SendRemovedFromHeroInventoryEvent();
            if (OnItemRemovedFromInventory != null)
                OnItemRemovedFromInventory(item, index);
            // This runs before the slot changes, while item.master can still be read from the
            // outgoing stack.
            _itemIndex[item.master].Remove(index);
        }
        slot.SetItem(stack);
        // Checking slot.item confirms that the slot actually holds the new stack before events are
        // sent and the index is updated.
        if (slot.item != null && stack != null)
        {
            stack.Hide();
            stack.SendAddedToHeroInventoryEvent();
            stack.SendAddedToContainerEvent();
            stack.SetParent(bagInventoryParent.transform, true);
            if (!_itemIndex.ContainsKey(stack.master)) _itemIndex.Add(stack.master, new HashSet<int>());
            _itemIndex[stack.master].Add(index);
            if (OnItemAddedToInventory != null)
                OnItemAddedToInventory(stack, index);
        }
        return true;
    }

    //Provides list of indexes for any slot containing the given item
    public List<int> GetItemIndexes(ItemMaster master)
    {
        if (!_itemIndex.ContainsKey(master)) return new List<int>();
        return new List<int>(_itemIndex[master]);
    }

    /// <summary>
    /// Returns null both for an index out of range and for an empty slot.
    /// </summary>
    public ItemStack GetItem(int index)
    {
        if (index < 0 || index >= slots.Length) return null;
        return slots[index].item;
    }

    /// <summary>
    /// Returns the first slot that is empty and not blocked, or -1 if there is none. Safe flags are
    /// ignored: with slot 0 filled, slot 1 blocked and slot 2 empty, the result is 2.
    /// </summary>
    public int GetFreeSlot()
    {
        int freeSlot = -1;
        for (int i = 0; i < slots.Length && freeSlot == -1; ++i)
        {
            InventorySlot invSlo = slots[i];
            if (!invSlo.item && !invSlo.isBlocked)
            {
                freeSlot = i;
            }
        }
        return freeSlot;
    }

    public bool IsSlotBlocked(int index)
    {
        // An out-of-range index counts as blocked, so callers treat it as unusable.
        if (index < 0 || index >= slots.Length) return true;
        return slots[index].isBlocked;
    }

    public void BlockSlot(int index)
    {
        // An index out of range returns before raising the event, so listeners never see an
        // invalid index.
        if (index < 0 || index >= slots.Length) return;
        slots[index].isBlocked = true;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    public void UnblockSlot(int index)
    {
        if (index < 0 || index >= slots.Length) return;
        slots[index].isBlocked = false;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    /// <summary>
    /// Marks a slot safe, which DenySlot undoes. The not-safe methods (DropAllNotSafeItems,
    /// GetAllNotSafeItems, RemoveAllNotSafeItems) skip safe slots.
    /// </summary>
    public void SecureSlot(int index)
    {
        if (index < 0 || index >= slots.Length) return;
        slots[index].isSafe = true;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    /// <summary>
    /// This flag is cleared one slot at a time by UnsetAffectedSlot, or for all slots by
    /// ResetAffectedSlots, which raises no event.
    /// </summary>
    public void SetAffectedSlot(int index)
    {
        if (index < 0 || index >= slots.Length) return;
        slots[index].isAffected = true;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    public void UnsetAffectedSlot(int index)
    {
        if (index < 0 || index >= slots.Length) return;
        slots[index].isAffected = false;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    public void DenySlot(int index)
    {
        if (index < 0 || index >= slots.Length) return;
        slots[index].isSafe = false;
        if (OnItemChanged != null) OnItemChanged(index);
    }

    public ItemStack GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot type)
    {
        ItemStack result = null;
        // The enum value is the list index, so passing Count (8) is outside the eight entries and
        // throws.
        int key = (int)type;
        if (equippedItems[key] != null)
            result = equippedItems[(int)type];
        return result;
    }

    /// <summary>
    /// Returns exactly the same thing as GetEquippedItemByType.
    /// </summary>
    public ItemStack GetEquippedGameObjectItemByType(HeroMerchantInventory.EquipmentSlot type)
    {
        ItemStack result = null;
        int key = (int)type;
        if (equippedItems[key] != null)
            result = equippedItems[(int)type];
        return result;
    }

    public ItemStack GetEquippedStackBySlot(HeroMerchantInventory.EquipmentSlot type)
    {
        ItemStack result = null;
        result = GetEquippedItemByType(type);
        return result;
    }

    /// <summary>
    /// A null stack returns true, so an empty slot is always acceptable. A Weapon component is
    /// checked before an Ability component, so a stack with both counts as a weapon; other stacks
    /// use the master's slot mapping.
    /// </summary>
    public bool CheckIfCanEquipItem(ItemStack stack, HeroMerchantInventory.EquipmentSlot type)
    {
        bool result = false;
        if (stack != null)
        {
            Equipment component = stack.GetComponent<Equipment>();
            // Stacks without Equipment return here, so the Potion fallback below only applies to
            // stacks that have both Equipment and Consumable.
            if (!component)
            {
                return false;
            }
            if (component.GetComponent<Weapon>())
            {
                result = (type == HeroMerchantInventory.EquipmentSlot.Weapon1 || type == HeroMerchantInventory.EquipmentSlot.Weapon2);
            }
            else if (component.GetComponent<Ability>())
            {
                result = (type == HeroMerchantInventory.EquipmentSlot.Ability1 || type == HeroMerchantInventory.EquipmentSlot.Ability2);
            }
            else
            {
                List<HeroMerchantInventory.EquipmentSlot> list = GetEquipmentSlotsByItem(stack.master);
                result = list.Contains(type);
            }
            if (!result && type == HeroMerchantInventory.EquipmentSlot.Potion)
            {
                Consumable stackConsummable = stack.GetComponent<Consumable>();
                result = (stackConsummable != null);
            }
        }
        else
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Accepts an item only if its master maps to type; null clears the slot. Any other item
    /// returns false and leaves the slot untouched. The outgoing stack is neither destroyed nor
    /// moved back to the bag here; Equip and Unequip take care of it.
    /// </summary>
    public bool SetEquippedItemByType(ItemStack item, HeroMerchantInventory.EquipmentSlot type)
    {
        bool result = false;
        int index = (int)type;
        Equipment equipment = null;
        List<HeroMerchantInventory.EquipmentSlot> equipmentSlotsByItem = GetEquipmentSlotsByItem(item ? item.master : null);
        if (equipmentSlotsByItem.Contains(type) || item == null)
        {
            if (equippedItems[index] != null)
            {
                equipment = equippedItems[index].GetComponent<Equipment>();
                equippedItems[index].SendRemovedFromContainerEvent();
                equippedItems[index].SendRemovedFromHeroInventoryEvent();

                // The stack's own unequip event fires only for equipment in the active weapon or
                // ability slot, or in a slot outside the weapon sets. With set 0, replacing
                // Weapon2 sends no SendUnequippedEvent, but OnItemUnequipped still fires.
                if (equipment != null && (((_currentWeaponSet == 0 && type == HeroMerchantInventory.EquipmentSlot.Weapon1) || (_currentWeaponSet == 1 && type == HeroMerchantInventory.EquipmentSlot.Weapon2) ||
                    (_currentWeaponSet == 0 && type == HeroMerchantInventory.EquipmentSlot.Ability1) || (_currentWeaponSet == 1 && type == HeroMerchantInventory.EquipmentSlot.Ability2)) ||
                    (type != HeroMerchantInventory.EquipmentSlot.Weapon1 && type != HeroMerchantInventory.EquipmentSlot.Weapon2 && type != HeroMerchantInventory.EquipmentSlot.Ability1 && type != HeroMerchantInventory.EquipmentSlot.Ability2)))
                {
                    equippedItems[index].SendUnequippedEvent();
                }

                if (OnItemUnequipped != null)
                    OnItemUnequipped(equippedItems[index], type);

            }
            equippedItems[index] = item;
            result = true;
            if (equippedItems[index] != null)
            {
                equipment = equippedItems[index].GetComponent<Equipment>();
                equippedItems[index].SendAddedToContainerEvent();
                equippedItems[index].SendAddedToHeroInventoryEvent();
                // Uses the same active-set rule as above, so a weapon put into the inactive set's
                // slot is stored and hidden without SendEquippedEvent.
                if (equipment != null && (((_currentWeaponSet == 0 && type == HeroMerchantInventory.EquipmentSlot.Weapon1) || (_currentWeaponSet == 1 && type == HeroMerchantInventory.EquipmentSlot.Weapon2) ||
                    (_currentWeaponSet == 0 && type == HeroMerchantInventory.EquipmentSlot.Ability1) || (_currentWeaponSet == 1 && type == HeroMerchantInventory.EquipmentSlot.Ability2)) ||
                    (type != HeroMerchantInventory.EquipmentSlot.Weapon1 && type != HeroMerchantInventory.EquipmentSlot.Weapon2 && type != HeroMerchantInventory.EquipmentSlot.Ability1 && type != HeroMerchantInventory.EquipmentSlot.Ability2)))
                {
                    equippedItems[index].SendEquippedEvent();
                }

                // Equipped stacks are hidden as bag stacks are, and then reparented under the
                // object for their slot type.
                equippedItems[index].Hide();

                if (OnItemEquipped != null)
                    OnItemEquipped(equippedItems[index], type);
                if (result)
                    equippedItems[index].SetParent(GetEquipmentParentGameObjectByType(type).transform, true);
            }
        }
        return result;
    }

    /// <summary>
    /// Moves a bag stack into its equipment slot. Weapons and abilities go to the active set's
    /// slot; anything else goes to the first slot its master maps to. It returns true only when the
    /// item actually ends up equipped.
    /// </summary>
    public bool Equip(int itemIndex)
    {
        if (itemIndex < 0 || itemIndex >= slots.Length) return false;
        InventorySlot slot = slots[itemIndex];
        if (slot.isBlocked) return false;
        ItemStack item = slot.item;
        if (item == null) return false;
        List<HeroMerchantInventory.EquipmentSlot> equipmentSlots = GetEquipmentSlotsByItem(item.master);
        if (equipmentSlots.Count == 0) return false;
        // Count serves as a "no slot yet" value; one of the branches below always replaces it.
        HeroMerchantInventory.EquipmentSlot equipmentSlot = HeroMerchantInventory.EquipmentSlot.Count;
        if (equipmentSlots.Contains(HeroMerchantInventory.EquipmentSlot.Weapon1))
            equipmentSlot = _currentWeaponSet != 0 ? HeroMerchantInventory.EquipmentSlot.Weapon2 : HeroMerchantInventory.EquipmentSlot.Weapon1;
        else if (equipmentSlots.Contains(HeroMerchantInventory.EquipmentSlot.Ability1))
            equipmentSlot = _currentWeaponSet != 0 ? HeroMerchantInventory.EquipmentSlot.Ability2 : HeroMerchantInventory.EquipmentSlot.Ability1;
        else
            equipmentSlot = equipmentSlots[0];
        ItemStack equippedItemByType = GetEquippedItemByType(equipmentSlot);
        bool flag = true;
        // Clearing the bag slot first frees it, so the displaced equipped stack can go into it
        // through TryAddItem.
        SetItem(null, itemIndex);
        // A potion of the same master as the equipped one is merged instead of swapped. With 3
        // free units in the equipped stack and 5 in the bag stack, 3 move, the 2 left go back to
        // the original slot, and the method returns false.
        if (equipmentSlot == HeroMerchantInventory.EquipmentSlot.Potion && equippedItemByType != null && equippedItemByType.master == item.master)
        {
            int num = equippedItemByType.FreeStack;
            if (num > 0)
            {
                int val2 = Mathf.Clamp(num, 0, item.Quantity);
                item.Quantity -= val2;
                equippedItemByType.Quantity += val2;
                if (item.Quantity == 0)
                {
                    Destroy(item.gameObject);
                }
                else
                {
                    SetItem(item, itemIndex);
                }

                flag = false;
            }
        }

        // Equips only if the slot is empty or the stack currently in it fits back into the bag.
        if (flag && (equippedItemByType == null || TryAddItem(equippedItemByType, 0)))
        {
            SetEquippedItemByType(item, equipmentSlot);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Without checkStacking, an occupied slot passes as long as it is not blocked. With
    /// checkStacking, an occupied slot also needs the same master, free stack room and matching
    /// effects. Last, an InventorySlotAction on the item's effect can reject the index.
    /// </summary>
    public bool CanPlaceItemAt(ItemStack item, int index, bool checkStacking = false)
    {
        if (item == null) return false;
        if (index < 0 || index >= slots.Length) return false;
        InventorySlot slot = slots[index];
        if (slot.isBlocked) return false;
        if (checkStacking && slot.item)
        {
            if (slot.item.master != item.master) return false;
            if (slot.item.FreeStack <= 0) return false;
            // Rejects the slot when exactly one of the two stacks has an effect.
            if (item.effect && !slot.item.effect || !item.effect && slot.item.effect)
                return false;
            if (item.effect && slot.item.effect && !slot.item.effect.IsEqualTo(item.effect))
                return false;
        }
        if (item.effect)
        {
            InventorySlotAction action = item.effect.GetAction() as InventorySlotAction;
            if (action && !action.CanPlaceItemAt(index)) return false;
        }
        return true;
    }

    /// <summary>
    /// Masters of type AutoConsumableItemMaster pass without any slot check. Otherwise the method
    /// needs one slot with room for at least one unit; CanPlaceWholeItem checks room for the full
    /// quantity.
    /// </summary>
    public bool CanPlaceItem(ItemStack item)
    {
        if (item.master is AutoConsumableItemMaster) return true;

        for (int i = 0; i < slots.Length; ++i)
        {
            if (CanPlaceItemAt(item, i, true)) return true;
        }
        return false;
    }

    public bool TryAddItem(GameObject itemGO, int start = 0)
    {
        if (itemGO != null)
        {
            ItemStack component = itemGO.GetComponent<ItemStack>();
            // A GameObject without an ItemStack returns false.
            if (component != null) return TryAddItem(component, start);
        }
        return false;
    }

    /// <summary>
    /// A stack with an AutoConsumable component is consumed at once and reported as added. A null
    /// item fails every CanPlaceItemAt check and so returns false. It returns true as soon as any
    /// slot takes something, even if part of the stack is left over.
    /// </summary>
    public bool TryAddItem(ItemStack item, int start = 0)
    {
        if (item && item.GetComponent<AutoConsumable>())
        {
            item.GetComponent<Consumable>().SendConsumeEvent();
            return true;
        }

        for (int i = start; i < slots.Length; ++i)
        {
            if (CanPlaceItemAt(item, i, true))
            {
                InventorySlot invSlo = slots[i];
                ItemStack invItem = invSlo.item;
                if (invItem == null)
                {
                    // An empty slot takes the whole stack by reference.
                    SetItem(item, i);
                }
                else
                {
                    int freeStack = invItem.FreeStack;
                    // Moves no more than the free room. A slot with 3 free units receiving 5 takes
                    // 3 and leaves 2 in item.
                    int toAdd = Mathf.Clamp(freeStack, 0, item.Quantity);
                    item.Quantity -= toAdd;
                    invItem.Quantity += toAdd;
                    if (OnItemChanged != null) OnItemChanged(i);
                    // The recursion starts at the same index, which is now full, so it moves on to
                    // later slots. Its result is ignored, so whatever does not fit stays in
                    // item.Quantity, which Unequip checks afterwards.
                    if (item.Quantity > 0) TryAddItem(item, i);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes up to quantity units of a master, taking from the bag before equipment, and returns
    /// how many were removed. With 3 units in bag slot 1 and 5 in slot 4 and a request for 4, slot
    /// 1 is emptied, cleared and destroyed, and the recursion takes 1 from slot 4, for a total of
    /// 4.
    /// </summary>
    public int RemoveItem(ItemMaster master, int quantity = 1, int start = 0)
    {
        if (master == null || quantity <= 0) return 0;
        int index = GetFirstBagIndexEqualTo(master, start);
        InventorySlot invSlo = null;
        ItemStack item = null;
        if (index == -1)
        {
            index = GetFirstEquippedIndexEqualTo(master, start);
            if (index == -1) return 0;
            item = equippedItems[index].GetComponent<ItemStack>();
        }
        else
        {
            invSlo = slots[index];
            item = invSlo.item;
        }
        // Using Min means a stack never goes below zero, even when more is requested than it
        // holds.
        int removed = Mathf.Min(item.Quantity, quantity);
        item.Quantity -= removed;
        if (item.Quantity <= 0)
        {
            // Clears the bag slot or the equipment slot through the methods that send events,
            // before the GameObject is destroyed.
            if (invSlo != null) SetItem(null, index);
            else SetEquippedItemByType(null, (HeroMerchantInventory.EquipmentSlot)index);
            Destroy(item.gameObject);
            // When the remaining quantity reaches 0, the recursive call returns 0 at its first
            // check.
            removed += RemoveItem(master, quantity - removed, index);
        }
        return removed;
    }

    /// <summary>
    /// Matches on the master of the given GameObject's stack, not on that exact object. A partial
    /// removal that leaves some stock returns true at once. When a stack of 3 loses 3, the
    /// recursive call asks for 0 and returns true, and the stack is then cleared and destroyed.
    /// </summary>
    public bool TryRemoveItem(GameObject itemGO, int quantity = 1, int start = 0)
    {
        if (itemGO == null) return false;
        if (quantity <= 0) return true;
        ItemStack stack = itemGO.GetComponent<ItemStack>();
        if (stack == null) return false;
        int index = GetFirstBagIndexEqualTo(stack.master, start);
        InventorySlot invSlo = null;
        ItemStack item = null;
        if (index == -1)
        {
            index = GetFirstEquippedIndexEqualTo(stack.master, start);
            if (index == -1) return false;
            item = equippedItems[index].GetComponent<ItemStack>();
        }
        else
        {
            invSlo = slots[index];
            item = invSlo.item;
        }
        int removed = Mathf.Min(item.Quantity, quantity);
        item.Quantity -= removed;
        if (item.Quantity > 0) return true;
        if (TryRemoveItem(itemGO, quantity - removed, 0))
        {
            if (invSlo != null) invSlo.SetItem(null);
            else SetEquippedItemByType(null, (HeroMerchantInventory.EquipmentSlot)index);
            Destroy(item.gameObject);
            return true;
        }
        return false;
    }

    public void Unequip(HeroMerchantInventory.EquipmentSlot slot)
    {
        ItemStack equippedItemByType = GetEquippedItemByType(slot);
        // Unequips only when the whole stack will fit; otherwise nothing changes.
        if (equippedItemByType != null && CanPlaceWholeItem(equippedItemByType))
        {
            SetEquippedItemByType(null, slot);
            TryAddItem(equippedItemByType, 0);
            // A quantity of 0 means TryAddItem merged all of it into existing stacks, so this
            // stack object is no longer needed.
            if (equippedItemByType.Quantity <= 0) Destroy(equippedItemByType.gameObject);
        }
    }

    /// <summary>
    /// A single empty slot that accepts the item is enough. Otherwise the free room of matching
    /// stacks is added up: quantity 5 against stacks with 2 and 3 free units gives 5, which returns
    /// true.
    /// </summary>
    private bool CanPlaceWholeItem(ItemStack item)
    {
        int room = 0;
        for (int i = 0; i < slots.Length; ++i)
        {
            if (!CanPlaceItemAt(item, i, true)) continue;
            if (slots[i].item == null) return true;
            room += slots[i].item.FreeStack;
            if (room >= item.Quantity) return true;
        }
        return false;
    }

    /// <summary>
    /// Adds up quantities over every bag slot holding this master.
    /// </summary>
    public int GetBagItemCount(ItemMaster item)
    {
        int count = 0;
        for (int i = 0; i < slots.Length; ++i)
        {
            InventorySlot invSlo = slots[i];
            if (invSlo.item != null && invSlo.item.master == item)
                count += invSlo.item.Quantity;
        }
        return count;
    }
    /// <summary>
    /// Counts filled slots, not units.
    /// </summary>
    public int GetBagItemCount()
    {
        int count = 0;
        for (int i = 0; i < slots.Length; ++i)
        {
            InventorySlot invSlo = slots[i];
            if (invSlo.item != null)
                count += 1;
        }
        return count;
    }

    /// <summary>
    /// The count is overwritten rather than added to, so when both weapon slots hold the same
    /// master it returns the Weapon2 quantity.
    /// </summary>
    public int GetEquippmentItemCount(ItemMaster item)
    {
        int count = 0;
        if (item != null)
        {
            List<HeroMerchantInventory.EquipmentSlot> equipmentSlots = GetEquipmentSlotsByItem(item);
            for (int index = 0; index < equipmentSlots.Count; ++index)
            {
                ItemStack stack = equippedItems[(int)equipmentSlots[index]];
                if (stack != null && stack.master == item) count = stack.Quantity;
            }
        }
        return count;
    }

    /// <summary>
    /// start lets a caller skip earlier slots; the method returns -1 when item is null or nothing
    /// matches.
    /// </summary>
    public int GetFirstBagIndexEqualTo(ItemMaster item, int start = 0)
    {
        if (item != null)
        {
            for (int i = start; i < slots.Length; ++i)
            {
                InventorySlot invSlo = slots[i];
                if (invSlo.item != null && invSlo.item.master == item)
                    return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Only masters of type EquipmentItemMaster are searched. The EquipmentSlot value is returned
    /// as an int, and RemoveItem and TryRemoveItem cast it back to pass to SetEquippedItemByType.
    /// </summary>
    public int GetFirstEquippedIndexEqualTo(ItemMaster item, int start = 0)
    {
        if (item != null && item is EquipmentItemMaster)
        {
            List<HeroMerchantInventory.EquipmentSlot> equipmentSlots = GetEquipmentSlotsByItem(item);
            for (int index = 0; index < equipmentSlots.Count; ++index)
            {
                ItemStack stack = equippedItems[(int)equipmentSlots[index]];
                if (stack && item == stack.master) return (int)equipmentSlots[index];
            }
        }
        return -1;
    }

    public ItemStack GetFirstBagItemEqualTo(ItemMaster item)
    {
        if (item != null)
        {
            for (int i = 0; i < slots.Length; ++i)
            {
                InventorySlot invSlo = slots[i];
                if (invSlo.item != null && invSlo.item.master == item)
                    return invSlo.item;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the number of the master's own slot enum as the equippedItems index, unlike the lookups
    /// that go through GetEquipmentSlotsByItem.
    /// </summary>
    public ItemStack GetFirstEquippmentItemEqualTo(ItemMaster item)
    {
        if (item != null)
        {
            int index = -1;
            EquipmentItemMaster masterEquip = item as EquipmentItemMaster;
            if (masterEquip != null)
                index = (int)masterEquip.equipmentSlot;
            if (index != -1)
            {
                ItemStack stack = equippedItems[index];
                if (stack != null && stack.master == item)
                    return stack;
            }
        }
        return null;
    }

    public void ShowArmor()
    {
        _showArmor = true;
        RefreshArmorEnabled();
    }

    /// <summary>
    /// Indexes 0, 1 and 2 are Head, Body and Boots. Each else belongs to the inner if, so an empty
    /// slot is skipped rather than hidden.
    /// </summary>
    private void RefreshArmorEnabled()
    {
        ItemStack head = equippedItems[0];
        if (head) if (_showArmor) head.GetComponent<Equipment>().ShowInGameArt();
            else head.GetComponent<Equipment>().HideInGameArt();
        ItemStack body = equippedItems[1];
        if (body) if (_showArmor) body.GetComponent<Equipment>().ShowInGameArt();
            else body.GetComponent<Equipment>().HideInGameArt();
        ItemStack boots = equippedItems[2];
        if (boots) if (_showArmor) boots.GetComponent<Equipment>().ShowInGameArt();
            else boots.GetComponent<Equipment>().HideInGameArt();
    }

    public void HideArmor()
    {
        _showArmor = false;
        RefreshArmorEnabled();
    }

    public void ToggleWeaponSet()
    {
        // Alternates between the two sets: (0+1)%2 gives 1 and (1+1)%2 gives 0.
        EquipWeaponSet((_currentWeaponSet + 1) % 2);
    }

    /// <summary>
    /// Events are chosen from the set being left and assume the target is the other set. Leaving
    /// set 0 unequips Weapon1 and Ability1 and equips Weapon2 and Ability2, whatever value set
    /// holds.
    /// </summary>
    public void EquipWeaponSet(int set)
    {
        ItemStack weapon1 = GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
        ItemStack weapon2 = GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2);
        ItemStack ability1 = GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability1);
        ItemStack ability2 = GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability2);

        if (_currentWeaponSet == 0)
        {
            if (weapon1) weapon1.SendUnequippedEvent();
            if (weapon2) weapon2.SendEquippedEvent();
            if (ability1) ability1.SendUnequippedEvent();
            if (ability2) ability2.SendEquippedEvent();
        }
        else if (_currentWeaponSet == 1)
        {
            if (weapon2) weapon2.SendUnequippedEvent();
            if (weapon1) weapon1.SendEquippedEvent();
            if (ability2) ability2.SendUnequippedEvent();
            if (ability1) ability1.SendEquippedEvent();
        }
        // set is stored as given; the getters below treat any non-zero value as set 1.
        _currentWeaponSet = set;
        if (OnEquippedWeaponSetChange != null)
            OnEquippedWeaponSetChange(_currentWeaponSet);
    }

    /// <summary>
    /// Set 0 writes to Weapon1 and Ability1, matching the getters below, where set 0 reads
    /// slot 1.
    /// </summary>
    public void SetWeaponSet(int set, ItemStack weapon, ItemStack ability)
    {
        // Either item may be null to clear its slot, and an item whose master does not map to the
        // slot leaves that slot as it is.
        if (set == 0)
        {
            SetEquippedItemByType(weapon, HeroMerchantInventory.EquipmentSlot.Weapon1);
            SetEquippedItemByType(ability, HeroMerchantInventory.EquipmentSlot.Ability1);
        }
        else
        {
            SetEquippedItemByType(weapon, HeroMerchantInventory.EquipmentSlot.Weapon2);
            SetEquippedItemByType(ability, HeroMerchantInventory.EquipmentSlot.Ability2);
        }
    }

    public Weapon GetWeaponSetWeapon(int set)
    {
        ItemStack itemByType = null;
        // Returns null when the slot is empty or its stack has no Weapon component.
        itemByType = GetEquippedItemByType(set != 0 ? HeroMerchantInventory.EquipmentSlot.Weapon2 : HeroMerchantInventory.EquipmentSlot.Weapon1);
        return !itemByType ? null : itemByType.gameObject.GetComponent<Weapon>();
    }

    public GameObject GetWeaponGameObjectSetWeapon(int set)
    {
        ItemStack itemByType = null;
        itemByType = GetEquippedItemByType(set != 0 ? HeroMerchantInventory.EquipmentSlot.Weapon2 : HeroMerchantInventory.EquipmentSlot.Weapon1);
        return !itemByType ? null : itemByType.gameObject;
    }

    public Ability GetWeaponSetAbility(int set)
    {
        ItemStack itemByType = null;
        // Any non-zero set reads Ability2.
        itemByType = GetEquippedItemByType(set != 0 ? HeroMerchantInventory.EquipmentSlot.Ability2 : HeroMerchantInventory.EquipmentSlot.Ability1);
        return !itemByType ? null : itemByType.gameObject.GetComponent<Ability>();
    }

    public GameObject GetWeaponGameObjectSetAbility(int set)
    {
        ItemStack itemByType = null;
        itemByType = GetEquippedItemByType(set != 0 ? HeroMerchantInventory.EquipmentSlot.Ability2 : HeroMerchantInventory.EquipmentSlot.Ability1);
        return !itemByType ? null : itemByType.gameObject;
    }

    public int GetEquippedWeaponSet()
    {
        return _currentWeaponSet;
    }

    /// <summary>
    /// Restores bag slots by position. Entries beyond bagSize are ignored, missing or unnamed
    /// entries leave slots empty, and names unknown to ItemDatabase are skipped.
    /// </summary>
    private void SetInitialItems()
    {
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        int integer = Constants.GetInt("bagSize");
        for (int index = 0; index < integer; ++index)
        {
            if (index < currentGameSlot.willInventory.Count)
            {
                string name = currentGameSlot.willInventory[index].name;
                if (!string.IsNullOrEmpty(name))
                {
                    ItemMaster itemByName = ItemDatabase.GetItemByName(name);
                    if (itemByName != null)
                    {
                        int quantity = currentGameSlot.willInventory[index].quantity;
                        ItemStack stack = ItemStack.Create(itemByName, quantity);
                        // Applies the level-0 recipe once per saved level, so level 3 calls
                        // EnchantWith three times with the same recipe. This happens before
                        // SetItem, while the stack is not yet in the bag.
                        if (currentGameSlot.willInventory[index].enchantmentLevel > 0)
                        {
                            // When enchantmentLevel is above 0, the stack must have an Equipment
                            // component.
                            Equipment component = stack.GetComponent<Equipment>();
                            EnchantmentRecipe enchantment = RecipeManager.Instance.GetEnchantment(itemByName.name, 0);
                            for (int i = 0; i < currentGameSlot.willInventory[index].enchantmentLevel; ++i)
                                component.EnchantWith(enchantment);
                        }
                        SetItem(stack, index);
                    }
                }
            }
        }
    }

    private void SetInitialEquippedItems()
    {
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        for (int index = 0; index < currentGameSlot.willEquippedItems.Count; ++index)
        {
            if (currentGameSlot.willEquippedItems[index] != null)
            {
                string name = currentGameSlot.willEquippedItems[index].name;
                if (!string.IsNullOrEmpty(name))
                {
                    ItemMaster itemByName = ItemDatabase.GetItemByName(name);
                    if (itemByName != null)
                    {
                        int quantity = currentGameSlot.willEquippedItems[index].quantity;
                        ItemStack stack = ItemStack.Create(itemByName, quantity);
                        // Each list position is cast straight to EquipmentSlot, matching the order
                        // in which GameManager_OnSave wrote the list.
                        HeroMerchantInventory.EquipmentSlot type = (HeroMerchantInventory.EquipmentSlot)index;
                        SetEquippedItemByType(stack, type);

                        // Unlike in the bag, enchanting happens after the stack is equipped, so
                        // the equip events fire before the enchantments are applied.
                        if (currentGameSlot.willEquippedItems[index].enchantmentLevel > 0)
                        {
                            Equipment component = stack.GetComponent<Equipment>();
                            EnchantmentRecipe enchantment = RecipeManager.Instance.GetEnchantment(itemByName.name, 0);
                            for (int i = 0; i < currentGameSlot.willEquippedItems[index].enchantmentLevel; ++i)
                                component.EnchantWith(enchantment);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A null or non-equipment master gives an empty list. Weapon and ability masters map to two
    /// slots each, which is why callers test with Contains. A new list is built on every call.
    /// </summary>
    public List<HeroMerchantInventory.EquipmentSlot> GetEquipmentSlotsByItem(ItemMaster item)
    {
        List<HeroMerchantInventory.EquipmentSlot> equipmentSlotList = new List<HeroMerchantInventory.EquipmentSlot>();
        EquipmentItemMaster equipmentItemMaster = item as EquipmentItemMaster;
        if (equipmentItemMaster != null)
        {
            switch (equipmentItemMaster.equipmentSlot)
            {
                case EquipmentItemMaster.EquipmentSlot.Head:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Head);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Body:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Body);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Boots:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Boots);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Weapon:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Weapon1);
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Weapon2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Ability:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Ability1);
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Ability2);
                    break;
                case EquipmentItemMaster.EquipmentSlot.Potion:
                    equipmentSlotList.Add(HeroMerchantInventory.EquipmentSlot.Potion);
                    break;
            }
        }
        return equipmentSlotList;
    }

    private GameObject GetEquipmentParentGameObjectByType(HeroMerchantInventory.EquipmentSlot type)
    {
        // Count and any other value return null.
        switch (type)
        {
            case HeroMerchantInventory.EquipmentSlot.Head:
                return headParent;
            case HeroMerchantInventory.EquipmentSlot.Body:
                return bodyParent;
            case HeroMerchantInventory.EquipmentSlot.Boots:
                return bootsParent;
            case HeroMerchantInventory.EquipmentSlot.Weapon1:
                return weaponParent;
            case HeroMerchantInventory.EquipmentSlot.Weapon2:
                return weaponParent;
            case HeroMerchantInventory.EquipmentSlot.Ability1:
                return abilityParent;
            case HeroMerchantInventory.EquipmentSlot.Ability2:
                return abilityParent;
            case HeroMerchantInventory.EquipmentSlot.Potion:
                return potionParent;
            default:
                return null;
        }
    }

    /// <summary>
    /// Chooses filled slots at random without picking the same one twice, since each chosen index
    /// is removed. A number larger than the filled count drops them all: with 3 filled slots and
    /// number 5, three drops happen and the other iterations do nothing.
    /// </summary>
    public void DropRandomItems(int number)
    {
        List<int> indexList = new List<int>();
        for (int index = 0; index < slots.Length; ++index)
        {
            InventorySlot invSlo = slots[index];
            if (invSlo.item != null)
                indexList.Add(index);
        }
        for (int index1 = 0; index1 < number; ++index1)
        {
            if (indexList.Count > 0)
            {
                int index2 = UnityEngine.Random.Range(0, indexList.Count);
                Transform parent = null;
                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                {
                    parent = DungeonManager.Instance.currentDungeonRoom.transform;
                }

                ItemStack item = slots[indexList[index2]].item;
                // Drops at the hero's position with a value of 30, parented to the current dungeon
                // room, or to nothing when there is no room.
                item.Drop(transform.position, 30f, parent);
                // Clears the slot after the drop, which raises the removal events and updates
                // _itemIndex.
                SetItem(null, indexList[index2]);
                indexList.RemoveAt(index2);
            }
        }
    }

    /// <summary>
    /// Drops every stack in a non-safe slot at the hero's position, parented to the current dungeon
    /// room when one exists.
    /// </summary>
    public void DropAllNotSafeItems()
    {
        for (int index = 0; index < slots.Length; ++index)
        {
            InventorySlot invSlo = slots[index];
            if (invSlo.item != null && !invSlo.isSafe)
            {
                Transform parent = null;
                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                {
                    parent = DungeonManager.Instance.currentDungeonRoom.transform;
                }
                ItemStack item = invSlo.item;
                item.Drop(transform.position, 30f, parent);
            }
        }
    }

    public List<ItemStack> GetAllNotSafeItems()
    {
        List<ItemStack> items = new List<ItemStack>();
        GetAllNotSafeItemsNonAlloc(items);
        return items;
    }

    /// <summary>
    /// Appends stacks from non-safe slots to the caller's list, skipping empty slots.
    /// </summary>
    private void GetAllNotSafeItemsNonAlloc(List<ItemStack> items)
    {
        for (int i = 0; i < slots.Length; ++i)
        {
            InventorySlot invSlo = slots[i];
            if (invSlo.item != null && !invSlo.isSafe)
            {
                items.Add(invSlo.item);
            }
        }
    }

    public void RemoveAllNotSafeItems()
    {
        for (int index = 0; index < slots.Length; ++index)
        {
            InventorySlot invSlo = slots[index];
            if (!invSlo.isSafe && (bool)invSlo.item)
            {
                // Unity's Destroy takes effect at the end of the frame, so SetItem can still read
                // the master and send events for the stack.
                Destroy(invSlo.item.gameObject);
                SetItem(null, index);
            }
        }
    }

    public void ResetAffectedSlots()
    {
        // Clears the flag on every slot without raising OnItemChanged.
        for (int index = 0; index < slots.Length; ++index)
        {
            while (slots[index].isAffected)
              slots[index].isAffected = false;
        }
    }

    /// <summary>
    /// ContextMenu lets this be run from the component's menu in the Unity editor.
    /// </summary>
    [ContextMenu("Remove All Items")]
    public void RemoveAllItems()
    {
        for (int index = 0; index < slots.Length; ++index)
        {
            InventorySlot invSlo = slots[index];
            if ((bool)invSlo.item)
            {
                Destroy(invSlo.item.gameObject);
                SetItem(null, index);
            }
        }
    }

    /// <summary>
    /// The first pocketSize slots become safe and the rest do not: with bagSize 20 and pocketSize
    /// 4, slots 0 to 3 are safe. This overwrites any SecureSlot or DenySlot changes.
    /// </summary>
    public void SetDefaultSafeCondition()
    {
        int integer1 = Constants.GetInt("bagSize");
        int integer2 = Constants.GetInt("pocketSize");
        for (int index = 0; index < integer1; ++index)
        {
            InventorySlot invSlo = slots[index];
            invSlo.isSafe = index < integer2;
        }
    }

    public void RefreshSlotAt(int index)
    {
        if (OnItemChanged != null)
            OnItemChanged(index);
    }

    /// <summary>
    /// Values 0 to 7 index equippedItems and set the order of the saved equipment list. Count (8)
    /// is the number of slots and serves Equip as a "no slot" value.
    /// </summary>
    public enum EquipmentSlot
    {
        Head,
        Body,
        Boots,
        Weapon1,
        Weapon2,
        Ability1,
        Ability2,
        Potion,
        Count,
    }
}
