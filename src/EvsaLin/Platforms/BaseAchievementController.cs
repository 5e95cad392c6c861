/*
 * Tracks numeric achievement stats in two maps, local and global, and turns each stat change into
 * a 0–100 progress value for the achievements tied to that stat. Init must run first: it seeds
 * every declared stat at zero, groups achievements by stat id and gives every achievement a
 * progress of zero. LoadStats, SetStatValue and AddToStatValue write a stat and then go through
 * UpdateAchievementProgressIfNeeded, which calls UpdateAchievementProgress only when the truncated
 * percentage changes. Reaching 100 calls UnlockAchievement, an empty hook here that subclasses
 * override to reach a platform.
 */
using System;
using System.Collections.Generic; 
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class BaseAchievementController : MonoBehaviour, IAchievementController {
        protected AchievementDatabase database;

        protected Dictionary<string, float> localStats = new Dictionary<string, float>();
        protected Dictionary<string, float> globalStats = new Dictionary<string, float>();

        /// <summary>
        /// Reverse index from stat id to the achievements measured by it, so a stat change only
        /// recomputes those achievements; achievements with no StatID are absent here.
        /// </summary>
        protected Dictionary<string, List<Achievement>> achievementsByStat = new Dictionary<string, List<Achievement>>();
        /// <summary>
        /// Last progress percentage applied to each achievement, 0 to 100, used to skip repeated
        /// updates.
        /// </summary>
        protected Dictionary<Achievement, uint> achievementProgression = new Dictionary<Achievement, uint>();

        public virtual void Init(AchievementDatabase database) {
            this.database = database;

            localStats.Clear();
            globalStats.Clear();

            for (int i = 0; i < database.achievementStats.Length; i++) {
                AchievementStat achievementStat = database.achievementStats[i];

                if (achievementStat.IsGlobal) {
                    // A stat id already present keeps its first entry; duplicate ids in the
                    // database are skipped.
                    if (!globalStats.ContainsKey(achievementStat.Id)) {
                        globalStats.Add(achievementStat.Id, 0);
                    }
                }
                else {
                    if (!localStats.ContainsKey(achievementStat.Id)) {
                        localStats.Add(achievementStat.Id, 0);
                    }
                }
            }

            achievementsByStat.Clear();
            achievementProgression.Clear();
            for (int i = 0; i < database.achievements.Length; i++) {
                Achievement achievement = database.achievements[i];

                if (!String.IsNullOrEmpty(achievement.StatID)) {
                    if (!achievementsByStat.ContainsKey(achievement.StatID)) {
                        achievementsByStat.Add(achievement.StatID, new List<Achievement>());
                    }

                    achievementsByStat[achievement.StatID].Add(achievement);
                }
                // Every achievement gets a progress entry, even one not tied to a stat; this Add,
                // unlike the checked adds above, throws if the database lists the same achievement
                // twice.
                achievementProgression.Add(achievement, 0);
            }
        }

        public virtual void LoadStats(Dictionary<string, float> localStats, Dictionary<string, float> globalStats) {
            if (localStats != null) {
                // The loop walks a snapshot of the incoming keys; ids not declared in Init are
                // added, so loaded data can widen the set of stats.
                var keys = new List<string>(localStats.Keys);
                for (int i = 0; i < keys.Count; i++) {
                    var key = keys[i];
                    float value = localStats[key];

                    if (!this.localStats.ContainsKey(key)) {
                        this.localStats.Add(key, value);
                    }
                    else {
                        this.localStats[key] = value;
                    }

                    Debug.LogFormat("BaseAchievementsController.LoadStats - LocalStat {0} \t {1}", key, localStats[key]);

                    if (achievementsByStat.ContainsKey(key)) {
                        // Loaded values can complete achievements, which reaches UnlockAchievement
                        // through UpdateAchievementProgress.
                        achievementsByStat[key].ForEach(x => { UpdateAchievementProgressIfNeeded(x, value); });
                    }
                }
            }

            if (globalStats != null) {
                var keys = new List<string>(globalStats.Keys);
                for (int i = 0; i < keys.Count; i++) {
                    var key = keys[i];
                    float value = globalStats[key];

                    if (!this.globalStats.ContainsKey(key)) {
                        this.globalStats.Add(key, value);
                    }
                    else {
                        this.globalStats[key] = value;
                    }

                    Debug.LogFormat("BaseAchievementsController.LoadStats - GlobalStat {0} \t {1}", key, globalStats[key]);

                    if (achievementsByStat.ContainsKey(key)) {
                        achievementsByStat[key].ForEach(x => { UpdateAchievementProgressIfNeeded(x, value); });
                    }
                }
            }
        }

        private void UpdateAchievementProgressIfNeeded(Achievement achievement, float value) {
            // Percentage of the requirement, capped at 100 and truncated by the uint cast: value
            // 30 with StatRequirement 120 gives 25, value 119 gives 99 (99.16 truncated), value
            // 150 gives 100.
            uint progress = (uint)Mathf.Min((value / achievement.StatRequirement) * 100, 100);

            // Comparing against the stored progress keeps repeated writes of the same value from
            // re-sending updates or unlocking twice.
            if (progress != achievementProgression[achievement]) {
                UpdateAchievementProgress(achievement, progress);
            }
        }

        public virtual Dictionary<string, float> GetLocalStats() {
            // Returns the live dictionary, so writing into it changes stats without any progress
            // check.
            return localStats;
        }

        public virtual Dictionary<string, float> GetGlobalStats() {
            return globalStats;
        }

        public virtual void ResetAchievementsAndStats() {
            // Only stat values are zeroed; stored achievement progress is left as it is until a
            // later stat write recomputes it.
            if (localStats != null) {
                var keys = new List<string>(localStats.Keys);
                for (int i = 0; i < keys.Count; i++) {
                    var key = keys[i];
                    localStats[key] = 0;
                }
            }

            if (globalStats != null) {
                var keys = new List<string>(globalStats.Keys);
                for (int i = 0; i < keys.Count; i++) {
                    var key = keys[i];
                    globalStats[key] = 0;
                }
            }
        }

        public virtual void AddToStatValue(string statID, float value) {
            // Stays -1 when statID is in neither map, and that -1 is what
            // CheckAchievementCompletion then receives.
            float finalValue = -1.0f;
            // Local stats are checked first, so an id present in both maps only changes the local
            // one. Example: a local stat at 4 with value 3 becomes 7, and achievements on that
            // stat are rechecked with 7.
            if (localStats.ContainsKey(statID)) {
                localStats[statID] += value;

                Debug.LogFormat("BaseAchievementsController.AddToStatValue - LocalStat {0} \t {1}", statID, localStats[statID]);

                finalValue = localStats[statID];
            }
            else if (globalStats.ContainsKey(statID)) {
                globalStats[statID] += value;

                Debug.LogFormat("BaseAchievementsController.AddToStatValue - GlobalStat {0} \t {1}", statID, globalStats[statID]);

                finalValue = globalStats[statID];
            }

            CheckAchievementCompletion(statID, finalValue);
        }

        /// <summary>
        /// Recomputes progress for every achievement tied to statID; an id with no linked
        /// achievement does nothing.
        /// </summary>
        private void CheckAchievementCompletion(string statID, float finalValue) {
            List<Achievement> achievementsToUpdate;

            if (achievementsByStat.TryGetValue(statID, out achievementsToUpdate)) {
                for (int i = 0; i < achievementsToUpdate.Count; i++) {
                    Achievement achievement = achievementsToUpdate[i];
                    UpdateAchievementProgressIfNeeded(achievement, finalValue);
                }
            }
        }

        public virtual float GetStatValue(string statID) {
            if (localStats.ContainsKey(statID)) {
                return localStats[statID];
            }
            else if (globalStats.ContainsKey(statID)) {
                return globalStats[statID];
            }

            // -1 marks an unknown id, distinct from a declared stat whose value is 0.
            return -1;
        }

        public virtual void SetStatValue(string statID, float value) {
            float finalValue = -1.0f;
            if (localStats.ContainsKey(statID)) {
                localStats[statID] = value;

                finalValue = localStats[statID];

                Debug.LogFormat("BaseAchievementsController.SetStatValue - LocalStat {0} \t {1}", statID, localStats[statID]);
            }
            else if (globalStats.ContainsKey(statID)) {
                globalStats[statID] = value;

                finalValue = globalStats[statID];

                Debug.LogFormat("BaseAchievementsController.SetStatValue - GlobalStat {0} \t {1}", statID, globalStats[statID]);
            }

            CheckAchievementCompletion(statID, finalValue);
        }

        /// <summary>
        /// Empty hook reached when an achievement's progress reaches 100; platform subclasses put
        /// the actual unlock here.
        /// </summary>
        public virtual void UnlockAchievement(string achievementID) {
        }

        public virtual void UpdateAchievementProgress(Achievement achievement, uint progress) {
            Debug.LogFormat("BaseAchievementsController.UpdateAchievementProgress - {0} \t {1}", achievement.Id, progress);

            // Stored before unlocking so an override of UnlockAchievement already sees this
            // achievement at 100.
            achievementProgression[achievement] = progress;

            // Progress from UpdateAchievementProgressIfNeeded is capped at 100, so any stat at or
            // above the requirement lands exactly on 100 and unlocks.
            if (progress == 100) {
                UnlockAchievement(achievement.Id);
            }
        }
    }
}
