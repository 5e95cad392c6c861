/*
 * Shows one culture per tab as a paged list of items sorted by gold value, with a detail pane for
 * the selected slot showing price history, popularity and price-range markers. Enable computes the
 * per-culture hint values once. InternalShow then loads a culture's items into _items, and
 * InitSlots writes the visible window, starting at minItemIndex, into the fixed slot list. Bumpers
 * switch tabs, the filter button flips the sort order and rebuilds, vertical moves past the first
 * or last slot scroll by one item, and the right stick pages. Selecting a slot feeds DetailItem
 * and records itemIndex, which the page label and page moves read back.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotebookPanel : SideInventoryPanelContainer
{
    /// <summary>
    /// Sort order of the list; see GetFilter for which comparer each value selects.
    /// </summary>
    private enum NotebookFilter
    {
        GoldValueMinMax,
        GoldValueMaxMin,
        Count
    }

    [Header("Notebook Panel")]
    public List<NotebookSlotGUI> notebookSlots;

    public List<NotebookTabHandler> notebookTabs;

    /// <summary>
    /// Index of the open tab in notebookTabs; the same number is cast to ItemMaster.Culture, so tab
    /// order must match the culture enum order.
    /// </summary>
    private int tabIndex;

    /// <summary>
    /// Absolute index in _items of the item shown in slot 0; InitSlots renders the window from
    /// here.
    /// </summary>
    private int minItemIndex;

    /// <summary>
    /// Absolute index in _items of the most recently selected slot's item, set only in
    /// OnInventorySlotSelected; UpdatePage and the page moves read it.
    /// </summary>
    private int itemIndex;

    /// <summary>
    /// Page count as a ceiling division of _items.Count by the slot count; zero when the culture
    /// has no listed items.
    /// </summary>
    private int maxPages;

    /// <summary>
    /// Culture currently shown; also used as the index into the three hint arrays, so its value
    /// must be below 5.
    /// </summary>
    public ItemMaster.Culture culture;

    [Header("Hint")]
    public GameObject topHint;
    public GameObject botHint;
    public GameObject middleHint;
    public Text textTopHint;
    public Text textBotHint;
    public Text textMiddleHint;
    public RectTransform rectMiddleHintLine;
    public RectTransform rectMiddleHintCoin;

    [Header("References")]
    public GameObject gameObjectCulture;

    public GameObject gameObjectEmptyCulture;

    public GameObject gameObjectFilter;

    public Image imageLBButton;

    public Text textLBButton;

    public Image imageRBButton;

    public Text textRBButton;

    public Image imageDescription;

    public Text labelDescription;

    public Text labelPage;

    public Text labelCultureName;

    public Image imageOrnament1Left;

    public Image imageOrnament2Left;

    public Image imageOrnament1Right;

    public Image imageOrnament2Right;

    public Image imageBaseColor;

    public GameObject statsGO;

    public Text textLastTooCheap;

    public Text textLastCheap;

    public Text textLastExpensive;

    public Text textLastTooExpensive;
    
    public Text textHealth;

    public Text textStrength;

    public Text textArmor;

    public Text textSpeed;

    public Text textInt;

    public Image imageCombatEffect;

    public GameObject lowPopularityGO;

    public GameObject neutralPopularityGO;

    public GameObject popularPopularityGO;

    public SpriteAnimation upStick;

    public SpriteAnimation downStick;

    public ScrollRect scrollRectDescription;

    public RichTextColorTable colorTable;

    private float _leftTriggerLapse;

    private float _rightTriggerLapse;

    /// <summary>
    /// Per-culture cheapest correct price, indexed by culture value; stays int.MaxValue for a
    /// culture whose filtered list is empty.
    /// </summary>
    private int[] minValueHints;

    /// <summary>
    /// Per-culture highest correct price, rounded up to a whole thousand.
    /// </summary>
    private int[] maxValueHints;

    /// <summary>
    /// Per-culture correct price of the item at the median position of the gold-sorted list, used
    /// to place the middle marker.
    /// </summary>
    private int[] middleValueHints;

    /// <summary>
    /// Size punch on the filter button; null whenever no punch is alive.
    /// </summary>
    private Tween targetGraphicTweener;

    /// <summary>
    /// Starts at GoldValueMinMax, which GetFilter maps to the descending comparer.
    /// </summary>
    private NotebookFilter _currentFilter;

    /// <summary>
    /// Current culture's items in display order, without auto-consumables and generated items;
    /// every index field in the panel points into this list.
    /// </summary>
    private List<CultureManager.CultureInfo.ItemDiscovery> _items;

    private Image _upArrow;

    private Image _downArrow;

    private Color _selectedColor;

    private Color _unselectedColor;

    protected override void Awake()
    {
        // The filter button's second and third children are the arrow images; their initial colors
        // are captured as the selected and unselected tints before being overwritten below.
        _upArrow = gameObjectFilter.transform.GetChild(1).GetComponent<Image>();
        _downArrow = gameObjectFilter.transform.GetChild(2).GetComponent<Image>();
        _selectedColor = _upArrow.color;
        _unselectedColor = _downArrow.color;
        // In the default state the list descends, so the down arrow is lit; the up arrow is lit
        // only in the GoldValueMaxMin state.
        _upArrow.color = ((_currentFilter == NotebookFilter.GoldValueMaxMin) ? _selectedColor : _unselectedColor);
        _downArrow.color = ((_currentFilter == NotebookFilter.GoldValueMaxMin) ? _unselectedColor : _selectedColor);
        base.Awake();
        // Every tab shares the panel's culture-name label, ornaments and base color image, so
        // selecting a tab can restyle them.
        foreach (NotebookTabHandler notebookTab in notebookTabs)
        {
            notebookTab.labelCultureName = labelCultureName;
            notebookTab.imageOrnament1Left = imageOrnament1Left;
            notebookTab.imageOrnament2Left = imageOrnament2Left;
            notebookTab.imageOrnament1Right = imageOrnament1Right;
            notebookTab.imageOrnament2Right = imageOrnament2Right;
            notebookTab.imageBaseColor = imageBaseColor;
        }
        // Slot 0 gets a move hook so that pushing up on it scrolls the list up by one, or reaches
        // the filter button, instead of stopping at the edge.
        SelectableEvents selectableEvents = notebookSlots[0].GetComponent<SelectableEvents>();
        if (selectableEvents == null)
        {
            selectableEvents = notebookSlots[0].gameObject.AddComponent<SelectableEvents>();
        }
        selectableEvents.OnMoveEvent += delegate(Vector2 moveVector)
        {
            if (moveVector.y > 0f)
            {
                MoveIndexUp();
            }
        };
        // The last slot gets the matching hook that scrolls down by one item.
        selectableEvents = notebookSlots[notebookSlots.Count - 1].GetComponent<SelectableEvents>();
        if (selectableEvents == null)
        {
            selectableEvents = notebookSlots[notebookSlots.Count - 1].gameObject.AddComponent<SelectableEvents>();
        }
        selectableEvents.OnMoveEvent += delegate(Vector2 moveVector)
        {
            if (moveVector.y < 0f)
            {
                MoveIndexDown();
            }
        };
        selectableEvents = gameObjectFilter.GetOrAddComponent<SelectableEvents>();
        // Selecting the filter button plays a punch: From() starts the button at its size times
        // the inventorySlotSelectPunchValue constant and shrinks it back over 0.3 s. OnKill
        // restores the stored size and clears the field, so a later select builds a new tween;
        // while one is still alive it is restarted instead of stacking a second.
        selectableEvents.OnSelectEvent += delegate
        {
            if (targetGraphicTweener == null)
            {
                RectTransform target = gameObjectFilter.transform as RectTransform;
                Vector2 initialSize = target.sizeDelta;
                targetGraphicTweener = target.DOSizeDelta(target.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue"), 0.3f).From().OnKill(delegate
                {
                    target.sizeDelta = initialSize;
                    targetGraphicTweener = null;
                });
            }
            else
            {
                targetGraphicTweener.Restart();
            }
        };
        gameObjectFilter.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Adding one modulo 2 flips between the two sort states and never reaches Count; the
            // list is re-sorted and shown again from the top with index 0.
            _currentFilter = (NotebookFilter)((int)(_currentFilter + 1) % 2);
            RefreshItems((ItemMaster.Culture)tabIndex);
            InternalShow((ItemMaster.Culture)tabIndex, 0);
            _upArrow.color = ((_currentFilter == NotebookFilter.GoldValueMaxMin) ? _selectedColor : _unselectedColor);
            _downArrow.color = ((_currentFilter == NotebookFilter.GoldValueMaxMin) ? _unselectedColor : _selectedColor);
        });
    }

    private bool _initHints = false;

    private Tween _tweenScrollDescription;

    private void InitHints()
    {
        if (_initHints)
        {
            return;
        }
        _initHints = true;
        // Hints are computed for culture values 0 to 4 only.
        int num = 5;
        minValueHints = new int[num];
        middleValueHints = new int[num];
        maxValueHints = new int[num];
        for (int i = 0; i < num; i++)
        {
            CultureManager.CultureInfo cultureInfo = CultureManager.Instance.GetCultureInfo((ItemMaster.Culture)i);
            if (cultureInfo != null)
            {
                minValueHints[i] = int.MaxValue;
                // This list is sorted ascending by gold value with name as tiebreak, and drops
                // items whose name contains "Quest" and generated items. The displayed list in
                // RefreshItems drops auto-consumables and generated items instead, so the two sets
                // need not match.
                List<CultureManager.CultureInfo.ItemDiscovery> list = cultureInfo.Items(GoldValueMinMaxComparer);
                list.RemoveAll((CultureManager.CultureInfo.ItemDiscovery x) => x.master.name.Contains("Quest") || ItemDatabase.IsGenerated(x.master));
                for (int j = 0; j < list.Count; j++)
                {
                    ItemMaster master = list[j].master;
                    int correctPrice = ItemPriceManager.Instance.GetCorrectPrice(master);
                    minValueHints[i] = Mathf.Min(minValueHints[i], correctPrice);
                    // The test holds only for j equal to Count / 2 rounded down: with 7 items it
                    // picks index 3, and with 6 items also index 3. Position follows gold value
                    // order while the stored value is the correct price, so this need not be the
                    // median price.
                    if (j <= (list.Count >> 1) && j + 1 > (list.Count >> 1))
                    {
                        middleValueHints[i] = correctPrice;
                    }
                    maxValueHints[i] = Mathf.Max(maxValueHints[i], correctPrice);
                }
                // Rounds up to the next thousand: 2350 becomes ceil(2.35) * 1000 = 3000, while
                // 4000 stays 4000.
                maxValueHints[i] = (int)(Mathf.Ceil((float)maxValueHints[i] * 0.001f) * 1000f);
            }
        }
    }

    /// <summary>
    /// Opens on the culture chosen by InternalShow(null) at the first item and pauses the game;
    /// Disable unpauses it.
    /// </summary>
    public override void Enable()
    {
        base.Enable();
        // Hints must exist before InternalShow, since InitSlots reads the hint arrays.
        InitHints();
        InternalShow(null);
        MoonlighterAnalytics.OpenBook();
        if (GameManager.Instance.IsWillInDungeon())
        {
            HUDManager.Instance.DisableMinimap();
        }
        GameManager.Instance.PauseGame();
    }

    public override void Disable()
    {
        base.Disable();
        for (int i = 0; i < notebookTabs.Count; i++)
        {
            notebookTabs[i].Deselect();
        }
        // Checked so that closing the panel never unpauses a game that was not paused.
        if (GameManager.Instance.isGamePaused)
        {
            GameManager.Instance.UnpauseGame();
        }
    }

    /// <summary>
    /// Opens the tab of the item's culture and pages to the item. If the item is not in the
    /// filtered list its index is -1, the view starts at the top and no slot is selected.
    /// </summary>
    public void SearchItem(ItemMaster item)
    {
        // The old tab is deselected here because InternalShow only selects the new one.
        notebookTabs[tabIndex].Deselect();
        tabIndex = 0;
        InternalShow(item);
    }

    /// <summary>
    /// The A button is not handled here and the base handler is not run.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        return false;
    }

    public override bool OnAButtonReleased()
    {
        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        // Acts only when the base handler accepts the bumper and a tab exists to the left;
        // otherwise false is returned.
        if (base.OnLeftBumperButtonPressed() && tabIndex > 0)
        {
            notebookTabs[tabIndex].Deselect();
            tabIndex--;
            UpdateMoveTabButtons();
            if (tabIndex == 0)
            {
                // The base color overlay is hidden on the first tab and re-enabled by the right
                // bumper.
                imageBaseColor.enabled = false;
            }
            notebookTabs[tabIndex].Select();
            animator.SetInteger("TabIndex", tabIndex);
            // Tabs flagged empty swap the item view for the empty-culture view.
            if (notebookTabs[tabIndex].isEmpty)
            {
                gameObjectEmptyCulture.SetActive(true);
                gameObjectCulture.SetActive(false);
            }
            else
            {
                gameObjectEmptyCulture.SetActive(false);
                gameObjectCulture.SetActive(true);
            }
            // A tab switch always returns to the top of the list.
            minItemIndex = 0;
            culture = (ItemMaster.Culture)tabIndex;
            CultureManager.CultureInfo cultureInfo = CultureManager.Instance.GetCultureInfo(culture);
            Comparison<CultureManager.CultureInfo.ItemDiscovery> filter = GetFilter(_currentFilter);
            _items = cultureInfo.Items(filter).FindAll((CultureManager.CultureInfo.ItemDiscovery x) => !(x.master is AutoConsumableItemMaster) && !ItemDatabase.IsGenerated(x.master));
            if (cultureInfo != null)
            {
                // Ceiling division: 12 items over 5 slots gives 2 + 1 = 3 pages, while 10 items
                // gives exactly 2.
                maxPages = _items.Count / notebookSlots.Count + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1);
                labelPage.text = "1/" + maxPages;
            }
            else
            {
                labelPage.text = "?/?";
            }
            InitSlots(minItemIndex);
            // Clearing the selection first makes the EventSystem send a fresh select even when
            // slot 0 was already selected, so OnInventorySlotSelected refreshes the detail pane
            // and itemIndex.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed() && tabIndex < notebookTabs.Count - 1)
        {
            // Moving right always lands on a tab above 0, so the base color overlay is shown.
            imageBaseColor.enabled = true;
            notebookTabs[tabIndex].Deselect();
            tabIndex++;
            UpdateMoveTabButtons();
            notebookTabs[tabIndex].Select();
            animator.SetInteger("TabIndex", tabIndex);
            if (notebookTabs[tabIndex].isEmpty)
            {
                gameObjectEmptyCulture.SetActive(true);
                gameObjectCulture.SetActive(false);
            }
            else
            {
                gameObjectEmptyCulture.SetActive(false);
                gameObjectCulture.SetActive(true);
            }
            minItemIndex = 0;
            culture = (ItemMaster.Culture)tabIndex;
            CultureManager.CultureInfo cultureInfo = CultureManager.Instance.GetCultureInfo(culture);
            Comparison<CultureManager.CultureInfo.ItemDiscovery> filter = GetFilter(_currentFilter);
            _items = cultureInfo.Items(filter).FindAll((CultureManager.CultureInfo.ItemDiscovery x) => !(x.master is AutoConsumableItemMaster) && !ItemDatabase.IsGenerated(x.master));
            if (cultureInfo != null)
            {
                maxPages = _items.Count / notebookSlots.Count + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1);
                labelPage.text = "1/" + maxPages;
            }
            else
            {
                labelPage.text = "?/?";
            }
            InitSlots(minItemIndex);
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
            return true;
        }
        return false;
    }

    public override bool OnDPadChange(Vector2 lastValue)
    {
        if (base.OnDPadChange(lastValue))
        {
            return true;
        }
        return false;
    }

    public override bool OnLeftStickMove(Vector2 lastValue)
    {
        if (base.OnLeftStickMove(lastValue))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// While the stick is held past half deflection, a page move runs at once and then every 0.5 s.
    /// Reversing direction cancels the other repeat, and centering the stick cancels both.
    /// </summary>
    public override bool OnRightStickMove(Vector2 lastValue)
    {
        if (base.OnRightStickMove(lastValue))
        {
            if (lastValue.y < -0.5f)
            {
                CancelInvoke("MovePageUp");
                if (!IsInvoking("MovePageDown"))
                {
                    InvokeRepeating("MovePageDown", 0f, 0.5f);
                }
            }
            else if (lastValue.y > 0.5f)
            {
                CancelInvoke("MovePageDown");
                if (!IsInvoking("MovePageUp"))
                {
                    InvokeRepeating("MovePageUp", 0f, 0.5f);
                }
            }
            else
            {
                CancelInvoke("MovePageUp");
                CancelInvoke("MovePageDown");
            }
            return true;
        }
        return false;
    }

    private void InternalShow(ItemMaster item)
    {
        // With no item, the notebook opens on the Merchant culture at the first entry.
        var culture = item == null ? ItemMaster.Culture.Merchant : item.culture;
        RefreshItems(culture);
        // FindIndex returns -1 when the item is not in the filtered list.
        int index = item == null ? 0 : _items.FindIndex(x => x.master == item);
        InternalShow(culture, index);
    }

    private void InternalShow(ItemMaster.Culture culture, int index)
    {
        tabIndex = (int)culture;
        this.culture = culture;
        // Index 0 starts at the top; otherwise the window starts at the page containing the index,
        // clamped so it never runs past the last full window. With 5 slots and 12 items, index 11
        // gives min(7, 10) = 7, so slot 4 is selected; a negative index gives 0.
        minItemIndex = index == 0 ? 0 : Mathf.Min(Mathf.Max(0, _items.Count - notebookSlots.Count), Mathf.Max(0, index) / notebookSlots.Count * notebookSlots.Count);
        maxPages = _items.Count / notebookSlots.Count + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1);
        // The page shown is 1-based and clamped to maxPages; for minItemIndex 7 it is 7 / 5 + 1 =
        // 2, shown as "2/3".
        int num = Mathf.Clamp(minItemIndex / notebookSlots.Count + 1, 1, maxPages);
        labelPage.text = num + "/" + maxPages;
        // Slot to focus; negative when the index was -1.
        int selection = index - minItemIndex;
        UpdateMoveTabButtons();
        notebookTabs[tabIndex].Select();
        if (notebookTabs[tabIndex].isEmpty)
        {
            gameObjectEmptyCulture.SetActive(true);
            gameObjectCulture.SetActive(false);
        }
        else
        {
            gameObjectEmptyCulture.SetActive(false);
            gameObjectCulture.SetActive(true);
        }
        InitSlots(minItemIndex);
        // A slot is focused only when the base's firstSelectedGameObject is set and the item was
        // found.
        if (firstSelectedGameObject && selection >= 0)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[selection].gameObject);
        }
    }

    /// <summary>
    /// Shows the bumper prompts only on the sides where another tab exists.
    /// </summary>
    private void UpdateMoveTabButtons()
    {
        imageLBButton.enabled = tabIndex > 0;
        textLBButton.enabled = tabIndex > 0;
        imageRBButton.enabled = tabIndex < notebookTabs.Count - 1;
        textRBButton.enabled = tabIndex < notebookTabs.Count - 1;
    }

    /// <summary>
    /// Sorts the culture's items with the current comparer and drops auto-consumables and generated
    /// items; the result replaces _items.
    /// </summary>
    private void RefreshItems(ItemMaster.Culture culture)
    {
        var cultureInfo = CultureManager.Instance.GetCultureInfo(culture);
        _items = cultureInfo.Items(GetFilter(_currentFilter)).FindAll(x => !(x.master is AutoConsumableItemMaster) && !ItemDatabase.IsGenerated(x.master));
    }

    /// <summary>
    /// GoldValueMinMax yields the descending comparer and GoldValueMaxMin the ascending one; Count
    /// falls through to descending.
    /// </summary>
    private Comparison<CultureManager.CultureInfo.ItemDiscovery> GetFilter(NotebookFilter filter)
    {
        switch (filter)
        {
            default:
                return GoldValueMaxMinComparer;
            case NotebookFilter.GoldValueMaxMin:
                return GoldValueMinMaxComparer;
        }
    }

    /// <summary>
    /// Ascending by gold value; equal values are ordered by name, so equal-priced items keep a
    /// fixed order.
    /// </summary>
    private int GoldValueMinMaxComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
    {
        if (x.master.goldValue == y.master.goldValue)
        {
            return x.master.name.CompareTo(y.master.name);
        }
        return x.master.goldValue - y.master.goldValue;
    }

    /// <summary>
    /// Descending by gold value, with the same ascending name tiebreak.
    /// </summary>
    private int GoldValueMaxMinComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
    {
        if (x.master.goldValue == y.master.goldValue)
        {
            return x.master.name.CompareTo(y.master.name);
        }
        return y.master.goldValue - x.master.goldValue;
    }

    /// <summary>
    /// After the base handler runs, slots that are not notebook slots are ignored.
    /// </summary>
    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);
        NotebookSlotGUI notebookSlotGUI = obj as NotebookSlotGUI;
        if (!notebookSlotGUI)
        {
            return;
        }
        DetailItem(notebookSlotGUI.item, notebookSlotGUI.unlocked);
        // slotIndex is the slot's position in the window, so adding minItemIndex gives the item's
        // index in _items.
        itemIndex = notebookSlotGUI.slotIndex + minItemIndex;
        UpdatePage();
    }

    /// <summary>
    /// Fills the detail pane for an item; a null item leaves the pane as it is. Locked items show a
    /// dimmed sprite and "???" but still show price history and popularity.
    /// </summary>
    public void DetailItem(ItemMaster item, bool unlocked)
    {
        if (item != null)
        {
            imageDescription.overrideSprite = ItemDatabase.GetSprite(item);
            imageDescription.enabled = true;
            if (unlocked)
            {
                imageDescription.color = Color.white;
                labelDescription.text = colorTable.CheckTable(item.displayDescription);
                // Rebuilt now so the description's height is known before the scroll distance is
                // measured below.
                LayoutRebuilder.ForceRebuildLayoutImmediate(labelDescription.rectTransform);
                EquipmentItemMaster equipmentItemMaster = item as EquipmentItemMaster;
                // Stats are shown only for equipment that is neither consumable nor ability.
                bool flag = equipmentItemMaster != null && !(equipmentItemMaster is ConsumableItemMaster) && !(equipmentItemMaster is AbilityItemMaster);
                statsGO.SetActive(flag);
                if (flag)
                {
                    textHealth.text = equipmentItemMaster.stats.health.ToString("N0");
                    textStrength.text = equipmentItemMaster.stats.strength.ToString("N0");
                    if (item is WeaponEquipmentMaster)
                    {
                        string combatEffect = (item as WeaponEquipmentMaster).combatEffect;
                        if (string.IsNullOrEmpty(combatEffect))
                        {
                            imageCombatEffect.enabled = false;
                        }
                        else
                        {
                            imageCombatEffect.enabled = true;
                            // The icon is the sprite of the MoonlighterEffect on the prefab
                            // registered under the weapon's effect name.
                            imageCombatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(combatEffect).GetComponent<MoonlighterEffect>().sprite;
                        }
                    }
                    else
                    {
                        imageCombatEffect.enabled = false;
                    }
                    textArmor.text = equipmentItemMaster.stats.armor.ToString("N0");
                    textSpeed.text = equipmentItemMaster.stats.speed.ToString("N0");
                    textInt.text = equipmentItemMaster.stats.intelligence.ToString("N0");
                    LayoutRebuilder.ForceRebuildLayoutImmediate(statsGO.GetRectTransform());
                }
            }
            else
            {
                // Multiplying black by 0.2 also sets alpha to 0.2, giving a faint silhouette.
                imageDescription.color = Color.black * 0.2f;
                labelDescription.text = "???";
                statsGO.SetActive(false);
            }
            int lastPrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooCheap);
            // Prices are shortened only when the N0 group separator is a dot and the trailing
            // groups are zeros: "12.000" becomes "12K", and "3.000.000" becomes "3KK" and then
            // "3M", while "1.500" stays as is. A price of zero or less shows "????".
            textLastTooCheap.text = ((lastPrice > 0) ? lastPrice.ToString("N0").Replace(".000", "K").Replace("KK", "M") : "????");
            lastPrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Cheap);
            textLastCheap.text = ((lastPrice > 0) ? lastPrice.ToString("N0").Replace(".000", "K").Replace("KK", "M") : "????");
            lastPrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Expensive);
            textLastExpensive.text = ((lastPrice > 0) ? lastPrice.ToString("N0").Replace(".000", "K").Replace("KK", "M") : "????");
            lastPrice = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooExpensive);
            textLastTooExpensive.text = ((lastPrice > 0) ? lastPrice.ToString("N0").Replace(".000", "K").Replace("KK", "M") : "????");
            // Popularity is drawn as a cumulative bar: each level lights its own segment and all
            // lower ones. The first child of the low and neutral segments is on only when that
            // segment is the highest one lit.
            ItemPriceInfo.Popularity popularity = ItemPriceManager.Instance.GetPopularity(item);
            lowPopularityGO.SetActive(false);
            neutralPopularityGO.SetActive(false);
            popularPopularityGO.SetActive(false);
            switch (popularity)
            {
                case ItemPriceInfo.Popularity.Low:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(true);
                    break;
                case ItemPriceInfo.Popularity.Neutral:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    neutralPopularityGO.SetActive(true);
                    neutralPopularityGO.transform.GetChild(0).gameObject.SetActive(true);
                    break;
                case ItemPriceInfo.Popularity.Popular:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    neutralPopularityGO.SetActive(true);
                    neutralPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    popularPopularityGO.SetActive(true);
                    break;
            }
            // Any running auto-scroll is killed (and so completed) before the content position is
            // reset, so it cannot keep moving the new text.
            if (_tweenScrollDescription != null && !_tweenScrollDescription.IsComplete())
            {
                _tweenScrollDescription.Kill(true);
            }
            _tweenScrollDescription = null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRectDescription.content);
            scrollRectDescription.content.anchoredPosition = new Vector2(scrollRectDescription.content.anchoredPosition.x, -4f);
            int num;
            Rect rect = scrollRectDescription.content.rect;
            // Overflow is the content height minus the viewport height, plus 4 at each end; 130
            // units of text in a 100-unit viewport gives 38. When positive, the text scrolls by
            // that amount at 10 units per second after a 4 s delay, independent of Time.timeScale.
            if ((num = (int)(rect.height - scrollRectDescription.viewport.rect.height) + 4 + 4) > 0)
            {
                _tweenScrollDescription = scrollRectDescription.content.DOAnchorPosY(num, 10f).SetUpdate(true).SetSpeedBased().SetRelative()
                    .SetDelay(4f)
                    .SetEase(Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Page from itemIndex, clamped to a valid page: with 5 slots, itemIndex 7 gives page 1, shown
    /// as "2/3".
    /// </summary>
    private void UpdatePage()
    {
        int num = Mathf.Clamp(itemIndex / notebookSlots.Count, 0, maxPages - 1);
        labelPage.text = num + 1 + "/" + maxPages;
    }

    /// <summary>
    /// Hides the item image and clears the description; stats, prices and popularity are left as
    /// they were.
    /// </summary>
    protected override void OnInventorySlotDeselected(InventorySlotGUI obj)
    {
        base.OnInventorySlotDeselected(obj);
        imageDescription.enabled = false;
        labelDescription.text = string.Empty;
    }

    /// <summary>
    /// Fills every slot from _items starting at minIndex, shows the top and bottom price hints at
    /// the list ends, and places the middle marker where prices cross the culture's median hint.
    /// Slots beyond the list get SetItem(null, 0).
    /// </summary>
    private void InitSlots(int minIndex)
    {
        if (minIndex == 0)
        {
            topHint.SetActive(true);
            NotebookFilter currentFilter = _currentFilter;
            // The top hint shows the max hint in the descending GoldValueMinMax state and the min
            // hint in the ascending state.
            if (currentFilter != NotebookFilter.GoldValueMinMax)
            {
                if (currentFilter == NotebookFilter.GoldValueMaxMin)
                {
                    textTopHint.text = minValueHints[(int)culture].ToString("N0");
                }
            }
            else
            {
                textTopHint.text = maxValueHints[(int)culture].ToString("N0");
            }
        }
        else
        {
            topHint.SetActive(false);
        }
        // The bottom hint appears only when the window ends exactly at the last item. A culture
        // with fewer items than slots, or a page reached by MovePageDown that does not end there,
        // shows none.
        if (minIndex == _items.Count - notebookSlots.Count)
        {
            botHint.SetActive(true);
            switch (_currentFilter)
            {
                case NotebookFilter.GoldValueMinMax:
                    textBotHint.text = minValueHints[(int)culture].ToString("N0");
                    break;
                case NotebookFilter.GoldValueMaxMin:
                    textBotHint.text = maxValueHints[(int)culture].ToString("N0");
                    break;
            }
        }
        else
        {
            botHint.SetActive(false);
        }
        middleHint.SetActive(false);
        // num holds the previous filled slot's price and vector its world position; -1 means there
        // is no previous slot yet.
        int num = -1;
        Vector3 vector = Vector3.zero;
        for (int i = 0; i < notebookSlots.Count; i++)
        {
            notebookSlots[i].slotIndex = i;
            CultureManager.CultureInfo cultureInfo = CultureManager.Instance.GetCultureInfo(culture);
            int num2 = i + minIndex;
            if (cultureInfo != null && _items.Count > num2)
            {
                notebookSlots[i].unlocked = _items[num2].discovered;
                // The second argument is the item's 1-based number in the list.
                notebookSlots[i].SetItem(_items[num2].master, num2 + 1);
                // The exclamation marks items that are discovered but not yet marked seen in the
                // culture info.
                if (_items[num2].discovered && !cultureInfo.IsSeen(_items[num2].master))
                {
                    notebookSlots[i].EnableExclamation();
                }
                else
                {
                    notebookSlots[i].DisableExclamation();
                }
                int correctPrice = ItemPriceManager.Instance.GetCorrectPrice(_items[num2].master);
                // The marker goes between the previous and current slot when their prices straddle
                // the median hint in the direction tested for each sort state; only the first
                // clause also requires a previous price.
                if ((num != -1 && _currentFilter == NotebookFilter.GoldValueMinMax && num <= middleValueHints[(int)culture] && correctPrice > middleValueHints[(int)culture]) || (_currentFilter == NotebookFilter.GoldValueMaxMin && num >= middleValueHints[(int)culture] && correctPrice < middleValueHints[(int)culture]))
                {
                    // Placed at the midpoint of the two slots' world positions, then nudged 13
                    // units right.
                    middleHint.transform.position = (vector + notebookSlots[i].transform.position) * 0.5f;
                    middleHint.GetRectTransform().anchoredPosition += new Vector2(13f, 0f);
                    middleHint.SetActive(true);
                    textMiddleHint.text = middleValueHints[(int)culture].ToString("N0");
                    // The text is rebuilt first so preferredWidth reflects the new number when the
                    // line is sized from the hint's height minus the text width and coin height.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(textMiddleHint.rectTransform);
                    RectTransform rectTransform = rectMiddleHintLine;
                    float x = 1f;
                    Vector2 sizeDelta = middleHint.GetRectTransform().sizeDelta;
                    float y = sizeDelta.y - textMiddleHint.preferredWidth;
                    sizeDelta = rectMiddleHintCoin.sizeDelta;
                    rectTransform.sizeDelta = new Vector2(x, y - sizeDelta.y);
                }
                num = correctPrice;
                vector = notebookSlots[i].transform.position;
                Navigation navigation = notebookSlots[i].GetComponent<Selectable>().navigation;
                // Slot 0 gets no up target and the last slot no down target, leaving moves past
                // the window edges to the hooks registered in Awake.
                if (i == 0)
                {
                    navigation.selectOnUp = null;
                }
                else
                {
                    navigation.selectOnUp = notebookSlots[i - 1].GetComponent<Selectable>();
                }
                if (i + 1 == notebookSlots.Count || num2 == _items.Count)
                {
                    navigation.selectOnDown = null;
                }
                else
                {
                    navigation.selectOnDown = notebookSlots[i + 1].GetComponent<Selectable>();
                }
                notebookSlots[i].GetComponent<Selectable>().navigation = navigation;
            }
            else
            {
                notebookSlots[i].SetItem(null, 0);
            }
        }
    }

    /// <summary>
    /// Scrolls by one item, clamped to the last full window and to 0: with 12 items and 5 slots
    /// minItemIndex stops at 7, and fewer items than slots keep it at 0. Focus stays on the last
    /// slot.
    /// </summary>
    private void MoveIndexDown()
    {
        int count = _items.Count;
        minItemIndex = Mathf.Max(0, Mathf.Min(minItemIndex + 1, count - notebookSlots.Count));
        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[notebookSlots.Count - 1].gameObject);
        UpdatePage();
    }

    /// <summary>
    /// At the top, moving up sends focus to the filter button; otherwise the list scrolls back one
    /// item with focus on slot 0.
    /// </summary>
    private void MoveIndexUp()
    {
        if (minItemIndex == 0)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(gameObjectFilter);
        }
        else
        {
            minItemIndex = Mathf.Max(minItemIndex - 1, 0);
            InitSlots(minItemIndex);
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        }
        UpdatePage();
    }

    /// <summary>
    /// Steps one page back from the page of the last selected item and focuses slot 0, whose
    /// selection then resets itemIndex to the new page start; page 0 stays at 0.
    /// </summary>
    private void MovePageUp()
    {
        int num = itemIndex / notebookSlots.Count;
        if (num - 1 > -1)
        {
            num--;
        }
        minItemIndex = num * notebookSlots.Count;
        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        UpdatePage();
    }

    /// <summary>
    /// Steps one page forward from itemIndex's page unless it is already the last. The window
    /// starts at a page multiple and is not clamped, so the last page can end in empty slots: with
    /// 12 items and 5 slots it starts at 10 and shows 2 items.
    /// </summary>
    private void MovePageDown()
    {
        int num = itemIndex / notebookSlots.Count;
        if (num + 1 < maxPages)
        {
            num++;
        }
        minItemIndex = num * notebookSlots.Count;
        InitSlots(minItemIndex);
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        UpdatePage();
    }
}
