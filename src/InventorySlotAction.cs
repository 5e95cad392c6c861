using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item effect that works on the hero's bag grid (HeroMerchantInventory.width columns). While
/// its stack sits in the bag it marks the slots in its directions as affected; subclasses act on
/// the stacks in those slots. Bag indexes run row by row, so Top is one row up (-width).
/// </summary>
public class InventorySlotAction : EffectAction
{
    /// <summary>
    /// One flag per neighbour; bit i is the i-th arrow child of a slot, clockwise from Top.
    /// </summary>
    [Flags]
    public enum Direction
    {
        Top = 1,
        TopRight = 2,
        Right = 4,
        BottomRight = 8,
        Bottom = 16,
        BottomLeft = 32,
        Left = 64,
        TopLeft = 128
    }

    /// <summary>
    /// How harmful the effect is; ItemEffectManager indexes the chest probabilities by it.
    /// </summary>
    public enum Evilness
    {
        Good,
        Neutral,
        Evil
    }

    [Header("Inventory Slot Action")]
    public Direction directions;
    public Evilness evil;
    /// <summary>
    /// A positive value is the stack size of items carrying this effect.
    /// </summary>
    public int fixedStack;

    protected ItemStack _item;
    protected int _index = -1;
    private bool _listening;

    public static int GetIndexByDirection(Direction direction)
    {
        int width = HeroMerchantInventory.width;
        switch (direction)
        {
            case Direction.Top: return -width;
            case Direction.TopRight: return -width + 1;
            case Direction.Right: return 1;
            case Direction.BottomRight: return width + 1;
            case Direction.Bottom: return width;
            case Direction.BottomLeft: return width - 1;
            case Direction.Left: return -1;
            case Direction.TopLeft: return -width - 1;
        }
        return 0;
    }

    /// <summary>
    /// Whether the neighbour in that direction lies inside the grid; the flat offset alone would
    /// wrap a row's last column onto the next row's first.
    /// </summary>
    public static bool CanAffectSlotFrom(int index, Direction direction)
    {
        int width = HeroMerchantInventory.width;
        int column = index % width;
        int row = index / width;
        if ((direction & (Direction.TopRight | Direction.Right | Direction.BottomRight)) != 0 && column >= width - 1) return false;
        if ((direction & (Direction.TopLeft | Direction.Left | Direction.BottomLeft)) != 0 && column <= 0) return false;
        if ((direction & (Direction.TopLeft | Direction.Top | Direction.TopRight)) != 0 && row <= 0) return false;
        if ((direction & (Direction.BottomLeft | Direction.Bottom | Direction.BottomRight)) != 0 && row >= HeroMerchantInventory.height - 1) return false;
        return true;
    }

    /// <summary>
    /// The directions set, in ascending bit order (the order the slot arrows are walked in).
    /// </summary>
    public List<Direction> GetAffectedDirections()
    {
        List<Direction> result = new List<Direction>();
        GetAffectedDirectionsNonAlloc(result);
        return result;
    }

    public void GetAffectedDirectionsNonAlloc(List<Direction> result)
    {
        result.Clear();
        for (int i = 0; i < 8; i++)
        {
            Direction d = (Direction)(1 << i);
            if ((directions & d) != 0)
            {
                result.Add(d);
            }
        }
    }

    /// <summary>
    /// Bag indexes this action reaches from the given slot.
    /// </summary>
    protected List<int> GetAffectedIndexes(int index)
    {
        List<int> result = new List<int>();
        int size = HeroMerchant.Instance.heroMerchantInventory.slots.Length;
        foreach (Direction d in GetAffectedDirections())
        {
            int target = index + GetIndexByDirection(d);
            if (target >= 0 && target < size && CanAffectSlotFrom(index, d))
            {
                result.Add(target);
            }
        }
        return result;
    }

    public virtual bool CanPlaceItemAt(int index)
    {
        return true;
    }

    /// <summary>
    /// Binds the action to its stack and follows the stack in and out of the hero's bag.
    /// </summary>
    public void SetItem(ItemStack stack)
    {
        _item = stack;
        if (!_listening)
        {
            HeroMerchantInventory.OnItemAddedToInventory += Inventory_OnItemAdded;
            HeroMerchantInventory.OnItemRemovedFromInventory += Inventory_OnItemRemoved;
            _listening = true;
        }
    }

    void Inventory_OnItemAdded(ItemStack stack, int index)
    {
        if (!this || !_item)
        {
            return;
        }
        if (stack == _item)
        {
            _index = index;
            Apply();
            foreach (int i in GetAffectedIndexes(index))
            {
                OnStackAffected(i);
            }
        }
        else if (_index >= 0 && GetAffectedIndexes(_index).Contains(index))
        {
            OnStackAffected(index);
        }
    }

    void Inventory_OnItemRemoved(ItemStack stack, int index)
    {
        if (this && stack == _item && index == _index)
        {
            Undo();
            _index = -1;
        }
    }

    /// <summary>
    /// Called for each affected bag slot when the stack enters the bag, and for a stack placed in
    /// an affected slot later. The slot may be empty.
    /// </summary>
    protected virtual void OnStackAffected(int index)
    {
    }

    public override void Apply()
    {
        if (_index < 0) return;
        foreach (int i in GetAffectedIndexes(_index))
        {
            HeroMerchant.Instance.heroMerchantInventory.SetAffectedSlot(i);
        }
    }

    public override void Undo()
    {
        if (_index < 0 || !HeroMerchant.Instance) return;
        foreach (int i in GetAffectedIndexes(_index))
        {
            HeroMerchant.Instance.heroMerchantInventory.UnsetAffectedSlot(i);
        }
    }

    public override void OnCreate()
    {
    }

    public override void OnRelease()
    {
        Undo();
        _index = -1;
        StopListening();
    }

    public override bool IsEqualTo(EffectAction other)
    {
        InventorySlotAction action = other as InventorySlotAction;
        return action != null && action.GetType() == GetType() && action.directions == directions && action.evil == evil && action.fixedStack == fixedStack;
    }

    public override void CopyFrom(EffectAction other, ItemStack item)
    {
        InventorySlotAction action = other as InventorySlotAction;
        if (action != null)
        {
            directions = action.directions;
            evil = action.evil;
            fixedStack = action.fixedStack;
        }
        SetItem(item);
    }

    void StopListening()
    {
        if (_listening)
        {
            HeroMerchantInventory.OnItemAddedToInventory -= Inventory_OnItemAdded;
            HeroMerchantInventory.OnItemRemovedFromInventory -= Inventory_OnItemRemoved;
            _listening = false;
        }
    }

    void OnDestroy()
    {
        StopListening();
    }
}
