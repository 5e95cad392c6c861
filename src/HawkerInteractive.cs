/*
 * Adapts the shared shopkeeper interaction to the hawker. The stand trigger comes from an
 * inspector field, and the stand is blocked in the afternoon and unblocked at other times. The
 * instant action reports as blocked outside the morning. It opens the hawker panel, passes the
 * localized HAWKER_TITLE, and keeps its own saved flag for the unlock text.
 */
using EvsaLin.Languages;
using EvsaLin;
using System;
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Localization = EvsaLin.Languages.I2.Localization;


public class HawkerInteractive : ShopkeeperInteractive, IActionable
{
    public SpriteRenderer hawkerArt;
	public ActionTrigger initTrigger;

	protected override void Init()
	{
		// The stand is the assigned initTrigger, not a component on this object.
		stand = initTrigger;
	}

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        // Only the afternoon blocks the stand here, while IsInstantActionBlocked blocks anything
        // but the morning; in the evening the stand is unblocked, yet the action reports as
        // blocked.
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
        GUIManager.Instance.GoToHawkerPanel();
    }

    protected override bool HasToPlayUnlockText()
    {
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.hawkerPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.hawkerPlayedUnlockedText = true;
    }

    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("HAWKER_TITLE", Localization.Get("GUI/HAWKER_TITLE")) };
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
