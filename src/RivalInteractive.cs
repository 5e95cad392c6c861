/*
 * Adapts the shared shopkeeper interaction to the rival. The stand is the action trigger on this
 * same object, and it is blocked in the afternoon and unblocked otherwise. The instant action
 * reports as blocked outside the morning. It opens the rival panel, passes the localized
 * RIVAL_TITLE, and keeps its own saved flag for the unlock text.
 */
using EvsaLin.Languages;
using EvsaLin;
using System;
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Localization = EvsaLin.Languages.I2.Localization;

public class RivalInteractive : ShopkeeperInteractive, IActionable
{
    protected override void Init()
    {
        // The stand is found on this object, unlike the hawker's inspector-assigned trigger.
        stand = GetComponent<ActionTrigger>();
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        // The stand is unblocked in every period but the afternoon, while IsInstantActionBlocked
        // accepts only the morning.
        if (obj == DayTime.Afternoon)
        {
            stand.BlockInteraction();
        }
        else
        {
            stand.UnblockInteraction();
        }
    }

    protected override void OpenPanel()
    {
        GUIManager.Instance.GoToRivalPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.rivalPlayedUnlockedText = true;
    }

    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("RIVAL_TITLE", Localization.Get("GUI/RIVAL_TITLE")) };
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return TimeManagerV2.Instance.CurrrentDayTime != DayTime.Morning;

    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new System.NotImplementedException();
    }
}
