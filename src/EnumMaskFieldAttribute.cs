/*
 * Property attribute that stores an enum Type for a custom property drawer to read.
 */
using System;
using UnityEngine;

public class EnumMaskFieldAttribute : PropertyAttribute
{
    public readonly Type targetEnum;

    public EnumMaskFieldAttribute(Type e)
    {
        targetEnum = e;
    }
}
