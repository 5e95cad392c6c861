/*
 * Extends the base achievement tracking so that every stat write and unlock is mirrored to Steam
 * through SteamUserStats. Changes are pushed with SetStat or SetAchievement and then committed by
 * one shared coroutine that calls StoreStats, so bursts of changes share a commit. Start waits for
 * the platform controller before reading the app id and registering the Steam callbacks, and
 * Update stays idle until then. The callbacks and the stats request only log state, while
 * UnlockAchievement also grants ALL_ACHIEVEMENTS once every other achievement is at 100.
 */
using System; 
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace EvsaLin.Platforms {
    public class CustomSteamAchievementController : BaseAchievementController {
        IPlatformController controller;
        /// <summary>
        /// Non-null while a StoreStatsCoroutine is running; every writer checks it so at most one
        /// commit loop runs at a time.
        /// </summary>
        Coroutine m_StoreStatsCoroutine;

        /// <summary>
        /// App id read in Start; each callback compares it with the id in the event and ignores
        /// events for other games.
        /// </summary>
        private CGameID m_GameID;

        //Steam Callbacks 
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;
        /// <summary>
        /// The Callback objects are kept in fields so they stay referenced and keep delivering
        /// events.
        /// </summary>
        protected Callback<UserStatsStored_t> m_UserStatsStored;
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;

        /// <summary>
        /// Set by DisplaySteamAchievementsAndStatsState and cleared by Update once
        /// RequestCurrentStats succeeds.
        /// </summary>
        private bool m_bRequestStats;

        #region Class methods

        /// <summary>
        /// Unity runs this Start as a coroutine, checking once per frame until the platform
        /// controller exists and reports itself initialized; until then controller stays null and
        /// Update does nothing.
        /// </summary>
        System.Collections.IEnumerator Start() {
            while(!Platform.IsControllerInitialized) { yield return null; }
            controller = Platform.Controller;

            while(!controller.Initialized) { yield return null; }
            m_GameID = new CGameID(SteamUtils.GetAppID());

            //create steam callbacks 
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        }

        public override void SetStatValue(string statID, float value) {
            base.SetStatValue(statID, value);

            SteamUserStats.SetStat(statID, value);

            if (m_StoreStatsCoroutine == null) {
                // If a commit loop is already running, it has not yet succeeded, so its next
                // StoreStats call also carries this SetStat.
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }
        }

        public override void AddToStatValue(string statID, float value) {
            base.AddToStatValue(statID, value);

            // Steam's SetStat takes an absolute value, so the accumulated total from the base maps
            // is sent rather than the increment.
            SteamUserStats.SetStat(statID, GetStatValue(statID));

            if (m_StoreStatsCoroutine == null) {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }
        }

        public override void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats) {
            Debug.LogFormat("CustomSteamAchievementController.LoadStats");
            // The base call may already unlock achievements, which schedules a commit through
            // UnlockAchievement; the null check below then reuses that coroutine.
            base.LoadStats(localStats, globalStats); 

            Debug.LogFormat("CustomSteamAchievementController.LoadStats - LocalStats");
            // Every stat in the merged maps is pushed, including ones that were not in the loaded
            // data and kept their current value.
            foreach (string key in this.localStats.Keys) {
                Debug.LogFormat("CustomSteamAchievementController.LoadStats - ({0} - {1})", key, this.localStats[key]);
                SteamUserStats.SetStat(key, this.localStats[key]);
            }

             Debug.LogFormat("CustomSteamAchievementController.LoadStats - GlobalStats");
            foreach (string key in this.globalStats.Keys) {
                Debug.LogFormat("CustomSteamAchievementController.LoadStats - ({0} - {1})", key, this.globalStats[key]);
                SteamUserStats.SetStat(key, this.globalStats[key]);
            }

            if (m_StoreStatsCoroutine == null) {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }

            // Only flags a stats request; the Steam state is logged later from
            // OnUserStatsReceived.
            DisplaySteamAchievementsAndStatsState();
        }

        private System.Collections.IEnumerator StoreStatsCoroutine() {
            bool storeStats = false;

            while (!storeStats) {
                // Yields a frame before the first StoreStats, so several SetStat calls made in the
                // same frame go out in one commit; while StoreStats returns false it is retried
                // every frame.
                yield return null;

                storeStats = SteamUserStats.StoreStats();

                Debug.Log("Requested Steam Store stats!" + storeStats);
            }

            // Cleared after success so the next change starts a new commit loop.
            m_StoreStatsCoroutine = null;
        }

        public override void UnlockAchievement(string achievementID) {
            base.UnlockAchievement(achievementID);

            SteamUserStats.SetAchievement(achievementID);

            if (m_StoreStatsCoroutine == null) {
                m_StoreStatsCoroutine = StartCoroutine(StoreStatsCoroutine());
            }

            // Checks whether every achievement other than ALL_ACHIEVEMENTS has stored progress
            // 100, stopping at the first that does not. When reached through
            // UpdateAchievementProgress the current achievement was already set to 100, so it
            // counts. If no other achievements exist, the flag stays true.
            bool allAchievementsUnlocked = true;
            foreach (Achievement achievement in achievementProgression.Keys) {
                if (achievement.Id != "ALL_ACHIEVEMENTS") {
                    allAchievementsUnlocked = achievementProgression[achievement] == 100;
                    if (!allAchievementsUnlocked) {
                        break;
                    }
                }
            }

            // The id check ends the recursion: the nested call has ALL_ACHIEVEMENTS as its id, so
            // its own check skips this branch.
            if (allAchievementsUnlocked && achievementID != "ALL_ACHIEVEMENTS") {
                UnlockAchievement("ALL_ACHIEVEMENTS");
            }
        }

        #endregion

        #region "Steam"

        //Callback methods 
        void OnUserStatsStored(UserStatsStored_t pCallback) {
            if ((ulong)m_GameID == pCallback.m_nGameID) {
                if (pCallback.m_eResult == EResult.k_EResultOK) {
                    Debug.Log("StoreStats - success");
                }
                else if (pCallback.m_eResult == EResult.k_EResultInvalidParam) {
                    Debug.Log("StoreStats - some failed to validate");
                }
                else {
                    Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        void OnAchievementStored(UserAchievementStored_t pCallback) {
            if ((ulong)m_GameID == pCallback.m_nGameID) {
                // A max progress of 0 is logged as a full unlock; any other value is logged as a
                // progress notification with current and max.
                if (pCallback.m_nMaxProgress == 0) {
                    Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
                }
                else {
                    Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
                }
            }
        }

        void Update() {
            if (controller == null || !controller.Initialized) {
                return;
            }

            if (m_bRequestStats) {
                if (!controller.Initialized) {
                    m_bRequestStats = false;
                    return;
                }

                // RequestCurrentStats is retried each frame until it returns true; the answer
                // arrives in OnUserStatsReceived.
                bool bSuccess = SteamUserStats.RequestCurrentStats();
                Debug.Log("Requested Steam stats! " + bSuccess);

                m_bRequestStats = !bSuccess;
            }
        }

        public void DisplaySteamAchievementsAndStatsState() {
            if (!controller.Initialized) {
                Debug.Log("Steamworks not Initialized");
                return;
            }

            m_bRequestStats = true;
        }

        void OnUserStatsReceived(UserStatsReceived_t pCallback) {
            Debug.LogFormat("CustomSteamAchievementsController.OnUserStatsReceived - GameId: {0}, Callback.GameId: {1}", (ulong)m_GameID, pCallback.m_nGameID);

            if ((ulong)m_GameID == pCallback.m_nGameID) {
                Debug.LogFormat("CustomSteamAchievementsController.OnUserStatsReceived - Result: {0}", pCallback.m_eResult);

                if (pCallback.m_eResult == EResult.k_EResultOK) {
                    Debug.Log("-- STEAM ACHIEVEMENTS AND STATS STATE --");
                    Debug.Log("----------------------------------------");

                    Debug.Log("-------------ACHIEVEMENTS---------------");

                    string strItemState;
                    // Lists every achievement Steam defines for the app with its achieved flag,
                    // regardless of what the local database holds.
                    for (uint i = 0; i < SteamUserStats.GetNumAchievements(); i++) {
                        var currentAchievementID = SteamUserStats.GetAchievementName(i);
                        bool achievementState = false;

                        SteamUserStats.GetAchievement(currentAchievementID, out achievementState);

                        strItemState = "Achievement " + currentAchievementID + " is achieved? -> " + achievementState;
                        Debug.Log(strItemState);
                    }

                    Debug.Log("-------------STATS---------------");

                    // Stat ids come from the local maps, local first then global, and each is
                    // looked up on Steam so local and remote values can be compared in the log.
                    var statsIDSet = new List<string>();
                    statsIDSet.AddRange(localStats.Keys);
                    statsIDSet.AddRange(globalStats.Keys);

                    Debug.Log("Number of stats: " + statsIDSet.Count); 
                    for (int i = 0; i < statsIDSet.Count; i++) {
                        float statState = 0.0f;
                        SteamUserStats.GetStat(statsIDSet[i], out statState);

                        strItemState = "Stat " + statsIDSet[i] + " value is: " + statState;
                        Debug.Log(strItemState);
                    }

                    Debug.Log("-- END OF STEAM ACHIEVEMENTS AND STATS STATE --");
                    Debug.Log("-----------------------------------------------");
                }
                else {
                    Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        /// <summary>
        /// Does nothing until the platform controller is initialized; otherwise starts the
        /// coroutine below.
        /// </summary>
        public void UnlockAllAchievementsBut100() {
            if (!controller.Initialized) {
                return;
            }

            StartCoroutine(UnlockAllAchievementsBut100Coroutine());
        }

        public System.Collections.IEnumerator UnlockAllAchievementsBut100Coroutine() {
            Debug.Log("----- STEAM ACHIEVEMENTS UNLOCKING -----");
            Debug.Log("----------------------------------------");

            Debug.Log("-------------ACHIEVEMENTS---------------");

            // One WaitForSeconds instance is reused, spacing the unlocks two seconds apart.
            WaitForSeconds wait = new WaitForSeconds(2.0f);

            string strItemState;
            int i = 0;
            foreach (Achievement achievement in database.achievements) {
                // ALL_ACHIEVEMENTS is skipped here; UnlockAchievement grants it only if every
                // other achievement already has stored progress 100, since this loop does not
                // change achievementProgression.
                if (achievement.Id != "ALL_ACHIEVEMENTS") {
                    // The state text is built before the unlock and logged after the wait, so it
                    // shows the stored progress from before this call.
                    strItemState = "Unlocking Achievement " + achievement.Id + " with Name " + achievement.Name + " is achieved? -> " + (achievementProgression[achievement] == 100);
                    UnlockAchievement(achievement.Id);

                    yield return wait;
                    i++;

                    Debug.Log(strItemState);
                }
            }
        }
        #endregion
    }
}
