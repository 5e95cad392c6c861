// The start's builder of the "Dungeon" scene and the dungeon's assets: the room generator and the room database
// (ScriptableObjects the code loads by name), the room, door and portal prefabs the floor generator instantiates,
// and the enemies the rooms spawn. Room layouts come from Resources "rooms", enemy stats from "EnemyStats".
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        public const string DungeonRoomPrefab = "DungeonGeneration/DungeonRoom";

        // A room's floor: 20 x 11 tiles of 24 units (the constants tileSize, roomTileCountX/Y).
        const int RoomFloorWidth = 480, RoomFloorHeight = 264, RoomTileSize = 24;

        // The enemies of each culture's folder (the folder names of EnemiesPrefabRegister).
        static readonly string[] EnemyFolders = { "Golem", "Forest", "Desert", "Tesla" };
        static readonly EnemyBehaviour.CommonEnemyCulture[] EnemyCultures =
        {
            EnemyBehaviour.CommonEnemyCulture.Golem, EnemyBehaviour.CommonEnemyCulture.Forest,
            EnemyBehaviour.CommonEnemyCulture.Desert, EnemyBehaviour.CommonEnemyCulture.Tech
        };

        static partial void RegisterDungeon()
        {
            SceneManager.RegisterBuilder(GameManager.DungeonScene, BuildDungeon);

            Prefab.Make(DungeonRoomPrefab, BuildDungeonRoom);
            Prefab.Make(DungeonGenerator.EntranceDoorPath, door =>
            {
                DungeonLastLevelDoor entrance = door.AddComponent<DungeonLastLevelDoor>();
                entrance.doorAnimator = door.AddComponent<Animator>();
            });
            Prefab.Make(DungeonGenerator.ExitDoorPath, door =>
            {
                door.AddComponent<BoxCollider2D>();
                NextLevelDoor exit = door.AddComponent<NextLevelDoor>();
                exit.doorAnimator = door.AddComponent<Animator>();
            });
            Prefab.Make("Dungeon/EmblemPortal", portal =>
            {
                portal.AddComponent<Animator>();
                portal.AddComponent<EmblemPortal>();
                GameObject trigger = DungeonPart(portal, "ActionTrigger", Vector3.zero, typeof(BoxCollider2D));
                trigger.GetComponent<BoxCollider2D>().isTrigger = true;
                trigger.AddComponent<ActionTrigger>().actionableHolder = portal;
            });

            Prefab.Make("Enemies/HealthBar", BuildEnemyHealthBar);
            for (int i = 0; i < EnemyFolders.Length; i++)
            {
                EnemyBehaviour.CommonEnemyCulture culture = EnemyCultures[i];
                Prefab.Make("Enemies/" + EnemyFolders[i] + "/" + culture + "Slime", enemy =>
                {
                    DungeonPart(enemy, "WillAbsorbedPoint", Vector3.zero);
                    BuildEnemy(enemy).AddComponent<Slime2_0Behaviour>().slimeCulture = culture;
                });
                Prefab.Make("Enemies/" + EnemyFolders[i] + "/" + culture + "Tangle", enemy =>
                {
                    BuildEnemy(enemy).AddComponent<TangleBehaviour>().tangleCulture = culture;
                });
                // The rocks that a layout's rock tiles become (DungeonRoomGenerator: "<Culture>Rock").
                string rock = culture + "Rock";
                Prefab.Make("DungeonGeneration/Obstacles/Common/" + rock, obstacle =>
                {
                    obstacle.tag = "Rock";
                    obstacle.AddComponent<BoxCollider2D>().size = Vector2.one * RoomTileSize;
                    obstacle.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("DungeonGeneration/" + rock);
                });
            }

            // The Golem dungeon's last floor ends in the Golem King's room.
            Prefab.Make("DungeonGeneration/BossKey", key =>
            {
                key.AddComponent<SpriteRenderer>();
                DungeonPart(key, "Trail", Vector3.zero, typeof(TrailRenderer));
            });
            GameObject kingRock = Prefab.Make("DungeonGeneration/BossRooms/GolemKingRock", BuildGolemKingRock);
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Golem, room => BuildGolemBossRoom(room, kingRock));

            DungeonRoomGenerator generator = ScriptableObject.CreateInstance<DungeonRoomGenerator>();
            FillArt(generator);
            Resources.RegisterAsset("DungeonRoomGenerator", generator);

            // The special rooms (first, healing, test...) are the database asset's own fields, kept in the same
            // file as the rooms, which the generator reads through LoadFromJSON.
            DungeonRoomDatabase database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>(database.filename).text, database);
            database.dungeonRoomPrefab = Resources.Load<GameObject>(DungeonRoomPrefab);
            Resources.RegisterAsset(DungeonGenerator.DatabasePath, database);
        }

        // The dungeon's panels among the managers' GUI; BuildManagers calls it.
        static partial void AddManagersDungeon();

        /// <summary>
        /// The dungeon's panels in the GUI, which live with the managers: the loading screen of the trips between
        /// the town and the dungeon (GUIManager.dungeonLoadingPanel) and the scroll that names a floor on arrival.
        /// </summary>
        static partial void AddManagersDungeon()
        {
            GUIManager gui = Object.FindObjectOfType<GUIManager>();
            if (!gui)
                return;

            GameObject loadingObject = DungeonPart(gui.gameObject, "DungeonLoadingPanel", Vector3.zero, typeof(RectTransform));
            DungeonLoadingPanel loading = loadingObject.AddComponent<DungeonLoadingPanel>();
            DungeonPart(loadingObject, "Content", Vector3.zero, typeof(RectTransform));
            loading.animationHolder = DungeonPart(loadingObject, "Animation", Vector3.zero, typeof(RectTransform));
            loading.animationHolder.SetActive(false);
            loading.text = DungeonPart(loading.animationHolder, "Text", Vector3.zero, typeof(Text)).GetComponent<Text>();
            loading.animator = loadingObject.AddComponent<Animator>();
            gui.dungeonLoadingPanel = loading;

            GameObject scrollObject = DungeonPart(gui.gameObject, "DungeonWelcomeScroll", Vector3.zero, typeof(RectTransform));
            DungeonWelcomeScroll scroll = scrollObject.AddComponent<DungeonWelcomeScroll>();
            DungeonPart(scrollObject, "Content", Vector3.zero, typeof(RectTransform));
            scroll.appearLength = 1f;
            scroll.idleLength = 2f;
            scroll.imageFade = DungeonPart(scrollObject, "Fade", Vector3.zero, typeof(Image)).GetComponent<Image>();
            scroll.imageScroll = DungeonPart(scrollObject, "Scroll", Vector3.zero, typeof(Image)).GetComponent<Image>();
            scroll.imagePointLeft = DungeonPart(scrollObject, "PointLeft", Vector3.zero, typeof(Image)).GetComponent<Image>();
            scroll.imagePointRight = DungeonPart(scrollObject, "PointRight", Vector3.zero, typeof(Image)).GetComponent<Image>();
            scroll.textDungeon = DungeonPart(scrollObject, "Dungeon", Vector3.zero, typeof(Text)).GetComponent<Text>();
            scroll.textFloor = DungeonPart(scrollObject, "Floor", Vector3.zero, typeof(Text)).GetComponent<Text>();
            scroll.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            scroll.reverseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            foreach (FieldInfo field in typeof(DungeonWelcomeScroll).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(List<Sprite>))
                    field.SetValue(scroll, new List<Sprite> { Resources.Load<Sprite>("GUI/DungeonScroll/" + field.Name) });
            }
            typeof(GUIManager).GetField("dungeonWelcomeScroll", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, scroll);
        }

        /// <summary>
        /// The dungeon manager (rooms become its children) and the navigation area. The manager starts disabled:
        /// the floor generator enables it once the rooms stand, since its Start needs a room.
        /// </summary>
        static void BuildDungeon()
        {
            GameObject managerObject = new GameObject("DungeonManager");
            managerObject.SetActive(false);
            DungeonManager manager = managerObject.AddComponent<DungeonManager>();
            manager.enabled = false;
            manager.dungeonRooms = new List<DungeonRoom>();
            managerObject.SetActive(true);

            GameObject polyNav = new GameObject("PolyNav");
            polyNav.AddComponent<BoxCollider2D>().size = new Vector2(RoomFloorWidth, RoomFloorHeight);
            manager.polyNavInstance = polyNav.AddComponent<PolyNav2D>();

            AddDungeonHud();
        }

        /// <summary>
        /// The generic room: camera point (child 0), floor and walls (child 1, as DungeonRoomGenerator reads
        /// them), lights, shadows, and on each side (north, south, west, east) a door with its entry point and the
        /// wall that closes the gap when there is no door.
        /// </summary>
        static void BuildDungeonRoom(GameObject roomObject)
        {
            BuildRoomParts(roomObject, roomObject.AddComponent<DungeonRoom>(), side => DungeonPart(roomObject.transform.Find("Doors").gameObject,
                DoorSides[side] + "Door", Vector3.zero, typeof(BoxCollider2D), typeof(Animator)).AddComponent<DungeonDoor>());
        }

        static readonly string[] DoorSides = { "North", "South", "West", "East" };

        /// <summary>
        /// The parts every room has; makeDoor gives the door of a side (null for none), placed in the wall's gap.
        /// </summary>
        static void BuildRoomParts(GameObject roomObject, DungeonRoom room, System.Func<int, DungeonDoor> makeDoor)
        {
            room.roomFloorWidth = RoomFloorWidth;
            room.roomFloorHeight = RoomFloorHeight;
            room.gridSlicesX = RoomFloorWidth / RoomTileSize;
            room.gridSlicesY = RoomFloorHeight / RoomTileSize;
            room.size = new Vector2(RoomFloorWidth, RoomFloorHeight);

            room.cameraObjective = DungeonPart(roomObject, "CameraObjective", Vector3.zero).transform;
            GameObject background = DungeonPart(roomObject, "Background", Vector3.zero);
            DungeonPart(background, "Floor", Vector3.zero, typeof(SpriteRenderer));
            DungeonPart(background, "Walls", Vector3.zero, typeof(SpriteRenderer));
            room.lights = DungeonPart(roomObject, "Lights", Vector3.zero, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            room.shadows = DungeonPart(roomObject, "Shadows", Vector3.zero, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();

            GameObject doors = DungeonPart(roomObject, "Doors", Vector3.zero);
            Vector2[] outward = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
            room.roomDoors = new List<DungeonDoor>();
            room.roomDoorsBoundaries = new List<GameObject>();
            for (int side = 0; side < 4; side++)
            {
                Vector2 position = Vector2.Scale(outward[side], new Vector2(RoomFloorWidth * 0.5f + RoomTileSize * 0.5f, RoomFloorHeight * 0.5f + RoomTileSize * 0.5f));

                DungeonDoor door = makeDoor(side);
                if (door != null)
                {
                    door.transform.localPosition = position;
                    door.doorRoom = room;
                    DungeonPart(door.gameObject, "EnterPoint", -outward[side] * RoomTileSize * 2);
                }
                room.roomDoors.Add(door);

                GameObject boundary = DungeonPart(doors, DoorSides[side] + "Wall", position, typeof(BoxCollider2D));
                boundary.tag = "LevelBoundary";
                boundary.SetActive(door == null);
                room.roomDoorsBoundaries.Add(boundary);
            }
        }

        /// <summary>
        /// The Golem King's room: its only door is the south one, which opens when the king dies; the door into
        /// the room waits among its parts until the floor generator sets it in the last room's wall. The king's
        /// chest appears when he dies, with the key that flies to the hero.
        /// </summary>
        static void BuildGolemBossRoom(GameObject roomObject, GameObject kingRock)
        {
            DungeonBossRoom room = roomObject.AddComponent<DungeonBossRoom>();
            room.roomInfo = new DungeonRoomInfo { culture = ItemMaster.Culture.Golem, name = "GolemBoss", canContainChampion = false };
            room.roomInfo.enemiesSpawnPacks.Clear();
            BuildRoomParts(roomObject, room, side =>
            {
                if (side != DungeonLevelBlueprint.South)
                    return null;
                GameObject exit = DungeonPart(roomObject.transform.Find("Doors").gameObject, "SouthDoor", Vector3.zero, typeof(BoxCollider2D), typeof(Animator));
                return room.southDoor = exit.AddComponent<DungeonBossRoomExitDoor>();
            });

            GameObject enter = DungeonPart(roomObject, "BossRoomEnterDoor", Vector3.zero, typeof(BoxCollider2D), typeof(Animator));
            room.bossRoomEnterDoor = enter.AddComponent<DungeonBossRoomEnterDoor>();
            DungeonPart(enter, "EnterPoint", Vector3.up * RoomTileSize * 2);
            room.playerBossRoomDestinyPoint = DungeonPart(roomObject, "PlayerDestinyPoint", new Vector3(0f, -RoomFloorHeight * 0.5f + RoomTileSize * 2)).transform;
            room.portalDoor = DungeonPart(roomObject, "PortalDoor", new Vector3(0f, RoomFloorHeight * 0.25f)).transform;
            room.BossHolder = DungeonPart(roomObject, "BossHolder", new Vector3(0f, RoomTileSize * 3)).transform;
            room.bossKeyPrefab = Resources.Load<GameObject>("DungeonGeneration/BossKey");
            room.darkLayer = Resources.Load<Sprite>("DungeonGeneration/BossDarkLayer");
            room.rocksToChest = new List<GolemKingRockBehaviour>();

            GameObject chestObject = DungeonPart(roomObject, "BossChest", new Vector3(0f, RoomTileSize * 4), typeof(Animator), typeof(BoxCollider2D));
            DungeonPart(chestObject, "Art", Vector3.zero, typeof(SpriteRenderer));
            GameObject chestTrigger = DungeonPart(chestObject, "Trigger", Vector3.zero, typeof(BoxCollider2D));
            chestTrigger.AddComponent<ActionTrigger>().actionableHolder = chestObject;
            room.bossChest = chestObject.AddComponent<Chest>();
            room.bossChest.type = Chest.chestType.WOOD;
            room.bossChest.capacity = 8;
            chestObject.SetActive(false);

            GameObject king = DungeonPart(room.BossHolder.gameObject, "GolemKing", Vector3.zero, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(PolyNavAgent));
            king.tag = "HardEnemy";
            DungeonPart(king, "Sprite", Vector3.zero, typeof(SpriteRenderer));
            king.AddComponent<EnemyStats>();
            Enemy kingEnemy = king.AddComponent<Enemy>();
            kingEnemy.initAtStart = true;
            kingEnemy.itemDrops = new List<ItemDrop>();
            GolemKingBoss boss = king.AddComponent<GolemKingBoss>();
            boss.rockMovemments = new List<RockMovement> { new RockMovement { numOfLineRocks = 1, numOfRocksPerLine = 1 } };
            boss.attackRockPrefabs = new List<GameObject> { kingRock };
            boss.pushAttack = DungeonPart(king, "ForcePush", Vector3.zero).AddComponent<GolemKingForcePushAttack>();
            boss.pushAttack.boss = boss;
            room.Boss = boss;
            room.bossRoomEnterDoor.Boss = boss;
            room.southDoor.Boss = boss;
        }

        /// <summary>
        /// A rock the Golem King drops on the hero; its parent is the holder the king moves to his room.
        /// </summary>
        static void BuildGolemKingRock(GameObject holder)
        {
            GameObject rockObject = DungeonPart(holder, "Rock", Vector3.zero, typeof(Animator));
            GolemKingRockBehaviour rock = rockObject.AddComponent<GolemKingRockBehaviour>();
            rock.spaceCollider = rockObject.AddComponent<CircleCollider2D>();
            rock.rock = DungeonPart(rockObject, "Sprite", Vector3.zero, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            rock.RockShadow = DungeonPart(rockObject, "Shadow", Vector3.zero, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            rock.RandomRockSprites = new List<Sprite> { Resources.Load<Sprite>("DungeonGeneration/GolemKingRock") };
            rock.RandomEnemyPrefabs = new List<Enemy>();
        }

        static GameObject BuildEnemy(GameObject enemy)
        {
            enemy.tag = "SoftEnemy";
            enemy.layer = LayerMask.NameToLayer("GroundEnemy");
            enemy.AddComponent<Rigidbody2D>();
            enemy.AddComponent<BoxCollider2D>().size = Vector2.one * 16;
            enemy.AddComponent<Animator>();
            enemy.AddComponent<PolyNavAgent>();
            DungeonPart(enemy, "Sprite", Vector3.zero, typeof(SpriteRenderer));
            enemy.AddComponent<EnemyStats>();
            enemy.AddComponent<Enemy>().itemDrops = new List<ItemDrop>();
            return enemy;
        }

        /// <summary>
        /// The floating bar over a normal enemy; its sprite lists hold one entry per dungeon level.
        /// </summary>
        static void BuildEnemyHealthBar(GameObject bar)
        {
            EnemyHealthBar healthBar = bar.AddComponent<EnemyHealthBar>();
            healthBar.group = bar.AddComponent<CanvasGroup>();
            healthBar.slider = DungeonPart(bar, "Slider", Vector3.zero, typeof(Slider)).GetComponent<Slider>();
            healthBar.sliderImage = DungeonPart(bar, "Fill", Vector3.zero, typeof(Image)).GetComponent<Image>();
            healthBar.sliderDamage = DungeonPart(bar, "Damage", Vector3.zero, typeof(Image)).GetComponent<Image>();
            healthBar.image = DungeonPart(bar, "Frame", Vector3.zero, typeof(Image)).GetComponent<Image>();
            healthBar.levelDots = new List<Image>();
            healthBar.normalEnemySprites = new List<Sprite>();
            healthBar.championEnemySprites = new List<Sprite>();
            for (int level = 0; level < 3; level++)
            {
                healthBar.levelDots.Add(DungeonPart(bar, "Dot" + level, Vector3.zero, typeof(Image)).GetComponent<Image>());
                healthBar.normalEnemySprites.Add(Resources.Load<Sprite>("Enemies/HealthBar/Normal" + level));
                healthBar.championEnemySprites.Add(Resources.Load<Sprite>("Enemies/HealthBar/Champion" + level));
            }
        }

        /// <summary>
        /// The room generator's art: placeholders named after its fields, one per dungeon level in each list
        /// (sixteen for the slime's neighbour shapes).
        /// </summary>
        static void FillArt(DungeonRoomGenerator generator)
        {
            foreach (FieldInfo field in typeof(DungeonRoomGenerator).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                string path = "DungeonGeneration/Art/" + field.Name;
                if (field.FieldType == typeof(Sprite))
                {
                    field.SetValue(generator, Resources.Load<Sprite>(path));
                }
                else if (field.FieldType == typeof(Material))
                {
                    field.SetValue(generator, Resources.Load<Material>(path));
                }
                else if (field.FieldType == typeof(List<Sprite>))
                {
                    var sprites = new List<Sprite>();
                    for (int i = 0; i < (field.Name == "slimeSprites" ? 16 : 3); i++)
                        sprites.Add(Resources.Load<Sprite>(path + i));
                    field.SetValue(generator, sprites);
                }
            }
        }

        static GameObject DungeonPart(GameObject parent, string name, Vector3 localPosition, params System.Type[] components)
        {
            GameObject part = new GameObject(name, components);
            part.transform.SetParent(parent.transform, false);
            part.transform.localPosition = localPosition;
            return part;
        }
    }
}
