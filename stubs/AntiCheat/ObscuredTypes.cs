// Stand-in for CodeStage.AntiCheat (Anti-Cheat Toolkit) obscured types: the values are kept
// plain (no in-memory encryption), with the implicit conversions the callers use.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        [UnityEngine.SerializeField] float hiddenValue;

        ObscuredFloat(float value) { hiddenValue = value; }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.hiddenValue; }

        public bool Equals(ObscuredFloat other) { return hiddenValue.Equals(other.hiddenValue); }
        public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
        public string ToString(string format) { return hiddenValue.ToString(format); }
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        [UnityEngine.SerializeField] bool hiddenValue;

        ObscuredBool(bool value) { hiddenValue = value; }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.hiddenValue; }

        public bool Equals(ObscuredBool other) { return hiddenValue == other.hiddenValue; }
        public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
        public override int GetHashCode() { return hiddenValue.GetHashCode(); }
        public override string ToString() { return hiddenValue.ToString(); }
    }
}
