/*
 * Holds one ItemStack plus counted flags. Setting isBlocked or isAffected true adds one and false
 * removes one, floored at zero.
 */
using System;
using UnityEngine;

[Serializable]
public class InventorySlot
{
	private int _blockCount;

	private int _affectedCount;

	public ItemStack item;

	public bool isSafe;

	/// <summary>
	/// For example, two true sets followed by one false set still read as blocked.
	/// </summary>
	public bool isBlocked
	{
		get
		{
			return _blockCount > 0;
		}
		set
		{
			_blockCount += ((!value) ? (-1) : 1);
			_blockCount = Mathf.Max(0, _blockCount);
		}
	}

	public bool isAffected
	{
		get
		{
			return _affectedCount > 0;
		}
		set
		{
			_affectedCount += ((!value) ? (-1) : 1);
			_affectedCount = Mathf.Max(0, _affectedCount);
		}
	}

	public InventorySlot()
	{
		item = null;
		_blockCount = 0;
		isSafe = false;
		isAffected = false;
	}

	public InventorySlot(ItemStack go)
	{
		SetItem(go);
	}

	public void SetItem(ItemStack stack)
	{
		item = stack;
	}
}
