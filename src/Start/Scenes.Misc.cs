// The start's part for languages, sound and analytics among the managers: the font sizes of the localized texts,
// the mixer's channel volumes and the analytics session.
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
        }
    }
}
