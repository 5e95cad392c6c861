/*
 * Shows daytime scenery and characters only in the morning by following TimeManagerV2's day-time
 * changes. Start subscribes and applies the current time at once, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

public class NightTownInstanceHandler : MonoBehaviour
{
    public List<GameObject> dayObjects;
    public List<GameObject> dayUpdateOnDemmandObjects;
    public GameObject bankerObject;
    public GameObject hawkerObject;
    public GameObject rivalObject;

    private void Start()
    {
        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;

        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
    }

    private void OnDestroy()
    {
        TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
    }

    public void UpdateTime()
    {
        // Refreshes only the on-demand list, reading the current time directly instead of waiting
        // for an event.
        foreach (var dayOnDemmanObject in dayUpdateOnDemmandObjects)
        {
            dayOnDemmanObject.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning);
        }
    }

    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        foreach (var dayObject in dayObjects)
        {
            dayObject.SetActive(obj == DayTime.Morning);
        }

        foreach (var dayOnDemmanObject in dayUpdateOnDemmandObjects)
        {
            dayOnDemmanObject.SetActive(obj == DayTime.Morning);
        }

        // The hawker, banker and rival are switched only once they are unlocked in the save; while
        // locked, they keep whatever active state they already had.
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        if (gameSlot.townboardSaveInfo.IsHawkerUnlocked())
        {
            hawkerObject.SetActive(obj == DayTime.Morning);
        }

        if (gameSlot.townboardSaveInfo.IsBankerUnlocked())
        {
            bankerObject.SetActive(obj == DayTime.Morning);
        }

        if (gameSlot.townboardSaveInfo.IsRivalUnlocked())
        {
            rivalObject.SetActive(obj == DayTime.Morning);
        }
    }
}
