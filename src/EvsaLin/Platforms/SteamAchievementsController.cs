using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

namespace EvsaLin.Platforms
{
    /// <summary>
    /// Mirrors achievement and stat state locally and pushes changes to Steam from Update. Nothing
    /// is evaluated or stored until Init has filled the lists and Steam's values have arrived
    /// (m_bStatsValid).
    /// </summary>
    public class SteamAchievementsController : MonoBehaviour, IAchievementController
    {
        MoonlighterAchievements moonlighterAchievements;
        private IPlatformController controller;

        /// <summary>
        /// We make our achievements
        /// </summary>
        private class Achievement_t
        {
            public string m_eAchievementID;
            public string m_strName;
            public string m_strDescription;
            public string m_statID;
            public float m_statRequirement;
            public bool m_bAchieved;


            /// <summary>
            /// Creates an achievement and sets it's name, description and if it's been unlocked
            /// </summary>

            public Achievement_t(string achievementID, string name, string desc, string statID, float statRequirement)
            {

                m_eAchievementID = achievementID;

                m_strName = name;

                m_strDescription = desc;

                m_statID = statID;

                m_statRequirement = statRequirement;

                m_bAchieved = false;
            }

        }

        /// <summary>
        /// One entry per distinct stat ID. Its value is overwritten by Steam's value whenever stats
        /// are received.
        /// </summary>
        private class Stat
        {
            public string m_strStatID;
            public float m_flStatvalue;
            public Stat(string statID)
            {
                m_strStatID = statID;
                m_flStatvalue = 0.0f;
            }
        }

        private List<Achievement_t> steamAchievements;
        private List<Stat> steamStats;

        private Steamworks.CGameID m_GameID;

        private bool m_bRequestedStats;
        private bool m_bStatsValid;
        /// <summary>
        /// Marks changes not yet sent. It is cleared only when StoreStats succeeds, so a failed
        /// store is retried on a later frame.
        /// </summary>
        private bool m_bStoreStats;


        /// <summary>
        /// Held in fields so the registrations last as long as the component.
        /// </summary>
        protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_UserStatsReceived;
        protected Steamworks.Callback<Steamworks.UserStatsStored_t> m_UserStatsStored;
        protected Steamworks.Callback<Steamworks.UserAchievementStored_t> m_UserAchievementStored;

        /// <summary>
        /// Several achievements may share one stat, which gets a single entry. Achievements with no
        /// stat ID get no entry, so they only unlock through UnlockAchievement(string).
        /// </summary>
        private void InitializeStats(AchievementDatabase database)
        {
            #region Stats
            for (int i = 0; i < database.achievements.Length; i++)
            {
                string statName = database.achievements[i].StatID;
                if (string.IsNullOrEmpty(statName) == false)
                {
                    Stat s = steamStats.Find((x) => x.m_strStatID == statName);
                    if (s == null)
                    {
                        steamStats.Add(new Stat(database.achievements[i].StatID));
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Waits for the platform controller, registers the Steam callbacks
        /// and resets the request booleans
        /// </summary>
        /// <returns></returns>


        public IEnumerator Start()
        {
            // To wait for other components to initialize
            while (!Platform.IsControllerInitialized)
                yield return null;
            controller = Platform.Controller;
            while (!controller.Initialized)
                yield return null;

            // Compared against the game ID in each callback, so callbacks for other apps are
            // dropped.
            m_GameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());

            m_UserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);

            m_UserStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnUserStatsStored);

            m_UserAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(OnAchievementStored);
            
            // These need to be reset to get the stats upon an Assembly reload in the editor.
            m_bRequestedStats = false;
            m_bStatsValid = false;
        }

        /// <summary>
        /// We need to update what is done manually at runtime because it doesn't 'just happen'
        /// </summary>
        private void Update()
        {
            if (controller == null || !controller.Initialized)
                return;
            // Get statistics from steam.
            if (steamAchievements == null || steamAchievements.Count == 0)
                return;
            // If the request fails, the flag stays false and the request is sent again next frame.
            if (!m_bRequestedStats)
            {
                if (!controller.Initialized)
                {
                    m_bRequestedStats = true;
                    return;
                }


                bool bSuccess = Steamworks.SteamUserStats.RequestCurrentStats();

                // This function should only return false if we weren't logged in, and we already checked that.
                // But handle it being false again anyway.
                m_bRequestedStats = bSuccess;
            }

            // Before Steam's values arrive, local stats still hold the zeros set in Init, so
            // nothing is evaluated or stored yet.
            if (!m_bStatsValid)
                return;

            // Evaluate achievements
            {
                // UnlockAchievement changes flags only, not the list, so calling it inside this
                // foreach is allowed.
                foreach (Achievement_t achievement in steamAchievements)
                {
                    if (achievement.m_bAchieved)
                        continue;

                    Stat s = steamStats.Find((x) => x.m_strStatID == achievement.m_statID);
                    if (s != null)
                    {

                        // Reaching the requirement exactly counts: a requirement of 10 and a value
                        // of 10 unlock.
                        if (s.m_flStatvalue >= achievement.m_statRequirement)
                        {
                            UnlockAchievement(achievement);
                        }
                    }

                }
            }

            // Every stat is sent, not only the changed ones. StoreStats then uploads them together
            // with the achievements set since the last store.
            if (m_bStoreStats)
            {
                foreach (Stat stat in steamStats)
                {
                    Steamworks.SteamUserStats.SetStat(stat.m_strStatID, stat.m_flStatvalue);
                }

                // Re-upload if there is a error
                bool bSuccess = Steamworks.SteamUserStats.StoreStats();

                m_bStoreStats = !bSuccess;
                // If this failed, we never sent anything to the server, try
                // again later.
            }
        }
        public void OnGameStateChange()
        {
            if (!m_bStatsValid)
                return;

            // Store stats in the Steam database
            m_bStoreStats = true;
        }

        /// <summary>
        /// Sets stat values
        /// </summary>
        /// <param name="statID">Id of the stat</param>
        /// <param name="valueToSet">Value to make the change</param>
        public void SetStatValue(string statID, float valueToSet)
        {
            // Changes made before stats are received are dropped, not queued.
            if (!m_bStatsValid)
                return;

            Stat s = steamStats.Find((x) => x.m_strStatID == statID);
            if (s == null)
                return;

            s.m_flStatvalue = valueToSet;

            m_bStoreStats = true;
        }

        /// <summary>
        /// Unlocks an achievement throudh the achievement ID
        /// </summary>
        /// <param name="achievementID">The ID of the achievement</param>
        public void UnlockAchievement(string achievementID)
        {

            // Unknown IDs are ignored. With duplicate IDs only the first entry is used.
            Achievement_t achievement = steamAchievements.Find((temporalAchievement) => temporalAchievement.m_eAchievementID == achievementID);
            if (achievement == null)
            {
                return;
            }
            Debug.LogFormat("SteamAchievemtnController.UnlockAchievement - ID: {0}", achievement.m_eAchievementID);
            UnlockAchievement(achievement);
        }


        /// <summary>
        /// Unlocks an achievement
        /// </summary>
        /// <param name="achievement">The achievement to unlock</param>
        private void UnlockAchievement(Achievement_t achievement)
        {
            Debug.LogFormat("SteamAchievemtnController.UnlockAchievement_t - ID: {0}", achievement.m_eAchievementID);
            achievement.m_bAchieved = true;
            Steamworks.SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());
            // The unlock reaches the server with the next StoreStats in Update.
            m_bStoreStats = true;


            //Unlock all!
            if (steamAchievements.TrueForAll((x) => x.m_bAchieved))
            {
                // Everything is achieved, ALL_ACHIEVEMENTS included. This also ends the recursive
                // call made below.
                return;
            }
            else
            {
                // Every achievement except ALL_ACHIEVEMENTS must be achieved. The first one that
                // is not ends the check.
                bool completedAll = true;
                foreach (Achievement_t storedAchievement in steamAchievements)
                {
                    
                    if (storedAchievement.m_eAchievementID != "ALL_ACHIEVEMENTS")
                    {
                        completedAll = storedAchievement.m_bAchieved;
                        if (!completedAll)
                        {
                            return;
                        }
                    }
                }
                if (completedAll)
                {
                    // Goes through the ID overload, so if there is no ALL_ACHIEVEMENTS entry the
                    // call does nothing.
                    UnlockAchievement("ALL_ACHIEVEMENTS");
                }
            }

        }



        /// <summary>
        /// We get the data from steam and assign it correctly
        /// </summary>
        /// <param name="pCallback">Callback from steam</param>
        private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
        {
            Debug.Log("Steam stats received" + pCallback.m_eResult);
            if (!controller.Initialized)
                return;
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                // Stats become valid only for an OK result with a non-empty achievement list.
                if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
                {
                    if (steamAchievements == null)
                    {
                        return;
                    }
                    else
                if (steamAchievements.Count == 0)
                        return;
                    m_bStatsValid = true;

                    // load achievements
                    foreach (Achievement_t achievement in steamAchievements)
                    {
                        #region getAchievement

                        // Achieved flags, names and descriptions are replaced by Steam's values.
                        if (Steamworks.SteamUserStats.GetAchievement(achievement.m_eAchievementID.ToString(), out achievement.m_bAchieved))
                        {
                            achievement.m_strName = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "name");
                            achievement.m_strDescription = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "desc");
                            Debug.LogFormat("SteamAchievementsController.RequestStats - Achievement.ID: {0}, Achivement.achieved: {1}", achievement.m_eAchievementID, achievement.m_bAchieved);
                        }
                        #endregion
                    }


                    // load stats
                    foreach (Stat stat in steamStats)
                    {
                        // Overwrites local values, including changes that have not been stored
                        // yet.
                        Steamworks.SteamUserStats.GetStat(stat.m_strStatID, out stat.m_flStatvalue);
                        Debug.LogFormat("SteamAchievementsController.RequestStats - Stat.ID: {0}, Stat.value: {1}", stat.m_strStatID, stat.m_flStatvalue);
                    }

                }

            }
        }


        /// <summary>
        /// Whenever we updated stats from steam. 
        /// We only update
        /// the once we need to (games only)
        /// </summary>
        /// <param name="pCallback"></param>

        private void OnUserStatsStored(Steamworks.UserStatsStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
                {
                }
                else if (Steamworks.EResult.k_EResultInvalidParam == pCallback.m_eResult)
                {
                    // One or more stats we set broke a constraint. They've been reverted,
                    // and we should re-iterate the values now to keep in sync.
                    Steamworks.UserStatsReceived_t fake = new Steamworks.UserStatsReceived_t();
                    fake.m_eResult = Steamworks.EResult.k_EResultOK;
                    fake.m_nGameID = (ulong)m_GameID;
                    // Fake up a callback here so that we re-load the values.
                    this.OnUserStatsReceived(fake);
                }
            }
        }

        /// <summary>
        /// Callback from the achievement unlock
        /// </summary>
        /// <param name="pCallback">The data</param>
        private void OnAchievementStored(Steamworks.UserAchievementStored_t pCallback)
        {
            if ((ulong)m_GameID == pCallback.m_nGameID)
            {
                if (0 == pCallback.m_nMaxProgress)
                {
                }
            }
        }
        #region UsefulDebug

        /// <summary>
        /// Displays the achievements curretly unlocked and the stats states
        /// </summary>
        public void DisplaySteamAchievementsAndStatsState()
        {
            if (!controller.Initialized)
                return;
            Debug.Log("-- STEAM ACHIEVEMENTS AND STATS STATE --");
            Debug.Log("----------------------------------------");
            Debug.Log("-------------ACHIEVEMENTS---------------");
            string temp = "PLACEHOLDER";
            foreach (Achievement_t achievement in steamAchievements)
            {
                temp = "Achievement " + achievement.m_eAchievementID + " with Name " + achievement.m_strName + " is achieved? -> " + achievement.m_bAchieved;
                Debug.Log(temp);
            }
            Debug.Log("-------------STATS---------------");
            Debug.Log("Number of stats: " + steamStats.Count);
            foreach (Stat stat in steamStats)
            {
                temp = "Stat " + stat.m_strStatID + " value is: " + stat.m_flStatvalue;
                Debug.Log(temp);
            }
            Debug.Log("-- END OF STEAM ACHIEVEMENTS AND STATS STATE --");
            Debug.Log("-----------------------------------------------");
        }

        /// <summary>
        /// Resets all the achievements and stats
        /// </summary>
        public void ResetAchievementsAndStats()
        {

            // Passing true also resets achievements on Steam. Local achieved flags change only
            // when the stats callback arrives, but local stats are zeroed at once below.
            Steamworks.SteamUserStats.ResetAllStats(true);

            // Refresh achievements from Steam
            // Stats are not refreshed immediately, so we need to do that manually
            Steamworks.SteamUserStats.RequestCurrentStats();

            foreach (Stat stat in this.steamStats)
            {
                stat.m_flStatvalue = 0.0f;
            }

        }

        /// <summary>
        /// Unlocks every achievement except the one for unlocking all of them
        /// </summary>

        public void UnlockAllAchievementsBut100()
        {
            if (!controller.Initialized)
                return;
            Debug.Log("----- STEAM ACHIEVEMENTS UNLOCKING -----");
            Debug.Log("----------------------------------------");
            Debug.Log("-------------ACHIEVEMENTS---------------");
            string temp = "PLACEHOLDER";
            float delay = 0f;
            // Unlocks are spaced two seconds apart: 0 s, 2 s, 4 s and so on. Each goes through
            // UnlockAchievement, so when the last one lands, ALL_ACHIEVEMENTS is unlocked as well.
            foreach (Achievement_t achievement in steamAchievements)
            {
                if (achievement.m_eAchievementID != "ALL_ACHIEVEMENTS")
                {
                    // The logged achieved flag shows the state before the delayed unlock runs.
                    temp = "Unlocking Achievement " + achievement.m_eAchievementID + " with Name " + achievement.m_strName + " is achieved? -> " + achievement.m_bAchieved;
                    DOVirtual.DelayedCall(delay * 2, () =>
                    {
                        this.UnlockAchievement(achievement);
                    });
                    delay++;
                    Debug.Log(temp);
                }
            }
            Debug.Log("----- END OF STEAM ACHIEVEMENTS UNLOCKING -----");
            Debug.Log("-----------------------------------------------");
        }

        #endregion

        /// <summary>
        /// Initializes the object with all the achievements and stats initialized
        /// </summary>
        /// <param name="database">This variable contain definitions of achievements and their stats</param>
        public void Init(AchievementDatabase database)
        {
            // Rebuilds both lists from the database, so local stat values start at zero again.
            steamAchievements = new List<Achievement_t>();
            Achievement_t a = null;
            foreach (Achievement achievement in database.achievements)
            {
                a = new Achievement_t(achievement.Id, achievement.Name, achievement.Description, achievement.StatID, achievement.StatRequirement);
                this.steamAchievements.Add(a);
                a = null;
            }
            steamStats = new List<Stat>();

            this.InitializeStats(database);
        }
        /// <summary>
        /// Does nothing for an unknown stat or before stats are valid. Otherwise a value of 3 plus
        /// 2 sets 5.
        /// </summary>
        public void AddToStatValue(string statID, float value)
        {
            Stat s = steamStats.Find((x) => x.m_strStatID == statID);
            if (s != null)
                this.SetStatValue(statID, s.m_flStatvalue + value);
        }
        /// <summary>
        /// Unknown stats read as 0.
        /// </summary>
        public float GetStatValue(string statID)
        {
            Stat s = steamStats.Find((x) => x.m_strStatID == statID);
            return s == null ? 0f : s.m_flStatvalue;
        }
        /// <summary>
        /// Steam keeps these stats itself: the game's save keeps none of them and hands none back.
        /// </summary>
        public void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats)
        {
        }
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
