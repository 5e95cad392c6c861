using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class FontSizeManager : MonoBehaviour
{
    [Serializable]
    public struct FontSizeEntry
    {
        public string language;
        public int fontSize;
        public float lineSpacing;
    }

    [SerializeField]
    public FontSizeEntry[] entries;

    [Space]
    public int defaultFontSize = 16;
    public float defaultFontLineSpacing = 0.75f;

    // Use this for initialization
    void Awake ()
    {
        // These events are static, so they are removed in OnDestroy to stop a destroyed manager
        // from being called.
        LocalizationManager.OnLocalizeEvent += LocalizationManager_OnLocalizeEvent;
        Localize.OnLocalizeEvent += Localize_OnLocalizeEvent;
    }

    void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= LocalizationManager_OnLocalizeEvent;
        Localize.OnLocalizeEvent -= Localize_OnLocalizeEvent;
    }

    private void Localize_OnLocalizeEvent()
    {
        // Use FontSizeLocalize when you want to have font size and line spacing to be set with its language "int"
        if (Localize.CurrentLocalizeComponent.GetComponent<FontSizeLocalize>())
            return;

        // On this path a language without an entry still applies defaultFontSize and
        // defaultFontLineSpacing.
        FontSizeEntry entry = GetCurrentLanguageEntry();

        SetFontSizeForLocalizeComponent(entry, Localize.CurrentLocalizeComponent);
        SetFontLineSpacingForLocalizeComponent(entry, Localize.CurrentLocalizeComponent);
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It creates one entry
    /// per language, filled with the defaults.
    /// </summary>
    void Reset()
    {
        LocalizationManager.UpdateSources();

        var languages = LocalizationManager.GetAllLanguages(true);

        entries = new FontSizeEntry[languages.Count];

        for (int i = 0; i < entries.Length; i++)
        {
            var entrie = entries[i];

            entrie = new FontSizeEntry()
            {
                language = languages[i],
                fontSize = defaultFontSize,
                lineSpacing = defaultFontLineSpacing
            };

            entries[i] = entrie;
        }
    }

    private void LocalizationManager_OnLocalizeEvent()
    {
        FontSizeEntry entry = GetCurrentLanguageEntry();

        // cancel if we don't have a valid entry for current language
        if (string.IsNullOrEmpty(entry.language))
            return;

        // FindObjectsOfTypeAll also returns inactive objects and components that are not in a
        // scene. Components that carry FontSizeLocalize are skipped, as on the per-component path.
        Localize[] localizeComponents = UnityEngine.Resources.FindObjectsOfTypeAll<Localize>()
            .Where(l => !l.GetComponent<FontSizeLocalize>()).ToArray();

        SetFontSizeForLocalizeComponents(entry, localizeComponents);
        SetFontLineSpacingForLocalizeComponents(entry, localizeComponents);
    }
   
    private static void SetFontSizeForLocalizeComponents(FontSizeEntry entry, Localize[] localizeComponents)
    {
        for (int i = 0; i < localizeComponents.Length; i++)
        {
            var localize = localizeComponents[i];

            SetFontSizeForLocalizeComponent(entry, localize);
        }
    }

    private static void SetFontSizeForLocalizeComponent(FontSizeEntry entry, Localize localize)
    {
        // Apply the Style
        if (localize.mTarget is Text)
        {
            Text text = localize.mTarget as Text;

            // Cannot check if fontsize is diff from the entry because we don't have the old font size value.
            if (text)
                text.fontSize = entry.fontSize;
        }
    }

    private static void SetFontLineSpacingForLocalizeComponents(FontSizeEntry entry, Localize[] localizeComponents)
    {
        for (int i = 0; i < localizeComponents.Length; i++)
        {
            var localize = localizeComponents[i];

            SetFontLineSpacingForLocalizeComponent(entry, localize);
        }
    }

    private static void SetFontLineSpacingForLocalizeComponent(FontSizeEntry entry, Localize localize)
    {
        // Apply the Style
        if (localize.mTarget is Text)
        {
            Text text = localize.mTarget as Text;

            // Cannot check if lineSpacing is diff from the entry because we don't have the old line spacing value.
            if (text)
                text.lineSpacing = entry.lineSpacing;
        }
    }

    /// <summary>
    /// Returns the Font size for the current Language
    /// </summary>
    private FontSizeEntry GetCurrentLanguageEntry()
    {
        FontSizeEntry entry = new FontSizeEntry()
        {
            language = string.Empty,
            fontSize = defaultFontSize,
            lineSpacing = defaultFontLineSpacing
        };

        string currentLanguage = LocalizationManager.CurrentLanguage;

        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].language.Equals(currentLanguage))
            {
                entry = entries[i];
                break;
            }
        }

        return entry;
    }
}
