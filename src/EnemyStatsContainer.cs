using System;

/// <summary>
/// One enemy's entry in the stats table: its base stats and the stats its champion gets.
/// </summary>
[Serializable]
public class EnemyStatsContainer
{
    public string name;
    public EnemyStatModificator stats;
    public EnemyStatModificator championStats;
}
