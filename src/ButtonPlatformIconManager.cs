/*
 * Keeps on-screen button prompts in step with the input device the player last used. Registered
 * prompt configs are stored in two lists: one for image/text prompts and one for sprite/outline
 * prompts. When the layout changes, callbacks for input type and active device raise the static
 * OnPlatformChange event, which this instance itself listens to. That updates currentPlatform and
 * redraws every registered config. Each redraw resolves the config's action name to a
 * PlayerAction, then asks GetButtonRepresentation to pick a sprite and text from that action's
 * bindings for the layout; Awake must run before any registration because it creates the lists.
 */
using System;
using System.Collections.Generic;
using EvsaLin;
using EvsaLin.Platforms;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ButtonPlatformIconManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to wake replaces any earlier one.
	/// </summary>
	public static ButtonPlatformIconManager Instance;

	/// <summary>
	/// Static, so every subscriber hears a change raised by any instance; Awake subscribes this
	/// class's own handler, and raising the event is what actually stores the new layout and
	/// redraws.
	/// </summary>
	public static event Action<SupportedControllerLayout> OnPlatformChange;

	/// <summary>
	/// Starts as KEYBOARD in Awake; only the four layouts handled in the switches below redraw
	/// anything, so GENERIC leaves prompts as they were.
	/// </summary>
	public SupportedControllerLayout currentPlatform;

	private List<ButtonSwitchConfig> _buttonConfigs;

	private List<ButtonSpriteConfig> _buttonSpriteConfigs;

	/// <summary>
	/// Built once in Awake from buttonSprites.buttons; when two entries share a button, the first
	/// one is kept.
	/// </summary>
	private Dictionary<InputControlType, ControllerButtonsEntry> _buttonToSprites;

	private Dictionary<InputControlType, ControllerButtonsEntry> _buttonToOutlineSprites;

	/// <summary>
	/// Lookups go through its indexers by keyboard include, mouse control and device control; each
	/// controller entry's sprites array is indexed by the layout's numeric value.
	/// </summary>
	public ControllerButtons buttonSprites;

	public Sprite buttonOutlineSprite;

	public Sprite keyboardSprite;

	public Sprite triggerSprite;

	private void Awake()
	{
		_buttonConfigs = new List<ButtonSwitchConfig>();
		_buttonSpriteConfigs = new List<ButtonSpriteConfig>();
		_buttonToSprites = new Dictionary<InputControlType, ControllerButtonsEntry>();
		for (int i = 0; i < buttonSprites.buttons.Length; i++)
		{
			ControllerButtonsEntry entry = buttonSprites.buttons[i];
			if (!_buttonToSprites.ContainsKey(entry.button))
			{
				_buttonToSprites.Add(entry.button, entry);
			}
		}
		Instance = this;
		currentPlatform = SupportedControllerLayout.KEYBOARD;
		// Subscribing here needs InputActionsManager.Instance to exist already, so that manager
		// must wake first.
		InputActionsManager.Instance.actions.OnLastInputTypeChanged += HeroMerchantActions_OnLastInputTypeChanged;
		InputManager.OnActiveDeviceChanged += InputManager_OnActiveDeviceChanged;
		OnPlatformChange += ButtonPlatformIconManager_OnPlatformChange;
		OptionsControlSelectable.OnBindingChange += OptionsControlSelectable_OnBindingChange;
	}

	/// <summary>
	/// A rebinding changes which control an action maps to, so every prompt is redrawn with the
	/// layout unchanged.
	/// </summary>
	private void OptionsControlSelectable_OnBindingChange()
	{
		ButtonPlatformIconManager_OnPlatformChange(currentPlatform);
	}

	private void OnDestroy()
	{
		// The input manager may already be gone during teardown, hence the check; the static
		// events are unsubscribed unconditionally so a destroyed instance is not called back.
		if (InputActionsManager.Instance != null)
		{
			InputActionsManager.Instance.actions.OnLastInputTypeChanged -= HeroMerchantActions_OnLastInputTypeChanged;
		}
		InputManager.OnActiveDeviceChanged -= InputManager_OnActiveDeviceChanged;
		OnPlatformChange -= ButtonPlatformIconManager_OnPlatformChange;
		OptionsControlSelectable.OnBindingChange -= OptionsControlSelectable_OnBindingChange;
	}

	/// <summary>
	/// The new config is added and then every registered config is redrawn, not just this one, so
	/// it shows the current layout at once.
	/// </summary>
	public void RegisterButton(ButtonSwitchConfig reg)
	{
		_buttonConfigs.Add(reg);
		switch (currentPlatform)
		{
		case SupportedControllerLayout.KEYBOARD:
			ChangeAllButtonIconsToKeyboardIcon();
			break;
		case SupportedControllerLayout.XBOX_ONE:
			ChangeAllButtonIconsToXboxGamepadIcon();
			break;
		case SupportedControllerLayout.PLAYSTATION_4:
			ChangeAllButtonIconsToPlayStationIcon();
			break;
		case SupportedControllerLayout.SWITCH:
			ChangeAllButtonIconsToSwitchIcon();
			break;
		}
	}

	public void RegisterButtonSprite(ButtonSpriteConfig reg)
	{
		_buttonSpriteConfigs.Add(reg);
		switch (currentPlatform)
		{
		case SupportedControllerLayout.KEYBOARD:
			ChangeAllButtonIconsToKeyboardIcon();
			break;
		case SupportedControllerLayout.XBOX_ONE:
			ChangeAllButtonIconsToXboxGamepadIcon();
			break;
		case SupportedControllerLayout.PLAYSTATION_4:
			ChangeAllButtonIconsToPlayStationIcon();
			break;
		case SupportedControllerLayout.SWITCH:
			ChangeAllButtonIconsToSwitchIcon();
			break;
		}
	}

	/// <summary>
	/// Only removes from the list; the config keeps whatever sprite and text it last received.
	/// </summary>
	public void UnregisterButton(ButtonSwitchConfig reg)
	{
		_buttonConfigs.Remove(reg);
	}

	public void UnregisterButtonSprite(ButtonSpriteConfig reg)
	{
		_buttonSpriteConfigs.Remove(reg);
	}

	/// <summary>
	/// Sets the layout and redraws without raising OnPlatformChange, so calling it directly
	/// notifies no other subscriber.
	/// </summary>
	public void ButtonPlatformIconManager_OnPlatformChange(SupportedControllerLayout platform)
	{
		currentPlatform = platform;
		RefrestForCurrentPlatform();
	}

	/// <summary>
	/// Layouts other than the four listed, such as GENERIC, fall through and change nothing.
	/// </summary>
	public void RefrestForCurrentPlatform()
	{
		switch (currentPlatform)
		{
		case SupportedControllerLayout.KEYBOARD:
			ChangeAllButtonIconsToKeyboardIcon();
			break;
		case SupportedControllerLayout.XBOX_ONE:
			ChangeAllButtonIconsToXboxGamepadIcon();
			break;
		case SupportedControllerLayout.PLAYSTATION_4:
			ChangeAllButtonIconsToPlayStationIcon();
			break;
		case SupportedControllerLayout.SWITCH:
			ChangeAllButtonIconsToSwitchIcon();
			break;
		}
	}

	/// <summary>
	/// Each of these four methods walks both lists and forwards every config with a fixed layout;
	/// the one-line helpers below only pick the overload by config type.
	/// </summary>
	public void ChangeAllButtonIconsToXboxGamepadIcon()
	{
		foreach (ButtonSwitchConfig buttonConfig in _buttonConfigs)
		{
			ChangeButtonToXbox(buttonConfig);
		}
		foreach (ButtonSpriteConfig buttonSpriteConfig in _buttonSpriteConfigs)
		{
			ChangeButtonToXbox(buttonSpriteConfig);
		}
	}

	public void ChangeAllButtonIconsToKeyboardIcon()
	{
		foreach (ButtonSwitchConfig buttonConfig in _buttonConfigs)
		{
			ChangeButtonToKeyboard(buttonConfig);
		}
		foreach (ButtonSpriteConfig buttonSpriteConfig in _buttonSpriteConfigs)
		{
			ChangeButtonToKeyboard(buttonSpriteConfig);
		}
	}

	public void ChangeAllButtonIconsToPlayStationIcon()
	{
		foreach (ButtonSwitchConfig buttonConfig in _buttonConfigs)
		{
			ChangeButtonToPlayStation(buttonConfig);
		}
		foreach (ButtonSpriteConfig buttonSpriteConfig in _buttonSpriteConfigs)
		{
			ChangeButtonToPlayStation(buttonSpriteConfig);
		}
	}

	public void ChangeAllButtonIconsToSwitchIcon()
	{
		foreach (ButtonSwitchConfig buttonConfig in _buttonConfigs)
		{
			ChangeButtonToSwitch(buttonConfig);
		}
		foreach (ButtonSpriteConfig buttonSpriteConfig in _buttonSpriteConfigs)
		{
			ChangeButtonToSwitch(buttonSpriteConfig);
		}
	}

	private void ChangeButtonToKeyboard(ButtonSwitchConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.KEYBOARD);
	}

	private void ChangeButtonToXbox(ButtonSwitchConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.XBOX_ONE);
	}

	private void ChangeButtonToPlayStation(ButtonSwitchConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.PLAYSTATION_4);
	}

	private void ChangeButtonToSwitch(ButtonSwitchConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.SWITCH);
	}

	private void ChangeButtonToKeyboard(ButtonSpriteConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.KEYBOARD);
	}

	private void ChangeButtonToXbox(ButtonSpriteConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.XBOX_ONE);
	}

	private void ChangeButtonToPlayStation(ButtonSpriteConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.PLAYSTATION_4);
	}

	private void ChangeButtonToSwitch(ButtonSpriteConfig config)
	{
		ChangeButtonToPlatform(config, SupportedControllerLayout.SWITCH);
	}

	/// <summary>
	/// The action is looked up in the GUI or player action set according to the config's target;
	/// with any other target, or a name that resolves to nothing, the config is left untouched.
	/// </summary>
	private void ChangeButtonToPlatform(ButtonSwitchConfig config, SupportedControllerLayout platform)
	{
		Sprite outSprite;
		string outText;
		PlayerAction playerActionByName;
		switch (config.target)
		{
		default:
			playerActionByName = null;
			break;
		case ButtonSwitchConfig.TargetPlayerActionSet.GUI:
			playerActionByName = GUIManager.Instance.input.GetPlayerActionByName(config.actionName);
			break;
		case ButtonSwitchConfig.TargetPlayerActionSet.Player:
			playerActionByName = InputActionsManager.Instance.actions.GetPlayerActionByName(config.actionName);
			break;
		}
		if (playerActionByName != null)
		{
			GetButtonRepresentation(playerActionByName, out outSprite, out outText, platform);
			if ((bool)config.targetImage)
			{
				config.targetImage.sprite = outSprite;
				// Native size follows the new sprite so prompts of different shapes are not
				// stretched.
				config.targetImage.SetNativeSize();
				if (outSprite != null)
				{
					config.targetImage.color = Color.white;
				}
				else
				{
					// With no sprite the image stays enabled but turns fully transparent white,
					// hiding the previous sprite.
					config.targetImage.color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
				}
			}
			if ((bool)config.targetText)
			{
				config.targetText.text = outText;
			}
		}
	}

	private void ChangeButtonToPlatform(ButtonSpriteConfig config, SupportedControllerLayout platform)
	{
		Sprite outSprite;
		Sprite outline = null;
		string outText;
		PlayerAction playerActionByName = null;
		// The action name may list several names separated by ';', tried in order until one
		// resolves: "A;B" uses B only when A is not found in the target set.
		string[] array = config.actionName.Split(';');
		for (int i = 0; playerActionByName == null && i < array.Length; i++)
		{
			switch (config.target)
			{
			default:
				playerActionByName = null;
				break;
			case ButtonSpriteConfig.TargetPlayerActionSet.GUI:
				playerActionByName = GUIManager.Instance.input.GetPlayerActionByName(array[i]);
				break;
			case ButtonSpriteConfig.TargetPlayerActionSet.Player:
				playerActionByName = InputActionsManager.Instance.actions.GetPlayerActionByName(array[i]);
				break;
			}
		}
		if (playerActionByName != null)
		{
			GetButtonRepresentation(playerActionByName, out outSprite, out outline, out outText, platform);
			if ((bool)config.targetSprite)
			{
				config.targetSprite.sprite = outSprite;
				// A zero-duration fade sets alpha at once: full when a sprite exists, as the image's
				// white above, so a sprite hidden for a layout without one shows again, and 0
				// otherwise; independent update lets this apply while the game is paused.
				config.targetSprite.DOFade(((bool)outSprite) ? 1f : 0f, 0f).SetUpdate(isIndependentUpdate: true);
			}
			if ((bool)config.targetOutlineSprite)
			{
				// The outline is assigned even when null, clearing any outline left from the
				// previous layout.
				config.targetOutlineSprite.sprite = outline;
			}
			if ((bool)config.targetText)
			{
				config.targetText.text = outText;
			}
		}
	}

	/// <summary>
	/// Key or mouse input means KEYBOARD, device input maps the active device's style, and any
	/// other binding type gives GENERIC, which the redraw switches ignore.
	/// </summary>
	private void HeroMerchantActions_OnLastInputTypeChanged(BindingSourceType type)
	{
		SupportedControllerLayout supportedControllerLayout = currentPlatform;
		if (type == BindingSourceType.KeyBindingSource || type == BindingSourceType.MouseBindingSource)
		{
			supportedControllerLayout = SupportedControllerLayout.KEYBOARD;
		}
		else if (type == BindingSourceType.DeviceBindingSource)
		{
			InputDeviceStyle deviceStyle = InputManager.ActiveDevice.DeviceStyle;
			supportedControllerLayout = GetPlatformByDeviceStyle(deviceStyle);
		}
		else
		{
			supportedControllerLayout = SupportedControllerLayout.GENERIC;
		}
		// Fires only on an actual change and only when someone is subscribed; this instance's own
		// subscription is what stores the new layout and redraws.
		if (supportedControllerLayout != currentPlatform && OnPlatformChange != null)
		{
			OnPlatformChange(supportedControllerLayout);
		}
	}

	/// <summary>
	/// Any style not listed, including unknown ones, falls back to XBOX_ONE; PlayStation 2, 3 and 4
	/// all share the PLAYSTATION_4 layout.
	/// </summary>
	private static SupportedControllerLayout GetPlatformByDeviceStyle(InputDeviceStyle style)
	{
		switch (style)
		{
		default:
			return SupportedControllerLayout.XBOX_ONE;
		case InputDeviceStyle.PlayStation2:
		case InputDeviceStyle.PlayStation3:
		case InputDeviceStyle.PlayStation4:
			return SupportedControllerLayout.PLAYSTATION_4;
		case InputDeviceStyle.NintendoSwitch:
			return SupportedControllerLayout.SWITCH;
		case InputDeviceStyle.Xbox360:
		case InputDeviceStyle.XboxOne:
			return SupportedControllerLayout.XBOX_ONE;
		}
	}

	private void InputManager_OnActiveDeviceChanged(InputDevice device)
	{
		SupportedControllerLayout supportedControllerLayout = currentPlatform;
		// A device whose name is "None" leaves the layout as it is; any other device is mapped by
		// its style.
		if (device.Name != "None")
		{
			InputDeviceStyle deviceStyle = device.DeviceStyle;
			supportedControllerLayout = GetPlatformByDeviceStyle(deviceStyle);
		}
		if (supportedControllerLayout != currentPlatform && OnPlatformChange != null)
		{
			OnPlatformChange(supportedControllerLayout);
		}
	}

	/// <summary>
	/// Walks the action's bindings in order and stops at the first that yields a representation;
	/// COUNT as the default means use currentPlatform. Outputs start null and empty, and if no
	/// binding ends the loop they hold whatever the last matching binding set.
	/// </summary>
	public void GetButtonRepresentation(PlayerAction action, out Sprite outSprite, out string outText, SupportedControllerLayout platform = SupportedControllerLayout.COUNT)
	{
		outSprite = null;
		outText = string.Empty;
		if (platform == SupportedControllerLayout.COUNT)
		{
			platform = currentPlatform;
		}
		foreach (BindingSource unfilteredBinding in action.UnfilteredBindings)
		{
			KeyBindingSource keyBindingSource = unfilteredBinding as KeyBindingSource;
			if (keyBindingSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				KeyboardButtonsEntry keyboardButtonsEntry = null;
				// Every include is looked up, and the entry for the last include is the one used.
				for (int i = 0; i < keyBindingSource.Control.IncludeCount; i++)
				{
					keyboardButtonsEntry = buttonSprites[keyBindingSource.Control.GetInclude(i)];
				}
				// With no entry, the default keyboard sprite is paired with the key's name as
				// text; a matched entry gives its sprite and no text. The loop normally ends here
				// because the text is non-empty when no entry matched.
				outSprite = ((keyboardButtonsEntry != null) ? keyboardButtonsEntry.sprite : buttonSprites.defaultKeyboardSprite);
				outText = ((keyboardButtonsEntry != null) ? string.Empty : keyBindingSource.Control.ToString());
				if (outSprite != null || !string.IsNullOrEmpty(outText))
				{
					break;
				}
			}
			MouseBindingSource mouseBindingSource = unfilteredBinding as MouseBindingSource;
			if (mouseBindingSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				MouseButtonsEntry mouseButtonsEntry = buttonSprites[mouseBindingSource.Control];
				outSprite = mouseButtonsEntry.sprite;
				// Mouse entries whose button value is at least 10 get a number caption from the
				// control: a control value of 12 gives 12 - 10 + 4 = 6. Lower buttons get no text,
				// and only a non-null sprite ends the search.
				outText = (((int)mouseButtonsEntry.button >= 10) ? ((int)mouseBindingSource.Control - 10 + 4).ToString() : string.Empty);
				if (outSprite != null)
				{
					break;
				}
			}
			DeviceBindingSource deviceBindingSource = unfilteredBinding as DeviceBindingSource;
			// Device bindings are used for any layout whose numeric value is not zero, taking the
			// sprite from that layout's slot; a null sprite lets the search move on to the next
			// binding.
			if (deviceBindingSource != null && platform != 0)
			{
				ControllerButtonsEntry controllerButtonsEntry = buttonSprites[deviceBindingSource.Control];
				outSprite = controllerButtonsEntry.sprites[(int)platform];
				if (outSprite != null)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Unlike the overload above, the first key binding or device binding always ends the search,
	/// even with a null sprite; only mouse bindings continue when their sprite is missing.
	/// </summary>
	public void GetButtonRepresentation(PlayerAction action, out Sprite outSprite, out Sprite outline, out string outText, SupportedControllerLayout platform = SupportedControllerLayout.COUNT)
	{
		outSprite = null;
		outline = null;
		outText = string.Empty;
		if (platform == SupportedControllerLayout.COUNT)
		{
			platform = currentPlatform;
		}
		foreach (BindingSource unfilteredBinding in action.UnfilteredBindings)
		{
			KeyBindingSource keyBindingSource = unfilteredBinding as KeyBindingSource;
			if (keyBindingSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				// Key bindings here all share the entry stored under InputControlType.None; its
				// sprite and keyboard outline frame the key's name, which is written as text.
				ControllerButtonsEntry controllerButtonsEntry = buttonSprites[InputControlType.None];
				outSprite = controllerButtonsEntry.sprites[(int)platform];
				outline = controllerButtonsEntry.outlineSpriteKeyboard;
				outText = keyBindingSource.Control.ToString();
				break;
			}
			MouseBindingSource mouseBindingSource = unfilteredBinding as MouseBindingSource;
			if (mouseBindingSource != null && platform == SupportedControllerLayout.KEYBOARD)
			{
				MouseButtonsEntry mouseButtonsEntry = buttonSprites[mouseBindingSource.Control];
				outSprite = mouseButtonsEntry.sprite;
				outText = (((int)mouseButtonsEntry.button >= 10) ? ((int)mouseBindingSource.Control - 10 + 4).ToString() : string.Empty);
				if (outSprite != null)
				{
					break;
				}
			}
			DeviceBindingSource deviceBindingSource = unfilteredBinding as DeviceBindingSource;
			if (deviceBindingSource != null && platform != 0)
			{
				ControllerButtonsEntry controllerButtonsEntry2 = buttonSprites[deviceBindingSource.Control];
				outSprite = controllerButtonsEntry2.sprites[(int)platform];
				outline = controllerButtonsEntry2.outlineSpriteDevice;
				break;
			}
		}
	}
}
