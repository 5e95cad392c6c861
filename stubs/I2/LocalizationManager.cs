// Stands in for I2 Localization's LocalizationManager and ScriptLocalization: terms read from the
// language data file (Resources "I2Languages", a CSV), looked up in the current language; switching
// the language refreshes the Localize components; {[PARAM]} parameters filled from the registered
// ILocalizationParamsManager objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string DataFile = "I2Languages", LanguagePref = "I2 Language";
        // Written without spaces between words.
        static readonly string[] JoinedWordsCodes = { "ja", "zh", "th", "lo", "km", "my" };

        static readonly List<LanguageSource> mSources = new List<LanguageSource>();
        static bool mInitialized;
        static string mCurrentLanguage = string.Empty, mLanguageCode = string.Empty;

        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();
        public static event Action OnLocalizeEvent;

        static LocalizationManager()
        {
            // Unlike the plug-in, this stub clears its sources, language, parameter managers and
            // OnLocalizeEvent listeners whenever EngineLoop.Resetting fires, so the language data
            // file is read again and the language chosen again on the next use.
            EngineLoop.Resetting += () =>
            {
                mSources.Clear();
                mInitialized = false;
                mCurrentLanguage = mLanguageCode = string.Empty;
                ParamManagers.Clear();
                OnLocalizeEvent = null;
            };
        }

        public static List<LanguageSource> Sources
        {
            get { InitializeIfNeeded(); return mSources; }
        }

        static void InitializeIfNeeded()
        {
            if (mInitialized) return;
            mInitialized = true;
            LoadSources();
            // The saved choice, else the first language of the data file.
            LanguageData lang = FindLanguage(PlayerPrefs.GetString(LanguagePref, string.Empty), true);
            if (lang == null && mSources.Count > 0 && mSources[0].mLanguages.Count > 0) lang = mSources[0].mLanguages[0];
            if (lang != null) { mCurrentLanguage = lang.Name; mLanguageCode = lang.Code; }
        }

        /// <summary>(Re)reads the language data file; the first time, also chooses the language.</summary>
        public static void UpdateSources()
        {
            if (mInitialized) LoadSources();
            else InitializeIfNeeded();
        }

        static void LoadSources()
        {
            mSources.Clear();
            TextAsset asset = Resources.Load<TextAsset>(DataFile);
            if (asset != null) mSources.Add(LanguageSource.FromCsv(asset.text));
            else Debug.LogError("I2 Localization: language data '" + DataFile + "' not found");
        }

        public static string CurrentLanguage
        {
            get { InitializeIfNeeded(); return mCurrentLanguage; }
            set { InitializeIfNeeded(); SetLanguage(FindLanguage(value, true)); }
        }

        public static string CurrentLanguageCode
        {
            get { InitializeIfNeeded(); return mLanguageCode; }
            set { InitializeIfNeeded(); SetLanguage(FindLanguageByCode(value)); }
        }

        public static bool HasJoinedWords
        {
            get { return Array.IndexOf(JoinedWordsCodes, BasePart(CurrentLanguageCode, '-')) >= 0; }
        }

        // An unknown language leaves the current one.
        static void SetLanguage(LanguageData lang)
        {
            if (lang == null || lang.Name == mCurrentLanguage) return;
            mCurrentLanguage = lang.Name;
            mLanguageCode = lang.Code;
            PlayerPrefs.SetString(LanguagePref, lang.Name);
            LocalizeAll(true);
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (Initialize) InitializeIfNeeded();
            LanguageData lang = FindLanguage(Language, AllowDiscartingRegion);
            return lang != null && (!SkipDisabled || lang.IsEnabled());
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var names = new List<string>();
            foreach (LanguageSource source in Sources)
                foreach (LanguageData lang in source.mLanguages)
                    if ((!SkipDisabled || lang.IsEnabled()) && !names.Contains(lang.Name)) names.Add(lang.Name);
            return names;
        }

        /// <summary>The term's text in the current language; null when the term or its text is missing.</summary>
        public static string GetTranslation(string Term)
        {
            if (string.IsNullOrEmpty(Term)) return null;
            foreach (LanguageSource source in Sources)
            {
                TermData data = source.GetTermData(Term);
                int index = source.GetLanguageIndex(mCurrentLanguage);
                if (data != null && index >= 0 && !string.IsNullOrEmpty(data.Languages[index])) return data.Languages[index];
            }
            return null;
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>()) localize.OnLocalize(Force);
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        /// <summary>Replaces each {[NAME]} by the value of the object's params managers, else of the global ones; unknown names stay.</summary>
        public static string ApplyLocalizationParams(string translation, GameObject root)
        {
            int start = 0;
            while (translation != null && (start = translation.IndexOf("{[", start, StringComparison.Ordinal)) >= 0)
            {
                int end = translation.IndexOf("]}", start, StringComparison.Ordinal);
                if (end < 0) break;
                string value = GetParameterValue(translation.Substring(start + 2, end - start - 2), root);
                if (value == null) { start = end + 2; continue; }
                translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
                start += value.Length;
            }
            return translation;
        }

        static string GetParameterValue(string name, GameObject root)
        {
            if (root != null)
                foreach (MonoBehaviour component in root.GetComponents<MonoBehaviour>())
                {
                    var manager = component as ILocalizationParamsManager;
                    string value = manager != null ? manager.GetParameterValue(name) : null;
                    if (value != null) return value;
                }
            foreach (ILocalizationParamsManager manager in ParamManagers.ToArray())
            {
                string value = manager.GetParameterValue(name);
                if (value != null) return value;
            }
            return null;
        }

        static LanguageData FindLanguage(string name, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (LanguageSource source in mSources)
            {
                int index = source.GetLanguageIndex(name, allowDiscardingRegion);
                if (index >= 0) return source.mLanguages[index];
            }
            return null;
        }

        // An exact code first, else one with the same part before '-' ("en-US" finds "en").
        static LanguageData FindLanguageByCode(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            LanguageData match = null;
            foreach (LanguageSource source in mSources)
                foreach (LanguageData lang in source.mLanguages)
                {
                    if (lang.Code == code) return lang;
                    if (match == null && BasePart(lang.Code, '-') == BasePart(code, '-')) match = lang;
                }
            return match;
        }

        internal static string BasePart(string value, char separator)
        {
            int index = value.IndexOf(separator);
            return (index < 0 ? value : value.Substring(0, index)).Trim();
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }
}
