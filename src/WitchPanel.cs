/*
 * Hosts the witch's two sub-panels and switches between them: potion crafting and enchantments.
 * The _inPotionsPanel flag and the animator bool "EnchantmentOpen" record which one is showing.
 * Every input handler first runs the InventoryPanel base logic, then sends the input to whichever
 * sub-panel is active, passing itself so the sub-panel can reach it. The triggers switch views: a
 * right-trigger value of 0 moves from potions to enchantments, and a left-trigger value of 0 moves
 * back, but only when the enchantments panel agrees to close. Opening hides every HUD except money
 * and makes sure the witch pet is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using I2.Loc;

public class WitchPanel : InventoryPanel {

    [Header("-Witch Panel")]
    public WitchPotionsPanel panelWitchPotions;
    public WitchEnchantmentsPanel panelWitchEnchantments;
    private List<GameObject> _enchantableItems = new List<GameObject>();

    /// <summary>
    /// True while input goes to the potions sub-panel and false while it goes to enchantments; the
    /// input handlers branch on it. It starts false until something sets it.
    /// </summary>
    bool _inPotionsPanel;

    int _minEnchantableIndex;
    int _currentSlot;

    protected override void Awake()
    {
        base.Awake();
    }

    public void EnablePotions() {
        _inPotionsPanel = true;
        animator.SetBool("EnchantmentOpen", false);
        this.panelWitchPotions.Enable(this);
    }

    public void EnableEnchantments() {
        _inPotionsPanel = false;
        animator.SetBool("EnchantmentOpen", true);
        this.panelWitchEnchantments.Enable(this);

        MoonlighterAnalytics.WitchOpenEnchantmentPanelLogEvent();
    }

    public override void Enable() {
        HUDManager.Instance.HideAllHUDSExceptMoney();
        base.Enable();

        WitchInteractive witch = FindObjectOfType<WitchInteractive>();
        // FindObjectOfType returns the first active WitchInteractive in the scene. The pet is
        // activated only when it is not already active.
        if (!witch.IsWitchPetActive())
            witch.ActivateWitchPet();

        MasterAudio.PlaySound("witch_open_gui");

        MoonlighterAnalytics.WitchOpenPanelLogEvent();
    }

    public override void Disable() {
        HUDManager.Instance.ShowAll();
        base.Disable();

        this.panelWitchPotions.Disable();
        this.panelWitchEnchantments.Disable();
        // Resets the animator and sets _inPotionsPanel back to true, so the panel is left in the
        // potions state after closing.
        ShowEnchantments(false);

        MoonlighterAnalytics.WitchClosePanelLogEvent();
    }

    void ShowEnchantments(bool show)
    {
        animator.SetBool("EnchantmentOpen", show);
        _inPotionsPanel = !show;

        MoonlighterAnalytics.WitchOpenEnchantmentPanelLogEvent();
    }

    #region INPUTS
    public override bool OnAButtonPressed(bool repeated)
    {
        // A press is ignored when the base class rejects it and when it is a held-button repeat,
        // so holding A triggers the action only once.
        if (!base.OnAButtonPressed(repeated) || repeated)
            return false;

        if (_inPotionsPanel) panelWitchPotions.OnAButtonPressed();
        else panelWitchEnchantments.OnAButtonPressed();

        return true;
    }

    public override bool OnBButtonPressed()
    {
        // In enchantments, a B press the sub-panel did not use tries to close that sub-panel and
        // return to potions. It reports true even if the close is refused, so B never reaches the
        // base class from enchantments. In potions, an unused B goes to the base class. When a
        // sub-panel used the press, false is returned.
        if(!_inPotionsPanel && !panelWitchEnchantments.OnBButtonPressed())
        {
            if (panelWitchEnchantments.Disable())
            {
                ShowEnchantments(false);
                panelWitchPotions.Enable(this);
            }

            return true;
        }
        else if(_inPotionsPanel && !panelWitchPotions.OnBButtonPressed())
        {
            return base.OnBButtonPressed();
        }
        return false;
    }

    public override bool OnYButtonPressed()
    {
        // From enchantments, Y does nothing unless the enchantments panel agrees to close. If it
        // does, "ForceInit" resets the animator before the base Y handling runs.
        if(!_inPotionsPanel)
        {
            if (!panelWitchEnchantments.Disable())
                return false;
            else
                animator.SetTrigger("ForceInit");
        }

        return base.OnYButtonPressed();
    }

    public override bool OnXButtonPressed()
    {
        if (_inPotionsPanel)
            panelWitchPotions.OnXButtonPressed();
        else
            panelWitchEnchantments.OnXButtonPressed();

        return base.OnXButtonPressed();
    }

    public override bool OnRightStickMove(Vector2 lastValue)
    {
        // A zero stick vector is ignored. Only the enchantments panel reacts to the right stick.
        if (!base.OnRightStickMove(lastValue) || lastValue == Vector2.zero)
            return false;

        if (!_inPotionsPanel)
            panelWitchEnchantments.OnRightStickChanged(lastValue);

        return true;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (!base.OnLeftBumperButtonPressed())
            return false;

        if (!_inPotionsPanel)
            panelWitchEnchantments.OnLeftBumperPressed();

        return true;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (!base.OnRightBumperButtonPressed())
            return false;

        if (!_inPotionsPanel)
            panelWitchEnchantments.OnRightBumperPressed();

        return true;
    }

    public override bool OnRightTriggerChange(float lastValue)
    {
        if (!base.OnRightTriggerChange(lastValue))
            return false;

        // Acts only when the reported value is exactly 0 and potions are showing. The view flag
        // flips first, then the potions panel is closed and the enchantments panel is opened.
        if(lastValue == 0f && _inPotionsPanel)
        {
            ShowEnchantments(true);
            panelWitchPotions.Disable();
            panelWitchEnchantments.Enable(this);
        }

        return true;
    }

    public override bool OnLeftTriggerChange(float lastValue)
    {
        if (!base.OnLeftTriggerChange(lastValue))
            return false;

        // Thanks to short-circuiting, enchantments Disable is called only when the value is 0 and
        // enchantments are showing. The switch to potions happens only when it returns true.
        if(lastValue == 0 && !_inPotionsPanel && panelWitchEnchantments.Disable())
        {
            ShowEnchantments(false);
            panelWitchPotions.Enable(this);
        }

        return true;
    }
    #endregion
}
