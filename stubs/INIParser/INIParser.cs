// Stand-in for the INIParser plug-in: an INI document ("[Section]" lines and "Key=Value" lines,
// ";" or "#" comments) read from a string, read and written by section and key, and printed
// back by ToString as it stood at the last Flush. Booleans are written as 1/0, numbers and
// dates in the invariant culture, byte arrays in Base64.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class INIParser
{
    // Sections and their keys, in the order first met.
    readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
    string text = string.Empty;

    public void OpenFromString(string str)
    {
        sections.Clear();
        text = str ?? string.Empty;
        List<KeyValuePair<string, string>> current = null;
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                continue;
            if (line[0] == '[' && line.EndsWith("]"))
            {
                current = Section(line.Substring(1, line.Length - 2).Trim(), true);
                continue;
            }
            int equals = line.IndexOf('=');
            if (equals <= 0 || current == null)
                continue;
            Set(current, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
        }
    }

    /// <summary>Brings the printed text up to date with the values written since.</summary>
    public void Flush()
    {
        // In the plug-in, Flush writes the pending changes to the opened file; this stub only
        // rebuilds the text that ToString returns, and nothing is written to disk.
        var builder = new StringBuilder();
        foreach (var section in sections)
        {
            builder.Append('[').Append(section.Key).Append("]\n");
            foreach (var pair in section.Value)
                builder.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
            builder.Append('\n');
        }
        text = builder.ToString();
    }

    public override string ToString() { return text; }

    public string ReadValue(string section, string key, string def)
    {
        string value = Find(section, key);
        return value ?? def;
    }

    public bool ReadValue(string section, string key, bool def)
    {
        string value = Find(section, key);
        if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) return true;
        if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) return false;
        return def;
    }

    public int ReadValue(string section, string key, int def)
    {
        int result;
        return int.TryParse(Find(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
    }

    public long ReadValue(string section, string key, long def)
    {
        long result;
        return long.TryParse(Find(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
    }

    public double ReadValue(string section, string key, double def)
    {
        double result;
        return double.TryParse(Find(section, key), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : def;
    }

    public byte[] ReadValue(string section, string key, byte[] def)
    {
        string value = Find(section, key);
        if (value == null)
            return def;
        try { return Convert.FromBase64String(value); }
        catch (FormatException) { return def; }
    }

    public DateTime ReadValue(string section, string key, DateTime def)
    {
        DateTime result;
        return DateTime.TryParse(Find(section, key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : def;
    }

    public void WriteValue(string section, string key, string value) { Set(Section(section, true), key, value ?? string.Empty); }
    public void WriteValue(string section, string key, bool value) { WriteValue(section, key, value ? "1" : "0"); }
    public void WriteValue(string section, string key, int value) { WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture)); }
    public void WriteValue(string section, string key, long value) { WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture)); }
    public void WriteValue(string section, string key, double value) { WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture)); }
    public void WriteValue(string section, string key, byte[] value) { WriteValue(section, key, value == null ? string.Empty : Convert.ToBase64String(value)); }
    public void WriteValue(string section, string key, DateTime value) { WriteValue(section, key, value.ToString("o", CultureInfo.InvariantCulture)); }

    string Find(string section, string key)
    {
        var keys = Section(section, false);
        if (keys != null)
            foreach (var pair in keys)
                if (pair.Key == key)
                    return pair.Value;
        return null;
    }

    List<KeyValuePair<string, string>> Section(string name, bool create)
    {
        foreach (var section in sections)
            if (section.Key == name)
                return section.Value;
        if (!create)
            return null;
        var keys = new List<KeyValuePair<string, string>>();
        sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, keys));
        return keys;
    }

    static void Set(List<KeyValuePair<string, string>> keys, string key, string value)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Key == key)
            {
                keys[i] = new KeyValuePair<string, string>(key, value);
                return;
            }
        }
        keys.Add(new KeyValuePair<string, string>(key, value));
    }
}
