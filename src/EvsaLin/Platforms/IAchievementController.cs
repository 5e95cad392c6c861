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
    }
}
