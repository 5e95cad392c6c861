/*
 * Keeps named float stats in a dictionary keyed by string, each wrapped in a ShopStat object so
 * that writes update the stored entry in place. Reading an unknown name through the indexer throws
 * KeyNotFoundException, while GetValue returns 0. Writing an unknown name through the indexer adds
 * it.
 */
using System;
using System.Collections.Generic;

public class ShopStats
{
    public float this[string name]
    {
        get {
            return values[name].value;
        }
        set
        {
            if(values.ContainsKey(name))
            {
                values[name].value = value;
            } else
            {
                Add(name, value);
            }
        }
    }
    public event Action<string, float> OnStatValueUpdate;

    private Dictionary<string, ShopStat> values = new Dictionary<string, ShopStat>();

    public void Add(string name, float value)
    {
        // Duplicate names are ignored, so the first value is kept.
        if (values.ContainsKey(name)) return;
        values.Add(name, new ShopStat() { value=value });
    }

    public void SetValue(string name, float value)
    {
        if (!values.ContainsKey(name))
        {
            return;
        }
        values[name].value = value;
        // Only SetValue raises OnStatValueUpdate. Indexer writes and Add change values without
        // notifying.
        if (OnStatValueUpdate != null)
            OnStatValueUpdate(name, value);
    }

    public float GetValue(string name)
    {
        if (!values.ContainsKey(name))
            return 0;
        return values[name].value;
    }

    class ShopStat
    {
        public float value;
    }
}
