// The start's part for languages, sound and analytics among the managers: the font sizes of the localized texts,
// the mixer's channel volumes, the analytics session, and the localized label of the options' language selector.
using I2.Loc;
using UnityEngine;
using UnityEngine.Audio;

namespace Start
{
    public static partial class Scenes
    {
        static partial void AddManagersMisc()
        {
            // Sizes each localized text for the current language (none listed: the manager's defaults).
            new GameObject("FontSizeManager").AddComponent<FontSizeManager>();

            // The music, interface and effects channels of the master mixer.
            new GameObject("GlobalAudioManager").AddComponent<GlobalAudioManager>().masterMixer = Resources.Load<AudioMixer>("Audio/MasterMixer");

            // The analytics session opens at start; the game's events go to it (MoonlighterAnalytics.isEnabled).
            GameObject analytics = new GameObject("GoogleAnalyticsManager");
            analytics.AddComponent<GoogleAnalyticsManager>().googleAnalytics = analytics.AddComponent<GoogleAnalyticsV4>();

            // The language selector shows each language's name as a term, in the language being shown.
            foreach (OptionsTabContent tab in Object.FindObjectOfType<GUIManager>().optionsPanel.tabs)
            {
                OptionsGameTabContent game = tab as OptionsGameTabContent;
                if (game != null) game.dropdownLanguages.label.gameObject.AddComponent<Localize>();
            }
        }
    }
}
