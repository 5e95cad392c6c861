using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;
using InControl;
using EvsaLin;
using EvsaLin.Platforms;

public class OptionsControlSelectable : OptionsSelectable
{
    public static event Action OnBindingChange;
    public Image imageButtonPreview;
    public Text textButtonPreview;
    public Image imageFill;
    public bool forceDevice;
    public bool isGUI;
    
    private PlayerAction _action;
    private BindingSource _binding;
    private BindingListenOptions _listenOptions;
    private OptionsControlGamePadButton _gamepadButton;
    private SupportedControllerLayout _lastPlatform;
    private List<OptionsControlGamePadButton> _gamepadButtons;
    private PlayerActionSet _playerActionSet;
    private Tween _delayedCallStopListening;

    protected override void Awake()
    {
        base.Awake();

        _selectableEvents.OnClickEvent += SelectableEvents_OnClickEvent;

        _listenOptions = new BindingListenOptions();
        _listenOptions.IncludeControllers = forceDevice;
        _listenOptions.IncludeUnknownControllers = forceDevice;
        _listenOptions.IncludeKeys = !forceDevice;
        _listenOptions.IncludeMouseButtons = !forceDevice;
        _listenOptions.IncludeMouseScrollWheel = !forceDevice;
        _listenOptions.IncludeModifiersAsFirstClassKeys = true;
        _listenOptions.AllowDuplicateBindingsPerSet = true;
        _listenOptions.RejectRedundantBindings = false;
        _listenOptions.OnBindingAdded = ListenOptions_OnBindingAdded;
        _listenOptions.OnBindingFound = ListenOptions_OnBindingFound;
        _listenOptions.OnBindingRejected = ListenOptions_OnBindingRejected;

        ButtonPlatformIconManager.OnPlatformChange += ButtonPlatformIconManager_OnPlatformChange;
        _lastPlatform = SupportedControllerLayout.XBOX_ONE;

        if (isGUI)
            _playerActionSet = GUIManager.Instance.input;
        else
            _playerActionSet = InputActionsManager.Instance.actions;
    }

    void ButtonPlatformIconManager_OnPlatformChange(SupportedControllerLayout platform)
    {
        switch (platform)
        {
            case SupportedControllerLayout.KEYBOARD:
                break;
            case SupportedControllerLayout.COUNT:
                break;
            default:
                _lastPlatform = platform;
                if (_binding != null && _binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                {
                    SetAction(_action);
                }
                break;
        }
    }

    public void SetGamepadButtons(List<OptionsControlGamePadButton> gamepadButtons)
    {
        _gamepadButtons = gamepadButtons;
    }

    public void SetAction(PlayerAction action)
    {
        _action = action;
        _binding = null;
        ButtonPlatformIconManager platformManager = GUIManager.Instance.GetComponent<ButtonPlatformIconManager>();

        foreach (var control in action.UnfilteredBindings)
        {
            if (!forceDevice)
            {
                KeyBindingSource keyBinding = control as KeyBindingSource;
                if (keyBinding != null)
                {
                    _binding = control;
                    break;
                }

                MouseBindingSource mouseBinding = control as MouseBindingSource;
                if (mouseBinding != null)
                {
                    _binding = control;
                    break;
                }
            }
            else
            {
                if (platformManager.currentPlatform == SupportedControllerLayout.GENERIC)
                {
                    UnknownDeviceBindingSource anyXInputBinding = control as UnknownDeviceBindingSource;
                    if (anyXInputBinding != null)
                    {
                        _binding = control;
                        break;
                    }
                }
                else
                {
                    DeviceBindingSource deviceBinding = control as DeviceBindingSource;
                    if (deviceBinding != null)
                    {
                        if(_gamepadButtons != null && _gamepadButtons.Count > 0)
                        {
                            if (_gamepadButton != null)
                            {
                                _gamepadButton.SetSelectable(null);
                            }

                            _gamepadButton = _gamepadButtons.Find(x => new List<string>(x.buttonName.Split(';')).Contains(deviceBinding.Control.ToString()));
                            if (_gamepadButton != null)
                            {
                                _gamepadButton.SetSelectable(GetComponent<SelectableEvents>());
                            }
                        }

                        _binding = control;
                        break;
                    }
                }
            }
        }

        SupportedControllerLayout platform = GUIManager.Instance.buttonPlatformManager.currentPlatform;
        if (!forceDevice)
            platform = SupportedControllerLayout.KEYBOARD;
        else if (platform == SupportedControllerLayout.KEYBOARD)
            platform = SupportedControllerLayout.XBOX_ONE;

        Sprite s;
        string t;
        GUIManager.Instance.buttonPlatformManager.GetButtonRepresentation(_action, out s, out t, platform);
        imageButtonPreview.sprite = s;
        textButtonPreview.text = t;
        imageButtonPreview.enabled = _binding != null;
        textButtonPreview.enabled = _binding != null;
    }

    protected override void SelectableEvents_OnDeselectEvent()
    {
        base.SelectableEvents_OnDeselectEvent();
    }

    protected override void SelectableEvents_OnSelectEvent()
    {
        base.SelectableEvents_OnSelectEvent();
    }

    private void SelectableEvents_OnClickEvent()
    {
        if (_action.IsListeningForBinding)
            return;

        _action.ListenOptions = _listenOptions;
        _action.ListenForBindingReplacing(_binding);

        imageButtonPreview.DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        textButtonPreview.DOFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        imageFill.enabled = true;
        imageFill.fillAmount = 1;

        _delayedCallStopListening = imageFill.DOFillAmount(0f, 4f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(StopListeningAction);
        GUIManager.Instance.optionsPanel.blockInput = true;
        GetComponent<Selectable>().enabled = false;

        InputManager.OnDeviceDetached += InputManager_OnDeviceDetached;
    }

    void InputManager_OnDeviceDetached(InputDevice obj)
    {
        InputManager.OnDeviceDetached -= InputManager_OnDeviceDetached;

        if (obj == _action.ActiveDevice)
        {
            StopListeningAction();
        }
    }

    private void StopListeningAction()
    {
        GetComponent<Selectable>().enabled = true;
        _action.StopListeningForBinding();
        if (_delayedCallStopListening != null)
            _delayedCallStopListening.Kill();

        _delayedCallStopListening = null;
        imageFill.enabled = false;
        imageButtonPreview.DOKill();
        imageButtonPreview.DOFade(1, 0.1f);
        textButtonPreview.DOKill();
        textButtonPreview.DOFade(1, 0.1f);
        DOVirtual.DelayedCall(0.2f, delegate { GUIManager.Instance.optionsPanel.blockInput = false; },true);
    }

    void ListenOptions_OnBindingAdded(PlayerAction arg1, BindingSource arg2)
    {
        if (arg2 != null)
            Debug.LogFormat("OptionsControlSelectable.ListenOptions_OnBindingAdded - ({0}, {1}) - ({2}, {3})", _action.Name, _binding != null ? _binding.Name : "NULL", arg1.Name, arg2.Name);

        PlayerAction action = GetActionFromBinding(_action, arg2);
        Debug.LogFormat("OptionsControlSelectable.ListenOptions_OnBindingAdded - {0}" , action != null ? action.Name : "NULL");

        if (action != null)
        {
            action.RemoveBinding(arg2);
            action.InsertBindingAt(0, _binding);
        }

        StopListeningAction();

        StartCoroutine(ThrowEventOnNextFrame(OnBindingChange));
    }

    IEnumerator ThrowEventOnNextFrame(Action callback)
    {
        yield return null;

        if (callback != null)
            callback();
    }

    PlayerAction GetActionFromBinding(PlayerAction actionToIgnore, BindingSource targetBinding)
    {
        ButtonPlatformIconManager platformManager = GUIManager.Instance.GetComponent<ButtonPlatformIconManager>();
        foreach (var action in _playerActionSet.Actions)
        {
            if (actionToIgnore == action)
                continue;

            foreach (var binding in action.UnfilteredBindings)
            {
                if (targetBinding == binding)
                {
                    if (forceDevice && binding is DeviceBindingSource ||
                        !forceDevice && (binding is KeyBindingSource || binding is MouseBindingSource))
                    {
                        return action;
                    }
                }
            }
        }

        return null;
    }

    void ListenOptions_OnBindingRejected(PlayerAction arg1, BindingSource arg2, BindingSourceRejectionType arg3)
    {
    }

    bool ListenOptions_OnBindingFound(PlayerAction arg1, BindingSource binding)
    {
#if UNITY_STANDALONE_WIN || UNITY_EDITOR
        if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
        {
            InputControlType control = (binding as DeviceBindingSource).Control;
            switch (control)
            {
                case InputControlType.None:
                case InputControlType.LeftStickUp:
                case InputControlType.LeftStickDown:
                case InputControlType.LeftStickLeft:
                case InputControlType.LeftStickRight:
                case InputControlType.RightStickLeft:
                case InputControlType.RightStickRight:
                case InputControlType.Start:
                case InputControlType.System:
                case InputControlType.Options:
                case InputControlType.Pause:
                case InputControlType.Menu:
                case InputControlType.Share:
                case InputControlType.View:
                case InputControlType.LeftStickX:
                case InputControlType.LeftStickY:
                case InputControlType.RightStickX:
                case InputControlType.RightStickY:
                case InputControlType.DPadX:
                case InputControlType.DPadY:
                    return false;
            }
        }
        else if (binding.BindingSourceType == BindingSourceType.KeyBindingSource)
        {
            KeyBindingSource keyBinding = (binding as KeyBindingSource);
            KeyCombo combo = keyBinding.Control;
            switch (combo.GetInclude(0))
            {
                case Key.Escape:
                case Key.Return:
                case Key.PadEnter:
                    return false;
            }
        }
        else if (binding.BindingSourceType == BindingSourceType.MouseBindingSource)
        {
            MouseBindingSource mouseBinding = binding as MouseBindingSource;
            if (mouseBinding != null)
            {
                if (mouseBinding.Control == Mouse.NegativeX ||
                    mouseBinding.Control == Mouse.NegativeY ||
                    mouseBinding.Control == Mouse.PositiveX ||
                    mouseBinding.Control == Mouse.PositiveY)
                {
                    return false;
                }
            }
        }
#endif
        return true;
    }
}
