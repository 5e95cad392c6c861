// The start's tutorial after its intro: the scenes TutorialManager loads by index ("Tutorial/Scenes/Scene1..3": the
// first dungeon, the first day in the shop, the second dungeon), the two dungeons made by hand that they load, and
// the figures they instantiate. The scenes reach into their dungeons by child index: each room keeps the generic
// room's parts (camera point 0, background 1 with its floor and walls, lights 2), then its props (3) and its spots
// (4); the shadows and the doors follow.
using System.Collections.Generic;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        static void RegisterTutorial()
        {
            GameObject willInDungeon = Prefab.Make("Tutorial/WillStartAnimation", go => BuildTutorialAnimation(go, "Scene2", "Scene5"));
            GameObject oldMan = Prefab.Make("Tutorial/GreenOldMan", BuildGreenOldMan);
            GameObject entrance = Prefab.Make("Tutorial/DungeonEntrance", go =>
            {
                // Where the hero lies (child 0) and where the old man comes from, with the two points he walks to.
                Child(go, "WillSpot", new Vector3(0f, 200f));
                GameObject oldManSpot = Child(go, "OldManSpot", new Vector3(120f, 120f));
                Child(oldManSpot, "Near", new Vector3(-60f, 60f));
                Child(oldManSpot, "Beside", new Vector3(-100f, 80f));
            });
            Prefab.Make("Tutorial/Scenes/Scene1", go =>
            {
                TutorialScene1 scene = go.AddComponent<TutorialScene1>();
                scene.dungeonPrefab = Prefab.Make("Tutorial/Dungeon1", BuildFirstTutorialDungeon);
                scene.specialDoor = Resources.Load<GameObject>(DungeonGenerator.EntranceDoorPath);
                scene.willStartAnimationPrefab = willInDungeon;
                scene.dungeonEntrancePrefab = entrance;
                scene.greenOldManPrefab = oldMan;
                scene.popupPrefab = Prefab.Make("Tutorial/Popup", popup => popup.AddComponent<Animator>());
            });

            Prefab.Make("Tutorial/Scenes/Scene2", go =>
            {
                TutorialScene2 scene = go.AddComponent<TutorialScene2>();
                scene.willStartAnimationPrefab = Prefab.Make("Tutorial/WillBedAnimation", bed =>
                {
                    BuildTutorialAnimation(bed, "Scene_9_3");
                    // Where the hero gets up, in front of the bed.
                    Child(bed, "WillStartPoint", new Vector3(0f, -30f));
                });
                scene.greenOldManPrefab = oldMan;
                scene.greenOldManReferencePrefab = Prefab.Make("Tutorial/GreenOldManSitting", sitting => BuildTutorialAnimation(sitting, "StandFromBed"));
                scene.firstVisitorPrefab = Resources.Load<GameObject>("Visitors/Villager");
                scene.secondVisitorPrefab = Resources.Load<GameObject>("Visitors/Farmer");
                scene.thirdVisitorPrefab = Resources.Load<GameObject>("Visitors/Traveller");
                scene.papersSprite = Resources.Load<Sprite>("Tutorial/Papers");
            });

            Prefab.Make("Tutorial/Scenes/Scene3", go =>
            {
                TutorialScene3 scene = go.AddComponent<TutorialScene3>();
                scene.dungeonPrefab = Prefab.Make("Tutorial/Dungeon2", BuildSecondTutorialDungeon);
                scene.greenOldManPrefab = oldMan;
                scene.firstLevelDoor = Resources.Load<GameObject>(DungeonGenerator.EntranceDoorPath);
                scene.pendantShortcutScrollPrefab = Prefab.Make("Tutorial/PendantShortcutScroll", scroll => scroll.AddComponent<SpriteRenderer>());
                scene.sparkles = Prefab.Make("Tutorial/Sparkles", sparkles => sparkles.AddComponent<ParticleSystem>());
                scene.darkLayer = Resources.Load<Sprite>("Tutorial/DarkLayer");
                scene.diagramSprite = Resources.Load<Sprite>("Tutorial/Diagram");
                scene.pendantHint = Resources.Load<Sprite>("Tutorial/PendantHint");
            });
        }

        /// <summary>
        /// A figure the tutorial plays in place of the hero or the old man: its animator, whose states named here
        /// tell the scene when they are left, and its sprite.
        /// </summary>
        static void BuildTutorialAnimation(GameObject go, params string[] states)
        {
            go.AddComponent<Animator>();
            SMAnimatorHandler handler = go.AddComponent<SMAnimatorHandler>();
            handler.names = new List<string>(states);
            handler.nameHashes = handler.names.ConvertAll(Animator.StringToHash);
            Child(go, "Art", typeof(SpriteRenderer));
        }

        // The old man who guides the tutorial: a scripted figure the hero talks to through his trigger.
        static void BuildGreenOldMan(GameObject go)
        {
            ActorParts(go, "GreenGrandpa", "GreenGrandpa");
            Trigger(go, ActionTrigger.ActionTriggerType.instantActionTrigger);
        }

        /// <summary>
        /// The first dungeon: eight rooms. The first holds the scroll that tells how to move (its animator and
        /// particles on the background); the hero finds the potion (its spot) where his weapons wake up (the sixth
        /// room), before the room of the slime that appears at once (the fifth); the last has the warps that bring
        /// slimes until the hero falls.
        /// </summary>
        static void BuildFirstTutorialDungeon(GameObject go)
        {
            List<DungeonRoom> rooms = BuildTutorialRooms(go, 0, 1, 2, 3, 5, 4, 6, 7);
            GameObject scroll = Child(rooms[0].transform.GetChild(1).gameObject, "Scroll", new Vector3(0f, 40f), typeof(Animator));
            Child(scroll, "Particles", typeof(ParticleSystem));

            DungeonRoomInfo.EnemyPack slime = new DungeonRoomInfo.EnemyPack();
            slime.spawns.Add(new DungeonRoomInfo.EnemySpawn { index = 5 * (RoomFloorWidth / RoomTileSize) + 14, enemy = new PrefabSpawnInfo { name = "Slime" } });
            rooms[4].roomInfo.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack> { slime };

            Child(rooms[5].transform.GetChild(4).gameObject, "PotionSpot", new Vector3(40f, 0f));

            for (int i = 0; i < 2; i++)
            {
                GameObject warp = Child(rooms[7].transform.GetChild(3).gameObject, "Warp" + i, new Vector3(-120f + 240f * i, 40f), typeof(Animator));
                EnemyWarpSpawner spawner = warp.AddComponent<EnemyWarpSpawner>();
                spawner.golemSpawnNamesPack = new List<string> { "Slime" };
                spawner.enemiesToSpawn = -1;
                spawner.maxConcurrentEnemies = 2;
                spawner.spawnEffect = Child(warp, "Effect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            }
        }

        /// <summary>
        /// The second dungeon: seven rooms in a row, the last the camp of the merchant Pete and his minion (the
        /// figures the hero talks to, then the spots of the vines, roots and teethstones left there).
        /// </summary>
        static void BuildSecondTutorialDungeon(GameObject go)
        {
            List<DungeonRoom> rooms = BuildTutorialRooms(go, 0, 1, 2, 3, 4, 5, 6);
            DungeonRoomInfo.EnemyPack slimes = new DungeonRoomInfo.EnemyPack();
            slimes.spawns.Add(new DungeonRoomInfo.EnemySpawn { index = 4 * (RoomFloorWidth / RoomTileSize) + 6, enemy = new PrefabSpawnInfo { name = "Slime" } });
            rooms[2].roomInfo.enemiesSpawnPacks = new List<DungeonRoomInfo.EnemyPack> { slimes };

            GameObject camp = rooms[6].transform.GetChild(3).gameObject;
            GameObject characters = Child(camp, "Characters", new Vector3(0f, 40f));
            CampFigure<CrazyPeteChecker>(characters, "Pete", new Vector3(-30f, 0f), "SendOnClickPete");
            CampFigure<CrazyPeteChecker>(characters, "Minion", new Vector3(30f, 0f), "SendOnClickMinion");
            Child(camp, "Campfire", new Vector3(0f, 0f), typeof(SpriteRenderer));
            Child(camp, "VineSpot", new Vector3(-80f, -40f));
            Child(camp, "RootSpot", new Vector3(0f, -60f));
            Child(camp, "TeethstoneSpot", new Vector3(80f, -40f));
        }

        static void CampFigure<T>(GameObject parent, string name, Vector3 position, string onAction) where T : Component
        {
            GameObject figure = Child(parent, name, position, typeof(SpriteRenderer));
            T checker = figure.AddComponent<T>();
            Calls(Trigger(figure, ActionTrigger.ActionTriggerType.instantActionTrigger, figure), checker, onAction);
        }

        /// <summary>
        /// Rooms of the Golem dungeon (child i is room i) in a row from west to east in the order of the path given,
        /// each joined to the next by its east and west doors; the path's first is the floor's first room (its west
        /// side takes the door the hero comes in by), its last the floor's end.
        /// </summary>
        static List<DungeonRoom> BuildTutorialRooms(GameObject go, params int[] path)
        {
            int count = path.Length;
            var rooms = new List<DungeonRoom>();
            for (int i = 0; i < count; i++)
            {
                int index = System.Array.IndexOf(path, i);
                GameObject roomObject = Child(go, "Room" + i, new Vector3(RoomFloorWidth * 1.5f * index, 0f));
                DungeonRoom room = roomObject.AddComponent<DungeonRoom>();
                room.roomInfo = new DungeonRoomInfo { culture = ItemMaster.Culture.Golem, name = "Tutorial_" + i, canContainChampion = false };
                room.isInit = index == 0;
                room.isEnd = index == count - 1;
                BuildRoomParts(roomObject, room, side =>
                {
                    bool joined = side == DungeonLevelBlueprint.West && index > 0 || side == DungeonLevelBlueprint.East && index < count - 1;
                    return joined ? RoomDoor<DungeonDoor>(roomObject, side) : null;
                });
                Child(roomObject, "Props").transform.SetSiblingIndex(3);
                Child(roomObject, "Spots").transform.SetSiblingIndex(4);
                rooms.Add(room);
            }

            for (int i = 0; i + 1 < count; i++)
            {
                DungeonGenerator.Join(rooms[path[i]].roomDoors[DungeonLevelBlueprint.East], rooms[path[i + 1]].roomDoors[DungeonLevelBlueprint.West]);
            }
            return rooms;
        }
    }
}
