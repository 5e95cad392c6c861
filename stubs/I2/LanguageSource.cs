// Stands in for I2 Localization's LanguageSource, LanguageData and TermData: the terms of the language
// data file, a CSV whose header is "Key,<language name>,..." and whose rows are a term key (taken as
// written) and its text in each language (quoted fields may hold commas, quotes doubled, and line breaks).
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    public class LanguageSource
    {
        // Codes of the language names the data file may use.
        static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
        {
            { "English", "en" }, { "Spanish", "es" }, { "French", "fr" }, { "Japanese", "ja" },
        };

        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();
        readonly Dictionary<string, TermData> mDictionary = new Dictionary<string, TermData>();

        /// <summary>The language's column in TermData.Languages, or -1; with AllowDiscartingRegion "English (Canada)" also finds "English".</summary>
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            for (int pass = 0; pass < (AllowDiscartingRegion ? 2 : 1); pass++)
                for (int i = 0; i < mLanguages.Count; i++)
                {
                    string name = mLanguages[i].Name;
                    bool same = pass == 0 ? name == language
                        : LocalizationManager.BasePart(name, '(') == LocalizationManager.BasePart(language ?? string.Empty, '(');
                    if (same && (!SkipDisabled || mLanguages[i].IsEnabled())) return i;
                }
            return -1;
        }

        public TermData GetTermData(string term)
        {
            TermData data;
            return term != null && mDictionary.TryGetValue(term, out data) ? data : null;
        }

        public static LanguageSource FromCsv(string csv)
        {
            var source = new LanguageSource();
            List<List<string>> rows = ReadCsv(csv);
            if (rows.Count == 0) return source;
            for (int i = 1; i < rows[0].Count; i++)
            {
                string name = rows[0][i].Trim(), code;
                // Only the four language names in Codes get a code here, and any other name gets
                // an empty code; the I2 plug-in instead looks codes up in its own much larger
                // table of known languages.
                source.mLanguages.Add(new LanguageData { Name = name, Code = Codes.TryGetValue(name, out code) ? code : string.Empty });
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                string key = row[0];
                if (key.Trim().Length == 0 || source.mDictionary.ContainsKey(key)) continue;
                var data = new TermData { Term = key, Languages = new string[source.mLanguages.Count] };
                for (int i = 0; i < data.Languages.Length; i++) data.Languages[i] = i + 1 < row.Count ? row[i + 1] : string.Empty;
                source.mTerms.Add(data);
                source.mDictionary.Add(key, data);
            }
            return source;
        }

        static List<List<string>> ReadCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            row.Add(field.ToString());
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
            return rows;
        }
    }

    public class LanguageData
    {
        public string Name, Code;
        public bool Enabled = true;

        public bool IsEnabled() { return Enabled; }
    }

    public class TermData
    {
        public string Term;
        /// <summary>The term's text per language, in the order of LanguageSource.mLanguages.</summary>
        public string[] Languages;
    }
}
