// The start's builder of the "Dungeon" scene and the dungeon's assets: the room generator and the room database
// (ScriptableObjects the code loads by name), the room, door and portal prefabs the floor generator instantiates,
// and the enemies the rooms spawn (Scenes.Enemies.cs). Room layouts come from Resources "rooms", enemy stats from
// "EnemyStats".
using System.Collections.Generic;
using System.Reflection;
using FullSerializer;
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
        // What each culture's common enemies drop (items.json).
        static readonly string[] EnemyLoot = { "Slime Jelly", "Vine Fibre", "Desert Glass", "Copper Wire" };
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
                Trigger(Child(portal, "ActionTrigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, portal);
            });

            Prefab.Make("Enemies/HealthBar", BuildEnemyHealthBar);
            RegisterEnemies();
            foreach (EnemyBehaviour.CommonEnemyCulture culture in EnemyCultures)
            {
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
                Child(key, "Trail", typeof(TrailRenderer));
            });
            GameObject kingRock = Prefab.Make("DungeonGeneration/BossRooms/GolemKingRock", BuildGolemKingRock);
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Golem, room => BuildBossRoom<DungeonBossRoom>(room, ItemMaster.Culture.Golem, r => BuildGolemKing(r, kingRock)));
            // The other cultures' last floors end in their bosses' rooms, the unknown dungeon in Gizmo's.
            Prefab.Make("DungeonGeneration/BossRooms/CarnivorousMutaeSeed", BuildCarnivorousMutaeSeed);
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Forest, room => BuildBossRoom<DungeonBossRoom>(room, ItemMaster.Culture.Forest, BuildCarnivorousMutae));
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Desert, room => BuildBossRoom<DungeonBossRoom>(room, ItemMaster.Culture.Desert, BuildNaja));
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Tech, room => BuildBossRoom<DungeonBossRoom>(room, ItemMaster.Culture.Tech, BuildTeslaBoss));
            Prefab.Make(DungeonGenerator.BossRoomsPath + ItemMaster.Culture.Unknown, room => BuildBossRoom<DungeonFinalBossRoom>(room, ItemMaster.Culture.Unknown, BuildGizmo));

            RegisterDungeonObjects();

            DungeonRoomGenerator generator = ScriptableObject.CreateInstance<DungeonRoomGenerator>();
            FillArt(generator);
            Resources.RegisterAsset("DungeonRoomGenerator", generator);

            // The special rooms (first, healing, test...) are the database asset's own fields, kept in the same
            // file as the rooms, which the generator reads through LoadFromJSON (and the room editor writes back).
            DungeonRoomDatabase database = ScriptableObject.CreateInstance<DungeonRoomDatabase>();
            Dictionary<string, fsData> file = fsJsonParser.Parse(Resources.Load<TextAsset>(database.filename).text).AsDictionary;
            foreach (FieldInfo field in typeof(DungeonRoomDatabase).GetFields())
            {
                if (field.FieldType == typeof(DungeonRoomInfo) && file.ContainsKey(field.Name))
                    field.SetValue(database, JsonUtility.FromJson<DungeonRoomInfo>(file[field.Name].ToString()));
            }
            database.dungeonRoomPrefab = Resources.Load<GameObject>(DungeonRoomPrefab);
            Resources.RegisterAsset(DungeonGenerator.DatabasePath, database);
        }

        const string CommonObjects = "DungeonGeneration/Obstacles/Common/";
        const string BreakParticles = "DungeonGeneration/Obstacles/BreakParticles";

        /// <summary>
        /// What room layouts place besides enemies (DungeonRoomInfo.prefabSpawnPacks and the falling floor tiles,
        /// found by name among the common obstacles): chests, breakable boxes (a floor's first ones lie as skeletons,
        /// which may leave a note), the shrine that locks its room, the floors that give way, the chests of the special
        /// rooms, Crazy Pete's notes; and the Golem dungeon's slime trap with its scissors.
        /// </summary>
        static void RegisterDungeonObjects()
        {
            Prefab.Make(BreakParticles, go => go.AddComponent<ParticleSystem>());
            // The chests by tier, which rooms also place by name through PrefabRegister (a chest tile's, the waves
            // shrine's: the constants' ChestsIDs).
            string[] chests = { "WoodenChest", "IronChest", "GoldChest", "PurpleChest" };
            Chest.chestType[] types = { Chest.chestType.WOOD, Chest.chestType.IRON, Chest.chestType.GOLD, Chest.chestType.PURPLE };
            for (int i = 0; i < chests.Length; i++)
            {
                Chest.chestType type = types[i];
                RegisteredPrefabs.Add(Prefab.Make(CommonObjects + chests[i], go => DungeonChest(go.AddComponent<Chest>(), type).generateRandomContentOnInit = true));
            }
            Prefab.Make(CommonObjects + "Box", BuildBreakable);
            Prefab.Make(CommonObjects + "Shrine", go =>
            {
                go.AddComponent<Animator>();
                Art(go, "Art");
                Calls(Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go), go.AddComponent<Shrine>(), "OnButtonPressed");
            });
            foreach (string culture in new[] { "Golem", "Forest", "Desert", "Tech" })
            {
                Prefab.Make(CommonObjects + culture + "FallingFloor", go =>
                {
                    go.AddComponent<Animator>();
                    go.AddComponent<BoxCollider2D>().isTrigger = true;
                    Child(go, "Art", typeof(SpriteRenderer), typeof(Animator));
                    go.AddComponent<FallingFloor>();
                });
            }

            // A timed room's chest sinks into the slime unless the room is cleared in time.
            Prefab.Make(CommonObjects + "TimedChest", go =>
            {
                TimedChestSlime slime = go.AddComponent<TimedChestSlime>();
                slime.chestMaterial = Resources.Load<Material>("DungeonGeneration/TimedChestSlime");
                Child(go, "Slime", typeof(SpriteRenderer));
                GameObject chest = Child(go, "Chest");
                slime.chest = DungeonChest(chest.AddComponent<Chest>(), Chest.chestType.GOLD);
                slime.chest.generateRandomContentOnInit = true;
            });
            GameObject nextLevelPortal = Prefab.Make("DungeonGeneration/NextLevelPortal", go => go.AddComponent<NextLevelPortal>());
            Prefab.Make(CommonObjects + "NextFloorChest", go =>
            {
                NextFloorChest chest = go.AddComponent<NextFloorChest>();
                DungeonChest(chest, Chest.chestType.PEDESTAL).chestOpenAtStart = true;
                chest.portalPrefab = nextLevelPortal;
            });
            Prefab.Make(CommonObjects + "DungeonToHomeChest", go => DungeonChest(go.AddComponent<DungeonToHomeChest>(), Chest.chestType.PEDESTAL).chestOpenAtStart = true);
            RegisterSpecialRoomObjects();

            // Crazy Pete's notes, which some layouts place: the room that holds them keeps the pursuer out.
            Prefab.Make(CommonObjects + "CrazyPeteNotes", go =>
            {
                CrazyPeteNotes notes = go.AddComponent<CrazyPeteNotes>();
                notes.conversation = go.AddComponent<I2Conversation>();
                Note(notes);
            });
            // The note a broken skeleton may leave: it is read once its room is cleared, as its advisor then shows.
            Prefab.Make(CommonObjects + "SkeletonPaper", go =>
            {
                SkeletonNotes notes = go.AddComponent<SkeletonNotes>();
                notes.conversation = go.AddComponent<I2Conversation>();
                notes.trigger = Note(notes);
                notes.advisor = Child(go, "Advisor", typeof(ParticleSystem));
                notes.advisor.SetActive(false);
            });

            // The trap is an enemy of the Golem dungeon; its scissors stand beside it in the layout.
            Prefab.Make("DungeonGeneration/Obstacles/Golem/SlimeTrapScissors", go =>
            {
                go.tag = "HardEnemy";
                go.AddComponent<Animator>();
                Child(go, "Art", typeof(SpriteRenderer));
                go.AddComponent<SlimeTrapScissorsBehaviour>();
            });
            Prefab.Make("Enemies/Golem/SlimeTrap", go =>
            {
                BuildEnemy(go, EnemyLoot[0]).tag = "HardEnemy";
                go.AddComponent<SlimeTrapBehaviour>().spawnPrefab = Resources.Load<GameObject>("Enemies/Golem/Slime");
            });
        }

        /// <summary>
        /// What the special rooms hold (their layouts place it): the secret rooms' rope and the advisor over the hole
        /// into them; the waves shrine with the portals it opens at the walls, the wanderer's nest with its chest, the
        /// cages of the abandoned items; and the camp where the mirror or the emblem lies among papers.
        /// </summary>
        static void RegisterSpecialRoomObjects()
        {
            Prefab.Make(DungeonGenerator.SecretRopePath, go =>
            {
                DungeonRoomSecretRope rope = go.AddComponent<DungeonRoomSecretRope>();
                rope.ropeTransform = Child(go, "Rope", typeof(SpriteRenderer)).transform;
                rope.trigger = Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go);
                Calls(rope.trigger, rope, "GoUp");
            });
            Prefab.Make(DungeonGenerator.SecretAdvisorPath, go => go.AddComponent<DungeonRoomSecretAdvisor>().particles = Child(go, "Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>());

            // The portals spawn the culture's slimes, a wave a chest tier.
            GameObject warp = Prefab.Make("DungeonGeneration/EnemyWarp", go =>
            {
                go.AddComponent<Animator>();
                EnemyWarpSpawner spawner = go.AddComponent<EnemyWarpSpawner>();
                spawner.golemSpawnNamesPack = new List<string> { "Slime" };
                spawner.forestSpawnNamesPack = new List<string> { "ForestSlime" };
                spawner.desertSpawnNamesPack = new List<string> { "DesertSlime" };
                spawner.techSpawnNamesPack = new List<string> { "TechSlime" };
                spawner.spawnEffect = Child(go, "Effect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            });
            Prefab.Make(CommonObjects + "EnemyWavesShrine", go =>
            {
                go.AddComponent<Animator>();
                Art(go, "Art");
                EnemyWavesShrine shrine = go.AddComponent<EnemyWavesShrine>();
                Calls(Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go), shrine, "OnButtonPressed");
                shrine.warpPrefab = warp;
                shrine.effects = new List<ParticleSystem>();
                for (int i = 0; i < 3; i++)
                    shrine.effects.Add(Child(go, "Effect" + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            });

            Prefab.Make(CommonObjects + "WandererNest", go =>
            {
                Art(go, "Art");
                WandererNestPedestal pedestal = go.AddComponent<WandererNestPedestal>();
                pedestal.chest = DungeonChest(Child(go, "Chest", new Vector3(0f, -RoomTileSize * 2)).AddComponent<Chest>(), Chest.chestType.PEDESTAL);
            });

            GameObject cage = Prefab.Make("DungeonGeneration/AbandonedCage", go => go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("DungeonGeneration/AbandonedCage"));
            Prefab.Make(CommonObjects + "AbandonedItems", go => go.AddComponent<AbandonedItemsGenerator>().cagePrefab = cage);

            Prefab.Make(CommonObjects + "UnlockUtilityCamp", go =>
            {
                UnlockUtilityCampGenerator camp = go.AddComponent<UnlockUtilityCampGenerator>();
                camp.papers = new List<Sprite> { Resources.Load<Sprite>("DungeonGeneration/CampPaper") };
                camp.utilityItem = Child(go, "UtilityItem").transform;
                camp.utilityItemSprite = camp.utilityItem.gameObject.AddComponent<SpriteRenderer>();
                camp.trigger = Trigger(Child(camp.utilityItem.gameObject, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger);
                Calls(camp.trigger, camp, "OnInteract");
                camp.utilitySprite = Child(go, "UtilitySprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
                FillSprites(camp, "DungeonGeneration/Camp/");
            });
        }

        // A note the hero reads through its conversation, from its trigger.
        static ActionTrigger Note(MonoBehaviour note)
        {
            Art(note.gameObject, "Art");
            ActionTrigger trigger = Trigger(Child(note.gameObject, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger);
            Calls(trigger, note, "Interact");
            return trigger;
        }

        // A chest of the dungeon: the hero opens it from its trigger, once its room lets him; its controller rests in
        // its closed state.
        static T DungeonChest<T>(T chest, Chest.chestType type) where T : Chest
        {
            GameObject go = chest.gameObject;
            go.tag = "Chest";
            go.AddComponent<Animator>().defaultState = "Closed";
            go.AddComponent<BoxCollider2D>().size = Vector2.one * RoomTileSize;
            Art(go, "Art");
            Calls(Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go), chest, "OpenChest");
            chest.type = type;
            chest.capacity = 8;
            chest.fixedDrop = new List<Chest.ChestDrop>();
            chest.particleEffect = Child(go, "Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            return chest;
        }

        // A box that breaks like an enemy dies, leaving its pieces and maybe an item.
        static void BuildBreakable(GameObject box)
        {
            box.tag = "SoftEnemy";
            box.AddComponent<Rigidbody2D>();
            box.AddComponent<BoxCollider2D>().size = Vector2.one * RoomTileSize;
            box.AddComponent<Animator>();
            box.AddComponent<PolyNavAgent>();
            Child(box, "Sprite", typeof(SpriteRenderer));
            Child(box, "Obstacle", typeof(BoxCollider2D), typeof(PolyNavObstacle));
            box.AddComponent<EnemyStats>();
            BreakableObject breakable = box.AddComponent<BreakableObject>();
            breakable.prefabName = "Box";
            BreakableBoxBehaviour behaviour = box.AddComponent<BreakableBoxBehaviour>();
            // The prefab's own reference, which a box that its room turns into a skeleton reads before it starts.
            behaviour.enemy = breakable;
            behaviour.skins = new List<BreakableObjectBehaviour.BreakableObjectSkin> { BreakableSkin("Box") };
        }

        // A breakable's look, whole and broken, and the pieces it breaks into.
        static BreakableObjectBehaviour.BreakableObjectSkin BreakableSkin(string name)
        {
            return new BreakableObjectBehaviour.BreakableObjectSkin
            {
                breakParticles = Resources.Load<GameObject>(BreakParticles).GetComponent<ParticleSystem>(),
                fullHealthSprite = Resources.Load<Sprite>("DungeonGeneration/" + name),
                breakSprite = Resources.Load<Sprite>("DungeonGeneration/" + name + "Broken")
            };
        }

        // The dungeon's panels among the managers' GUI; BuildManagers calls it.
        static partial void AddManagersDungeon(GUIManager gui);

        /// <summary>
        /// The dungeon's panels in the GUI, which live with the managers: the loading screen of the trips between
        /// the town and the dungeon (GUIManager.dungeonLoadingPanel) and the scroll that names a floor on arrival.
        /// </summary>
        static partial void AddManagersDungeon(GUIManager gui)
        {
            GameObject loadingObject = Child(gui.gameObject, "DungeonLoadingPanel", typeof(RectTransform));
            DungeonLoadingPanel loading = loadingObject.AddComponent<DungeonLoadingPanel>();
            Child(loadingObject, "Content", typeof(RectTransform));
            loading.animationHolder = Child(loadingObject, "Animation", typeof(RectTransform));
            loading.animationHolder.SetActive(false);
            loading.text = Child(loading.animationHolder, "Text", typeof(Text)).GetComponent<Text>();
            loading.animator = loadingObject.AddComponent<Animator>();
            gui.dungeonLoadingPanel = loading;

            GameObject scrollObject = Child(gui.gameObject, "DungeonWelcomeScroll", typeof(RectTransform));
            DungeonWelcomeScroll scroll = scrollObject.AddComponent<DungeonWelcomeScroll>();
            Child(scrollObject, "Content", typeof(RectTransform));
            scroll.appearLength = 1f;
            scroll.idleLength = 2f;
            scroll.imageFade = Child(scrollObject, "Fade", typeof(Image)).GetComponent<Image>();
            scroll.imageScroll = Child(scrollObject, "Scroll", typeof(Image)).GetComponent<Image>();
            scroll.imagePointLeft = Child(scrollObject, "PointLeft", typeof(Image)).GetComponent<Image>();
            scroll.imagePointRight = Child(scrollObject, "PointRight", typeof(Image)).GetComponent<Image>();
            scroll.textDungeon = Child(scrollObject, "Dungeon", typeof(Text)).GetComponent<Text>();
            scroll.textFloor = Child(scrollObject, "Floor", typeof(Text)).GetComponent<Text>();
            scroll.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            scroll.reverseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            foreach (FieldInfo field in typeof(DungeonWelcomeScroll).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(List<Sprite>))
                    field.SetValue(scroll, new List<Sprite> { Resources.Load<Sprite>("GUI/DungeonScroll/" + field.Name) });
            }
            GuiField(gui, "dungeonWelcomeScroll", scroll);
            GuiField(gui, "minimapPanel", gui.HUDSPanel.minimap);
            TownPanelField(gui, "minimapDetailPanel", BuildMinimapDetailPanel(gui));

            BuildDungeonResultsPanel(gui.gameObject);
            BuildChestInventoryPanel(gui.gameObject);
        }

        /// <summary>
        /// The results of a trip (GUIManager.GoToResultsPanel finds it among its children): how it ended, the bag
        /// slot by slot (one ResultSlotGUI per bag slot, which are also the inventory panel's slots), the chests
        /// and enemies of the run and the trail of floors reached. Its animator's "Open" state lets it take input.
        /// </summary>
        static void BuildDungeonResultsPanel(GameObject gui)
        {
            DungeonResultsPanel panel = InventoryPanelObject<DungeonResultsPanel>(gui, "DungeonResultsPanel");
            GameObject panelObject = panel.gameObject;
            GameObject content = Child(panelObject, "Content", typeof(RectTransform));

            panel.willDeathAnimation = SpriteAnimation("GUI/Results/WillDeath");
            panel.dungeonPortalAnimation = SpriteAnimation("GUI/Results/Portal");
            panel.spritePendant = Resources.Load<Sprite>("GUI/Results/Pendant");
            panel.spriteEmblem = Resources.Load<Sprite>("GUI/Results/Emblem");
            panel.chestAnimations = ScriptableObject.CreateInstance<SpriteAnimationDataCollection>();
            foreach (string chest in new[] { "WoodenChest", "IronChest", "GoldChest", "PurpleChest", "BossChest" })
                panel.chestAnimations.Add(SpriteAnimation(chest));
            panel.chestOpenDuration = 1f;
            panel.enemiesDuration = 1f;

            panel.textReason = Part<Text>(content, "Reason");
            panel.imageResult = Part<Image>(content, "Result");
            panel.imageHow = Part<Image>(content, "How");
            panel.imageReason = Part<Image>(content, "ReasonBase");
            panel.imageChest = Part<Image>(content, "Chests");
            panel.imageEnemies = Part<Image>(content, "Enemies");
            panel.textChestsCount = Part<Text>(panel.imageChest.gameObject, "Count");
            panel.textEnemiesCount = Part<Text>(panel.imageEnemies.gameObject, "Count");
            panel.rectTransformChestsBackground = (RectTransform)Part<FlexibleGridLayout>(panel.imageChest.gameObject, "Background").transform;
            panel.rectTransformEnemiesBackground = (RectTransform)Part<FlexibleGridLayout>(panel.imageEnemies.gameObject, "Background").transform;
            panel.replayButton = Part<Image>(content, "ReplayButton").gameObject;
            panel.replayText = Part<Text>(content, "ReplayText").gameObject;
            panel.returnButton = Part<Image>(content, "ReturnButton").gameObject;
            panel.returnText = Part<Text>(content, "ReturnText").gameObject;

            panel.dungeonTrailGizmo = BuildTrail(content);

            // One slot per bag slot (the bag's grid: the constants are not read yet while the managers are built); the
            // slot prefab's parts come from its own GetReferences.
            InventorySlotGUIData slotData = SlotData();
            GameObject bag = Child(content, "Bag", typeof(RectTransform));
            panel.slots = new List<InventorySlotGUI>();
            panel.resultSlots = new List<ResultSlotGUI>();
            panel.utilitySlots = new List<UtilityInventorySlot>();
            for (int i = 0; i < HeroMerchantInventory.width * HeroMerchantInventory.height; i++)
            {
                ResultSlotGUI slot = Part<ResultSlotGUI>(bag, "Slot" + i);
                slot.GetComponent<RectTransform>().sizeDelta = Vector2.one * 32;
                slot.data = slotData;
                slot.GetReferences();
                panel.slots.Add(slot);
                panel.resultSlots.Add(slot);
            }

            panelObject.SetActive(true);
        }

        // The trail of the floors reached: a gradient and three circles, each with its half and full images.
        static DungeonTrailGizmo BuildTrail(GameObject content)
        {
            DungeonTrailGizmo trail = Part<DungeonTrailGizmo>(content, "Trail");
            trail.imageProgress = Part<Image>(trail.gameObject, "Progress");
            trail.transformCircles = new List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                GameObject circle = Child(trail.gameObject, "Circle" + i, typeof(RectTransform));
                Part<Image>(circle, "Image - HalfCircle");
                Part<Image>(circle, "Image - FullCircle");
                trail.transformCircles.Add(circle.transform);
            }
            return trail;
        }

        /// <summary>
        /// The detail map (GUIManager opens it by the map key while the HUD's minimap is up): under its "Content"
        /// the rooms' container, the four arrows, the run's counts, the looted share and the trail of the floors
        /// reached; and the effect over a corrupted room.
        /// </summary>
        static MinimapDetailPanel BuildMinimapDetailPanel(GUIManager gui)
        {
            GameObject go = Child(gui.gameObject, "MinimapDetailPanel", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            MinimapDetailPanel panel = go.AddComponent<MinimapDetailPanel>();
            GameObject content = Child(go, "Content", typeof(RectTransform));
            panel.minimapContainer = RectChild(content, "Container");
            panel.corruptedRoomEffect = Prefab.Make("GUI/Minimap/CorruptedRoomEffect", effect => Child(effect, "Particles", typeof(ParticleSystem)));
            panel.arrowUnselected = Color.white;
            panel.rightArrow = Part<Image>(content, "RightArrow");
            panel.upArrow = Part<Image>(content, "UpArrow");
            panel.leftArrow = Part<Image>(content, "LeftArrow");
            panel.downArrow = Part<Image>(content, "DownArrow");
            panel.textEnemiesKilles = Part<Text>(content, "EnemiesKilled");
            panel.textWoodenChestsOpened = Part<Text>(content, "WoodenChests");
            panel.textIronChestsOpened = Part<Text>(content, "IronChests");
            panel.textGoldChestsOpened = Part<Text>(content, "GoldChests");
            panel.textPurpleChestsOpened = Part<Text>(content, "PurpleChests");
            panel.exploitedLabel = Part<Text>(content, "Exploited");
            panel.dungeonTrailGizmo = BuildTrail(content);
            return panel;
        }

        // The look of the inventory slots: placeholders named after the sprites' fields.
        static InventorySlotGUIData SlotData()
        {
            InventorySlotGUIData slotData = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            FillSprites(slotData, "GUI/InventorySlot/");
            return slotData;
        }

        // Each public sprite field of the object gets the placeholder named after the field, in the folder given.
        static void FillSprites(Object target, string folder)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(Sprite))
                    field.SetValue(target, Resources.Load<Sprite>(folder + field.Name));
            }
        }

        /// <summary>
        /// What an opened chest shows (GUIManager.GoToChestPanel finds it among its children): the bag's slots beside
        /// one page of 7 x 4 chest slots, the page number with the stick marks that turn the pages, and the
        /// background of each chest type (the last one outside the dungeon). Its animator's "Open" state lets it
        /// take input; the notebook's part sets its right neighbour.
        /// </summary>
        static void BuildChestInventoryPanel(GameObject gui)
        {
            InventorySlotGUIData slotData = SlotData();
            GameObject content;
            ChestInventoryPanel panel = BagPanel<ChestInventoryPanel>(gui, "ChestInventoryPanel", slotData, out content);
            panel.chestBackground = Part<Image>(content, "Background");
            panel.chestBackgrounds = new List<Sprite>();
            foreach (Chest.chestType type in System.Enum.GetValues(typeof(Chest.chestType)))
                panel.chestBackgrounds.Add(Resources.Load<Sprite>("GUI/Chest/" + type));
            panel.textPage = Part<Text>(content, "Page");
            panel.gameObjectStickUp = Part<Image>(content, "StickUp").gameObject;
            panel.gameObjectStickDown = Part<Image>(content, "StickDown").gameObject;
            panel.chestSlots = ChestSlots(content, slotData);
            panel.gameObject.SetActive(true);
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
            // What broken boxes may leave.
            manager.breakableObjectNames = new List<string> { "Coin", "Slime Jelly", "HP Potion I" };
            manager.breakableObjectProbs = new List<float> { 0.5f, 0.35f, 0.15f };
            // How a box looks as a skeleton, and what a broken skeleton may leave.
            manager.skeletonBreakableSkins = new List<BreakableObjectBehaviour.BreakableObjectSkin> { BreakableSkin("Skeleton") };
            manager.SetSkeletonBreakableProbs(new List<string> { "Broken Sword", "HP Potion II", "Iron Bar" }, new List<float> { 0.5f, 0.3f, 0.2f });
            // The one who comes for a hero who stays too long, and whom an emptied wanderer's nest calls.
            manager.wandererPrefab = Resources.Load<GameObject>("Enemies/Unknown/Wanderer");
            managerObject.SetActive(true);

            GameObject polyNav = new GameObject("PolyNav");
            polyNav.AddComponent<BoxCollider2D>().size = new Vector2(RoomFloorWidth, RoomFloorHeight);
            manager.polyNavInstance = polyNav.AddComponent<PolyNav2D>();

            // Where dropped items lie (ItemStack.Show/Drop parent them to the tagged object).
            new GameObject("ItemCanvas").tag = "ItemCanvas";
        }

        /// <summary>
        /// The generic room: camera point (child 0), floor and walls (child 1, as DungeonRoomGenerator reads
        /// them), lights, shadows, and on each side (north, south, west, east) a door with its entry point and the
        /// wall that closes the gap when there is no door.
        /// </summary>
        static void BuildDungeonRoom(GameObject roomObject)
        {
            BuildRoomParts(roomObject, roomObject.AddComponent<DungeonRoom>(), side => RoomDoor<DungeonDoor>(roomObject, side));
        }

        static readonly string[] DoorSides = { "North", "South", "West", "East" };

        // The door of a side, among the room's doors (BuildRoomParts places it).
        static T RoomDoor<T>(GameObject roomObject, int side) where T : DungeonDoor
        {
            return Child(roomObject.transform.Find("Doors").gameObject, DoorSides[side] + "Door", typeof(BoxCollider2D), typeof(Animator)).AddComponent<T>();
        }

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

            room.cameraObjective = Child(roomObject, "CameraObjective").transform;
            GameObject background = Child(roomObject, "Background");
            Child(background, "Floor", typeof(SpriteRenderer));
            Child(background, "Walls", typeof(SpriteRenderer));
            room.lights = Child(roomObject, "Lights", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            room.shadows = Child(roomObject, "Shadows", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();

            GameObject doors = Child(roomObject, "Doors");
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
                    Child(door.gameObject, "EnterPoint", -outward[side] * RoomTileSize * 2);
                }
                room.roomDoors.Add(door);

                GameObject boundary = Child(doors, DoorSides[side] + "Wall", position, typeof(BoxCollider2D));
                boundary.tag = "LevelBoundary";
                boundary.layer = LayerMask.NameToLayer("LevelBoundary");
                boundary.SetActive(door == null);
                room.roomDoorsBoundaries.Add(boundary);
            }
        }

        /// <summary>
        /// A boss's room: its only door is the south one, which opens when the boss dies; the door into the room
        /// waits among its parts until the floor generator sets it in the last room's wall; the area at the door
        /// wakes the boss when the hero steps in. The boss's chest appears when he dies, with the key that flies to
        /// the hero.
        /// </summary>
        static void BuildBossRoom<T>(GameObject roomObject, ItemMaster.Culture culture, System.Func<DungeonBossRoom, BossBehaviour> makeBoss) where T : DungeonBossRoom
        {
            T room = roomObject.AddComponent<T>();
            room.roomInfo = new DungeonRoomInfo { culture = culture, name = culture + "Boss", canContainChampion = false };
            room.roomInfo.enemiesSpawnPacks.Clear();
            BuildRoomParts(roomObject, room, side =>
            {
                if (side != DungeonLevelBlueprint.South)
                    return null;
                return room.southDoor = RoomDoor<DungeonBossRoomExitDoor>(roomObject, side);
            });

            GameObject enter = Child(roomObject, "BossRoomEnterDoor", typeof(BoxCollider2D), typeof(Animator));
            room.bossRoomEnterDoor = enter.AddComponent<DungeonBossRoomEnterDoor>();
            Child(enter, "EnterPoint", Vector3.up * RoomTileSize * 2);
            room.playerBossRoomDestinyPoint = Child(roomObject, "PlayerDestinyPoint", new Vector3(0f, -RoomFloorHeight * 0.5f + RoomTileSize * 2)).transform;
            GameObject alert = Child(roomObject, "BossAlertArea", room.playerBossRoomDestinyPoint.localPosition + Vector3.up * RoomTileSize * 2, typeof(BoxCollider2D));
            alert.GetComponent<BoxCollider2D>().isTrigger = true;
            alert.AddComponent<DungeonRoomBossAlertArea>().bossRoom = room;
            room.portalDoor = Child(roomObject, "PortalDoor", new Vector3(0f, RoomFloorHeight * 0.25f)).transform;
            room.BossHolder = Child(roomObject, "BossHolder", new Vector3(0f, RoomTileSize * 3)).transform;
            room.bossKeyPrefab = Resources.Load<GameObject>("DungeonGeneration/BossKey");
            room.darkLayer = Resources.Load<Sprite>("DungeonGeneration/BossDarkLayer");
            room.rocksToChest = new List<GolemKingRockBehaviour>();

            // The boss's chest opens as the others do; it draws its reward from the boss chests' table when it shows.
            GameObject chestObject = Child(roomObject, "BossChest", new Vector3(0f, RoomTileSize * 4));
            room.bossChest = DungeonChest(chestObject.AddComponent<Chest>(), Chest.chestType.BLUE);
            room.bossChest.generateRandomContentOnInit = true;
            chestObject.SetActive(false);

            BossBehaviour boss = makeBoss(room);
            room.Boss = boss;
            room.bossRoomEnterDoor.Boss = boss;
            room.southDoor.Boss = boss;
        }

        // A boss under the room's holder: its stats are those of its name (EnemyStats).
        static T Boss<T>(DungeonBossRoom room, string name) where T : BossBehaviour
        {
            GameObject body = Child(room.BossHolder.gameObject, name, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(PolyNavAgent));
            body.tag = "HardEnemy";
            Child(body, "Sprite", typeof(SpriteRenderer));
            body.AddComponent<EnemyStats>();
            Enemy enemy = body.AddComponent<Enemy>();
            enemy.initAtStart = true;
            enemy.itemDrops = new List<ItemDrop>();
            return body.AddComponent<T>();
        }

        static BossBehaviour BuildGolemKing(DungeonBossRoom room, GameObject kingRock)
        {
            GolemKingBoss boss = Boss<GolemKingBoss>(room, "GolemKing");
            // His rocks' patterns (RockMovement's own fan, aimed at the hero, scattered), of one size: Start makes the
            // rocks' pool from the first.
            boss.rockMovemments = new List<RockMovement> { new RockMovement(), new RockMovement { aimAtWill = true }, new RockMovement { random = true } };
            boss.attackRockPrefabs = new List<GameObject> { kingRock };
            boss.pushAttack = Child(boss.gameObject, "ForcePush").AddComponent<GolemKingForcePushAttack>();
            boss.pushAttack.boss = boss;
            // The push after each move throws the hero (on his layer, HeroMerchantController.SetDefaultLayer) away from him.
            boss.pushRadius = RoomTileSize * 5;
            boss.pushForce = 250f;
            boss.pushMask = LayerMask.GetMask("Default");
            boss.pushAttack.forcePushParticles = Child(boss.pushAttack.gameObject, "Push", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.pushAttack.forceSparklesParticles = Child(boss.pushAttack.gameObject, "Sparkles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.pushAttack.forceSparklesParticlesContinuous = Child(boss.pushAttack.gameObject, "SparklesLoop", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.pushAttack.lightsAnimator = Child(boss.pushAttack.gameObject, "Lights", typeof(Animator)).GetComponent<Animator>();
            boss.rocksParticles = Child(boss.gameObject, "RocksParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();

            // The slime he throws (and drops among his rocks): it lands and melts into the floor.
            boss.slimeArmProb = 0.3f;
            boss.slimeSpawnPoint = Child(boss.gameObject, "SlimeSpawnPoint", Vector3.up * RoomTileSize).transform;
            boss.slimeTrapPrefab = BossAttack("GolemKingSlimeTrap", go =>
            {
                GolemKingSlimeTrap trap = go.AddComponent<GolemKingSlimeTrap>();
                trap.animator = go.GetComponent<Animator>();
                trap.render = go.AddComponent<SpriteRenderer>();
                trap.myCollider = go.AddComponent<CircleCollider2D>();
                trap.duration = 1f;
                trap.XVariation = new Vector2(-RoomFloorWidth, RoomFloorWidth) * 0.3f;
                trap.YVariation = new Vector2(-RoomFloorHeight * 0.6f, 0f);
            }).GetComponent<GolemKingSlimeTrap>();

            // The rocket fist: its holder follows the hero until the fist falls and cracks the floor.
            boss.rockPunchReference = Child(room.BossHolder.gameObject, "RockPunch");
            GameObject fist = Child(boss.rockPunchReference, "Punch", typeof(Animator));
            GolemKingPunchBehaviour punch = fist.AddComponent<GolemKingPunchBehaviour>();
            punch.spaceCollider = fist.AddComponent<BoxCollider2D>();
            punch.punchShadow = Child(fist, "Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            Child(fist, "Sprite", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender));
            punch.dustExplosion = Child(fist, "Dust", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            punch.punchCrack = BossAttack("GolemKingPunchCrack", go => go.AddComponent<SpriteRenderer>());
            boss.rockPunchReference.SetActive(false);

            // The slime arm: a ribbon through its begin, middle and end, each with the handle that bends it (the
            // curve's pairs), which he aims at the hero, shoots, sweeps across the room and draws back; what it
            // touches is hurt through him.
            boss.stickyArmReference = Child(boss.gameObject, "StickyArm", typeof(MeshFilter), typeof(MeshRenderer), typeof(PolygonCollider2D));
            var armPoints = new List<Transform>();
            foreach (string part in new[] { "Begin", "Middle", "End" })
            {
                armPoints.Add(Child(boss.stickyArmReference, part).transform);
                armPoints.Add(Child(armPoints[armPoints.Count - 1].gameObject, "Handle").transform);
            }
            boss.beginStickyArm = armPoints[0];
            boss.middleStickyArm = armPoints[2];
            boss.endStickyArm = armPoints[4];
            boss.curveedMesh = boss.stickyArmReference.AddComponent<CurvedMesh>();
            boss.curveedMesh.controlPoints = armPoints.ToArray();
            boss.curveedMesh.definition = 20;
            boss.stickyArmReference.AddComponent<GolemKingSlimeArm>().GolemKing = boss.GetComponent<Enemy>();
            boss.stickyArmReference.SetActive(false);
            // What his animations' events show besides, in his room: the eyeball, which the hero's weapons knock about
            // (GolemKingBossEye) until it rolls to a stop, and the books that are hit.
            boss.eyeball = Child(room.gameObject, "Eyeball", typeof(SpriteRenderer), typeof(Rigidbody2D));
            boss.eyeball.GetComponent<Rigidbody2D>().drag = 2f;
            boss.eyeball.AddComponent<CircleCollider2D>().isTrigger = true;
            boss.eyeball.AddComponent<GolemKingBossEye>().pushForce = 10000f;
            boss.eyeball.SetActive(false);
            boss.booksAnimator = Child(room.gameObject, "Books", typeof(Animator)).GetComponent<Animator>();
            return boss;
        }

        // The forest's boss: a plant rooted in its room, whose minions hatch from the seeds it spits.
        static BossBehaviour BuildCarnivorousMutae(DungeonBossRoom room)
        {
            CarnivorousMutaeBossBehaviour boss = Boss<CarnivorousMutaeBossBehaviour>(room, "CarnivorousMutae");
            boss.baseRenderOrderer = boss.transform.Find("Sprite").gameObject.AddComponent<SpriteDepthOrderRender>();
            boss.tentacles = new List<CarnivorousMutaeBossTentacle>();
            boss.chestRoots = new List<CarnivorousMutaeBossRoots>();
            boss.maxSpawnedEnemies = 3;
            boss.ySpawnpointOffset = RoomTileSize;
            boss.rootsRadius = RoomTileSize * 3;
            boss.spawnEffect = Child(boss.gameObject, "SpawnEffect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.CarnivorousMutaeSpawnProjectile = Resources.Load<GameObject>("DungeonGeneration/BossRooms/CarnivorousMutaeSeed");
            boss.CarnivorousMutaeSporeProjectile = Shot<CarnivorousMutaeBossSporeProjectile>("CarnivorousMutaeSpore");
            // The roots that break out under the hero; they hurt him through the boss.
            boss.CarnivorousMutaeRoots = BossAttack("CarnivorousMutaeRoots", go =>
            {
                go.AddComponent<BoxCollider2D>().isTrigger = true;
                go.AddComponent<EnemyAttackCollisionDetection>();
                go.AddComponent<CarnivorousMutaeBossRoots>().animator = go.GetComponent<Animator>();
            });
            boss.CarnivorousMutaeRootHoles = BossAttack("CarnivorousMutaeRootHoles", go => go.AddComponent<SpriteRenderer>());
            return boss;
        }

        // The seed the mutae spits: where it lands, a cutting (a turret minion of the mutae) grows.
        static void BuildCarnivorousMutaeSeed(GameObject seed)
        {
            CarnivorousMutaeBossSpawnProjectile projectile = seed.AddComponent<CarnivorousMutaeBossSpawnProjectile>();
            projectile.projectileArt = Child(seed, "Art", typeof(SpriteRenderer));
            projectile.height = RoomTileSize * 3;
            GameObject shot = Shot<CuttingProjectile>("CuttingShot");
            GameObject cutting = Prefab.Make("DungeonGeneration/BossRooms/Cutting", minion =>
            {
                minion.tag = "SoftEnemy";
                minion.AddComponent<Rigidbody2D>();
                minion.AddComponent<BoxCollider2D>().size = Vector2.one * 16;
                minion.AddComponent<Animator>();
                minion.AddComponent<PolyNavAgent>();
                Child(minion, "Sprite", typeof(SpriteRenderer));
                minion.AddComponent<EnemyStats>();
                minion.AddComponent<Enemy>().itemDrops = new List<ItemDrop>();
                CuttingBehaviour behaviour = minion.AddComponent<CuttingBehaviour>();
                behaviour.head = Child(minion, "Head").transform;
                behaviour.projectilePrefab = shot;
            });
            projectile.enemyPrefab = cutting;
        }

        // The desert's boss, Naja: a head whose body pieces shield it, one per attack.
        static BossBehaviour BuildNaja(DungeonBossRoom room)
        {
            DesertBossBehaviour boss = Boss<DesertBossBehaviour>(room, "Naja");
            boss.head = Child(boss.gameObject, "Head", typeof(Rigidbody2D), typeof(CircleCollider2D));
            boss.headBodyCollider = boss.head.GetComponent<CircleCollider2D>();
            boss.headBodyCollider.enabled = false;
            boss.cameraTarget = boss.head.transform;
            boss.engage = boss.head.transform;
            boss.moodyEffect = Child(boss.head, "MoodyEffect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.piecesOutEffect = Child(boss.gameObject, "PiecesOutEffect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.TrailParticles = Particles(boss.head, "TrailParticles").transform;
            // The head ends its charge on the wall it hits, and hurts the breakables it hits.
            DesertBossHead headRelay = boss.head.AddComponent<DesertBossHead>();
            headRelay.desertBoss = boss;
            headRelay.crashEffect = Particles(boss.head, "CrashEffect");
            boss.beams = new List<BeamSet> { new BeamSet { beams = new List<DynamicWaterBeam>() } };
            boss.LavaAttackPosition = boss.FireAttackPosition = boss.ElementalAttackPosition = boss.LavaCanonPosition = boss.head.transform;
            // Its fire, the lava that burns where it lands, and the fire spirits that burst into fire.
            boss.desertBossProjectile = Shot<DesertBossFireProyectile>("NajaFire");
            boss.areaEffect = BossAttack("NajaLava", Lava);
            GameObject spiritFire = Shot<DesertBossElementalFireProyectile>("DesertBossElementalFire");
            boss.elementalPrefab = Prefab.Make(DungeonGenerator.BossRoomsPath + "DesertBossElemental", go =>
                BuildEnemy(go, null).AddComponent<DesertBossElementalBehaviour>().desertBossElementalProjectile = spiritFire);
            // The points of the room it wanders between, with the headings it may take from each.
            boss.refPoints = new List<DesertBossRefPoint>();
            foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(1, 1) })
            {
                boss.refPoints.Add(new DesertBossRefPoint
                {
                    angle = 30f,
                    position = Vector2.Scale(corner, new Vector2(RoomFloorWidth, RoomFloorHeight) * 0.3f),
                    availableDirections = new List<float> { corner.x < 0 ? 0f : 180f, corner.y < 0 ? 90f : 270f }
                });
            }

            boss.pieces = new List<DesertBossBodyPiece>();
            Transform follow = boss.head.transform;
            DesertBossBodyPiece previous = null;
            foreach (DesertBossBehaviour.DesertBossAttacks attack in new[] { DesertBossBehaviour.DesertBossAttacks.Rombus, DesertBossBehaviour.DesertBossAttacks.Square,
                DesertBossBehaviour.DesertBossAttacks.Triangle, DesertBossBehaviour.DesertBossAttacks.Circle })
            {
                GameObject pieceObject = Child(room.BossHolder.gameObject, "NajaPiece", Vector3.down * RoomTileSize * (boss.pieces.Count + 1),
                    typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator), typeof(PolyNavAgent));
                pieceObject.tag = "HardEnemy";
                Child(pieceObject, "Sprite", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender));
                pieceObject.AddComponent<EnemyStats>();
                Enemy enemy = pieceObject.AddComponent<Enemy>();
                enemy.initAtStart = true;
                enemy.itemDrops = new List<ItemDrop>();
                DesertBossBodyPiece piece = pieceObject.AddComponent<DesertBossBodyPiece>();
                piece.attack = attack;
                piece.boss = boss;
                piece.body = pieceObject.GetComponent<Rigidbody2D>();
                piece.embers = Child(pieceObject, "Embers", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                piece.bounce = Child(pieceObject, "Bounce", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                piece.TrailParticles = Particles(pieceObject, "TrailParticles").transform;
                piece.engage = pieceObject.transform;
                piece.target = previous;
                piece.targetTransform = follow;
                boss.pieces.Add(piece);
                follow = pieceObject.transform;
                previous = piece;
            }
            return boss;
        }

        // The tech dungeon's boss: it jumps between eight fixed points round its room (GetRandomPos's), behind the
        // room's barriers.
        static BossBehaviour BuildTeslaBoss(DungeonBossRoom room)
        {
            room.upperBarrier = Child(room.gameObject, "UpperBarrier", Vector3.up * RoomFloorHeight * 0.5f, typeof(Animator)).GetComponent<Animator>();
            room.lowerBarrier = Child(room.gameObject, "LowerBarrier", Vector3.down * RoomFloorHeight * 0.5f, typeof(Animator)).GetComponent<Animator>();
            TeslaBoss boss = Boss<TeslaBoss>(room, "TeslaBoss");
            boss.fade = Child(boss.gameObject, "Fade", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            boss.fixedMovePositions = new List<Transform>();
            for (int i = 0; i < 8; i++)
                boss.fixedMovePositions.Add(Child(room.gameObject, "FixedPoint", Vector2.Scale((i * 45f).GetVectorFromAngle(), new Vector2(RoomFloorWidth, RoomFloorHeight) * 0.35f)).transform);
            boss.dashAdvisor = Child(boss.gameObject, "DashAdvisor", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            boss.electricBallContainer = Child(boss.gameObject, "Balls").transform;
            // The balls that circle it, each tied to it by a lightning ray.
            boss.numberOfBalls = 6;
            boss.ballRadius = RoomTileSize * 6;
            boss.halfCircleAttackLights = Child(boss.gameObject, "HalfCircleLights").transform;
            boss.halfCircleAttackBeamStart = Child(boss.gameObject, "HalfCircleBeamStart").transform;
            // The beam it sweeps round half a circle; what the beam touches is hurt through it.
            GameObject beam = Child(boss.gameObject, "HalfCircleBeam");
            boss.halfCircleAttack = beam.AddComponent<LightningBeam>();
            boss.halfCircleAttack.mesh = BeamMesh<LightningBeamMesh>(beam);
            boss.halfCircleAttack.enemy = boss;
            // The electrified wave: the advisor shows the gap it leaves, the effects spread it, the collider is what
            // it hits.
            boss.electrifiedWaveAdvisor = Particles(boss.gameObject, "WaveAdvisor");
            boss.electrifiedWaveEffects = new List<ParticleSystem> { Particles(boss.gameObject, "Wave") };
            boss.electrifiedWaveCollider = HitArea<PolygonCollider2D>(boss.gameObject, "WaveCollider");
            boss.electricBallPrefab = BossAttack("TeslaElectricBall", ElectricBall);
            boss.electricBallRayPrefab = BossAttack("TeslaElectricRay", go => BeamMesh<LightningBeamMesh>(go));
            return boss;
        }

        /// <summary>
        /// The unknown dungeon's end: Gizmo fights by his machine; beaten, he crawls into it and comes back as its
        /// second phase, with its tentacles and spawners, in the room's second look.
        /// </summary>
        static BossBehaviour BuildGizmo(DungeonBossRoom bossRoom)
        {
            DungeonFinalBossRoom room = (DungeonFinalBossRoom)bossRoom;
            room.firstPhaseRoom = Child(room.gameObject, "FirstPhase", typeof(SpriteRenderer));
            room.secondPhaseRoom = Child(room.gameObject, "SecondPhase", typeof(SpriteRenderer));
            room.secondPhaseRoom.SetActive(false);

            GizmoBoss gizmo = Boss<GizmoBoss>(room, "Gizmo");
            gizmo.machine = Child(room.gameObject, "Machine", new Vector3(0f, RoomFloorHeight * 0.3f), typeof(Animator)).transform;
            gizmo.machineAnimator = gizmo.machine.GetComponent<Animator>();
            gizmo.machineCameraTarget = gizmo.machine;
            gizmo.machineDestruction = Child(gizmo.machine.gameObject, "Destruction", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            // The machine's animation's events reach Gizmo through it; his own clips play his sounds.
            gizmo.machine.gameObject.AddComponent<PirateDungeonMachine>().boss = gizmo;
            gizmo.gameObject.AddComponent<SoundsGizmo1>();
            gizmo.conversation = Child(gizmo.gameObject, "Conversation", typeof(I2Conversation)).GetComponent<I2Conversation>();
            gizmo.headAnimator = Child(gizmo.gameObject, "Head", typeof(Animator)).GetComponent<Animator>();
            gizmo.deadBoss = Child(room.gameObject, "DeadGizmo", typeof(SpriteRenderer));
            gizmo.deadBoss.SetActive(false);
            gizmo.projectilePrefab = Shot<PirateBossProjectile>("GizmoShot", shot =>
            {
                shot.GetComponent<BoxCollider2D>().isTrigger = true;
                shot.finalBossProjectileExplosion = Child(shot.gameObject, "Explosion", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            });

            GizmoPhase2Boss phase2 = Boss<GizmoPhase2Boss>(room, "GizmoPhase2");
            // The room wires only the first phase to itself; the second knows its room from the start.
            phase2.GetComponent<Enemy>().enemyRoom = room;
            phase2.willExpectatorPosition = Child(room.gameObject, "WillExpectatorPosition", room.playerBossRoomDestinyPoint.localPosition).transform;
            phase2.leftTentacle = Child(phase2.gameObject, "LeftTentacle", Vector3.left * RoomTileSize * 3, typeof(Animator)).GetComponent<Animator>();
            phase2.rightTentacle = Child(phase2.gameObject, "RightTentacle", Vector3.right * RoomTileSize * 3, typeof(Animator)).GetComponent<Animator>();
            // Each tentacle's clip tells the boss when it has reached its warp.
            foreach (Animator tentacle in new[] { phase2.leftTentacle, phase2.rightTentacle })
                tentacle.gameObject.AddComponent<TentacleAdvisor>().boss = phase2;
            phase2.waveCircle = HitArea<PolygonCollider2D>(phase2.gameObject, "WaveCircle");
            phase2.waveEffects = new List<ParticleSystem>();
            phase2.deathBlobAnimation = Child(phase2.gameObject, "DeathBlob", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            phase2.deathCorruptionAnimation = Child(phase2.gameObject, "DeathCorruption", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            // The portals that open under the hero one after another.
            phase2.numberOfPortals = 3;
            phase2.portalAttackPrefab = BossAttack("GizmoPortalAttack", go =>
            {
                go.AddComponent<CircleCollider2D>().isTrigger = true;
                go.AddComponent<EnemyAttackCollisionDetection>();
                go.AddComponent<GizmoBossPortalAttack>().render = go.AddComponent<SpriteRenderer>();
            });
            phase2.centerSpawner = WarpSpawner(phase2, "CenterSpawner", Vector3.zero);
            phase2.left1Spawner = WarpSpawner(phase2, "Left1Spawner", new Vector3(-0.3f, 0.1f));
            phase2.left2Spawner = WarpSpawner(phase2, "Left2Spawner", new Vector3(-0.3f, -0.2f));
            phase2.right1Spawner = WarpSpawner(phase2, "Right1Spawner", new Vector3(0.3f, 0.1f));
            phase2.right2Spawner = WarpSpawner(phase2, "Right2Spawner", new Vector3(0.3f, -0.2f));
            phase2.gameObject.SetActive(false);
            room.bossPhase2 = phase2;
            return gizmo;
        }

        static EnemyWarpSpawner WarpSpawner(GizmoPhase2Boss boss, string name, Vector3 place)
        {
            EnemyWarpSpawner spawner = Child(boss.transform.parent.parent.gameObject, name, Vector3.Scale(place, new Vector3(RoomFloorWidth, RoomFloorHeight)), typeof(Animator)).AddComponent<EnemyWarpSpawner>();
            spawner.isActive = false;
            // A warp the boss opens brings the unknown dungeon's slimes, of each culture, two in all.
            spawner.unknownSpawnNamesPack = new List<string> { "Slime", "ForestSlime", "DesertSlime", "TechSlime" };
            spawner.enemiesToSpawn = 2;
            return spawner;
        }

        // An attack a boss leaves in its room (a prefab it instantiates; an enemy's, in the folder given), with an
        // animator for its clips.
        static GameObject BossAttack(string name, System.Action<GameObject> build, string folder = DungeonGenerator.BossRoomsPath)
        {
            return Prefab.Make(folder + name, go =>
            {
                go.AddComponent<Animator>();
                build(go);
            });
        }

        // A shot a boss (or an enemy) fires: the body and box the engine's physics would move and hit, and its art.
        static GameObject Shot<T>(string name, System.Action<T> setup = null, string folder = DungeonGenerator.BossRoomsPath) where T : Component
        {
            return BossAttack(name, go =>
            {
                go.AddComponent<Rigidbody2D>().isKinematic = true;
                go.AddComponent<BoxCollider2D>().size = Vector2.one * 8;
                T shot = go.AddComponent<T>();
                GameObject art = Child(go, "Art", typeof(SpriteRenderer));
                FieldInfo artField = typeof(T).GetField("projectileArt");
                if (artField != null)
                    artField.SetValue(shot, art);
                if (setup != null)
                    setup(shot);
            }, folder);
        }

        /// <summary>
        /// A rock the Golem King drops on the hero; its parent is the holder the king moves to his room.
        /// </summary>
        static void BuildGolemKingRock(GameObject holder)
        {
            GameObject rockObject = Child(holder, "Rock", typeof(Animator));
            GolemKingRockBehaviour rock = rockObject.AddComponent<GolemKingRockBehaviour>();
            rock.spaceCollider = rockObject.AddComponent<CircleCollider2D>();
            rock.rock = Child(rockObject, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            rock.RockShadow = Child(rockObject, "Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            rock.RandomRockSprites = new List<Sprite> { Resources.Load<Sprite>("DungeonGeneration/GolemKingRock") };
            rock.RandomEnemyPrefabs = new List<Enemy>();
        }

        static GameObject BuildEnemy(GameObject enemy, string loot)
        {
            enemy.tag = "SoftEnemy";
            enemy.layer = LayerMask.NameToLayer("GroundEnemy");
            enemy.AddComponent<Rigidbody2D>();
            enemy.AddComponent<BoxCollider2D>().size = Vector2.one * 16;
            enemy.AddComponent<Animator>();
            enemy.AddComponent<PolyNavAgent>();
            Child(enemy, "Sprite", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender));
            enemy.AddComponent<EnemyStats>();
            enemy.AddComponent<Enemy>().itemDrops = new List<ItemDrop>();
            if (loot != null)
                enemy.GetComponent<Enemy>().itemDrops.Add(Loot(loot));
            return enemy;
        }

        // One of the item, always.
        static ItemDrop Loot(string item)
        {
            return new ItemDrop { item = item, dropProbability = 1f, minDropRate = 1, maxDropRate = 1 };
        }

        /// <summary>
        /// The floating bar over a normal enemy; its sprite lists hold one entry per dungeon level.
        /// </summary>
        static void BuildEnemyHealthBar(GameObject bar)
        {
            EnemyHealthBar healthBar = bar.AddComponent<EnemyHealthBar>();
            healthBar.group = bar.AddComponent<CanvasGroup>();
            healthBar.slider = Child(bar, "Slider", typeof(Slider)).GetComponent<Slider>();
            healthBar.sliderImage = Child(bar, "Fill", typeof(Image)).GetComponent<Image>();
            healthBar.sliderDamage = Child(bar, "Damage", typeof(Image)).GetComponent<Image>();
            healthBar.image = Child(bar, "Frame", typeof(Image)).GetComponent<Image>();
            healthBar.levelDots = new List<Image>();
            healthBar.normalEnemySprites = new List<Sprite>();
            healthBar.championEnemySprites = new List<Sprite>();
            for (int level = 0; level < 3; level++)
            {
                healthBar.levelDots.Add(Child(bar, "Dot" + level, typeof(Image)).GetComponent<Image>());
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
    }
}
