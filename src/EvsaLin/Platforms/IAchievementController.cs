/*
 * Declares a platform's achievements and stats service: numeric stats by ID that can be added to,
 * set or read, achievements unlocked by ID, and local and global stat tables to load or read back.
 */
using System.Collections.Generic;

namespace EvsaLin.Platforms
{
    public interface IAchievementController
    {
        void Init(AchievementDatabase database);
        void AddToStatValue(string statID, float value);
        void SetStatValue(string statID, float value);
        float GetStatValue(string statID);
        void UnlockAchievement(string achievementID);
        void ResetAchievementsAndStats();
        void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats);
        Dictionary<string, float> GetLocalStats();
        Dictionary<string, float> GetGlobalStats();
    }
}
