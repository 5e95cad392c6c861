/*
 * Fills the grid of day slots for the month that contains daysPassed, attaching to each slot the
 * quest due that day, and forwards slot selection through OnDaySelected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin;

public class MonthPanel : MonoBehaviour {

	public Text textMonthName;
	public List<DayInventorySlotGUI> days = new List<DayInventorySlotGUI>();
	public event Action<DayInventorySlotGUI> OnDaySelected;

	public void Init (int daysPassed) {
		int year = MoonlighterCalendar.GetYear(daysPassed);
		int month = MoonlighterCalendar.GetMonth(daysPassed);
		textMonthName.text = EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[month],16);
		int daysPerMonth = MoonlighterCalendar.DaysPerMonth(month);
		int startDay = MoonlighterCalendar.GetDays(month, year);
		bool currentYear = MoonlighterCalendar.Year == year;
		bool currentMonth = currentYear && MoonlighterCalendar.Month == month;
		int currentDay = (currentMonth) ? MoonlighterCalendar.Day : -1;
        // Slot i shows day i+1 of the month and stands for absolute day startDay + i; slots past
        // daysPerMonth become padding through day -1. currentDay is -1 outside the current month,
        // so every day there is looked up in the hero's active quests, then in the completed ones.
        for (int i = 0; i < days.Count; i++) {
			if (i >= daysPerMonth) {
				days[i].Init(-1, false, null);
			} else {
				bool currentDate = currentYear && currentMonth && i == currentDay;
				ActiveQuest activeQuest = null;
				if (i > currentDay || i == currentDay && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning) {
					activeQuest = HeroMerchant.Instance.activeQuests.Find(x => x.completeDay == startDay + i);
					if (activeQuest == null) {
						activeQuest = HeroMerchant.Instance.completedQuests.Find(x => x.completeDay == startDay + i);
					}
				}

				// Past days, and today once it is afternoon, read the save slot's completedQuests
				// by absolute day instead; TryGetValue leaves null when no entry exists.
				if (i < currentDay || i == currentDay && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon) {
					GameManager.Instance.currentGameSlot.completedQuests.TryGetValue(startDay + i, out activeQuest);
				}

				days[i].Init(i + 1, currentDate, activeQuest);
			}
        }

		if (currentDay >= 0) {
			days[currentDay].GetComponent<Selectable>().Select();
		}
		else {
			days [0].GetComponent<Selectable> ().Select ();
		}

	}

	/// <summary>
	/// Selecting a slot raises OnDaySelected and shows its selector sprite; deselecting clears that
	/// sprite.
	/// </summary>
	void Awake () {
		for (int i = 0; i < days.Count; i++) {
			var day = days [i];
			day.GetOrAddComponent<SelectableEvents> ().Init (() => {
				//Show day info
				if (OnDaySelected != null)
					OnDaySelected (day);
				day.imageSelector.overrideSprite = day.data.spriteSelector;
			}, () => {
				day.imageSelector.overrideSprite = null;
			},null,null);
		}
	}

}
