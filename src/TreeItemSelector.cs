/*
 * Drives a paged grid of inventory slots with tabs: an optional leading common slot (slot 0) and
 * two rows of four (slots 1–4 and 5–8). Each tab keeps its own item, unlocked and seen lists, and
 * SetItems points the selector at one tab's lists. Selection goes through the Unity EventSystem,
 * and each slot's select event lands in OnSlotSelected, which turns the slot into an item index.
 * Directional moves either walk within the grid or scroll it a row at a time through
 * DragPageUp/DragPageDown. Paging and scrolling shift _startIndex and redraw the slots through
 * RefreshCurrentItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

public class TreeItemSelector : MonoBehaviour {

	[Serializable]
	private class TabInfo {
		public string name;
		public Sequence selectedAnimation;
		public List<ItemMaster> items;
		public List<bool> unlocked;
		public List<bool> seen;
		public bool hasCommonInitialItem;
	}

	[Header("Slots")]
	public Image imageFirstArrowUp;
	public Image imageFirstArrowDown;
	public Color colorLocked = Color.black;
	public Color colorUnlocked = Color.white;
	public Color colorCommonSlotUnavailable;
	public List<InventorySlotGUI> slots;

	[Header("Tabs")]
	public Transform tabsParent;
	public Text textSelectedTabName;
	public Color32 colorTabSelected;

	[Header("Page")]
	public CustomScrollbar scrollbar;

	private const int columns = 4;
	private const int rows = 2;

	/// <summary>
	/// Built once in Awake, one entry per child of tabsParent, so the number of tabs is fixed by
	/// the scene.
	/// </summary>
	private List<TabInfo> tabs = new List<TabInfo>();

	private TabInfo _selectedTab;

	private int _selectedIndex;
	private InventorySlotGUI _selectedSlot;

	private int _page;
	/// <summary>
	/// Rows scrolled since the last page boundary; negative after dragging up and positive after
	/// dragging down.
	/// </summary>
	private int _pageRowOffset;
	/// <summary>
	/// Item index shown in the first grid slot; it stays between 0 and _maxStartIndex.
	/// </summary>
	private int _startIndex;
	private int _maxStartIndex;

	private List<ItemMaster> _items;
	private List<bool> _unlocked;
	private List<bool> _seen;

	private bool _atTopPage;
	private bool _atBottomPage;

	private Tween _tweenArrowUp;
	private Tween _tweenArrowDown;

	public int TabCount { get { return (tabs == null) ? 0 : tabs.Count; }}
	public int SelectedTab { get; private set; }

	public ItemStack SelectedItem {
		get {
			return (!_selectedSlot)
				? null
				: _selectedSlot.itemStack;
		}
	}

	public event Action<ItemStack> OnSelectedItemChange;
	public event Action<int> OnSelectedIndexChange;
	public event Action<int> OnSelectedTabChange;
	public event Action<int, InventorySlotGUI> OnSelectedSlotChange;
	public event Action<int, int> OnPageChange;

	/// <summary>
	/// Slot count of a page: 8, or 9 when the common slot also holds an item.
	/// </summary>
	private int size { get { return (!_selectedTab.hasCommonInitialItem) ? columns * rows : columns * rows + 1; }}
	/// <summary>
	/// Integer division, so 20 items over 9 slots gives a last page of 2.
	/// </summary>
	private int _maxPage { get { return _items.Count / slots.Count; }}

	private void Awake() {
		if (tabsParent) {
			foreach (Transform tab in tabsParent) {
				Sequence s = DOTween.Sequence();
				// SetRelative lifts the tab's first child by 10 units from where it is now,
				// instead of moving it to y = 10.
				s.Insert(0f, (tab.GetChild(0) as RectTransform).DOAnchorPosY(10f, 0.2f).SetRelative());
				s.Insert(0f, tab.GetChild(0).GetComponent<Image>().DOColor(colorTabSelected, 0.2f));
				// Auto-kill is off so the same paused sequence can be played forward and backward
				// on every tab change.
				s.SetAutoKill(false)
				 .SetRecyclable(true)
				 .Pause();
				tabs.Add(
				new TabInfo() {
					selectedAnimation = s,
					 items = new List<ItemMaster>(),
					 unlocked = new List<bool>(),
					 seen = new List<bool>()
				}
				);
			}
		}
		for (int i = 0; i < slots.Count; i++) {
			SelectableEvents sE = slots[i].gameObject.GetOrAddComponent<SelectableEvents>();
			// Copies the loop variable so each handler keeps its own slot index; a for-loop
			// variable is shared across all closures.
			int index = i;
			sE.OnSelectEvent += () => OnSlotSelected(index);
			sE.OnMoveEvent   += (Vector2 dir) => SelectSlot(dir);
		}
	}

	public void SetTabInfo(int index, string name, IEnumerable<ItemMaster> items, IEnumerable<bool> unlocked = null, IEnumerable<bool> seen = null, bool hasCommonInitialItem = false) {
		if (index < 0 || index >= tabs.Count) {
			return;
		}
		tabs[index].name = name;
		tabs[index].items.Clear();
		tabs[index].items.AddRange(items);
		tabs[index].hasCommonInitialItem = hasCommonInitialItem;
		// A null list leaves the tab's previous unlocked or seen data in place, while an empty
		// list clears it.
		if (unlocked != null) {
			tabs[index].unlocked.Clear();
			tabs[index].unlocked.AddRange(unlocked);
		}
		if (seen != null) {
			tabs[index].seen.Clear();
			tabs[index].seen.AddRange(seen);
		}
		// Only the tab on screen is redrawn; other tabs pick up their data the next time SelectTab
		// runs.
		if (index == SelectedTab) {
			SetItems(tabs[index].items, tabs[index].unlocked, tabs[index].seen, tabs[index].hasCommonInitialItem);
		}
	}

	public void SelectTab(int index) {
		// The old tab's highlight is reversed before the index check, so an out-of-range index
		// still drops the highlight.
		if (_selectedTab != null) {
			_selectedTab.selectedAnimation.PlayBackwards();
		}
		if (index < 0 || index >= tabs.Count) {
			return;
		}
		_selectedTab = tabs[index];
		textSelectedTabName.text = _selectedTab.name;
		_selectedTab.selectedAnimation.PlayForward();
		_page = 0;
		_startIndex = 0;
		_pageRowOffset = 0;
		SetItems(_selectedTab.items, _selectedTab.unlocked, _selectedTab.seen, _selectedTab.hasCommonInitialItem);
		// SetItems runs before SelectedTab changes, so listeners of OnSelectedTabChange see the
		// new tab's items already loaded.
		SelectedTab = index;
		if (OnSelectedTabChange != null) {
			OnSelectedTabChange(SelectedTab);
		}
		// Without a common item slot 0 is blank, so selection starts on slot 1.
		int initialSlot = (_selectedTab.hasCommonInitialItem) ? 0 : 1;
		SelectSlot(initialSlot);
		if (OnPageChange != null) {
			OnPageChange(_page, _pageRowOffset);
		}
	}

	public int SelectNextTab() {
		SelectTab((SelectedTab + 1) % tabs.Count);
		return SelectedTab;
	}

	public int SelectPreviousTab() {
		SelectTab((SelectedTab + tabs.Count - 1) % tabs.Count);
		return SelectedTab;
	}

	public void SetItems(List<ItemMaster> items, List<bool> unlocked = null, List<bool> seen = null, bool hasCommonInitialItem = false) {
		_items = items;
		_unlocked = unlocked;
		_seen = seen;
		ChangeFirstSlotState(hasCommonInitialItem);
		// Rounds the overflow up to a whole row: 20 items and 9 slots give ceil(11 / 4) * 4 = 12.
		_maxStartIndex = Mathf.CeilToInt(Mathf.Max(0, _items.Count - slots.Count) / (float)columns) * columns;
		// The flag is inverted because RefreshCurrentItems skips slot 0 when there is no common
		// item.
		RefreshCurrentItems(_startIndex, !hasCommonInitialItem);
	}

	private void ChangeFirstSlotState(bool hasCommonInitialItem) {
		imageFirstArrowUp.enabled = hasCommonInitialItem;
		imageFirstArrowDown.enabled = hasCommonInitialItem;
		// A zero-length tween sets the colour at once.
		slots[0].transform.Find("Background").GetComponent<Image>().DOColor((!hasCommonInitialItem) ? colorCommonSlotUnavailable : Color.white, 0f);
	}

	public void MovePageUp() {
		// A negative offset means a drag up already went past the page boundary; a positive one
		// means that a drag down has not yet reached it.
		if (_pageRowOffset <= 0) { // Can't compare to == 0 if you first DragDown
			_page = Mathf.Max(_page - 1, 0);
		}
		_pageRowOffset = 0;
		// Moves back one whole page (8 or 9 items) and clamps at the top.
		_startIndex = Mathf.Max(0, _startIndex - size);
		RefreshCurrentItems(_startIndex, !_selectedTab.hasCommonInitialItem);
		if (OnPageChange != null) {
			OnPageChange(_page, _pageRowOffset);
		}
	}

	public void MovePageDown() {
		if (_pageRowOffset >= 0) { // Can't compare to == 0 if you first DragUp
			_page = Mathf.Min(_page + 1, _maxPage);
		}
		_pageRowOffset = 0;
		_startIndex = Mathf.Min(_startIndex + size, _maxStartIndex);
		RefreshCurrentItems(_startIndex, !_selectedTab.hasCommonInitialItem);
		if (OnPageChange != null) {
			OnPageChange(_page, _pageRowOffset);
		}
	}

	public void DragPageUp() {
		if (_startIndex > 0) {
			_pageRowOffset--;
			// Two rows of dragging (size / columns is 2 for both 8 and 9) make up a page. A page
			// is also counted when the offset gets back to 0: with page 2 and offset +1, one drag
			// up sets page 1.
			if (_pageRowOffset == 0 || _pageRowOffset == -(size / columns)) {
				_page = Mathf.Max(_page - 1, 0);
				_pageRowOffset = 0;
			}
			_startIndex -= columns;
			RefreshCurrentItems(_startIndex, !_selectedTab.hasCommonInitialItem);
		}
		// Re-selects the current slot so OnSlotSelected can run again against the shifted
		// _startIndex.
		SelectSlot(_selectedIndex);
		if (OnPageChange != null) {
			OnPageChange(_page, _pageRowOffset);
		}
	}

	public void DragPageDown() {
		// Scrolls only while a full row fits; with _maxStartIndex 12 it stops at _startIndex 12.
		if (_startIndex + columns <= _maxStartIndex) {
			_pageRowOffset++;
			if (_pageRowOffset == 0 || _pageRowOffset == size / columns) {
				_page = Mathf.Min(_page + 1, _maxPage);
				_pageRowOffset = 0;
			}
			_startIndex += columns;
			RefreshCurrentItems(_startIndex, !_selectedTab.hasCommonInitialItem);
		}
		SelectSlot(_selectedIndex);
		if (OnPageChange != null) {
			OnPageChange(_page, _pageRowOffset);
		}
	}

	public void SelectSlot(int v) {
		if (v < 0 || v >= slots.Count) {
			return;
		}
		// Clearing first makes the EventSystem accept the same slot again, since it ignores a
		// request to select the object already selected.
		DeselectSlot();
		EventSystem.current.SetSelectedGameObject(slots[v].gameObject);
	}

	public void DeselectSlot() {
		EventSystem.current.SetSelectedGameObject(null);
	}

	private void SelectSlot(Vector2 dir) {
		int index = -1;
		// From the common slot: up or right goes to 1, down to 5 and left to 4.
		if (_selectedIndex == 0) {
			if (dir.y > 0f || dir.x > 0f) {
				if (index == -1) {
					index = 1;
				}
			}
			if (dir.y < 0f && index == -1) {
				index = 5;
			}
			if (dir.x < 0f && index == -1) {
				index = 4;
			}
		} else {
			// The common slot is reachable only when it holds an item: left from 1, or right from
			// 4 or 8.
			if (_selectedTab.hasCommonInitialItem && _selectedIndex == 1 && dir.x < 0f) {
				index = 0;
			} else {
				if (_selectedTab.hasCommonInitialItem && (_selectedIndex == 4 || _selectedIndex == 8) && dir.x > 0f) {
					index = 0;
				} else {
					// Left or right wraps within its row, for example right from 8 goes to 5.
					int leftMost = (_selectedIndex < 5) ? 1 : 5;
					int rightMost = (_selectedIndex < 5) ? 4 : 8;
					if (dir.x < 0f) {
						index = (_selectedIndex != leftMost) ? _selectedIndex - 1 : rightMost;
					}
					if (dir.x > 0f) {
						index = (_selectedIndex != rightMost) ? _selectedIndex + 1 : leftMost;
					}
				}
			}
			// Vertical input is checked after horizontal, so a diagonal ends up with the vertical
			// result. At the grid edge it scrolls a row instead of moving the selection.
			if (dir.y < 0f) {
				if (_selectedIndex < 5) {
					index = _selectedIndex + 4;
				}
				if (_selectedIndex >= 5) {
					DragPageDown();
				}
			}
			if (dir.y > 0f) {
				if (_selectedIndex < 5) {
					DragPageUp();
				}
				if (_selectedIndex >= 5) {
					index = _selectedIndex - 4;
				}
			}
		}
		// An index of -1 means no move, which is the case for vertical input at the grid edge.
		if (index != -1) {
			SelectSlot(index);
		}
	}

	private void OnSlotSelected(int index) {
		_selectedIndex = index;
		_selectedSlot = slots[index];
		// Without a common item slot 1 shows the item at _startIndex, so one is taken off. Slot 5
		// with _startIndex 4 gives item 8 and scrollbar step 2.
		int leniency = (_selectedTab.hasCommonInitialItem) ? 0 : 1;
		scrollbar.SetStep((index + _startIndex - leniency) / 4);
		if (OnSelectedIndexChange != null) {
			OnSelectedIndexChange(index + _startIndex - leniency);
		}
		if (OnSelectedItemChange != null) {
			OnSelectedItemChange(slots[index].itemStack);
		}
		if (OnSelectedSlotChange != null) {
			OnSelectedSlotChange(index, slots[index]);
		}

	}

	private void RefreshCurrentItems(int startIndex, bool ignoreFirstSlot = false) {
		if (_items == null) {
			return;
		}
		startIndex = Mathf.Max(0, startIndex);
		// Refers to the _startIndex field rather than the clamped parameter.
		_atTopPage = _startIndex == 0;
		_atBottomPage = _startIndex == _maxStartIndex;
		// The scrollbar appears only in the layout without a common item.
		if (ignoreFirstSlot) {
			scrollbar.Show();
		} else {
			scrollbar.Hide();
		}
		scrollbar.SetMaxStep(Mathf.CeilToInt(_items.Count / (float)columns));
		for (int i = 0; i < slots.Count; i++) {
			if (i == 0 && ignoreFirstSlot != false) {
				slots[i].SetItem(null, 0, true);
				continue;
			}
			if (i - ((!ignoreFirstSlot) ? 0 : 1) >= _items.Count) {
				slots[i].SetItem(null, 0, true);
				continue;
			}
			// Matches the index in OnSlotSelected: with the first slot ignored, slot 1 shows
			// _items[startIndex].
			int idx = i + startIndex - ((!ignoreFirstSlot) ? 0 : 1);
			if (idx >= _items.Count) {
				slots[i].SetItem(null, 0, true);
				continue;
			}
			slots[i].SetItem(_items[idx], 0, true);
			slots[i].DisableExclamation();
			if (_seen != null) {
				if (idx < _seen.Count) {
					if (!_seen[idx]) {
						// The alert shows for unseen items that are unlocked or have no unlock
						// data.
						if (_unlocked == null || _unlocked.Count == 0 || (_unlocked != null && idx < _unlocked.Count && _unlocked[idx])) {
							slots[i].EnableExclamation();
						}
					}
				}
			}
			if (_unlocked != null && idx < _unlocked.Count) {
				slots[i].imageItem.color = (!_unlocked[idx]) ? colorLocked : colorUnlocked;
			} else {
				slots[i].imageItem.color = colorUnlocked;
			}
		}
	}

	public void MarkCurrentAsSeen() {
		if (_selectedTab != null) {
			// Same slot-to-item formula as in OnSlotSelected.
			int index = _selectedIndex - ((_selectedTab.hasCommonInitialItem) ? 0 : 1) + _startIndex;
			if (_selectedTab.seen != null && index < _selectedTab.seen.Count) {
				if (_selectedTab.unlocked == null || _selectedTab.unlocked.Count == 0 || (_selectedTab.unlocked != null && index < _selectedTab.unlocked.Count && _selectedTab.unlocked[index])) {
					// Writes straight into the tab's list, which SetItems also holds, so the alert
					// goes away on the next RefreshCurrentItems rather than at once.
					_selectedTab.seen[index] = true;
					Debug.Log("Seen: " + index);
				}
			}
		}
	}


}
