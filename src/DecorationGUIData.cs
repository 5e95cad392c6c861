using System;
using UnityEngine;

/// <summary>
/// How the decoration buy panel shows one shop stat: its icon, its term and whether the value is a
/// fraction shown as a percentage.
/// </summary>
[Serializable]
public class DecorationGUIData
{
    public Sprite sprite;
    public string I2Key;
    public bool isPercentage;
}
