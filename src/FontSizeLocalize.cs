using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

	/// <summary>
	/// Use this component to localize the font size and line spacing for a particular component and language.
	/// The Component must be located in a GameObject with a "Localize" component whose target is a "Text".
	/// </summary>

	[RequireComponent(typeof(Localize))]
	public class FontSizeLocalize : MonoBehaviour
	{
        [SerializeField]
        public FontSizeEntry[] entries;

        public int fontSize = 9;
        public float lineSpacing = 1.0f;

        // Called on editor context menu and resets the font size entries with the current languages
        [ContextMenu("RefreshEntries")]
        private void RefreshEntries()
        {
            // Sources are refreshed first so the language list is current. All existing entries
            // are replaced with this component's fontSize and lineSpacing.
            LocalizationManager.UpdateSources();

            var languages = LocalizationManager.GetAllLanguages(true);

            entries = new FontSizeEntry[languages.Count];

            for (int i = 0; i < entries.Length; i++)
            {
                var entrie = entries[i];

                entrie = new FontSizeEntry()
                {
                    language = languages[i],
                    fontSize = this.fontSize,
                    lineSpacing = this.lineSpacing,
                };

                entries[i] = entrie;
            }

        }
        
        void Awake()
		{
			// The font size MUST be set after the Localize callback, so update Localize.LocalizeCallBack
			//--[ Change the CallBack method from Localize to be "FontSizeLocalize_OnLocalizeEvent" ]---------
			var LocalizeCallBack = GetComponent<Localize>().LocalizeCallBack;

            // Localize calls this method by its name string, so renaming
            // FontSizeLocalize_OnLocalizeEvent silently stops the override.
            LocalizeCallBack.MethodName = "FontSizeLocalize_OnLocalizeEvent";

			LocalizeCallBack.Target = this; // Make sure the Target is this component
		}

        /// <summary>
        /// Sets the font size and line spacing with the corresponding entry's values
        /// </summary>
		private void FontSizeLocalize_OnLocalizeEvent()
		{
			// Get the correct entry for the current language
            FontSizeEntry entry = GetCurrentLanguageEntry();

            // When the current language has no entry, the fallback entry carries this component's
            // own fontSize and lineSpacing.
            SetFontLineSpacingForLocalizeComponent(entry, lineSpacing, Localize.CurrentLocalizeComponent);
            SetFontSizeForLocalizeComponent(entry, fontSize, Localize.CurrentLocalizeComponent);
        }

        /// <summary>
        /// Sets the line spacing with the corresponding entry's value
        /// </summary>
        private static void SetFontLineSpacingForLocalizeComponent(FontSizeEntry entry, float newLineSpacing, Localize localize)
        {
            // Apply the Style
            if (localize.mTarget is Text)
            {
                // Only uGUI Text targets are changed. Other Localize targets are left as they are.
                Text text = localize.mTarget as Text;
                
                // Cannot check if lineSpacing is diff from the entry because we don't have the old line spacing value.
                if (text)
                    text.lineSpacing = entry.lineSpacing;
            }
        }

        /// <summary>
        /// Sets the font size with the corresponding entry's value
        /// </summary>
        private static void SetFontSizeForLocalizeComponent(FontSizeEntry entry, int newFontSize, Localize localize)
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

        /// <summary>
        /// Returns the Font size for the current Language
        /// </summary>
        private FontSizeEntry GetCurrentLanguageEntry()
		{
            // This fallback has an empty language. It is returned when no entry matches the
            // current language.
            FontSizeEntry entry = new FontSizeEntry()
            {
                language = string.Empty,
                fontSize = this.fontSize,
                lineSpacing = this.lineSpacing,
            };

            string currentLanguage = LocalizationManager.CurrentLanguage;

            for(int i = 0; i < entries.Length; i++)
            {
                // Matching is an exact string comparison, and the first duplicate wins.
                if (entries[i].language.Equals(currentLanguage))
                {
                    entry = entries[i];
                    break;
                }
            }

            return entry;
        }

        [System.Serializable]
        public struct FontSizeEntry
        {
            public string language;
            public int fontSize;
            public float lineSpacing;
        }
    }
