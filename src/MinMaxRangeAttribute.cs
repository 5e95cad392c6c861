/*
 * Attribute that stores a minimum and a maximum float, set only through its constructor.
 */
using System;
using UnityEngine;


public class MinMaxRangeAttribute : Attribute
{
    public float Min { get; private set; }
    public float Max { get; private set; }

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
