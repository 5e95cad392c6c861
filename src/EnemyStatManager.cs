using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The enemies' stats table, read from the "EnemyStats" data file on first use: for each enemy name, its base
/// stats and what a champion of its kind gets.
/// </summary>
public class EnemyStatManager
{
    [Serializable]
    private class Table
    {
        public List<EnemyStatsContainer> enemies;
    }

    private static EnemyStatManager _instance;

    private readonly Dictionary<string, EnemyStatsContainer> _stats = new Dictionary<string, EnemyStatsContainer>();

    public static EnemyStatManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new EnemyStatManager();
                TextAsset file = Resources.Load<TextAsset>("EnemyStats");
                foreach (EnemyStatsContainer entry in JsonUtility.FromJson<Table>(file.text).enemies)
                {
                    _instance._stats[entry.name] = entry;
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// The stats of the enemy of that name; an unknown name logs an error and gets empty stats.
    /// </summary>
    public void GetModificator(string name, out EnemyStatModificator baseStats, out EnemyStatModificator championStats)
    {
        EnemyStatsContainer entry;
        if (!_stats.TryGetValue(name, out entry))
        {
            Debug.LogError("ENEMY STATS - no stats for enemy " + name);
            baseStats = new EnemyStatModificator();
            championStats = new EnemyStatModificator();
            return;
        }
        baseStats = entry.stats;
        championStats = entry.championStats;
    }
}
