/*
 * Runs the banker screen, where the player invests gold on one visit and collects it with that
 * day's interest on a later visit. Init picks the mode: investment mode lets the prize buttons
 * adjust _moneyToInvest, clamped to the hero's gold, while gather mode loads the saved amount and
 * shows the payout. Daily rates come from Perlin noise keyed by the save slot's seed and the day
 * number, so the same day always gives the same rate. Accept callbacks on the confirmation panel
 * write the outcome to bankerSaveInfo and move gold. InitDayReferences, called from Enable, must
 * run before Init, because the week displays write into the references it collects.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class BankerPanel : InventoryPanel {
	[Header("- Banker")]
	public GameObject shoperConfirmationPanelPrefab;
	public Vector2 shoperConfirmationPanelInitialPos;
	private ShoperConfirmationPanel _shoperConfirmationPanel;
	/// <summary>
	/// Holds the amount chosen in investment mode, or the saved invested amount in gather mode;
	/// every Enable resets it to 0.
	/// </summary>
	int _moneyToInvest;
	float _investmentProfit;

	[Header("Week")]
	public RectTransform daysParent;
	public Color colorCurrentDay;
	public Color colorNormalDay;
	public Sprite spritePastBad;
	public Sprite spritePastGood;
	public Sprite spriteToday;
	public Sprite spriteNotToday;
	[Serializable]
	class DayReferences {
		public Text textMonth;
		public Text textDay;
		public Image imageDay;
		public Image imageDayBase;
		public GameObject percentageParent;
		public Image imagePercentageArrow;
		public Text textPercentage;
		public Image imageQuestionMark;
	}
	/// <summary>
	/// Cells are filled in daysParent child order, so there can be at most eight children. Indices
	/// 0 and 7 are bookend cells with only month, day and base; indices 1 to 6 also carry the
	/// percentage widgets.
	/// </summary>
	DayReferences[] _dayReferences = new DayReferences[8];
	public List<ButtonPrizeHandler> buttonPrizeHandlers;
	/// <summary>
	/// These are limits on counts within one week: once three positive days have been produced, any
	/// later positive rate is flipped negative, and the same applies to negative days.
	/// </summary>
	const int MAX_GOOD_DAYS = 3;
	const int MAX_BAD_DAYS = 3;

	public Image imageInvestmentSelector;
	public Image imageGatherSelector;
	public Sprite spriteSelector;

	[Header("Gather")]
	public Text textCurrentGold;
	public Text textInvestedGold;
	public Image imageLock;
	public GameObject total;
	public Text textTotal;

	public Transform currentDayTransform;
	bool _initDayRefs;
	DayReferences _currentDayReferences;

	[Header("I2")]
	public string I2KeyInvestmentConfirmation;
	public string I2KeyMinimumInvestment;
	public string I2KeyInvestmentAccepted;
	public string I2KeyGatherInfo;
	public string I2KeyGatherAccepted;
	public string I2KeyGatherCancel;

	protected override void Awake() {
		base.Awake();
		// Added as a child and moved to the last sibling so it draws above the rest of this panel.
		_shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab, true).GetComponent<ShoperConfirmationPanel>();
		_shoperConfirmationPanel.transform.SetAsLastSibling();
		_shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
		_shoperConfirmationPanel.Hide();
		// Subscribed once here; the handlers' add and subtract events are the only path that
		// changes the investment amount.
		for (int i = 0; i < buttonPrizeHandlers.Count; i++) {
			buttonPrizeHandlers[i].OnAdd += AddMoney;
			buttonPrizeHandlers[i].OnSubtract += SubtractMoney;
		}
	}

	/// <summary>
	/// Both button handlers branch on this mode flag.
	/// </summary>
	bool investment;
	public void Init(bool investment) {
		this.investment = investment;
		if (investment) {
			OfferInvestment();
		} else {
			OfferGatherBenefits();
		}
	}

	public override void Enable () {
		InitDayReferences();
		HUDManager.Instance.HideAllHUDSExceptMoney();
		MasterAudio.PlaySound("banker_open_gui");
		_shoperConfirmationPanel.Hide();
		_moneyToInvest = 0;
		textCurrentGold.text = HeroMerchant.Instance.heroMerchantStats.gold.Value.ToString("N0");
		SetLabelNumber(0);
		base.Enable ();
		foreach (ButtonPrizeHandler handler in buttonPrizeHandlers) {
			handler.Enable();
		}
	}

	public override void Disable () {
		base.Disable ();
		_shoperConfirmationPanel.Hide();
		foreach (ButtonPrizeHandler handler in buttonPrizeHandlers) {
			handler.Disable();
		}
		HeroMerchant.Instance.heroMerchantController.AllowMovement();
		HUDManager.Instance.ShowAll();
		imageInvestmentSelector.overrideSprite = null;
		imageGatherSelector.overrideSprite = null;
	}

	public override bool OnAButtonPressed(bool repeated = false) {
		// Actions run only when the base handled the press and it is not a held repeat. In each
		// mode a first press opens a dialog. A later press closes a result message that is no
		// longer waiting for input, and it also closes the panel once the operation has been
		// saved.
		if (base.OnAButtonPressed(repeated) && !repeated) {
			if (investment) {
				// Zero, or an amount above current gold, only plays the error sound.
				if (_moneyToInvest == 0 || _moneyToInvest > HeroMerchant.Instance.heroMerchantStats.gold.Value) {
					PlayOperationInvalidSound();
				} else if (!_shoperConfirmationPanel.IsActive()) {
					// An amount below the constant "bankerMinimumInvestment" opens a notice with
					// no accept option and no callbacks.
					if (_moneyToInvest < Constants.GetFloat("bankerMinimumInvestment")) {
						_shoperConfirmationPanel.Show(I2KeyMinimumInvestment, false,
						new KeyValuePair<string, string>("MINIMUM_INVESTMENT", Constants.GetFloat("bankerMinimumInvestment").ToString("N0")));
					} else {
						_shoperConfirmationPanel.Show(I2KeyInvestmentConfirmation, true,
							new KeyValuePair<string, string>("MONEY_INVESTED", _moneyToInvest.ToString("N0")));
						_shoperConfirmationPanel.SetAcceptCallback(OnAcceptInvestment);
						_shoperConfirmationPanel.SetCancelCallback(OnCancelInvestment);
					}
				} else if (_shoperConfirmationPanel.IsActive() && !_shoperConfirmationPanel.IsWaitingForUserInput()) {
					_shoperConfirmationPanel.Hide();
					// dayAccepted equals today only after OnAcceptInvestment, so dismissing the
					// accepted message closes the panel, while other messages return to choosing
					// an amount.
					if (GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted == MoonlighterCalendar.TotalDays) {
						GUIManager.Instance.DisableCurrentPanel();
					}
				}
			} else {
				if (!_shoperConfirmationPanel.IsActive()) {
					_shoperConfirmationPanel.Show(I2KeyGatherInfo, true,
						new KeyValuePair<string, string>("INVESTMENT_PROFIT", GetMoneyForToday().ToString("#.")));
					_shoperConfirmationPanel.SetAcceptCallback(OnAcceptGather);
					_shoperConfirmationPanel.SetCancelCallback(OnCancelGather);
				} else if (_shoperConfirmationPanel.IsActive() && !_shoperConfirmationPanel.IsWaitingForUserInput()) {
					_shoperConfirmationPanel.Hide();
					if (GameManager.Instance.currentGameSlot.bankerSaveInfo.gathered) {
						GUIManager.Instance.DisableCurrentPanel();
					}
				}
			}
			return true;
		}
		return false;
	}

	int GetMoneyForToday() {
		// The payout is the invested amount times one plus today's rate, rounded up. Example: 200
		// invested at a rate of 0.25 pays 250, and a negative rate returns less than was invested.
		return Mathf.CeilToInt(_moneyToInvest * (1f + GetInterestForToday(GameManager.Instance.currentGameSlot.seed)));
	}

	public override bool OnBButtonPressed() {
		// While a dialog is open, a finished operation defers to the base handler. Otherwise
		// cancelling returns focus to the amount buttons when investing, or shows the cancel
		// message when gathering. With no dialog open, the panel closes and the method returns
		// false.
		if (_shoperConfirmationPanel.IsActive()) {
			if (investment) {
				if (GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted == MoonlighterCalendar.TotalDays) {
					return base.OnBButtonPressed();
				} else {
					OnCancelInvestment();
					return true;
				}
			} else {
				if (GameManager.Instance.currentGameSlot.bankerSaveInfo.gathered) {
					return base.OnBButtonPressed();
				} else {
					OnCancelGather();
					return true;
				}
			}
			
		} else {
			GUIManager.Instance.DisableCurrentPanel();
		}
		return false;
	}

	void PlayOperationInvalidSound() {
		MasterAudio.PlaySound("gui_selector_error");
	}
		
	void OfferGatherBenefits() {
		InitWeekAsGatherBenefits();
		_moneyToInvest = GameManager.Instance.currentGameSlot.bankerSaveInfo.moneyInvested;
		float percent = GetInterestForToday(GameManager.Instance.currentGameSlot.seed);
		bool isNegative = percent < 0;
		// Day is zero-based, so one is added for display.
		_currentDayReferences.textDay.text = (MoonlighterCalendar.Day + 1).ToString("N0");
		_currentDayReferences.percentageParent.SetActive(true);
		// Negative rates rotate the arrow by 180 degrees and show the absolute value as a
		// percentage, so -0.04 reads "4" with the arrow flipped.
		_currentDayReferences.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative? -180:0);
		_currentDayReferences.textPercentage.text = (Mathf.Abs(percent) * 100).ToString("N0");
		_currentDayReferences.imageQuestionMark.enabled = false;
		_currentDayReferences.imageDay.overrideSprite = spriteToday;
		total.SetActive(true);
		textTotal.text = GetMoneyForToday().ToString("N0");
		SetLabelNumber(_moneyToInvest);
		// The lock icon shows that the amount is fixed in gather mode.
		imageLock.enabled = true;
		imageGatherSelector.overrideSprite = spriteSelector;
	}

	/// <summary>
	/// Cells start at the day the investment was accepted. Cells 1 to 6 read weekInterest[i-1]:
	/// days after today show a question mark, earlier days show their rate with a good or bad
	/// sprite, and today uses the today sprite.
	/// </summary>
	void InitWeekAsGatherBenefits() {
		int seed = GameManager.Instance.currentGameSlot.seed;
		float[] weekInterest = GetWeekInterest(seed);
		int firstDay = GameManager.Instance.currentGameSlot.bankerSaveInfo.dayAccepted;
		int totalDays = MoonlighterCalendar.TotalDays;
		for (int i = 0; i < _dayReferences.Length; i++) {
			DayReferences day = _dayReferences[i];
			int offsettedDay = firstDay + i;
			// Month text is set only on cells whose hierarchy contains one.
			if (day.textMonth) {
				day.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(offsettedDay)));
			}
			day.textDay.text = (MoonlighterCalendar.GetDay(offsettedDay) + 1).ToString("N0");
			if (i == 0 || i == 7) {
				day.imageDayBase.color = colorCurrentDay;
			} else {
				day.imageDayBase.color = colorNormalDay;
				float percentage = weekInterest[i - 1];
				bool isNegative = percentage < 0;
				if (offsettedDay > totalDays) {
					day.percentageParent.SetActive(false);
					day.imageQuestionMark.enabled = true;
					day.imageDay.overrideSprite = spriteNotToday;
				} else if (offsettedDay < totalDays) {
					day.percentageParent.SetActive(true);
					day.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative? -180:0);
					day.textPercentage.text = (Mathf.Abs(percentage) * 100).ToString("N0");
					day.imageQuestionMark.enabled = false;
					day.imageDay.overrideSprite = isNegative ? spritePastBad : spritePastGood;
				} else if (offsettedDay == totalDays) {
					day.percentageParent.SetActive(true);
					day.imagePercentageArrow.transform.localRotation = Quaternion.Euler(0, 0, isNegative? -180:0);
					day.textPercentage.text = (Mathf.Abs(percentage) * 100).ToString("N0");
					day.imageQuestionMark.enabled = false;
					day.imageDay.overrideSprite = spriteToday;
				}
			}
		}
		// Marks the layout for rebuild after 0.1 s with time scale ignored, so the rebuild still
		// happens while the game is paused.
		DOVirtual.DelayedCall(0.1f, delegate{
			LayoutRebuilder.MarkLayoutForRebuild(daysParent);
		}, true);
	}

	void OfferInvestment() {
		// Gives controller focus to the last prize button.
		buttonPrizeHandlers[buttonPrizeHandlers.Count-1].GetComponent<Selectable>().Select();
		_shoperConfirmationPanel.Hide();
		InitWeekAsInvestment();
		imageLock.enabled = false;
		// No rate applies to the current day yet, so its cell shows a dash and a question mark.
		_currentDayReferences.textDay.text = "-";
		_currentDayReferences.imageDay.overrideSprite = spriteNotToday;
		_currentDayReferences.percentageParent.SetActive(false);
		_currentDayReferences.imageQuestionMark.enabled = true;
		total.SetActive(false);
		imageInvestmentSelector.overrideSprite = spriteSelector     ;
	}

	/// <summary>
	/// Cells start at today, which is highlighted in cell 0; every later cell hides its rate behind
	/// a question mark.
	/// </summary>
	void InitWeekAsInvestment() {
		int offsetedDay = MoonlighterCalendar.TotalDays;
		for (int i = 0; i < _dayReferences.Length; i++) {
			DayReferences day = _dayReferences[i];
			int offsettedDay = offsetedDay + i;
			day.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(offsettedDay)), I2.Loc.LocalizationManager.HasJoinedWords? 8 : 10);
			day.textDay.text = (MoonlighterCalendar.GetDay(offsettedDay) + 1).ToString("N0");
			if (i == 0) {
				day.imageDayBase.color = colorCurrentDay;
			} else {
				day.imageDayBase.color = colorNormalDay;
				if (day.imageDay) {
					day.imageDay.overrideSprite = spriteToday;
				}
				if (day.percentageParent) {
				day.percentageParent.SetActive(false);
				}
				if (day.imageQuestionMark) {
					day.imageQuestionMark.enabled = true;
				}
			}
		}
		DOVirtual.DelayedCall(0.1f, delegate{
			LayoutRebuilder.MarkLayoutForRebuild(daysParent);
		}, true);
	}

	void InitWeekAsNotInvested() {
		// Rounds TotalDays down to a multiple of 7 and steps back one day. Example: TotalDays 17
		// gives 14 - 1 = 13, so the cells cover days 13 to 20.
		int firstDay = MoonlighterCalendar.TotalDays / 7 * 7 - 1;
		for (int i = 0; i < _dayReferences.Length; i++) {
			DayReferences day = _dayReferences[i];
			int offsettedDay = firstDay + i;
			day.textMonth.text = Localization.Get("GUI/" + MoonlighterCalendar.GetMonthShortName(MoonlighterCalendar.GetMonth(offsettedDay)));
			day.textDay.text = (MoonlighterCalendar.GetDay(offsettedDay)).ToString("N0");
			if (i == 0 || i == 7) {
				day.imageDayBase.color = colorNormalDay;
			} else {
				day.imageDayBase.color = colorNormalDay;
				if (day.percentageParent) {
					day.percentageParent.SetActive(false);
				}
				if (day.imageQuestionMark) {
					day.imageQuestionMark.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Samples Perlin noise at (seed, day * 2.679688), clamps the sample to [0,1], scales it to [0,
	/// 2v] truncated to hundredths, then subtracts v, so the rate lies in roughly [-v, v].
	/// </summary>
	float GetInterest(int seed, int day) {
		float si = seed;
		float co = day * 2.679688f;
		float p = Mathf.PerlinNoise(si, co);
		float clamp = Mathf.Clamp(p, 0, 1);
		float v = Constants.GetFloat("bankerVariance");
		float perlinValue = (int)(v * 2 * clamp * 100)/100f;
		// A value within 0.01 of v would give a rate near zero, so it is raised by 0.01;
		// Mathf.Sign is 1 for non-negative input. Example: v = 0.1 and noise 0.5 give 0.1, which
		// is raised to 0.11, for a rate of 0.01.
		if(Mathf.Abs(v-perlinValue) < 0.01f) {
			perlinValue+=0.01f*Mathf.Sign(perlinValue);
		}
		perlinValue -= v;
		return perlinValue;
	}

	float[] GetWeekInterest(int seed) {
		// The week is recomputed from the seed on every call, so results repeat as long as
		// TotalDays and Day are unchanged.
		float[] rs = new float[MoonlighterCalendar.DaysPerWeek];
		int totalDays = MoonlighterCalendar.TotalDays;
		int startingDay = totalDays - MoonlighterCalendar.Day;
		int dayInWeek = 0;
		int goodDays = 0;
		int badDays = 0;

		// en cada semana comprobar cuántos días buenos y malos hay para, una vez tengas 3 días buenos seguidos, que el cuarto sea malo.
		for (dayInWeek = 0; dayInWeek < MoonlighterCalendar.DaysPerWeek; dayInWeek++) {
			rs[dayInWeek] = GetInterest(seed, startingDay + dayInWeek);
			// The counts are totals for the whole week, not consecutive runs, and a rate of
			// exactly zero counts as bad. Example: with four positive draws in a row, the fourth
			// is flipped negative.
			if ((rs[dayInWeek] > 0 && goodDays >= MAX_GOOD_DAYS) || (rs[dayInWeek] < 0 && badDays >= MAX_BAD_DAYS)) {
				rs[dayInWeek] *= -1;
			}
			if (rs[dayInWeek] > 0) {
				goodDays++;
			} else {
				badDays++;
			}
			// Rounds up to whole hundredths, so 0.031 becomes 0.04.
			rs[dayInWeek] = Mathf.CeilToInt(rs[dayInWeek]*100)*0.01f;
		}
		return rs;
	}

	float GetInterestForToday(int seed) {
		float[] weekInterest = GetWeekInterest(seed);
		// Returns the entry for today's position within the week.
		return weekInterest[MoonlighterCalendar.DayOfTheWeek];
	}

	void InitDayReferences() {
		// References are collected once, on the first Enable, and reused afterwards.
		if (_initDayRefs) {
			return;
		}
		_initDayRefs = true;
		int i = 0;
		foreach (Transform child in daysParent) {
			_dayReferences[i] = new DayReferences();
			DayReferences day = _dayReferences[i];
			i++;
			// i is incremented before this call, so the values 1 and 8 mark cell indices 0 and 7
			// as bookend cells.
			GetDayReferences((i == 1 || i == 8), child, day);
		}
		_currentDayReferences = new DayReferences();
		GetDayReferences(false, currentDayTransform, _currentDayReferences);
	}

	/// <summary>
	/// Children are looked up by exact name. Every cell needs "Image - BankerDayBase" with a "Text
	/// - Day" child or the lookups throw, and bookend cells skip the percentage and question-mark
	/// lookups.
	/// </summary>
	static void GetDayReferences(bool isSunday, Transform child, DayReferences day) {
		Transform textMonth = child.Find("Text - Month");
		if (textMonth) {
			day.textMonth = textMonth.GetComponent<Text>();
		}
		Transform imageDayBase = child.transform.Find("Image - BankerDayBase");
		day.imageDayBase = imageDayBase.GetComponent<Image>();
		day.textDay = imageDayBase.Find("Text - Day").GetComponent<Text>();

		if (!isSunday) {
			day.imageDay = imageDayBase.Find("Image - BankerDay").GetComponent<Image>();
			day.percentageParent = imageDayBase.Find("Percentage").gameObject;
			day.imagePercentageArrow = day.percentageParent.transform.Find("Image - PercentageArrow").GetComponent<Image>();
			day.textPercentage = day.percentageParent.transform.Find("Text - Percentage").GetComponent<Text>();
			day.imageQuestionMark = imageDayBase.Find("Image - QuestionMark").GetComponent<Image>();
		}
	}

	void OnCancelGather() {
		_shoperConfirmationPanel.Show(I2KeyGatherCancel, false);
	}

	void OnAcceptGather() {
		int money = GetMoneyForToday();
		HeroMerchant.Instance.addGold(money);
		GameSlot slot = GameManager.Instance.currentGameSlot;
		slot.bankerSaveInfo.gathered = true;
		// Resetting dayAccepted to -1 means it no longer matches any day, and gathered marks the
		// payout as taken.
		slot.bankerSaveInfo.dayAccepted = -1;
		_shoperConfirmationPanel.Show(I2KeyGatherAccepted, false);
		// The achievement stat counts only visits where the payout exceeded the amount invested.
		if (money > _moneyToInvest) {
			Platform.Achievements.AddToStatValue("EARN_MONEY_BANKER_NUM", 1f);
		}
	}

	void OnCancelInvestment() {
		buttonPrizeHandlers[buttonPrizeHandlers.Count-1].GetComponent<Selectable>().Select();
	}

	void OnAcceptInvestment() {
		GameSlot slot = GameManager.Instance.currentGameSlot;
		// Gold is deducted at once, and the saved day and amount are what gather mode reads later.
		slot.bankerSaveInfo.dayAccepted = MoonlighterCalendar.TotalDays;
		slot.bankerSaveInfo.moneyInvested = _moneyToInvest;
		slot.bankerSaveInfo.gathered = false;
		HeroMerchant.Instance.addGold(-_moneyToInvest);
		_shoperConfirmationPanel.Show(I2KeyInvestmentAccepted, false);
	}

	int ParseLabelNumber() {
		string price = textInvestedGold.text;
		// Removes rich-text tags one at a time, each from the first "<" to the first ">", leaving
		// only digits for int.Parse.
		while (price.Contains("<")) {
			int open = price.IndexOf("<");
			int close = price.IndexOf(">") + 1;
			price = price.Remove(open, close - open);
		}
		return int.Parse(price);
	}

	void SetLabelNumber(int price) {
		// Pads to ten digits and wraps the leading zeros in a translucent grey color tag. Example:
		// 1500 becomes "<color=#32323244>000000</color>1500", and 0 becomes ten grey zeros.
		string cPrice = price.ToString("0000000000");
		if (cPrice[0] == '0') {
			if (price == 0) {
				cPrice += "</color>";
			} else {
				for (int i = 1; i < cPrice.Length; i++) {
					if (cPrice[i] != '0') {
						cPrice = cPrice.Insert(i,"</color>");
						break;
					}
				}
			}
			textInvestedGold.text = "<color=#32323244>" + cPrice;
		} else {
			textInvestedGold.text = cPrice;
		}
	}

	void AddMoney(int howMany) {
		int currentMoney = _moneyToInvest;
		// Clamped to the range from 0 to the hero's current gold.
		currentMoney = Mathf.Clamp(currentMoney + howMany, 0, (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value);
		_moneyToInvest = currentMoney;
		SetLabelNumber(_moneyToInvest);
	}

	void SubtractMoney(int howMany) {
		int currentMoney = _moneyToInvest;
		// Never goes below zero.
		currentMoney = (int)Mathf.Clamp(currentMoney - howMany, 0, 10000000000.000000f);
		_moneyToInvest = currentMoney;
		SetLabelNumber(_moneyToInvest);
	}
}
