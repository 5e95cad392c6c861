/*
 * Builds a UI minimap of the generated dungeon and keeps it in step with play. LoadDungeonGraphics
 * clears old graphics and then, for each room, creates a hidden room image and a child icon image.
 * The room image is either a texture drawn at runtime with door sprites or the boss sprite. Each
 * pair is wrapped in a MinimapRoom and stored in minimapGraphics, keyed by its DungeonRoom.
 * OnRoomEntered, OnRoomExit and Reveal later show, tint and re-icon these entries, play
 * corrupted-room particles near the current room, and raise OnMapChanged. Awake must run before
 * Enable, because Enable uses the content object that Awake caches.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MinimapPanel : Panel
{
    public delegate void MinimapEvent();

    public MinimapEvent OnMapChanged;

    [Header("General Parameters")]
    public int roomWidth;
    public int roomHeight;
    public ScrollRect rect;
    public RectTransform contentBackground;
    public RectTransform contentTopLayer;

    public Color currentRoomColor;
    public Color defaultRoomColor;

    public Dictionary<DungeonRoom, MinimapRoom> minimapGraphics;
    public MinimapRoom bossMinimapGraphic;

    /// <summary>
    /// The room last entered. It holds the current-room highlight and is the centre used for
    /// corrupted-effect distances.
    /// </summary>
    private MinimapRoom lastRoom;

    [Header("Room Image resources")]
    public Sprite roomIcon;
    public Sprite BossRoomIcon;

    public Sprite roomDoorClosedRight;
    public Sprite roomDoorOpenedRight;
    public Sprite roomDoorExitRight;
    public Sprite roomDoorEntranceRight;

    public Sprite roomDoorClosedLeft;
    public Sprite roomDoorOpenedLeft;
    public Sprite roomDoorExitLeft;
    public Sprite roomDoorEntranceLeft;

    public Sprite roomDoorClosedDown;
    public Sprite roomDoorOpenedDown;
    public Sprite roomDoorExitDown;
    public Sprite roomDoorEntranceDown;

    public Sprite roomDoorClosedUp;
    public Sprite roomDoorOpenedUp;
    public Sprite roomDoorExitUp;
    public Sprite roomDoorEntranceUp;

    public GameObject corruptedRoomEffect;
    public CanvasGroup minimapDetailLabel;

    [Header("Icons Image resources")]

    public Sprite WillIcon;
    public Sprite PortalIcon;
    public Sprite ChestMagicIcon;
    public Sprite ChestGoldIcon;
    public Sprite ChestIronIcon;
    public Sprite ChestWoodenIcon;
    public Sprite EnemiesIcon;
    public Sprite HealingIcon;
    public Sprite SecretIcon;
    public Sprite BossIcon;
    public Sprite NoneIcon;

    /// <summary>
    /// Grid size in rooms as passed to LoadDungeonGraphics, returned unchanged by GetSize.
    /// </summary>
    private Vector2 size;

    /// <summary>
    /// Gathers every corrupted-room particle system created during a load; replaced with a new list
    /// on each load.
    /// </summary>
    private List<ParticleSystem> mapParticles;

    private GameObject _minimapContent;

    public void LoadDungeonGraphics(Vector2 _size, List<DungeonRoom> generatedRooms)
    {
        size = _size;

        // The content is sized to the whole grid. For example, a 10x8 grid with 32x24 cells gives
        // 320x192.
        contentBackground.sizeDelta = new Vector2(_size.x * roomWidth, _size.y * roomHeight);
        contentBackground.anchoredPosition = Vector2.zero;

        mapParticles = new List<ParticleSystem>();

        // Destroys the previous dungeon's room objects, or creates the dictionary on first use,
        // before rooms are added to it below.
        ClearGraphics();

        for (int i = 0; i < generatedRooms.Count; ++i)
        {
            DungeonRoom targetRoom = generatedRooms[i];
            // Minimap master room
            Vector2 position = new Vector2(targetRoom.x * roomWidth, targetRoom.y * roomHeight);

            GameObject roomGO = new GameObject("Room_(" + targetRoom.x + "," + targetRoom.y + ")_" + targetRoom.name, typeof(RectTransform));
            Image roomImage = roomGO.AddComponent<Image>();
            
            if(targetRoom is DungeonBossRoom)
            {
                roomImage.sprite = BossRoomIcon; 
            }
            else
            {
                roomImage.sprite = GetRoomSprite(targetRoom);
            }
            
            roomGO.transform.SetParent(contentBackground.transform);

            
            // Positions are measured from the content's centre. With a content width of 320 and a
            // roomWidth of 32, room x=2 lands at -160 + 64 = -96.
            roomImage.rectTransform.anchoredPosition = -(contentBackground.sizeDelta * 0.5f) + position;
            // SetParent keeps the world transform by default, so the scale is reset to one after
            // parenting.
            roomImage.rectTransform.localScale = Vector2.one;

            roomImage.SetNativeSize();
            roomImage.color = defaultRoomColor;

            // Icon image for the room
            GameObject iconGO = new GameObject("Room_(" + targetRoom.x + "," + targetRoom.y + ")_" + targetRoom.name, typeof(RectTransform));
            Image iconImage = iconGO.AddComponent<Image>();
            iconImage.transform.SetParent(roomGO.transform);

            List<Sprite> sprites = GetRoomIconSprites(targetRoom);

            // The icon shows only the first, highest-priority sprite. It is left null when the
            // room has nothing to mark.
            iconImage.sprite = (sprites.Count > 0) ? sprites[0] : null;

            iconImage.rectTransform.anchoredPosition = Vector2.zero;
            iconImage.rectTransform.localScale = Vector2.one;
            iconImage.SetNativeSize();

            MinimapRoom minimapRoom = new MinimapRoom(generatedRooms[i], roomImage.rectTransform.localPosition, roomImage, iconImage);
            minimapRoom.x = targetRoom.x;
            minimapRoom.y = targetRoom.y;

            // A room whose culture differs from the dungeon's gets a corrupted particle effect,
            // but only when a prefab is assigned. The effect starts stopped and is played later by
            // the visit and proximity logic.
            if(targetRoom.roomInfo.culture != DungeonManager.Instance.culture)
            {
                if(corruptedRoomEffect != null)
                {
                    GameObject corruptedRoomGameObject = Instantiate(corruptedRoomEffect, roomGO.transform.position, Quaternion.identity);
                    corruptedRoomGameObject.transform.SetParent(roomGO.transform);
                    ParticleSystem particle = corruptedRoomGameObject.transform.GetComponentInChildren<ParticleSystem>();
                    particle.Stop();
                    mapParticles.Add(particle);
                    
                    minimapRoom.isCorrupted = true;
                    minimapRoom.corruptedEffect = particle;
                }
            }

            // Every room starts hidden until it is entered or revealed.
            minimapRoom.DisableGraphics();
            // Indexer assignment, so a room listed twice overwrites its earlier entry and does not
            // throw.
            minimapGraphics[generatedRooms[i]] = minimapRoom;
        }

    }

    public void UpdateRoom(DungeonRoom room)
    {
        if (minimapGraphics.ContainsKey(room))
        {
            MinimapRoom iconTarget = minimapGraphics[room];
            // The iconsSprites setter also updates and shows or hides the icon image.
            iconTarget.iconsSprites = GetRoomIconSprites(iconTarget.room);

            if (OnMapChanged != null) OnMapChanged();
        }
    }

    public void OnRoomEntered(DungeonRoom room)
    {
        // Guards against rooms being entered before any dungeon graphics are loaded.
        bool check = minimapGraphics != null;
        check = check && minimapGraphics.ContainsKey(room);

        if (check)
        {
            if(lastRoom != null)
            {
                if (lastRoom.iconImage != null)
                {
                    // Recomputed so that the player icon, which goes only to the current room,
                    // leaves the previous room.
                    lastRoom.iconsSprites = GetRoomIconSprites(lastRoom.room);

                    // The sprite stays null only if this room never had an icon, because the
                    // setter keeps the old sprite when the list is empty. Such a room is marked
                    // not enabled, so the next entry calls EnableGraphics again.
                    if (lastRoom.iconImage.sprite == null)
                    {
                        lastRoom.iconImage.enabled = false;
                        lastRoom.isEnabled = false;
                    }
                }
            }

            MinimapRoom target = minimapGraphics[room];

            if (!target.isEnabled)
            {
                target.EnableGraphics();
            }

            if (target.isCorrupted)
            {
                target.corruptedEffect.Play();
            }

            target.iconsSprites = GetRoomIconSprites(target.room);
            
            // The entered room is tinted and becomes lastRoom. OnRoomExit restores the default
            // colour.
            target.roomImage.color = currentRoomColor;
            lastRoom = target;

            // Re-evaluates every corrupted effect against the new current room.
            UpdateCorruptedEffects();
        }

        // Raised even when the room is not on the map.
        if (OnMapChanged != null) OnMapChanged();
    }

    private void UpdateCorruptedEffects()
    {
        
        if (minimapGraphics != null)
        {
            foreach(MinimapRoom mapGraphic in minimapGraphics.Values)
            {
                if(mapGraphic != null && mapGraphic.isCorrupted && mapGraphic.isEnabled)
                {
                    // Right now in room or adjacent room
                    if (lastRoom != null
                        && Mathf.Max(Mathf.Abs(mapGraphic.room.x - lastRoom.room.x), Mathf.Abs(mapGraphic.room.y - lastRoom.room.y)) <= 1
                        && mapGraphic.corruptedEffect != null)
                    {
                        mapGraphic.corruptedEffect.Play();
                    }
                    else
                    {
                        mapGraphic.corruptedEffect.Stop();
                    }

                }
            }
        }
    }

    public void OnRoomExit(DungeonRoom room)
    {
        if (room != null && minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            MinimapRoom target = minimapGraphics[room];
            target.roomImage.color = defaultRoomColor;
        }
    }

    public void Center(DungeonRoom room)
    {
        if (minimapGraphics != null && minimapGraphics.ContainsKey(room))
        {
            Vector2 roomPosition = new Vector2(room.x * roomWidth, room.y * roomHeight);
            // Moves the content by the negative of the room's anchored position, tweened over one
            // second with OutCirc. For room x=2, roomWidth 32 and width 320: 160 - 64 = +96,
            // against the room's -96.
            contentBackground.DOLocalMove(contentBackground.sizeDelta * 0.5f - roomPosition, 1f, false).SetEase(Ease.OutCirc);
        }
    }

    public void ClearGraphics()
    {
        if (minimapGraphics != null)
        {
            foreach (MinimapRoom room in minimapGraphics.Values)
            {
                // Object.Destroy takes effect at the end of the frame, but the dictionary is
                // emptied at once.
                room.Destroy();
            }
            minimapGraphics.Clear();
        }
        else
        {
            minimapGraphics = new Dictionary<DungeonRoom, MinimapRoom>();
        }
    }

    public Vector2 GetSize()
    {
        return size;
    }

    /// <summary>
    /// Draws a roomWidth x roomHeight texture: transparent, with roomIcon centred and a door sprite
    /// on each side. Each door shows whether that side has a neighbour, is closed, or is the
    /// dungeon's entrance or exit.
    /// </summary>
    private Sprite GetRoomSprite(DungeonRoom room)
    {
        // Create a new room background with the specified sizes
        Texture2D texture = new Texture2D(roomWidth, roomHeight);
        // Pixels are in rows starting from the bottom, so pixel (x, y) sits at index x + y *
        // roomWidth.
        Color32[] colors = texture.GetPixels32();

        // Start all transparent.
        for (int i = 0; i < colors.Length; ++i)
        {
            colors[i] = new Color32(0, 0, 0, 0);
        }

        // Apply room background image.

        int offsetX = (roomWidth - roomIcon.texture.width) / 2;
        // Centres roomIcon. With a roomWidth of 32 and an icon 24 wide, offsetX = 4, so the icon
        // fills columns 4 to 27.
        int offsetY = (roomHeight - roomIcon.texture.height) / 2;

        int height;
        int x, y;

        for (height = 0; height < roomIcon.texture.height; ++height)
        {
            
            y = (height + offsetY) * roomWidth;
            for (int width = 0; width < roomIcon.texture.width; ++width)
            {
                colors[width + offsetX + y] = roomIcon.texture.GetPixel(width, height);
            }
        }

        // Room doors.
        // Left.
        Sprite currentRoomSprite;

        if (room.GetWestRoom() == null)
        {
            // specialRoomIndex 2 marks the left side for the entrance or exit. isInit picks the
            // entrance sprite over the exit sprite.
            if(room.specialRoomIndex == 2)
            {
                if (room.isInit)
                {
                    currentRoomSprite = roomDoorEntranceLeft;
                }
                else
                {
                    currentRoomSprite = roomDoorExitLeft;
                }
            }
            else
            {
                currentRoomSprite = roomDoorClosedLeft;
            }
            
        }
        else
        {
            currentRoomSprite = roomDoorOpenedLeft;
        }

        // The door ends on the icon's first column. In the example, a door 3 wide gives max(5 - 3,
        // 0) = 2, covering columns 2 to 4. The result is clamped at 0 for wide doors.
        x = Mathf.Max((offsetX + 1) - currentRoomSprite.texture.width, 0);
        y = (roomHeight / 2) - (currentRoomSprite.texture.height / 2);

        FillWithImage(ref colors, x, y, currentRoomSprite);

        // Right.

        if (room.GetEastRoom() == null)
        {
            if (room.specialRoomIndex == 3)
            {
                if (room.isInit)
                {
                    currentRoomSprite = roomDoorEntranceRight;
                }
                else
                {
                    currentRoomSprite = roomDoorExitRight;
                }

                // Entrance and exit doors start one column further in than closed or opened doors.
                // In the example they start at column 26, not 27.
                x = roomWidth - (offsetX + 2);
            }
            else
            {
                currentRoomSprite = roomDoorClosedRight;

                x = roomWidth - (offsetX + 1);
            }
        }
        else
        {
            currentRoomSprite = roomDoorOpenedRight;

            x = roomWidth - (offsetX + 1);
        }

        // Side doors are centred vertically, and top and bottom doors horizontally.
        y = (roomHeight / 2) - (currentRoomSprite.texture.height / 2);

        FillWithImage(ref colors, x, y, currentRoomSprite);

        // Top.
        if (room.GetNorthRoom() == null)
        {
            // specialRoomIndex 0 marks the top side, 1 the bottom and 3 the right, matching the
            // checks in the other branches.
            if (room.specialRoomIndex == 0)
            {
                if (room.isInit)
                {
                    currentRoomSprite = roomDoorEntranceUp;
                }
                else
                {
                    currentRoomSprite = roomDoorExitUp;
                }

                y = roomHeight - (offsetY + 2);
            }
            else
            {
                currentRoomSprite = roomDoorClosedUp;

                y = roomHeight - (offsetY + 1);
            }
            
        }
        else
        {
            currentRoomSprite = roomDoorOpenedUp;

            y = roomHeight - (offsetY + 1);
        }

        x = (roomWidth / 2) - (currentRoomSprite.texture.width / 2);

        FillWithImage(ref colors, x, y, currentRoomSprite);

        // Bottom.
        if (room.GetSouthRoom() == null)
        {
            if (room.specialRoomIndex == 1)
            {
                if (room.isInit)
                {
                    currentRoomSprite = roomDoorEntranceDown;
                }
                else
                {
                    currentRoomSprite = roomDoorExitDown;
                }
            }
            else
            {
                currentRoomSprite = roomDoorClosedDown;
            }
            
        }
        else
        {
            currentRoomSprite = roomDoorOpenedDown;
        }

        x = (roomWidth / 2) - (currentRoomSprite.texture.width / 2);
        // Mirrors the left-door rule along the vertical axis, clamped so the row is never
        // negative.
        y = Mathf.Max((offsetY + 1) - currentRoomSprite.texture.height, 0);

        FillWithImage(ref colors, x, y, currentRoomSprite);

        // Create sprite.
        texture.SetPixels32(colors);
        // Point filtering keeps the pixel-art edges sharp when the sprite is scaled.
        texture.filterMode = FilterMode.Point;
        texture.Apply();

        // One pixel per unit with a centred pivot, so SetNativeSize and the centre-based positions
        // above line up with the grid cells.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, roomWidth, roomHeight), new Vector2(0.5f, 0.5f), 1.0f);

        return sprite;
    }

    /// <summary>
    /// Shows every loaded room, then applies the same proximity rule. Corrupted effects more than
    /// one step from lastRoom are stopped again straight after being played.
    /// </summary>
    internal void Reveal()
    {
        foreach (DungeonRoom room in DungeonManager.Instance.dungeonRooms)
        {
            if (minimapGraphics.ContainsKey(room))
            {
                MinimapRoom target = minimapGraphics[room];
                

                if (!target.isEnabled)
                {
                    target.EnableGraphics();
                }

                if (target.isCorrupted)
                {
                    target.corruptedEffect.Play();
                }

                target.iconsSprites = GetRoomIconSprites(target.room);

                UpdateCorruptedEffects();
            }
        }

        if (OnMapChanged != null) OnMapChanged();
    }

    /// <summary>
    /// Copies every pixel of the sprite's texture with its bottom-left corner at (x, y) in the flat
    /// colors array.
    /// </summary>
    private void FillWithImage(ref Color32[] colors, int x, int y, Sprite image)
    {
        // Skip pixels that fall past the end of the map image.

        int real;

        for (int height = 0; height < image.texture.height; ++height)
        {
            
            // Start index of the destination row, using the same x + y * roomWidth layout as the
            // room texture.
            real = (height + y) * roomWidth;

            for (int width = 0; width < image.texture.width; ++width)
            {
                if(width + x + real < colors.Length)
                {
                    colors[width + x + real] = image.texture.GetPixel(width, height);
                }
                
            }
        }
    }

    /// <summary>
    /// The order of the list is the icon priority, since only the first sprite is displayed. It
    /// runs from the player marker, portal, boss, healing and visited secret, through the chests
    /// from magic to wooden, to enemies still alive.
    /// </summary>
    private List<Sprite> GetRoomIconSprites(DungeonRoom room)
    {
        List<Sprite> sprites = new List<Sprite>();

        DungeonManager manager = DungeonManager.Instance;

        if (manager.currentDungeonRoom == room)
        {
            // Place jumping will icon.
            sprites.Add(WillIcon);
        }

        if (room.portal != null)
        {
            sprites.Add(PortalIcon);
        }

        if(room is DungeonBossRoom)
        {
            sprites.Add(BossIcon);
        }

        if(manager.healingDungeonRoom == room)
        {
            sprites.Add(HealingIcon);
        }

        if (room.secretRoom != null && room.secretRoom.hasBeenVisited)
        {
            sprites.Add(SecretIcon);
        }

        bool isMagicChest = false;
        bool isGoldChest = false;
        bool isIronChest = false;
        bool isWoodenChest = false;

        // Chest types are only flagged, so several chests of one type add a single icon. Entries
        // that test false, such as destroyed objects, are skipped.
        for(int i = 0; i < room.roomChests.Count; ++i)
        {
            if (room.roomChests[i])
            {
                Chest chest = room.roomChests[i].GetComponent<Chest>();

                switch (chest.type)
                {
                    case Chest.chestType.PURPLE:
                        isMagicChest = true;
                        break;
                    case Chest.chestType.GOLD:
                        isGoldChest = true;
                        break;
                    case Chest.chestType.IRON:
                        isIronChest = true;
                        break;
                    case Chest.chestType.WOOD:
                        isWoodenChest = true;
                        break;
                }
            }
        }

        if (isMagicChest)
        {
            // Place magic-chest icon.
            sprites.Add(ChestMagicIcon);
        }

        if (isGoldChest)
        {
            // Place gold-chest icon.
            sprites.Add(ChestGoldIcon);
        }

        if (isIronChest)
        {
            // Place iron-chest icon.
            sprites.Add(ChestIronIcon);
        }

        if (isWoodenChest)
        {
            // Place wooden-chest icon.
            sprites.Add(ChestWoodenIcon);
        }

        if (!room.AreAllEnemiesDefeated())
        {
            // Place enemies icon.
            sprites.Add(EnemiesIcon);
        }

        return sprites;
    }

    public override void Enable()
    {
        base.Enable();

        // The content root is shown only while the panel is enabled.
        _minimapContent.SetActive(true);

        // The current room may have changed while hidden, so the corrupted effects are
        // re-evaluated.
        UpdateCorruptedEffects();
    }

    public override void Disable()
    {
        base.Disable();

        if (_minimapContent)
        {
            _minimapContent.SetActive(false);
        }
    }

    private void Awake()
    {
        // Caches the first child as the minimap content root and hides it until Enable is called.
        _minimapContent = transform.GetChild(0).gameObject;
        _minimapContent.SetActive(false);
    }
}

/// <summary>
/// Holds one room's minimap images and state. isEnabled records whether the room has been shown,
/// even for secret rooms whose images stay hidden.
/// </summary>
public class MinimapRoom
{
    public bool isEnabled;
    public DungeonRoom room;
    public Vector2 mapPosition;

    public Image roomImage;
    public Image iconImage;

    internal int x, y;

    private List<Sprite> _iconsSprites = new List<Sprite>();

    public bool isCorrupted;
    public ParticleSystem corruptedEffect;

    public MinimapRoom(DungeonRoom _room, Vector2 _mapPosition, Image _roomImage, Image _iconImage)
    {
        room = _room;
        mapPosition = _mapPosition;

        roomImage = _roomImage;
        iconImage = _iconImage;

        isEnabled = false;

        isCorrupted = false;
    }

    public List<Sprite> iconsSprites
    {
        get
        {
            return _iconsSprites;
        }
        set
        {
            _iconsSprites = value;

            // An empty list only hides the icon and keeps the previous sprite on the image.
            if(_iconsSprites.Count > 0)
            {
                iconImage.sprite = _iconsSprites[0];
                iconImage.enabled = true;
                iconImage.SetNativeSize();
            }
            else
            {
                iconImage.enabled = false;
            }
        }
    }

    public void EnableGraphics()
    {
        // Secret rooms are marked enabled without showing their images.
        if (!room.isSecret)
        {
            if (roomImage != null)
            {
                roomImage.enabled = true;
            }

            if (iconImage != null)
            {
                iconImage.enabled = true;
            }
        }

        isEnabled = true;
    }

    public void DisableGraphics()
    {
        if (roomImage != null)
        {
            roomImage.enabled = false;
        }

        if (iconImage != null)
        {
            iconImage.enabled = false;
        }

        isEnabled = false;
    }

    /// <summary>
    /// Destroys the room and icon GameObjects. The icon and any corrupted effect are children of
    /// the room object, so they are destroyed with it.
    /// </summary>
    public void Destroy()
    {
        if (roomImage != null)
        {
            Object.Destroy(roomImage.gameObject);
        }

        if (iconImage != null)
        {
            Object.Destroy(iconImage.gameObject);
        }
    }
}
