/*
 * Holds the dungeon's room definitions as an editor asset: a room list and per-culture
 * corrupted-room name lists loaded from a JSON text resource, plus special rooms set in the
 * Inspector. Lookups filter the loaded list by culture, dungeon level, the timed flag and whether
 * the first obstacle spawn pack places a chest. Corrupted-room pools are rebuilt from the name
 * lists each time they are requested. Saving writes the loaded data and every public
 * DungeonRoomInfo field back under the same resource name as indented JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonRoomDatabase : ScriptableObject
{
    /// <summary>
    /// Full path of the most recent save; only SaveRoomsToJSON sets it.
    /// </summary>
    private string _lastFile;
    /// <summary>
    /// Shape of the JSON resource; the corrupted lists hold room names, which UpdateCorruptedRooms
    /// resolves against rooms by name and culture.
    /// </summary>
    [Serializable]
    public struct RoomDatabase
    {
        public List<DungeonRoomInfo> rooms;
        public List<string> GolemCorruptedRooms;
        public List<string> ForestCorruptedRooms;
        public List<string> DesertCorruptedRooms;
        public List<string> TeslaCorruptedRooms;
    }

    /// <summary>
    /// Resource name without extension; Resources.Load uses it as is, while saving appends ".json"
    /// under the Resources folder.
    /// </summary>
    public string filename = "rooms";
    [Header("Special rooms")]
    public DungeonRoomInfo campRoomInfo;
    public DungeonRoomInfo initRoomInfo;
    public DungeonRoomInfo healingRoomInfo;
    public DungeonRoomInfo waveRoomInfo;
    public DungeonRoomInfo sendToHomeRoomInfo;
    public DungeonRoomInfo testRoomInfo;
    public DungeonRoomInfo wandererNestRoomInfo;
    public DungeonRoomInfo abandonedItemsRoomInfo;
    public GameObject dungeonRoomPrefab;
    public DungeonRoomInfo specialForestRoomInfo;

    /// <summary>
    /// These four pools are rebuilt on each GetCorruptedRooms call, so any values kept here get
    /// replaced.
    /// </summary>
    [HideInInspector]
    public List<DungeonRoomInfo> GolemCorruptedRooms;
    [HideInInspector]
    public List<DungeonRoomInfo> ForestCorruptedRooms;
    [HideInInspector]
    public List<DungeonRoomInfo> DesertCorruptedRooms;
    [HideInInspector]
    public List<DungeonRoomInfo> TeslaCorruptedRooms;

    public RoomDatabase database;

    [ContextMenu("LoadRoomsFromJSON")]
    public void LoadFromJSON()
    {
        database = new RoomDatabase();
        // The text asset must sit in a Resources folder under this name; the parsed result
        // replaces the whole database.
        string text = Resources.Load<TextAsset>(filename).text;
        database = JsonUtility.FromJson<RoomDatabase>(text);
    }

    public void LoadRoomsFromPrefab()
    {
    }

    public DungeonRoomInfo GetSpecialDungeonRoom(ItemMaster.Culture culture)
    {
        return null;
    }

    public DungeonRoomInfo GetRoomByName(ItemMaster.Culture culture, string name)
    {
        // Loaded rooms must match both culture and name. The special-room fallbacks below match
        // the name only, ignore culture, and are tried in this order, so a name shared by two
        // special rooms yields the earlier one. specialForestRoomInfo is not checked, and no match
        // returns null.
        var result = database.rooms.Find(x => x.culture == culture && name == x.name);
        if (result == null && name == initRoomInfo.name)
            result = initRoomInfo;
        if (result == null && name == healingRoomInfo.name)
            result = healingRoomInfo;
        if (result == null && name == campRoomInfo.name)
            result = campRoomInfo;
        if (result == null && name == waveRoomInfo.name)
            result = waveRoomInfo;
        if (result == null && name == sendToHomeRoomInfo.name)
            result = sendToHomeRoomInfo;
        if (result == null && name == testRoomInfo.name)
            result = testRoomInfo;
        if (result == null && name == wandererNestRoomInfo.name)
            result = wandererNestRoomInfo;
        if (result == null && name == abandonedItemsRoomInfo.name)
            result = abandonedItemsRoomInfo;
        return result;
    }

    public List<DungeonRoomInfo> GetRoomsByCulture(ItemMaster.Culture culture, int level)
    {
        // Level 2 reads isOnLevel3, level 1 reads isOnLevel2, and any other value reads
        // isOnLevel1. Timed rooms and rooms whose first spawn pack places a Chest tile are left
        // out; each room needs at least one spawn pack for the index to succeed.
        return database.rooms.FindAll(x => x.culture == culture && (level == 2 ? x.isOnLevel3 : level == 1 ? x.isOnLevel2 : x.isOnLevel1) && !x.isTimedRoom && x.obstaclesSpawnPacks[0].spawns.Find(y => y.tile == DungeonRoomInfo.DungeonTile.Chest) == null);
    }

    public List<DungeonRoomInfo> GetTimedChestRoomsByCulture(ItemMaster.Culture culture, int level)
    {
        return database.rooms.FindAll(x => x.culture == culture && (level == 2 ? x.isOnLevel3 : level == 1 ?  x.isOnLevel2 : x.isOnLevel1) && x.isTimedRoom);
    }

    public List<DungeonRoomInfo> GetChestRoomsByCulture(ItemMaster.Culture culture, int level)
    {
        // Timed rooms are not excluded here, so a timed room with a chest appears both in this
        // list and in the timed list.
        return database.rooms.FindAll(x => x.culture == culture && (level == 2 ? x.isOnLevel3 : level == 1 ? x.isOnLevel2 : x.isOnLevel1) && x.obstaclesSpawnPacks[0].spawns.Find(y => y.tile == DungeonRoomInfo.DungeonTile.Chest) != null);
    }

    private int TranslateLocalPosToGrid(DungeonRoom room, Vector2 position)
    {
        int tileX = 0, tileY = 0;
        room.TranslatePositionToTile(position, ref tileX, ref tileY);
        // Row-major index: tile (3, 2) in a room with gridSlicesX 10 gives 3 + 2 * 10 = 23.
        return tileX + tileY * room.gridSlicesX;
    }

    private DungeonRoomInfo.DungeonTile PrefabTileToJSOnTile(int prefabTile)
    {
        switch (prefabTile)
        {
            case 1:
                return DungeonRoomInfo.DungeonTile.Holes;
            case 2:
                return DungeonRoomInfo.DungeonTile.Rocks;
            case 3:
                return DungeonRoomInfo.DungeonTile.Slime;
            case 4:
                return DungeonRoomInfo.DungeonTile.FallingFloors;
        }
        // Codes outside 1 to 4, including 0, map to None.
        return DungeonRoomInfo.DungeonTile.None;
    }

    [ContextMenu("SaveRoomsToJSON")]
    public void SaveRoomsToJSON()
    {
        // Written back as LoadFromJSON reads it, into the project's Resources folder, with the special rooms (this
        // asset's own fields, which the start reads from the same file) kept beside the rooms.
        _lastFile = System.IO.Path.Combine(Application.dataPath, "Resources/" + filename + ".json");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_lastFile));
        // FullSerializer turns the JsonUtility text into an editable tree so extra keys can be
        // added to it.
        FullSerializer.fsData file = FullSerializer.fsJsonParser.Parse(JsonUtility.ToJson(database));
        // GetFields returns public instance fields, so every public DungeonRoomInfo field,
        // specialForestRoomInfo included, is stored under its field name.
        foreach (System.Reflection.FieldInfo field in GetType().GetFields())
        {
            if (field.FieldType == typeof(DungeonRoomInfo))
                file.AsDictionary[field.Name] = FullSerializer.fsJsonParser.Parse(JsonUtility.ToJson(field.GetValue(this)));
        }
        System.IO.File.WriteAllText(_lastFile, FullSerializer.fsJsonPrinter.PrettyJson(file));
    }

    private void RefreshAssets()
    {
    }

    private void UpdateCorruptedRooms()
    {
        // Each pool is filled from another culture's rooms. Forest rooms named in
        // ForestCorruptedRooms go to the Golem pool, Desert rooms go to the Forest pool, and Tech
        // rooms go to the Desert pool. Golem rooms wait in this list, and the Tech pool then gets
        // them plus the Golem and Forest pools. Names with no matching room are dropped.
        List<DungeonRoomInfo> techRooms = new List<DungeonRoomInfo>();
        GolemCorruptedRooms = new List<DungeonRoomInfo>();
        ForestCorruptedRooms = new List<DungeonRoomInfo>();
        DesertCorruptedRooms = new List<DungeonRoomInfo>();
        TeslaCorruptedRooms = new List<DungeonRoomInfo>();

        var culture = ItemMaster.Culture.Golem;
        foreach (var roomName in database.GolemCorruptedRooms)
        {
            var room = database.rooms.Find(x => x.culture == culture && x.name == roomName);
            if (room != null)
                techRooms.Add(room);
        }

        culture = ItemMaster.Culture.Forest;
        foreach (var roomName in database.ForestCorruptedRooms)
        {
            var room = database.rooms.Find(x => x.culture == culture && x.name == roomName);
            if (room != null)
                GolemCorruptedRooms.Add(room);
        }

        culture = ItemMaster.Culture.Desert;
        foreach (var roomName in database.DesertCorruptedRooms)
        {
            var room = database.rooms.Find(x => x.culture == culture && x.name == roomName);
            if (room != null)
                ForestCorruptedRooms.Add(room);
        }

        culture = ItemMaster.Culture.Tech;
        foreach (var roomName in database.TeslaCorruptedRooms)
        {
            var room = database.rooms.Find(x => x.culture == culture && x.name == roomName);
            if (room != null)
                DesertCorruptedRooms.Add(room);
        }

        // This must run after the loops above, since it copies the Golem and Forest pools they
        // fill.
        TeslaCorruptedRooms.AddRange(techRooms);
        TeslaCorruptedRooms.AddRange(GolemCorruptedRooms);
        TeslaCorruptedRooms.AddRange(ForestCorruptedRooms);
    }

    public List<DungeonRoomInfo> GetCorruptedRooms(ItemMaster.Culture culture)
    {
        // Returns the field list itself, so callers share it until the next call replaces it;
        // cultures outside the four cases return null.
        UpdateCorruptedRooms();
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                return GolemCorruptedRooms;
            case ItemMaster.Culture.Forest:
                return ForestCorruptedRooms;
            case ItemMaster.Culture.Desert:
                return DesertCorruptedRooms;
            case ItemMaster.Culture.Tech:
                return TeslaCorruptedRooms;
        }
        return null;
    }
}
