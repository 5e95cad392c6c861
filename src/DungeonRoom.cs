using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One room of a dungeon floor: its layout (roomInfo and the obstacle grid built from it), its four door slots
/// (north, south, west, east), its enemies, chests and dropped items. A room stays inactive until the hero first
/// enters it; its contents are made when it is placed and start when it first becomes the current room. Entering
/// a room with enemies left closes its doors until they are all defeated.
/// </summary>
public class DungeonRoom : MonoBehaviour
{
    [Header("Layout")]
    public DungeonRoomInfo roomInfo;
    public Vector2 size;
    public int roomFloorWidth;
    public int roomFloorHeight;
    public int gridSlicesX;
    public int gridSlicesY;
    public int[] obstaclesGrid;

    [Header("Parts")]
    public Transform cameraObjective;
    public SpriteRenderer lights;
    public SpriteRenderer shadows;
    /// <summary>
    /// Indexed by side: 0 north, 1 south, 2 west, 3 east. Null where the room has no door.
    /// </summary>
    public List<DungeonDoor> roomDoors;
    /// <summary>
    /// The walls that close each door gap, by side; active where there is no door.
    /// </summary>
    public List<GameObject> roomDoorsBoundaries;

    [Header("State")]
    [HideInInspector] public int x;
    [HideInInspector] public int y;
    public bool isInit;
    public bool isEnd;
    public bool isSecret;
    public bool isLocked;
    public bool hasBeenVisited;
    public DungeonRoom secretRoom;
    /// <summary>
    /// The tile whose hole leads down into secretRoom, or -1.
    /// </summary>
    public int secretHoleTile = -1;
    /// <summary>
    /// The side that holds the entrance (first room) or exit (last room) door, or -1.
    /// </summary>
    public int specialRoomIndex = -1;
    public EmblemPortal portal;
    public float enemiesAppearDelay = 0.5f;

    public List<Enemy> roomEnemies;
    public List<Chest> roomChests;
    public List<DungeonRoomInfo.EnemySpawn> deadEnemies;

    public event Action OnRoomEnter;
    public event Action OnRoomExit;
    public event Action OnAllEnemiesDefeated;
    public event Action<List<ItemStack>> OnDropListChanged;

    List<DungeonRoomInfo.EnemySpawn> _pendingEnemies;
    readonly Dictionary<Enemy, DungeonRoomInfo.EnemySpawn> _enemySpawns = new Dictionary<Enemy, DungeonRoomInfo.EnemySpawn>();
    readonly List<ItemStack> _dropList = new List<ItemStack>();
    readonly List<int> _chestTiles = new List<int>();
    bool _withChampion;

    public bool isRoomCleared
    {
        get { return AreAllEnemiesDefeated(); }
    }

    #region Setup

    /// <summary>
    /// Takes the layout (or keeps the one the room already holds), builds the obstacle grid from one of its
    /// obstacle packs and keeps the doors on the sides the layout allows.
    /// </summary>
    public void InitializeRoom(DungeonRoomInfo info = null)
    {
        if (info != null)
        {
            roomInfo = info;
        }

        obstaclesGrid = new int[gridSlicesX * gridSlicesY];
        _chestTiles.Clear();
        if (roomInfo.obstaclesSpawnPacks != null && roomInfo.obstaclesSpawnPacks.Count > 0)
        {
            DungeonRoomInfo.ObstaclePack pack = roomInfo.obstaclesSpawnPacks[UnityEngine.Random.Range(0, roomInfo.obstaclesSpawnPacks.Count)];
            foreach (DungeonRoomInfo.TileSpawn spawn in pack.spawns)
            {
                if (spawn.index >= 0 && spawn.index < obstaclesGrid.Length)
                {
                    obstaclesGrid[spawn.index] = (int)TileToObject(spawn.tile);
                    // A chest room's chest stands on its chest tile (DungeonRoomDatabase.GetChestRoomsByCulture).
                    if (spawn.tile == DungeonRoomInfo.DungeonTile.Chest)
                        _chestTiles.Add(spawn.index);
                }
            }
        }

        bool filterDoors = roomInfo.availableDoors != null && roomInfo.availableDoors.Count > 0;
        for (int side = 0; side < roomDoors.Count; side++)
        {
            DungeonDoor door = roomDoors[side];
            if (door == null)
            {
                continue;
            }

            door.doorRoom = this;
            if (filterDoors && !roomInfo.availableDoors.Contains((DungeonRoomInfo.Doors)(1 << side)))
            {
                door.SetAsClosed();
                RemoveDoor(side);
            }
        }

        OnAllEnemiesDefeated -= OpenAllDoors;
        OnAllEnemiesDefeated += OpenAllDoors;
    }

    /// <summary>
    /// Called once the room stands in its floor: dresses it for the culture and level, makes its holes, rocks,
    /// slime and falling floors from the grid and the prefabs its layout names, and picks the enemies that appear
    /// on the first visit. withChampion turns the first of them into a champion.
    /// </summary>
    public void RoomPlaced(int level, bool withChampion)
    {
        _withChampion = withChampion && roomInfo.canContainChampion;

        DungeonRoomGenerator generator = GetRoomGenerator();
        if (generator != null)
        {
            generator.SetBackgroundImages(this, level);
            generator.AddLightShadow(this);
            if (HasTile(DungeonLevelBlueprint.Object.HOLE) || HasTile(DungeonLevelBlueprint.Object.PIT_THIN))
                generator.GenerateHolesPrefab(this);
            if (HasTile(DungeonLevelBlueprint.Object.SLIME))
                generator.GenerateSlimePrefab(this);
            if (HasTile(DungeonLevelBlueprint.Object.ROCK))
                generator.GenerateRocksPrefab(this);
            if (HasTile(DungeonLevelBlueprint.Object.FALLING_FLOOR))
                generator.GenerateFallingFloorPrefab(this);
        }

        if (roomInfo.prefabSpawnPacks != null)
        {
            foreach (DungeonRoomInfo.PrefabSpawn spawn in roomInfo.prefabSpawnPacks)
            {
                GameObject prefab = ObstaclePrefabRegister.GetObstacleByName(roomInfo.culture, spawn.prefab.name);
                if (prefab == null)
                    prefab = ObstaclePrefabRegister.GetCommonObstacleByName(spawn.prefab.name);
                if (prefab == null)
                {
                    Debug.LogError("Prefab with name " + spawn.prefab.name + " not found for room " + roomInfo.name);
                    continue;
                }
                for (int i = 0; i < Mathf.Max(1, spawn.prefab.quantity); i++)
                {
                    GameObject instance = Instantiate(prefab, transform);
                    instance.transform.localPosition = spawn.position;
                    // The floor's first breakables lie as skeletons, as many as TransformToSkeleton lets
                    // (maxSkeletonsInFloor).
                    foreach (BreakableObjectBehaviour breakable in instance.GetComponentsInChildren<BreakableObjectBehaviour>(true))
                        breakable.TransformToSkeleton();
                }
            }
        }

        // A chest tile holds a chest of the floor's level, among the chests that the waves shrine also raises.
        string[] chestIDs = Constants.GetStringArray("ChestsIDs");
        foreach (int tile in _chestTiles)
            SpawnChest(tile, chestIDs[Mathf.Min(level, chestIDs.Length - 1)]);

        // The chests the layout placed belong to the room (the special chests register themselves as they start).
        foreach (Chest chest in GetComponentsInChildren<Chest>(true))
        {
            if (chest.GetType() == typeof(Chest) && !roomChests.Contains(chest))
                roomChests.Add(chest);
        }

        _pendingEnemies = null;
        if (roomInfo.enemiesSpawnPacks != null && roomInfo.enemiesSpawnPacks.Count > 0)
        {
            DungeonRoomInfo.EnemyPack pack = roomInfo.enemiesSpawnPacks[UnityEngine.Random.Range(0, roomInfo.enemiesSpawnPacks.Count)];
            if (pack.spawns.Count > 0)
                _pendingEnemies = new List<DungeonRoomInfo.EnemySpawn>(pack.spawns);
        }
    }

    public void GetMiddleDetailFromGrid()
    {
        DungeonRoomGenerator generator = GetRoomGenerator();
        if (generator != null)
            generator.GetMiddleDetailZonesFromGrid(this);
    }

    DungeonRoomGenerator GetRoomGenerator()
    {
        if (DungeonManager.Instance && DungeonManager.Instance.roomGenerator)
            return DungeonManager.Instance.roomGenerator;
        return Resources.Load<DungeonRoomGenerator>("DungeonRoomGenerator");
    }

    bool HasTile(DungeonLevelBlueprint.Object tile)
    {
        return obstaclesGrid != null && Array.IndexOf(obstaclesGrid, (int)tile) != -1;
    }

    /// <summary>
    /// A layout tile as a grid value; a tile that allows several contents (None_Holes, Holes_Rocks) gets one of
    /// them at random.
    /// </summary>
    static DungeonLevelBlueprint.Object TileToObject(DungeonRoomInfo.DungeonTile tile)
    {
        var options = new List<DungeonLevelBlueprint.Object>();
        if ((tile & DungeonRoomInfo.DungeonTile.None) != 0) options.Add(DungeonLevelBlueprint.Object.EMPTY);
        if ((tile & DungeonRoomInfo.DungeonTile.Holes) != 0) options.Add(DungeonLevelBlueprint.Object.HOLE);
        if ((tile & DungeonRoomInfo.DungeonTile.Rocks) != 0) options.Add(DungeonLevelBlueprint.Object.ROCK);
        if ((tile & DungeonRoomInfo.DungeonTile.FallingFloors) != 0) options.Add(DungeonLevelBlueprint.Object.FALLING_FLOOR);
        if ((tile & DungeonRoomInfo.DungeonTile.Slime) != 0) options.Add(DungeonLevelBlueprint.Object.SLIME);
        return options.Count == 0 ? DungeonLevelBlueprint.Object.EMPTY : options[UnityEngine.Random.Range(0, options.Count)];
    }

    #endregion

    #region Enter and exit

    /// <summary>
    /// Shows the room and raises OnRoomEnter. With enemies left (or still to appear) the doors close and the hero
    /// is in combat; the first visit's enemies are made at once (what the room holds counts them as it starts, as
    /// a timed chest its time) and come for him after enemiesAppearDelay.
    /// </summary>
    public virtual void EnterRoom()
    {
        gameObject.SetActive(true);

        if (!AreAllEnemiesDefeated())
        {
            CloseAllDoors();
            if (HeroMerchant.Instance)
                HeroMerchant.Instance.IsInCombat = true;
            CancelInvoke("StartEnemies");
            SpawnPendingEnemies();
            Invoke("StartEnemies", enemiesAppearDelay);
        }
        else
        {
            UnlockChests();
        }

        if (OnRoomEnter != null)
            OnRoomEnter();

        MimimapUpdateOnEnterRoom();
        Invoke("EnableRoomDoorsColliders", 0.5f);
    }

    /// <summary>
    /// The room counts as visited from the moment the hero leaves it; its enemies stop chasing him.
    /// </summary>
    public virtual void ExitRoom()
    {
        hasBeenVisited = true;
        // A secret room lies in its room's place: it goes when the hero climbs back.
        if (isSecret)
            gameObject.SetActive(false);
        CancelInvoke("StartEnemies");

        foreach (Enemy enemy in roomEnemies)
        {
            if (enemy != null && enemy.enemyStats.isAlive)
            {
                enemy.enemyBehaviour.StopTargetingPlayer();
                enemy.enemyBehaviour.OnPlayerLeaveRoom();
            }
        }

        if (HUDManager.Instance && HUDManager.Instance.minimap)
            HUDManager.Instance.minimap.OnRoomExit(this);

        if (OnRoomExit != null)
            OnRoomExit();
    }

    public void MimimapUpdateOnEnterRoom()
    {
        if (HUDManager.Instance && HUDManager.Instance.minimap)
        {
            HUDManager.Instance.minimap.OnRoomEntered(this);
            HUDManager.Instance.minimap.Center(this);
        }
    }

    /// <summary>
    /// A fall into a hole hurts the hero and puts him back, except in a room whose hole leads to the next floor.
    /// </summary>
    public virtual bool OnPlayerFallsOnHole()
    {
        if (secretRoom != null && Vector2.Distance(HeroMerchant.Instance.transform.position, (Vector2)transform.position + TranslateTileToPosition(secretHoleTile)) <= Constants.GetFloat("tileSize"))
        {
            // The fall's end (HeroMerchantController.OnSpecialHoleFall) takes him down.
            HeroMerchantController.OnSpecialHoleFall += FallIntoSecretRoom;
            return false;
        }
        return GetComponentInChildren<NextLevelPortal>() == null;
    }

    void FallIntoSecretRoom()
    {
        HeroMerchantController.OnSpecialHoleFall -= FallIntoSecretRoom;
        DungeonManager.Instance.ChangeRoomToSpecial(secretRoom);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes this room the secret room under the given one: it lies in that room's place, without doors; the hero
    /// falls into it through the hole on holeTile, which its advisor shows on his first visit, and climbs back up
    /// its rope.
    /// </summary>
    public void PlaceUnder(DungeonRoom room, int holeTile, GameObject ropePrefab, GameObject advisorPrefab)
    {
        isSecret = true;
        x = room.x;
        y = room.y;
        transform.position = room.transform.position;
        for (int side = 0; side < roomDoors.Count; side++)
            RemoveDoor(side);

        room.secretRoom = this;
        room.secretHoleTile = holeTile;
        room.obstaclesGrid[holeTile] = (int)DungeonLevelBlueprint.Object.HOLE;
        Instantiate(advisorPrefab, room.transform).GetComponent<DungeonRoomSecretAdvisor>().Init(room, this, holeTile);

        // The rope looks for its trigger among its active children: it is tied while the room shows for a moment
        // (what it holds starts when the hero first comes down).
        DungeonRoomSecretRope rope = Instantiate(ropePrefab, transform).GetComponent<DungeonRoomSecretRope>();
        gameObject.SetActive(true);
        rope.Init(this, room);
        gameObject.SetActive(false);
    }

    #endregion

    #region Enemies

    void SpawnPendingEnemies()
    {
        List<DungeonRoomInfo.EnemySpawn> spawns = _pendingEnemies;
        if (spawns == null)
            return;
        _pendingEnemies = null;

        bool championMade = !_withChampion;
        foreach (DungeonRoomInfo.EnemySpawn spawn in spawns)
        {
            for (int i = 0; i < Mathf.Max(1, spawn.enemy.quantity); i++)
            {
                Enemy enemy = SpawnEnemy(spawn, spawn.index);
                if (enemy == null)
                    continue;
                if (!championMade)
                {
                    enemy.TransformToChampion();
                    championMade = true;
                }
            }
        }

        if (AreAllEnemiesDefeated())
            AllEnemiesDefeated();
    }

    void StartEnemies()
    {
        foreach (Enemy enemy in roomEnemies)
        {
            if (enemy != null && enemy.enemyStats.isAlive)
                enemy.enemyBehaviour.StartTargetingPlayer();
        }
    }

    /// <summary>
    /// Makes one enemy of the room's culture on the given tile; it belongs to the room until it dies. Null when
    /// no enemy of that name exists.
    /// </summary>
    public Enemy SpawnEnemy(DungeonRoomInfo.EnemySpawn spawnInfo, int tileIndex)
    {
        GameObject prefab = EnemiesPrefabRegister.GetEnemyByName(roomInfo.culture, spawnInfo.enemy.name);
        if (prefab == null)
        {
            Debug.LogError("Enemy with name " + spawnInfo.enemy.name + " not found for culture " + roomInfo.culture);
            return null;
        }

        // Enemies go back to this point when the hero comes back (EnemyBehaviour.EnemyRoom_OnRoomEnter).
        Transform spawnPoint = new GameObject("EnemySpawn_" + tileIndex).transform;
        spawnPoint.SetParent(transform, false);
        spawnPoint.localPosition = TranslateTileToPosition(tileIndex);

        GameObject instance = Instantiate(prefab, spawnPoint);
        instance.transform.localPosition = Vector3.zero;
        Enemy enemy = instance.GetComponent<Enemy>();
        enemy.enemyRoom = this;
        enemy.Init(spawnInfo.enemy.name);

        roomEnemies.Add(enemy);
        _enemySpawns[enemy] = new DungeonRoomInfo.EnemySpawn { index = tileIndex, enemy = spawnInfo.enemy };
        return enemy;
    }

    /// <summary>
    /// Invulnerable enemies don't count: they die when the others are defeated.
    /// </summary>
    public bool AreAllEnemiesDefeated()
    {
        if (_pendingEnemies != null)
            return false;
        return roomEnemies.TrueForAll(e => e == null || !e.enemyStats.isAlive || e is InvulnerableEnemy);
    }

    public void EnemyDefeated(Enemy enemy)
    {
        DungeonRoomInfo.EnemySpawn spawn;
        if (_enemySpawns.TryGetValue(enemy, out spawn))
        {
            _enemySpawns.Remove(enemy);
            deadEnemies.Add(spawn);
        }
        roomEnemies.Remove(enemy);

        if (AreAllEnemiesDefeated())
            AllEnemiesDefeated();
    }

    /// <summary>
    /// Brings a dead enemy back where it first stood; the room is in combat again.
    /// </summary>
    public void ResurrectEnemy(DungeonRoomInfo.EnemySpawn spawn)
    {
        if (spawn == null || !deadEnemies.Remove(spawn))
            return;

        Enemy enemy = SpawnEnemy(spawn, spawn.index);
        if (enemy != null)
        {
            enemy.enemyBehaviour.StartTargetingPlayer();
            CloseAllDoors();
            if (HeroMerchant.Instance && IsCurrentRoom())
                HeroMerchant.Instance.IsInCombat = true;
        }
    }

    void AllEnemiesDefeated()
    {
        if (HeroMerchant.Instance && IsCurrentRoom())
            HeroMerchant.Instance.IsInCombat = false;
        UnlockChests();

        if (OnAllEnemiesDefeated != null)
            OnAllEnemiesDefeated();
    }

    /// <summary>
    /// A room's chests stay locked while it holds enemies.
    /// </summary>
    void UnlockChests()
    {
        foreach (Chest chest in GetComponentsInChildren<Chest>())
            chest.isLocked = false;
    }

    bool IsCurrentRoom()
    {
        return DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom == this;
    }

    public void SpawnEnemyDeadSprite(Sprite sprite, Vector3 position)
    {
        SpriteRenderer corpse = new GameObject("EnemyDeadSprite").AddComponent<SpriteRenderer>();
        corpse.transform.SetParent(transform, true);
        corpse.transform.position = position;
        corpse.sprite = sprite;
        corpse.sortingLayerName = "Background";
    }

    public GameObject SpawnChest(int tileIndex, string chestID)
    {
        GameObject chest = Instantiate(PrefabRegister.Instance.GetPrefabByName(chestID), transform);
        chest.transform.localPosition = TranslateTileToPosition(tileIndex);
        return chest;
    }

    #endregion

    #region Drops

    public void AddDropItems(List<ItemStack> items)
    {
        _dropList.AddRange(items.FindAll(item => item != null));
        if (OnDropListChanged != null)
            OnDropListChanged(GetDropList());
    }

    public void RemoveDropItem(ItemStack item)
    {
        if (_dropList.Remove(item) && OnDropListChanged != null)
            OnDropListChanged(GetDropList());
    }

    /// <summary>
    /// The items dropped in the room that are still lying there.
    /// </summary>
    public List<ItemStack> GetDropList()
    {
        _dropList.RemoveAll(item => item == null);
        return _dropList;
    }

    #endregion

    #region Doors

    public void OpenAllDoors()
    {
        if (isLocked)
            return;

        foreach (DungeonDoor door in roomDoors)
        {
            if (door != null && !door.isOpened)
                door.OpenDoor();
        }
    }

    void CloseAllDoors()
    {
        foreach (DungeonDoor door in roomDoors)
        {
            if (door != null && door.isOpened)
                door.CloseDoor();
        }
    }

    public void EnableRoomDoorsColliders()
    {
        SetDoorsColliders(true);
    }

    public void DisableRoomDoorsColliders()
    {
        SetDoorsColliders(false);
    }

    void SetDoorsColliders(bool value)
    {
        foreach (DungeonDoor door in roomDoors)
        {
            if (door != null && door.GetComponent<Collider2D>())
                door.GetComponent<Collider2D>().enabled = value;
        }
    }

    public void OnDoorOpened(DungeonDoor door)
    {
        UpdateMinimapRoom();
    }

    public void OnDoorClosed(DungeonDoor door)
    {
        UpdateMinimapRoom();
    }

    // Doors open and close while the floor is built, before the minimap has drawn it (LoadDungeonGraphics).
    void UpdateMinimapRoom()
    {
        if (HUDManager.Instance && HUDManager.Instance.minimap && HUDManager.Instance.minimap.minimapGraphics != null)
            HUDManager.Instance.minimap.UpdateRoom(this);
    }

    public DungeonRoom GetNorthRoom() { return GetRoom(DungeonLevelBlueprint.North); }
    public DungeonRoom GetSouthRoom() { return GetRoom(DungeonLevelBlueprint.South); }
    public DungeonRoom GetWestRoom() { return GetRoom(DungeonLevelBlueprint.West); }
    public DungeonRoom GetEastRoom() { return GetRoom(DungeonLevelBlueprint.East); }

    DungeonRoom GetRoom(int side)
    {
        DungeonDoor door = side < roomDoors.Count ? roomDoors[side] : null;
        return door != null ? door.destinationRoom : null;
    }

    public DungeonDoor GetSouthDoor()
    {
        return roomDoors.Count > DungeonLevelBlueprint.South ? roomDoors[DungeonLevelBlueprint.South] : null;
    }

    /// <summary>
    /// The doors that lead to rooms the hero has already been in.
    /// </summary>
    public List<DungeonDoor> GetUsedDoors()
    {
        return roomDoors.FindAll(door => door != null && door.destinationRoom != null && door.destinationRoom.hasBeenVisited);
    }

    /// <summary>
    /// Puts a copy of a special door (an entrance or an exit) on the given side, which becomes specialRoomIndex.
    /// </summary>
    public void AddSpecialInitDoor(GameObject doorPrefab, int index)
    {
        PlaceSpecialDoor(Instantiate(doorPrefab), index);
    }

    /// <summary>
    /// Puts newDoor where door stands and takes door away.
    /// </summary>
    public void ReplaceSpecialDoor(GameObject newDoor, DungeonDoor door)
    {
        int side = roomDoors.IndexOf(door);
        if (side == -1)
        {
            Debug.LogError("Door " + door + " is not a door of room " + name);
            return;
        }
        PlaceSpecialDoor(newDoor, side);
    }

    void PlaceSpecialDoor(GameObject newDoor, int side)
    {
        Transform slot = roomDoors[side] != null ? roomDoors[side].transform : roomDoorsBoundaries[side].transform;
        newDoor.transform.SetParent(slot.parent, false);
        newDoor.transform.position = slot.position;
        newDoor.transform.rotation = slot.rotation;

        RemoveDoor(side);
        DungeonDoor door = newDoor.GetComponent<DungeonDoor>();
        if (door != null)
            door.doorRoom = this;
        roomDoors[side] = door;
        roomDoorsBoundaries[side].SetActive(false);
        specialRoomIndex = side;
    }

    /// <summary>
    /// Takes the door of a side away and closes the gap with its wall.
    /// </summary>
    void RemoveDoor(int side)
    {
        if (roomDoors[side] != null)
        {
            Destroy(roomDoors[side].gameObject);
            roomDoors[side] = null;
        }
        if (side < roomDoorsBoundaries.Count && roomDoorsBoundaries[side] != null)
            roomDoorsBoundaries[side].SetActive(true);
    }

    #endregion

    #region Tiles

    /// <summary>
    /// The tile under a world position, clamped to the grid.
    /// </summary>
    public void TranslatePositionToTile(Vector2 position, ref int tileX, ref int tileY)
    {
        float tileSize = Constants.GetFloat("tileSize");
        Vector2 local = position - (Vector2)transform.position;
        tileX = Mathf.Clamp(Mathf.FloorToInt((local.x + gridSlicesX * tileSize * 0.5f) / tileSize), 0, gridSlicesX - 1);
        tileY = Mathf.Clamp(Mathf.FloorToInt((local.y + gridSlicesY * tileSize * 0.5f) / tileSize), 0, gridSlicesY - 1);
    }

    /// <summary>
    /// The grid index (x + y * gridSlicesX) of the tile under a world position.
    /// </summary>
    public int TranslatePositionToTile(Vector2 position)
    {
        int tileX = 0, tileY = 0;
        TranslatePositionToTile(position, ref tileX, ref tileY);
        return tileX + tileY * gridSlicesX;
    }

    /// <summary>
    /// The centre of a tile, relative to the room.
    /// </summary>
    public Vector2 TranslateTileToPosition(int index)
    {
        float tileSize = Constants.GetFloat("tileSize");
        int tileX = index % gridSlicesX;
        int tileY = index / gridSlicesX;
        return new Vector2((tileX + 0.5f - gridSlicesX * 0.5f) * tileSize, (tileY + 0.5f - gridSlicesY * 0.5f) * tileSize);
    }

    #endregion
}
