using EvsaLin;


namespace EvsaLin.Platforms
{
    /// <summary>
    /// CURRENTLY, NO ACHIEVIEMENTS ARE DEVELOPED FOR THE SWITCH SO THIS IS JUST
    /// A REFERENCE SCRIPT.
    /// </summary>
    public class SwitchAchievementController : IAchievementController
    {
        /// <summary>
        /// Every member here does nothing. GetStatValue always returns 0, so callers see every stat
        /// as zero.
        /// </summary>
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

        public float GetStatValue(string statID)
        {
            return 0.0f;
        }

        public void Init(AchievementDatabase database)
        {
        }
    }
}
