using System;
using InControl;
using UnityEngine;

/// <summary>
/// A key drawn with a sprite of its own instead of its name on the plain key sprite.
/// </summary>
[Serializable]
public class KeyboardButtonsEntry
{
    public Key key;
    public Sprite sprite;
}
