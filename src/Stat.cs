/*
 * Holds a float value bounded by a minimum and a maximum, stored in obscured types and reported to
 * listeners through events. Writes to Value are clamped into range and announced with the stored
 * result. Changing either bound announces the old and new bound and reclamps the value without a
 * value event. When variableStat is false, the stat refuses writes but still reports its current
 * value.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class Stat
{
    public delegate void MinMaxStateUpdate(float oldValue, float newValue);

    private ObscuredFloat _value;
    private ObscuredFloat _minValue;
    private ObscuredFloat _maxValue;

    public ObscuredBool variableStat = true;

    /// <summary>
    /// The bound setters run here and clamp the still-zero value. initValue is then stored
    /// directly, skipping both clamping and OnStateUpdated.
    /// </summary>
    public Stat(float max, float min, float initValue)
    {
        this.maxValue = max;
        this.minValue = min;
        this._value = initValue;
        this.variableStat = true;
    }

    public ObscuredFloat Value
    {
        get
        {
            return this._value;
        }
        set
        {
            // Listeners receive the clamped value before it is stored: with bounds 0 and 100,
            // setting 150 reports and stores 100.
            if (variableStat)
            {
                if (value > maxValue)
                {
                    if (OnStateUpdated != null)
                    {
                        OnStateUpdated((float)maxValue);
                    }
                    _value = maxValue;
                }
                else if (value < minValue)
                {
                    if (OnStateUpdated != null)    
                    {
                        OnStateUpdated((float)minValue);
                    }
                    this._value = minValue;
                }
                else
                {
                    if (OnStateUpdated != null)    
                    {
                        OnStateUpdated((float)value);
                    }
                    this._value = value;
                }
            }
            else
            {
                // A refused write still raises OnStateUpdated, passing the unchanged value.
                Debug.Log("Stat can not be modified");
                if (OnStateUpdated != null)
                {
                    OnStateUpdated(this._value);
                }
            }
        }
    }

    public ObscuredFloat minValue
    {
        get
        {
            return this._minValue;
        }
        set
        {
            float old = this._minValue;
            this._minValue = value;
            if(OnMinValueStateUpdated != null)
            {
                OnMinValueStateUpdated(old, this._minValue);
            }
            // The value is reclamped in place without raising OnStateUpdated.
            this._value = Mathf.Clamp(this._value, this._minValue, this._maxValue);
        }
    }

    public ObscuredFloat maxValue
    {
        get
        {
            return this._maxValue;
        }
        set
        {
            float old = this._maxValue;
            this._maxValue = value;
            if(OnMaxValueStateUpdated != null)
            {
                OnMaxValueStateUpdated(old, this._maxValue);
            }
            this._value = Mathf.Clamp(this._value, this.minValue, this._maxValue);
        }
    }

    public event Action<float> OnStateUpdated;
    public event MinMaxStateUpdate OnMaxValueStateUpdated;
    public event MinMaxStateUpdate OnMinValueStateUpdated;
}
