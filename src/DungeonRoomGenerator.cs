/*
 * Builds the visual and physical layer of a dungeon room from its obstacle grid, which is a flat
 * int array read as i + j * stride. Each public Generate/Set/Add method first stores the room in
 * currentRoom, and every private helper then reads that field. Holes and slime are drawn by
 * queuing SpriteTransform stamps, compositing them into one texture and wrapping it in a
 * SpriteRenderer; the same grid is then traced into PolygonCollider2D outlines. Rocks and falling
 * floor spawn one prefab per matching cell, found through a per-culture cache. Hole drawing needs
 * OnCultureChanged to run first, because AddTileSprite sizes every stamp from the culture's plain
 * hole sprite.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single asset of this type serves every room, so its private caches and working buffers carry
/// over from one room to the next while the object is alive.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/DungeonRoomGenerator")]
public class DungeonRoomGenerator : ScriptableObject {

    // EDITION MODE
    [System.Serializable]
    public enum EditionMode{ NONE , HOLES , ROCKS, SLIME, FALLINGROCK }

    // BACKGROUND
    [Header("ROOM BACKGROUND")]
    public List<Sprite> golemRoomBackground;
    /// <summary>
    /// Each background and wall list is indexed by the level argument of SetBackgroundImages, so a
    /// culture needs at least level + 1 entries in both of its lists.
    /// </summary>
    public List<Sprite> golemRoomBackgroundWalls;
    public List<Sprite> forestRoomBackground;
    public List<Sprite> forestRoomBackgroundWalls;
    public List<Sprite> desertRoomBackground;
    public List<Sprite> desertRoomBackgroundWalls;
    public List<Sprite> teslaRoomBackground;
    public List<Sprite> teslaRoomBackgroundWalls;

    [Header("Materials")]
    public Material normalShadows;
    /// <summary>
    /// oscilationShadows goes only on Forest rooms' shadow renderer; every other culture that has
    /// shadow sprites gets normalShadows.
    /// </summary>
    public Material oscilationShadows;

    [Header("Lights")]
    public List<Sprite> golemLights;
    public List<Sprite> golemShadows;
    public List<Sprite> forestLights;
    public List<Sprite> forestShadows;
    public List<Sprite> desertLights;
    public List<Sprite> desertShadows;
    public List<Sprite> techLights;
    public List<Sprite> techShadows;
    /// <summary>
    /// GetLightsByCulture and GetShadowsByCulture return a new empty list for Unknown instead of
    /// these two lists, so an Unknown room ends up with null light and shadow sprites.
    /// </summary>
    public List<Sprite> unknownLights;
    public List<Sprite> unknownShadows;

    // SLIME
    [Header("SPRITES SLIME")]
    public List<Sprite> slimeSprites;
    /// <summary>
    /// slimeSprites, above, is indexed by a four-bit neighbour mask in RasterizeSlimeImage, so it
    /// needs 16 entries in mask order. This prefab is handed to every SlimeArea that
    /// GenerateSlimePrefab creates.
    /// </summary>
    public SpeedEffect speedEffectPrefab;

    // HOLES
    [Space] [Header("SPRITES GOLEM HOLES")]
    [Header("Simple")]
    public Sprite golemHoleSprite;
    /// <summary>
    /// OnCultureChanged copies each culture's block of hole lists into the private hole fields. The
    /// single plain hole sprite also fixes the anchor width that AddTileSprite uses for every stamp
    /// of that culture.
    /// </summary>
    public List<Sprite> golemHoleBorderHorizontalUpSprite;
    public List<Sprite> golemHoleBorderHorizontalDownSprite;
    public List<Sprite> golemHoleBorderVerticalSprite;
    public List<Sprite> golemHoleBorderCornerUpSprites;
    public List<Sprite> golemHoleBorderCornerDownSprites;
    [Header("Wall")]
    public List<Sprite> golemHoleWallHorizontalSprite;
    public List<Sprite> golemHoleWallVerticalSprite;
    public List<Sprite> golemHoleWallCornerSprite;
    public List<Sprite> golemHoleWallBorderHorizontalUpSprite;
    public List<Sprite> golemHoleWallBorderHorizontalDownSprite;
    public List<Sprite> golemHoleWallBorderVerticalSprite;
    [Header("Slope")]
    public List<Sprite> golemHoleSlopeSprite;
    /// <summary>
    /// These WallSlope lists feed holeSlopeVerticalSprite and holeSlopeHorizontalSprite, not the
    /// holeWall fields.
    /// </summary>
    public List<Sprite> golemHoleWallSlopeVerticalSprite;
    public List<Sprite> golemHoleWallSlopeHorizontalSprite;
    public List<Sprite> golemHoleSlopeCornerSprite;


    [Header("SPRITES FOREST HOLES")]
    [Space]  [Header("Simple")]
    public Sprite forestHoleSprite;
    public List<Sprite> forestHoleBorderHorizontalUpSprite;
    public List<Sprite> forestHoleBorderHorizontalDownSprite;
    public List<Sprite> forestHoleBorderVerticalSprite;
    public List<Sprite> forestHoleBorderCornerUpSprites;
    public List<Sprite> forestHoleBorderCornerDownSprites;
    [Header("Wall")]
    public List<Sprite> forestHoleWallHorizontalSprite;
    public List<Sprite> forestHoleWallVerticalSprite;
    public List<Sprite> forestHoleWallCornerSprite;
    public List<Sprite> forestHoleWallBorderHorizontalUpSprite;
    public List<Sprite> forestHoleWallBorderHorizontalDownSprite;
    public List<Sprite> forestHoleWallBorderVerticalSprite;
    [Header("Slope")]
    public List<Sprite> forestHoleSlopeSprite;
    public List<Sprite> forestHoleWallSlopeVerticalSprite;
    public List<Sprite> forestHoleWallSlopeHorizontalSprite;
    public List<Sprite> forestHoleSlopeCornerSprite;


    [Space] [Header("SPRITES DESERT HOLES")]
    [Header("Simple")]
    public Sprite desertHoleSprite;
    public List<Sprite> desertHoleBorderHorizontalUpSprite;
    public List<Sprite> desertHoleBorderHorizontalDownSprite;
    public List<Sprite> desertHoleBorderVerticalSprite;
    public List<Sprite> desertHoleBorderCornerUpSprites;
    public List<Sprite> desertHoleBorderCornerDownSprites;
    [Header("Wall")]
    public List<Sprite> desertHoleWallHorizontalSprite;
    public List<Sprite> desertHoleWallVerticalSprite;
    public List<Sprite> desertHoleWallCornerSprite;
    public List<Sprite> desertHoleWallBorderHorizontalUpSprite;
    public List<Sprite> desertHoleWallBorderHorizontalDownSprite;
    public List<Sprite> desertHoleWallBorderVerticalSprite;
    [Header("Slope")]
    public List<Sprite> desertHoleSlopeSprite;
    public List<Sprite> desertHoleWallSlopeVerticalSprite;
    public List<Sprite> desertHoleWallSlopeHorizontalSprite;
    public List<Sprite> desertHoleSlopeCornerSprite;

    [Space] [Header("SPRITES TESLA HOLES")]
    [Header("Simple")]
    public Sprite teslaHoleSprite;
    public List<Sprite> teslaHoleBorderHorizontalUpSprite;
    public List<Sprite> teslaHoleBorderHorizontalDownSprite;
    public List<Sprite> teslaHoleBorderVerticalSprite;
    public List<Sprite> teslaHoleBorderCornerUpSprites;
    public List<Sprite> teslaHoleBorderCornerDownSprites;
    [Header("Wall")]
    public List<Sprite> teslaHoleWallHorizontalSprite;
    public List<Sprite> teslaHoleWallVerticalSprite;
    public List<Sprite> teslaHoleWallCornerSprite;
    public List<Sprite> teslaHoleWallBorderHorizontalUpSprite;
    public List<Sprite> teslaHoleWallBorderHorizontalDownSprite;
    public List<Sprite> teslaHoleWallBorderVerticalSprite;
    [Header("Slope")]
    public List<Sprite> teslaHoleSlopeSprite;
    public List<Sprite> teslaHoleWallSlopeVerticalSprite;
    public List<Sprite> teslaHoleWallSlopeHorizontalSprite;
    public List<Sprite> teslaHoleSlopeCornerSprite;
    

    [Space]
    private Sprite holeSprite;
    private List<Sprite> holeBorderHorizontalUpSprite;
    private List<Sprite> holeBorderHorizontalDownSprite;
    private List<Sprite> holeBorderVerticalSprite;
    private List<Sprite> holeWallHorizontalSprite;
    private List<Sprite> holeWallVerticalSprite;
    private List<Sprite> holeWallCornerSprite;
    private List<Sprite> holeWallBorderHorizontalUpSprite;
    private List<Sprite> holeWallBorderHorizontalDownSprite;
    private List<Sprite> holeWallBorderVerticalSprite;
    private List<Sprite> holeBorderCornerUpSprites;
    private List<Sprite> holeBorderCornerDownSprites;
    private List<Sprite> currentRocksSprite;
    private List<Sprite> holeSlopeSprite;
    private List<Sprite> holeSlopeVerticalSprite;
    private List<Sprite> holeSlopeHorizontalSprite;
    private List<Sprite> holeSlopeCornerSprite;

    /// <summary>
    /// One queued stamp. position is the pixel offset of the stamp's corner inside the grid area;
    /// FillTextureWithSpriteTransforms truncates it to int and adds the border. scale holds ±1 per
    /// axis and is read only as a mirror flag.
    /// </summary>
    public class SpriteTransform{
        public Sprite sprite;
        public Vector3 position;
        public Vector3 scale;
    }

    /// <summary>
    /// Set by every public entry point before any helper runs; the grid checks and offsets all read
    /// this room.
    /// </summary>
    private DungeonRoom currentRoom;

    /// <summary>
    /// Pixel extent of the grid area. The generated texture is (gridX + 2*borderX) by (gridY +
    /// 2*borderY), which is 484 by 268. The same value recentres collider vertices on the room
    /// origin.
    /// </summary>
    private int gridX = 480;

    private int gridY = 264;

    /// <summary>
    /// Fixed 20 by 11 layout. The obstacle lookups in RasterizeHolesImage, CheckGridTrue and
    /// CheckGridFalse, and the zone Rect origin, use these fields as the row stride or centre. Loop
    /// bounds and CheckGrid use the room's own gridSlicesX/gridSlicesY.
    /// </summary>
    private int gridSlicesX = 20;

    private int gridSlicesY = 11;

    // Space between texture and grid on pixels
    private int borderX = 2;
    /// <summary>
    /// The border is added to every stamped pixel, so stamps that hang up to two pixels past the
    /// grid area still land inside the texture.
    /// </summary>
    private int borderY = 2;

    /// <summary>
    /// Draw list shared by the hole and slime passes. Each pass clears it first, so stamps never
    /// carry over from one pass or room to the next.
    /// </summary>
    private List<SpriteTransform> sprites = new List<SpriteTransform>();

    /// <summary>
    /// Whole-texture pixels per Sprite, read once and then reused for every later stamp of that
    /// sprite for as long as this object lives.
    /// </summary>
    private Dictionary<Sprite,Color32[]> loadedSprites = new Dictionary<Sprite,Color32[]>();
    /// <summary>
    /// Pixel buffer of the texture being composed. It is replaced at the start of each rasterize
    /// pass and written back with SetPixels32.
    /// </summary>
    private Color32[] texturePixels;

    /// <summary>
    /// Scratch vector used only by IsPointInPolygon's bounding-box loop.
    /// </summary>
    private Vector2 aux;

    /// <summary>
    /// Prefab lookups keyed by culture and name. Misses are stored as null too, so a name that
    /// resolves to nothing is not looked up again.
    /// </summary>
    private Dictionary<string,GameObject> loadedPrefabs = new Dictionary<string, GameObject>();

    /// <summary>
    /// Resolves a prefab for the current room's culture: first the cache, then the culture-specific
    /// register lookup, then the common lookup when the culture one returns null. Whatever comes
    /// out, null included, is cached under the key.
    /// </summary>
    private GameObject GetObstacle(string prefabname)
    {
        // For a Forest room asking for "ForestRock", the key is "Forest_ForestRock", assuming the
        // enum's ToString gives its member name. The culture prefix keeps the same name from
        // colliding across cultures.
        string key = currentRoom.roomInfo.culture.ToString()+ "_" + prefabname;
        GameObject tmpPrefab = null;
        if( loadedPrefabs.ContainsKey(key) )
        {
            tmpPrefab = loadedPrefabs[key];
        }else{
            tmpPrefab = ObstaclePrefabRegister.GetObstacleByName(currentRoom.roomInfo.culture, prefabname);
            if( tmpPrefab == null)
            {
                tmpPrefab = ObstaclePrefabRegister.GetCommonObstacleByName(prefabname);
            }
            loadedPrefabs[key] = tmpPrefab;
        }
        return tmpPrefab;
    }

    /// <summary>
    /// Sets the floor and wall background sprites. Child 1 of the room must hold the floor renderer
    /// at index 0 and the wall renderer at index 1; GetChild throws if either is missing. level
    /// must be a valid index into the chosen culture's lists.
    /// </summary>
    public void SetBackgroundImages(DungeonRoom room, int level = 0)
    {
		SpriteRenderer roomBackground = room.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
		SpriteRenderer roomBackgroundWalls = room.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();
        if (roomBackground != null && roomBackgroundWalls != null)
        {
            // Unknown and any other culture match no case, so the renderers keep whatever sprites
            // they already had.
            switch (room.roomInfo.culture)
            {
                case ItemMaster.Culture.Golem:
                    {
                        roomBackground.sprite = golemRoomBackground[level];
                        roomBackgroundWalls.sprite = golemRoomBackgroundWalls[level];
                        break;
                    }
                case ItemMaster.Culture.Forest:
                    {
                        roomBackground.sprite = forestRoomBackground[level];
                        roomBackgroundWalls.sprite = forestRoomBackgroundWalls[level];
                        break;
                    }
                case ItemMaster.Culture.Desert:
                    {
                        roomBackground.sprite = desertRoomBackground[level];
                        roomBackgroundWalls.sprite = desertRoomBackgroundWalls[level];
                        break;
                    }
                case ItemMaster.Culture.Tech:
                    {
                        roomBackground.sprite = teslaRoomBackground[level];
                        roomBackgroundWalls.sprite = teslaRoomBackgroundWalls[level];
                        break;
                    }
            }  
        }
    }

    /// <summary>
    /// Adds a "DungeonLevelRoomHoles" child at the room origin, draws the hole texture on it, and
    /// then traces colliders tagged Hole on layer SunkenObstacle. Each collider child gets a
    /// PolyNavObstacle with invertPolygon set.
    /// </summary>
    public void GenerateHolesPrefab(DungeonRoom room)
    {
        currentRoom = room;
        // Must come before RasterizeHolesImage, because the hole fields it assigns are what
        // AddTileSprite measures and stamps.
        OnCultureChanged(currentRoom.roomInfo.culture);

        GameObject tmpHolesRoot= new GameObject();
        tmpHolesRoot.name = "DungeonLevelRoomHoles";
        tmpHolesRoot.transform.parent= currentRoom.transform;
        tmpHolesRoot.transform.localPosition = Vector2.zero;

        // Colliders are traced for HOLE cells only. The texture pass also draws PIT_THIN, so thin
        // pits appear in the image but get no collider from this call.
        List<int> holesAndRocks = new List<int>() {
            (int)DungeonLevelBlueprint.Object.HOLE
        };
        RasterizeHolesImage(tmpHolesRoot);
        GenerateCollidersFromGrid(tmpHolesRoot,"SunkenObstacle","Hole",holesAndRocks);
        // Every direct child at this point is a collider node made by GenerateCollidersFromGrid;
        // the image itself sits on the root's own SpriteRenderer.
        foreach (Transform child in tmpHolesRoot.transform)
        {
            PolyNavObstacle pno = child.gameObject.AddComponent<PolyNavObstacle>();
            pno.invertPolygon = true;
        }
    }

    /// <summary>
    /// Same pattern as holes, but with SLIME cells, trigger colliders on the Default layer tagged
    /// Slime, and a SlimeArea on each collider node wired to speedEffectPrefab.
    /// </summary>
    public void GenerateSlimePrefab(DungeonRoom room)
    {
        currentRoom = room;
        GameObject tmpSlimeRoot = new GameObject();
        tmpSlimeRoot.name = "DungeonLevelRoomSlime";
        tmpSlimeRoot.transform.parent = currentRoom.transform;
        tmpSlimeRoot.transform.localPosition = Vector2.zero;
        RasterizeSlimeImage(tmpSlimeRoot);
        List<int> holesAndRocks = new List<int>() {
            (int)DungeonLevelBlueprint.Object.SLIME
        };
        // The trailing true makes the polygons triggers, so slime never blocks movement and only
        // reports overlaps.
        GenerateCollidersFromGrid(tmpSlimeRoot,"Default","Slime", holesAndRocks,true);
        for (int i = 0; i < tmpSlimeRoot.transform.childCount; i++)
        {
            SlimeArea slimeArea = tmpSlimeRoot.transform.GetChild(i).gameObject.AddComponent<SlimeArea>();
            slimeArea.areaType = SlimeArea.SlowAreaType.Slime;
            slimeArea.speedEffectPrefab = speedEffectPrefab;
        }
    }

    /// <summary>
    /// Creates the "DungeonLevelRoomRocks" root at the room origin and fills it with one prefab per
    /// ROCK cell. It draws no texture and makes no colliders of its own.
    /// </summary>
    public void GenerateRocksPrefab(DungeonRoom room)
    {
        currentRoom = room;
        GameObject tmpRocksRoot = new GameObject();
        tmpRocksRoot.name = "DungeonLevelRoomRocks";
        tmpRocksRoot.transform.parent = currentRoom.transform;
        tmpRocksRoot.transform.localPosition = Vector2.zero;
        GenerateRockObjects(tmpRocksRoot);
    }

    /// <summary>
    /// Same as rocks but for FALLING_FLOOR cells, using the culture name followed by "FallingFloor"
    /// as the prefab name.
    /// </summary>
    public void GenerateFallingFloorPrefab(DungeonRoom room)
    {
        currentRoom = room;
        GameObject tmpFallingFloorRoot = new GameObject();
        tmpFallingFloorRoot.name = "DungeonLevelRoomFAllingRocks";
        tmpFallingFloorRoot.transform.parent = currentRoom.transform;
        tmpFallingFloorRoot.transform.localPosition = Vector2.zero;
        GenerateFallingFloorObjects(tmpFallingFloorRoot);
    }

   

    /// <summary>
    /// Rebuilds the room's middleDetailZones list from the current grid; any zones already in it
    /// are cleared first.
    /// </summary>
    public void GetMiddleDetailZonesFromGrid(DungeonRoom room)
    {
        currentRoom = room;
        CreateMiddleDetailZones();
    }

    /// <summary>
    /// Picks a light sprite and a shadow sprite for the room's culture. A culture with no sprites
    /// gets a null sprite on that renderer. A null lights or shadows renderer is skipped.
    /// </summary>
    public void AddLightShadow(DungeonRoom instanceRoom)
    {
        ItemMaster.Culture culture = instanceRoom.roomInfo.culture;
        List<Sprite> lights = GetLightsByCulture (culture);
        List<Sprite> shadows = GetShadowsByCulture (culture);
        var lightsSpriteRenderer = instanceRoom.lights;
        if( lightsSpriteRenderer != null)
        {
            if( lights.Count > 0 )
            {
                lightsSpriteRenderer.sprite = lights.GetRandom();
                lightsSpriteRenderer.sortingLayerName = "Lights";
            }else{
                lightsSpriteRenderer.sprite = null;
            }
        }
        var shadowsSpriteRenderer = instanceRoom.shadows;
        if( shadowsSpriteRenderer != null)
        {
            // Each axis is mirrored independently with even odds. The flip is applied even when
            // the shadow sprite ends up null.
            shadowsSpriteRenderer.transform.localScale = new Vector3( Random.Range(0f,1f) > 0.5f ? -1 : 1, Random.Range(0f,1f) > 0.5f ? -1 : 1, 1);
            if( shadows.Count > 0 )
            {
                shadowsSpriteRenderer.sprite = shadows.GetRandom();
                shadowsSpriteRenderer.material = instanceRoom.roomInfo.culture == ItemMaster.Culture.Forest ? oscilationShadows : normalShadows;
                shadowsSpriteRenderer.sortingLayerName = "Shadows";
            }else{
                shadowsSpriteRenderer.sprite = null;
            }
        }
    }

    /// <summary>
    /// Maps a culture to its light list. Unknown and unlisted cultures get a new empty list, so
    /// callers can test Count without a null check.
    /// </summary>
    private List<Sprite> GetLightsByCulture(ItemMaster.Culture culture)
    {
         switch (culture)
            {
                case ItemMaster.Culture.Golem:
                    {
                        return golemLights;
                    }
                case ItemMaster.Culture.Forest:
                    {
                        return forestLights;
                    }
                case ItemMaster.Culture.Desert:
                    {
                        return desertLights;
                    }
                case ItemMaster.Culture.Tech:
                    {
                        return techLights;
                    }
                case ItemMaster.Culture.Unknown:
                    {
                        return new List<Sprite>();
                    }
                default:
                    {
                        return new List<Sprite>();
                    }
            }
    }

    /// <summary>
    /// Shadow counterpart of GetLightsByCulture, with the same empty-list fallback.
    /// </summary>
    private List<Sprite> GetShadowsByCulture(ItemMaster.Culture culture)
    {
        switch (culture)
            {
                case ItemMaster.Culture.Golem:
                    {
                        return golemShadows;
                    }
                case ItemMaster.Culture.Forest:
                    {
                        return forestShadows;
                    }
                case ItemMaster.Culture.Desert:
                    {
                        return desertShadows;
                    }
                case ItemMaster.Culture.Tech:
                    {
                        return techShadows;
                    }
                case ItemMaster.Culture.Unknown:
                    {
                        return new List<Sprite>();
                    }
                default:
                    {
                        return new List<Sprite>();
                    }
            }
    }

    /// <summary>
    /// Composes one texture for every HOLE and PIT_THIN cell. Each cell gets a base tile plus
    /// border, wall, slope and corner stamps chosen from its four neighbours, and the stamps are
    /// merged by FillTextureWithSpriteTransforms.
    /// </summary>
    private void RasterizeHolesImage( GameObject holesObject )
    {
        List<int> holesAndRocks = new List<int>() {
            (int)DungeonLevelBlueprint.Object.HOLE,
            (int)DungeonLevelBlueprint.Object.PIT_THIN
        };

        sprites.Clear();

        // 480+4 by 264+4, so every grid pixel has a two-pixel margin on each side.
        Texture2D tmpTex = new Texture2D(gridX + borderX*2, gridY + borderY*2);

        texturePixels = tmpTex.GetPixels32();

        tmpTex.filterMode = FilterMode.Point;

        // Transparent white is the starting value. The darker-wins tie-break in
        // FillTextureWithSpriteTransforms therefore lets transparent stamp pixels with any darker
        // colour replace it.
        Color32 clearPixel = new Color32{r = 255,g = 255,b = 255,a = 0};

        int texWidth = tmpTex.width;
        int texHeight = tmpTex.height;
        for (int y = 0; y < texHeight; y++)
        {
            int yOffset =y * texWidth;
            for (int x = 0; x < texWidth; x++)
            {
                texturePixels[x + yOffset] = clearPixel;
            }
        }

        int numHoles = 0;

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                // The row stride here is the field gridSlicesX (20), while i and j run up to the
                // room's slice counts.
                bool holeOrRock = holesAndRocks.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) != -1;

                if (holeOrRock)
                {
                    numHoles++;
                    // A cell whose j+1 neighbour is not a hole, or lies outside the grid, gets a
                    // slope tile mirrored at random on x. Only cells with a hole at j+1 get the
                    // plain hole sprite.
                    if (!CheckGridTrue(i,j + 1, holesAndRocks))
                    {
                        AddTileSprite(i, j, holeSlopeSprite.GetRandom(),Random.Range(0f,1f) > 0.5f? 1:-1,1);
                    }
                    else
                    {
                        AddTileSprite(i, j, holeSprite, 1, 1);
                    }
                    // The neighbour tests split three ways. CheckGridTrue means another hole cell.
                    // CheckGridFalse means an in-grid floor cell, which gets border stamps. A cell
                    // where CheckGrid fails lies past the grid edge and gets the wall or slope
                    // stamps further down.
                    if (CheckGridFalse(i + 1, j , holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderVerticalSprite.GetRandom(), 1, Random.Range(0f, 1f) > 0.5f ? 1 : -1);
                    }
                    if (CheckGridFalse(i - 1, j , holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderVerticalSprite.GetRandom(), -1, Random.Range(0f, 1f) > 0.5f ? 1 : -1);
                    }
                    if (CheckGridFalse(i , j + 1, holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderHorizontalUpSprite.GetRandom(), Random.Range(0f, 1f) > 0.5f ? 1 : -1, 1);
                    }
                    if (CheckGridFalse(i , j - 1, holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderHorizontalDownSprite.GetRandom(), Random.Range(0f, 1f) > 0.5f ? 1 : -1, -1);
                    }
                    // A corner stamp is added only when both orthogonal neighbours on that side
                    // are floor. Diagonal cells are not examined, so an inner corner whose
                    // diagonal is floor gets no corner stamp.
                    if (CheckGridFalse(i, j + 1, holesAndRocks) && CheckGridFalse(i + 1,j ,holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderCornerUpSprites.GetRandom(), 1, 1);
                    }
                    if (CheckGridFalse(i, j + 1, holesAndRocks)&& CheckGridFalse(i - 1,j, holesAndRocks))
                    {
                        AddTileSprite(i, j, holeBorderCornerUpSprites.GetRandom(), -1, 1);
                    }
                    if (CheckGridFalse(i, j - 1, holesAndRocks)&& CheckGridFalse(i + 1,j, holesAndRocks)) 
                    {
                        AddTileSprite(i, j, holeBorderCornerDownSprites.GetRandom(), 1, -1);
                    }
                    if (CheckGridFalse(i, j - 1, holesAndRocks) && CheckGridFalse(i - 1,j, holesAndRocks) )
                    {
                        AddTileSprite(i, j, holeBorderCornerDownSprites.GetRandom(), -1, -1);
                    }

                    // The top edge of the grid (j+1 out of range) uses the horizontal slope, with
                    // vertical wall borders where the side neighbours are floor.
                    if (!CheckGrid(i, j + 1))
                    {
                        AddTileSprite(i, j, holeSlopeHorizontalSprite.GetRandom(), 1, 1);
                        if (CheckGridFalse(i - 1, j, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderVerticalSprite.GetRandom(), -1, 1);
                        }
                        if (CheckGridFalse(i + 1, j, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderVerticalSprite.GetRandom(), 1, 1);
                        }
                    }
                    // Along the bottom grid edge the horizontal wall is flipped on y, and its side
                    // trims use the HorizontalDown border list.
                    if(!CheckGrid(i , j - 1))
                    {
                        AddTileSprite(i, j, holeWallHorizontalSprite.GetRandom(), 1, -1);
                        if (CheckGridFalse(i - 1, j, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalDownSprite.GetRandom(), -1, -1);
                        }
                        if (CheckGridFalse(i + 1, j, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalDownSprite.GetRandom(), 1, -1);
                        }
                    }
                    // On the right grid edge the vertical piece is a slope when the j+1 cell is
                    // not a hole and a wall when it is, mirroring the base-tile choice above. The
                    // same rule is repeated for the left edge.
                    if (!CheckGrid(i + 1, j))
                    {
                        if (!CheckGridTrue(i, j + 1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeSlopeVerticalSprite.GetRandom(), 1, 1);
                        }else
                        {
                            AddTileSprite(i, j, holeWallVerticalSprite.GetRandom(), 1, 1);
                        }

                        if (CheckGridFalse(i, j-1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), 1, -1);
                        }
                        if (CheckGridFalse(i, j + 1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), 1 , 1);
                        }
                    }
                    if (!CheckGrid(i - 1, j))
                    {
                        if (!CheckGridTrue(i, j + 1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeSlopeVerticalSprite.GetRandom(), -1, 1);
                        }
                        else
                        {
                            AddTileSprite(i, j, holeWallVerticalSprite.GetRandom(), -1, 1);
                        }
                        if (CheckGridFalse(i, j - 1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), -1, -1);
                        }
                        if (CheckGridFalse(i, j + 1, holesAndRocks))
                        {
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), -1, 1);
                        }
                    }
                    // Cells in a corner of the grid, out of range on two sides, get a slope corner
                    // at the top and a wall corner at the bottom, mirrored to face outwards.
                    if (!CheckGrid(i , j + 1) && !CheckGrid(i + 1, j))
                    {
                        AddTileSprite(i, j, holeSlopeCornerSprite.GetRandom(), 1, 1);
                    }
                    if (!CheckGrid(i , j + 1) && !CheckGrid(i - 1, j))
                    {
                        AddTileSprite(i, j, holeSlopeCornerSprite.GetRandom(), -1, 1);
                    }
                    if (!CheckGrid(i , j - 1) && !CheckGrid(i + 1, j))
                    {
                        AddTileSprite(i, j, holeWallCornerSprite.GetRandom(), 1, -1);
                    }
                    if (!CheckGrid(i, j - 1) && !CheckGrid(i - 1, j) )
                    {
                        AddTileSprite(i, j, holeWallCornerSprite.GetRandom(), -1, -1);
                    }
                }
            }
        }

        // With no matching cells, no renderer is added and the root stays an empty object; the
        // texture is created and cleared regardless.
        if (numHoles > 0)
        {
            FillTextureWithSpriteTransforms(texWidth,texHeight);
            tmpTex.SetPixels32(texturePixels);
            tmpTex.filterMode = FilterMode.Point;
            tmpTex.Apply();
            SpriteRenderer tmpSprRenderer = holesObject.AddComponent<SpriteRenderer>();
            // The pivot is the centre and pixelsPerUnit is 1, so one texture pixel spans one local
            // unit and the image is centred on the root at the room origin.
            tmpSprRenderer.sprite = Sprite.Create(tmpTex, new Rect(0.0f, 0.0f, tmpTex.width, tmpTex.height), Vector2.one * 0.5f, 1f);
            tmpSprRenderer.sortingLayerName = "Background";
            tmpSprRenderer.sortingOrder = 10;
        }
    }

    /// <summary>
    /// Stamps every queued SpriteTransform into texturePixels. Instead of alpha blending, each
    /// destination pixel keeps whichever candidate has the higher alpha, and on equal alpha the
    /// darker one, so the result barely depends on stamp order.
    /// </summary>
    private void FillTextureWithSpriteTransforms(int texWidth,int texHeight)
    {
        foreach ( SpriteTransform spriteTransform in sprites)
        {
            int sprWidth = spriteTransform.sprite.texture.width;
            int sprHeight= spriteTransform.sprite.texture.height;
            Color32[] spritePixels;

            if (loadedSprites.ContainsKey(spriteTransform.sprite))
            {
                spritePixels = loadedSprites[spriteTransform.sprite];
            }
            else{
                // The whole backing texture is read, not just the sprite's rect, so each sprite is
                // expected to fill its own texture. GetPixels32 needs that texture to be readable.
                spritePixels = spriteTransform.sprite.texture.GetPixels32();
                loadedSprites[spriteTransform.sprite] = spritePixels;
            }

            int k = 0;
            for (int y = 0; y < sprHeight; y++)
            {
                for (int x = 0; x < sprWidth; x++)
                {
                    // For a flipped axis the source column x lands at sprWidth - x, so an 8-wide
                    // mirrored stamp covers offsets 8 down to 1, not 7 down to 0. AddTileSprite's
                    // +1 in its flipped offset accounts for that shift.
                    int px = (int)spriteTransform.position.x +( spriteTransform.scale.x != -1 ? x : sprWidth - x) + borderX;
                    int py = (int)spriteTransform.position.y +( spriteTransform.scale.y != -1 ? y : sprHeight - y)  + borderY;
                    // Pixels falling outside the texture are dropped silently, so a stamp may
                    // overhang the margin.
                    if ( px >= 0 && px < texWidth && py >= 0 && py < texHeight)
                    {
                        Color32 newPixel = spritePixels[k + x];
                        Color32 oldPixel = texturePixels[py*texWidth + px];
                        // Example: old (255,255,255,0) against new (40,40,40,0): alphas tie and
                        // 120 < 765, so the new pixel wins. Against an old pixel with a=200, a new
                        // pixel with a=100 never replaces it.
                        if( newPixel.a > oldPixel.a || (newPixel.a == oldPixel.a && CompareDarkerThanPixel(newPixel,oldPixel)) )
                        {
                            texturePixels[px + py * texWidth] = newPixel;
                        }
                    }
                }
                k += sprWidth;
            }
        }
    }

    /// <summary>
    /// Compares plain channel sums with no weighting. Equal sums return false, so the existing
    /// pixel is kept.
    /// </summary>
    private bool CompareDarkerThanPixel( Color32 c , Color32 c2)
    {
        return c.r + c.g + c.b < c2.r + c2.g + c2.b;
    }

    /// <summary>
    /// True only for 0 &lt;= i &lt; room gridSlicesX and 0 &lt;= j &lt; room gridSlicesY. The row
    /// math in the two helpers below relies on it before indexing.
    /// </summary>
    private bool CheckGrid(int i, int j)
    {
        return i > -1 && j > -1 && i < currentRoom.gridSlicesX && j < currentRoom.gridSlicesY;
    }

    /// <summary>
    /// In range and the cell's value is in check. It returns false for out-of-range cells and for a
    /// null list, so an edge of the grid never counts as a match.
    /// </summary>
    private bool CheckGridTrue(int i, int j, List<int> check)
    {
        return CheckGrid(i,j) && check != null && !(check.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) == -1);
    }

    /// <summary>
    /// In range and the value is not in check. Out-of-range cells are false here too, which
    /// separates in-grid floor from the area past the grid's edge.
    /// </summary>
    private bool CheckGridFalse(int i, int j, List<int> check)
    {
        return CheckGrid(i,j) && check != null && check.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) == -1;
    }

    /// <summary>
    /// Queues a stamp for cell (i, j). An unflipped axis anchors the sprite's low edge at the tile
    /// centre minus half the plain hole width; a flipped axis anchors its high edge at the matching
    /// far side. Null sprites are ignored.
    /// </summary>
    private void AddTileSprite(int i, int j, Sprite sprite, int scaleX, int scaleY) {
        
        if (sprite != null)
        {
            SpriteTransform holeSprite = new SpriteTransform();
            holeSprite.sprite = sprite;
            // this.holeSprite is the culture's plain hole, not the local of the same name, so
            // OnCultureChanged must have run first or this line throws.
            var offsetDividerXis = this.holeSprite.texture.width/2f;
            // Example with a 32-wide plain hole (half 16) and a 10-wide stamp. Unflipped, the
            // offset is -16 and the stamp covers centre-16 to centre-7. Flipped, it is -(10-16+1)
            // = 5, and with the mirror shift the stamp covers centre+6 to centre+15, against the
            // base tile's right edge.
            Vector3 offsetDelta = new Vector3(scaleX != 1 ? -(sprite.texture.width-offsetDividerXis+1) : -offsetDividerXis,scaleY != 1 ? -(sprite.texture.height-offsetDividerXis+1) : -offsetDividerXis,0);
            var tileSize = Constants.GetFloat("tileSize");
            holeSprite.position = new Vector3((i + 0.5f) * tileSize,(j + 0.5f) * tileSize,0) + offsetDelta;
            holeSprite.scale = new Vector3(scaleX,scaleY,1);
            sprites.Add(holeSprite);
        }
    }
    /// <summary>
    /// Copies one culture's hole lists into the working fields. Golem, Unknown and any unlisted
    /// culture all fall to the golem set through default.
    /// </summary>
    private void OnCultureChanged( ItemMaster.Culture culture )
    {
        currentRocksSprite = null;
        switch (culture)
        {
            case ItemMaster.Culture.Forest:
                {
                    holeSprite = forestHoleSprite ;
                    holeBorderHorizontalUpSprite = forestHoleBorderHorizontalUpSprite ;
                    holeBorderHorizontalDownSprite = forestHoleBorderHorizontalDownSprite ;
                    holeBorderVerticalSprite = forestHoleBorderVerticalSprite ;
                    holeBorderCornerUpSprites = forestHoleBorderCornerUpSprites ;
                    holeBorderCornerDownSprites = forestHoleBorderCornerDownSprites ;
                    holeWallHorizontalSprite = forestHoleWallHorizontalSprite ;
                    holeWallVerticalSprite = forestHoleWallVerticalSprite ;
                    holeWallCornerSprite = forestHoleWallCornerSprite ;
                    holeWallBorderHorizontalUpSprite = forestHoleWallBorderHorizontalUpSprite ;
                    holeWallBorderHorizontalDownSprite = forestHoleWallBorderHorizontalDownSprite ;
                    holeWallBorderVerticalSprite = forestHoleWallBorderVerticalSprite ;
                    holeSlopeSprite = forestHoleSlopeSprite ;
                    holeSlopeVerticalSprite = forestHoleWallSlopeVerticalSprite ;
                    holeSlopeHorizontalSprite = forestHoleWallSlopeHorizontalSprite ;
                    holeSlopeCornerSprite = forestHoleSlopeCornerSprite ;
                    break;
                }
            case ItemMaster.Culture.Desert:
                {
                    holeSprite = desertHoleSprite ;
                    holeBorderHorizontalUpSprite = desertHoleBorderHorizontalUpSprite ;
                    holeBorderHorizontalDownSprite = desertHoleBorderHorizontalDownSprite ;
                    holeBorderVerticalSprite = desertHoleBorderVerticalSprite ;
                    holeBorderCornerUpSprites = desertHoleBorderCornerUpSprites ;
                    holeBorderCornerDownSprites = desertHoleBorderCornerDownSprites ;
                    holeWallHorizontalSprite = desertHoleWallHorizontalSprite ;
                    holeWallVerticalSprite = desertHoleWallVerticalSprite ;
                    holeWallCornerSprite = desertHoleWallCornerSprite ;
                    holeWallBorderHorizontalUpSprite = desertHoleWallBorderHorizontalUpSprite ;
                    holeWallBorderHorizontalDownSprite = desertHoleWallBorderHorizontalDownSprite ;
                    holeWallBorderVerticalSprite = desertHoleWallBorderVerticalSprite ;
                    holeSlopeSprite = desertHoleSlopeSprite ;
                    holeSlopeVerticalSprite = desertHoleWallSlopeVerticalSprite ;
                    holeSlopeHorizontalSprite = desertHoleWallSlopeHorizontalSprite ;
                    holeSlopeCornerSprite = desertHoleSlopeCornerSprite ;
                    break;
                }
            case ItemMaster.Culture.Tech:
                {
                    holeSprite = teslaHoleSprite ;
                    holeBorderHorizontalUpSprite = teslaHoleBorderHorizontalUpSprite ;
                    holeBorderHorizontalDownSprite = teslaHoleBorderHorizontalDownSprite ;
                    holeBorderVerticalSprite = teslaHoleBorderVerticalSprite ;
                    holeBorderCornerUpSprites = teslaHoleBorderCornerUpSprites ;
                    holeBorderCornerDownSprites = teslaHoleBorderCornerDownSprites ;
                    holeWallHorizontalSprite = teslaHoleWallHorizontalSprite ;
                    holeWallVerticalSprite = teslaHoleWallVerticalSprite ;
                    holeWallCornerSprite = teslaHoleWallCornerSprite ;
                    holeWallBorderHorizontalUpSprite = teslaHoleWallBorderHorizontalUpSprite ;
                    holeWallBorderHorizontalDownSprite = teslaHoleWallBorderHorizontalDownSprite ;
                    holeWallBorderVerticalSprite = teslaHoleWallBorderVerticalSprite ;
                    holeSlopeSprite = teslaHoleSlopeSprite ;
                    holeSlopeVerticalSprite = teslaHoleWallSlopeVerticalSprite ;
                    holeSlopeHorizontalSprite = teslaHoleWallSlopeHorizontalSprite ;
                    holeSlopeCornerSprite = teslaHoleSlopeCornerSprite ;
                    break;
                }
            default:
            {
                    holeSprite = golemHoleSprite ;
                    holeBorderHorizontalUpSprite = golemHoleBorderHorizontalUpSprite ;
                    holeBorderHorizontalDownSprite = golemHoleBorderHorizontalDownSprite ;
                    holeBorderVerticalSprite = golemHoleBorderVerticalSprite ;
                    holeBorderCornerUpSprites = golemHoleBorderCornerUpSprites ;
                    holeBorderCornerDownSprites = golemHoleBorderCornerDownSprites ;
                    holeWallHorizontalSprite = golemHoleWallHorizontalSprite ;
                    holeWallVerticalSprite = golemHoleWallVerticalSprite ;
                    holeWallCornerSprite = golemHoleWallCornerSprite ;
                    holeWallBorderHorizontalUpSprite = golemHoleWallBorderHorizontalUpSprite ;
                    holeWallBorderHorizontalDownSprite = golemHoleWallBorderHorizontalDownSprite ;
                    holeWallBorderVerticalSprite = golemHoleWallBorderVerticalSprite ;
                    holeSlopeSprite = golemHoleSlopeSprite ;
                    holeSlopeVerticalSprite = golemHoleWallSlopeVerticalSprite ;
                    holeSlopeHorizontalSprite = golemHoleWallSlopeHorizontalSprite ;
                    holeSlopeCornerSprite = golemHoleSlopeCornerSprite ;
                    break;
                }
        }
    }

    /// <summary>
    /// Instantiates the culture's rock prefab at every ROCK cell, centred on the tile. Unknown and
    /// unlisted cultures fall back to "GolemRock".
    /// </summary>
    private void GenerateRockObjects(GameObject parent)
    {
        string culture = string.Empty;
        switch (currentRoom.roomInfo.culture)
        {
            case ItemMaster.Culture.Golem:
                {
                    culture = "Golem";
                    break;
                }
            case ItemMaster.Culture.Forest:
                {
                    culture = "Forest";
                    break;
                }
            case ItemMaster.Culture.Desert:
                {
                    culture = "Desert";
                    break;
                }
            case ItemMaster.Culture.Tech:
                {
                    culture = "Tech";
                    break;
                }
            default:
                {
                    culture = "Golem";
                    break;
                }
        }
        culture += "Rock";

        int tileSize = Constants.GetInt("tileSize");
        // Centres the cells on the room origin. With a floor width of 480 and a tileSize of 24:
        // 480 % 24 = 0 and (480 - 24) / 2 = 228, so column 0 sits at -228 and column 19 at +228. A
        // remainder such as 490 % 24 = 10 is discarded first, giving the same offset.
        int roomOffsetX = -((currentRoom.roomFloorWidth - (currentRoom.roomFloorWidth % tileSize) - tileSize) / 2);
        int roomOffsetY = -((currentRoom.roomFloorHeight - (currentRoom.roomFloorHeight % tileSize) - tileSize) / 2);
        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)DungeonLevelBlueprint.Object.ROCK)
                {
                    GameObject tmpPrefab = GetObstacle(culture);
                    // A second common lookup, used when GetObstacle returned null, including a
                    // cached null.
                    if( tmpPrefab == null)
                    {
                        tmpPrefab = ObstaclePrefabRegister.GetCommonObstacleByName(culture);
                    }
                    if( tmpPrefab != null)
                    {
                        // Unity's Instantiate makes a new copy for each cell. The parent is set
                        // afterwards, so the local position, rotation and scale are written
                        // explicitly.
                        GameObject tmpRocks = Instantiate(tmpPrefab);
                        tmpRocks.transform.parent = parent.transform;
                        tmpRocks.transform.localPosition = (new Vector2((roomOffsetX + i * tileSize), (roomOffsetY + j * tileSize)));
                        tmpRocks.transform.localRotation = Quaternion.identity;
                        tmpRocks.transform.localScale = Vector3.one;  
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws SLIME cells. Each cell gets one sprite chosen by which of its four neighbours are also
    /// slime, centred on the tile, and the stamps are composited like the holes.
    /// </summary>
    private void RasterizeSlimeImage( GameObject parent )
    {
        List<int> holesAndRocks = new List<int>() {
            (int)DungeonLevelBlueprint.Object.SLIME
        };

        float tileSize = Constants.GetFloat("tileSize");
        float spriteBaseSizeX = tileSize;
        float spriteBaseSizeY = tileSize;

        sprites.Clear();

        Texture2D tmpTex = new Texture2D(gridX + borderX*2, gridY + borderY*2);
        texturePixels = tmpTex.GetPixels32();
        tmpTex.filterMode = FilterMode.Point;
        Color32 clearPixel = new Color32{r = 255,g = 255,b = 255,a = 0};
        int texWidth = tmpTex.width;
        int texHeight = tmpTex.height;
        for (int y = 0; y < texHeight; y++)
        {
            int yOffset =y * texWidth;
            for (int x = 0; x < texWidth; x++)
            {
                texturePixels[x + yOffset] = clearPixel;
            }
        }

        int numPits = 0;

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                bool holeOrRock = currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)DungeonLevelBlueprint.Object.SLIME;

                if (holeOrRock)
                {
                    numPits++;
                    int reducedSprite = 0;
                    // Bit weights are right 8, j+1 4, left 2, j-1 1. Example: slime to the right
                    // and at j+1 only gives 8 + 4 = 12, which selects slimeSprites[12]. An
                    // isolated cell uses index 0 and a fully surrounded one uses 15.
                    reducedSprite += (int)(Mathf.Pow(2, 3) * (CheckGridTrue(i + 1, j, holesAndRocks)?1:0));
                    reducedSprite += (int)(Mathf.Pow(2, 2) * (CheckGridTrue(i , j + 1, holesAndRocks)?1:0));
                    reducedSprite += (int)(Mathf.Pow(2, 1) * (CheckGridTrue(i - 1, j, holesAndRocks)?1:0));
                    reducedSprite += (int)(Mathf.Pow(2, 0) * (CheckGridTrue(i, j - 1, holesAndRocks)?1:0));

                    SpriteTransform holeSprite = new SpriteTransform();
                    holeSprite.sprite = slimeSprites[reducedSprite];
                    holeSprite.scale = new Vector3(1,1,1);
                    // Tile origin plus half a tile, minus half the sprite texture, so any sprite
                    // size is centred on the cell.
                    holeSprite.position = new Vector3(i * spriteBaseSizeX - holeSprite.sprite.texture.width * 0.5f+spriteBaseSizeX * 0.5f,j * spriteBaseSizeY - holeSprite.sprite.texture.height * 0.5f+spriteBaseSizeY * 0.5f,0);
                    sprites.Add(holeSprite);
                }
            }
        }

        if (numPits > 0)
        {
            FillTextureWithSpriteTransforms(texWidth,texHeight);
            tmpTex.SetPixels32(texturePixels);
            tmpTex.filterMode = FilterMode.Point;
            tmpTex.Apply();
            SpriteRenderer tmpSprRenderer = parent.AddComponent<SpriteRenderer>();
            tmpSprRenderer.sprite = Sprite.Create( tmpTex , new Rect(0.0f, 0.0f, tmpTex.width, tmpTex.height), Vector2.one * 0.5f, 1f );
            tmpSprRenderer.sortingLayerName = "Background";
            // Sorting order 5 puts slime under the hole texture at 10 on the same Background
            // layer.
            tmpSprRenderer.sortingOrder = 5;
        }
    }

    /// <summary>
    /// Like GenerateRockObjects, but with FALLING_FLOOR cells and GetObstacle as the only lookup,
    /// so a null result simply skips the cell.
    /// </summary>
    private void GenerateFallingFloorObjects(GameObject parent)
    {
        string culture = string.Empty;
        // There is no default case, so an Unknown room asks for "FallingFloor" with no culture
        // prefix.
        switch (currentRoom.roomInfo.culture)
        {
            case ItemMaster.Culture.Golem:
                {
                    culture = "Golem";
                    break;
                }
            case ItemMaster.Culture.Forest:
                {
                    culture = "Forest";
                    break;
                }
            case ItemMaster.Culture.Desert:
                {
                    culture = "Desert";
                    break;
                }
            case ItemMaster.Culture.Tech:
                {
                    culture = "Tech";
                    break;
                }
        }
        culture += "FallingFloor";

        int tileSize = Constants.GetInt("tileSize");
        int roomOffsetX = -((currentRoom.roomFloorWidth - (currentRoom.roomFloorWidth % tileSize) - tileSize) / 2);
        int roomOffsetY = -((currentRoom.roomFloorHeight - (currentRoom.roomFloorHeight % tileSize) - tileSize) / 2);
        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)DungeonLevelBlueprint.Object.FALLING_FLOOR)
                {
                    var tmpPrefab = GetObstacle(culture);
                    if( tmpPrefab != null)
                    {
                        GameObject tmpRocks = Instantiate(tmpPrefab);
                        tmpRocks.transform.parent = parent.transform;
                        tmpRocks.transform.localPosition = new Vector2((roomOffsetX + i * tileSize),(roomOffsetY + j * tileSize));
                        tmpRocks.transform.localRotation = Quaternion.identity;
                        tmpRocks.transform.localScale = Vector3.one;  
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the cells whose values are in check into polygon colliders. It collects starting
    /// cells, walks each outline around cell corners, drops collinear points, converts to local
    /// units, and folds nested outlines into the collider that encloses them. check may not be
    /// null, or no cell ever matches.
    /// </summary>
    private void GenerateCollidersFromGrid(GameObject parent , string layer = "SunkenObstacle" , string tag = "Hole" , List<int> check = null, bool isTrigger = false) {
        // #1
        List<Vector2> bordersVertices = new List<Vector2>();
        // A matching cell becomes a start when its right, j-1 and diagonal right/j-1 neighbours
        // all fail to match, which makes its right/j-1 corner a convex corner of the outline.
        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (CheckGridTrue(i,j,check))
                {
                    if ((!CheckGrid(i + 1 , j) || !CheckGridTrue(i + 1, j, check)) && (!CheckGrid(i , j - 1) || !CheckGridTrue(i , j - 1, check)) && 
                    !CheckGridTrue(i + 1, j - 1, check) && bordersVertices.IndexOf(new Vector2(i , j)) == -1)
                    {
                        bordersVertices.Add(new Vector2(i , j ));
                    }
                }
                
                // A second kind of start is the cell at (i-1, j+1), recorded when (i, j) does not
                // match but (i, j+1) does.
                if ((!CheckGridTrue(i,j,check) && CheckGridTrue(i, j + 1 , check)) || (  !CheckGrid(i,j + 1) && (CheckGridTrue(i-1,j,check) || !CheckGrid(i-1,j)) && CheckGrid(i-1,j+1))&& bordersVertices.IndexOf(new Vector2(i - 1,j + 1)) == -1)
                {
                    bordersVertices.Add(new Vector2(i - 1,j + 1));
                }
            }
        }

        // #2
        Dictionary<Vector2,bool> hasAddedPoint = new Dictionary<Vector2, bool>();
        List<List<Vector2>> colliderPaths = new List<List<Vector2>>();
        // hasAddedPoint is keyed by corner points (cell ± 0.5), while the starting cells are whole
        // numbers. Repeated traces of one outline are therefore filtered in step 4, not here.
        foreach (var startingVertex in bordersVertices)
        {
            if (!hasAddedPoint.ContainsKey(startingVertex))
            {
                var xTransfomation = 0.5f;
                var yTransfomation = 0.5f;
                var currentVertex = startingVertex;
                // Tracing starts at the cell's (+0.5, -0.5) corner. lastVertex holds the corner
                // offset inside currentVertex, and their sum is the world-grid point being
                // emitted.
                var lastVertex = new Vector2(xTransfomation , -yTransfomation);
                List<Vector2> tmpColliderPath = new List<Vector2>();
                // The loop ends when the emitted point returns to the first one, closing the
                // polygon.
                while (tmpColliderPath.Count == 0 || lastVertex + currentVertex != tmpColliderPath[0])
                {
                    hasAddedPoint[lastVertex + currentVertex] = true;
                    tmpColliderPath.Add(currentVertex + lastVertex);
                    bool foundPath = false;
                    Vector2 toPosition = new Vector2(xTransfomation , -yTransfomation);
                    Vector2 nextVertex = new Vector2(xTransfomation , -yTransfomation);
                    int tmpNextIndex = int.MaxValue;
                    int tmpNextIndexB = int.MaxValue;
                    int tmpNextIndex2 = int.MaxValue;
                    int tmpNextIndexB2= int.MaxValue;
                    float nextRotationFactor =  int.MaxValue;
                    float nextRotationFactorB =  int.MaxValue;
                    float nextRotationFactor2 =  int.MaxValue;
                    float nextRotationFactorB2= int.MaxValue;
                    // For each corner there are two cells sharing it further along the walk, a
                    // diagonal one and an orthogonal one. Each branch fills in both candidates and
                    // the offset of the shared corner within them.
                    if ( lastVertex == new Vector2(xTransfomation , -yTransfomation))
                    {
                        tmpNextIndex = (int)currentVertex.x + 1;
                        tmpNextIndexB = (int)currentVertex.y - 1;
                        nextRotationFactor = -xTransfomation;
                        nextRotationFactorB = yTransfomation;
                        tmpNextIndex2 = (int)currentVertex.x + 1;
                        tmpNextIndexB2 = (int)currentVertex.y;
                        nextRotationFactor2 = -xTransfomation;
                        nextRotationFactorB2 = -yTransfomation;
                    }
                    else if (lastVertex == new Vector2(xTransfomation , yTransfomation) )
                    {
                        tmpNextIndex = (int)currentVertex.x + 1;
                        tmpNextIndexB = (int)currentVertex.y + 1;
                        nextRotationFactor = -xTransfomation;
                        nextRotationFactorB = -yTransfomation;
                        tmpNextIndex2 = (int)currentVertex.x;
                        tmpNextIndexB2 = (int)currentVertex.y + 1;
                        nextRotationFactor2 = xTransfomation;
                        nextRotationFactorB2 = -yTransfomation;
                    }
                    else if (lastVertex == new Vector2(-xTransfomation , yTransfomation))
                    {
                        tmpNextIndex = (int)currentVertex.x - 1;
                        tmpNextIndexB = (int)currentVertex.y + 1;
                        nextRotationFactor = xTransfomation;
                        nextRotationFactorB = -yTransfomation;
                        tmpNextIndex2 = (int)currentVertex.x - 1;
                        tmpNextIndexB2 = (int)currentVertex.y;
                        nextRotationFactor2 = xTransfomation;
                        nextRotationFactorB2 = yTransfomation;
                    }
                    else if (lastVertex == new Vector2(-xTransfomation , -yTransfomation))
                    {
                        tmpNextIndex = (int)currentVertex.x - 1;
                        tmpNextIndexB = (int)currentVertex.y - 1;
                        nextRotationFactor = xTransfomation;
                        nextRotationFactorB = yTransfomation;
                        tmpNextIndex2 = (int)currentVertex.x;
                        tmpNextIndexB2 = (int)currentVertex.y - 1;
                        nextRotationFactor2 = -xTransfomation;
                        nextRotationFactorB2 = yTransfomation;
                    }
                    // The diagonal cell is preferred, so two cells touching only at a corner are
                    // joined into one outline.
                    if (CheckGridTrue(tmpNextIndex,tmpNextIndexB,check) && CheckGrid(tmpNextIndex,tmpNextIndexB))
                    {
                        foundPath = true;
                        toPosition = new Vector2(tmpNextIndex,tmpNextIndexB);
                        nextVertex = new Vector2(nextRotationFactor,nextRotationFactorB);
                    }else if (CheckGridTrue(tmpNextIndex2,tmpNextIndexB2,check) && CheckGrid(tmpNextIndex2,tmpNextIndexB2))
                    {
                        foundPath = true;
                        toPosition = new Vector2(tmpNextIndex2,tmpNextIndexB2);
                        nextVertex = new Vector2(nextRotationFactor2,nextRotationFactorB2);
                    }
                    if (foundPath)
                    {
                        currentVertex = toPosition;
                        // After hopping, the walk moves to the next corner of the new cell past
                        // the shared one, so the shared point is not emitted twice.
                        lastVertex = GetNextVertex(nextVertex);
                    }else{
                        // With no matching neighbour at this corner, the walk turns to the cell's
                        // next corner. Offsets run (+,-), (+,+), (-,+), (-,-), which is
                        // counter-clockwise with y up.
                        lastVertex = GetNextVertex(lastVertex);
                    }
                    
                }

                // #3 reduce vertex count
                Vector2 prevDiff = Vector3.zero;
                // Step 3: a point is dropped when the step into the next point repeats the step
                // into it. (0,0),(1,0),(2,0),(2,1) becomes (0,0),(2,0),(2,1).
                Vector2 prev = Vector3.zero;
                List<Vector2> tmpCol = new List<Vector2>();
                tmpCol.Add(tmpColliderPath[0]);
                for (int i = 1; i < tmpColliderPath.Count; i++)
                {
                    if ((tmpColliderPath[i] - prev) == prevDiff)
                    {
                        tmpCol.RemoveAt(tmpCol.Count - 1);
                    }
                    tmpCol.Add(tmpColliderPath[i]);
                    prevDiff = tmpColliderPath[i] - prev;
                    prev = tmpColliderPath[i];
                }
                colliderPaths.Add(tmpCol);
            }
        }

        // #4
        int pathCounters = 0;
        // The dictionary is reused to record points already emitted in converted paths.
        hasAddedPoint.Clear();

        List<PolygonCollider2D> mainColliders = new List<PolygonCollider2D>();

        foreach (List<Vector2> path in colliderPaths)
        {
            List<Vector2> tmpPath = new List<Vector2>();
            // An outline whose first point already belongs to an emitted path is taken as a repeat
            // trace and skipped.
            if (!hasAddedPoint.ContainsKey(path[0]) )
            {
                int sharingPathCount = 0;
                for (int i = 0; i < path.Count; i++)
                {
                    var vertexPos = path[i];
                    if (hasAddedPoint.ContainsKey(vertexPos))
                    {
                        sharingPathCount++;
                    }
                    hasAddedPoint[vertexPos] = true;
                    float tileSize = Constants.GetFloat("tileSize");
                    // Grid corner to local units. With a tileSize of 24, x = -0.5 gives -12 + 12 -
                    // 240 = -240 and x = 19.5 gives 240; y = -0.5 gives -132 and y = 10.5 gives
                    // 132.
                    vertexPos = new Vector2((vertexPos.x*tileSize + tileSize/2) - gridX/2f , (vertexPos.y*tileSize  + tileSize/2)- gridY/2f);
                    int tileOffsetExtra = 10;
                    // Points exactly on the grid border (±240 and ±132 in the example) are pushed
                    // 10 units outwards, so shapes touching the room edge extend past it.
                    if (vertexPos.x == currentRoom.gridSlicesX*tileSize*0.5f)
                    {
                        vertexPos.x = vertexPos.x + tileOffsetExtra;
                    }
                    if (vertexPos.x == -currentRoom.gridSlicesX*tileSize*0.5f)
                    {
                        vertexPos.x = vertexPos.x - tileOffsetExtra;
                    }
                    if (vertexPos.y == currentRoom.gridSlicesY*tileSize*0.5f)
                    {
                        vertexPos.y = vertexPos.y + tileOffsetExtra;
                    }
                    if (vertexPos.y == -currentRoom.gridSlicesY*tileSize*0.5f)
                    {
                        vertexPos.y = vertexPos.y - tileOffsetExtra;
                    }
                    tmpPath.Add(vertexPos);
                }

                // Outlines sharing half or more of their points with earlier ones are dropped as
                // duplicates. Integer division applies, so a 5-point path is kept only with at
                // most 1 shared point.
                if (tmpPath.Count > 0 && sharingPathCount < path.Count /2)
                {
                    GameObject tmpColliderNode = new GameObject();
                    tmpColliderNode.name = "Collider_" + (pathCounters++);
                    tmpColliderNode.transform.SetParent(parent.transform);
                    PolygonCollider2D collider = tmpColliderNode.AddComponent<PolygonCollider2D>();
                    tmpColliderNode.tag = tag;                   
                    // NameToLayer returns -1 for an unknown layer name, and assigning -1 to a
                    // GameObject's layer is rejected by Unity.
                    tmpColliderNode.layer = LayerMask.NameToLayer(layer);
                    tmpColliderNode.transform.localPosition = Vector2.zero;
                    collider.SetPath(0,tmpPath.ToArray());
                    collider.isTrigger = isTrigger;
                    bool replacedWithParent = false;

                    // #5
                    foreach (PolygonCollider2D mainCollider in mainColliders)
                    {
                        // If either polygon lies wholly inside an existing main collider's first
                        // path, or the reverse, the new outline is added as one more path on that
                        // main collider and its own node is destroyed. Only the first match is
                        // used.
                        if( PolygonInside(mainCollider,collider) || PolygonInside(collider,mainCollider))
                        {
                            DestroyImmediate( tmpColliderNode );
                            replacedWithParent= true;
                            mainCollider.pathCount += 1;
                            mainCollider.SetPath(mainCollider.pathCount - 1,tmpPath.ToArray());
                            break;
                        }
                    }

                    if( !replacedWithParent )
                    {
                        mainColliders.Add(collider);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when every point of innerPoly lies inside outerPoly's path 0 by IsPointInPolygon. False
    /// when either collider is null.
    /// </summary>
    private bool PolygonInside(PolygonCollider2D innerPoly , PolygonCollider2D outerPoly)
    {
        bool innerPolyInsideOuterPoly = false;
        if ( outerPoly != null && innerPoly != null )
        {
            innerPolyInsideOuterPoly = true;
            foreach (var innerRockPoint in innerPoly.points)
            {
                if( !IsPointInPolygon( innerRockPoint , outerPoly.GetPath(0) ) )
                {
                    innerPolyInsideOuterPoly = false;
                    break;
                }   
            }
        }
        return innerPolyInsideOuterPoly;
    }

    /// <summary>
    /// Bounding-box rejection followed by even-odd ray casting along +x. Points exactly on an edge
    /// can go either way. An empty array throws on polygon[0].
    /// </summary>
    public bool IsPointInPolygon( Vector2 p , Vector2[] polygon)
    {
        float minX = polygon[0].x;
        float maxX = polygon[0].x;
        float minY = polygon[0].y;
        float maxY = polygon[0].y;
        for (int i = 1; i < polygon.Length; i++)
        {
            aux = polygon[i];
            minX = Mathf.Min(aux.x, minX);
            maxX = Mathf.Max(aux.x, maxX);
            minY = Mathf.Min(aux.y, minY);
            maxY = Mathf.Max(aux.y, maxY);
        }

        if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY)
        {
            return false;
        }

        bool inside = false;
        // Square (0,0),(2,0),(2,2),(0,2) with p = (1,1): the edge at x = 2 crosses y = 1 with 1 <
        // 2, so the flag flips once; the edge at x = 0 fails 1 < 0. The result is inside.
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
                 p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }

        return inside;
    }

    /// <summary>
    /// Rotates a corner offset a quarter turn counter-clockwise: (+,-) to (+,+) to (-,+) to (-,-)
    /// and back. Mathf.Sign(0) is 1, but the offsets here are never zero.
    /// </summary>
    private Vector2 GetNextVertex(Vector2 lastVertex)
    {
        if (Mathf.Sign(lastVertex.x) == 1 && Mathf.Sign(lastVertex.y) == -1)
        {
            return new Vector2(lastVertex.x , -lastVertex.y);
        }
        else if (Mathf.Sign(lastVertex.x) == 1 && Mathf.Sign(lastVertex.y) == 1)
        {
            return new Vector2(-lastVertex.x,lastVertex.y);
        }
        else if (Mathf.Sign(lastVertex.x) == -1 && Mathf.Sign(lastVertex.y) == 1)
        {
            return new Vector2(lastVertex.x,-lastVertex.y);
        }
        return new Vector2(-lastVertex.x, lastVertex.y);
    }

    /// <summary>
    /// Returns (-1, 0) for any of the four ±1 mirror scales and (tileSize, tileSize) for any other
    /// scale.
    /// </summary>
    private Vector2 GetNextMove( SpriteTransform sprite)
    {
        float tileSize = Constants.GetFloat("tileSize");
        Vector2 tmpVertex = new Vector2(tileSize,tileSize);
        if (sprite.scale == new Vector3(1,1,1))
        {
            tmpVertex = new Vector2(-1,0);
        }
        if (sprite.scale == new Vector3(-1,1,1))
        {
            tmpVertex = new Vector2(-1,0);
        }
        if (sprite.scale == new Vector3(1,-1,1))
        {
            tmpVertex = new Vector2(-1,0);
        }
        if (sprite.scale == new Vector3(-1,-1,1))
        {
            tmpVertex = new Vector2(-1,0);
        }

        return tmpVertex;
    }

    /// <summary>
    /// Finds rectangles of at least 3 by 3 cells whose values are none of the listed obstacle kinds
    /// and adds them, in local units, to middleDetailZones. Tiles inside an accepted rectangle are
    /// not reused, and the scan goes row by row, so earlier rows claim space first.
    /// </summary>
    private void CreateMiddleDetailZones()
    {
        currentRoom.roomInfo.detailGenerationInfo.middleDetailZones.Clear();
        Dictionary<KeyValuePair<int,int>, bool> usedTiles = new Dictionary<KeyValuePair<int, int>,bool>();
        List<int> canSpawnObstacles = new List<int>() {
            (int)DungeonLevelBlueprint.Object.EMPTY,
            (int)DungeonLevelBlueprint.Object.PIT,
            (int)DungeonLevelBlueprint.Object.HOLE,
            (int)DungeonLevelBlueprint.Object.ROCK,
            (int)DungeonLevelBlueprint.Object.TELSA_GENERATOR,
            (int)DungeonLevelBlueprint.Object.RUPTURE,
            (int)DungeonLevelBlueprint.Object.FALLING_FLOOR,
            (int)DungeonLevelBlueprint.Object.SLIME,
            (int)DungeonLevelBlueprint.Object.PIT_THIN,
            (int)DungeonLevelBlueprint.Object.BLOCKED
        };
        for (int j = 0; j < currentRoom.gridSlicesY; j++)
        {
            for (int i = 0; i < currentRoom.gridSlicesX; i++)
            {
                // A rectangle may start only on a cell whose value is outside the list and which
                // no earlier zone has claimed.
                if (!CheckGridTrue(i,j,canSpawnObstacles) && !usedTiles.ContainsKey(new KeyValuePair<int, int>(i , j )))
                {
                    int width = 0;
                    int height = 0;
                    bool horizontalBranching = false;
                    bool verticalBranching = false;
                    // Growth alternates: height goes up by one when the next column to the right
                    // passes, and width when the next row at j+1 passes. Each side stops for good
                    // once it fails, and the loop ends when both have stopped.
                    while (!horizontalBranching || !verticalBranching)
                    {
                        if( !horizontalBranching && CheckMiddleDetailHorizontalIncrease(i,j,width,height,usedTiles))
                        {
                            height++;
                        }else {
                            horizontalBranching = true;
                        }

                        if( !verticalBranching && CheckMiddleDetailVerticalIncrease(i,j ,width,height,usedTiles))
                        {
                            width++;
                        }else{
                            verticalBranching = true;
                        }
                    }
                    // The size test needs at least 2 added columns and 2 added rows, so 3 by 3
                    // cells. Example with tileSize 24, i=4, j=2, height=3, width=2: Rect(-144,
                    // -84, 96, 72).
                    if (height >= 2 && width >= 2)
                    {
                        var tileSize = Constants.GetFloat("tileSize");
                        currentRoom.roomInfo.detailGenerationInfo.middleDetailZones.Add(new Rect((i - gridSlicesX*0.5f)*tileSize, (j - gridSlicesY*0.5f)*tileSize, (height+1)*tileSize, (width+1)*tileSize));
                        for (int k = 0; k <= height; k++)
                        {
                            for(int t = 0; t <= width; t++)
                            {
                                // k spans columns and t spans rows, matching how height and width
                                // grew. A rejected rectangle claims nothing, so its cells can
                                // still start or join later zones.
                                usedTiles[new KeyValuePair<int,int>(k+i,t+j)] = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tests the column just past the rectangle's current extent. Every cell in it must be in
    /// range, outside the obstacle list and unclaimed. The caller passes its width into the
    /// parameter named height and its height into width.
    /// </summary>
    private bool CheckMiddleDetailHorizontalIncrease(int i,int j, int height, int width,Dictionary<KeyValuePair<int,int>, bool> usedTiles)
    {
        List<int> canSpawnObstacles = new List<int>() {
            (int)DungeonLevelBlueprint.Object.EMPTY,
            (int)DungeonLevelBlueprint.Object.PIT,
            (int)DungeonLevelBlueprint.Object.HOLE,
            (int)DungeonLevelBlueprint.Object.ROCK,
            (int)DungeonLevelBlueprint.Object.TELSA_GENERATOR,
            (int)DungeonLevelBlueprint.Object.RUPTURE,
            (int)DungeonLevelBlueprint.Object.FALLING_FLOOR,
            (int)DungeonLevelBlueprint.Object.SLIME,
            (int)DungeonLevelBlueprint.Object.PIT_THIN,
            (int)DungeonLevelBlueprint.Object.BLOCKED
        };

        for (int k = 0; k <= height; k++)
        {
            if ( !CheckGrid(i + width + 1,j + k) || CheckGridTrue(i + width + 1, j + k,canSpawnObstacles) ||
             usedTiles.ContainsKey(new  KeyValuePair<int,int>(i + width + 1, j + k))
            )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Tests the row just past the current extent in j in the same way. The argument swap at the
    /// call is the same as for the horizontal check.
    /// </summary>
    private bool CheckMiddleDetailVerticalIncrease(int i, int j, int height, int width, Dictionary<KeyValuePair<int, int>, bool> usedTiles)
    {
        List<int> canSpawnObstacles = new List<int>() {
            (int)DungeonLevelBlueprint.Object.EMPTY,
            (int)DungeonLevelBlueprint.Object.PIT,
            (int)DungeonLevelBlueprint.Object.HOLE,
            (int)DungeonLevelBlueprint.Object.ROCK,
            (int)DungeonLevelBlueprint.Object.TELSA_GENERATOR,
            (int)DungeonLevelBlueprint.Object.RUPTURE,
            (int)DungeonLevelBlueprint.Object.FALLING_FLOOR,
            (int)DungeonLevelBlueprint.Object.SLIME,
            (int)DungeonLevelBlueprint.Object.PIT_THIN,
            (int)DungeonLevelBlueprint.Object.BLOCKED
        };
        for (int k = 0; k <= width; k++)
        {
            if (!CheckGrid(i + k, j + height + 1) || CheckGridTrue(i + k, j + height + 1, canSpawnObstacles) ||
             usedTiles.ContainsKey(new KeyValuePair<int, int>(i + k,j + height +1))
            )
            {
                return false;
            }
        }
        return true;
    }
}
