/*
 * A chest that sends its items home to the shop storage, limited by the empty slots in the saved
 * shop chests. It registers itself with the current room on Start and removes itself on destroy.
 * TeleportChest moves the items that fit under the RescuedItems object and keeps the rest in a
 * list for DropUnteleportedItems to drop in the room.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonToHomeChest : Chest, IActionable
{
	private DungeonRoom room;
	private Transform rescuedItemsParent;
	private List<ItemStack> dropItems;

	public DungeonToHomeChest(int cap, chestType typ) : base(cap, typ)
	{
		type = typ;
		capacity = cap;
		isLocked = true;
	}

	void Start ()
	{
        dropItems = new List<ItemStack>();
        rescuedItemsParent = GameObject.Find("RescuedItems").transform;
		room = DungeonManager.Instance.currentDungeonRoom;
		room.roomChests.Add(this);
	}

	void OnDestroy ()
	{
		if (room)
		{
			room.roomChests.Remove(this);
		}
	}

	public void TeleportChest ()
	{
		// Free space equals the empty saved slots minus items already waiting under RescuedItems,
		// e.g. 10 empty slots with 3 waiting lets 7 items go home.
		int chestMaxItems = 0;
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;

		foreach (ChestSaveInfo chest in currentGameSlot.shopSaveInfo.shopChests)
		{
			foreach (ItemSaveInfo item in chest.items)
			{
				if (string.IsNullOrEmpty(item.name))
				{
					chestMaxItems++;
				}
			}
		}

		chestMaxItems -= rescuedItemsParent.childCount;

		int sentItems = 0;
		for (int i = 0; i < ChestContent.Count; i++)
		{
			ItemStack itemStack = ChestContent[i];

			if (itemStack)
			{
				// The first chestMaxItems items go home. A negative count
				// sends nothing home.
				if (sentItems < chestMaxItems)
				{
					sentItems++;
					// An item sent home is reparented under RescuedItems and loses its effect
					// object.
					itemStack.transform.parent = rescuedItemsParent;
					if (itemStack.effect)
					{
						itemStack.effect.Destroy();
					}
				}
                else
                {
                    // Items beyond the free space stay here until DropUnteleportedItems runs.
                    dropItems.Add(itemStack);
                }
			}
		}

		if (gameObject)
		{
			_chestAnimator.SetTrigger("DeSpawn");
			// The chest plays its despawn animation and is destroyed ten seconds later.
			Destroy(gameObject, 10f);
		}
	}

    public void DropUnteleportedItems()
    {
        foreach (ItemStack item in dropItems)
        {
            // Each leftover item drops 64 units above the chest into the current room.
            item.Drop(transform.position + Vector3.up * 64f, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
        }
    }
}
