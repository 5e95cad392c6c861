using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TimeTests
    {
        // Holding the action on the shop's bed: the hero sleeps until the next part of the day. The engine's
        // animator ends the wake-up clip; the stand-in runs no clips, so the test ends it as the state would.
        static void Sleep()
        {
            Bed bed = ShopManager.Instance.bed;
            ActionTrigger trigger = bed.GetComponentInChildren<ActionTrigger>();
            trigger.onExecuteAction.Invoke();
            TestGame.RunUntil(() => bed.GetComponent<Animator>().GetBool("WakeUp"), 600, "the hero waking up");
            bed.GetComponent<Animator>().ResetTrigger("WakeUp");
            bed.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("Bed_WakeUp"));
            // The bed can be slept in again once the day's wheel has shown the date.
            TestGame.RunUntil(() => trigger.IsActive && HeroMerchant.Instance.heroMerchantController.canMove, 600, "the hero up");
        }

        [Fact]
        public void SleepingTurnsTheDayPartAndTheNextMorningIsANewCalendarDayKeptInTheSlot()
        {
            string folder = TestGame.PlayTown();
            Assert.Equal(DayTime.Morning, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.Equal(0, MoonlighterCalendar.TotalDays);

            Sleep();
            Assert.Equal(DayTime.Afternoon, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.Equal(0, MoonlighterCalendar.TotalDays);

            Sleep();
            Assert.Equal(DayTime.Morning, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.Equal(1, MoonlighterCalendar.TotalDays);
            Assert.Equal(1, MoonlighterCalendar.Day);
            Assert.Equal(1, GameManager.Instance.currentGameSlot.daysPassed);
            // The day's wheel shows the new date (the day of the month counts from 1).
            Assert.StartsWith("2 ", GUIManager.Instance.dayAfternoonPanel.textDayMonth.text);

            // Sleeping saved the slot: played again, the game goes on in the morning of that day.
            TestGame.PlayTown(0, folder);
            Assert.Equal(1, MoonlighterCalendar.TotalDays);
            Assert.Equal(DayTime.Morning, TimeManagerV2.Instance.CurrrentDayTime);
        }

        [Fact]
        public void TheCalendarShowsTheMonthWithTodayAndTheDayAQuestGiverComesBack()
        {
            TestGame.PlayTown();
            Quest quest = QuestManager.GetQuests(x => x.name == "IronOreForTheForge")[0];
            string giver = Resources.Load<RuntimeAnimatorController>("Visitors/QuestMerchant").name;
            HeroMerchant.Instance.activeQuests.Add(new ActiveQuest(quest, true, giver));

            CalendarPanel calendar = NotebookTests.OpenSection<CalendarPanel>();
            MonthPanel month = calendar.monthPanel;

            Assert.Equal(EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[0], 16), month.textMonthName.text);
            Assert.Equal("1", month.days[0].textTitle.text);
            Assert.True(month.days[0].Current);
            Assert.Equal(month.days[0].gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            // The giver comes back three days on (the 4th); one of the four quest marks is taken.
            DayInventorySlotGUI due = month.days[3];
            Assert.Same(HeroMerchant.Instance.activeQuests[0], due.ActiveQuest);
            Assert.Equal(month.days[0].data.spriteActiveQuest, due.imageBase.overrideSprite);
            Assert.Null(month.days[2].ActiveQuest);
            Assert.Equal(new[] { true, true, true, false }, calendar.imageQuest.ConvertAll(x => x.enabled).ToArray());

            // Moving onto that day tells what is due.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(due.gameObject);
            EngineLoop.Step();
            DayInfoPanel info = calendar.dayInfoPanel;
            Assert.EndsWith(" 4", info.textTitle.text);
            Assert.Equal("5x", info.textQuestQuantity.text);
            Assert.Equal(1f, info.imageQuestGiver.color.a);
            Assert.Equal(ore(quest).displayName, info.textQuestTargetName.text);
            Assert.Equal(quest.reward.ToString("N0"), info.textReward.text);
            Assert.Contains("3", info.textStatus.text);
            // A day without a quest shows nothing.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(month.days[5].gameObject);
            Assert.Equal(string.Empty, info.textQuestQuantity.text);

            // The bumpers turn the months: the next one has no today; there is none before the first.
            Input.PressKey(KeyCode.C);
            EngineLoop.Run(2);
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[1], 16), month.textMonthName.text);
            Assert.DoesNotContain(month.days, d => d.Current);
            Assert.Equal(month.days[0].gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            for (int i = 0; i < 2; i++)
            {
                Input.PressKey(KeyCode.Z);
                EngineLoop.Run(2);
            }
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[0], 16), month.textMonthName.text);
            Assert.True(month.days[0].Current);
        }

        [Fact]
        public void TheCalendarOpenedAgainTurnsOnFromTheCurrentMonth()
        {
            TestGame.PlayTown();
            CalendarPanel calendar = NotebookTests.OpenSection<CalendarPanel>();
            Input.PressKey(KeyCode.C);
            EngineLoop.Run(2);
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[1], 16), calendar.monthPanel.textMonthName.text);

            // B pages back to the wishlist, the right trigger forth to the calendar: it shows this month again.
            foreach (KeyCode key in new[] { KeyCode.L, KeyCode.E, KeyCode.C })
            {
                Input.PressKey(key);
                EngineLoop.Run(2);
            }
            Assert.Same(calendar, GUIManager.Instance.currentInventory);
            Assert.Equal(EvsaLin.Languages.I2.Localization.Get(MoonlighterCalendar.MonthNames[1], 16), calendar.monthPanel.textMonthName.text);
        }

        static ItemMaster ore(Quest quest) { return ItemDatabase.GetItemByName(quest.target); }

        [Fact]
        public void TheCalendarCountsTwelveMonthsOfFourWeeks()
        {
            MoonlighterCalendar calendar = MoonlighterCalendar.Instance;
            calendar.Init(400);
            Assert.Equal(new[] { 1, 2, 8 }, new[] { MoonlighterCalendar.Year, MoonlighterCalendar.Month, MoonlighterCalendar.Day });
            Assert.Equal(new[] { 1, 2, 8 }, new[] { MoonlighterCalendar.GetYear(400), MoonlighterCalendar.GetMonth(400), MoonlighterCalendar.GetDay(400) });
            Assert.Equal(392, MoonlighterCalendar.GetDays(2, 1));
            Assert.Equal(1, MoonlighterCalendar.Week);
            Assert.False(MoonlighterCalendar.IsSunday);

            // The last day of a month and of the year roll over; the total keeps counting.
            calendar.Init(27);
            Assert.True(MoonlighterCalendar.IsSunday);
            MoonlighterCalendar.AddDay();
            Assert.Equal(new[] { 0, 1, 0, 28 }, new[] { MoonlighterCalendar.Year, MoonlighterCalendar.Month, MoonlighterCalendar.Day, MoonlighterCalendar.TotalDays });
            calendar.Init(335);
            MoonlighterCalendar.AddDay();
            Assert.Equal(new[] { 1, 0, 0, 336 }, new[] { MoonlighterCalendar.Year, MoonlighterCalendar.Month, MoonlighterCalendar.Day, MoonlighterCalendar.TotalDays });
            Assert.Equal(MoonlighterCalendar.DayOfTheWeek, MoonlighterCalendar.TotalDays % MoonlighterCalendar.DaysPerWeek);
        }
    }
}
