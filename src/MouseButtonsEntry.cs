using System;
using InControl;
using UnityEngine;

/// <summary>
/// The sprite of a mouse control; the extra buttons (Button4 and up) share one with their number printed on it.
/// </summary>
[Serializable]
public class MouseButtonsEntry
{
    public Mouse button;
    public Sprite sprite;
}
