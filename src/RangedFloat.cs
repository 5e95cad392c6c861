using System;

/// <summary>
/// A float range set in the inspector; callers pick values between minValue and maxValue.
/// </summary>
[Serializable]
public struct RangedFloat
{
    public float minValue;
    public float maxValue;
}
