using UnityEngine;


namespace EvsaLin.Platforms
{
    /// <summary>
    /// Simple Class used to store Achievements/Stat information
    /// </summary>
    public struct Achievement
    {
        public string Id;
        public string Name;
        public string Description;

        public string StatID;
        public float StatRequirement;

        /// <summary>
        /// A sentinel for "no achievement". default(Achievement) has a null Id, so it does not
        /// equal None.
        /// </summary>
        public static readonly Achievement None = new Achievement
        {
            Id = "NONE",
            Name = string.Empty,
            Description = string.Empty,
            StatID = AchievementStat.None.Id,
            StatRequirement = 0
        };
    }

    /// <summary>
    /// Simple Class used to store Stats
    /// </summary>
    public struct AchievementStat
    {
        public string Id;
        public bool IsGlobal;

        /// <summary>
        /// Achievement.None copies this Id as its StatID.
        /// </summary>
        public static readonly AchievementStat None = new AchievementStat
        {
            Id = "NONE",
            IsGlobal = false
        };
    }

    /// <summary>
    /// Used to store our Achievements/Stats
    /// </summary>
    public class AchievementDatabase
    {
        /// <summary>
        /// Both arrays stay null until assigned.
        /// </summary>
        public Achievement[] achievements;
        public AchievementStat[] achievementStats;
    }
}
