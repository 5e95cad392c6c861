/*
 * Base for mimic enemies. The chest type defaults to WOOD for subclasses to override, and on Start
 * the drop table is chosen from the current room's culture.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mimic : EnemyBehaviour
{
	[Header("ItemDropsByCulture")]
	public List<ItemDrop> golemItemDrops;
	public List<ItemDrop> forestItemDrops;
	public List<ItemDrop> desertItemDrops;
	public List<ItemDrop> techItemDrops;
	public List<ItemDrop> unknownItemDrops;

	public virtual Chest.chestType mimicType
    {
        get
        {
            return Chest.chestType.WOOD;
        }
    }

	/// <summary>
	/// A culture without a case leaves enemy.itemDrops as it was.
	/// </summary>
	private void Start()
	{
		switch (DungeonManager.Instance.currentDungeonRoom.roomInfo.culture)
		{
			case ItemMaster.Culture.Golem:
				enemy.itemDrops = golemItemDrops;
				break;
			case ItemMaster.Culture.Forest:
				enemy.itemDrops = forestItemDrops;
				break;
			case ItemMaster.Culture.Desert:
				enemy.itemDrops = desertItemDrops;
				break;
			case ItemMaster.Culture.Tech:
				
				enemy.itemDrops = techItemDrops;
				break;
			case ItemMaster.Culture.Unknown:
				enemy.itemDrops = unknownItemDrops;
				break;
		}
	}
}
