/*
 * A chest that takes the items put into it and then disappears. It registers with the current room
 * on Start and removes itself on destroy. Every time the chest closes, it counts the filled slots
 * and adds up their gold value. If any item is inside, it locks, despawns and is destroyed ten
 * seconds later.
 */
using UnityEngine;

public class ValueChest : Chest, IActionable
{
    private DungeonRoom room;
    
    public ValueChest(int cap, chestType typ) : base(cap, typ)
    {
        type = typ;
        capacity = cap;
        isLocked = true;
    }

    void Start ()
    {
        room = DungeonManager.Instance.currentDungeonRoom;
        room.roomChests.Add(this);
        OnChestClosed += TransformItems;
    }

    void OnDestroy()
    {
        if (room)
        {
            room.roomChests.Remove(this);
        }
    }
    
    public void TransformItems()
    {
        int items = 0;
        float value = 0;

        for (int i = 0; i < ChestContent.Count; i++)
        {
            ItemStack itemStack = ChestContent[i];

            if (itemStack)
            {
                items++;
                // A stack's value is its quantity times its gold value, e.g. 3 items worth 10 gold
                // add 30.
                value += itemStack.Quantity * itemStack.master.goldValue;
            }
        }

        if (items > 0)
        {
            isLocked = true;
            _chestAnimator.SetTrigger("DeSpawn");
            Destroy(gameObject, 10f);
        }
    }

    private void DropItem(ItemStack originalStack)
    {
        // Drops one unit of the same item at a random point within 50 units of the chest, into the
        // room.
        ItemStack neoStack = ItemStack.Create(originalStack.master, 1);
        neoStack.Drop(transform.position + (Vector3) Random.insideUnitCircle * 50f, 30f, room.transform);
    }
}
