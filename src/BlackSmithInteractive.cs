/*
 * Adapts the shared shopkeeper interaction to the blacksmith. It shows a warning sign whenever any
 * blacksmith recipe's unlocked state differs from its seen state, and re-checks this on every
 * day-time change. It opens the blacksmith panel, passes the localized BLACKSMITH_TITLE as a
 * dialog parameter, and keeps its own saved flag for the unlock text.
 */
using UnityEngine;
using EvsaLin;
using System.Collections.Generic;
using EvsaLin.Languages;
using DarkTonic.MasterAudio;
using Localization = EvsaLin.Languages.I2.Localization;

public class BlackSmithInteractive : ShopkeeperInteractive, IActionable
{
    public GameObject Blacksmith;

    public override void RefreshHasToSeeSomething()
    {
        // Searches every blacksmith collection for any recipe whose IsUnlocked differs from
        // IsSeen, for example one that is unlocked but not yet viewed; a single match lights the
        // sign.
        bool hasToSeeSomething = RecipeManager.Instance.blacksmithRecipes.Find(x => x.recipes.Find( y => y.IsUnlocked() != y.IsSeen()) != null) != null;
        gameObjectWarningSignal.SetActive(hasToSeeSomething);
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        RefreshHasToSeeSomething();
    }

    protected override void OpenPanel()
    {
        GUIManager.Instance.GoToBlacksmithPanel();        
    }

    protected override bool HasToPlayUnlockText()
    {
        // The unlock text plays only when the base condition holds and the blacksmith's own saved
        // flag is still unset.
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.blacksmithPlayedUnlockedText = true;
    }

    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        // The key is the placeholder that dialog text can use, and its value is the localized
        // title.
        return new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("BLACKSMITH_TITLE", Localization.Get("GUI/BLACKSMITH_TITLE")) };
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return false;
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
