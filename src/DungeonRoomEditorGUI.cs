/*
 * Authoring screen for dungeon rooms: it loads the room database, groups the rooms of four
 * cultures into name-sorted lists, and builds button palettes for rooms, enemies, tile obstacles
 * and placeable prefabs. Nearly every edit changes the selected room's roomInfo in place and then
 * calls OnRoomSelected, which redraws the tile grid, the prefab markers and the form fields from
 * that data. The per-culture lists hold the same room objects as the database list, so edits reach
 * the database without copying. Adding or deleting rooms changes only the lists, and
 * SaveChangesToScriptable rebuilds the database list from them. SaveAll logs a content report and
 * writes JSON, and Play builds a live test room from the selected room.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;
using UnityEngine.UI;

public class DungeonRoomEditorGUI : MonoBehaviour 
{
    /// <summary>
    /// Picks which palette panel is shown and how a drag on the grid edits the room: Enemies paints
    /// enemy spawns, Obstacles paints tiles, Prefabs leaves dragging to the prefab markers.
    /// </summary>
    public enum RoomEditionMode
    {
        Enemies,
        Obstacles,
        Prefabs
    }
	/// <summary>
	/// Room lists keyed by culture, filled in Start only for Golem, Forest, Desert and Tech.
	/// Looking up any other culture throws KeyNotFoundException, so every selectedCulture must be
	/// one of these four.
	/// </summary>
	Dictionary<ItemMaster.Culture, List<DungeonRoomInfo>> rooms = new Dictionary<ItemMaster.Culture, List<DungeonRoomInfo>>();

    [Header("Dungeon Room Editor")]

    public DungeonRoomDatabase database;
    public GameObject dungeonroomPrefab;

    [HideInInspector]
    public HeroMerchant heromerchant;
    public CanvasGroup group;
    [Header("GUI Refs")]
    public InputField inputRoomName;
    public InputField inputWeight;
    public GameObject roomPrefab;
    public GameObject enemyPrefab;
    public GameObject prefabInRoomPrefab;
    public GameObject prefabPrefab;
    public GameObject enemyInRoomPrefab;
    public Toggle level1;
    public Toggle level2;
    public Toggle level3;
    public GameObject obstaclePrefab;
    public GameObject tilePrefab;
    public RectTransform PrefabsHolder;
    public RectTransform RoomsHolder;
    public RectTransform enemiesHolder;
    public RectTransform obstaclesHolder;
    public RectTransform tilesHolder;
    public RectTransform prefabsInRoomHolder;
    public Toggle isChampion;
    public Toggle isTimed;

    
    ItemMaster.Culture selectedCulture;
    RoomEditionMode _editionMode;
    /// <summary>
    /// Setting the mode always swaps the visible palette panel through OnEditionModeChanged, even
    /// when the value is unchanged.
    /// </summary>
    public RoomEditionMode editionMode 
    {
        get {return _editionMode;}
        set
        {
            _editionMode = value;
            OnEditionModeChanged();
        } 
    }
    /// <summary>
    /// The selected room. Most handlers read currentRoomButton.roomInfo without a null check, so a
    /// room must be selected before they run.
    /// </summary>
    DungeonRoomEditorButton currentRoomButton;

    /// <summary>
    /// Buttons in the same order as rooms[selectedCulture]. Update and the name lookups in Clear
    /// and AddRoom index into this list.
    /// </summary>
    List<DungeonRoomEditorButton> currentRoomsDisplayed = new List<DungeonRoomEditorButton>();
    /// <summary>
    /// Grid cells in row-major order: the cell for column x and row y sits at x + y *
    /// roomTileCountX, the same index that spawns store.
    /// </summary>
    List<RoomEditorTileButton> tiles;

    [Header("Sprite")]
    public Color normalColor;
    public Color selectedColor;

    public Sprite holesSprite;
    public Sprite noneHolesSprite;
    public Sprite rocksSprite;
    public Sprite rocksHolesSprite;
    public Sprite fallingFloorsSprite;
    public Sprite slimeSprite;
    public Sprite chestSprite;


	List<RoomEditorEnemyButton> enemies = new List<RoomEditorEnemyButton>();
	List<RoomEditorObstacleButton> obstacles = new List<RoomEditorObstacleButton>();
	List<RoomEditorPrefabButton> prefabs = new List<RoomEditorPrefabButton>();
    List<RoomEditorPrefabInRoom> prefabsInRoom = new List<RoomEditorPrefabInRoom>();

    [Header("Status")]
    public int currentPack;
    public RoomEditorEnemyButton currentEnemy;
    public RoomEditorObstacleButton currentObstacle;
    public RoomEditorPrefabButton currentPrefab;
    public RectTransform currentEditionPanel;

    /// <summary>
    /// Floating marker for an enemy being moved. It is created by a shift-click in
    /// OnClickInsideTileView and destroyed in OnReleaseEnemyMove.
    /// </summary>
    public RoomEditorEnemyMoveButton enemyMove;

    GridLayoutGroup tilesGrid;
    
    [Header("Doors")]
    public Toggle NorthDoor;
    public Toggle SouthDoor;
    public Toggle WestDoor;
    public Toggle EastDoor;
    [Header("PrefabRoomEdit")]
    public DungeonRoom editThis;
    public Slider packSlider;
    /// <summary>
    /// Wraps editThis.roomInfo in a new room button and selects it. The button gets no editor and
    /// no parent, and it is not added to currentRoomsDisplayed.
    /// </summary>
    private void PrefabUpdate()
    {
        currentRoomButton = Instantiate(roomPrefab).GetComponent<DungeonRoomEditorButton>();
        currentRoomButton.roomInfo = editThis.roomInfo;
        OnRoomSelected(currentRoomButton);
    }
	/// <summary>
	/// Order matters: constants must be loaded before the tile counts are read, and the database
	/// must be loaded before rooms are grouped. OnDie is a static event, so TestFinished runs
	/// whenever the hero dies.
	/// </summary>
	void Start () 
    { 
        Constants.ReadDefaultFile();
        database.LoadFromJSON();

        HeroMerchant.OnDie += TestFinished; 

        //Create Tiles.
        tiles = new List<RoomEditorTileButton>();
        tilesGrid = tilesHolder.GetComponent<GridLayoutGroup>();
        // With the column count fixed to roomTileCountX, the grid layout wraps its children into
        // rows, so the i-th child appears at column i % X and row i / X.
        tilesGrid.constraintCount = Constants.GetInt("roomTileCountX");
        for (int i = 0; i < Constants.GetInt("roomTileCountX") * Constants.GetInt("roomTileCountY"); i++)
        {
            GameObject tile = Instantiate(tilePrefab);

            RoomEditorTileButton tb = tile.GetComponent<RoomEditorTileButton>();
            tb.index = i;
            tb.editor = this;
		    tb.transform.SetParent(tilesHolder.transform);
    

            tiles.Add(tb);
        }

        List<ItemMaster.Culture> allCultures = new List<ItemMaster.Culture>(){
            ItemMaster.Culture.Golem,
            ItemMaster.Culture.Forest,
            ItemMaster.Culture.Desert,
            ItemMaster.Culture.Tech
        };

        foreach (var culture in allCultures)
        {
            
            // FindAll returns a new list holding the same DungeonRoomInfo objects, so edits made
            // through these lists change the database entries too.
            List<DungeonRoomInfo> roomsOfCulture = database.database.rooms.FindAll(x => x.culture == culture);
            roomsOfCulture.Sort((x,y)=>x.name.CompareTo(y.name));
            rooms[culture] = roomsOfCulture;
        }

        List<DungeonRoomInfo.DungeonTile> tileTypes = new List<DungeonRoomInfo.DungeonTile>()
        {
            DungeonRoomInfo.DungeonTile.Holes,
            DungeonRoomInfo.DungeonTile.None_Holes,
            DungeonRoomInfo.DungeonTile.Rocks,
            DungeonRoomInfo.DungeonTile.Holes_Rocks,
            DungeonRoomInfo.DungeonTile.FallingFloors,
            DungeonRoomInfo.DungeonTile.Slime,
            DungeonRoomInfo.DungeonTile.Chest
        };
	
        // One palette button per listed tile type, placed under the first child of
        // obstaclesHolder. Selecting one sets currentObstacle for painting.
        obstacles = new List<RoomEditorObstacleButton>();
	    for (int i = 0; i < tileTypes.Count; i++)
        {
		    GameObject gameObject = Instantiate(obstaclePrefab);

		    RoomEditorObstacleButton oButton = gameObject.GetComponent<RoomEditorObstacleButton>();
		    oButton.image.sprite = GetSpriteFromTile(tileTypes[i]);
		    oButton.editor = this;
		    oButton.tile = tileTypes[i];
		    obstacles.Add(oButton);

		    gameObject.transform.SetParent(obstaclesHolder.GetChild(0));
		    // Makes the icon square, using its current width for both sides.
		    oButton.image.rectTransform.sizeDelta = Vector2.one * oButton.image.rectTransform.sizeDelta.x;
	    }

        // Builds every culture-dependent list, and selects the first Golem room if there is one.
        OnCultureChanged(ItemMaster.Culture.Golem);
    }
    /// <summary>
    /// Rebuilds the room list, enemy palette and prefab palette for a culture, and destroys the old
    /// buttons first. Rename, delete, clear and add also call it as a refresh, and it moves the
    /// selection to the first room of the culture.
    /// </summary>
    public void OnCultureChanged(ItemMaster.Culture culture)
    {
        selectedCulture = culture;
        for (int i = 0; i < currentRoomsDisplayed.Count; i++)
        {
            Destroy(currentRoomsDisplayed[i].gameObject);
        }
        currentRoomsDisplayed.Clear();

        List<DungeonRoomInfo> roomsOfCulture = rooms[selectedCulture];
        for (int i = 0; i < roomsOfCulture.Count; i++)
        {
            GameObject gameObject = Instantiate(roomPrefab);

            DungeonRoomEditorButton editorRoomButton = gameObject.GetComponent<DungeonRoomEditorButton>();
            editorRoomButton.editor = this;
            editorRoomButton.roomInfo = roomsOfCulture[i];
            editorRoomButton.originalName = roomsOfCulture[i].name;
            // All new buttons start unselected. OnRoomSelected below gives one of them
            // selectedColor.
            editorRoomButton.GetComponent<Image>().color = normalColor;

            currentRoomsDisplayed.Add(editorRoomButton);

            gameObject.transform.SetParent(RoomsHolder);
        }

        List<GameObject> listForEnemies = null;
        // Each case passes the same culture it matched. Any other value leaves listForEnemies
        // null, and the enemy palette stays empty.
        switch(culture)
        {
            case ItemMaster.Culture.Golem:
            {
                listForEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Golem);
            }break;
            case ItemMaster.Culture.Forest:
            {
                listForEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Forest);
            }break;
            case ItemMaster.Culture.Desert:
            {
                listForEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Desert);
            }break;
            case ItemMaster.Culture.Tech:
            {
                listForEnemies = EnemiesPrefabRegister.GetEnemiesByCulture(ItemMaster.Culture.Tech);
            }break;
        } 
        for (int i = 0; i < enemies.Count; i++)
        {
            Destroy(enemies[i].gameObject);
        }
        // The old enemy buttons are destroyed above, so a new list replaces the stale references.
        enemies = new List<RoomEditorEnemyButton>();

        if (listForEnemies != null && listForEnemies.Count > 0)
        {
            for (int i = 0; i < listForEnemies.Count; i++)
            {
                GameObject gameObject = Instantiate(enemyPrefab);

                RoomEditorEnemyButton eButton = gameObject.GetComponent<RoomEditorEnemyButton>();
                eButton.image.sprite = listForEnemies[i].GetComponentInChildren<SpriteRenderer>().sprite;
                eButton.enemyName = listForEnemies[i].name;
                eButton.editor = this;
                enemies.Add(eButton);

                gameObject.transform.SetParent(enemiesHolder.GetChild(0));
                eButton.image.SetNativeSize();
            }
            
        }


        foreach (var item in prefabs)
        {
            Destroy(item.gameObject);
        }

        prefabs = new List<RoomEditorPrefabButton>();
        // The prefab palette holds the common obstacles first, then the obstacles of this culture.
        // OnRoomSelected matches room prefabs to it by name.
        List<GameObject> allObstacles = new List<GameObject>(ObstaclePrefabRegister.GetCommonObstacles());
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                {
                    allObstacles.AddRange(ObstaclePrefabRegister.GetObstacles(ItemMaster.Culture.Golem));
                } break;
            case ItemMaster.Culture.Forest:
                {
                    allObstacles.AddRange(ObstaclePrefabRegister.GetObstacles(ItemMaster.Culture.Forest));
                } break;
            case ItemMaster.Culture.Desert:
                {
                    allObstacles.AddRange(ObstaclePrefabRegister.GetObstacles(ItemMaster.Culture.Desert));
                } break;
            case ItemMaster.Culture.Tech:
                {
                    allObstacles.AddRange(ObstaclePrefabRegister.GetObstacles(ItemMaster.Culture.Tech));
                } break;
        }
        for (int i = 0; i < allObstacles.Count; i++)
        {
            GameObject gameObject = Instantiate(prefabPrefab);

            RoomEditorPrefabButton pButton = gameObject.GetComponent<RoomEditorPrefabButton>();
            var rendes = allObstacles[i].GetComponentInChildren<SpriteRenderer>();
            // Obstacles without a SpriteRenderer get a button with no sprite instead of failing.
            pButton.image.sprite = rendes == null ? null : rendes.sprite;
            pButton.prefabName = allObstacles[i].name;
            pButton.editor = this;
            prefabs.Add(pButton);

            gameObject.transform.SetParent(PrefabsHolder.GetChild(0));
            pButton.image.rectTransform.sizeDelta = Vector2.one * pButton.image.rectTransform.sizeDelta.x;
        }

        // Preselects the first enemy so that painting has a currentEnemy. When the culture has no
        // rooms, the room selection is not replaced.
        if (enemies.Count > 0)
            OnEnemySelected(enemies[0]);
        if (currentRoomsDisplayed.Count > 0)
            OnRoomSelected(currentRoomsDisplayed[0]);

        OnEditionModeChanged();
    }
    /// <summary>
    /// The redraw every edit ends with. It highlights the button, loads the form fields, repaints
    /// all tiles from obstacle pack 0 and from the current enemy pack, and recreates the prefab
    /// markers from the room data.
    /// </summary>
    public void OnRoomSelected(DungeonRoomEditorButton button)
    {
        if (currentRoomButton)
            currentRoomButton.GetComponent<Image>().color = normalColor;
        var image = button.GetComponent<Image>();
        if (image)
            image.color = selectedColor;

        // The pack index resets only when a different room is chosen, so a redraw of the same room
        // keeps the pack being edited.
        if (currentRoomButton != button)
            currentPack = 0;
        currentRoomButton = button;
        // The slider runs from 0 to the last pack. With one pack its maximum is 0.
        packSlider.maxValue = currentRoomButton.roomInfo.enemiesSpawnPacks.Count-1;

        inputRoomName.text = currentRoomButton.roomInfo.name;
        level1.isOn = currentRoomButton.roomInfo.isOnLevel1;
        level2.isOn = currentRoomButton.roomInfo.isOnLevel2;
        level3.isOn = currentRoomButton.roomInfo.isOnLevel3;
        // Both flags are read before either toggle is set, as a toggle's change writes both toggles to the room.
        bool canContainChampion = currentRoomButton.roomInfo.canContainChampion, isTimedRoom = currentRoomButton.roomInfo.isTimedRoom;
        isChampion.isOn = canContainChampion;
        isTimed.isOn = isTimedRoom;
        inputWeight.text = currentRoomButton.roomInfo.weight.ToString();


        // Each cell is cleared before drawing, because spawns only set sprites and never remove
        // them.
        for (int i = 0; i < Constants.GetInt("roomTileCountX") * Constants.GetInt("roomTileCountY"); i++)
        {
            tiles[i].Clear();
        }

        // Only the first obstacle pack is drawn and edited. SaveAll removes any later ones.
        var obstacles = currentRoomButton.roomInfo.obstaclesSpawnPacks;
        if (obstacles != null && obstacles.Count > 0)
        {
            for (int i = 0; i < obstacles[0].spawns.Count; i++)
            {
                tiles[obstacles[0].spawns[i].index].SetObstacleSprite(
                    GetSpriteFromTile(obstacles[0].spawns[i].tile));
            }
        }

        var enemies = currentRoomButton.roomInfo.enemiesSpawnPacks;
        if (enemies != null && enemies.Count > 0)
        {
            // Requires currentPack to be below the pack count. DeletePack and room changes reset
            // it to 0.
            for (int i = 0; i < enemies[currentPack].spawns.Count; i++)
            {
                tiles[enemies[currentPack].spawns[i].index].SetEnemySprite(
                    GetSpriteFromEnemy(currentRoomButton.roomInfo.culture,
                    enemies[currentPack].spawns[i].enemy.name));
            }
        }

        // Markers are always rebuilt from prefabSpawnPacks. Passing isOnLoad true keeps
        // CreatePrefabOnPosition from adding the spawn to the room a second time.
        foreach (var item in prefabsInRoom)
        {
            Destroy(item.gameObject);
        }
        prefabsInRoom.Clear();
		
        var prefabs = currentRoomButton.roomInfo.prefabSpawnPacks;
        if (prefabs != null && prefabs.Count > 0)
        {
			foreach (var spawn in prefabs)
            {
                // Every prefab name in the room must exist in the current culture's palette. If
                // none matches, Find returns null and the next line throws.
                var pButton = this.prefabs.Find(x => x.prefabName == spawn.prefab.name);
                var prefab = CreatePrefabOnPosition(spawn,true);
                prefab.image.sprite = pButton.image.sprite;
                // "n1" shows one decimal place, so 2.46 appears as 2.5.
                prefab.X.text = prefab.info.position.x.ToString("n1");
                prefab.Y.text = prefab.info.position.y.ToString("n1");
                prefab.image.SetNativeSize();

            }
        } 
        // Door toggles are set last, from the room's availableDoors.
        UpdateDoors();
    }
    /// <summary>
    /// Mirrors obstacle and enemy spawns left to right in every pack, then redraws. Prefab spawn
    /// positions are not moved.
    /// </summary>
    public void FlipX()
    {
		int xRes = Constants.GetInt("roomTileCountX");
        foreach (var item in currentRoomButton.roomInfo.obstaclesSpawnPacks)
        {
            foreach (var spawn in item.spawns)
            {
				int tileX = spawn.index % xRes;
				int tileY =spawn.index / xRes;

				// Row-major index is y * X + x, and mirroring maps column x to X - x - 1. With X =
				// 10, index 23 (x 3, y 2) becomes 2 * 10 + 6 = 26.
				spawn.index = tileY*xRes + (xRes - tileX - 1);
            }
        }
        foreach (var item in currentRoomButton.roomInfo.enemiesSpawnPacks)
        {
            foreach (var spawn in item.spawns)
            {
				int tileX = spawn.index % xRes;
				int tileY =spawn.index / xRes;
				spawn.index = tileY*xRes + (xRes - tileX - 1);
            }
        }
        OnRoomSelected(currentRoomButton);
    }
    /// <summary>
    /// Mirrors obstacle and enemy spawns top to bottom in every pack, then redraws. Prefab spawns
    /// are left as they are.
    /// </summary>
    public void FlipY()
    {
		int xRes = Constants.GetInt("roomTileCountX");
		int yRes = Constants.GetInt("roomTileCountY");
        foreach (var item in currentRoomButton.roomInfo.obstaclesSpawnPacks)
        {
            foreach (var spawn in item.spawns)
            {
                int tileX = spawn.index % xRes;
				int tileY = spawn.index / xRes;
				// Row y maps to Y - y - 1. With X = 10 and Y = 8, index 23 (x 3, y 2) becomes 3 +
				// 5 * 10 = 53.
				spawn.index = tileX + (yRes-tileY-1) * xRes;
            }
        }
        foreach (var item in currentRoomButton.roomInfo.enemiesSpawnPacks)
        {
            foreach (var spawn in item.spawns)
            {
                int tileX = spawn.index % xRes;
				int tileY = spawn.index / xRes;
				spawn.index = tileX + (yRes-tileY-1) * xRes;
            }
        }
        OnRoomSelected(currentRoomButton);
    }

    public void OnLevel1Changed()
    {
        currentRoomButton.roomInfo.isOnLevel1 = level1.isOn;
    }
    public void OnLevel2Changed()
    {
        currentRoomButton.roomInfo.isOnLevel2 = level2.isOn;
    }    
    public void OnLevel3Changed()
    {
        currentRoomButton.roomInfo.isOnLevel3 = level3.isOn;
    }

    /// <summary>
    /// A room always keeps at least one enemy pack. After a removal the editor falls back to pack
    /// 0, because currentPack may now be past the end.
    /// </summary>
    public void DeletePack()
    {
        if (currentRoomButton.roomInfo.enemiesSpawnPacks.Count > 1)
        {
            currentRoomButton.roomInfo.enemiesSpawnPacks.RemoveAt(currentPack);
            currentPack = 0;
            OnRoomSelected(currentRoomButton);
        }
    }
    public void AddPack()
    {
        // The new pack is empty and appended at the end. currentPack is unchanged and nothing is
        // redrawn.
        currentRoomButton.roomInfo.enemiesSpawnPacks.Add(new DungeonRoomInfo.EnemyPack());
        packSlider.maxValue = currentRoomButton.roomInfo.enemiesSpawnPacks.Count - 1;
    }
    public void OnPackChanged()
    {
        // The slider value is truncated to a pack index, so 1.9 selects pack 1.
        var value = (int)packSlider.value;

        currentPack = value;
        OnRoomSelected(currentRoomButton);
    }



    public void OnEnemySelected(RoomEditorEnemyButton enemyB)
    {
        currentEnemy = enemyB;
    }

    public void OnObstacleSelected(RoomEditorObstacleButton roomEditorObstacleButton)
    {
        currentObstacle = roomEditorObstacleButton;
    }

    /// <summary>
    /// The argument is ignored. The whole door list is rebuilt from all four toggles, in North,
    /// South, West, East order.
    /// </summary>
    public void OnDoorChanged(bool enabled)
    {
        List<DungeonRoomInfo.Doors> doors = new List<DungeonRoomInfo.Doors>();
        if (NorthDoor.isOn)
        {
            doors.Add(DungeonRoomInfo.Doors.North);
        } 
        if (SouthDoor.isOn)
            doors.Add(DungeonRoomInfo.Doors.South);
        if (WestDoor.isOn)
            doors.Add(DungeonRoomInfo.Doors.West);
        if (EastDoor.isOn)
            doors.Add(DungeonRoomInfo.Doors.East);
        currentRoomButton.roomInfo.availableDoors = doors;
    }
    public void UpdateDoors()
    {
       // The list is read once into a local. If a toggle's change handler replaces availableDoors,
       // the remaining checks still use the list read here.
       List<DungeonRoomInfo.Doors> doors = currentRoomButton.roomInfo.availableDoors;
        
        // IndexOf returns -1 only when the door is absent, so each toggle is on exactly when its
        // door is listed.
        NorthDoor.isOn = doors.IndexOf(DungeonRoomInfo.Doors.North)!=-1;
        SouthDoor.isOn = doors.IndexOf(DungeonRoomInfo.Doors.South)!=-1;
        WestDoor.isOn = doors.IndexOf(DungeonRoomInfo.Doors.West)!=-1;
        EastDoor.isOn = doors.IndexOf(DungeonRoomInfo.Doors.East)!=-1;


    }

    /// <summary>
    /// Removes the spawn from the room data and the marker from the tracked list, then destroys the
    /// marker.
    /// </summary>
    internal void OnDeletedPrefabInRoom(RoomEditorPrefabInRoom roomEditorPrefabInRoom)
    {
        currentRoomButton.roomInfo.prefabSpawnPacks.Remove(roomEditorPrefabInRoom.info);
        prefabsInRoom.Remove(roomEditorPrefabInRoom);
        Destroy(roomEditorPrefabInRoom.gameObject);
	}
    /// <summary>
    /// Converts the marker's on-screen position into room units and snaps it to a tile origin
    /// through the DungeonRoom prefab's own conversions, using the tile index x + y * gridSlicesX.
    /// The marker object itself is not moved here, only the stored position and the X and Y fields.
    /// </summary>
    internal void OnPrefabInRoomPositionChanged(RoomEditorPrefabInRoom roomEditorPrefabInRoom)
    {
        roomEditorPrefabInRoom.info.position = TranslateGridpositionToLocal(roomEditorPrefabInRoom.rTransform.position);
        int xTile = 0;
        int yTile = 0;
        var dungeonRoom = dungeonroomPrefab.GetComponent<DungeonRoom>();
        dungeonRoom.TranslatePositionToTile(roomEditorPrefabInRoom.info.position,ref xTile,ref yTile);
        roomEditorPrefabInRoom.info.position = dungeonRoom.TranslateTileToPosition(xTile + yTile * dungeonRoom.gridSlicesX);

        roomEditorPrefabInRoom.X.text = roomEditorPrefabInRoom.info.position.x.ToString("n1");
        roomEditorPrefabInRoom.Y.text = roomEditorPrefabInRoom.info.position.y.ToString("n1");
    }

    /// <summary>
    /// Moves the marker to match info.position, the reverse of OnPrefabInRoomPositionChanged.
    /// </summary>
    internal void OnPrefabInRoomPositionChangedFromText(RoomEditorPrefabInRoom roomEditorPrefabInRoom)
    {
        TranslateLocalToGridposition(roomEditorPrefabInRoom.info.position, roomEditorPrefabInRoom.rTransform);
    }

    /// <summary>
    /// Scales room units to grid pixels with the factor holder size / (tile count * tileSize) and
    /// offsets the result from the holder's pivot. With a 600-pixel width, 10 tiles and tileSize 2,
    /// the factor is 30, so x = 4 lands 120 pixels right of the pivot.
    /// </summary>
    void TranslateLocalToGridposition(Vector2 input,Transform output)
    {
        Vector2 tileResolution = new Vector2(Constants.GetInt("roomTileCountX"),Constants.GetInt("roomTileCountY"));
        float tileSize = Constants.GetFloat("tileSize");

        Vector2 local = input;
        Vector2 tilesHolderOrigin = tilesHolder.position;

        local.x = local.x * tilesHolder.sizeDelta.x / (tileResolution.x * tileSize) ;
        local.y = local.y * tilesHolder.sizeDelta.y / (tileResolution.y * tileSize) ;

        local += tilesHolderOrigin;

        output.position = local;
    }
    /// <summary>
    /// The same conversion as the overload above, returning the point instead of writing it to a
    /// transform.
    /// </summary>
    Vector2 TranslateLocalToGridposition(Vector2 input)
    {
        Vector2 tileResolution = new Vector2(Constants.GetInt("roomTileCountX"),Constants.GetInt("roomTileCountY"));
        float tileSize = Constants.GetFloat("tileSize");

        Vector2 local = input;
        Vector2 tilesHolderOrigin = tilesHolder.position;

        local.x = local.x * tilesHolder.sizeDelta.x / (tileResolution.x * tileSize) ;
        local.y = local.y * tilesHolder.sizeDelta.y / (tileResolution.y * tileSize) ;

        local += tilesHolderOrigin;

        return local;
    }

    /// <summary>
    /// Inverse of TranslateLocalToGridposition. It subtracts the holder's pivot and divides by the
    /// pixel factor. With the numbers above, 120 pixels becomes 120 / 600 * 10 * 2 = 4.
    /// </summary>
    Vector2 TranslateGridpositionToLocal(Vector2 input)
    {
        Vector2 tileResolution = new Vector2(Constants.GetInt("roomTileCountX"),Constants.GetInt("roomTileCountY"));
        float tileSize = Constants.GetFloat("tileSize");

        Vector2 local = Vector2.zero;
        Vector2 position = input;
        Vector2 tilesHolderOrigin = tilesHolder.position;
        position -= tilesHolderOrigin;

        local.x = position.x / tilesHolder.sizeDelta.x * tileResolution.x * tileSize;
        local.y = position.y / tilesHolder.sizeDelta.y * tileResolution.y * tileSize;

        return local;
    }

    /// <summary>
    /// Adds a new prefab spawn of the chosen palette entry to the room, at the spawn's default
    /// position, and puts its marker into spawn mode.
    /// </summary>
    public void OnPrefabSelected(RoomEditorPrefabButton button)
    {
        DungeonRoomInfo.PrefabSpawn spawn = new DungeonRoomInfo.PrefabSpawn();
        spawn.prefab.name = button.prefabName;

        var prefab = CreatePrefabFromMenu(spawn);
        prefab.image.sprite = button.image.sprite;
        prefab.image.SetNativeSize();

    }

    private RoomEditorPrefabInRoom CreatePrefabFromMenu(DungeonRoomInfo.PrefabSpawn prefabSpawn)
    {
        var prefab = CreatePrefabOnPosition(prefabSpawn);
        prefab.SetSpawnMode();
        return prefab;
    }

    /// <summary>
    /// Creates a marker that shares its PrefabSpawn object with the room data, so changes through
    /// the marker's info edit the room directly. isOnLoad is true when drawing spawns the room
    /// already holds, and false when adding a new one.
    /// </summary>
    private RoomEditorPrefabInRoom CreatePrefabOnPosition(DungeonRoomInfo.PrefabSpawn prefabSpawn, bool isOnLoad = false)
    {
        var prefab = Instantiate(prefabInRoomPrefab).GetComponent<RoomEditorPrefabInRoom>();
        prefab.transform.SetParent(prefabsInRoomHolder);
        prefab.editor = this;
        prefab.info = prefabSpawn;

        // The sprite lookup uses selectedCulture. Callers overwrite the sprite after this returns.
        GameObject obstacle = ObstaclePrefabRegister.GetObstacleByName(selectedCulture, prefabSpawn.prefab.name);
        if (obstacle != null)
        {
            SpriteRenderer renderer = obstacle.GetComponentInChildren<SpriteRenderer>();
            prefab.image.sprite = renderer == null ? null : renderer.sprite;
        }

        TranslateLocalToGridposition(prefabSpawn.position, prefab.transform);

        if (!isOnLoad)
        {
            currentRoomButton.roomInfo.prefabSpawnPacks.Add(prefabSpawn);
        }
        prefabsInRoom.Add(prefab);


        return prefab;
    }

    private Sprite GetSpriteFromEnemy( ItemMaster.Culture culture,string enemy)
    {
        // Returns null for names the register does not know, so such a cell gets no enemy sprite.
        var enemyGO = EnemiesPrefabRegister.GetEnemyByName(culture, enemy);
        Sprite sprite = null;
        if (enemyGO != null)
        {
            sprite = enemyGO.GetComponentInChildren<SpriteRenderer>().sprite;
        }
        return sprite;
    }
    /// <summary>
    /// Maps each tile type to its editor sprite. Any type not listed returns null.
    /// </summary>
    private Sprite GetSpriteFromTile( DungeonRoomInfo.DungeonTile tile)
    {
        switch (tile)
        {
            case DungeonRoomInfo.DungeonTile.Holes:
            return holesSprite;
            case DungeonRoomInfo.DungeonTile.Rocks:
            return rocksSprite;
            case DungeonRoomInfo.DungeonTile.Slime:
            return slimeSprite;
            case DungeonRoomInfo.DungeonTile.FallingFloors:
            return fallingFloorsSprite;
            case DungeonRoomInfo.DungeonTile.Chest:
            return chestSprite;
            case DungeonRoomInfo.DungeonTile.None_Holes:
            return noneHolesSprite;
            case DungeonRoomInfo.DungeonTile.Holes_Rocks:
            return rocksHolesSprite;
        }
        return null;
    }

    /// <summary>
    /// True while an enemy marker is being moved. OnDragInsideTileView stops painting during that
    /// time.
    /// </summary>
    bool isMovingEnemy;

    /// <summary>
    /// With Left Shift held in Enemies mode, picks up the first enemy spawn on the clicked cell: it
    /// creates a floating marker, removes the spawn from the current pack and redraws. Nothing
    /// happens on an empty cell or for an enemy the register does not know.
    /// </summary>
    public void OnClickInsideTileView()
    {
        
        if (Input.GetKey(KeyCode.LeftShift))
            if (editionMode == RoomEditionMode.Enemies)
            {
                int index = GetTileIndexPositionFromMouse();
                var spawn = currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns.Find(x => x.index == index);
                if (spawn != null)
                {
                    var enemyGO = EnemiesPrefabRegister.GetEnemyByName(currentRoomButton.roomInfo.culture,spawn.enemy.name);
                    if (enemyGO != null)
                    {
                        isMovingEnemy = true;
                        enemyMove = Instantiate(enemyInRoomPrefab).GetComponent<RoomEditorEnemyMoveButton>();
                        enemyMove.enemyMoveName = spawn.enemy.name;
                        enemyMove.transform.SetParent(prefabsInRoomHolder);
                        enemyMove.editor = this;
                        enemyMove.index = index;
                        enemyMove.SetSpawnMode();

                        enemyMove.image.sprite = enemyGO.GetComponentInChildren<SpriteRenderer>().sprite;
                        enemyMove.image.SetNativeSize();
                        currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns.Remove(spawn);

                        OnRoomSelected(currentRoomButton);
                    }

                }

            }
        
    }
    /// <summary>
    /// Drops the moving enemy on the cell under the mouse as a single enemy with quantity 1. It
    /// replaces only the first spawn already on that cell, then destroys the marker and re-enables
    /// painting.
    /// </summary>
    public void OnReleaseEnemyMove()
    {
        if (editionMode == RoomEditionMode.Enemies)
        {
            int index = GetTileIndexPositionFromMouse();
            var spawn = currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns.Find(x => x.index == index);
            if (spawn != null)
            {
                currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns.Remove(spawn);
            }
            spawn = new DungeonRoomInfo.EnemySpawn();
            spawn.enemy = new PrefabSpawnInfo();
            spawn.enemy.name = enemyMove.enemyMoveName;
            spawn.enemy.quantity = 1;
            spawn.index = index;
            currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns.Add(spawn);

            isMovingEnemy = false;
            Destroy(enemyMove.gameObject);
            OnRoomSelected(currentRoomButton);
        }

    }

    /// <summary>
    /// Cell touched by the last paint step. A drag edits only when the mouse reaches a different
    /// cell, so holding still on one cell does not repeat the edit.
    /// </summary>
    int lastSelectedTile = -1;
    /// <summary>
    /// Paints the cell under the mouse in Enemies or Obstacles mode. It first removes every spawn
    /// on that cell, then adds the selected enemy or tile unless Left Control is held, which makes
    /// the drag an eraser.
    /// </summary>
    public void OnDragInsideTileView()
    {
        if (editionMode == RoomEditionMode.Prefabs || isMovingEnemy)
            return;
    
        int index = GetTileIndexPositionFromMouse();
        if (index != lastSelectedTile)
        {
            lastSelectedTile = index;
            if (editionMode == RoomEditionMode.Enemies)
            {
                List<DungeonRoomInfo.EnemySpawn> spawns = currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns;
                List<int> indexes = new List<int>();
                for (int i = 0; i < spawns.Count; i++)
                {
                    if (spawns[i].index == index)
                        indexes.Insert(0, i);
                }
                for (int i = 0; i < indexes.Count; i++)
                {
                    spawns.RemoveAt(indexes[i]);
                }
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    DungeonRoomInfo.EnemySpawn spawn = new DungeonRoomInfo.EnemySpawn();
                    spawn.index = index;
                    spawn.enemy = new PrefabSpawnInfo();
                    spawn.enemy.name = currentEnemy.enemyName;
                    spawn.enemy.quantity = 1;
                    spawns.Add(spawn);
                    currentRoomButton.roomInfo.enemiesSpawnPacks[currentPack].spawns = spawns;
                }
                OnRoomSelected(currentRoomButton);
            }
            else
            {
                // Obstacle painting always edits pack 0, the only obstacle pack that is drawn.
                List<DungeonRoomInfo.TileSpawn> spawns = currentRoomButton.roomInfo.obstaclesSpawnPacks[0].spawns;
                List<int> indexes = new List<int>();
                for (int i = 0; i < spawns.Count; i++)
                {
                    if (spawns[i].index == index)
                        indexes.Insert(0, i);
                }
                for (int i = 0; i < indexes.Count; i++)
                {
                    spawns.RemoveAt(indexes[i]);
                }
                if (!Input.GetKey(KeyCode.LeftControl))
                {

                    DungeonRoomInfo.TileSpawn spawn = new DungeonRoomInfo.TileSpawn();
                    spawn.index = index;
                    spawn.tile = currentObstacle.tile;
                    spawns.Add(spawn);
                    currentRoomButton.roomInfo.obstaclesSpawnPacks[0].spawns = spawns;
                }
                OnRoomSelected(currentRoomButton);
            }
        }
    }

    /// <summary>
    /// Treats the holder's position as its centre and row 0 as the bottom row. Positions outside
    /// the grid clamp to the edge cells. With a 600x480 holder centred at (500, 400) and a 10x8
    /// grid, the origin is (200, 160), and the mouse at (335, 250) gives column 2, row 1, index 12.
    /// </summary>
    private int GetTileIndexPositionFromMouse()
    {
        Vector2 mousePos = Input.mousePosition;
        Vector2 tilesHolderOrigin = tilesHolder.position - new Vector3(tilesHolder.sizeDelta.x, tilesHolder.sizeDelta.y) * 0.5f;
        Vector2 tileResolution = new Vector2(Constants.GetInt("roomTileCountX"), Constants.GetInt("roomTileCountY"));

        mousePos -= tilesHolderOrigin;
        mousePos.x = Mathf.Clamp(Mathf.Floor(mousePos.x / (tilesHolder.sizeDelta.x / tileResolution.x)), 0, tileResolution.x - 1);
        mousePos.y = Mathf.Clamp(Mathf.Floor(mousePos.y / (tilesHolder.sizeDelta.y / tileResolution.y)), 0, tileResolution.y - 1);

        int index = (int)(mousePos.x + (mousePos.y * tileResolution.x));
        return index;
    }

    /// <summary>
    /// Writes both flags from both toggles, matching the note in OnRoomSelected.
    /// </summary>
    public void OnPropertyChanged()
    {
        currentRoomButton.roomInfo.canContainChampion = isChampion.isOn;
        currentRoomButton.roomInfo.isTimedRoom = isTimed.isOn;
    }
    public void OnWeightChanged()
    {
        // Convert.ToSingle parses with the current culture and throws FormatException on empty or
        // non-numeric text.
        currentRoomButton.roomInfo.weight = System.Convert.ToSingle(inputWeight.text);
    }

    /// <summary>
    /// Set by Play and cleared by RoomAfterPlay, so a second Play during the start-up delay is
    /// ignored.
    /// </summary>
    bool isPlaying;

    /// <summary>
    /// Hidden room parked 1000 units up. It is the destination of every door of the test room.
    /// </summary>
    DungeonRoom auxRoom;
    DungeonRoom testRoom;
    /// <summary>
    /// Starts a live test of the selected room. It creates or reactivates the hero and a
    /// DungeonManager, builds the room from the live roomInfo, and hides the editor by setting its
    /// alpha to 0. Two delayed calls, at 0.2 s and 0.5 s, place the hero and open the doors.
    /// </summary>
    public void Play()
    {
        if (isPlaying)
        { 
            return;
        }

        inputRoomName.interactable = false;
        CameraManager.Instance.TeleportCameraToPoint(Vector3.zero, true);
        isPlaying = true;
       

        if (HeroMerchant.Instance == null)
        {
            // Instantiating the prefab is expected to set HeroMerchant.Instance, which is read on
            // the next line.
            Instantiate(Resources.Load<GameObject>("HeroMerchant"));
            heromerchant = HeroMerchant.Instance;
            heromerchant.Init();
        }
        else
        {
            heromerchant.gameObject.SetActive(true);
            heromerchant.heroMerchantController.TeleportTo(Vector2.zero);
        }
        if (DungeonManager.Instance == null)
        {
            GameObject gameObject = new GameObject("@DungeonManager");
            gameObject.AddComponent<DungeonManager>();
        }
        heromerchant.ChangeToDungeonMode();
        heromerchant.heroMerchantController.AllowMovement();
        heromerchant.heroMerchantController.EnableMoveInput();

        if (auxRoom == null)
        {
            var gameObject = Instantiate(dungeonroomPrefab);
            auxRoom = gameObject.GetComponent<DungeonRoom>();
            auxRoom.transform.position = Vector3.up * 1000;
            auxRoom.gameObject.SetActive(false);
        }

        // The manager's room list is replaced for each test, so only the hidden room and the new
        // test room are known to it.
        DungeonManager.Instance.dungeonRooms = new List<DungeonRoom>(){auxRoom};

        var testGO =Instantiate(dungeonroomPrefab);
        testRoom =testGO.GetComponent<DungeonRoom>();
        DungeonManager.Instance.initialDungeonRoom = testRoom;

        testRoom.InitializeRoom(currentRoomButton.roomInfo);


        // Marks the test room as both placed and the initial room before entering it, so it
        // behaves as a dungeon start.
        testRoom.RoomPlaced(0, false);
        testRoom.isInit = true;
        testRoom.isEnd = false;
        DungeonManager.Instance.dungeonRooms.Add(testRoom);
        testRoom.EnterRoom();

        testGO.SetActive(true);
        group.alpha = 0;
        Invoke("TeleportHeromerchantOnPlay", 0.2f);
        Invoke("RoomAfterPlay", 0.5f);
    }

    /// <summary>
    /// Moves the hero 70% of the way from the room centre toward each non-null door in turn, so the
    /// last door wins. With the room at (0, 0) and a door at (10, 0), the hero lands at (7, 0).
    /// </summary>
    private void TeleportHeromerchantOnPlay()
    {
        testRoom.OnRoomExit += TestFinished;
        heromerchant.heroMerchantController.EnableHeroMerchantArt(true);
        DungeonDoor lastDoor = null;
        foreach(var door in testRoom.roomDoors)
        {
            if (door!=null)
            {
                heromerchant.heroMerchantController.TeleportTo(door.transform.position * 0.7F + testRoom.transform.position * 0.3F);
            }
        }
        DungeonManager.Instance.ChangeLastDoorUsed(lastDoor);
    }

    /// <summary>
    /// Ends the start-up. It opens every door and links it to the hidden room, with the entry point
    /// on the door itself, repeats the hero placement, and records the last door as the last used.
    /// It then unlocks the name field and allows another Play.
    /// </summary>
    private void RoomAfterPlay()
    {
        isPlaying = false;
        testRoom.OnRoomExit += TestFinished;
        heromerchant.heroMerchantController.EnableHeroMerchantArt(true);
        CameraManager.Instance.RewindPixelatedEffect(0.1f);
        inputRoomName.interactable = true;
        DungeonDoor lastDoor = null;
        foreach(var door in testRoom.roomDoors)
        {
            if (door!=null)
            {
                door.OpenDoor();
                lastDoor = door;
                door.doorRoom = testRoom;
                door.destinationRoom = auxRoom;
                door.playerEnterDestinyRoomPoint.position = door.transform.position;
                heromerchant.heroMerchantController.TeleportTo(door.transform.position * 0.7F + testRoom.transform.position * 0.3F);
            }
        }
        DungeonManager.Instance.ChangeLastDoorUsed(lastDoor);
    }

    /// <summary>
    /// Runs when the hero dies or leaves the test room. It hides the hero, destroys both rooms and
    /// the manager, and shows the editor again. auxRoom then reads as null, so the next Play builds
    /// a new hidden room.
    /// </summary>
    public void TestFinished()
    {
        heromerchant.gameObject.SetActive(false);
        Destroy(auxRoom.gameObject);
        Destroy(testRoom.gameObject);
        Destroy(DungeonManager.Instance.gameObject);
        group.alpha = 1;
    }

    float pressedTime;

	/// <summary>
	/// Holding Up or Down steps through the room list about every 0.1 s, and wraps at the ends:
	/// with 5 rooms, Up from index 0 goes to 4 and Down from 4 goes to 0. Both keys share one
	/// timer.
	/// </summary>
	void Update () 
    {
        int index = currentRoomsDisplayed.IndexOf(currentRoomButton);
        if (Input.GetKey(KeyCode.UpArrow))
        {
            pressedTime += Time.deltaTime;
            if (pressedTime > 0.1f)
            {
                pressedTime = 0;
                OnRoomSelected(currentRoomsDisplayed[(index != 0 ? index - 1 : currentRoomsDisplayed.Count - 1) % currentRoomsDisplayed.Count]);
            }
            
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            pressedTime += Time.deltaTime;
            if (pressedTime > 0.1f)
            {
                pressedTime = 0;
                OnRoomSelected(currentRoomsDisplayed[(index + 1) % currentRoomsDisplayed.Count]);
            }
        }
    }

	/// <summary>
	/// Writes every database room after trimming each to a single obstacle pack and filling in a
	/// missing detail-generation object and zone list. A report is logged before saving.
	/// </summary>
	public void SaveAll()
	{
		foreach(var item in database.database.rooms)
        {
            while (item.obstaclesSpawnPacks.Count > 1)
            {
                item.obstaclesSpawnPacks.RemoveAt(item.obstaclesSpawnPacks.Count - 1);
            }
            
            if(item.detailGenerationInfo==null)
                item.detailGenerationInfo = new DungeonRoomDetailsGenerationInfo();
            
            if(item.detailGenerationInfo.middleDetailZones == null)
                item.detailGenerationInfo.middleDetailZones = new List<Rect>();
        }
        TakeReport();

        database.SaveRoomsToJSON();


	}
    /// <summary>
    /// Logs counts per culture: rooms, rooms on each level, rooms with a chest, door-count
    /// frequencies overall and by level, and in how many rooms each enemy appears. Levels are keyed
    /// 0, 1, 2 for isOnLevel1 to isOnLevel3, and a room on several levels is counted on each of
    /// them.
    /// </summary>
    void TakeReport()
    {
        Dictionary<string, int> enemyCounters = new Dictionary<string, int>();
        Dictionary<string, int> totalCounters = new Dictionary<string, int>();
        Dictionary<string, Dictionary<int, int>> totalDoorCountersByCulture = new Dictionary<string, Dictionary<int, int>>();
        Dictionary<string, int> totalRoomWithChest = new Dictionary<string, int>();
        Dictionary<string, Dictionary<int, int>> totalRoomWithChestByCulture = new Dictionary<string, Dictionary<int, int>>();
        Dictionary<string, Dictionary<int, Dictionary<int, int>>> byLevelDoorCountersByCulture = new Dictionary<string, Dictionary<int, Dictionary<int, int>>>();
        Dictionary<string, Dictionary<int, int>> totalCountersByCulture = new Dictionary<string, Dictionary<int, int>>();
        foreach (var room in database.database.rooms)
        {
            var culture = (room.culture.ToString());

            // Rooms are grouped by how many doors they list. A room with North and East adds 1 to
            // the key 2.
            var doors = room.availableDoors.Count;
            if (!totalDoorCountersByCulture.ContainsKey(culture))
                totalDoorCountersByCulture[culture] = new Dictionary<int, int>();

            if (!totalDoorCountersByCulture[culture].ContainsKey(doors))
                totalDoorCountersByCulture[culture][doors] = 0;

            totalDoorCountersByCulture[culture][doors]++;

            if (!byLevelDoorCountersByCulture.ContainsKey(culture))
                byLevelDoorCountersByCulture[culture] = new Dictionary<int, Dictionary<int, int>>();
            if (room.isOnLevel1)
            {
                if (!byLevelDoorCountersByCulture[culture].ContainsKey(0))
                    byLevelDoorCountersByCulture[culture][0] = new Dictionary<int, int>();
                if (!byLevelDoorCountersByCulture[culture][0].ContainsKey(doors))
                    byLevelDoorCountersByCulture[culture][0][doors] = 0;

                byLevelDoorCountersByCulture[culture][0][doors]++;


            }
            if (room.isOnLevel2)
            {
                if (!byLevelDoorCountersByCulture[culture].ContainsKey(1))
                    byLevelDoorCountersByCulture[culture][1] = new Dictionary<int, int>();
                if (!byLevelDoorCountersByCulture[culture][1].ContainsKey(doors))
                    byLevelDoorCountersByCulture[culture][1][doors] = 0;

                byLevelDoorCountersByCulture[culture][1][doors]++;

            }
            if (room.isOnLevel3)
            {
                if (!byLevelDoorCountersByCulture[culture].ContainsKey(2))
                    byLevelDoorCountersByCulture[culture][2] = new Dictionary<int, int>();
                if (!byLevelDoorCountersByCulture[culture][2].ContainsKey(doors))
                    byLevelDoorCountersByCulture[culture][2][doors] = 0;

                byLevelDoorCountersByCulture[culture][2][doors]++;
            }

            // Per-room set of enemy names. An enemy in three packs of one room adds 1 to its
            // total, not 3.
            Dictionary<string, int> enemyCounter = new Dictionary<string, int>();
            for (int i = 0; i < room.enemiesSpawnPacks.Count; i++)
            {
                DungeonRoomInfo.EnemyPack pack = room.enemiesSpawnPacks[i];
                for (int j = 0; j < pack.spawns.Count; j++)
                {
                    var spawn = pack.spawns[j];
                    if (!enemyCounter.ContainsKey(spawn.enemy.name))
                    {
                        enemyCounter[spawn.enemy.name] = 0; //It will count once per room.

                        if (!enemyCounters.ContainsKey(spawn.enemy.name))
                        {
                            enemyCounters[spawn.enemy.name] = 0;
                        }
                        enemyCounters[spawn.enemy.name]++;
                    }
                }
            }

            bool foundChest = false;
            // Only obstacle pack 0 is checked, and each room must have one. The loop stops at the
            // first chest, so a room counts once however many chests it has.
            for (int i = 0; i < 1; i++)
            {
                var pack = room.obstaclesSpawnPacks[i];
                for (int j = 0; j < pack.spawns.Count && !foundChest; j++)
                {
                    if (room.obstaclesSpawnPacks[i].spawns[j].tile == DungeonRoomInfo.DungeonTile.Chest)
                    {
                        foundChest = true;
                        if (!totalRoomWithChest.ContainsKey(culture))
                        {
                            totalRoomWithChest[culture] = 0;
                        }
                        totalRoomWithChest[culture]++;


                        if (!totalRoomWithChestByCulture.ContainsKey(culture))
                            totalRoomWithChestByCulture[culture] = new Dictionary<int, int>();
                        if (room.isOnLevel1)
                        {
                            if (!totalRoomWithChestByCulture[culture].ContainsKey(0))
                                totalRoomWithChestByCulture[culture][0] = 0;


                            totalRoomWithChestByCulture[culture][0]++;


                        }
                        if (room.isOnLevel2)
                        {
                            if (!totalRoomWithChestByCulture[culture].ContainsKey(1))
                                totalRoomWithChestByCulture[culture][1] = 0;


                            totalRoomWithChestByCulture[culture][1]++;

                        }
                        if (room.isOnLevel3)
                        {
                            if (!totalRoomWithChestByCulture[culture].ContainsKey(2))
                                totalRoomWithChestByCulture[culture][2] = 0;


                            totalRoomWithChestByCulture[culture][2]++;
                        }

                    }
                }
            }

            if (!totalCounters.ContainsKey(culture))
            {
                totalCounters[culture] = 0;
            }
            totalCounters[culture]++;



            if (!totalCountersByCulture.ContainsKey(culture))
                totalCountersByCulture[culture] = new Dictionary<int, int>();

            if (room.isOnLevel1)
            {
                if (!totalCountersByCulture[culture].ContainsKey(0))
                    totalCountersByCulture[culture][0] = 0;


                totalCountersByCulture[culture][0]++;


            }
            if (room.isOnLevel2)
            {
                if (!totalCountersByCulture[culture].ContainsKey(1))
                    totalCountersByCulture[culture][1] = 0;


                totalCountersByCulture[culture][1]++;

            }
            if (room.isOnLevel3)
            {
                if (!totalCountersByCulture[culture].ContainsKey(2))
                    totalCountersByCulture[culture][2] = 0;


                totalCountersByCulture[culture][2]++;
            }
        }
        string enemyRep = "EnemyCount: \n";
        foreach (var pair in enemyCounters)
        {
            enemyRep += pair.Key + " : " + pair.Value + "\n";
        }
        string roomRep = "Total RoomCount: \n";
        foreach (var pair in totalCounters)
        {
            roomRep += pair.Key + " : " + pair.Value + "\n";
        }
        string roomWithChestRep = "Total RoomsWithChestCount: \n";
        foreach (var pair in totalRoomWithChest)
        {
            roomWithChestRep += pair.Key + " : " + pair.Value + "\n";
        }

        string doorRep = "Total Door count: \n";
        foreach (var cultureDoorCount in totalDoorCountersByCulture)
        {
            doorRep += cultureDoorCount.Key + " culture : \n";
            foreach (var doorCount in cultureDoorCount.Value)
            {
                doorRep += "   Doors " + doorCount.Key + " : " + doorCount.Value + "\n";

            }

        }
        string roomByFloorRep = "ByFloor RoomCount: \n";
        foreach (var pair in totalCountersByCulture)
        {
            roomByFloorRep += pair.Key + " culture : \n";
            foreach (var pair2 in pair.Value)
            {
                roomByFloorRep += "\t Level" + pair2.Key + " : " + pair2.Value + "\n";
            }
        }
        string chestRoomByFloorRep = "ByFloor ChestRoomCount: \n";
        foreach (var pair in totalRoomWithChestByCulture)
        {
            chestRoomByFloorRep += pair.Key + " culture : \n";
            foreach (var pair2 in pair.Value)
            {
                chestRoomByFloorRep += "\t Level" + pair2.Key + " : " + pair2.Value + "\n";
            }
        }
        string doorByFloorRep = "Total Door count: \n";
        foreach (var cultureDoorCount in byLevelDoorCountersByCulture)
        {
            doorByFloorRep += cultureDoorCount.Key + " : \n";
            foreach (var levelDoorCount in cultureDoorCount.Value)
            {
                doorByFloorRep += "   Floor " + levelDoorCount.Key + " : \n";
                foreach (var doorCount in levelDoorCount.Value)
                {
                    doorByFloorRep += "      Doors " + doorCount.Key + " : " + doorCount.Value + "\n";

                }

            }

        }

        Debug.Log("REPORT");
        Debug.Log(roomRep);
        Debug.Log(roomByFloorRep);
        Debug.Log(roomWithChestRep);
        Debug.Log(chestRoomByFloorRep);
        Debug.Log(doorRep);
        Debug.Log(doorByFloorRep);
        Debug.Log(enemyRep);
    }

	/// <summary>
	/// The room list is not re-sorted here, so the renamed room keeps its place until a later sort.
	/// The rebuild moves the selection to the first room.
	/// </summary>
	public void RenameRoom()
	{
        currentRoomButton.roomInfo.name = inputRoomName.text;
        OnCultureChanged(selectedCulture);
	}

	/// <summary>
	/// Removes the room from the culture list and rebuilds the UI, which selects the first room,
	/// then copies the lists back into the database.
	/// </summary>
	public void DeleteRoom()
	{
		rooms[selectedCulture].Remove(currentRoomButton.roomInfo);
		OnCultureChanged(selectedCulture);
        SaveChangesToScriptable();
	}

	public void Clear()
	{
        // Name and weight are kept. The room gets four doors, one empty obstacle pack and one empty
        // enemy pack.
        DungeonRoomInfo editing = currentRoomButton.roomInfo;
        string name = editing.name;

        editing.culture = selectedCulture;
		editing.availableDoors = new List<DungeonRoomInfo.Doors>(){
			DungeonRoomInfo.Doors.North,
			DungeonRoomInfo.Doors.South,
			DungeonRoomInfo.Doors.West,
			DungeonRoomInfo.Doors.East
		};
        // Prefab spawns and level, champion and timed flags are not reset.
        editing.obstaclesSpawnPacks = new List<DungeonRoomInfo.ObstaclePack>() { new DungeonRoomInfo.ObstaclePack() };
        editing.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack>() { new DungeonRoomInfo.EnemyPack() };

        OnCultureChanged(selectedCulture);
        int index = 0;
        index = 0;
        // The rebuild created new buttons, so the cleared room is found again by name, and the
        // first match wins on duplicate names. If no name matches, index ends equal to Count and
        // the next line throws.
        for (; index < currentRoomsDisplayed.Count; index++)
        {
            if (currentRoomsDisplayed[index].roomInfo.name == name)
            {
                break;
            }
        }
        OnRoomSelected(currentRoomsDisplayed[index]);
	}

	/// <summary>
	/// Adds a deep copy of the selected room, made by serializing and deserializing it, under the
	/// name typed in the input field. The copy keeps the source's packs, doors, flags and culture.
	/// It then re-sorts, selects the new room by name and copies the lists to the database. With
	/// rooms "A" and "C", adding "B" selects index 1.
	/// </summary>
	public void AddRoom()
	{
        DungeonRoomInfo roomInfo = null;
		fsData data = null;
        FsJSONManager.Serialize<DungeonRoomInfo>(currentRoomButton.roomInfo,out data);
        FsJSONManager.Deserialize<DungeonRoomInfo>(data.ToString(), ref roomInfo, false);

        string name = inputRoomName.text;
        roomInfo.name = name;
		rooms[selectedCulture].Add(roomInfo);
        rooms[selectedCulture].Sort((x,y)=>x.name.CompareTo(y.name));
		OnCultureChanged(selectedCulture);
        int index = 0;
        index = 0;
        for (; index < currentRoomsDisplayed.Count; index++)
        {
            if (currentRoomsDisplayed[index].roomInfo.name == name)
            {
                break;
            }
        }
        OnRoomSelected(currentRoomsDisplayed[index]);
        SaveChangesToScriptable();
    }

    /// <summary>
    /// Negative values are ignored. Values above 2 match no case in OnEditionModeChanged, which
    /// then shows the previous panel again.
    /// </summary>
    public void ChangeEditionMode (int mode)
    {
        if (mode < 0)
            return;
        editionMode = (RoomEditionMode)mode;
    }

    /// <summary>
    /// Hides the previous panel and shows the one for the current mode, so exactly one palette is
    /// visible after any mode change.
    /// </summary>
    void OnEditionModeChanged()
    {
        if (currentEditionPanel)
            currentEditionPanel.gameObject.SetActive(false);

        switch (editionMode)
        {
            case RoomEditionMode.Enemies:
            {
                currentEditionPanel = enemiesHolder;
            } break;
            case RoomEditionMode.Obstacles:
            {
                currentEditionPanel = obstaclesHolder;
            } break;
            case RoomEditionMode.Prefabs:
            {
                currentEditionPanel = PrefabsHolder;
            } break;
        }
        if (currentEditionPanel)
            currentEditionPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the database list from the culture lists, culture by culture. Database rooms of
    /// cultures other than the four keys filled in Start are not written back.
    /// </summary>
    void SaveChangesToScriptable()
    {
        database.database.rooms.Clear();
        foreach (var item in rooms)
        {
            foreach (var room in item.Value)
            {
                database.database.rooms.Add(room);
            }
        }

    }

}
