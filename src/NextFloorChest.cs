/*
 * A chest that opens the way to the next floor once enough items are put in it. Every time the
 * chest closes, it counts the filled slots. With five or more, it locks, despawns and freezes the
 * hero. CreatePortal then gives movement back, spawns the portal in the room and destroys the
 * chest.
 */
using UnityEngine;

public class NextFloorChest : Chest, IActionable
{
	private DungeonRoom room;
    public GameObject portalPrefab;

	public NextFloorChest(int cap, chestType typ) : base(cap, typ)
	{
		type = typ;
		capacity = cap;
		isLocked = true;
	}

	void Start ()
	{
		room = DungeonManager.Instance.currentDungeonRoom;
		room.roomChests.Add(this);
		// The check runs on every close, so a chest with fewer than five items can be filled
		// later.
		OnChestClosed += NextFloorCheck;
	}

	void OnDestroy ()
	{
		if (room)
		{
			room.roomChests.Remove(this);
		}
	}
	
	public void NextFloorCheck ()
	{
		int items = 0;

		for (int i = 0; i < ChestContent.Count; i++)
		{
			ItemStack itemStack = ChestContent[i];

			if (itemStack)
			{
				items++;
			}
		}


		if (gameObject && items >= 5)
		{
			isLocked = true;
			_chestAnimator.SetTrigger("DeSpawn");
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        }
    }

    public void CreatePortal()
    {
        // Movement is given back here, after the freeze in NextFloorCheck.
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        Instantiate(portalPrefab, room.transform);
        // The chest is destroyed two seconds after the portal appears.
        Destroy(gameObject, 2f);
    }
}
