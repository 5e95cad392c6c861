/*
 * Holds one lazily found or created Constants object whose JSON data, loaded from a Resources text
 * asset by ReadFile, is read through typed static getters keyed by name. Each getter first uses
 * CheckKey to confirm that data is loaded and holds the key, then coerces the stored fsData to the
 * requested type. A missing key or a wrongly shaped value gives 0, false, an empty string, a
 * default color or null. ReadFile or ReadDefaultFile must run before any getter returns real
 * values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FullSerializer;

public class Constants : ScriptableObject
{
    
    private static Constants _instance = null;

    /// <summary>
    /// An already loaded Constants object is preferred, and a new one is created only when none is
    /// found.
    /// </summary>
    private static Constants Instance {
        get {
            // Unity's bool conversion treats a destroyed object as false, so a destroyed instance
            // is looked up or created again.
            if (!_instance) {
                Constants[] objs = Resources.FindObjectsOfTypeAll<Constants>();
                if (objs != null && objs.Length > 0) {
                    _instance = objs [0];
                }
            }

            if (!_instance) {
                _instance = CreateInstance<Constants>();
                _instance.Init();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Parsed JSON root, expected to be an object keyed by constant name; null until ReadFile runs.
    /// </summary>
    fsData _values;

    void Init() {
        
    }

    public static void ReadDefaultFile() {
        ReadFile("constants");
    }

    public static void ReadFile(string file) {
        Constants instance = Instance;

        // The file is a Resources path without extension, and each read replaces the previously
        // loaded values.
        FsJSONManager.RawDeserialize(Resources.Load<TextAsset>(file).text, out instance._values);

        Debug.Log("CONSTANTS - ReadFile - Values.Count = " + instance._values.AsDictionary.Count);
    }

    static bool CheckKey(string key) {
        Constants instance = Instance;
        // Because every getter calls this first, getters return defaults instead of throwing
        // before ReadFile runs or when the root is not an object.
        return (instance._values != null) && (instance._values.IsDictionary) && instance._values.AsDictionary.ContainsKey(key);
    }

    static fsData GetValue(string key) {
        Constants instance = Instance;
        return instance._values.AsDictionary[key];
    }

    public static float GetFloat(string key) { 
        if (!CheckKey(key)) {
            return 0f;
        }

        fsData val = GetValue(key);
        // Whole JSON numbers are stored as Int64, so a value of 3 is accepted and returned as 3f.
        if (val.IsInt64) {
            val = new fsData((double)val.AsInt64);
        } else if (!val.IsDouble) {
            return 0f;
        }

        return (float)val.AsDouble;
    }

    public static int GetInt(string key) { 
        if (!CheckKey(key)) {
            return 0;
        }

        fsData val = GetValue(key);
        if (val.IsDouble) {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            val = new fsData((Int64)val.AsDouble);
        } else if (!val.IsInt64) {
            return 0;
        }

        return (int)val.AsInt64;
    }

    public static string GetString(string key) { 
        if (!CheckKey(key)) {
            return string.Empty;
        }

        fsData val = GetValue(key);
        if (val.IsInt64) {
            // Numbers are turned into their string form, so 5 gives "5".
            val = new fsData(val.AsInt64.ToString());
        } else if (val.IsDouble) {
            val = new fsData(val.AsDouble.ToString());
        } else if (!val.IsString) {
            return string.Empty;
        }

        return val.AsString;
    }

    public static bool GetBool(string key) {
        if (!CheckKey(key)) {
            return false;
        }

        fsData val = GetValue(key);
        if (!val.IsBool) {
            return false;
        }

        return val.AsBool;
    }

    public static Color GetColor(string key) { 
        if (!CheckKey(key)) {
            return new Color();
        }

        fsData val = GetValue(key);
        if (!val.IsDictionary) {
            return new Color();
        }

        Dictionary<string, fsData> dict = val.AsDictionary;
        // The object must contain r, g, b and a keys, since the dictionary indexer throws when one
        // is missing; channels are used as stored, so 1 stays 1f.
        return new Color(ChannelValue(dict["r"]), ChannelValue(dict["g"]), ChannelValue(dict["b"]), ChannelValue(dict["a"]));
    }

    static float ChannelValue(fsData d) {
        // Integer and fractional channels are both accepted, so 1 and 1.0 both give 1f.
        return d.IsInt64 ? (float)d.AsInt64 : (float)d.AsDouble;
    }

    public static float[] GetFloatArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }

        List<fsData> list = new List<fsData>();
        // Unlike the other array getters, mixed elements are coerced rather than rejected:
        // integers are widened, strings are parsed with the invariant culture ("0.5" gives 0.5f),
        // and anything else becomes 0.
        foreach (fsData x in val.AsList) {
            if (x.IsDouble) {
                list.Add(x);
            }
            else if (x.IsInt64) {
                list.Add(new fsData((double)x.AsInt64));
            }
            else if (x.IsString) {
                list.Add(new fsData(Double.Parse(x.AsString, System.Globalization.CultureInfo.InvariantCulture)));
            }
            else {
                list.Add(new fsData(0.0));
            }
        }

        return list.ConvertAll(x => (float)x.AsDouble).ToArray();
    }

    public static int[] GetIntArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }
           
        List<fsData> list = val.AsList;

        // A single non-integer element, including a fractional number such as 1.5, makes the whole
        // result null.
        if (!list.TrueForAll(x => x.IsInt64)) {
            return null;
        }

        return list.ConvertAll(x => (int)x.AsInt64).ToArray();
    }

    public static string[] GetStringArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }
            
        List<fsData> list = val.AsList;

        if (!list.TrueForAll(x => x.IsString)) {
            return null;
        }

        return list.ConvertAll(x => x.AsString).ToArray();
    }

    public static Color[] GetColorArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }

        List<fsData> list = val.AsList;

        // Every element must be an object carrying r, g, b and a channels.
        if (!list.TrueForAll(x => x.IsDictionary)) {
            return null;
        }

        return list.ConvertAll(x => new Color(ChannelValue(x.AsDictionary["r"]), ChannelValue(x.AsDictionary["g"]), ChannelValue(x.AsDictionary["b"]), ChannelValue(x.AsDictionary["a"]))).ToArray();
    }

    public static string[][] GetString2DArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }
            
        List<fsData> values = val.AsList;
        if (!values.TrueForAll(x => x.IsList)) {
            return null;
        }

        // Both levels are checked before converting, so rows may differ in length but one
        // non-string cell gives null.
        if (!values.TrueForAll(x => x.AsList.TrueForAll(y => y.IsString))) {
            return null;
        }

        return values.ConvertAll(x => x.AsList.ConvertAll(y => y.AsString).ToArray()).ToArray();
    }

    public static int[][] GetInt2DArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }

        List<fsData> list = val.AsList;
        if (!list.TrueForAll(x => x.IsList)) {
            return null;
        }

        if (!list.TrueForAll(x => x.AsList.TrueForAll(y => y.IsInt64))) {
            return null;
        }

        return list.ConvertAll(x => x.AsList.ConvertAll(y => (int)y.AsInt64).ToArray()).ToArray();
    }
    
    public static float[][] GetFloat2DArray(string key) {
        if (!CheckKey(key)) {
            return null;
        }

        fsData val = GetValue(key);
        if (!val.IsList) {
            return null;
        }

        List<fsData> list = val.AsList;
        if (!list.TrueForAll(x => x.IsList)) {
            return null;
        }

        // Only fractional values pass, so a cell written as 2 makes the result null, whereas
        // GetFloatArray would accept it.
        if (!list.TrueForAll(x => x.AsList.TrueForAll(y => y.IsDouble))) {
            return null;
        }

        return list.ConvertAll(x => x.AsList.ConvertAll(y => (float)y.AsDouble).ToArray()).ToArray();
    }
}
