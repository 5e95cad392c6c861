/*
 * Records a decorative item as discovered in the current game slot.
 */
using UnityEngine;
public class DecorativeItem : MonoBehaviour
{
	public DecorativeItemMaster decorativeMaster;
	public void Init(DecorativeItemMaster master)
	{
		decorativeMaster = master;
	}
	public void Consume()
	{
		GameSlot gs = GameManager.Instance.currentGameSlot;
        // Removing every match before adding leaves the name in the list exactly once, at its end.
        gs.decorativeItemsDiscovered.RemoveAll((string x) => (x == decorativeMaster.name));
        gs.decorativeItemsDiscovered.Add(decorativeMaster.name);
	}
}
