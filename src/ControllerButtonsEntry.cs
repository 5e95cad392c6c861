using System;
using InControl;
using UnityEngine;

/// <summary>
/// Prompts of one controller control: sprites indexed by SupportedControllerLayout, and the outlines drawn
/// around a key or a device prompt.
/// </summary>
[Serializable]
public class ControllerButtonsEntry
{
    public InputControlType button;
    public Sprite[] sprites;
    public Sprite outlineSpriteKeyboard;
    public Sprite outlineSpriteDevice;
}
