using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a dungeon floor under the scene's DungeonManager. A floor is drawn from a seed (DungeonLevelBlueprint):
/// each cell of the plan gets a room whose layout, taken from the DungeonRoomDatabase, has doors on the sides the
/// plan joins; joined rooms' doors lead into each other. The first room gets the entrance behind the hero, the
/// last one the exit to the next floor (or, on the last floor, the door of the culture's boss room when there is
/// one). Other rooms are the database's special rooms (see PickSpecialRooms), and a secret room may lie under one
/// of the common rooms. OnGeneratedDungeon fires once the floor stands.
/// </summary>
public static class DungeonGenerator
{
    public static event Action OnGeneratedDungeon;

    /// <summary>
    /// The floor standing now (culture, floor and seed), as a save record for the emblem portal.
    /// </summary>
    public static DungeonSaveInfo currentFloor;

    public const string DatabasePath = "DungeonRoomDatabase";
    public const string EntranceDoorPath = "DungeonGeneration/LastLevelDoor";
    public const string ExitDoorPath = "DungeonGeneration/NextLevelDoor";
    public const string BossRoomsPath = "DungeonGeneration/BossRooms/";
    public const string SecretRopePath = "DungeonGeneration/SecretRope";
    public const string SecretAdvisorPath = "DungeonGeneration/SecretAdvisor";

    const int LastLevel = 2;
    static readonly Vector2 roomSpacing = new Vector2(640f, 400f);

    public static void GenerateDungeon(ItemMaster.Culture culture, int level, bool isTest)
    {
        Generate(culture, level, UnityEngine.Random.Range(1, int.MaxValue), isTest, null);
    }

    /// <summary>
    /// The floor of the record, rebuilt from its seed; the hero comes back to the room that holds its portal.
    /// </summary>
    public static void GenerateSavedDungeon(DungeonSaveInfo info)
    {
        Generate(info.culture, info.floor, info.seed, false, info);
    }

    /// <summary>
    /// A floor made by hand: the prefab's rooms, already joined, become the floor.
    /// </summary>
    public static void GenerateDungeonPrefab(GameObject prefab)
    {
        DungeonManager manager = GetManager();
        if (manager == null)
            return;
        ClearFloor(manager);

        GameObject instance = UnityEngine.Object.Instantiate(prefab);
        while (instance.transform.childCount > 0)
            instance.transform.GetChild(0).SetParent(manager.transform, true);
        UnityEngine.Object.Destroy(instance);

        var rooms = new List<DungeonRoom>(manager.GetComponentsInChildren<DungeonRoom>(true));
        DungeonRoom first = rooms.Find(r => r.isInit);
        if (first == null)
            first = rooms[0];

        manager.level = 0;
        manager.culture = first.roomInfo.culture;
        foreach (DungeonRoom room in rooms)
        {
            room.InitializeRoom();
            room.RoomPlaced(0, false);
            room.gameObject.SetActive(room == first);
        }

        currentFloor = new DungeonSaveInfo { culture = manager.culture, floor = 0 };
        // A floor made by hand (the tutorial's) handles the hero's death itself: no results screen.
        Finish(manager, rooms, first, first, false);
    }

    static void Generate(ItemMaster.Culture culture, int level, int seed, bool isTest, DungeonSaveInfo saved)
    {
        DungeonManager manager = GetManager();
        if (manager == null)
            return;
        ClearFloor(manager);

        DungeonRoomDatabase database = Resources.Load<DungeonRoomDatabase>(DatabasePath);
        if (database.database.rooms == null)
            database.LoadFromJSON();

        // The rooms' own random picks (obstacle and enemy packs) follow the seed too.
        UnityEngine.Random.InitState(seed);
        DungeonLevelBlueprint plan = DungeonLevelBlueprint.Create(seed, isTest ? 1 : 7 + level * 2);

        manager.level = level;
        manager.culture = culture;
        // A floor rebuilt from its record keeps the camp it was first made with, so that its rooms fall the same.
        int[] visited = GameManager.Instance.currentGameSlot.maxDungeonLevelVisited;
        bool camp = saved != null ? saved.camp : culture == ItemMaster.Culture.Golem && level > 0 && visited[(int)culture] < level;
        currentFloor = new DungeonSaveInfo { culture = culture, floor = level, seed = seed, camp = camp };

        GameObject bossRoomPrefab = level == LastLevel ? Resources.Load<GameObject>(BossRoomsPath + culture) : null;
        int exitSide = -1;
        DungeonLevelBlueprint.Cell last = plan.last;
        if (!isTest)
        {
            exitSide = plan.GetFreeSide(last);
            if (exitSide == -1)
            {
                bossRoomPrefab = null;
                exitSide = Array.FindIndex(last.doors, joined => !joined);
            }
        }

        // Minimap coordinates start at 0; the boss room, beyond the last room, counts too.
        int minX = plan.cells.Min(c => c.x), minY = plan.cells.Min(c => c.y);
        if (bossRoomPrefab != null)
        {
            minX = Mathf.Min(minX, last.x + DungeonLevelBlueprint.StepX(exitSide));
            minY = Mathf.Min(minY, last.y + DungeonLevelBlueprint.StepY(exitSide));
        }

        Dictionary<DungeonLevelBlueprint.Cell, List<DungeonRoomInfo>> special = isTest ? new Dictionary<DungeonLevelBlueprint.Cell, List<DungeonRoomInfo>>() : PickSpecialRooms(database, plan, culture, level, camp);
        List<DungeonRoomInfo> corrupted = database.GetCorruptedRooms(culture) ?? new List<DungeonRoomInfo>();
        var common = new List<DungeonRoom>();

        var rooms = new List<DungeonRoom>();
        var roomOf = new Dictionary<DungeonLevelBlueprint.Cell, DungeonRoom>();
        foreach (DungeonLevelBlueprint.Cell cell in plan.cells)
        {
            var sides = new List<DungeonRoomInfo.Doors>();
            for (int side = 0; side < 4; side++)
            {
                if (cell.doors[side] || (cell == plan.first && side == DungeonLevelBlueprint.South) || (cell == last && side == exitSide))
                    sides.Add((DungeonRoomInfo.Doors)(1 << side));
            }

            DungeonRoomInfo info;
            List<DungeonRoomInfo> specialRooms;
            if (isTest)
                info = database.testRoomInfo;
            else if (cell == plan.first)
                info = database.initRoomInfo;
            else if (cell == plan.healing)
                info = database.healingRoomInfo;
            else if (special.TryGetValue(cell, out specialRooms))
                info = PickRoom(specialRooms, sides);
            else
                info = PickRoom(database.GetRoomsByCulture(culture, level), sides);

            // A corrupted room keeps its own culture: its look and its enemies (the minimap marks it).
            bool isCorrupted = corrupted.Contains(info);
            info = JsonUtility.FromJson<DungeonRoomInfo>(JsonUtility.ToJson(info));
            if (!isCorrupted)
                info.culture = culture;
            info.availableDoors = sides;

            DungeonRoom room = UnityEngine.Object.Instantiate(database.dungeonRoomPrefab, manager.transform).GetComponent<DungeonRoom>();
            room.gameObject.SetActive(false);
            room.name = "Room_" + (cell.x - minX) + "_" + (cell.y - minY) + "_" + info.name;
            room.transform.localPosition = new Vector3(cell.x * roomSpacing.x, cell.y * roomSpacing.y, 0f);
            room.x = cell.x - minX;
            room.y = cell.y - minY;
            room.isInit = cell == plan.first;
            room.isEnd = cell == last;
            room.InitializeRoom(info);

            rooms.Add(room);
            roomOf[cell] = room;
            if (!isTest && cell != plan.first && cell != last && cell != plan.healing && !special.ContainsKey(cell))
                common.Add(room);
        }

        if (!isTest)
        {
            PlaceSecretRoom(database, manager, common, culture, rooms);
        }

        foreach (DungeonLevelBlueprint.Cell cell in plan.cells)
        {
            foreach (int side in new[] { DungeonLevelBlueprint.North, DungeonLevelBlueprint.East })
            {
                if (cell.doors[side])
                {
                    DungeonLevelBlueprint.Cell next = plan.GetCell(cell.x + DungeonLevelBlueprint.StepX(side), cell.y + DungeonLevelBlueprint.StepY(side));
                    Join(roomOf[cell].roomDoors[side], roomOf[next].roomDoors[DungeonLevelBlueprint.Opposite(side)]);
                }
            }
        }

        DungeonRoom first = roomOf[plan.first];
        manager.initialDungeonRoom = null;
        manager.healingDungeonRoom = plan.healing != null ? roomOf[plan.healing] : null;
        manager.bossRoom = null;

        if (!isTest)
        {
            first.AddSpecialInitDoor(Resources.Load<GameObject>(EntranceDoorPath), DungeonLevelBlueprint.South);
            first.GetComponentInChildren<DungeonLastLevelDoor>(true).Initialize();

            DungeonRoom end = roomOf[last];
            if (bossRoomPrefab != null)
            {
                DungeonBossRoom bossRoom = PlaceBossRoom(manager, bossRoomPrefab, end, exitSide, last);
                bossRoom.x = last.x + DungeonLevelBlueprint.StepX(exitSide) - minX;
                bossRoom.y = last.y + DungeonLevelBlueprint.StepY(exitSide) - minY;
                manager.bossRoom = bossRoom;
                rooms.Add(bossRoom);
            }
            else
            {
                end.ReplaceSpecialDoor(UnityEngine.Object.Instantiate(Resources.Load<GameObject>(ExitDoorPath)), end.roomDoors[exitSide]);
                NextLevelDoor exit = end.GetComponentInChildren<NextLevelDoor>(true);
                exit.culture = culture;
                exit.Init(level, end);
            }
        }

        foreach (DungeonRoom room in rooms)
        {
            if (!(room is DungeonBossRoom))
                room.RoomPlaced(level, level > 0 && !room.isInit && room != manager.healingDungeonRoom && UnityEngine.Random.value < 0.2f);
        }
        // The chests of the floor, of which the map tells how many are opened; a secret room's don't count.
        int chests = rooms.Where(r => !r.isSecret).Sum(r => r.roomChests.Count);

        DungeonRoom current = first;
        if (saved != null)
        {
            Vector2 portal = saved.portalPosition;
            current = rooms.OrderBy(r => Vector2.Distance(r.transform.position, portal)).First();
        }
        // The entrance door listens to the first room once it shows.
        manager.initialDungeonRoom = first;
        first.gameObject.SetActive(true);
        current.gameObject.SetActive(true);

        Debug.Log("DUNGEON - " + culture + " floor " + level + " generated from seed " + seed + ": " + rooms.Count + " rooms");
        Finish(manager, rooms, first, current, true, chests);
    }

    static void Finish(DungeonManager manager, List<DungeonRoom> rooms, DungeonRoom first, DungeonRoom current, bool deathToResults, int chests = 0)
    {
        manager.dungeonRooms = rooms;
        manager.initialDungeonRoom = first;
        manager.currentDungeonRoom = current;
        manager.totalDungeonRooms = rooms.Count;
        manager.visitedDungeonRooms = 0;
        manager.chestCount = chests;
        manager.StartCoroutine(Announce(manager, rooms, deathToResults));
    }

    /// <summary>
    /// The floor is announced on the next frame, once its rooms have woken: the manager starts, the minimap
    /// draws it and OnGeneratedDungeon fires (the loading screen listens from the moment generation starts).
    /// </summary>
    static IEnumerator Announce(DungeonManager manager, List<DungeonRoom> rooms, bool deathToResults)
    {
        yield return null;
        if (deathToResults)
            manager.Init();
        manager.enabled = true;

        if (HUDManager.Instance && HUDManager.Instance.minimap)
        {
            int width = 0, height = 0;
            foreach (DungeonRoom room in rooms)
            {
                width = Mathf.Max(width, room.x + 1);
                height = Mathf.Max(height, room.y + 1);
            }
            HUDManager.Instance.minimap.LoadDungeonGraphics(new Vector2(width, height), rooms);
        }

        if (OnGeneratedDungeon != null)
            OnGeneratedDungeon();
    }

    /// <summary>
    /// The special rooms of a floor, each on a cell of its own other than the first, the last and the healing one,
    /// as many as the floor has room for while one common room is left, in this order: the camp where the hero
    /// finds the mirror (the Golem dungeon's second floor) and the emblem (its third), the first time he gets there
    /// (UnlockUtilityCampGenerator); the Forest's special room on its floors that lead further down; one of the
    /// floor's chest rooms and one of its timed chest rooms, which the common picks leave out (GetRoomsByCulture);
    /// and one of the culture's corrupted rooms.
    /// </summary>
    static Dictionary<DungeonLevelBlueprint.Cell, List<DungeonRoomInfo>> PickSpecialRooms(DungeonRoomDatabase database, DungeonLevelBlueprint plan, ItemMaster.Culture culture, int level, bool camp)
    {
        var kinds = new List<List<DungeonRoomInfo>>();
        if (camp)
            kinds.Add(new List<DungeonRoomInfo> { database.campRoomInfo });
        if (culture == ItemMaster.Culture.Forest && level < LastLevel)
            kinds.Add(new List<DungeonRoomInfo> { database.specialForestRoomInfo });
        kinds.Add(database.GetChestRoomsByCulture(culture, level));
        kinds.Add(database.GetTimedChestRoomsByCulture(culture, level));
        kinds.Add(database.GetCorruptedRooms(culture) ?? new List<DungeonRoomInfo>());
        kinds.RemoveAll(k => k.Count == 0);
        var special = new Dictionary<DungeonLevelBlueprint.Cell, List<DungeonRoomInfo>>();
        if (kinds.Count == 0)
            return special;

        List<DungeonLevelBlueprint.Cell> cells = plan.cells.FindAll(c => c != plan.first && c != plan.last && c != plan.healing)
            .OrderBy(c => UnityEngine.Random.value).ToList();
        // One cell at least keeps a common room, under which a secret room may lie.
        for (int i = 0; i < kinds.Count && i < cells.Count - 1; i++)
            special[cells[i]] = kinds[i];
        return special;
    }

    /// <summary>
    /// One of the database's secret rooms (the waves shrine's, the one that sends home, the wanderer's nest, the
    /// abandoned items') under one of the floor's common rooms, through a hole on a free tile of it.
    /// </summary>
    static void PlaceSecretRoom(DungeonRoomDatabase database, DungeonManager manager, List<DungeonRoom> common, ItemMaster.Culture culture, List<DungeonRoom> rooms)
    {
        if (common.Count == 0 || culture == ItemMaster.Culture.Unknown)
            return;
        DungeonRoom room = common[UnityEngine.Random.Range(0, common.Count)];
        var holes = new List<int>();
        for (int tile = 0; tile < room.obstaclesGrid.Length; tile++)
        {
            int tileX = tile % room.gridSlicesX, tileY = tile / room.gridSlicesX;
            if (room.obstaclesGrid[tile] == (int)DungeonLevelBlueprint.Object.EMPTY && tileX > 1 && tileX < room.gridSlicesX - 2 && tileY > 1 && tileY < room.gridSlicesY - 2)
                holes.Add(tile);
        }
        if (holes.Count == 0)
            return;

        DungeonRoomInfo[] secrets = { database.waveRoomInfo, database.sendToHomeRoomInfo, database.wandererNestRoomInfo, database.abandonedItemsRoomInfo };
        DungeonRoomInfo info = JsonUtility.FromJson<DungeonRoomInfo>(JsonUtility.ToJson(secrets[UnityEngine.Random.Range(0, secrets.Length)]));
        info.culture = culture;
        DungeonRoom secret = UnityEngine.Object.Instantiate(database.dungeonRoomPrefab, manager.transform).GetComponent<DungeonRoom>();
        secret.gameObject.SetActive(false);
        secret.name = "Room_Secret_" + info.name;
        secret.InitializeRoom(info);
        secret.PlaceUnder(room, holes[UnityEngine.Random.Range(0, holes.Count)], Resources.Load<GameObject>(SecretRopePath), Resources.Load<GameObject>(SecretAdvisorPath));
        rooms.Add(secret);
    }

    static DungeonManager GetManager()
    {
        DungeonManager manager = DungeonManager.Instance;
        if (manager == null)
            Debug.LogError("DUNGEON - no DungeonManager in the scene: the dungeon scene is not loaded");
        return manager;
    }

    static void ClearFloor(DungeonManager manager)
    {
        foreach (DungeonRoom room in manager.GetComponentsInChildren<DungeonRoom>(true))
        {
            room.transform.SetParent(null);
            UnityEngine.Object.Destroy(room.gameObject);
        }
    }

    /// <summary>
    /// A layout with doors on all the given sides, weighted by its weight; with none, the layout that allows the
    /// most of them.
    /// </summary>
    static DungeonRoomInfo PickRoom(List<DungeonRoomInfo> rooms, List<DungeonRoomInfo.Doors> sides)
    {
        List<DungeonRoomInfo> fitting = rooms.FindAll(r => sides.TrueForAll(s => r.availableDoors.Contains(s)));
        if (fitting.Count == 0)
        {
            fitting = rooms.OrderByDescending(r => sides.Count(s => r.availableDoors.Contains(s))).Take(1).ToList();
            Debug.LogWarning("DUNGEON - no room layout has doors on " + string.Join(",", sides) + "; using " + fitting[0].name);
        }

        float total = fitting.Sum(r => r.weight);
        float roll = UnityEngine.Random.Range(0f, total);
        foreach (DungeonRoomInfo room in fitting)
        {
            roll -= room.weight;
            if (roll <= 0f)
                return room;
        }
        return fitting[fitting.Count - 1];
    }

    /// <summary>
    /// Two facing doors lead into each other: passing one puts the hero at the other's entry point.
    /// </summary>
    internal static void Join(DungeonDoor door, DungeonDoor other)
    {
        if (door == null || other == null)
        {
            Debug.LogError("DUNGEON - a joined side has no door: " + (door ? door.doorRoom.name : "?") + " / " + (other ? other.doorRoom.name : "?"));
            return;
        }
        door.destinationRoom = other.doorRoom;
        door.playerEnterDestinyRoomPoint = EntryPoint(other);
        other.destinationRoom = door.doorRoom;
        other.playerEnterDestinyRoomPoint = EntryPoint(door);
    }

    static Transform EntryPoint(DungeonDoor door)
    {
        Transform point = door.transform.Find("EnterPoint");
        return point != null ? point : door.transform;
    }

    /// <summary>
    /// Puts the culture's boss room beyond the given side of the last room: the boss room's entrance door goes
    /// into the last room's wall, and its south door leads back.
    /// </summary>
    static DungeonBossRoom PlaceBossRoom(DungeonManager manager, GameObject prefab, DungeonRoom end, int side, DungeonLevelBlueprint.Cell last)
    {
        DungeonBossRoom bossRoom = UnityEngine.Object.Instantiate(prefab, manager.transform).GetComponent<DungeonBossRoom>();
        bossRoom.gameObject.SetActive(false);
        bossRoom.transform.localPosition = new Vector3((last.x + DungeonLevelBlueprint.StepX(side)) * roomSpacing.x, (last.y + DungeonLevelBlueprint.StepY(side)) * roomSpacing.y, 0f);
        bossRoom.roomInfo.culture = manager.culture;

        DungeonBossRoomEnterDoor enterDoor = bossRoom.bossRoomEnterDoor;
        end.ReplaceSpecialDoor(enterDoor.gameObject, end.roomDoors[side]);
        enterDoor.previousRoom = end;
        enterDoor.bossRoom = bossRoom;
        enterDoor.destinationRoom = bossRoom;
        enterDoor.playerEnterDestinyRoomPoint = bossRoom.playerBossRoomDestinyPoint;
        Transform back = EntryPoint(enterDoor);
        back.position = enterDoor.transform.position + (end.transform.position - enterDoor.transform.position).normalized * 48f;

        bossRoom.southDoor.doorRoom = bossRoom;
        bossRoom.southDoor.destinationRoom = end;
        bossRoom.southDoor.playerEnterDestinyRoomPoint = EntryPoint(enterDoor);

        manager.dungeonBoosEnterDoor = enterDoor;
        return bossRoom;
    }
}
