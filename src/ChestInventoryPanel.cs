/*
 * Shows an opened chest as a 7-by-4 grid of slot widgets beside the bag grid and pages through
 * larger chests by moving an offset in steps of 28. SetChest must run before Enable: it stores the
 * chest, resets the offset and builds per-page tween lists. Enable then links the bag and chest
 * grids for navigation, subscribes to the chest's item events and fills the slots through
 * SetChestSlots. Chest slots use their own move callbacks instead of Unity navigation, which lets
 * them turn pages at the top and bottom rows. Bumpers move one stack or all stacks between bag and
 * chest. MoveToChest animates items and commits them when each tween completes, tracking items
 * still in flight in _tempChestOccupiedIndexes.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChestInventoryPanel : SideInventoryPanelContainer
{
	[Header("-ChestInventoryPanel")]
	public SpriteAnimationDataCollection stickAnimation;
	public GameObject gameObjectStickUp, gameObjectStickDown;

	public Text textPage;

	//Has a different specific background based on the current's chest type.
	public Image chestBackground;
	public List<Sprite> chestBackgrounds;

	//Reference to the current chest opened
	public Chest currentOppenedChest;

	//Different than the Bag and Party slots, these ones can be changed and have a offset.
	public List<ChestSlotGUI> chestSlots;

	/// <summary>
	/// Latch so that one tilt of the right stick turns exactly one page; it is reset to zero only
	/// once the vertical input falls back inside the 0.35 dead zone.
	/// </summary>
	Vector2 _lastRightStickDir = Vector2.zero;

	/// <summary>
	/// Chest index shown in the first chest slot; it only changes in steps of chestSize, e.g. 0,
	/// 28, 56.
	/// </summary>
	int offset = 0;
	const int chestColumns = 7;
	const int chestRows = 4;
	const int chestSize = chestColumns * chestRows;
	/// <summary>
	/// The bag grid is 5 wide, so the rightmost bag slot of row r is slots[5 * (r + 1) - 1], e.g.
	/// slots[9] for row 1.
	/// </summary>
	const int bagColumns = 5;

	/// <summary>
	/// One tween list per chest page, sized in SetChest; ClearAnimations kills the tweens of every
	/// page except the visible one.
	/// </summary>
	List<Tween>[] animationsPerPage;

	/// <summary>
	/// Set in Enable, true only for PEDESTAL chests.
	/// </summary>
	bool hasChestOnlyOneSlot;

	/// <summary>
	/// Navigation is a struct, so each side is copied, edited and assigned back; s1 moves right
	/// into s2 and s2 moves left into s1.
	/// </summary>
	void SwapNavigation(Selectable s1, Selectable s2)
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
		base.RecalculateSlotNavigation();

		// Links the rightmost bag slot of each of the four rows to the first chest slot of the
		// same row, e.g. slots[9] with chestSlots[7] for row 1.
		Selectable s1 = slots[bagColumns - 1].GetComponent<Selectable>();
		Selectable s2 = chestSlots[chestColumns * 0].GetComponent<Selectable>();
		
		SwapNavigation(s1, s2);
		
		s1 = slots[bagColumns * 2 - 1].GetComponent<Selectable>();
		s2 = chestSlots[chestColumns * 1].GetComponent<Selectable>();
		
		SwapNavigation(s1, s2);

		s1 = slots[bagColumns * 3 - 1].GetComponent<Selectable>();
		s2 = chestSlots[chestColumns * 2].GetComponent<Selectable>();
		
		SwapNavigation(s1, s2);

		s1 = slots[bagColumns * 4 - 1].GetComponent<Selectable>();
		s2 = chestSlots[chestColumns * 3].GetComponent<Selectable>();

		SwapNavigation(s1, s2);

		// s2 still holds chestSlots[21], the first slot of the bottom chest row, so utility slot 2
		// moves right into it.
		s1 = utilitySlots[2].GetComponent<Selectable>();
		Navigation nav = s1.navigation;
		nav.selectOnRight = s2;
		s1.navigation = nav;
	}

	protected override void Awake()
	{
		base.Awake();

		for (int i = 0; i < chestSlots.Count; i++)
        {
			var slot = chestSlots[i];
			Selectable s1 = slot.GetComponent<Selectable>();
			// Automatic navigation is switched off for chest slots; the OnMoveEvent handler below
			// picks each target because targets depend on offset and can turn a page.
			s1.navigation = new Navigation() { mode = Navigation.Mode.None };
			var se = slot.GetOrAddComponent<SelectableEvents>();
			// Copies i so that each closure keeps its own slot position instead of sharing the
			// loop variable.
			int index = 0;
			index = i;
			se.OnMoveEvent += (dir) =>
			{
				InventorySlotGUI s = null;
				//This special case is here because Unity's navigation system doesnt't work with a Selectable
				//that has a empty list of Selectables to be targeted.
				if (index == 0 && hasChestOnlyOneSlot)
                {
					// A pedestal has one slot, so left goes to the top row's rightmost bag slot
					// and any other direction reselects the same slot.
					if (dir.x < 0)
						s = slots[bagColumns - 1];
					else
						s = slot;
				}
				else
				{
					if (dir.y > 0)
					{
						// Moving up from the top row (0–6) turns back a page when one exists; the
						// target then wraps to the bottom row of the same column: index 3 gives (3
						// + 28 - 7) % 28 = 24.
						if (index - chestColumns < 0 && offset - chestSize >= 0)
						{
							offset -= chestSize;
							SetChestSlots(currentOppenedChest, offset);
						}
						s = chestSlots[(index + chestSize - chestColumns) % chestSize];
					}
					else if (dir.y < 0)
					{
						// Moving down from the bottom row (21–27) advances a page while capacity
						// remains; index 24 gives (24 + 7) % 28 = 3. Without a next page it still
						// wraps to the top row of the same page.
						if (index + chestColumns >= chestSize && offset + chestSize < currentOppenedChest.capacity)
						{
							offset += chestSize;
							SetChestSlots(currentOppenedChest, offset);
						}
						s = chestSlots[(index + chestColumns) % chestSize];
					}

					// The horizontal test runs after the vertical one, so on a diagonal the x
					// target replaces the y target. Right from the last column goes to the first
					// bag slot of that row (index 13 gives slots[5]). Left from the first column
					// goes to the last bag slot of that row (index 14 gives (2 * 5) + 4 =
					// slots[14]).
					if (dir.x > 0)
					{
						if (index % chestColumns == chestColumns - 1)
							s = slots[(index / chestColumns) * bagColumns];
						else
							s = chestSlots[index + 1];
					}
					else if (dir.x < 0)
					{
						if (index % chestColumns == 0)
							s = slots[(index / chestColumns) * bagColumns + bagColumns - 1];
						else
							s = chestSlots[index - 1];
					}
				}

				// With a zero direction s stays null and the selection does not change.
				if (s)
					s.GetComponent<Selectable>().Select();
			};
		}
	}

	//Start and stop animations to show the player that there is more items that can be seen.
	//The first void performs the down animation.
	void PlayDownStickAnimation()
    {
		gameObjectStickDown.SetActive(true);
	}
	//This one performs the up animation
	void PlayUpStickAnimation()
	{
		gameObjectStickUp.SetActive(true);
	}
	void StopUpStickAnimation()
	{
		gameObjectStickUp.SetActive(false);

		// The true argument completes the tweens with this id before killing them.
		DOTween.Kill("RightStick-Up", true);
	}
	void StopDownStickAnimation()
	{
		gameObjectStickDown.SetActive(false);

		DOTween.Kill("RightStick-Down", true);
	}

	public override void Enable()
	{
		base.Enable();

		// Relies on SetChest having set currentOppenedChest.
		GameManager.Instance.PauseGame();

		//Update the chest index when the panel is opened
		currentOppenedChest.RefreshIndex();

		hasChestOnlyOneSlot = currentOppenedChest.type == Chest.chestType.PEDESTAL;

		Selectable lastBagSlotFromFirstLine;
		Navigation nav;

		if (hasChestOnlyOneSlot)
		{
			// Despite its name, the variable holds chestSlots[0]; the rightmost slot of every bag
			// row points right at it, e.g. slots 4, 9, 14 and 19 in a 20-slot bag.
			lastBagSlotFromFirstLine = chestSlots[0].GetComponent<Selectable>();
			for (int i = bagColumns - 1; i < slots.Count; i += bagColumns)
			{
				Selectable last = slots[i].GetComponent<Selectable>();
				nav = last.navigation;
				nav.selectOnRight = lastBagSlotFromFirstLine;
				last.navigation = nav;
			}
		}
		else
		{
			// Row r of the bag points right at chestSlots[7r], stopping when chest capacity runs
			// out: a chest of capacity 14 links only rows 0 and 1, because i = 14 fails the test.
			for (int i = 0, j = bagColumns - 1; j < slots.Count && i < currentOppenedChest.capacity; i += chestColumns, j += bagColumns)
			{
				Selectable last = slots[j].GetComponent<Selectable>();
				nav = last.navigation;
				nav.selectOnRight = chestSlots[i].GetComponent<Selectable>();
				last.navigation = nav;
			}
		}

		// These subscriptions are removed again in Disable.
		currentOppenedChest.OnItemAdded += CurrentOppenedChest_OnItemAdded;
		currentOppenedChest.OnItemChanged += CurrentOppenedChest_OnItemChanged;
		currentOppenedChest.OnItemRemoved += CurrentOppenedChest_OnItemRemoved;
		SetChestSlots(currentOppenedChest);

		for (int i = 0; i < chestSlots.Count; i++)
			chestSlots[i].AnimateAffectArrows();

		HUDManager.Instance.DisableMinimap();
		HUDManager.Instance.HideBagInfo();
		HUDManager.Instance.wandererFeedback.PlayHideAnimation(true);

		// The background is chosen by the chest type's enum value. Outside the dungeon the last
		// sprite is used, and an index past the list leaves the current sprite unchanged.
		int index = (int)currentOppenedChest.type;

		//If the player is out of the dungeon, the background will be the last one.
		if (!GameManager.Instance.IsWillInDungeon())
			index = (chestBackgrounds.Count - 1);

		//Get the background from the type of chest.
		if (chestBackgrounds.Count > index)
		{
			chestBackground.sprite = chestBackgrounds[index];
			chestBackground.SetNativeSize();
		}

		if (!IsOpeningFromSide)
		{
			// When the panel was not opened from the side, a later panel change to null closes the
			// chest through the handler below.
			GUIManager.OnPanelChange += GUIManager_OnPanelChange;
		}
	}

	private void GUIManager_OnPanelChange(Panel obj)
	{
		if (!obj)
		{
			// The handler removes itself before closing the chest, so it fires once per opening.
			GUIManager.OnPanelChange -= GUIManager_OnPanelChange;
			currentOppenedChest.CloseChest();
		}
	}
	void CurrentOppenedChest_OnItemRemoved(ItemStack stack, int index)
	{
		if (index >= offset)
		{
			// A chest index maps to its slot by modulo, e.g. index 30 with offset 28 clears slot
			// 2.
			chestSlots[index % chestSlots.Count].SetItemStack(null, true);
		}
	}
	void CurrentOppenedChest_OnItemChanged(int index)
	{
		if (index >= offset)
		{
			chestSlots[index % chestSlots.Count].UpdateItem();
		}
	}
	void CurrentOppenedChest_OnItemAdded(ItemStack stack, int index)
	{
		// Only indexes on the visible page, offset ≤ index < offset + slot count, update a slot.
		if (index < offset + chestSlots.Count && index >= offset)
		{
			chestSlots[index % chestSlots.Count].SetItemStack(stack, true);
		}
	}

    public override void Disable()
	{
		base.Disable();
		// Unsubscribes only when a chest is set; the HUD is then restored, the minimap only inside
		// the dungeon and the game is unpaused only if it is paused.
		if (currentOppenedChest)
		{
			currentOppenedChest.OnItemAdded -= CurrentOppenedChest_OnItemAdded;
			currentOppenedChest.OnItemChanged -= CurrentOppenedChest_OnItemChanged;
			currentOppenedChest.OnItemRemoved -= CurrentOppenedChest_OnItemRemoved;
		}
		if (GameManager.Instance.IsWillInDungeon())
			HUDManager.Instance.EnableMinimap();
		if (GUIManager.Instance.canOpenPanels)
			HUDManager.Instance.ShowBagInfo();
		HUDManager.Instance.wandererFeedback.RestoreStatus();

		HUDManager.Instance.KillAllItemAnimations();

		StopDownStickAnimation();
		StopUpStickAnimation();

		if (GameManager.Instance.isGamePaused)
			GameManager.Instance.UnpauseGame();
	}

	public override bool OnLeftBumperButtonPressed()
    {
		// When the base class does not handle the press, false is returned and nothing moves.
		if (!base.OnLeftBumperButtonPressed()) return false;

		if (InventoryPanel.currentSelectedSlot != null)
		{
			PlayPickItemSound();
			var sourceChest = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();

			int numTransfered = 0;
			// The exact type comparison means a subclass of either slot type matches neither
			// branch. From the bag, every bag stack is pushed into the chest; from the chest,
			// every chest stack goes to the bag and each slot left empty is cleared in the chest's
			// data.
			if (sourceChest.GetType() == typeof(BagInventorySlotGUI))
			{
				foreach (var destChest in slots)
				{
					numTransfered += MoveToChest(destChest);
				}
				ClearAnimations();
			}
			else if (sourceChest.GetType() == typeof(ChestSlotGUI))
			{
				foreach (var destChest in chestSlots)
				{
					numTransfered += MoveToBag(destChest);
					if (!destChest.itemStack)
					{
						currentOppenedChest.SetItem(null, destChest.slotIndex);
					}
				}
			}
			// The wrong animation plays on the selected slot only when no item moved at all.
			if (numTransfered == 0)
			{
				sourceChest.PlayWrongAnimation();
			}
		}

		return true;
	}

	public override bool OnRightBumperButtonPressed()
	{
		if (!base.OnRightBumperButtonPressed()) return false;

		if (InventoryPanel.currentSelectedSlot != null)
		{
			var sourceChest = InventoryPanel.currentSelectedSlot.GetComponent<InventorySlotGUI>();
			if (sourceChest.GetType() == typeof(BagInventorySlotGUI))
			{
				// Moves only the selected slot's stack, in the same direction rules as the left
				// bumper.
				int numTransfered = MoveToChest(sourceChest);
				ClearAnimations();
				if (numTransfered == 0)
				{
					sourceChest.PlayWrongAnimation();
				}
			}
			else if (sourceChest.GetType() == typeof(ChestSlotGUI))
			{
				int numTransfered = MoveToBag(sourceChest);
				if (numTransfered == 0)
				{
					sourceChest.PlayWrongAnimation();
				}
			}
		}

		return true;
	}

	GameObject _lastObjectSelectedOnQuickSearch;
	public override bool OnRightTriggerChange(float lastValue)
	{
		// Stored before the base call so that Show can later reselect this slot.
		_lastObjectSelectedOnQuickSearch = InventoryPanel.currentSelectedSlot;
		if (!base.OnRightTriggerChange(lastValue)) return false;

		// Acts only when the previous trigger value was 0, so the search runs once per press. The
		// master is passed only when the stack has no effect or its effect's action is not
		// UknownAction; otherwise null is passed.
		if (lastValue == 0)
		{
			ItemMaster master = null;
			if (_lastObjectSelectedOnQuickSearch)
			{
				var isg = _lastObjectSelectedOnQuickSearch.GetComponent<InventorySlotGUI>();
				if (isg.itemStack)
				{
					var stack = isg.itemStack;
					if (!stack.effect || (stack.effect && !(stack.effect.GetAction() is UknownAction)))
					{
						master = isg.itemStack.master;
					}
				}
			}
			(right as NotebookPanel).SearchItem(master);

			return true;
		}

		return false;
	}

    public override bool OnRightStickMove(Vector2 stickDir)
	{
		if (!base.OnRightStickMove(stickDir)) return false;

		if (_lastRightStickDir == Vector2.zero)
		{
			//Move offset
			var maxOff = currentOppenedChest.Size - chestSize;
			if (stickDir.y < -.35f)
			{
				if (offset + chestSize <= maxOff)
				{
					offset += chestSize;
					SetChestSlots(currentOppenedChest, offset);
				}
			}
			else if (stickDir.y > .35f)
			{
				if (offset >= chestSize)
				{
					offset -= chestSize;
					SetChestSlots(currentOppenedChest, offset);
				}
			}
			else
			{
				// Inside the dead zone it returns without setting the latch.
				return true;
			}

			var slot = InventoryPanel.currentSelectedSlot.GetComponent<ChestSlotGUI>();
			if (slot)
			{
				// Clearing and then reselecting a selected chest slot refreshes it after its
				// contents change with the page.
				EventSystem.current.SetSelectedGameObject(null);
				slot.GetComponent<Selectable>().Select();
			}
			// The latch is set even when no page turned, e.g. when pushing down on the last page.
			_lastRightStickDir = stickDir;
		}
		else if (Math.Abs(stickDir.y) < .35f)
		{
			_lastRightStickDir = Vector2.zero;
		}
		return true;
	}

	protected override void OnInventorySlotSelected(InventorySlotGUI obj)
	{
		base.OnInventorySlotSelected(obj);
	}

	public override void OnInventorySlotPicked(InventorySlotGUI slot)
	{
		base.OnInventorySlotPicked(slot);
		animator.SetBool("HasItem", false);
	}

	public override void OnInventorySlotSwap(InventorySlotGUI origin, InventorySlotGUI dest)
	{
		base.OnInventorySlotSwap(origin, dest);
		// HasItem uses the same effect test as the quick search: true when the destination stack
		// has no effect or its action is not UknownAction.
		animator.SetBool("HasItem", dest.itemStack && (!dest.itemStack.effect || (dest.itemStack.effect && !(dest.itemStack.effect.GetAction() is UknownAction))));
	}

	public void SetChest(Chest c)
	{
		animator.SetInteger("From", 0);
		currentOppenedChest = c;
		offset = 0;

		// Integer division: capacity 56 gives 2 page lists, and a pedestal's capacity below 28
		// gives none, which is why MoveToChest checks animPage against Length.
		animationsPerPage = new List<Tween>[currentOppenedChest.capacity / chestSlots.Count];
		for (int i = 0; i < animationsPerPage.Length; i++)
		{
			animationsPerPage[i] = new List<Tween>();
		}
	}

	public override void Show()
	{
		base.Show();
		// Restores the selection recorded by OnRightTriggerChange and then forgets it.
		_lastObjectSelectedOnQuickSearch.GetComponent<Selectable>().Select();
		_lastObjectSelectedOnQuickSearch = null;
	}

	void SetChestSlots(Chest c, int start = 0)
	{
		int i = 0;
		for (i = 0; i < chestSlots.Count; ++i)
		{
			// Each widget is bound to chest index i + start, so start 28 shows indexes 28–55.
			chestSlots[i].Init(c, i + start);
		}

		if (start > 0) PlayUpStickAnimation();
		else StopUpStickAnimation();

		// After the loop, i + start is the first index past the page; the down arrow shows while
		// it is below Size.
		if (i + start < c.Size)
			PlayDownStickAnimation();
		else
			StopDownStickAnimation();

		//Turn off the page indicator if it is not needed.
		textPage.gameObject.SetActive(gameObjectStickUp.activeInHierarchy || gameObjectStickDown.activeInHierarchy);

		if (textPage.gameObject.activeInHierarchy)
		{
			// e.g. start 28 and Size 84 give "2/3".
			textPage.text = $"{start / chestSlots.Count + 1}/{c.Size / chestSlots.Count}";
		}

		for (i = 0; i < chestSlots.Count; i++)
		{
			// Widgets past capacity are hidden; a chest of capacity 1 shows only slot 0.
			chestSlots[i].gameObject.SetActive(i + start < c.capacity);
		}
	}

	/// <summary>
	/// Stacks currently flying into chest slots. Each entry is added when its tween starts and
	/// removed in OnComplete, so no slot is overfilled or targeted twice.
	/// </summary>
	List<InventoryPanel.AnimatingItemStack> _tempChestOccupiedIndexes = new List<InventoryPanel.AnimatingItemStack>();

	int MoveToChest(InventorySlotGUI slot)
	{
		var stack = slot.itemStack;
		int i = 0;
		int totalMoved = 0;

		// Starts at the visible page; each phase moves it to the page of the latest animation
		// target, killing running item animations on a switch, and the offset jumps there at the
		// end.
		int currentPage = offset / chestSlots.Count;

		//Cant do nothing with an empty stack
		if (!stack) return 0;

		int numToMove = stack.Quantity;
		Sprite sprite = slot.imageItem.overrideSprite;

		//First, we move to stacks where we can put items.
		var occupiedIndexes = _tempChestOccupiedIndexes.FindAll(x => x.itemStack.Quantity > 0 && x.itemStack.CanStackWith(stack));

		for (i = 0; i < occupiedIndexes.Count && stack.Quantity > 0; i++)
		{
			var animatingStack = occupiedIndexes[i];
			ItemStack s = animatingStack.itemStack;
			if (stack.CanStackWith(s))
			{
				int freeStack = s.FreeStack;
				if (animatingStack.to.itemStack != null)
				{
					freeStack -= animatingStack.to.itemStack.Quantity;
				}
				int numStackMove = Mathf.Clamp(freeStack, 0, stack.Quantity);

				if (numStackMove > 0)
				{
					animatingStack.itemStack.Quantity += numStackMove;
					stack.Quantity -= numStackMove;
					totalMoved += numStackMove;
					var slotIndex = animatingStack.to.slotIndex;
					Debug.LogFormat("AnimatingStack - Remaining: {0}/{1}, Moving {2} from Bag_{3} to Chest_{4}", stack.Quantity, numToMove, numStackMove, slot.slotIndex, slotIndex);
					var animPage = slotIndex / chestSlots.Count;
					if (animPage > currentPage)
					{
						currentPage = animPage;
						HUDManager.Instance.KillAllItemAnimations();
					}
				}
			}
		}

		//If there has still things to move, try to move to already stacked slots. This way, we avoid the items
		//to be stacked on different pages, and the animation to fail on other pages.
		var chestOccupiedIndexes = currentOppenedChest.GetItemIndexes(stack.master);
		for (i = 0; i < chestOccupiedIndexes.Count && stack.Quantity > 0; i++)
		{
			var index = chestOccupiedIndexes[i];
			var chestSlotIndex = index % chestSlots.Count;
			if (index >= 0)
			{
				ItemStack s = currentOppenedChest.ChestContent[index];

				if (s && stack.CanStackWith(s))
				{
					int numStackMove = Mathf.Clamp(s.FreeStack, 0, stack.Quantity);
					//Calculate to avoid stacking above the free stack limit
					foreach (var item in occupiedIndexes.FindAll(x => x.to == chestSlots[chestSlotIndex]))
					{
						numStackMove -= item.itemStack.Quantity;
					}

					if (numStackMove > 0)
					{
						var newStack = ItemStack.CreateFrom(stack, numStackMove);
						newStack.Hide();
						totalMoved += numStackMove;
						Debug.LogFormat("ChestStack - Remaining: {0}/{1}, Moving {2} fom Bag_{3} to Chest_{4}", stack.Quantity, numToMove, numStackMove, slot.slotIndex, index);
						var animPage = index / chestSlots.Count;
						if (animPage != currentPage)
						{
							currentPage = animPage;
							HUDManager.Instance.KillAllItemAnimations();
						}
						InventoryPanel.AnimatingItemStack animatingItem = new InventoryPanel.AnimatingItemStack() { from = slot, to = chestSlots[chestSlotIndex], itemStack = newStack };
						var anim = HUDManager.Instance.PlayItemAnimation(sprite, slot.RectTransform.position, chestSlots[chestSlotIndex].RectTransform.position, 0.4f, false).OnComplete(() =>
						{
							currentOppenedChest.ChestContent[index].Quantity += animatingItem.itemStack.Quantity;
							Destroy(animatingItem.itemStack);

							currentOppenedChest.RefreshSlotAt(index);
							//the slot will update itself when OnItemChanged
							_tempChestOccupiedIndexes.Remove(animatingItem);
						});
						if (animPage < animationsPerPage.Length)
						{
							animationsPerPage[animPage].Add(anim);
						}
						animatingItem.tween = anim;
						_tempChestOccupiedIndexes.Add(animatingItem);
					}
				}
			}
		}
		//If after trying to stack we still have quantity in the stack, try to move to empty slots.
		if (stack.Quantity > 0)
		{
			// Phase three picks the first index that can take the stack and has no item in flight
			// to that widget. Widgets are shared across pages, so a flight to index 3 also blocks
			// index 31. The whole stack object is then handed to the chest, and totalMoved =
			// numToMove ends the loop after one placement.
			for (i = 0; i < currentOppenedChest.Size && totalMoved < numToMove; i++)
			{
				var index = i;
				var chestSlotIndex = index % chestSlots.Count;
				if (currentOppenedChest.CanPlaceItemAt(stack, index))
				{
					//Skip if an item is being animated here
					if (_tempChestOccupiedIndexes.Find(x => x.to == chestSlots[chestSlotIndex]) != null)
						continue;

					// Captured locally so that the completion commits to this chest.
					var chest = currentOppenedChest;
					var animatingItem = new InventoryPanel.AnimatingItemStack() { from = slot, to = chestSlots[chestSlotIndex], itemStack = stack };
					_tempChestOccupiedIndexes.Add(animatingItem);

					var animPage = index / chestSlots.Count;
					if (animPage != currentPage)
					{
						currentPage = animPage;
						HUDManager.Instance.KillAllItemAnimations();
					}
					var anim = HUDManager.Instance.PlayItemAnimation(sprite, slot.GetRectTransform().position, chestSlots[chestSlotIndex].GetRectTransform().position, 0.4f, false)
					.OnComplete(() =>
					{
						chest.SetItem(stack, index);
						//the slot will update itself when OnItemChanged
						_tempChestOccupiedIndexes.Remove(animatingItem);
					});
					if (animPage < animationsPerPage.Length)
					{
						animationsPerPage[animPage].Add(anim);
					}
					animatingItem.tween = anim;
					totalMoved = numToMove;
				}
			}
		}

		//If everything was sucesfully moved clear this slot.
		if (numToMove == totalMoved)
		{
			slot.SetItemStack(null);
			//Allways destroy a empty stack. Otherwise we wont be able to put any gear in the bag.
			//It is not possible to split a stack with a ChestInventoryPanel open.
			if (stack.Quantity == 0)
			{
				Destroy(stack.gameObject);
			}
		}
		else
		{
			slot.UpdateItem();
		}

		PlayPickItemSound();

		// Moves the view to the page of the last animated target.
		int newOff = currentPage * chestSlots.Count;
		if (offset != newOff)
		{
			offset = newOff;
			SetChestSlots(currentOppenedChest, offset);
		}

		return totalMoved;
	}

	public void ClearAnimations()
	{
		var currentPage = offset / chestSlots.Count;
		for (int i = 0; i < animationsPerPage.Length; i++)
		{
			// Kill(true) completes the tweens on other pages, so their OnComplete commits apply at
			// once; tweens on the visible page keep running, but every list is cleared.
			if (i != currentPage)
			{
				for (int j = 0; j < animationsPerPage[i].Count; j++)
				{
					if (animationsPerPage[i][j] != null)
						animationsPerPage[i][j].Kill(true);
				}
			}
			animationsPerPage[i].Clear();
		}
		SetChestSlots(currentOppenedChest, offset);
	}
}
