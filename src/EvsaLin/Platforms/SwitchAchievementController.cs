/*
 * Implements the achievement interface with members that do nothing: writes and unlocks are
 * ignored, stats read as zero, and the stat getters return empty dictionaries.
 */
using System.Collections.Generic;
using EvsaLin;


namespace EvsaLin.Platforms
{
    /// <summary>
    /// CURRENTLY, NO ACHIEVIEMENTS ARE DEVELOPED FOR THE SWITCH SO THIS IS JUST
    /// A REFERENCE SCRIPT.
    /// </summary>
    public class SwitchAchievementController : IAchievementController
    {
        public void AddToStatValue(string statID, float value)
        {
        }

        public void SetStatValue(string statID, float value)
        {
        }

        public void UnlockAchievement(string achievementID)
        {
        }

        public void ResetAchievementsAndStats()
        {
        }

        /// <summary>
        /// Every stat reads as 0 because nothing is stored.
        /// </summary>
        public float GetStatValue(string statID)
        {
            return 0.0f;
        }

        public void Init(AchievementDatabase database)
        {
        }

        public void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats)
        {
        }

        /// <summary>
        /// A new dictionary is made on each call, so changes a caller makes do not show up in later
        /// calls.
        /// </summary>
        public Dictionary<string, float> GetLocalStats()
        {
            return new Dictionary<string, float>();
        }

        public Dictionary<string, float> GetGlobalStats()
        {
            return new Dictionary<string, float>();
        }
    }
}
