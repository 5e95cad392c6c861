/*
 * Drives a fixed grid of slot views that scrolls over a longer item list, with optional tabs that
 * each hold their own list. _startIndex is the list index shown in slot 0. It moves by one row
 * when navigation pushes past the top or bottom row and by a whole grid when paging, and
 * RefreshCurrentItems redraws every slot from it. Selection goes through the EventSystem:
 * SelectSlot picks a slot object, and that slot's select event lands in OnSlotSelected, which
 * records the slot and raises the change events. Awake builds the tabs from tabsParent's children,
 * and SetTabInfo fills them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ItemSelector : MonoBehaviour
{
    [Header("Slots")]
    public List<InventorySlotGUI> slots;

    [Header("Tabs")]
    public Transform tabsParent;
    public Text textSelectedTabName;
    public Color32 colorTabSelected;
    public Color colorLocked = Color.black;
    public Color colorUnlocked = Color.white;
    public bool animateTabColor;
    public bool disableEmptyTabs;

    [Header("Page")]
    public CustomScrollbar scrollbar;

    /// <summary>
    /// One entry per child of tabsParent, in child order, so tab indices follow the hierarchy.
    /// </summary>
    private List<TabInfo> tabs = new List<TabInfo>();

    public int TabCount
    {
        get
        {
            if (tabs == null)
                return 0;

            return tabs.Count;
        }
    }

    public int SelectedTab { get; private set; }

    public ItemStack SelectedItem
    {
        get
        {
            if (!_selectedSlot)
                return null;

            return _selectedSlot.itemStack;
        }
    }

    public int SelectedItemIndex
    {
        get
        {
            return _selectedIndex + _startIndex; 
        }
    }

    private bool _atTopPage;
    private bool _atBottomPage;

    private int size
    {
        get { return slots.Count; }
    }

    /// <summary>
    /// The number of whole grids that fit in the list: 30 items in 12 slots gives 2.
    /// </summary>
    private int _maxPage
    {
        get { return _items.Count / slots.Count; }
    }

    Tween _tweenArrowUp;
    Tween _tweenArrowDown;

    public event Action<ItemStack> OnSelectedItemChange;
    public event Action<int> OnSelectedIndexChange;
    public event Action<int> OnSelectedTabChange;
    public event Action<int, InventorySlotGUI> OnSelectedSlotChange;

    TabInfo _selectedTab;

    int _selectedIndex;
    InventorySlotGUI _selectedSlot;
    [Space]
    public int columns = 4;
    /// <summary>
    /// _page counts grids scrolled and _pageRowOffset counts rows moved since the last page
    /// boundary; _maxStartIndex caps _startIndex for row and page moves.
    /// </summary>
    int _page;
    int _pageRowOffset;
    int _startIndex;
    int _maxStartIndex;

    /// <summary>
    /// Per-tab state whose three lists run parallel by item index. SelectTab hands these same list
    /// objects to SetItems, so marking an item seen updates both.
    /// </summary>
    [Serializable]
    class TabInfo
    {
        public string name;
        public Transform transform;
        public Tween selectedAnimation;
        public Tween notDiscoveredAnimation;
        public List<ItemMaster> items;
        public List<bool> unlocked;
        public List<bool> seen;
    }

    void Awake()
    {
        if (tabsParent)
        {
            foreach (Transform tab in tabsParent)
            {
                // Both sequences are paused and kept alive so they can be replayed forward and
                // backward on every tab change; each moves the tab's first child 10 units relative
                // to where it is.
                var moveUpAnimation = DOTween.Sequence().SetAutoKill(false).SetRecyclable(true).Pause();
                moveUpAnimation.Insert(0, (tab.GetChild(0) as RectTransform).DOAnchorPosY(10f, 0.2f).SetRelative(true));
                if (animateTabColor)
                    moveUpAnimation.Insert(0, tab.GetChild(0).GetComponent<Image>().DOColor(colorTabSelected, 0.2f));

                var moveDownAnimation = DOTween.Sequence().SetAutoKill(false).SetRecyclable(true).Pause();
                moveDownAnimation.Insert(0, (tab.GetChild(0) as RectTransform).DOAnchorPosY(-10f, 0.2f).SetRelative(true));

                tabs.Add(new TabInfo()
                {
                    name = string.Empty,
                    transform = tab,
                    selectedAnimation = moveUpAnimation,
                    notDiscoveredAnimation = moveDownAnimation,
                    items = new List<ItemMaster>(),
                    unlocked = new List<bool>(),
                    seen = new List<bool>()
                });
            }
        }

        // Wires each slot's navigation. The first handler moves by the input direction, where one
        // row is columns slots. The edge handlers are added after it and run later, so their
        // selection is the one that stands.
        for (int i = 0; i < size; i++)
        {
            int iClosure = i;

            var sel = slots[i].gameObject.GetOrAddComponent<SelectableEvents>();
            sel.OnSelectEvent += () => { OnSlotSelected(iClosure); };
            sel.OnMoveEvent += (dir) =>
            {
                // With 4 columns, slot 5 moving up targets 5 - 4 = 1; SelectSlot ignores targets
                // outside the grid.
                SelectSlot(iClosure + (Mathf.RoundToInt(dir.y) * -1 * columns) + Mathf.RoundToInt(dir.x));
            };

            // In the top row, moving up scrolls the list by a row instead, since the first
            // handler's target is negative.
            if (i < columns)
            {
                sel.OnMoveEvent += (dir) =>
                {
                    if (dir.y > 0)
                    {
                        DragPageUp();
                    }
                };
            }

            if (i >= size - columns)
            {
                sel.OnMoveEvent += (dir) =>
                {
                    if (dir.y < 0)
                    {
                        DragPageDown();
                    }
                };
            }

            // The rightmost column wraps to the start of the same row: with 4 columns, slot 7
            // moving right first targets 8, then this handler selects 4.
            if ((i % columns) == columns - 1)
            {
                sel.OnMoveEvent += (dir) =>
                {
                    if (dir.x > 0)
                    {
                        SelectSlot(iClosure - columns + 1);
                    }
                };
            }

            if ((i % columns) == 0)
            {
                sel.OnMoveEvent += (dir) =>
                {
                    if (dir.x < 0)
                    {
                        SelectSlot(iClosure + columns - 1);
                    }
                };
            }
        }
    }

    public void Refresh()
    {
        RefreshCurrentItems(_startIndex);
    }

    public void SelectTab(int index)
    {
        if (index < 0)
            return;
        if (index >= tabs.Count)
            return;

        // An empty tab is swapped for the next tab that has items.
        if (disableEmptyTabs && tabs[index].items.Count == 0)
            index = GetNextNonEmptyTab(index);

        // Reverses the old tab's lift before playing the new one, so only the selected tab stays
        // raised.
        if (_selectedTab != null)
            _selectedTab.selectedAnimation.PlayBackwards();

        _selectedTab = tabs[index];
        textSelectedTabName.text = _selectedTab.name;
        _selectedTab.selectedAnimation.PlayForward();

        SetItems(_selectedTab.items, _selectedTab.unlocked, _selectedTab.seen);

        SelectedTab = index;
        if (OnSelectedTabChange != null)
            OnSelectedTabChange(SelectedTab);

        SelectSlot(0);
    }

    /// <summary>
    /// Fills a tab with its name, items and flags (null flags leave them empty); the selected tab is
    /// redrawn at once, the others when they are selected.
    /// </summary>
    public void SetTabInfo(int index, string name, IEnumerable<ItemMaster> items, IEnumerable<bool> unlocked = null, IEnumerable<bool> seen = null)
    {
        if (index < 0 || index >= tabs.Count)
            return;

        TabInfo tab = tabs[index];
        tab.name = name;
        tab.items.Clear();
        tab.items.AddRange(items);
        tab.unlocked.Clear();
        if (unlocked != null)
            tab.unlocked.AddRange(unlocked);
        tab.seen.Clear();
        if (seen != null)
            tab.seen.AddRange(seen);

        if (tab == _selectedTab)
        {
            textSelectedTabName.text = tab.name;
            SetItems(tab.items, tab.unlocked, tab.seen);
        }
    }

    public int SelectNextTab()
    {
        int nextTab = GetNextNonEmptyTab(SelectedTab);

        SelectTab(nextTab);
        return SelectedTab;
    }

    /// <summary>
    /// Steps forward with wraparound, skipping empty tabs when disableEmptyTabs is set; from tab 3
    /// of 4 the first candidate is 0. The loop stops after one full cycle, so if every tab is empty
    /// it returns the index where it stopped.
    /// </summary>
    int GetNextNonEmptyTab(int tab)
    {
        var nextTab = (tab + 1) % tabs.Count;
        if (disableEmptyTabs && tabs[nextTab].items.Count == 0)
        {
            var tabAmount = tabs.Count;
            nextTab = (nextTab + 1) % tabAmount;
            if (disableEmptyTabs && tabs[nextTab].items.Count == 0)
            {
                for (var i = 0; (tabs[nextTab].items.Count == 0) && i < tabAmount; i++, nextTab = (nextTab + 1) % tabAmount)
                    ;
            }
        }

        return nextTab;
    }

    public int SelectPreviousTab()
    {
        var tabAmount = tabs.Count;
        // Adding count - 1 and taking the remainder steps back with wraparound: from tab 0 of 4 it
        // gives 3.
        var previousTab = (SelectedTab + (tabAmount - 1)) % tabAmount;
        if (disableEmptyTabs && tabs[previousTab].items.Count == 0)
        {
            for (var i = 0; (tabs[previousTab].items.Count == 0) && i < tabAmount; i++, previousTab = (previousTab + (tabAmount - 1)) % tabAmount)
                ;
        }

        SelectTab(previousTab);
        return SelectedTab;
    }

    public void SetItems(List<ItemMaster> items, List<bool> unlocked = null, List<bool> seen = null)
    {
        _page = 0;
        _startIndex = 0;
        _pageRowOffset = 0;
        _items = items;
        _unlocked = unlocked;
        _seen = seen;
        // The largest start index, rounded up to a whole row. With 30 items, 12 slots and 4
        // columns, ceil(18 / 4) * 4 = 20, which shows items 20 to 31 with the last two slots
        // empty. A list that fits in one grid gives 0.
        _maxStartIndex = Mathf.CeilToInt((float)Mathf.Max(0, _items.Count - size) / columns) * columns;

        RefreshCurrentItems(0);
    }

    public int GetIndex()
    {
        return _selectedIndex + _startIndex;
    }

    /// <summary>
    /// Jumps to the grid that contains index: index 14 with 12 slots gives page 1, slot 2 and a
    /// window starting at 12.
    /// </summary>
    public void SelectIndex(int index)
    {
        int page = index / size;
        int i = index % size;

        _page = Mathf.Clamp(page, 0, _maxPage);
        _pageRowOffset = 0;
        _selectedIndex = i;

        _startIndex = size * _page;

        RefreshCurrentItems(_startIndex);
        SelectSlot(_selectedIndex);
    }

    /// <summary>
    /// Moves the window up by a whole grid, clamped at 0; the page count drops only when the row
    /// offset is zero or negative.
    /// </summary>
    public void MovePageUp()
    {
        if (_pageRowOffset <= 0)
            _page = Mathf.Max(_page - 1, 0);
        _pageRowOffset = 0;
        _startIndex = Mathf.Max(_startIndex - size, 0);
        RefreshCurrentItems(_startIndex);
    }

    public void MovePageDown()
    {
        if (_pageRowOffset >= 0)
            _page = Mathf.Min(_page + 1, _maxPage);
        _pageRowOffset = 0;
        _startIndex = Mathf.Min(_startIndex + size, _maxStartIndex);
        RefreshCurrentItems(_startIndex);
    }

    /// <summary>
    /// When not already at the top, scrolls back one row and keeps the same slot focused, which now
    /// shows an earlier item.
    /// </summary>
    public void DragPageUp()
    {
        if (_startIndex > 0)
        {
            _pageRowOffset--;
            // _page changes when the offset returns to zero or reaches a full grid of rows (size /
            // columns, which is 3 for 12 slots in 4 columns); the offset then restarts at 0.
            if (_pageRowOffset == 0 || _pageRowOffset == -(size / columns))
            {
                _page = Mathf.Max(_page - 1, 0);
                _pageRowOffset = 0;
            }

            _startIndex = _startIndex - columns;
            RefreshCurrentItems(_startIndex);
        }

        SelectSlot(_selectedIndex);
    }
    public void DragPageDown()
    {
        if ((_startIndex + columns) <= _maxStartIndex)
        {
            _pageRowOffset++;
            if (_pageRowOffset == 0 || _pageRowOffset == size / columns)
            {
                _page = Mathf.Min(_page + 1, _maxPage);
                _pageRowOffset = 0;
            }

            _startIndex = _startIndex + columns;
            RefreshCurrentItems(_startIndex);
        }

        SelectSlot(_selectedIndex);
    }

    /// <summary>
    /// Out-of-range slot numbers are ignored. Clearing the selection first makes the EventSystem
    /// send a select event even when the same slot is chosen again.
    /// </summary>
    public void SelectSlot(int v)
    {
        if (v < 0 || v >= size)
            return;

        DeselectSlot();
        EventSystem.current.SetSelectedGameObject(slots[v].gameObject);
    }

    public void DeselectSlot()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// The only place _selectedIndex and _selectedSlot change. Reported indices add the window
    /// start: slot 5 with a start of 8 reports 13, and with 4 columns the scrollbar step is 13 / 4
    /// = 3.
    /// </summary>
    void OnSlotSelected(int index)
    {

        _selectedIndex = index;
        _selectedSlot = slots[index];

        if (scrollbar)
            scrollbar.SetStep((index + _startIndex) / columns);

        if (OnSelectedIndexChange != null)
            OnSelectedIndexChange(index + _startIndex);

        if (OnSelectedItemChange != null)
            OnSelectedItemChange(slots[index].itemStack);

        if (OnSelectedSlotChange != null)
            OnSelectedSlotChange(index, slots[index]);
    }

    /// <summary>
    /// Marks the selected list entry as seen unless unlock flags exist and say it is locked; with
    /// no tab selected, it writes the stored seen list without that check.
    /// </summary>
    public void MarkCurrentAsSeen()
    {
        var index = _selectedIndex + _startIndex; 
        if (_selectedTab != null && _selectedTab.seen != null)
        {
            if (index < _selectedTab.seen.Count)
            {
                if ((_selectedTab.unlocked == null) ||
                    (_selectedTab.unlocked.Count == 0) ||
                    (_selectedTab.unlocked != null && index < _selectedTab.unlocked.Count && _selectedTab.unlocked[index]))
                {
                    _selectedTab.seen[index] = true;
                    Debug.Log("Seen: " + index);
                }
                
            }
        }
        else
        {
            if (_seen != null && index < _seen.Count)
            {
                _seen[index] = true;
            }
        }
    }

    List<ItemMaster> _items;
    List<bool> _unlocked;
    List<bool> _seen;

    /// <summary>
    /// Redraws every slot from startIndex. Entries past the list end show empty. The exclamation
    /// appears on unseen items that are unlocked or have no unlock flags, and the icon tint follows
    /// the unlock flag, defaulting to unlocked.
    /// </summary>
    void RefreshCurrentItems(int startIndex)
    {
        if (_items == null)
            return;

        startIndex = Mathf.Max(0, startIndex);
        _atTopPage = (_startIndex == 0);
        _atBottomPage = (_startIndex == _maxStartIndex);

        // The scrollbar range is the row count: 30 items in 4 columns gives 8.
        if (scrollbar)
            scrollbar.SetMaxStep(Mathf.CeilToInt((float)_items.Count / columns));

        for (int i = 0; i < size; i++)
        {
            slots[i].DisableExclamation();
            if(i >= _items.Count)
            {
                slots[i].SetItem(null, 0, true);
                continue;
            }
            int index = i + startIndex;                       
            if(index >= _items.Count)
            {
                slots[i].SetItem(null, 0, true);
                continue;
            }

            slots[i].SetItem(_items[index], 0, true);
            if(_seen != null && index < _seen.Count && !_seen[index])
            {
                if ((_unlocked == null) || 
                    (_unlocked.Count == 0) || 
                    (_unlocked != null && index < _unlocked.Count && _unlocked[index]))
                {
                    slots[i].EnableExclamation();
                }
            }
            if(_unlocked != null && index < _unlocked.Count)
            {
                slots[i].imageItem.color = _unlocked[index] ? colorUnlocked : colorLocked;
            }
            else
            {
                slots[i].imageItem.color = colorUnlocked;
            }
        }
    }
}
