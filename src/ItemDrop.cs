/*
 * Describes one serializable drop-table entry. DropItem rolls dropProbability, picks a count and
 * spawns that many single-item stacks found by name.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

[System.Serializable]
public class ItemDrop
{

    public string item;
    public float dropProbability;
    public int minDropRate;
    public int maxDropRate;

	public List<ItemStack> DropItem(Vector3 position, float radius = 30f, int _minDropRate = 0, Transform parent = null)
    {

        int dropRate = 0;
        // Overwrites the serialized minDropRate with the argument, so the lower bound is the
        // caller's value, 0 by default.
        minDropRate = _minDropRate;
        // With dropProbability 0.3 this passes when the roll is at least 0.7, so roughly 30% of
        // the time.
        if (UnityEngine.Random.value >= 1f - dropProbability) {
			// The integer Range excludes its upper bound, so the +1 makes maxDropRate reachable.
			// For example, 1 to 3 yields 1, 2 or 3.
			dropRate = UnityEngine.Random.Range (minDropRate, maxDropRate + 1);
        }

		List<ItemStack> droppeds = new List<ItemStack> ();
        for (int i = 0; i < dropRate; i++)
        {
			droppeds.Add(SpawnItem(item, position, radius, parent));
        }

		return droppeds;
    }

	private ItemStack SpawnItem(string prefabName, Vector3 position, float radius, Transform parent = null)
    {
        ItemMaster item = ItemDatabase.GetItemByName(prefabName);

        if (item != null)
        {
            ItemStack itemStack = ItemStack.Create(item, 1);
            itemStack.Drop(position, radius, parent);
            return itemStack;
        }

        // An unknown item name adds a null entry to the returned list.
        return null;
    }
}
