/*
 * Builds the controls tab of the options menu. It holds two parallel groups of rebinding rows, one
 * for gamepad and one for keyboard, and the device selector shows one group and hides the other.
 * Awake wires up navigation between the reset button, the selector and each group's first row,
 * along with the scroll-arrow toggles. RefreshActions pushes the live gameplay and GUI action
 * objects into every row; it runs on Select, on any binding change and shortly after a reset. Save
 * writes both action sets out.
 */
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin.Languages;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionsControlTabContent : OptionsTabContent
{
    [System.Serializable]
    public class BindingSelectables
    {
        /// <summary>
        /// Root shown or hidden by the device selector; for the keyboard group a null parent means
        /// the group is absent, and every method skips it.
        /// </summary>
        public GameObject parent;

        [Space]
        public ScrollRect scroll;
        /// <summary>
        /// Scroll hints: movementUp hides the up arrow and movePageDown hides the down arrow when
        /// selected, while secondaryAttack and back show them again.
        /// </summary>
        public Image imageArrowUp;
        public Image imageArrowDown;

        [Space]
        public OptionsControlSelectable movementUp;
        public OptionsControlSelectable movementDown;
        public OptionsControlSelectable movementLeft;
        public OptionsControlSelectable movementRight;

        [Space]
        public OptionsControlSelectable mainAttack;
        public OptionsControlSelectable secondaryAttack;
        public OptionsControlSelectable roll;
        public OptionsControlSelectable inventory;
        public OptionsControlSelectable usePotion;
        public OptionsControlSelectable changeWeapon;
        public OptionsControlSelectable pendantShortcut;
        public OptionsControlSelectable map;

        [Space]
        public OptionsControlSelectable interact;
        public OptionsControlSelectable back;
        public OptionsControlSelectable close;
        public OptionsControlSelectable wishlist;

        public OptionsControlSelectable movePanelLeft;
        public OptionsControlSelectable movePanelRight;
        public OptionsControlSelectable moveTabLeft;
        public OptionsControlSelectable moveTabRight;
        public OptionsControlSelectable movePageUp;
        public OptionsControlSelectable movePageDown;
    }

    /// <summary>
    /// Shared button visuals; Awake hands them to the gamepad group only.
    /// </summary>
    public List<OptionsControlGamePadButton> gamepadButtons;

    public SelectableEvents buttonReset;

    public HorizontalOptionSelector dropdownDevice;

    public BindingSelectables gamePadSelectables;

    public BindingSelectables keyboardSelectables;

    #region UNITY CALLS
    /// <summary>
    /// Gives every row of the group the same list. A row added to BindingSelectables needs a line
    /// here and in RefreshActions.
    /// </summary>
    private void SetGamePadButtons(BindingSelectables bindingSelectables)
    {
        bindingSelectables.movementUp.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movementDown.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movementLeft.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movementRight.SetGamepadButtons(gamepadButtons);

        bindingSelectables.mainAttack.SetGamepadButtons(gamepadButtons);
        bindingSelectables.secondaryAttack.SetGamepadButtons(gamepadButtons);
        bindingSelectables.roll.SetGamepadButtons(gamepadButtons);
        bindingSelectables.inventory.SetGamepadButtons(gamepadButtons);
        bindingSelectables.usePotion.SetGamepadButtons(gamepadButtons);
        bindingSelectables.changeWeapon.SetGamepadButtons(gamepadButtons);
        bindingSelectables.pendantShortcut.SetGamepadButtons(gamepadButtons);
        bindingSelectables.map.SetGamepadButtons(gamepadButtons);

        bindingSelectables.interact.SetGamepadButtons(gamepadButtons);
        bindingSelectables.back.SetGamepadButtons(gamepadButtons);
        bindingSelectables.close.SetGamepadButtons(gamepadButtons);
        bindingSelectables.wishlist.SetGamepadButtons(gamepadButtons);

        bindingSelectables.movePanelLeft.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movePanelRight.SetGamepadButtons(gamepadButtons);
        bindingSelectables.moveTabLeft.SetGamepadButtons(gamepadButtons);
        bindingSelectables.moveTabRight.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movePageUp.SetGamepadButtons(gamepadButtons);
        bindingSelectables.movePageDown.SetGamepadButtons(gamepadButtons);
    }

    private void Awake()
    {
        SetGamePadButtons(gamePadSelectables);

        // Static event, so a rebinding on any row refreshes the labels of both groups.
        OptionsControlSelectable.OnBindingChange += OptionsControlSelectable_OnBindingChange;

        SelectableEvents events;

        if (dropdownDevice)
        {
            events = dropdownDevice.GetOrAddComponent<SelectableEvents>();
            // Moving down from the device selector enters the visible group at its first row;
            // moves are ignored while Select runs.
            events.OnMoveEvent += (dir) =>
            {
                if (_isInSelect)
                    return;

                if (dir.y < 0)
                {
                    // Index 0 is the gamepad group; any other index means keyboard, and without a
                    // keyboard group the move does nothing.
                    if (dropdownDevice.Index == 0)
                        gamePadSelectables.movementUp.Select();
                    else if (keyboardSelectables != null && keyboardSelectables.parent != null)
                        keyboardSelectables.movementUp.Select();
                }
            };

            // Index 0 shows the gamepad rows and hides the keyboard rows; any other index does the
            // reverse.
            dropdownDevice.OnIndexChange += (index) =>
            {
                gamePadSelectables.parent.SetActive(index == 0);

                if (keyboardSelectables != null && keyboardSelectables.parent)
                    keyboardSelectables.parent.SetActive(!(index == 0));
            };
        }

        // Down from the reset button goes to the device selector if there is one, otherwise
        // straight to the first gamepad row.
        events = buttonReset.GetOrAddComponent<SelectableEvents>();
        events.OnMoveEvent += (dir) =>
        {
            if (dir.y < 0)
            {
                if (dropdownDevice)
                    dropdownDevice.Select();
                else
                    gamePadSelectables.movementUp.Select();
            }
        };

        InitSelectables(gamePadSelectables);

        if (keyboardSelectables != null && keyboardSelectables.parent != null)
            InitSelectables(keyboardSelectables);

        buttonReset.OnClickEvent += OnReset;
    }

    /// <summary>
    /// Restores default gameplay and GUI bindings. Input is blocked and the selection cleared
    /// first. After 0.3 s the rows are refreshed, focus returns to the reset button and input is
    /// unblocked. The unblock happens only inside that callback, so removing it leaves the panel
    /// locked.
    /// </summary>
    private void OnReset()
    {
        GUIManager.Instance.optionsPanel.blockInput = true;
        EventSystem.current.SetSelectedGameObject(null);
        InputActionsManager.Instance.actions.Reset();
        GUIManager.Instance.input.Reset();
        InputActionsManager.Instance.actions.Reset();
        GUIManager.Instance.input.Reset();

        DOVirtual.DelayedCall(0.3f, () =>
        {
            RefreshActions();
            EventSystem.current.SetSelectedGameObject(buttonReset.gameObject);
            GUIManager.Instance.optionsPanel.blockInput = false;
        });

    }

    /// <summary>
    /// Adds navigation and arrow hooks to one group; up from movementUp leaves for the selector, or
    /// the reset button without one. Each call adds further handlers to the same components, so it
    /// runs once per group.
    /// </summary>
    private void InitSelectables(BindingSelectables selectables)
    {
        // up
        SelectableEvents selectableEvents = selectables.movementUp.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { selectables.imageArrowUp.enabled = false; };
        selectableEvents.OnMoveEvent += (dir) =>
        {
            if (dir.y > 0)
            {
                if (dropdownDevice)
                    dropdownDevice.Select();
                else
                    buttonReset.GetComponent<Selectable>().Select();
            }
        };

        selectableEvents = selectables.secondaryAttack.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { selectables.imageArrowUp.enabled = true; };

        // down
        selectableEvents = selectables.movePageDown.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { selectables.imageArrowDown.enabled = false; };

        selectableEvents = selectables.back.GetOrAddComponent<SelectableEvents>();
        selectableEvents.OnSelectEvent += () => { selectables.imageArrowDown.enabled = true; };
    }

    private void OptionsControlSelectable_OnBindingChange()
    {
        RefreshActions();
    }
    #endregion

    /// <summary>
    /// Rebuilds the layout and refreshes the rows at once, then blocks input. After 0.2 s it
    /// focuses the selector if it is active in the hierarchy, otherwise the first gamepad row, and
    /// unblocks input in that same callback.
    /// </summary>
    public override void Select()
    {
        _isInSelect = true;
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetRectTransform());
        RefreshActions();

        GUIManager.Instance.optionsPanel.blockInput = true;
        if (dropdownDevice && dropdownDevice.gameObject.activeInHierarchy)
        {
            DOVirtual.DelayedCall(0.2f, () =>
            {
                dropdownDevice.Select();
                GUIManager.Instance.optionsPanel.blockInput = false;
            });
            // Runs before the delayed focus, so this branch reopens the tab on index 0, the
            // gamepad group.
            dropdownDevice.SetIndex(0);
        }
        else
        {
            DOVirtual.DelayedCall(0.2f, () =>
            {
                gamePadSelectables.movementUp.Select();
                GUIManager.Instance.optionsPanel.blockInput = false;
            });
        }
        _isInSelect = false;
    }

    /// <summary>
    /// True only during the synchronous part of Select; read by the selector's move handler.
    /// </summary>
    private bool _isInSelect;

    private void RefreshActions()
    {
        RefreshActions(gamePadSelectables);

        if (keyboardSelectables != null && keyboardSelectables.parent != null)
            RefreshActions(keyboardSelectables);
    }

    /// <summary>
    /// Pairs rows with actions by this code, not by name: for example, secondaryAttack takes
    /// Action3 and pendantShortcut takes Action2. The first twelve rows use gameplay actions; the
    /// last ten use GUIManager.input.
    /// </summary>
    private void RefreshActions(BindingSelectables selectables)
    {
        HeroMerchantActions actions = InputActionsManager.Instance.actions;
        GUIActions guiActions = GUIManager.Instance.input;

        selectables.movementUp.SetAction(actions.LeftStickUp);
        selectables.movementDown.SetAction(actions.LeftStickDown);
        selectables.movementLeft.SetAction(actions.LeftStickLeft);
        selectables.movementRight.SetAction(actions.LeftStickRight);

        selectables.mainAttack.SetAction(actions.Action1);
        selectables.pendantShortcut.SetAction(actions.Action2);
        selectables.secondaryAttack.SetAction(actions.Action3);
        selectables.inventory.SetAction(actions.Action4);
        selectables.changeWeapon.SetAction(actions.LeftBumper);
        selectables.roll.SetAction(actions.LeftTrigger);
        selectables.usePotion.SetAction(actions.RightTrigger);
        selectables.map.SetAction(actions.ButtonSelect);

        selectables.interact.SetAction(guiActions.Action1);
        selectables.back.SetAction(guiActions.Action2);
        selectables.close.SetAction(guiActions.Action4);
        selectables.wishlist.SetAction(guiActions.Action3);

        selectables.movePanelLeft.SetAction(guiActions.LeftTrigger);
        selectables.movePanelRight.SetAction(guiActions.RightTrigger);
        selectables.moveTabLeft.SetAction(guiActions.LeftBumper);
        selectables.moveTabRight.SetAction(guiActions.RightBumper);
        selectables.movePageUp.SetAction(guiActions.RightStickUp);
        selectables.movePageDown.SetAction(guiActions.RightStickDown);
    }



    /// <summary>
    /// Nothing to load; the rows read the live action sets whenever RefreshActions runs.
    /// </summary>
    public override void Load()
    {
    }

    /// <summary>
    /// Stores the gameplay and GUI bindings under separate keys, then asks the button platform
    /// manager to refresh.
    /// </summary>
    public override void Save()
    {
        GameManager.SaveBindings("bindings", InputActionsManager.Instance.actions.Save());

        GameManager.SaveGUIBindings("guiBindings", GUIManager.Instance.input.Save());

        GUIManager.Instance.buttonPlatformManager.RefrestForCurrentPlatform();
    }
}
