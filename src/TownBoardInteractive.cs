/*
 * Town board version of the shopkeeper. It lights the warning signal when the save has an unlock
 * or an available upgrade left to see, and its two options open the staff panel or the shop panel.
 * As an IActionable it offers only the instant read action.
 */
using EvsaLin.Languages.I2;
using System;

public class TownBoardInteractive : ShopkeeperInteractive, IActionable
{
    public override void RefreshHasToSeeSomething()
    {
        TownboardSaveInfo info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
        bool activate = false;        

        // While a TutorialManager exists, the signal stays off.
        if (!UnityEngine.Object.FindObjectOfType<TutorialManager>())
        {
            activate = info.HasBlacksmithUnlockToSee() || info.HasWitchUnlockToSee() || info.HasRivalUnlockToSee() || info.HasHawkerUnlockToSee() || info.HasBankerUnlockToSee();
            bool other;

            // Each loop sets activate only when the seen index lies in range and that index is
            // available. For example, a shop-seen value of 2 with shop 2 available lights the
            // signal, while a value of 5 never matches.
            for (int i = 0; i < 4; i++)
            {
                other = i == info.GetShopSeen() && info.IsShopAvailable(i);
                activate |= other;
            }

            for (int i = 0; i < 3; i++)
            {
                other = i == info.GetSalesBoxSeen() && info.IsSalesBoxAvailable(i);
                activate |= other;
            }

            for (int i = 0; i < 3; i++)
            {
                other = i == info.GetCashMachineSeen() && info.IsCashMachineAvailable(i);
                activate |= other;
            }

            for (int i = 0; i < 3; i++)
            {
                other = i == info.GetBedSeen() && info.IsBedAvailable(i);
                activate |= other;
            }

            for (int i = 0; i < 3; i++)
            {
                other = i == info.GetBedChestSeen() && info.IsBedChestAvailable(i);
                activate |= other;
            }
        }
        

        gameObjectWarningSignal.SetActive(activate);
    }

    protected override void OnOption1Selected()
    {
        // Panels are re-enabled first because ShowDialogs turned them off.
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToTownboardStaffPanel();
    }

    protected override void OnOption2Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToTownboardShopPanel();
    }

    public string GetInstantActionText() => Localization.Get("GUI/ACTION_TRIGGER_READ");

    public string GetLongPressedActionText()
    {
        return null;
    }

    public bool IsInstantActionBlocked() => false;

    public bool IsLongPressedActionBlocked()
    {
        // The long press is always blocked, so only the read action applies.
        return true;
    }
}
