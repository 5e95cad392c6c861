using UnityEngine;

/// <summary>
/// A dungeon's art for the results screen: the backgrounds of its reason, chests and enemies parts. One asset per
/// culture, and one common to all.
/// </summary>
public class DungeonData : ScriptableObject
{
    public Sprite resultBaseReason;
    public Sprite resultBaseChests;
    public Sprite resultBaseEnemies;
}

public class CommonDungeonData : DungeonData
{
}

public class GolemDungeonData : DungeonData
{
}

public class ForestDungeonData : DungeonData
{
}

public class DesertDungeonData : DungeonData
{
}

public class TeslaDungeonData : DungeonData
{
}
