/*
 * Lets the player choose which discovered decoration fills one shop decorative slot, and previews
 * how each shop stat total would change. Enable(slot) stores the slot, blocks its trigger, builds
 * the list of discovered decorations whose place matches the slot, and draws the current totals.
 * The parameterless Enable then shows page 0, so it relies on Enable(slot) having filled
 * _validItems first. Selecting a grid cell runs ShowUpgradeValues and PreviewTotalChanges,
 * deselecting redraws plain totals, and clicking equips or unequips through Events_OnClickEvent.
 * Disable restores the HUD and player movement, and unblocks the slot's trigger after the 0.2 s
 * slide-back tweens.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DecorativePanel : Panel {
    [Header("Decorative Panel")]
    public List<InventorySlotGUI> decorativeSlots;

    [Space]
    public RectTransform sidePanel;
    public RectTransform buttonsPanel;
    public RectTransform buttons;

    [Space]
    public Image imageSelectedEffect;
    public Localize localizeSelectedEffectName;
    public Localize localizeSelectedEffectDescription;

    [Space]
    public GameObject fasterWalkersTotalEffect;
    public GameObject generousCustomersTotalEffect;
    public GameObject repelThievesTotalEffect;
    public GameObject luxuryTotalEffect;
    public GameObject longerDaysTotalEffect;
    public GameObject patientCustomersTotalEffect;
    public GameObject overcapacityTotalEffect;
    public GameObject delayTotalEffect;

    /// <summary>
    /// Icons shown in imageSelectedEffect for the stat that the selected decoration changes; each
    /// is paired with the name and description terms below.
    /// </summary>
    public Sprite spriteFasterWalkers;
    public Sprite spriteGenerousCustomers;
    public Sprite spriteRepelThieves;
    public Sprite spriteLuxury;
    public Sprite spriteLongerDays;
    public Sprite spritePatientCustomers;
    public Sprite spriteOvercapacity;
    public Sprite spriteDelay;

    [Space]
    [TermsPopup] public string I2KeyFasterWalkersName;
    [TermsPopup] public string I2KeyGenerousCustomersName;
    [TermsPopup] public string I2KeyRepelThievesName;
    [TermsPopup] public string I2KeyLuxuryName;
    [TermsPopup] public string I2KeyLongerDaysName;
    [TermsPopup] public string I2KeyPatientCustomersName;
    [TermsPopup] public string I2KeyOvercapacityName;
    [TermsPopup] public string I2KeyDelayName;

    [Space]
    [TermsPopup] public string I2KeyFasterWalkersDescription;
    [TermsPopup] public string I2KeyGenerousCustomersDescription;
    [TermsPopup] public string I2KeyRepelThievesDescription;
    [TermsPopup] public string I2KeyLuxuryDescription;
    [TermsPopup] public string I2KeyLongerDaysDescription;
    [TermsPopup] public string I2KeyPatientCustomersDescription;
    [TermsPopup] public string I2KeyOvercapacityDescription;
    [TermsPopup] public string I2KeyDelayDescription;

    [Space]
    public Color colorNormal;
    public Color colorModified;

    /// <summary>
    /// The shop slot being edited, set by Enable(slot). Paging, previews and clicks all read it.
    /// </summary>
    private DecorativeSlot _decorativeSlot;
    private int _page;
    /// <summary>
    /// Highest page index: the valid item count divided by the page size. With 6 cells, 7 items
    /// give 1 (pages 0 and 1), and 6 items also give 1, so page 1 then shows only empty cells.
    /// </summary>
    private int _maxPage;

    /// <summary>
    /// Every discovered decoration, rebuilt on each Enable(slot); _validItems is the subset whose
    /// place matches the edited slot.
    /// </summary>
    private List<DecorativeItemMaster> _decorativeItems = new List<DecorativeItemMaster>();
    private List<DecorativeItemMaster> _validItems = new List<DecorativeItemMaster>();
    /// <summary>
    /// The cell selected last, set by each cell's select event; the click handler and
    /// ShowUpgradeValues act on it.
    /// </summary>
    private InventorySlotGUI _decorationSlotGUI;

    public void Enable(DecorativeSlot slot) {
        _decorativeSlot = slot;
        // The trigger stays blocked while the panel is open; Disable unblocks it after its closing
        // tweens.
        _decorativeSlot.trigger.BlockInteraction();

        RefreshDecorativeItems();

        InitTotals();
    }

    void InitTotals() {
        // Totals are read by string key, and each key must match the stat shown in the effect
        // object beside it.
        var stats = ShopManager.Instance.shopStats;

        SetStatText(fasterWalkersTotalEffect, stats["fasterWalkers"], true);
        SetStatText(generousCustomersTotalEffect, stats["generousCustomers"], true);
        SetStatText(repelThievesTotalEffect, stats["repelThieves"], true);
        SetStatText(luxuryTotalEffect, stats["luxury"], true);
        SetStatText(longerDaysTotalEffect, stats["longerDays"], true);
        SetStatText(patientCustomersTotalEffect, stats["patientCustomers"], true);
        // Overcapacity and delay are shown as raw numbers; the other six are multiplied by 100 and
        // shown as percentages.
        SetStatText(overcapacityTotalEffect, stats["overcapacity"], false);
        SetStatText(delayTotalEffect, stats["delay"], false);
    }

    void SetPage(int v) {
        _page = v;

        // Page p shows _validItems from p times the cell count onward. With 6 cells, page 1 shows
        // indices 6 to 11, and any index past the end gives a null item, so that cell is shown
        // empty.
        var startIndex = _page * decorativeSlots.Count;
        for (int i = 0; i < decorativeSlots.Count; ++i) {
            var validItemsIndex = i + startIndex;
            var item = validItemsIndex >= _validItems.Count ? null : _validItems[validItemsIndex];
            decorativeSlots[i].SetItem(item, 0, false);

            // The marker shows when any shop decorative slot holds this item, not only the edited
            // one. The item != null test matters because a null item would match any empty shop
            // slot.
            var slot = GetDecorativeSlotWithItem(item);
            decorativeSlots[i].transform.Find("Equipped").gameObject.SetActive(item != null && slot != null);
        }

        // Clearing the selection first makes Select on cell 0 raise a new select event even if
        // that cell was already selected, so the preview is redrawn for the new page.
        EventSystem.current.SetSelectedGameObject(null);
        decorativeSlots[0].GetComponent<Selectable>().Select();
    }

    void RefreshDecorativeItems() {
        var slot = GameManager.Instance.currentGameSlot;

        _decorativeItems.Clear();
        for (int i = 0; i < slot.decorativeItemsDiscovered.Count; ++i) {
            var id = slot.decorativeItemsDiscovered[i];
            // Names that the item database cannot resolve are skipped.
            var item = ItemDatabase.GetItemByName(id);

            if (item != null)
                _decorativeItems.Add(item as DecorativeItemMaster);
        }

        // Get valid items
        _validItems = _decorativeItems.FindAll(x => x.place == _decorativeSlot.place);
        // Integer division, so a partial last page adds one page and an exact multiple adds an
        // empty one.
        _maxPage = _validItems.Count / decorativeSlots.Count;
    }

    public override void Enable() {
        base.Enable();

        // The first page of decorations is shown, with its first one selected, and the panel takes input.
        SetPage(0);
        receiveInput = true;
    }

    public override void Disable() {
        base.Disable();

        HUDManager.Instance.ShowAll();

        // The side panel and buttons slide back to offset 0 over 0.2 s, the same delay used below
        // before the trigger is unblocked.
        sidePanel.DOAnchorPosX(0f, 0.2f);
        buttonsPanel.DOAnchorPosY(0f, 0.2f);

        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        // The final false makes the delay follow the game's time scale.
        DOVirtual.DelayedCall(0.2f, () => _decorativeSlot.trigger.UnblockInteraction(), false);
    }

    public override bool OnLeftBumperButtonPressed() {
        if (base.OnLeftBumperButtonPressed()) {
            // Clamped at 0, so pressing left on the first page just redraws it and selects cell 0
            // again.
            _page = Mathf.Max(_page - 1, 0);
            SetPage(_page);
            return true;
        }

        return false;
    }

    public override bool OnRightBumperButtonPressed() {
        if (base.OnRightBumperButtonPressed()) {
            // Clamped at _maxPage, so pressing right on the last page redraws that page.
            _page = Mathf.Min(_page + 1, _maxPage);
            SetPage(_page);
            return true;
        }

        return false;
    }

    public override bool OnYButtonPressed() {
        // Y and B both close the panel through GUIManager, which leads to Disable.
        if (base.OnYButtonPressed()) {
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }

        return false;
    }

    public override bool OnBButtonPressed() {
        if (base.OnBButtonPressed()) {
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }

        return false;
    }

    // Unity functions
    protected void Awake() {
        // Each lambda captures the loop's own slot variable, so each cell records itself as
        // _decorationSlotGUI when selected. Deselecting redraws the plain totals before the next
        // cell's select event shows its preview.
        for (int i = 0; i < decorativeSlots.Count; ++i) {
            var slot = decorativeSlots[i];
            var events = slot.GetOrAddComponent<SelectableEvents>();
            events.OnSelectEvent += () => {
                _decorationSlotGUI = slot;
                ShowUpgradeValues();
            };
            events.OnDeselectEvent += () => {
                InitTotals();
            };
            events.OnClickEvent += Events_OnClickEvent;
        }
    }

    void ShowUpgradeValues() {
        // When an item has several matching stats, the checks run in order and each overwrites the
        // one before, so the last match wins. An item with luxury 0.1 and delay 2 shows the delay
        // icon and texts. Repel-thieves counts when it is below 0, while the others count when
        // above 0.
        if (_decorationSlotGUI.item != null) {
            var decorativeMaster = _decorationSlotGUI.item as DecorativeItemMaster;

            PreviewTotalChanges(ShopManager.Instance.shopStats, decorativeMaster);

            if (decorativeMaster.shopStats.fasterWalkers > 0f) {
                imageSelectedEffect.overrideSprite = spriteFasterWalkers;
                localizeSelectedEffectName.SetTerm(I2KeyFasterWalkersName);
                localizeSelectedEffectDescription.SetTerm(I2KeyFasterWalkersDescription);
            }

            if (decorativeMaster.shopStats.generousCustomers > 0f) {
                imageSelectedEffect.overrideSprite = spriteGenerousCustomers;
                localizeSelectedEffectName.SetTerm(I2KeyGenerousCustomersName);
                localizeSelectedEffectDescription.SetTerm(I2KeyGenerousCustomersDescription);
            }

            if (decorativeMaster.shopStats.repelThieves < 0f) {
                imageSelectedEffect.overrideSprite = spriteRepelThieves;
                localizeSelectedEffectName.SetTerm(I2KeyRepelThievesName);
                localizeSelectedEffectDescription.SetTerm(I2KeyRepelThievesDescription);
            }

            if (decorativeMaster.shopStats.luxury > 0f) {
                imageSelectedEffect.overrideSprite = spriteLuxury;
                localizeSelectedEffectName.SetTerm(I2KeyLuxuryName);
                localizeSelectedEffectDescription.SetTerm(I2KeyLuxuryDescription);
            }

            if (decorativeMaster.shopStats.longerDays > 0f) {
                imageSelectedEffect.overrideSprite = spriteLongerDays;
                localizeSelectedEffectName.SetTerm(I2KeyLongerDaysName);
                localizeSelectedEffectDescription.SetTerm(I2KeyLongerDaysDescription);
            }

            if (decorativeMaster.shopStats.patientCustomers > 0f) {
                imageSelectedEffect.overrideSprite = spritePatientCustomers;
                localizeSelectedEffectName.SetTerm(I2KeyPatientCustomersName);
                localizeSelectedEffectDescription.SetTerm(I2KeyPatientCustomersDescription);
            }

            if (decorativeMaster.shopStats.overcapacity > 0f) {
                imageSelectedEffect.overrideSprite = spriteOvercapacity;
                localizeSelectedEffectName.SetTerm(I2KeyOvercapacityName);
                localizeSelectedEffectDescription.SetTerm(I2KeyOvercapacityDescription);
            }

            if (decorativeMaster.shopStats.delay > 0f) {
                imageSelectedEffect.overrideSprite = spriteDelay;
                localizeSelectedEffectName.SetTerm(I2KeyDelayName);
                localizeSelectedEffectDescription.SetTerm(I2KeyDelayDescription);
            }
        } else {
            (localizeSelectedEffectName.mTarget as Text).text = string.Empty;
            (localizeSelectedEffectDescription.mTarget as Text).text = string.Empty;
            // Empty cells clear the texts on the Localize targets directly, so those targets must
            // be Text components.
            imageSelectedEffect.overrideSprite = null;
        }
    }

    DecorativeSlot GetDecorativeSlotWithItem(DecorativeItemMaster decorativeMaster) {
        // Returns the first shop decorative slot holding this exact item, or null if none does; a
        // null argument matches an empty slot.
        return ShopManager.Instance.references.shopDecorativeSlots.Find(x => x.decorativeMaster == decorativeMaster);
    }

    /// <summary>
    /// For each stat the shown change is new − (current + target). Current is the item in the
    /// edited slot, and target is the selected item's stats only when another slot holds it, since
    /// clicking would remove it there. Example: the edited slot is empty and the item has luxury
    /// 0.15 and is held nowhere, so the change is 0.15, shown as 15 with an up arrow. Stats that
    /// are zero in all three are skipped, so they keep the plain look from InitTotals.
    /// </summary>
    void PreviewTotalChanges(ShopStats shopStats, DecorativeItemMaster decorativeMaster) {
        float addedValue = 0f;

        // Decorative master
        var newMaster = decorativeMaster.shopStats;
        // An empty edited slot counts as all-zero stats.
        var currentlyEquippedMaster = _decorativeSlot.decorativeMaster == null
            ? new DecorativeItemMaster.ShopStatMod()
            : _decorativeSlot.decorativeMaster.shopStats;

        // If slot exists, then it means that item is already equipped. By selecting on the equipped item, it means it
        // will be unequipped.
        // Otherwise the item will be equipped on the decorative slot.
        var decorativeSlot = GetDecorativeSlotWithItem(decorativeMaster);
        // Unity's implicit bool test on the found slot treats a missing or destroyed slot as
        // false.
        var targetDecorativeMaster = decorativeSlot && decorativeSlot != _decorativeSlot
            ? decorativeMaster.shopStats
            : new DecorativeItemMaster.ShopStatMod();

        if (newMaster.fasterWalkers != 0f || currentlyEquippedMaster.fasterWalkers != 0f ||
            targetDecorativeMaster.fasterWalkers != 0f) {
            // Example: the edited slot holds luxury 0.1, and the selected item, luxury 0.2, sits
            // in another slot. The change is −(0.1 + 0.2) + 0.2 = −0.1, shown as 10 with the arrow
            // turned down.
            addedValue = -(currentlyEquippedMaster.fasterWalkers + targetDecorativeMaster.fasterWalkers) +
                         newMaster.fasterWalkers;
            SetModifiedStatText(fasterWalkersTotalEffect,
                shopStats["fasterWalkers"],
                addedValue,
                true);
        }

        if (newMaster.generousCustomers != 0f || currentlyEquippedMaster.generousCustomers != 0f ||
            targetDecorativeMaster.generousCustomers != 0f) {
            addedValue = -(currentlyEquippedMaster.generousCustomers + targetDecorativeMaster.generousCustomers) +
                         newMaster.generousCustomers;
            SetModifiedStatText(generousCustomersTotalEffect,
                shopStats["generousCustomers"],
                addedValue,
                true);
        }

        if (newMaster.repelThieves != 0f || currentlyEquippedMaster.repelThieves != 0f ||
            targetDecorativeMaster.repelThieves != 0f) {
            addedValue = -(currentlyEquippedMaster.repelThieves + targetDecorativeMaster.repelThieves) +
                         newMaster.repelThieves;
            SetModifiedStatText(repelThievesTotalEffect,
                shopStats["repelThieves"],
                addedValue,
                true);
        }

        if (newMaster.luxury != 0f || currentlyEquippedMaster.luxury != 0f || targetDecorativeMaster.luxury != 0f) {
            addedValue = -(currentlyEquippedMaster.luxury + targetDecorativeMaster.luxury) + newMaster.luxury;
            SetModifiedStatText(luxuryTotalEffect,
                shopStats["luxury"],
                addedValue,
                true);
        }

        if (newMaster.longerDays != 0f || currentlyEquippedMaster.longerDays != 0f ||
            targetDecorativeMaster.longerDays != 0f) {
            addedValue = -(currentlyEquippedMaster.longerDays + targetDecorativeMaster.longerDays) +
                         newMaster.longerDays;
            SetModifiedStatText(longerDaysTotalEffect,
                shopStats["longerDays"],
                addedValue,
                true);
        }

        if (newMaster.patientCustomers != 0f || currentlyEquippedMaster.patientCustomers != 0f ||
            targetDecorativeMaster.patientCustomers != 0f) {
            addedValue = -(currentlyEquippedMaster.patientCustomers + targetDecorativeMaster.patientCustomers) +
                         newMaster.patientCustomers;
            SetModifiedStatText(patientCustomersTotalEffect,
                shopStats["patientCustomers"],
                addedValue,
                true);
        }

        if (newMaster.overcapacity != 0f || currentlyEquippedMaster.overcapacity != 0f ||
            targetDecorativeMaster.overcapacity != 0f) {
            addedValue = -(currentlyEquippedMaster.overcapacity + targetDecorativeMaster.overcapacity) +
                         newMaster.overcapacity;
            SetModifiedStatText(overcapacityTotalEffect,
                shopStats["overcapacity"],
                addedValue,
                false);
        }

        if (newMaster.delay != 0f || currentlyEquippedMaster.delay != 0f || targetDecorativeMaster.delay != 0f) {
            addedValue = -(currentlyEquippedMaster.delay + targetDecorativeMaster.delay) + newMaster.delay;
            SetModifiedStatText(delayTotalEffect,
                shopStats["delay"],
                addedValue,
                false);
        }
    }

    void Events_OnClickEvent() {
        // Clicking an empty cell does nothing.
        var decorativeMaster = _decorationSlotGUI.item as DecorativeItemMaster;
        if (decorativeMaster == null)
            return;

        // Is the item already equipped? NOTE: Find finds the FIRST slot that fits the condition. Given that no shop
        // should have more than 1 decorative slot with the same item, this is fine.
        var decorativeSlot = GetDecorativeSlotWithItem(decorativeMaster);

        // Disable equip on currently equipped item
        var currentlyEquippedSlot = decorativeSlots
           .Find(x => x.item == _decorativeSlot.decorativeMaster);
        // Only cells on the current page are searched, so a marker for an equipped item on another
        // page is left as it is.
        if (currentlyEquippedSlot)
            currentlyEquippedSlot.transform.Find("Equipped").gameObject.SetActive(false);

        // Set for current slot on the panel
        _decorativeSlot.SetDecorativeItem(null);
        _decorationSlotGUI.transform.Find("Equipped").gameObject.SetActive(false);

        // If equipping
        if (decorativeSlot == null || decorativeSlot != _decorativeSlot) {
            // If other slot has it, set item to null
            if (decorativeSlot)
                decorativeSlot.SetDecorativeItem(null);

            // Reached only when the item was not already in the edited slot, after any other slot
            // holding it has been emptied. When the edited slot already held it, the slot stays
            // empty from the step above, which unequips it.
            _decorativeSlot.SetDecorativeItem(decorativeMaster);
            _decorationSlotGUI.transform.Find("Equipped").gameObject.SetActive(true);
        }

        // Confirm effects
        InitTotals();
        // Totals are redrawn first with the new equipment, then the preview is laid over them for
        // the still-selected cell.
        ShowUpgradeValues();
    }

    /// <summary>
    /// Draws a total in its plain state and hides the change text and arrow.
    /// </summary>
    void SetStatText(GameObject stat, float baseValue, bool isPercent) {
        #region Base Values
        var colorImage = stat.transform.Find("Image").GetComponent<Image>();
        colorImage.color = colorNormal;

        var colorText = stat.transform.Find("Text").GetComponent<Text>();

        float processedValue = baseValue;
        if (isPercent)
            processedValue *= 100f;
        // The "0." format drops the fraction, so a percent stat of 0.126 becomes 12.6 and shows as
        // "13".
        colorText.text = processedValue.ToString("0.");

        // GetComponentsInChildren includes the Text itself, so the main text and any nested texts
        // are all tinted.
        var childText = colorText.GetComponentsInChildren<Text>();
        for (int i = 0; i < childText.Length; ++i)
            childText[i].color = colorNormal;
        #endregion

        #region Added Values
        var modifiedColorText = stat.transform.Find("Text - Modified").GetComponent<Text>();
        modifiedColorText.gameObject.SetActive(false);

        var modifiedColorImage = modifiedColorText.transform.Find("Image - Arrow").GetComponent<Image>();
        modifiedColorImage.gameObject.SetActive(false);
        #endregion
    }

    /// <summary>
    /// Draws the current total in colorModified and, beside it, the size of the change. Its sign is
    /// shown only by the arrow.
    /// </summary>
    void SetModifiedStatText(GameObject stat, float baseValue, float addValue, bool isPercent) {
        #region Base Values
        var colorImage = stat.transform.Find("Image").GetComponent<Image>();
        colorImage.color = colorModified;

        var colorText = stat.transform.Find("Text").GetComponent<Text>();

        float processedValue = baseValue;
        if (isPercent)
            processedValue *= 100f;
        colorText.text = processedValue.ToString("0.");

        var childText = colorText.GetComponentsInChildren<Text>();
        for (int i = 0; i < childText.Length; ++i)
            childText[i].color = colorModified;
        #endregion

        #region Modified Values
        var modifiedColorText = stat.transform.Find("Text - Modified").GetComponent<Text>();

        // A change of zero hides both the number and the arrow, even though the stat is still
        // tinted as modified.
        modifiedColorText.gameObject.SetActive(addValue != 0f);

        // The absolute value is shown, so −0.1 on a percent stat reads "10".
        processedValue = Mathf.Abs(addValue);
        if (isPercent)
            processedValue *= 100f;
        modifiedColorText.text = processedValue.ToString("0.");

        childText = modifiedColorText.GetComponentsInChildren<Text>();
        for (int i = 0; i < childText.Length; ++i)
            childText[i].color = colorModified;

        var modifiedColorImage = modifiedColorText.transform.Find("Image - Arrow").GetComponent<Image>();
        modifiedColorImage.gameObject.SetActive(addValue != 0f);

        // An arrow at 0° means a rise; a fall turns it by −180°.
        if (addValue > 0f)
            modifiedColorImage.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        else
            modifiedColorImage.transform.localRotation = Quaternion.Euler(0f, 0f, -180f);
        #endregion
    }
}
