/*
 * Runs an upgrade board with five kinds of upgrades: shop, sales box, cash machine, bed and bed
 * chest. Each kind has a list of slots, and a slot's position in its list is the level it stands
 * for. Selecting a slot stores the selection state in the _selected fields and fills the info area
 * from them. Clicking a slot either opens a yes/no confirmation or shows a tooltip. Yes spends
 * gold, writes the upgrade to the save info and updates the slot visuals. Awake wires every
 * handler, and Enable must run before each showing to refresh lock states and put focus on the
 * first shop slot.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownBoardShopPanel : MonoBehaviour
{
	/// <summary>
	/// One board slot. The list it sits in decides which save-info level and which cost array it is
	/// matched against.
	/// </summary>
	[Serializable]
	public struct TownBoardShopEntry
	{
		public enum Type
		{
			Shop,
			SalesBox,
			CashMachine,
			Bed,
			BedChest
		}

		public Type type;

		public TownBoardSlotGUI slot;

		public Image imagePurchased;

		public TownBoardShopData data;

		[HideInInspector]
		public bool available;
	}

	/// <summary>
	/// Each list should hold exactly as many entries as its cost array has values. GetCost indexes
	/// the array by slot index, so a longer list throws on select. The Yes handler indexes the list
	/// by the new level up to max-1, so a shorter list throws there.
	/// </summary>
	[Header("TownBoardShopPanel")]
	public List<TownBoardShopEntry> shopEntries;

	public List<TownBoardShopEntry> salesBoxEntries;

	public List<TownBoardShopEntry> cashMachineEntries;

	public List<TownBoardShopEntry> bedEntries;

	public List<TownBoardShopEntry> bedChestEntries;

	public RichTextColorTable colorTable;

	[Space]
	public SpriteAnimationData yesButtonAnimation;

	public SpriteAnimationData noButtonAnimation;

	public Sprite spriteSelector;

	[Header("References")]
	public Image imageSeal;

	public Image imagePreview;

	public Text textTitle;

	public Text textCost;

	public Text textDescription;

	public Text textChests;

	public Text textShowcases;

	public GameObject yesButtonGameObject;

	public GameObject noButtonGameObject;

	public Color colorYesNoSelected;

	public Color colorYesNoUnselected;

	/// <summary>
	/// A copy of the struct taken when the slot is selected. Its slot and image fields still point
	/// at the live scene objects.
	/// </summary>
	private TownBoardShopEntry _selectedEntry;

	private Image _yesButtonBaseImage;

	private Image _noButtonBaseImage;

	private Image _yesButtonImage;

	private Image _noButtonImage;

	private Text _yesButtonText;

	private Text _noButtonText;

	private Image _yesButtonSelector;

	private Image _noButtonSelector;

	/// <summary>
	/// The looping frame animations started on select are kept here so the deselect handlers can
	/// kill them.
	/// </summary>
	private Tween _yesTween;

	private Tween _noTween;

	/// <summary>
	/// Price of the selected slot, read from the cost array at _selectedIndex and not at the
	/// current level.
	/// </summary>
	private int _selectedCost;

	/// <summary>
	/// The type's current purchased level, which is the count of upgrades already bought. It equals
	/// the index of the next slot that can be bought.
	/// </summary>
	private int _selectedLevel;

	private int _selectedIndex;

	/// <summary>
	/// The length of the type's cost array. For example, 4 costs allow levels 0 to 4.
	/// </summary>
	private int _selectedMaxLevel;

	private TutorialDialog _tooltipDialog;

	/// <summary>
	/// Delegate.Combine appends to any handlers already on SelectableEvents rather than replacing
	/// them. This code runs once per component, so each handler is added a single time.
	/// </summary>
	private void Awake()
	{
		InitEntries(shopEntries);
		InitEntries(salesBoxEntries);
		InitEntries(cashMachineEntries);
		InitEntries(bedEntries);
		InitEntries(bedChestEntries);
		SelectableEvents orAddComponent = yesButtonGameObject.GetOrAddComponent<SelectableEvents>();
		orAddComponent.OnClickEvent = (Action)Delegate.Combine(orAddComponent.OnClickEvent, new Action(YesButton_OnClickEvent));
		orAddComponent.OnSelectEvent = (Action)Delegate.Combine(orAddComponent.OnSelectEvent, new Action(YesButton_OnSelectEvent));
		orAddComponent.OnDeselectEvent = (Action)Delegate.Combine(orAddComponent.OnDeselectEvent, new Action(YesButton_OnDeselectEvent));
		orAddComponent = noButtonGameObject.GetOrAddComponent<SelectableEvents>();
		orAddComponent.OnClickEvent = (Action)Delegate.Combine(orAddComponent.OnClickEvent, new Action(NoButton_OnClickEvent));
		orAddComponent.OnSelectEvent = (Action)Delegate.Combine(orAddComponent.OnSelectEvent, new Action(NoButton_OnSelectEvent));
		orAddComponent.OnDeselectEvent = (Action)Delegate.Combine(orAddComponent.OnDeselectEvent, new Action(NoButton_OnDeselectEvent));
		_yesButtonBaseImage = yesButtonGameObject.GetComponent<Image>();
		_noButtonBaseImage = noButtonGameObject.GetComponent<Image>();
		// The button prefabs need children named Animation, Selector and Text. Find returns null
		// when one is missing, and the GetComponent call then throws.
		_yesButtonImage = yesButtonGameObject.transform.Find("Animation").GetComponent<Image>();
		_noButtonImage = noButtonGameObject.transform.Find("Animation").GetComponent<Image>();
		_yesButtonSelector = yesButtonGameObject.transform.Find("Selector").GetComponent<Image>();
		_noButtonSelector = noButtonGameObject.transform.Find("Selector").GetComponent<Image>();
		_yesButtonText = yesButtonGameObject.transform.Find("Text").GetComponent<Text>();
		_noButtonText = noButtonGameObject.transform.Find("Text").GetComponent<Text>();
		_yesButtonText.enabled = false;
		_noButtonText.enabled = false;
		// The tooltip is created from Resources once and kept for the panel's lifetime. It is
		// parented to the cost text with worldPositionStays false, so the anchored offset (4, 8)
		// is measured from that text.
		_tooltipDialog = (UnityEngine.Object.Instantiate(Resources.Load("Tutorial/TutorialDialog")) as GameObject).GetComponent<TutorialDialog>();
		_tooltipDialog.IsFlippedHorizontal = true;
		RectTransform rectTransform = _tooltipDialog.GetRectTransform();
		rectTransform.SetParent(textCost.transform, false);
		rectTransform.anchoredPosition = new Vector2(4f, 8f);
	}

	/// <summary>
	/// Only reachable after SelectableEvents_OnClickEvent has confirmed the slot is the next level,
	/// is available and is affordable. For that reason _selectedLevel also indexes the selected
	/// slot.
	/// </summary>
	private void YesButton_OnClickEvent()
	{
		yesButtonGameObject.SetActive(value: false);
		noButtonGameObject.SetActive(value: false);
		// The gold is spent first, and the new level is then clamped to the maximum. For example,
		// with level 1 and max 5, num is 2.
		HeroMerchant.Instance.addGold(-_selectedCost);
		TownboardSaveInfo townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		int num = Math.Min(_selectedLevel + 1, _selectedMaxLevel);
		switch (_selectedEntry.type)
		{
		case TownBoardShopEntry.Type.Shop:
		{
			townboardSaveInfo.UpgradeShop(num);
			TownBoardShopEntry townBoardShopEntry2 = shopEntries[_selectedLevel];
			// Clearing the material removes the locked look from the slot just bought.
			townBoardShopEntry2.slot.imageItem.material = null;
			if (num < _selectedMaxLevel)
			{
				bool num2 = townboardSaveInfo.IsShopAvailable(num);
				TownBoardShopEntry townBoardShopEntry3 = shopEntries[num];
				// Prepares the following slot. It gets the locked material if it is not yet
				// available; otherwise a zero-duration fade sets it to half alpha and adds the
				// exclamation. This matches how LockEntries shows an available slot that has not
				// been bought.
				townBoardShopEntry3.slot.imageItem.material = (num2 ? null : TownBoardPanel.materialLocked);
				if (num2)
				{
					TownBoardShopEntry townBoardShopEntry4 = shopEntries[num];
					townBoardShopEntry4.slot.imageItem.DOFade(0.5f, 0f);
					TownBoardShopEntry townBoardShopEntry5 = shopEntries[num];
					townBoardShopEntry5.slot.EnableExclamation();
				}
			}
			// A shop upgrade also raises the unlock level of the four other kinds to the same
			// level. From level 1 upward it unlocks the hawker as well.
			if (num >= 1)
			{
				townboardSaveInfo.UnlockHawker();
			}
			GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockBed(num);
			GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockBedChest(num);
			GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockCashMachine(num);
			GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockSalesBox(num);
			ShopManager.Instance.UpgradeShopTo(num);
			UnityEngine.Object.FindObjectOfType<VisitorGenerator>().OnShopUpdgrade();
			UnityEngine.Object.FindObjectOfType<TownCinematics>().PlayShopUpgradeAnimation();
			// Each of shop levels 1 to 4 grants its own achievement. Level 0 and any level above 4
			// grant none.
			switch (num)
			{
			case 1:
				Platform.Achievements.UnlockAchievement("SHOP_SECOND_VERSION");
				break;
			case 2:
				Platform.Achievements.UnlockAchievement("SHOP_THIRD_VERSION");
				break;
			case 3:
				Platform.Achievements.UnlockAchievement("SHOP_FOURTH_VERSION");
				break;
			case 4:
				Platform.Achievements.UnlockAchievement("SHOP_LAST_VERSION");
				break;
			}
			break;
		}
		case TownBoardShopEntry.Type.SalesBox:
		{
			townboardSaveInfo.UpgradeSalesBox(num);
			TownBoardShopEntry townBoardShopEntry6 = salesBoxEntries[_selectedLevel];
			townBoardShopEntry6.slot.imageItem.material = null;
			if (num < _selectedMaxLevel)
			{
				bool num3 = townboardSaveInfo.IsSalesBoxAvailable(num);
				TownBoardShopEntry townBoardShopEntry7 = salesBoxEntries[num];
				townBoardShopEntry7.slot.imageItem.material = (num3 ? null : TownBoardPanel.materialLocked);
				if (num3)
				{
					TownBoardShopEntry townBoardShopEntry8 = salesBoxEntries[num];
					townBoardShopEntry8.slot.imageItem.DOFade(0.5f, 0f);
					TownBoardShopEntry townBoardShopEntry9 = salesBoxEntries[num];
					townBoardShopEntry9.slot.EnableExclamation();
				}
			}
			// The sales box is unlocked in the shop only on its first purchase, when it goes from
			// level 0 to 1.
			if (num == 1)
			{
				ShopManager.Instance.UnlockSalesBoxIfAvailable();
			}
			break;
		}
		case TownBoardShopEntry.Type.CashMachine:
		{
			townboardSaveInfo.UpgradeCashMachine(num);
			TownBoardShopEntry townBoardShopEntry10 = cashMachineEntries[_selectedLevel];
			townBoardShopEntry10.slot.imageItem.material = null;
			if (num < _selectedMaxLevel)
			{
				bool num4 = townboardSaveInfo.IsCashMachineAvailable(num);
				TownBoardShopEntry townBoardShopEntry11 = cashMachineEntries[num];
				townBoardShopEntry11.slot.imageItem.material = (num4 ? null : TownBoardPanel.materialLocked);
				if (num4)
				{
					TownBoardShopEntry townBoardShopEntry12 = cashMachineEntries[num];
					townBoardShopEntry12.slot.imageItem.DOFade(0.5f, 0f);
					TownBoardShopEntry townBoardShopEntry13 = cashMachineEntries[num];
					townBoardShopEntry13.slot.EnableExclamation();
				}
			}
			ShopManager.Instance.UpgradeCashMachineTo(num);
			break;
		}
		case TownBoardShopEntry.Type.Bed:
		{
			townboardSaveInfo.UpgradeBed(num);
			TownBoardShopEntry townBoardShopEntry14 = bedEntries[_selectedLevel];
			townBoardShopEntry14.slot.imageItem.material = null;
			if (num < _selectedMaxLevel)
			{
				bool num5 = townboardSaveInfo.IsBedAvailable(num);
				TownBoardShopEntry townBoardShopEntry15 = bedEntries[num];
				townBoardShopEntry15.slot.imageItem.material = (num5 ? null : TownBoardPanel.materialLocked);
				if (num5)
				{
					TownBoardShopEntry townBoardShopEntry16 = bedEntries[num];
					townBoardShopEntry16.slot.imageItem.DOFade(0.5f, 0f);
					TownBoardShopEntry townBoardShopEntry17 = bedEntries[num];
					townBoardShopEntry17.slot.EnableExclamation();
				}
			}
			ShopManager.Instance.UpgradeBedTo(num);
			break;
		}
		case TownBoardShopEntry.Type.BedChest:
		{
			townboardSaveInfo.UpgradeBedChest(num);
			TownBoardShopEntry townBoardShopEntry18 = bedChestEntries[_selectedLevel];
			townBoardShopEntry18.slot.imageItem.material = null;
			if (num < _selectedMaxLevel)
			{
				bool num6 = townboardSaveInfo.IsBedChestAvailable(num);
				TownBoardShopEntry townBoardShopEntry19 = bedChestEntries[num];
				townBoardShopEntry19.slot.imageItem.material = (num6 ? null : TownBoardPanel.materialLocked);
				if (num6)
				{
					TownBoardShopEntry townBoardShopEntry20 = bedChestEntries[num];
					townBoardShopEntry20.slot.imageItem.DOFade(0.5f, 0f);
					bedChestEntries[num].slot.EnableExclamation();
				}
			}
			ShopManager.Instance.UpgradeBedChestTo(num);
			break;
		}
		}
		// Focus goes back to the bought slot, because both confirm buttons were just deactivated.
		_selectedEntry.slot.GetComponent<Selectable>().Select();
		// Called directly so the looping yes tween is killed and the button visuals are reset.
		YesButton_OnDeselectEvent();
		CheckOnUpgrade();
		// White restores full alpha, undoing the half-alpha look that marked the slot as available
		// but not bought.
		_selectedEntry.slot.imageItem.color = Color.white;
	}

	/// <summary>
	/// Grants the completion achievement only when every condition holds. The levels must match
	/// exactly: bed chest, cash machine and sales box at 3 and shop at 4. The five named characters
	/// must also be unlocked.
	/// </summary>
	private void CheckOnUpgrade()
	{
		bool flag = true;
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
		flag = (flag && currentGameSlot.townboardSaveInfo.GetBedChestLevel() == 3);
		flag = (flag && currentGameSlot.townboardSaveInfo.GetCashMachineLevel() == 3);
		flag = (flag && currentGameSlot.townboardSaveInfo.GetSalesBoxLevel() == 3);
		flag = (flag && currentGameSlot.townboardSaveInfo.GetShopLevel() == 4);
		flag = (flag && currentGameSlot.townboardSaveInfo.IsBankerUnlocked());
		flag = (flag && currentGameSlot.townboardSaveInfo.IsWitchUnlocked());
		flag = (flag && currentGameSlot.townboardSaveInfo.IsBlacksmithUnlocked());
		flag = (flag && currentGameSlot.townboardSaveInfo.IsHawkerUnlocked());
		flag = (flag && currentGameSlot.townboardSaveInfo.IsRivalUnlocked());
		if (flag)
		{
			Platform.Achievements.UnlockAchievement("ALL_TOWN_BOARD_IMPROVEMENTS");
		}
	}

	private void YesButton_OnSelectEvent()
	{
		// SetLoops(-1) repeats the frame animation until the deselect handler kills it.
		_yesTween = yesButtonAnimation.PlayOnImage(_yesButtonImage, false).SetLoops(-1, LoopType.Restart);
		_yesButtonSelector.overrideSprite = spriteSelector;
		PlaySelectedAnimation(_yesButtonSelector.rectTransform);
		_yesButtonBaseImage.color = colorYesNoSelected;
		_yesButtonText.enabled = true;
	}

	private void YesButton_OnDeselectEvent()
	{
		// Kill(true) completes the tween before removing it. The first frame is then set so the
		// button rests on a fixed sprite.
		_yesTween.Kill(true);
		_yesButtonImage.sprite = yesButtonAnimation.sprites[0];
		_yesButtonSelector.overrideSprite = null;
		_yesButtonBaseImage.color = colorYesNoUnselected;
		_yesButtonText.enabled = false;
	}

	/// <summary>
	/// Cancels without touching gold or save data. The slot is selected before the buttons are
	/// hidden so focus has a target to return to.
	/// </summary>
	private void NoButton_OnClickEvent()
	{
		_selectedEntry.slot.GetComponent<Selectable>().Select();
		yesButtonGameObject.SetActive(value: false);
		noButtonGameObject.SetActive(value: false);
	}

	private void NoButton_OnSelectEvent()
	{
		_noTween = noButtonAnimation.PlayOnImage(_noButtonImage, false).SetLoops(-1, LoopType.Restart);
		_noButtonSelector.overrideSprite = spriteSelector;
		PlaySelectedAnimation(_noButtonSelector.rectTransform);
		_noButtonBaseImage.color = colorYesNoSelected;
		_noButtonText.enabled = true;
	}

	private void NoButton_OnDeselectEvent()
	{
		_noTween.Kill(true);
		_noButtonImage.sprite = noButtonAnimation.sprites[0];
		_noButtonSelector.overrideSprite = null;
		_noButtonBaseImage.color = colorYesNoUnselected;
		_noButtonText.enabled = false;
	}

	/// <summary>
	/// Decides what a click on a slot does. For example, with bed level 2, a click on slot 2 that
	/// is available and costs 300 while gold is 500 opens the confirmation. A click on slot 1 does
	/// nothing, because that level is already bought. A click on slot 3 shows the entry's
	/// cannot-unlock text. A click on slot 2 with only 200 gold shows the not-enough-money text.
	/// </summary>
	private void SelectableEvents_OnClickEvent()
	{
		bool flag = _selectedLevel > _selectedMaxLevel;
		// Gold and cost are both converted to float before comparing, and reaching the exact cost
		// counts as affordable.
		bool flag2 = (float)HeroMerchant.Instance.heroMerchantStats.gold.Value >= (float)_selectedCost;
		// Only the slot at the current level can be bought, so a later slot fails this test even
		// when it is available.
		bool flag3 = IsAvailable(_selectedEntry.type, _selectedLevel) && _selectedIndex == _selectedLevel;
		bool flag4 = flag3 && !flag && flag2;
		bool flag5 = _selectedIndex < _selectedLevel;
		if (flag4)
		{
			yesButtonGameObject.SetActive(value: true);
			noButtonGameObject.SetActive(value: true);
			// No gets focus first, so a repeated confirm press does not buy by accident.
			noButtonGameObject.GetComponent<Selectable>().Select();
			_selectedEntry.slot.PlaySelectedAnimation(Constants.GetFloat("inventorySlotPressPunchValue"));
		}
		if (flag5)
		{
			return;
		}
		if (!flag3)
		{
			_tooltipDialog.ShowDialog(Localization.Get(_selectedEntry.data.cannotUnlockKey), 0f, 24f);
		}
		else
		{
			if (flag2)
			{
				return;
			}
			_tooltipDialog.ShowDialog(Localization.Get("GUI/TOWNBOARD_NOT_ENOUGH_MONEY"), 0f, 24f);
		}
	}

	/// <summary>
	/// Reads the save info's availability for the given type and level. Returns false for any type
	/// outside the enum.
	/// </summary>
	private bool IsAvailable(TownBoardShopEntry.Type type, int level)
	{
		bool result = false;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			result = GameManager.Instance.currentGameSlot.townboardSaveInfo.IsShopAvailable(level);
			break;
		case TownBoardShopEntry.Type.SalesBox:
			result = GameManager.Instance.currentGameSlot.townboardSaveInfo.IsSalesBoxAvailable(level);
			break;
		case TownBoardShopEntry.Type.CashMachine:
			result = GameManager.Instance.currentGameSlot.townboardSaveInfo.IsCashMachineAvailable(level);
			break;
		case TownBoardShopEntry.Type.Bed:
			result = GameManager.Instance.currentGameSlot.townboardSaveInfo.IsBedAvailable(level);
			break;
		case TownBoardShopEntry.Type.BedChest:
			result = GameManager.Instance.currentGameSlot.townboardSaveInfo.IsBedChestAvailable(level);
			break;
		}
		return result;
	}

	/// <summary>
	/// A slot needs its exclamation only when its index equals the type's seen counter and that
	/// level is available.
	/// </summary>
	private bool HasToSee(TownBoardShopEntry.Type type, int i)
	{
		TownboardSaveInfo townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		bool result = false;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			result = (i == townboardSaveInfo.GetShopSeen() && townboardSaveInfo.IsShopAvailable(i));
			break;
		case TownBoardShopEntry.Type.SalesBox:
			result = (i == townboardSaveInfo.GetSalesBoxSeen() && townboardSaveInfo.IsSalesBoxAvailable(i));
			break;
		case TownBoardShopEntry.Type.CashMachine:
			result = (i == townboardSaveInfo.GetCashMachineSeen() && townboardSaveInfo.IsCashMachineAvailable(i));
			break;
		case TownBoardShopEntry.Type.Bed:
			result = (i == townboardSaveInfo.GetBedSeen() && townboardSaveInfo.IsBedAvailable(i));
			break;
		case TownBoardShopEntry.Type.BedChest:
			result = (i == townboardSaveInfo.GetBedChestSeen() && townboardSaveInfo.IsBedChestAvailable(i));
			break;
		}
		return result;
	}

	/// <summary>
	/// Called on every slot selection, so just viewing a slot records its unlock as seen.
	/// </summary>
	private void MarkAsSeen(TownBoardShopEntry.Type type, int level)
	{
		TownboardSaveInfo townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			townboardSaveInfo.MarkShopUnlockAsSeen(level);
			break;
		case TownBoardShopEntry.Type.SalesBox:
			townboardSaveInfo.MarkSalesBoxUnlockAsSeen(level);
			break;
		case TownBoardShopEntry.Type.CashMachine:
			townboardSaveInfo.MarkCashMachineUnlockAsSeen(level);
			break;
		case TownBoardShopEntry.Type.Bed:
			townboardSaveInfo.MarkBedUnlockAsSeen(level);
			break;
		case TownBoardShopEntry.Type.BedChest:
			townboardSaveInfo.MarkBedChestUnlockAsSeen(level);
			break;
		}
	}

	/// <summary>
	/// A level counts as bought when it is below the type's current level. The default of -1 makes
	/// every level count as not bought for an unknown type.
	/// </summary>
	private bool IsUnlocked(TownBoardShopEntry.Type type, int level)
	{
		int num;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			num = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel();
			break;
		case TownBoardShopEntry.Type.SalesBox:
			num = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel();
			break;
		case TownBoardShopEntry.Type.CashMachine:
			num = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetCashMachineLevel();
			break;
		case TownBoardShopEntry.Type.Bed:
			num = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel();
			break;
		case TownBoardShopEntry.Type.BedChest:
			num = GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedChestLevel();
			break;
		default:
			num = -1;
			break;
		}
		return level < num;
	}

	public void InitEntries(List<TownBoardShopEntry> entries)
	{
		for (int i = 0; i < entries.Count; i++)
		{
			TownBoardShopEntry entry = entries[i];
			SelectableEvents orAddComponent = entry.slot.GetOrAddComponent<SelectableEvents>();
			// The loop variable i is copied into index, so each closure keeps its own slot number
			// instead of sharing the counter.
			int index = i;
			orAddComponent.OnSelectEvent = (Action)Delegate.Combine(orAddComponent.OnSelectEvent, new Action(delegate
			{
				_selectedEntry = entry;
				_selectedIndex = index;
				// The level, cost and max are read from the save info and constants on each
				// select, so they reflect purchases made since the last select.
				// ShowSelectedEntryInfo runs last because it reads all of these values.
				_selectedLevel = GetLevel(_selectedEntry.type);
				_selectedCost = GetCost(_selectedEntry.type, _selectedIndex);
				_selectedMaxLevel = GetMaxLevelOfSelectedEntry();
				ShowSelectedEntryInfo();
			}));
			orAddComponent.OnClickEvent = (Action)Delegate.Combine(orAddComponent.OnClickEvent, new Action(SelectableEvents_OnClickEvent));
		}
	}

	/// <summary>
	/// Recomputes every slot's look from the save info. Bought or available slots get the normal
	/// material, and all others get the locked one. Only a slot that is available but not bought is
	/// drawn at half alpha.
	/// </summary>
	public void LockEntries(List<TownBoardShopEntry> entries)
	{
		for (int i = 0; i < entries.Count; i++)
		{
			TownBoardShopEntry townBoardShopEntry = entries[i];
			bool flag = IsUnlocked(townBoardShopEntry.type, i);
			bool flag2 = IsAvailable(townBoardShopEntry.type, i);
			if (HasToSee(townBoardShopEntry.type, i))
			{
				townBoardShopEntry.slot.EnableExclamation();
			}
			else
			{
				townBoardShopEntry.slot.DisableExclamation();
			}
			townBoardShopEntry.slot.imageItem.material = ((flag || flag2) ? null : TownBoardPanel.materialLocked);
			townBoardShopEntry.imagePurchased.enabled = false;
			Color color = townBoardShopEntry.slot.imageItem.color;
			color.a = ((!flag2 || flag) ? 1f : 0.5f);
			townBoardShopEntry.slot.imageItem.color = color;
		}
	}

	private void ShowSelectedEntryInfo()
	{
		// SetInfo runs first, and the lines that follow then overwrite the preview, title,
		// description and counts.
		_selectedEntry.data.SetInfo(imagePreview, textTitle, textDescription, textShowcases, textChests);
		imagePreview.sprite = _selectedEntry.data.spritePreview;
		imagePreview.SetNativeSize();
		textTitle.text = Localization.Get(_selectedEntry.data.titleLocKey);
		textDescription.text = colorTable.CheckTable(Localization.Get(_selectedEntry.data.descriptionLocKey, 10));
		// A count of zero leaves the text blank. Other counts use N0, which adds group separators,
		// for example 12000 becomes "12,000" in English culture.
		textChests.text = ((_selectedEntry.data.chestCount > 0) ? _selectedEntry.data.chestCount.ToString("N0") : string.Empty);
		textShowcases.text = ((_selectedEntry.data.showcaseCount > 0) ? _selectedEntry.data.showcaseCount.ToString("N0") : string.Empty);
		imagePreview.transform.localScale = _selectedEntry.data.scaleMod;
		textCost.text = _selectedCost.ToString("N0");
		bool flag = IsAvailable(_selectedEntry.type, _selectedIndex);
		bool flag2 = IsUnlocked(_selectedEntry.type, _selectedIndex);
		bool flag3 = IsAvailable(_selectedEntry.type, _selectedLevel) && _selectedIndex == _selectedLevel;
		// The seal marks slots below the current level, which are the bought ones.
		imageSeal.enabled = (_selectedIndex < _selectedLevel);
		// Shop previews always use the normal material. Other types use it only when the slot is
		// bought or is the next buyable level.
		imagePreview.material = ((flag2 || flag3 || _selectedEntry.type == TownBoardShopEntry.Type.Shop) ? null : TownBoardPanel.materialLocked);
		MarkAsSeen(_selectedEntry.type, _selectedIndex);
		_selectedEntry.slot.DisableExclamation();
	}

	/// <summary>
	/// An unknown type leaves the key empty. The index must lie inside the cost array read for the
	/// key.
	/// </summary>
	private int GetCost(TownBoardShopEntry.Type type, int index)
	{
		string key = string.Empty;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			key = "townboardShowUpgradeCost";
			break;
		case TownBoardShopEntry.Type.SalesBox:
			key = "townboardSalesBoxUpgradeCost";
			break;
		case TownBoardShopEntry.Type.CashMachine:
			key = "townboardCashMachineUpgradeCost";
			break;
		case TownBoardShopEntry.Type.Bed:
			key = "townboardBedUpgradeCost";
			break;
		case TownBoardShopEntry.Type.BedChest:
			key = "townboardBedChestUpgradeCost";
			break;
		}
		return Constants.GetIntArray(key)[index];
	}

	/// <summary>
	/// Uses the same keys as GetCost and returns the array length, so the maximum level equals the
	/// number of listed costs.
	/// </summary>
	private int GetMaxLevelOfSelectedEntry()
	{
		string key = string.Empty;
		switch (_selectedEntry.type)
		{
		case TownBoardShopEntry.Type.Shop:
			key = "townboardShowUpgradeCost";
			break;
		case TownBoardShopEntry.Type.SalesBox:
			key = "townboardSalesBoxUpgradeCost";
			break;
		case TownBoardShopEntry.Type.CashMachine:
			key = "townboardCashMachineUpgradeCost";
			break;
		case TownBoardShopEntry.Type.Bed:
			key = "townboardBedUpgradeCost";
			break;
		case TownBoardShopEntry.Type.BedChest:
			key = "townboardBedChestUpgradeCost";
			break;
		}
		return Constants.GetIntArray(key).Length;
	}

	private int GetLevel(TownBoardShopEntry.Type type)
	{
		TownboardSaveInfo townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		int result = 0;
		switch (type)
		{
		case TownBoardShopEntry.Type.Shop:
			result = townboardSaveInfo.GetShopLevel();
			break;
		case TownBoardShopEntry.Type.SalesBox:
			result = townboardSaveInfo.GetSalesBoxLevel();
			break;
		case TownBoardShopEntry.Type.CashMachine:
			result = townboardSaveInfo.GetCashMachineLevel();
			break;
		case TownBoardShopEntry.Type.Bed:
			result = townboardSaveInfo.GetBedLevel();
			break;
		case TownBoardShopEntry.Type.BedChest:
			result = townboardSaveInfo.GetBedChestLevel();
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	/// <summary>
	/// Calls LockEntries for every list before selecting the first shop slot, so the info shown on
	/// select reflects fresh state. The confirm buttons start hidden.
	/// </summary>
	public void Enable()
	{
		TownboardSaveInfo townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		LockEntries(shopEntries);
		LockEntries(salesBoxEntries);
		LockEntries(cashMachineEntries);
		LockEntries(bedEntries);
		LockEntries(bedChestEntries);
		shopEntries[0].slot.GetComponent<Selectable>().Select();
		yesButtonGameObject.SetActive(value: false);
		noButtonGameObject.SetActive(value: false);
	}

	public void Disable()
	{
		DisableTooltip();
	}

	public void Close()
	{
	}

	/// <summary>
	/// Restart returns how many tweens on this transform it restarted. A new size punch is built
	/// only when none exists, and later selections reuse it.
	/// </summary>
	protected void PlaySelectedAnimation(RectTransform rect)
	{
		int num = DOTween.Restart(rect);
		if (num == 0)
		{
			float @float = Constants.GetFloat("inventorySlotSelectPunchValue");
			Vector2 initialSize = rect.sizeDelta;
			// The division by 34 cancels out, leaving width divided by height. For example, 68x34
			// gives 2, so with a punch of 1.2 the size starts at (163.2, 81.6) and shrinks back to
			// (68, 34) over 0.3 seconds.
			float x = initialSize.x / 34f / (initialSize.y / 34f);
			ShortcutExtensions46.DOSizeDelta(rect, rect.sizeDelta * @float * x, 0.3f).From().OnKill(delegate
			{
				// Restores the original size if the tween is killed partway, so the selector never
				// stays enlarged.
				rect.sizeDelta = initialSize;
			});
		}
	}

	/// <summary>
	/// Returns false when the press closed an open confirmation, and true when the caller should
	/// handle back itself. The tooltip is hidden in both cases.
	/// </summary>
	public bool OnBPressed()
	{
		DisableTooltip();
		if (yesButtonGameObject.GetComponent<SelectableEvents>().isSelected || noButtonGameObject.GetComponent<SelectableEvents>().isSelected)
		{
			NoButton_OnClickEvent();
			return false;
		}
		return true;
	}

	public void DisableTooltip()
	{
		_tooltipDialog.HideDialog(null);
	}
}
