/*
 * Runs the town board panel where five staff types are unlocked for gold. Awake wires selection
 * and click events on every slot and on the yes/no buttons. Selecting a slot stores it in
 * _selectedEntry and its cost in _selectedCost, and the click and confirm handlers read both
 * later. The unlocked, available and seen state comes from the current game slot's
 * townboardSaveInfo, and confirming writes back to it. Enable must run each time the panel opens
 * so that slot visuals match the saved state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.UI;

public class TownBoardStaffPanel : MonoBehaviour
{
    /// <summary>
    /// Links a staff type to its slot on the board and to the data asset shown when that slot is
    /// selected.
    /// </summary>
    [Serializable]
    public class TownBoardStaffEntry
    {
        public enum Type
        {
            Blacksmith,
            Witch,
            Rival,
            Banker,
            Hawker
        }

        public Type type;
        public TownBoardSlotGUI slot;
        public TownboardStaffData data;
    }

    [Header("TownBoard Staff")]
    public List<TownBoardStaffEntry> entries;
    public RichTextColorTable colorTable;

    [Space]
    public SpriteAnimationData yesButtonAnimation;
    public SpriteAnimationData noButtonAnimation;

    [Header("References")]
    public Image imageSeal;
    public Image imagePreview;
    public Image imageIcon;
    public Text textTitle;
    public Text textCost;
    public Text textDescription;
    public GameObject yesButtonGameObject;
    public GameObject noButtonGameObject;
    public Color colorYesNoSelected;
    public Color colorYesNoUnselected;

    [Space]
    public Sprite spriteSelector;

    /// <summary>
    /// Set only by a slot's select handler. The click and confirm handlers assume a slot was
    /// selected first.
    /// </summary>
    TownBoardStaffEntry _selectedEntry;

    Image _yesButtonBaseImage;
    Image _noButtonBaseImage;
    Image _yesButtonImage;
    Image _noButtonImage;
    Text _yesButtonText;
    Text _noButtonText;
    Tween _yesTween;
    Tween _noTween;

    Image _yesButtonSelector;
    Image _noButtonSelector;

    /// <summary>
    /// Cost worked out at selection time; the Yes handler charges exactly this amount.
    /// </summary>
    int _selectedCost;

    /// <summary>
    /// One tooltip is created in Awake and reused for every refusal message.
    /// </summary>
    TutorialDialog _tooltipDialog;

    void Awake()
    {
        SelectableEvents events;
        for (var i = 0; i < entries.Count; i++)
        {
            // Declared inside the loop, so each closure below captures its own entry and not the
            // last one.
            var entry = entries[i];
            events = entry.slot.GetOrAddComponent<SelectableEvents>();
            events.OnSelectEvent += () =>
            {
                _selectedEntry = entry;
                _selectedCost = GetCostOfSelectedEntry();
                ShowSelectedEntryInfo();
            };
            // Every slot shares one click handler, which acts on whichever entry was selected
            // last.
            events.OnClickEvent += SelectableEvents_OnClickEvent;
        }

        events = yesButtonGameObject.GetOrAddComponent<SelectableEvents>();
        events.OnClickEvent += YesButton_OnClickEvent;
        events.OnSelectEvent += YesButton_OnSelectEvent;
        events.OnDeselectEvent += YesButton_OnDeselectEvent;

        events = noButtonGameObject.GetOrAddComponent<SelectableEvents>();
        events.OnClickEvent += NoButton_OnClickEvent;
        events.OnSelectEvent += NoButton_OnSelectEvent;
        events.OnDeselectEvent += NoButton_OnDeselectEvent;

        _yesButtonBaseImage = yesButtonGameObject.GetComponent<Image>();
        _noButtonBaseImage = noButtonGameObject.GetComponent<Image>();

        // Children are looked up by the names "Animation", "Selector" and "Text". Renaming one
        // makes Find return null, and the following GetComponent call throws.
        _yesButtonImage = yesButtonGameObject.transform.Find("Animation").GetComponent<Image>();
        _noButtonImage = noButtonGameObject.transform.Find("Animation").GetComponent<Image>();

        _yesButtonSelector = yesButtonGameObject.transform.Find("Selector").GetComponent<Image>();
        _noButtonSelector = noButtonGameObject.transform.Find("Selector").GetComponent<Image>();

        _yesButtonText = yesButtonGameObject.transform.Find("Text").GetComponent<Text>();
        _noButtonText = noButtonGameObject.transform.Find("Text").GetComponent<Text>();
        _yesButtonText.enabled = false;
        _noButtonText.enabled = false;

        imageSeal.enabled = false;

        _tooltipDialog = (Instantiate(Resources.Load("Tutorial/TutorialDialog")) as GameObject).GetComponent<TutorialDialog>();
        _tooltipDialog.IsFlippedHorizontal = true;
        var rect = _tooltipDialog.GetRectTransform();
        // Passing false keeps the dialog's local layout, so the (4,8) offset is measured from the
        // cost text.
        rect.SetParent(textCost.transform, false);
        rect.anchoredPosition = new Vector2(4, 8);
    }

    /// <summary>
    /// Reached only through the yes button, which SelectableEvents_OnClickEvent shows after
    /// checking gold and day time. Gold is not checked again here.
    /// </summary>
    private void YesButton_OnClickEvent()
    {
        HeroMerchant.Instance.addGold(-_selectedCost);

        var saveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        switch (_selectedEntry.type)
        {
            case TownBoardStaffEntry.Type.Blacksmith:
                saveInfo.UpgradeBlacksmith();
                break;
            case TownBoardStaffEntry.Type.Witch:
                saveInfo.UpgradeWitch();
                break;
            case TownBoardStaffEntry.Type.Rival:
                saveInfo.UpgradeRival();
                break;
            case TownBoardStaffEntry.Type.Banker:
                saveInfo.UpgradeBanker();
                break;
            case TownBoardStaffEntry.Type.Hawker:
                saveInfo.UpgradeHawker();
                break;
        }

        // Takes the first entry whose type matches the one confirmed. Material null and white
        // colour (alpha 1) undo the locked material and half alpha that Enable gives an available
        // but unbought slot.
        var entry = entries.Find(x => x.type == _selectedEntry.type);
        entry.slot.imageItem.material = null;
        entry.slot.imageItem.color = Color.white;

        // Focus goes back to the slot before the buttons are hidden, so it does not stay on a
        // hidden button.
        entry.slot.GetComponent<Selectable>().Select();

        yesButtonGameObject.SetActive(false);
        noButtonGameObject.SetActive(false);

        VillageManager.Instance.OnUnlockCharacter(_selectedEntry.type);
        
        // The achievement needs Banker, Blacksmith, Witch and Hawker unlocked, bed, cash machine,
        // bed chest and sales box at level 3, and shop at level 4.
        if (GameManager.Instance.currentGameSlot.townboardSaveInfo.IsBankerUnlocked() && 
            GameManager.Instance.currentGameSlot.townboardSaveInfo.IsBlacksmithUnlocked() &&
            GameManager.Instance.currentGameSlot.townboardSaveInfo.IsWitchUnlocked() &&
            GameManager.Instance.currentGameSlot.townboardSaveInfo.IsHawkerUnlocked() &&
            GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel() == 3 && 
            GameManager.Instance.currentGameSlot.townboardSaveInfo.GetCashMachineLevel() == 3 && 
            GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedChestLevel() == 3 &&
            GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel() == 3 &&
            GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel() == 4)
        {
            Platform.Achievements.UnlockAchievement("ALL_TOWN_BOARD_IMPROVEMENTS");
        }
    }
    
    void YesButton_OnSelectEvent()
    {
        // The idle animation loops forever (-1 loops) until the deselect handler kills it.
        _yesTween = yesButtonAnimation.PlayOnImage(_yesButtonImage, false).SetLoops(-1);
        _yesButtonSelector.overrideSprite = spriteSelector;
        PlaySelectedAnimation(_yesButtonSelector.rectTransform);
        _yesButtonBaseImage.color = colorYesNoSelected;
        _yesButtonText.enabled = true;
    }

    void YesButton_OnDeselectEvent()
    {
        // After the kill, the image is reset to frame 0 so an idle button always shows the same
        // frame.
        _yesTween.Kill(true);
        _yesButtonImage.sprite = yesButtonAnimation.sprites[0];
        _yesButtonSelector.overrideSprite = null;
        _yesButtonBaseImage.color = colorYesNoUnselected;
        _yesButtonText.enabled = false;
    }

    /// <summary>
    /// Also used by OnBPressed to back out of the confirmation.
    /// </summary>
    void NoButton_OnClickEvent()
    {
        _selectedEntry.slot.GetComponent<Selectable>().Select();
        yesButtonGameObject.SetActive(false);
        noButtonGameObject.SetActive(false);
    }

    void NoButton_OnSelectEvent()
    {
        _noTween = noButtonAnimation.PlayOnImage(_noButtonImage, false).SetLoops(-1);
        _noButtonSelector.overrideSprite = spriteSelector;
        PlaySelectedAnimation(_noButtonSelector.rectTransform);
        _noButtonBaseImage.color = colorYesNoSelected;
        _noButtonText.enabled = true;
    }

    void NoButton_OnDeselectEvent()
    {
        _noTween.Kill(true);
        _noButtonImage.sprite = noButtonAnimation.sprites[0];
        _noButtonSelector.overrideSprite = null;
        _noButtonBaseImage.color = colorYesNoUnselected;
        _noButtonText.enabled = false;
    }

    private void SelectableEvents_OnClickEvent()
    {
        // Clicking an unlocked staff member does nothing. Otherwise the checks run in order:
        // available, then enough gold, then day time, each with its own tooltip when it fails.
        if (IsUnlocked(_selectedEntry.type)) { return; }

        if (IsAvailable(_selectedEntry.type))
        {
            if (HeroMerchant.Instance.heroMerchantStats.gold.Value >= _selectedCost)
            {
                // Only Banker, Hawker and Rival are refused while the current day time is
                // Afternoon.
                if (_selectedEntry.type == TownBoardStaffEntry.Type.Banker || _selectedEntry.type == TownBoardStaffEntry.Type.Hawker || _selectedEntry.type == TownBoardStaffEntry.Type.Rival)
                {
                    if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon)
                    {
                        _tooltipDialog.ShowDialog(Localization.Get("GUI/TOWNBOARD_UNABLE_AT_NIGHT"), 0f, 24f);
                        return;
                    }
                }
                yesButtonGameObject.SetActive(true);
                noButtonGameObject.SetActive(true);
                // Focus lands on No, so confirming needs a move to Yes.
                noButtonGameObject.GetComponent<Selectable>().Select();
                _selectedEntry.slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));
            }
            else
            {
                _tooltipDialog.ShowDialog(Localization.Get("GUI/TOWNBOARD_NOT_ENOUGH_MONEY"), 0f, 24f);
            }
        }
        else
        {
            _tooltipDialog.ShowDialog(Localization.Get("GUI/TOWNBOARD_NOT_UNLOCKED_SHOPERS"), 0f, 24f);
        }
    }

    public void Enable()
    {
        var info = GameManager.Instance.currentGameSlot.townboardSaveInfo;

        _tooltipDialog.HideDialog();

        // Alpha is 0.5 only for a slot that is available but not yet bought. For example,
        // available and locked gives 0.5, while not available gives 1 with the locked material.
        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            var unlocked = IsUnlocked(entry.type);
            var available = IsAvailable(entry.type);
            var seen = IsSeen(entry.type);

            entry.slot.imageItem.material = available ? null : TownBoardPanel.materialLocked;
            // An exclamation marks a slot that is available but not yet seen.
            // ShowSelectedEntryInfo clears it the first time the slot is selected.
            if (available && !seen) { entry.slot.EnableExclamation(); }

            var c = entry.slot.imageItem.color;
            c.a = unlocked || !available ? 1f : 0.5f;
            entry.slot.imageItem.color = c;
        }

        // Needs at least one entry. Selecting it fires its select handler, which fills the info
        // area.
        entries[0].slot.GetComponent<Selectable>().Select();

        yesButtonGameObject.SetActive(false);
        noButtonGameObject.SetActive(false);
    }

    /// <summary>
    /// Inverts the save's "unlock to see" flag. A type with no case returns false.
    /// </summary>
    bool IsSeen(TownBoardStaffEntry.Type type)
    {
        bool seen = false;

        var info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        switch (type)
        {
            case TownBoardStaffEntry.Type.Blacksmith: seen = !info.HasBlacksmithUnlockToSee(); break;
            case TownBoardStaffEntry.Type.Witch: seen = !info.HasWitchUnlockToSee(); break;
            case TownBoardStaffEntry.Type.Rival: seen = !info.HasRivalUnlockToSee(); break;
            case TownBoardStaffEntry.Type.Banker: seen = !info.HasBankerUnlockToSee(); break;
            case TownBoardStaffEntry.Type.Hawker: seen = !info.HasHawkerUnlockToSee(); break;
        }

        return seen;
    }

    /// <summary>
    /// Maps a type to its save flag. A type with no case returns false.
    /// </summary>
    bool IsUnlocked(TownBoardStaffEntry.Type type)
    {
        bool unlocked = false;

        var info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        switch (type)
        {
            case TownBoardStaffEntry.Type.Blacksmith: unlocked = info.IsBlacksmithUnlocked(); break;
            case TownBoardStaffEntry.Type.Witch: unlocked = info.IsWitchUnlocked(); break;
            case TownBoardStaffEntry.Type.Rival: unlocked = info.IsRivalUnlocked(); break;
            case TownBoardStaffEntry.Type.Banker: unlocked = info.IsBankerUnlocked(); break;
            case TownBoardStaffEntry.Type.Hawker: unlocked = info.IsHawkerUnlocked(); break;
        }

        return unlocked;
    }

    /// <summary>
    /// Available means the type can be bought. IsUnlocked tells whether it has been bought.
    /// </summary>
    bool IsAvailable(TownBoardStaffEntry.Type type)
    {
        bool available = false;

        var info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        switch (type)
        {
            case TownBoardStaffEntry.Type.Blacksmith: available = info.IsBlacksmithAvailable(); break;
            case TownBoardStaffEntry.Type.Witch: available = info.IsWitchAvailable(); break;
            case TownBoardStaffEntry.Type.Rival: available = info.IsRivalAvailable(); break;
            case TownBoardStaffEntry.Type.Banker: available = info.IsBankerAvailable(); break;
            case TownBoardStaffEntry.Type.Hawker: available = info.IsHawkerAvailable(); break;
        }

        return available;
    }

    public void Disable()
    {
        DisableTooltip();
    }

    public void Close()
    {
    }

    void ShowSelectedEntryInfo()
    {
        // With no entry or no data asset, the info area keeps whatever it showed before.
        if (_selectedEntry == null) { return; }

        if (_selectedEntry.data == null) { return; }

        imagePreview.sprite = _selectedEntry.data.spritePreview;
        imagePreview.SetNativeSize();

        imageIcon.sprite = _selectedEntry.data.spriteIcon;
        textTitle.text = Localization.Get(_selectedEntry.data.titleLocKey);

        // Color table tags are applied first, then Regex.Unescape turns escape sequences such as
        // \n into characters, and finally "(nl)" tokens become newlines.
        textDescription.text = Regex.Unescape(colorTable.CheckTable(Localization.Get(_selectedEntry.data.descriptionLocKey, 10)));
        textDescription.text = textDescription.text.Replace("(nl)", "\n");

        var cost = GetCostOfSelectedEntry();
        // "N0" uses the current culture's digit grouping with no decimals, so 12500 shows as
        // 12,500 under en-US.
        textCost.text = cost.ToString("N0");

        var available = IsAvailable(_selectedEntry.type);
        var unlocked = IsUnlocked(_selectedEntry.type);
        // Viewing an available entry saves it as seen. This is the same condition Enable uses to
        // show the exclamation, so the mark disappears for good.
        if (available && !IsSeen(_selectedEntry.type))
        {
            MarkAsSeen(_selectedEntry.type);
            _selectedEntry.slot.DisableExclamation();
        }

        imagePreview.material = available ? null : TownBoardPanel.materialLocked;
        // The seal appears only on staff already bought.
        imageSeal.enabled = unlocked;

        imageIcon.enabled = true;
    }

    void MarkAsSeen(TownBoardStaffEntry.Type type)
    {
        var info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        switch (type)
        {
            case TownBoardStaffEntry.Type.Blacksmith: info.MarkBlacksmithUnlockAsSeen(); break;
            case TownBoardStaffEntry.Type.Witch: info.MarkWitchUnlockAsSeen(); break;
            case TownBoardStaffEntry.Type.Rival: info.MarkRivalUnlockAsSeen(); break;
            case TownBoardStaffEntry.Type.Banker: info.MarkBankerUnlockAsSeen(); break;
            case TownBoardStaffEntry.Type.Hawker: info.MarkHawkerUnlockAsSeen(); break;
        }
    }

    /// <summary>
    /// Reads each unlock cost from Constants by key. A type with no case costs 0.
    /// </summary>
    int GetCostOfSelectedEntry()
    {
        var cost = 0;
        switch (_selectedEntry.type)
        {
            case TownBoardStaffEntry.Type.Blacksmith: cost = Constants.GetInt("townboardBlacksmithUnlockCost"); break;
            case TownBoardStaffEntry.Type.Witch: cost = Constants.GetInt("townboardWitchUnlockCost"); break;
            case TownBoardStaffEntry.Type.Rival: cost = Constants.GetInt("townboardRivalUnlockCost"); break;
            case TownBoardStaffEntry.Type.Banker: cost = Constants.GetInt("townboardBankerUnlockCost"); break;
            case TownBoardStaffEntry.Type.Hawker: cost = Constants.GetInt("townboardHawkerUnlockCost"); break;
            default: cost = 0; break;
        }

        return cost;
    }

    protected void PlaySelectedAnimation(RectTransform rect)
    {
        // Restart returns how many tweens on this rect it restarted. A new tween is created only
        // when there is none, so repeated selections do not stack. The From tween starts at the
        // size times the punch value and shrinks back. For a 40x20 rect and a value of 1.2, it
        // goes from 48x24 to 40x20 over 0.3 s.
        if (DOTween.Restart(rect) == 0)
        {
            var initialSize = rect.sizeDelta;
            (rect.DOSizeDelta(rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue"), .3f).From()).OnKill(() => rect.sizeDelta = initialSize);
        }
    }

    /// <summary>
    /// Always hides the tooltip. Returns false after backing out of an open yes/no confirmation,
    /// and true when neither button had focus.
    /// </summary>
    public bool OnBPressed()
    {
        DisableTooltip();
        if (yesButtonGameObject.GetComponent<SelectableEvents>().isSelected ||
            noButtonGameObject.GetComponent<SelectableEvents>().isSelected)
        {
            NoButton_OnClickEvent();
            return false;
        }
        return true;
    }

    public void DisableTooltip()
    {
        _tooltipDialog.HideDialog();
    }
}
