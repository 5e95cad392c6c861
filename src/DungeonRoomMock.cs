using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Layout data for one room: spawn packs, door set, detail generation settings and the dungeon
/// levels it may appear on.
/// </summary>
[Serializable]
public class DungeonRoomInfo : System.Object {
    [Serializable]
    public enum DungeonTile {
        /// <summary>
        /// Bit flags, so composite values such as None_Holes and Holes_Rocks can be tested with a
        /// bitwise AND against a single tile.
        /// </summary>
        None = 1 << 0,
        Holes = 1 << 1,
        None_Holes = None | Holes,
        Rocks = 1 << 2,
        Holes_Rocks = Holes | Rocks,
        FallingFloors = 1 << 3,
        Slime = 1 << 4,
        Chest = 1 << 5
    }

    [Serializable]
    public enum Doors {
        North = 1 << 0,
        South = 1 << 1,
        West = 1 << 2,
        East = 1 << 3
    }

    [Serializable]
    public class ObstaclePack {
        public List<TileSpawn> spawns = new List<TileSpawn> ();
    }
    [Serializable]
    public class TileSpawn {
        /// <summary>
        /// Flat grid index, read as x + gridSlicesX * y by the room editor.
        /// </summary>
        public int index;
        public DungeonTile tile;
    }

    [Serializable]
    public class EnemyPack {
        public List<EnemySpawn> spawns = new List<EnemySpawn> ();
    }
    [Serializable]
    public class EnemySpawn {
        public int index;
        public PrefabSpawnInfo enemy;
    }

    [Serializable]
    public class PrefabSpawn {
        public Vector2 position;
        public PrefabSpawnInfo prefab;

        public PrefabSpawn () {
            prefab = new PrefabSpawnInfo ();
        }
    }

    public ItemMaster.Culture culture;
    public string name;
    /// <summary>
    /// Relative weight for choosing this room; the default 1 gives every room equal odds until
    /// changed.
    /// </summary>
    public float weight = 1f;

    public List<Doors> availableDoors;
    public bool canContainChampion = true;

    #region obstacles
    //Obstacles
    public List<ObstaclePack> obstaclesSpawnPacks;
    #endregion

    #region enemies
    //Enemies
    public List<EnemyPack> enemiesSpawnPacks;
    #endregion

    #region Prefab

    public List<PrefabSpawn> prefabSpawnPacks;

    #endregion

    public DungeonRoomDetailsGenerationInfo detailGenerationInfo;

    public bool isTimedRoom = false;

    public bool isOnLevel1 = true;
    public bool isOnLevel2 = true;
    public bool isOnLevel3 = true;

    /// <summary>
    /// Starts with one empty obstacle pack and one empty enemy pack, so index 0 exists for a new
    /// room. The prefab list starts empty.
    /// </summary>
    public DungeonRoomInfo () {
        this.obstaclesSpawnPacks = new List<ObstaclePack> ();
        this.obstaclesSpawnPacks.Add (new ObstaclePack ());

        this.enemiesSpawnPacks = new List<EnemyPack> ();
        this.enemiesSpawnPacks.Add (new EnemyPack ());

        this.prefabSpawnPacks = new List<PrefabSpawn> ();

        detailGenerationInfo = new DungeonRoomDetailsGenerationInfo ();
        // Created here because the field has no initializer, so a new room never holds a null zone
        // list.
        detailGenerationInfo.middleDetailZones = new List<Rect> ();
    }

    public void ObstacleImport () {
    }
}

[Serializable]
public class PrefabSpawnInfo {
    public string name = string.Empty;    
    /// <summary>
    /// Defaults to one so a newly made spawn places a single copy.
    /// </summary>
    public int quantity = 1;

    public PrefabSpawnInfo() {
        
    }

}

/// <summary>
/// Class used as box for generation infos.
/// </summary>
[Serializable]
public class DungeonRoomDetailsGenerationInfo {
    public float middleDetailGenerationProb; /**<Probability to generate any middle details for this Room.*/
    public List<Rect> middleDetailZones; /**<Zones where middle details will be generated.*/

    public float wallDetailGenerationProb = 0.75f; /**<Probability to generate any wall details for this Room.*/

    public int breakablesPerZone = 5;
    public float breakablesProbability = 0.2f;

    public int creaturesPerZone = 1;
    public float creaturesDetailGenerationProb = 0.2f; /**<Probability to generate any creature details for this Room.*/

    public float particlesDetailGenerationProb = 1f; /**<Probability to generate any particles details for this Room.*/

    public int middleDetailsPerZone = 1; /**<Number of middle details to be spawned per zone if middleDetailGenerationProb is true.*/
}
