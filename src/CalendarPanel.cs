/*
 * Shows a month grid when the panel opens, lets the bumpers page forward and back by month, and
 * pauses the game while the panel is open. Two offsets track the view. _daysPassedOffset is added
 * to MoonlighterCalendar.TotalDays to pick the day the month panel is built around, and
 * _monthOffset is the index passed to DaysPerMonth. Selecting a day in the month panel fills the
 * day info panel.
 */
using System.Collections.Generic;
using EvsaLin;
using UnityEngine;
using UnityEngine.UI;

public class CalendarPanel : SideInventoryPanelContainer
{
	[Header("Calendar Panel")]
	[Header("References")]
	public List<Image> imageQuest;

	public MonthPanel monthPanel;

	public DayInfoPanel dayInfoPanel;

	private int _daysPassedOffset;

	private int _monthOffset;

	protected override void Awake()
	{
		base.Awake();
		monthPanel.OnDaySelected += MonthPanel_OnDaySelected;
	}

	private void MonthPanel_OnDaySelected(DayInventorySlotGUI day)
	{
		dayInfoPanel.Init(day);
	}

	public override void Enable()
	{
		base.Enable();
		// Opening always returns the view to the current month.
		_daysPassedOffset = _monthOffset = 0;
		monthPanel.Init(MoonlighterCalendar.TotalDays);
		for (int i = 0; i < imageQuest.Count; i++)
		{
			// Images are walked from the end: with 3 images and 1 active quest, the last image is
			// disabled and the other two are enabled. Counting from the end, one image is turned
			// off per active quest.
			imageQuest[imageQuest.Count - i - 1].enabled = i >= HeroMerchant.Instance.activeQuests.Count;
		}
		if (GameManager.Instance.IsWillInDungeon())
		{
			HUDManager.Instance.DisableMinimap();
		}
		// Disable unpauses only if the game is still paused at that point.
		GameManager.Instance.PauseGame(0f);
	}

	public override void Disable()
	{
		base.Disable();
		if (GameManager.Instance.isGamePaused)
		{
			GameManager.Instance.UnpauseGame();
		}
	}

	public override bool OnRightBumperButtonPressed()
	{
		// Paging happens only when the base handler accepts the press.
		if (base.OnRightBumperButtonPressed())
		{
			ShowNextMonth();
			return true;
		}
		return false;
	}

	public override bool OnLeftBumperButtonPressed()
	{
		if (base.OnLeftBumperButtonPressed())
		{
			ShowPreviousMonth();
			return true;
		}
		return false;
	}

	private void ShowNextMonth()
	{
		// The days for the current _monthOffset are added before the index advances, and the index
		// wraps from 11 back to 0.
		_daysPassedOffset += MoonlighterCalendar.DaysPerMonth(_monthOffset);
		_monthOffset = (_monthOffset + 1) % 12;
		InitMonthPanel();
	}

	private void ShowPreviousMonth()
	{
		int numDays = MoonlighterCalendar.DaysPerMonth(_monthOffset);
		// Paging back is refused when it would move before day 0. The same
		// DaysPerMonth(_monthOffset) value is subtracted before the index drops, and the index
		// stops at 0 instead of wrapping.
		if (MoonlighterCalendar.TotalDays + _daysPassedOffset - numDays >= 0)
		{
			_daysPassedOffset -= MoonlighterCalendar.DaysPerMonth(_monthOffset);
			_monthOffset = Mathf.Max(0, _monthOffset - 1);
			InitMonthPanel();
		}
	}

	private void InitMonthPanel()
	{
		monthPanel.Init(MoonlighterCalendar.TotalDays + _daysPassedOffset);
	}
}
