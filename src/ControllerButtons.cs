using EvsaLin.Platforms;
using InControl;
using UnityEngine;

/// <summary>
/// The button prompt table ButtonPlatformIconManager draws from: a sprite per layout for each controller
/// control, a sprite for the keys and mouse buttons that have their own, and the plain key sprite that the
/// other keys are printed on.
/// </summary>
public class ControllerButtons : ScriptableObject
{
    public ControllerButtonsEntry[] buttons;
    public KeyboardButtonsEntry[] keys;
    public MouseButtonsEntry[] mouseButtons;
    public Sprite defaultKeyboardSprite;

    /// <summary>
    /// The first entry for the control; a control the table lacks gets an entry without sprites.
    /// </summary>
    public ControllerButtonsEntry this[InputControlType button]
    {
        get
        {
            foreach (ControllerButtonsEntry entry in buttons)
            {
                if (entry != null && entry.button == button)
                    return entry;
            }

            return new ControllerButtonsEntry { button = button, sprites = new Sprite[(int)SupportedControllerLayout.COUNT] };
        }
    }

    /// <summary>
    /// Null for a key without a sprite of its own.
    /// </summary>
    public KeyboardButtonsEntry this[Key key]
    {
        get
        {
            foreach (KeyboardButtonsEntry entry in keys)
            {
                if (entry != null && entry.key == key)
                    return entry;
            }

            return null;
        }
    }

    /// <summary>
    /// A mouse control the table lacks gets an entry without a sprite.
    /// </summary>
    public MouseButtonsEntry this[Mouse button]
    {
        get
        {
            foreach (MouseButtonsEntry entry in mouseButtons)
            {
                if (entry != null && entry.button == button)
                    return entry;
            }

            return new MouseButtonsEntry { button = button };
        }
    }
}
