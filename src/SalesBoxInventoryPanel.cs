/*
 * Moves items between the player's bag and an opened chest used as a sales box, animates each
 * move, and lays out a small preview of the box's contents in the world. Enable(Chest) must set
 * currentOppenedChest before the base Enable call. Enable then subscribes to the chest's item
 * events and pauses the game, and Disable undoes both and closes the chest. During a move, chest
 * contents change only when each fly animation finishes. Until then, _tempChestOccupiedIndexes
 * records which chest slots have items on the way, so a later move does not claim the same slot
 * twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SalesBoxInventoryPanel : InventoryPanel 
{
	/// <summary>
	/// Preview layout: the stack at position 4 has y = 1 and x = 1, so it sits at the box position
	/// + (-3, -3) + (5, 5).
	/// </summary>
	public static Vector3 padding = new Vector3(-3, -3);
	public static Vector3 gridSize = new Vector3(5, 5);
	public static int itemsToShowInPreview = 6;
	public static int columnsInPreview = 3;
	[Header("-Sales Box Inventory Panel")]
	public Chest currentOppenedChest;
	public List<ChestSlotGUI> chestSlots;
	/// <summary>
	/// Items still flying to the chest; each entry removes itself when its tween completes.
	/// </summary>
	private List<AnimatingItemStack> _tempChestOccupiedIndexes = new List<AnimatingItemStack>();

	private void SwapNavigation(Selectable s1, Selectable s2)
	{
		Navigation nav1 = s1.navigation;
		Navigation nav2 = s2.navigation;
		nav1.selectOnRight = s2;
		nav2.selectOnLeft = s1;
		s1.navigation = nav1;
		s2.navigation = nav2;
	}

	[ContextMenu("RecalculateSlotNavigation")]
	protected override void RecalculateSlotNavigation()
	{
	}

	public override void Enable ()
	{
		base.Enable();
		// Disable removes these same three handlers before clearing currentOppenedChest.
		currentOppenedChest.OnItemAdded += CurrentOppenedChest_OnItemAdded;
		currentOppenedChest.OnItemChanged += CurrentOppenedChest_OnItemChanged;
		currentOppenedChest.OnItemRemoved += CurrentOppenedChest_OnItemRemoved;
		SetChestSlots (currentOppenedChest);
		GameManager.Instance.PauseGame();
	}

	private void CurrentOppenedChest_OnItemRemoved (ItemStack stack, int index)
	{
		chestSlots[index].SetItemStack(null, true);
		UpdateSalesBoxPreview(currentOppenedChest);
	}

	private void CurrentOppenedChest_OnItemChanged (int index)
	{
		chestSlots[index].UpdateItem();
	}

	private void CurrentOppenedChest_OnItemAdded (ItemStack stack, int index)
	{
		chestSlots[index].SetItemStack(stack, false);
		UpdateSalesBoxPreview(currentOppenedChest);
	}

	public override void Disable ()
	{
		base.Disable();
		currentOppenedChest.OnItemAdded -= CurrentOppenedChest_OnItemAdded;
		currentOppenedChest.OnItemChanged -= CurrentOppenedChest_OnItemChanged;
		currentOppenedChest.OnItemRemoved -= CurrentOppenedChest_OnItemRemoved;
		GameManager.Instance.UnpauseGame();
		// The preview is refreshed again only if some animations were cut short.
		int killedItems = HUDManager.Instance.KillAllItemAnimations();
		if(killedItems>0)
		{
			UpdateSalesBoxPreview(currentOppenedChest);
		}
		currentOppenedChest.CloseChest();
		currentOppenedChest = null;
	}

	public override bool OnLeftBumperButtonPressed()
	{
		if(base.OnLeftBumperButtonPressed())
		{
			if(currentSelectedSlot != null)
			{
				var s = currentSelectedSlot.GetComponent<InventorySlotGUI>();
				PlayPickItemSound();
				// The type check is exact, so subclasses of these slot types do not match. The
				// left bumper moves every slot on the side of the selected slot.
				if(s.GetType() == typeof(BagInventorySlotGUI))
				{
					foreach(var slot in slots)
					{
						MoveToSalesBox(slot);
					}
				}
				else if(s.GetType() == typeof(ChestSlotGUI))
				{
					foreach(var slot in chestSlots)
					{
						MoveToBag(slot);
					}
				}
				UpdateSalesBoxPreview(currentOppenedChest);

			}
			return true;
		}
		return false;
	}
	public override bool OnRightBumperButtonPressed()
	{
		if(base.OnRightBumperButtonPressed())
		{
			if(currentSelectedSlot != null)
			{
				var s = currentSelectedSlot.GetComponent<InventorySlotGUI>();
				PlayPickItemSound();
				// The right bumper moves only the selected slot, and only if it holds an item.
				if(s.item != null)
				{
					if(s.GetType() == typeof(BagInventorySlotGUI))
					{
						MoveToSalesBox(s);
					}
					else if(s.GetType() == typeof(ChestSlotGUI))
					{
						MoveToBag(s);
					}
					UpdateSalesBoxPreview(currentOppenedChest);
				}

			}
			return true;
		}
		return false;
	}
	public void Enable(Chest c)
	{
		currentOppenedChest = c;
	}
	private void SetChestSlots(Chest c)
	{
		for (int i = 0; i < chestSlots.Count; i++) {
			ChestSlotGUI slot = chestSlots[i];
			slot.Init(c, i);
		}
	}
	/// <summary>
	/// Tries three passes in order: top up chest stacks of the same item, top up stacks that are
	/// still flying in, then place the rest in a free slot. It returns the number of units moved.
	/// </summary>
	private int MoveToSalesBox(InventorySlotGUI slot)
	{
		ItemStack stack = slot.itemStack;
		int i = 0;
		int moved = 0;
		int lastYIndex = 0;
        if (!stack)
        {
            return 0;
        }
		int originalQuantity = stack.Quantity;
		Sprite sprite = slot.imageItem.overrideSprite;
        List<int> indexes = currentOppenedChest.GetItemIndexes(stack.master);
			for (i = 0; i < indexes.Count; i++) {
				if (stack.Quantity <= 0)
					break;
				int chestBoxIndex = indexes[i];
				ItemStack chestStack = currentOppenedChest.ChestContent[chestBoxIndex];
				if (stack.CanStackWith(chestStack)) {
					// The transfer is limited by both stacks: 7 free spaces in the chest stack and
					// 3 units in the bag move 3 units.
					int freeStack = Mathf.Clamp(chestStack.FreeStack,0,stack.Quantity);
					if(freeStack>0) {
						stack.Quantity -= freeStack;
						chestStack.Quantity+= freeStack;
						moved+= freeStack;
						// The row is chestBoxIndex / chestSlots.Count, so with 10 slots index 23
						// is row 2. Reaching a higher row kills the earlier animations.
						int currentYIndex = chestBoxIndex/chestSlots.Count;
						if(currentYIndex > lastYIndex) {
							lastYIndex = currentYIndex;
							HUDManager.Instance.KillAllItemAnimations();
						}
						AnimatingItemStack animatingItem = new AnimatingItemStack() {
							from = slot,
							to = chestSlots[chestBoxIndex],
							itemStack = stack,
						};
						animatingItem.tween = HUDManager.Instance.PlayItemAnimation(sprite,slot.RectTransform.position,chestSlots[chestBoxIndex].RectTransform.position, 0.4f,false).OnComplete(()=>{
							currentOppenedChest.RefreshSlotAt(chestBoxIndex);
							_tempChestOccupiedIndexes.Remove(animatingItem);
						});
						_tempChestOccupiedIndexes.Add (animatingItem);
					}
				}
			}
		// Stacks still in flight are not yet in ChestContent, so pass 1 misses them; here they
		// receive more units.
		var outgoingAnimations = _tempChestOccupiedIndexes.FindAll(x=>x.itemStack != stack && x.itemStack.CanStackWith(stack));
		for (i = 0; i < outgoingAnimations.Count; i++) {
			if (stack.Quantity <= 0)
				break;
			var animatingItem = outgoingAnimations[i];
			ItemStack chestStack = animatingItem.itemStack;

			if (stack.CanStackWith(chestStack)) {
				int freeStack = Mathf.Clamp(chestStack.FreeStack,0,stack.Quantity);
				if(freeStack>0) {
					stack.Quantity -= freeStack;
					chestStack.Quantity+= freeStack;
					moved+= freeStack;

					int chestBoxIndex = animatingItem.to.slotIndex;
					int currentYIndex = chestBoxIndex/chestSlots.Count;
					if(currentYIndex > lastYIndex) {
						lastYIndex = currentYIndex;
						HUDManager.Instance.KillAllItemAnimations();
					}
					var c = currentOppenedChest;
					 animatingItem = new AnimatingItemStack() {
						from = slot,
						to = chestSlots[chestBoxIndex],
						itemStack = stack,
						tween = HUDManager.Instance.PlayItemAnimation(sprite,slot.RectTransform.position,chestSlots[chestBoxIndex].RectTransform.position, 0.4f,false).OnComplete(()=>{
							c.RefreshSlotAt(chestBoxIndex);
							_tempChestOccupiedIndexes.Remove(animatingItem);
						}),
					};
					_tempChestOccupiedIndexes.Add (animatingItem);
				}
			}
		}

		if(stack.Quantity > 0) {

			// Only one placement happens, because moved is set to originalQuantity. The remaining
			// stack goes to the first placeable index whose slot is not already a fly target.
			for(i = 0; i< currentOppenedChest.Size && moved < originalQuantity; i++) {

				int chestIndex = i;
				int slotIndex = chestIndex%chestSlots.Count;
				if(currentOppenedChest.CanPlaceItemAt(stack, chestIndex)
					&& _tempChestOccupiedIndexes.Find(x=>x.to==chestSlots[slotIndex])==null) {
					var c = currentOppenedChest;
					AnimatingItemStack animatingItem = new AnimatingItemStack() {
						from = slot,
						to = chestSlots[slotIndex],
						itemStack = stack,
					};
					_tempChestOccupiedIndexes.Add(animatingItem);
					int currentYIndex = chestIndex/chestSlots.Count;
					if(currentYIndex > lastYIndex) {
						lastYIndex = currentYIndex;
						HUDManager.Instance.KillAllItemAnimations();
					}
					animatingItem.tween = HUDManager.Instance.PlayItemAnimation(sprite,slot.GetRectTransform().position,chestSlots[slotIndex].GetRectTransform().position, 0.4f,false).OnComplete(()=>{
						// The chest gets the stack only when the animation ends; until then, the
						// entry added above reserves the slot.
						c.SetItem(stack,chestIndex);
						_tempChestOccupiedIndexes.Remove(animatingItem);
					});
					moved = originalQuantity;
				}
			}
		}

		if(originalQuantity == moved)
		{
			slot.SetItemStack(null, false);
			// Pass 3 hands this same object to the chest, so it is destroyed only when all its
			// units went into other stacks.
			if ( stack.Quantity == 0)
				Destroy(stack.gameObject);
		}
		else
		{
			slot.UpdateItem();
		}
		PlayPickItemSound();
		return moved;
	}

	public static void UpdateSalesBoxPreview(Chest salesBox)
	{
		// The double negation uses Unity's bool conversion, which is false for a missing or
		// destroyed chest.
		if(!!salesBox)
		{
			int count = 0;
			foreach(var stack in salesBox.ChestContent)
			{
				if(stack != null)
				{
					if(count >= itemsToShowInPreview)
					{
						// Stacks past the first six are hidden rather than placed.
						stack.Hide();
					}
					else
					{
						int y = count / columnsInPreview;
						int x = count % columnsInPreview;
						stack.transform.position = salesBox.transform.position + padding + new Vector3(x*gridSize.x, y*gridSize.y);
						stack.ShowArt();
						// Running tweens on the stack are stopped so they do not move it away from
						// its preview position.
						stack.DOKill();
						stack.depthOrderer.SetOver(salesBox.depthOrderer);
						++count;
					}

				}
			}
		}
	}
}
