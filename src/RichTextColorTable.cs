using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Words that dialogs and descriptions show in colour: CheckTable wraps each whole-word occurrence,
/// in any case, in a rich-text colour tag. Text already inside a tag is left alone.
/// </summary>
public class RichTextColorTable : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string word;
        public Color color = Color.white;
    }

    public List<Entry> entries = new List<Entry>();

    public string CheckTable(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        foreach (Entry entry in entries)
        {
            if (string.IsNullOrEmpty(entry.word))
            {
                continue;
            }

            Color32 c = entry.color;
            string open = string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", c.r, c.g, c.b, c.a);
            // A word right after a tag opener or before a closer is already coloured.
            string pattern = @"(?<!<color=#[0-9A-Fa-f]{8}>)\b" + Regex.Escape(entry.word) + @"\b(?!</color>)";
            text = Regex.Replace(text, pattern, m => open + m.Value + "</color>", RegexOptions.IgnoreCase);
        }
        return text;
    }
}
