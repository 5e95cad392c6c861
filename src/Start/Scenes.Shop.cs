// The start's shop and village: the objects AddShop puts into the "Town" scene (ShopManager, its visitor
// generator and agent system, VillageManager with the town's interactives, the town's navigation map) and the
// prefabs RegisterShop makes (the shop of each level with its showcases, cash point, queues, chests, sales box
// and the diagram of the dungeons beaten; beds, bed chests and cash machines; the visitors; the item stack).
// Positions are in the game's units. AddManagersTown puts the town people's panels among the managers' GUI
// (blacksmith, witch, rival, hawker, banker, town board, decorations, quests, the day's results, the diagram)
// with the prefabs those panels instantiate, and the shop's inventory panels (a showcase's, the sales box's).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        // The shop interior lies north of the village, as its own room of the town.
        static readonly Vector3 ShopOrigin = new Vector3(0f, 1000f, 0f);
        const int ShopLevels = 5;

        static partial void RegisterShop()
        {
            RegisteredPrefabs.Add(Prefab.Make("ItemStack", BuildItemStack));
            for (int level = 0; level < ShopLevels; level++)
            {
                int l = level;
                Prefab.Make("Shop/Shop_Lvl" + l, go => BuildShop(go, l));
                Prefab.Make("Shop/Bed_Lvl" + l, BuildBed);
                Prefab.Make("Shop/Bed_Chest_Lvl" + l, go => BuildChest(go, Chest.chestType.WOOD));
                Prefab.Make("Shop/CashMachine_Lvl" + l, BuildCashMachine);
            }
            Prefab.Make("Dialogs/PopularityDecrement", BuildPopularityDecrement);
            Prefab.Make("Actionable/InstantAction", go => BuildActionPrompt(go, 1));
            Prefab.Make("Actionable/ChargedAction", go => BuildActionPrompt(go, 0));
            Prefab.Make("Actionable/ChargeAction", BuildChargeFill);
            Prefab.Make("Visitors/Villager", go => BuildVisitor(go, "Villager", 0f));
            Prefab.Make("Visitors/Farmer", go => BuildVisitor(go, "Farmer", 0f));
            Prefab.Make("Visitors/Traveller", go => BuildVisitor(go, "Traveller", 0f));
            Prefab.Make("Visitors/Noble", go => BuildVisitor(go, "Noble", 0.2f));
            Prefab.Make("Visitors/Thief", BuildThief);
            Prefab.Make("Visitors/QuestVisitor", BuildQuestVisitor);
            Prefab.Make("Shop/ShopHelper", BuildShopHelper);
            var offsets = ScriptableObject.CreateInstance<FakeIdleOffsetDatabase>();
            offsets.data = new List<FakeIdleOffsetDatabase.FakeIdleOffset>();
            Resources.RegisterAsset("FakeIdleOffsetDatabase", offsets);
            RegisterTownPeople();
        }

        static partial void AddShop()
        {
            var nav = new GameObject("PolyNav");
            nav.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 4000f);
            nav.AddComponent<PolyNav2D>();
            new GameObject("AgentSystem").AddComponent<AgentSystem>();
            var itemCanvas = new GameObject("ItemCanvas");
            itemCanvas.tag = "ItemCanvas";

            // Built inactive so that the triggers wake with their interactives set.
            var village = new GameObject("Village");
            village.SetActive(false);
            var shopDoor = Child(village, "ShopDoor", new Vector3(0f, 60f));
            var villageEntranceDoor = Trigger(shopDoor, ActionTrigger.ActionTriggerType.instantActionTrigger);
            var shopObject = new GameObject("ShopManager");
            var generator = Child(shopObject, "VisitorGenerator").AddComponent<VisitorGenerator>();
            generator.questVisitorPrefab = Resources.Load<Agent>("Visitors/QuestVisitor");
            generator.visitorGeneration = new List<VisitorGenerator.VisitorGenerationParams>
            {
                VisitorParams("Visitors/Villager", 0), VisitorParams("Visitors/Farmer", 0),
                VisitorParams("Visitors/Traveller", 0), VisitorParams("Visitors/Noble", 1), VisitorParams("Visitors/Thief", 0)
            };
            generator.questVisitors = new List<VisitorGenerator.QuestVisitorGenerationParams>
            {
                QuestParams("QuestMerchant", ItemMaster.Culture.Merchant, QuestVisitorMind.QuestVisitorType.Merchant, true),
                QuestParams("QuestAdventurer", ItemMaster.Culture.Merchant, QuestVisitorMind.QuestVisitorType.Hero, false),
                QuestParams("QuestMiner", ItemMaster.Culture.Golem, QuestVisitorMind.QuestVisitorType.Merchant, true)
            };
            var shop = shopObject.AddComponent<ShopManager>();
            shop.visitorGenerator = generator;
            shop.villageEntranceDoor = villageEntranceDoor;
            shop.environment = village;
            shop.shopHelperPrefab = Resources.Load<GameObject>("Shop/ShopHelper");

            var manager = village.AddComponent<VillageManager>();
            manager.willShopOutdoorEntrancePoint = Child(village, "WillShopOutdoorEntrancePoint", new Vector3(0f, 40f));
            manager.dungeonEntrancePoint = Child(village, "DungeonEntrancePoint", new Vector3(0f, 400f));
            manager.villageEntrancePointEast = Child(village, "VillageEntrancePointEast", new Vector3(400f, 0f));
            manager.lastVillageEntrancePoint = Child(village, "LastVillageEntrancePoint", new Vector3(0f, -300f));
            village.AddComponent<NightTownInstanceHandler>();
            manager.Blacksmith = Shopkeeper<BlackSmithInteractive>(village, "Blacksmith", new Vector3(-200f, 100f));
            manager.Witch = Shopkeeper<WitchInteractive>(village, "Witch", new Vector3(200f, 100f));
            // The witch asks whether it is potions or enchantments; her pet keeps to her corner.
            var witch = manager.Witch.GetComponent<WitchInteractive>();
            witch.I2SelectionKey = "GUI/WITCH_SELECTION";
            witch.I2SelectionFirstOptionKey = "GUI/WITCH_OPTION_POTIONS";
            witch.I2SelectionSecondOptionKey = "GUI/WITCH_OPTION_ENCHANTMENTS";
            witch.witchPet = Art(manager.Witch, "WitchPet", new Vector3(20f, -10f)).gameObject;
            witch.petAllowedArea = new Rect(170f, 70f, 60f, 60f);
            manager.Rival = Shopkeeper<RivalInteractive>(village, "Rival", new Vector3(200f, -100f));
            var hawker = Shopkeeper<HawkerInteractive>(village, "Hawker", new Vector3(-200f, -100f));
            hawker.GetComponent<HawkerInteractive>().initTrigger = hawker.GetComponent<ActionTrigger>();
            manager.Hawker = hawker;
            manager.Banker = Child(village, "Banker", new Vector3(100f, -200f));
            Trigger(manager.Banker, ActionTrigger.ActionTriggerType.instantActionTrigger, manager.Banker);
            var banker = manager.Banker.AddComponent<BankerInteractive>();
            banker.citizenName = "Banker";
            banker.I2KeyUnlock = "GUI/BANKER_UNLOCK";
            banker.I2KeyCannotInvest = "GUI/BANKER_CANNOT_INVEST";
            banker.I2KeyAlreadyInvested = "GUI/BANKER_ALREADY_INVESTED";
            banker.I2KeyAlreadyGathered = "GUI/BANKER_ALREADY_GATHERED";
            // The town board asks whether it is the staff or the shop's upgrades.
            var board = Shopkeeper<TownBoardInteractive>(village, "TownBoard", new Vector3(60f, 80f)).GetComponent<TownBoardInteractive>();
            board.I2SelectionKey = "GUI/TOWNBOARD_SELECTION";
            board.I2SelectionFirstOptionKey = "GUI/TOWNBOARD_OPTION_STAFF";
            board.I2SelectionSecondOptionKey = "GUI/TOWNBOARD_OPTION_SHOP";
            manager.BlockedBlacksmith = Child(village, "BlockedBlacksmith", new Vector3(-200f, 100f));
            manager.BlockedWitch = Child(village, "BlockedWitch", new Vector3(200f, 100f));
            manager.BlockedRival = Child(village, "BlockedRival", new Vector3(200f, -100f));
            manager.BlockedHawker = Child(village, "BlockedHawker", new Vector3(-200f, -100f));
            manager.BlockedBanker = Child(village, "BlockedBanker", new Vector3(100f, -200f));
            village.SetActive(true);
        }

        static ActionTrigger Trigger(GameObject go, ActionTrigger.ActionTriggerType type, GameObject actionable = null)
        {
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var trigger = go.AddComponent<ActionTrigger>();
            trigger.type = type;
            trigger.actionableHolder = actionable;
            return trigger;
        }

        // A call the prefab's trigger makes when the hero acts on it (see TriggerCalls).
        static void Calls(ActionTrigger trigger, Component target, string method)
        {
            var calls = trigger.GetComponent<TriggerCalls>() ?? trigger.gameObject.AddComponent<TriggerCalls>();
            calls.calls.Add(new TriggerCalls.Call { trigger = trigger, target = target, method = method });
        }

        // A sprite and its depth orderer on one object, as every orderer reads the SpriteRenderer beside it.
        static SpriteDepthOrderRender Art(GameObject parent, string name, Vector3 localPosition = default(Vector3))
        {
            var go = Child(parent, name, localPosition);
            go.AddComponent<SpriteRenderer>();
            return go.AddComponent<SpriteDepthOrderRender>();
        }

        static GameObject Shopkeeper<T>(GameObject village, string name, Vector3 position) where T : ShopkeeperInteractive
        {
            var go = Child(village, name, position);
            var stand = Trigger(go, ActionTrigger.ActionTriggerType.instantActionTrigger, go);
            var keeper = go.AddComponent<T>();
            keeper.stand = stand;
            keeper.citizenName = name;
            // The townsfolk's first words when hired, then one of their greetings.
            string key = "GUI/" + name.ToUpper();
            if (typeof(T) != typeof(TownBoardInteractive))
            {
                keeper.I2UnlockGreetingPrefix = key + "_UNLOCK";
                keeper.I2GreetingPrefix = key + "_GREETING_1";
            }
            keeper.gameObjectWarningSignal = Child(go, "WarningSignal", new Vector3(0f, 30f));
            return go;
        }

        static VisitorGenerator.VisitorGenerationParams VisitorParams(string prefab, int minShopLevel)
        {
            return new VisitorGenerator.VisitorGenerationParams { agent = Resources.Load<Agent>(prefab), minShopLvl = minShopLevel, weight = 1f };
        }

        static VisitorGenerator.QuestVisitorGenerationParams QuestParams(string controller, ItemMaster.Culture culture, QuestVisitorMind.QuestVisitorType type, bool isMale)
        {
            return new VisitorGenerator.QuestVisitorGenerationParams
            {
                runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Visitors/" + controller),
                culture = culture, questVisitorType = type, weight = 1f, isMale = isMale
            };
        }

        static void BuildItemStack(GameObject go)
        {
            var stack = go.AddComponent<ItemStack>();
            stack.pickOnWalk = go.AddComponent<PickOnWalk>();
            stack.itemArt = Child(go, "Art");
            var image = Art(stack.itemArt, "Image");
            stack.itemImage = image.GetComponent<SpriteRenderer>();
            stack.depthOrderer = image;
            stack.itemShadow = Art(go, "Shadow").GetComponent<SpriteRenderer>();
            stack.itemQuantityLabel = Child(stack.itemArt, "Quantity").AddComponent<Text>();
            // Where an equipment's in-game art hangs (Equipment.Init).
            Child(go, "Logic");
        }

        // The shop of a level: more showcases and chests as it grows. Slots, queues and points are laid out
        // around the shop's floor, a 320 x 360 sprite whose bounds the navigation map takes inside the shop.
        static void BuildShop(GameObject go, int level)
        {
            go.transform.position = ShopOrigin;
            var floor = go.AddComponent<SpriteRenderer>();
            floor.sprite = UnityEngine.Sprite.Create(new Texture2D(320, 360), new Rect(0f, 0f, 320f, 360f), new Vector2(0.5f, 0.5f), 1f);
            var refs = go.AddComponent<ShopReferences>();

            var cameraPoints = Child(go, "CameraPoints");
            refs.shopCameraPoint = Child(cameraPoints, "Shop").transform;
            refs.storageCameraPoint = Child(cameraPoints, "Storage", new Vector3(0f, 150f)).transform;
            refs.shopEntrancePoint = Child(go, "ShopEntrancePoint", new Vector3(0f, -70f)).transform;
            refs.shopExit = Child(go, "VisitorSpawnPoint", new Vector3(0f, -95f)).transform;
            refs.bedSpawnPoint = Child(go, "BedSpawnPoint", new Vector3(90f, 150f)).transform;
            refs.shopHelperStartPoint = Child(go, "ShopHelperStartPoint", new Vector3(-100f, -20f)).transform;

            var doorRoot = Child(go, "Shop_Door", new Vector3(0f, -90f));
            Art(doorRoot, "Door_Sprite");
            // The door between the shop and its storage, where the camera swaps between the two.
            Child(go, "StorageDoor", new Vector3(0f, 120f)).AddComponent<DoorToStorageCameraSwap>();
            var doorGo = Child(doorRoot, "LevelDoor _Down");
            var door = doorGo.AddComponent<ShopEntranceDoor>();
            door.doorAnimator = doorGo.AddComponent<Animator>();
            Calls(Trigger(doorGo, ActionTrigger.ActionTriggerType.instantActionTrigger, doorGo), door, "ExitShop");
            Calls(Trigger(doorGo, ActionTrigger.ActionTriggerType.longPressedActionTrigger, doorGo), door, "SwapShopOpenOrClose");
            refs.shopEntranceDoor = door;

            // The cash counter: the point visitors pay at is the first place of the queue.
            var cashRoot = Child(go, "CashPoint", new Vector3(70f, -30f));
            var logic = Child(cashRoot, "Logic");
            var table = Art(logic, "Table");
            refs.cashTableOrderer = table;
            var cashGo = Child(logic, "Cash", new Vector3(0f, -12f));
            refs.shopCash = cashGo.AddComponent<CashPoint>();
            Calls(Trigger(cashGo, ActionTrigger.ActionTriggerType.instantActionTrigger, cashGo), refs.shopCash, "TryToSellItem");
            Child(logic, "Item_Cash_Point", new Vector3(0f, 6f));
            refs.cashMachineSpawnPoint = Child(cashRoot, "CashMachineSpawnPoint", new Vector3(10f, 4f)).transform;
            refs.queuePoints = new List<TargetPoint> { refs.shopCash };
            var queue = Child(go, "QueuePoints");
            for (int i = 1; i < 5; i++)
            {
                refs.queuePoints.Add(Child(queue, "Queue" + i, new Vector3(70f, -42f - 14f * i)).AddComponent<TargetPoint>());
            }

            var questRoot = Child(go, "QuestPoint", new Vector3(-90f, 30f));
            var stool = Child(questRoot, "Stool");
            refs.shopQuest = stool.AddComponent<QuestPoint>();
            Trigger(stool, ActionTrigger.ActionTriggerType.instantActionTrigger, stool);
            refs.queueQuestPoints = new List<TargetPoint> { refs.shopQuest };
            var questQueue = Child(go, "QuestQueuePoints");
            for (int i = 1; i < 3; i++)
            {
                refs.queueQuestPoints.Add(Child(questQueue, "QuestQueue" + i, new Vector3(-90f, 30f - 14f * i)).AddComponent<TargetPoint>());
            }

            refs.interestPoints = new List<TargetPoint>();
            var interest = Child(go, "InterestPoints");
            Vector3[] interestPositions = { new Vector3(-60f, -40f), new Vector3(-20f, 60f), new Vector3(40f, 50f), new Vector3(20f, -50f) };
            for (int i = 0; i < interestPositions.Length; i++)
            {
                refs.interestPoints.Add(Child(interest, "Point" + i, interestPositions[i]).AddComponent<TargetPoint>());
            }

            // Two showcases, one more per level; from level 2 the last one is the noble visitors' cool one. The first
            // is a table of three (the tutorial and the trailer lay out its three places).
            refs.shopShowcases = new List<Showcase>();
            var showcases = Child(go, "Showcases");
            int showcaseCount = 2 + level;
            for (int i = 0; i < showcaseCount; i++)
            {
                bool cool = level >= 2 && i == showcaseCount - 1;
                refs.shopShowcases.Add(BuildShowcase(Child(showcases, "Showcase" + i, new Vector3(-60f + 40f * i, 10f)), cool ? Showcase.Type.Slot2x1 : i == 0 ? Showcase.Type.Slot1x3 : Showcase.Type.Slot1x1, cool));
            }

            refs.shopChests = new List<Chest>();
            var storage = Child(go, "Storage", new Vector3(0f, 150f));
            for (int i = 0; i < 1 + level; i++)
            {
                var chestGo = Child(storage, "Chest" + i, new Vector3(-60f + 30f * i, 0f));
                BuildChest(chestGo, Chest.chestType.SHOP);
                refs.shopChests.Add(chestGo.GetComponent<Chest>());
            }

            var helperChest = Child(storage, "HelperChest", new Vector3(90f, 0f));
            BuildChest(helperChest, Chest.chestType.SHOP);
            refs.shopHelperChest = helperChest.GetComponent<Chest>();

            var salesBoxRoot = Child(go, "SalesBox", new Vector3(-90f, -60f));
            var salesBoxGo = Child(salesBoxRoot, "Box");
            BuildChest(salesBoxGo, Chest.chestType.WOOD);
            refs.salesBox = salesBoxGo.GetComponent<Chest>();
            Child(salesBoxGo, "VisitorPoint", new Vector3(0f, -14f)).AddComponent<TargetPoint>();

            refs.shopDecorativeSlots = new List<DecorativeSlot>();
            var decorations = Child(go, "DecorativeSlots");
            for (int i = 0; i < 2; i++)
            {
                var slotGo = Child(decorations, "Slot" + i, new Vector3(-100f + 200f * i, 80f));
                var slot = slotGo.AddComponent<DecorativeSlot>();
                slot.place = i == 0 ? DecorativeItemMaster.DecorationPlace.Table : DecorativeItemMaster.DecorationPlace.Wall;
                slot.trigger = Trigger(slotGo, ActionTrigger.ActionTriggerType.instantActionTrigger, slotGo);
                Calls(slot.trigger, slot, "OnWillInteract");
                slot.depthOrderer = Art(slotGo, "Base");
                slot.spriteDepthOrder = Art(slotGo, "Selector");
                slot.spriteRenderer = slot.spriteDepthOrder.GetComponent<SpriteRenderer>();
                refs.shopDecorativeSlots.Add(slot);
            }

            // The diagram of the dungeons beaten, on the wall: the hero reads it.
            var diagramGo = Child(go, "Diagram", new Vector3(-50f, 90f));
            var diagram = diagramGo.AddComponent<DiagramInteractive>();
            diagram.WarningSignal = Child(diagramGo, "WarningSignal", new Vector3(0f, 30f));
            Calls(Trigger(diagramGo, ActionTrigger.ActionTriggerType.instantActionTrigger, diagramGo), diagram, "ShowDiagram");
        }

        // A stand with its slots: each slot has the anchor the stack sits on, the point a visitor stands at and
        // the price labels, one per digit count.
        static Showcase BuildShowcase(GameObject go, Showcase.Type type, bool cool)
        {
            var showcase = go.AddComponent<Showcase>();
            showcase.type = type;
            showcase.isFancy = cool;
            Calls(Trigger(go, ActionTrigger.ActionTriggerType.instantActionTrigger, go), showcase, "Open");
            var stand = Art(go, "Stand");
            showcase.itemPositions = new List<ShowcaseSlot>();
            for (int i = 0; i < (int)type; i++)
            {
                var slotRoot = Child(go, "Slot" + i, new Vector3(12f * i, 0f));
                var slot = new ShowcaseSlot { isCool = cool, canPick = true, spriteDepthOrder = stand };
                slot.itemPosition = Child(slotRoot, "ItemPosition", new Vector3(0f, 8f)).transform;
                slot.point = Child(slotRoot, "VisitorPoint", new Vector3(0f, -16f)).AddComponent<TargetPoint>();
                var labels = Child(slotRoot, "PriceLabels", new Vector3(0f, 20f));
                slot.priceLabelsParent = labels.transform;
                var rect = Child(labels, "Labels");
                slot.priceLabelsRectParent = rect.AddComponent<RectTransform>();
                for (int digits = 1; digits <= 5; digits++)
                {
                    Art(rect, "Label" + digits).gameObject.SetActive(false);
                }
                slot.textPrice = Child(rect, "Price").AddComponent<Text>();
                showcase.itemPositions.Add(slot);
            }
            return showcase;
        }

        static void BuildChest(GameObject go, Chest.chestType type)
        {
            go.AddComponent<Animator>();
            go.AddComponent<BoxCollider2D>();
            Art(go, "Art");
            var trigger = Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go);
            var chest = go.AddComponent<Chest>();
            Calls(trigger, chest, "OpenChest");
            chest.type = type;
            // The prefab's size: Chest has no parameterless constructor, so its field initialisers don't run.
            chest.capacity = 28;
            chest.chestOpenAtStart = true;
            chest.allwaysUnlocked = true;
            chest.canContainEffects = true;
        }

        static void BuildBed(GameObject go)
        {
            go.AddComponent<Animator>();
            go.AddComponent<SMAnimatorHandler>().names = new List<string> { "Bed_WakeUp" };
            go.GetComponent<SMAnimatorHandler>().nameHashes = new List<int> { Animator.StringToHash("Bed_WakeUp") };
            Art(go, "Art");
            var trigger = Trigger(Child(go, "Trigger"), ActionTrigger.ActionTriggerType.longPressedActionTrigger, go);
            Calls(trigger, go.AddComponent<Bed>(), "SleepInBed");
            Child(go, "WillStartPoint", new Vector3(0f, -30f));
            Child(go, "BedChestStartPoint", new Vector3(-30f, 0f));
        }

        static void BuildCashMachine(GameObject go)
        {
            go.AddComponent<Animator>();
            Art(go, "Art");
        }

        // The popup a sale above the item's value shows over the counter: its first child holds the item's
        // image, a text tells how popularity fell.
        static void BuildPopularityDecrement(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            var icon = Child(go, "Icon");
            icon.AddComponent<RectTransform>();
            icon.AddComponent<Image>();
            var text = Child(go, "Text");
            text.AddComponent<RectTransform>();
            text.AddComponent<Text>();
        }

        // The prompt an ActionTrigger shows over its interactive: the typed text in a layout (child 1 for an
        // instant action, child 0 for a charged one) followed by the button's image.
        static void BuildActionPrompt(GameObject go, int layoutIndex)
        {
            go.AddComponent<RectTransform>();
            if (layoutIndex == 1)
            {
                RectChild(go, "Background").gameObject.AddComponent<Image>();
            }
            var layout = RectChild(go, "Layout").gameObject;
            layout.AddComponent<HorizontalLayoutGroup>();
            var text = RectChild(layout, "Text").gameObject;
            text.AddComponent<Text>();
            text.AddComponent<AutomaticTyper>();
            RectChild(go, "Button").gameObject.AddComponent<Image>();
        }

        // The fill shown while an action is held: its third child is the filling image.
        static void BuildChargeFill(GameObject go)
        {
            go.AddComponent<RectTransform>();
            RectChild(go, "Background").gameObject.AddComponent<Image>();
            RectChild(go, "Frame").gameObject.AddComponent<Image>();
            RectChild(go, "Fill").gameObject.AddComponent<Image>();
        }

        // A visitor as VisitorAnimations lays it out: art (child 0) with the body sprite (0), the shadow (1)
        // and the bubble (2: its animator, the bubble art with the sprite shown in it); the editor's Reset
        // then fills the components' references from that layout.
        static void BuildVisitorBody(GameObject go, string controller)
        {
            go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Visitors/" + controller);
            go.GetComponent<PolyNavAgent>().maxSpeed = 60f;
            go.GetComponent<PolyNavAgent>().stoppingDistance = 1f;
            var art = Child(go, "Art");
            Art(art, "Body");
            Art(art, "Shadow");
            var bubble = Child(art, "Bubble", new Vector3(0f, 30f));
            bubble.AddComponent<Animator>();
            var handler = bubble.AddComponent<SMAnimatorHandler>();
            handler.names = new List<string> { "TalkThinking", "TalkTooCheap", "TalkCheap", "TalkExpensive", "TalkTooExpensive", "TalkAngry", "Warning", "Waiting" };
            handler.nameHashes = handler.names.ConvertAll(Animator.StringToHash);
            var bubbleArt = Child(bubble, "BubbleArt");
            Child(bubbleArt, "Frame").AddComponent<SpriteRenderer>();
            Child(bubbleArt, "Content").AddComponent<SpriteRenderer>();
            go.AddComponent<VisitorAnimations>();
            go.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
        }

        static void BuildVisitor(GameObject go, string controller, float overprice)
        {
            go.AddComponent<Visitor>();
            BuildVisitorBody(go, controller);
            var mind = go.GetComponent<VisitorMind>();
            mind.visitShowcase = true;
            mind.interestedIn = VisitorMind.ItemCategory.AllItems;
            mind.visitSalesBox = true;
            mind.visitSalesBoxProb = 0.2f;
            mind.maxWaitingTime = 20f;
            // The noble pays over the value and only looks at the cool showcases.
            mind.overprice = overprice;
            mind.visitOnlyCoolShowcase = overprice > 0f;
        }

        static void BuildThief(GameObject go)
        {
            go.AddComponent<Thief>();
            BuildVisitorBody(go, "Thief");
            var catcher = Child(go, "CaughtTrigger");
            catcher.AddComponent<CircleCollider2D>().isTrigger = true;
            catcher.AddComponent<ThiefCatcher>();
            var mind = go.GetComponent<ThiefVisitorMind>();
            mind.adviseRadius = 80f;
            mind.robRadius = 12f;
            mind.stealShowcase = true;
            mind.CaughtHUD = Child(go, "CaughtHUD", new Vector3(0f, 40f));
            Child(mind.CaughtHUD, "Text").AddComponent<MeshRenderer>();
            mind.CaughtHUD.SetActive(false);
            mind.caughtParticles = Child(go, "CaughtParticles");
            mind.caughtParticles.AddComponent<ParticleSystem>();
        }

        // The helper who stands in the shop in the mornings and offers to guard it; talking to him goes
        // through his employer child's trigger.
        static void BuildShopHelper(GameObject go)
        {
            go.AddComponent<ShopHelper>();
            BuildVisitorBody(go, "ShopHelper");
            var employerGo = Child(go, "Employer");
            var talk = Trigger(employerGo, ActionTrigger.ActionTriggerType.instantActionTrigger, employerGo);
            var employer = employerGo.AddComponent<ShopHelperEmployer>();
            Calls(talk, employer, "OnWillInteract");
            employer.gameObjectWarningSignal = Child(employerGo, "WarningSignal", new Vector3(0f, 30f));
        }

        static void BuildQuestVisitor(GameObject go)
        {
            go.AddComponent<QuestVisitor>();
            BuildVisitorBody(go, "QuestMerchant");
        }

        // ---------------------------------------------------------------------------------------------------
        // The town's people: their GUI panels, which live with the managers under GUIManager's canvas
        // (AddManagersTown), and the prefabs those panels instantiate.
        // ---------------------------------------------------------------------------------------------------

        const string ConfirmationPrefab = "GUI/ShoperConfirmationPanel";
        static InventorySlotGUIData townSlotData;

        static void RegisterTownPeople()
        {
            Prefab.Make(ConfirmationPrefab, BuildShoperConfirmation);
            Prefab.Make("Items/Arrows", go => go.AddComponent<RectTransform>());
            // The rows of the day's results: an item sold (its image first), an item of the sales box or the
            // helper, an item whose popularity changed (its image, then the arrow).
            Prefab.Make("GUI/ShopResults/ItemSold", go => TownFill(go.AddComponent<ShopResultItemSold>(), go));
            Prefab.Make("GUI/ShopResults/SalesBoxItemSold", go => RectChild(go, "Image").gameObject.AddComponent<Image>());
            Prefab.Make("GUI/ShopResults/PopularityChanged", go =>
            {
                RectChild(go, "Image").gameObject.AddComponent<Image>();
                RectChild(go, "Arrow").gameObject.AddComponent<Image>();
            });
            // Shared with other parts: made here only where no part has made them yet.
            if (Resources.Load<GameObject>("Tutorial/TutorialDialog") == null)
                Prefab.Make("Tutorial/TutorialDialog", go => BuildBubble(go, go.AddComponent<TutorialDialog>(), false));
            if (Resources.Load<GameObject>("Dialogs/DialogGUIWithButton") == null)
                Prefab.Make("Dialogs/DialogGUIWithButton", go => BuildBubble(go, go.AddComponent<DialogGUIWithButton>(), true));
        }

        static partial void AddManagersTown(GUIManager gui)
        {
            townSlotData = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            GameObject canvas = gui.gameObject;
            TownPanelField(gui, "blacksmithPanel", BuildBlacksmithPanel(canvas));
            TownPanelField(gui, "witchPanel", BuildWitchPanel(canvas));
            TownPanelField(gui, "rivalPanel", BuildRivalPanel(canvas));
            TownPanelField(gui, "hawkerPanel", BuildHawkerPanel(canvas));
            TownPanelField(gui, "bankerPanel", BuildBankerPanel(canvas));
            TownPanelField(gui, "townboardPanel", BuildTownBoardPanel(canvas));
            TownPanelField(gui, "decorativePanel", BuildDecorativePanel(canvas));
            TownPanelField(gui, "questPanel", BuildQuestPanel(canvas));
            TownPanelField(gui, "shopResultsPanel", BuildShopResultsPanel(canvas));
            TownPanelField(gui, "diagramPanel", BuildDiagramPanel(canvas));
            BuildShowcaseInventoryPanel(canvas);
            BuildSalesBoxInventoryPanel(canvas);
        }

        /// <summary>
        /// A showcase's panel (GUIManager.GoToShowcasePanel finds it among its children): the bag's slots beside the
        /// showcase's, as many as the largest showcase holds (2 x 2), each with its price label. Its animator's
        /// "Open" state lets it take input; the notebook's part sets its right neighbour.
        /// </summary>
        static void BuildShowcaseInventoryPanel(GameObject gui)
        {
            InventorySlotGUIData slotData = SlotData();
            GameObject content;
            ShowcaseInventoryPanel panel = BagPanel<ShowcaseInventoryPanel>(gui, "ShowcaseInventoryPanel", slotData, out content);
            GameObject showcase = Child(content, "Showcase", new Vector3(-120f, 0f), typeof(RectTransform));
            panel.showcaseSlots = new List<ShowcaseSlotGUI>();
            for (int i = 0; i < (int)Showcase.Type.Slot2x2; i++)
            {
                ShowcaseSlotGUI slot = Slot<ShowcaseSlotGUI>(showcase, "Slot" + i, slotData, ShowcaseSlotParts);
                slot.transform.localPosition = new Vector3(48f * (i % 2), -64f * (i / 2));
                panel.showcaseSlots.Add(slot);
            }
            panel.gameObject.SetActive(true);
        }

        // A showcase slot's parts: its popularity, the fancy showcases' crystal and the price label that its
        // GetReferences reads ("Showcase_Label_Image": the unit price, the coin, the total, the units). The unit
        // price's children are its six digits, the highest first, each a ButtonPrizeHandler: up adds the digit's
        // amount, down takes it, left and right go to the next digit; editing starts on the units. The panel
        // moves the selection between the slots and their labels itself.
        static void ShowcaseSlotParts(ShowcaseSlotGUI slot)
        {
            slot.GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.None };
            slot.popularityImage = Part<Image>(slot.gameObject, "Popularity");
            foreach (ItemPriceInfo.Popularity popularity in System.Enum.GetValues(typeof(ItemPriceInfo.Popularity)))
                slot.popularityImages.Add(Resources.Load<Sprite>("GUI/Showcase/" + popularity));
            slot.fancyCrystalImage = Part<Image>(slot.gameObject, "FancyCrystal");
            GameObject label = Part<Image>(slot.gameObject, "Showcase_Label_Image").gameObject;
            label.transform.localPosition = new Vector3(0f, -24f);
            label.AddComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.None };
            GameObject unitPrice = Part<Text>(label, "UnitPrice").gameObject;
            Part<Image>(label, "Coin");
            Part<Text>(label, "TotalPrice");
            Part<Text>(label, "Units");
            Button previous = null;
            for (int digit = 5; digit >= 0; digit--)
            {
                Button button = Child(unitPrice, "Digit" + digit, new Vector3(-8f * digit, 0f), typeof(Button)).GetComponent<Button>();
                button.gameObject.AddComponent<ButtonPrizeHandler>().moneyToAdd = (int)Mathf.Pow(10, digit);
                button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = previous };
                if (previous)
                    previous.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = previous.navigation.selectOnLeft, selectOnRight = button };
                previous = button;
            }
            // The last digit made is the units'.
            slot.gameObjectFirstPrizeUnit = previous.gameObject;
        }

        /// <summary>
        /// The shop's sales box (GUIManager.GoToSalesBox finds it among its children): the bag's slots beside the
        /// box's page of slots. Its animator's "Open" state lets it take input.
        /// </summary>
        static void BuildSalesBoxInventoryPanel(GameObject gui)
        {
            InventorySlotGUIData slotData = SlotData();
            GameObject content;
            SalesBoxInventoryPanel panel = BagPanel<SalesBoxInventoryPanel>(gui, "SalesBoxInventoryPanel", slotData, out content);
            panel.chestSlots = ChestSlots(content, slotData);
            panel.gameObject.SetActive(true);
        }

        // The panel was built inactive, so that each part wakes with its references set: it wakes now, active
        // (GUIManager.Start inits the active panels, which hide their "Content"), and GUIManager holds it. Each
        // panel has its own place, so that moving the selection never leads into another panel's buttons.
        static void TownPanelField(GUIManager gui, string field, Panel panel)
        {
            panel.transform.localPosition = new Vector3(1000f * panel.transform.GetSiblingIndex(), 0f);
            panel.gameObject.SetActive(true);
            GuiField(gui, field, panel);
        }

        // A serialized field of GUIManager that the scene sets.
        static void GuiField(GUIManager gui, string field, Object value)
        {
            typeof(GUIManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gui, value);
        }

        // A panel with its "Content"; an inventory panel takes input while its animator is in the "Open" state.
        static T TownPanel<T>(GameObject canvas, out GameObject content) where T : Panel
        {
            GameObject go = RectChild(canvas, typeof(T).Name).gameObject;
            go.SetActive(false);
            content = RectChild(go, "Content").gameObject;
            Animator animator = null;
            if (typeof(InventoryPanel).IsAssignableFrom(typeof(T)))
            {
                animator = InventoryPanelAnimator(go);
            }
            T panel = go.AddComponent<T>();
            if (animator)
                (panel as InventoryPanel).animator = animator;
            return panel;
        }

        // The parts a GUI component's prefab holds and its code reaches: each empty reference to a Text, an
        // Image, a nested GUI part... becomes a child named after the field (nested parts filled in turn);
        // sprites and sprite animations get placeholders. The bases' fields (Panel, InventoryPanel) are left.
        static void TownFill(Component part, GameObject parent)
        {
            for (System.Type t = part.GetType(); t != typeof(MonoBehaviour) && t != typeof(Panel) && t != typeof(InventoryPanel); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                        continue;
                    System.Type type = f.FieldType;
                    object value = f.GetValue(part);
                    if (value is Object && (Object)value != null)
                        continue;
                    // The shopkeepers' pop-up, below the panel's middle.
                    if (f.Name == "shoperConfirmationPanelPrefab")
                        f.SetValue(part, Resources.Load<GameObject>(ConfirmationPrefab));
                    else if (f.Name == "shoperConfirmationPanelInitialPos")
                        f.SetValue(part, new Vector2(0f, -150f));
                    else if (type == typeof(GameObject) && !f.Name.EndsWith("Prefab") && !f.Name.StartsWith("prefab"))
                        f.SetValue(part, RectChild(parent, f.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Panel).IsAssignableFrom(type))
                        f.SetValue(part, TownPart(parent, f.Name, type));
                    else if (type == typeof(Sprite))
                        f.SetValue(part, Resources.Load<Sprite>("GUI/" + f.Name));
                    else if (type == typeof(SpriteAnimationData))
                        f.SetValue(part, SpriteAnimation("GUI/" + f.Name));
                    else if (type == typeof(RichTextColorTable))
                        f.SetValue(part, ScriptableObject.CreateInstance<RichTextColorTable>());
                    else if (type == typeof(List<Sprite>) && (value == null || ((List<Sprite>)value).Count == 0))
                        f.SetValue(part, new List<Sprite> { Resources.Load<Sprite>("GUI/" + f.Name) });
                }
            }
        }

        static Component TownPart(GameObject parent, string name, System.Type type)
        {
            if (typeof(InventorySlotGUI).IsAssignableFrom(type))
                return TownSlot(parent, name, type);
            GameObject go = RectChild(parent, name).gameObject;
            if (type == typeof(I2.Loc.Localize))
            {
                var localize = go.AddComponent<I2.Loc.Localize>();
                localize.mTarget = go.AddComponent<Text>();
                return localize;
            }
            if (type == typeof(CustomScrollbar))
                go.AddComponent<Canvas>();
            if (type == typeof(ButtonPrizeHandler))
                go.AddComponent<Button>();
            Component part = go.GetComponent(type) ?? go.AddComponent(type);
            if (type.Assembly == typeof(GUIManager).Assembly)
                TownFill(part, go);
            return part;
        }

        // A slot with the children its GetReferences lays out; the selectable that the selectors select.
        static InventorySlotGUI TownSlot(GameObject parent, string name, System.Type type)
        {
            GameObject go = RectChild(parent, name).gameObject;
            // The selectors move the selection between their slots themselves.
            go.AddComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.None };
            var slot = (InventorySlotGUI)go.AddComponent(type);
            slot.data = townSlotData;
            slot.GetReferences();
            return slot;
        }

        static List<InventorySlotGUI> TownSlots(GameObject parent, int count, System.Type type)
        {
            var slots = new List<InventorySlotGUI>();
            for (int i = 0; i < count; i++)
                slots.Add(TownSlot(parent, "Slot" + i, type));
            return slots;
        }

        static List<CraftAnimationIngredient> TownIngredients(GameObject parent, int count)
        {
            var ingredients = new List<CraftAnimationIngredient>();
            for (int i = 0; i < count; i++)
                ingredients.Add((CraftAnimationIngredient)TownPart(parent, "Ingredient" + i, typeof(CraftAnimationIngredient)));
            return ingredients;
        }

        // Tabs for the selectors: each tab's first child is the part that rises when it is selected.
        static Transform TownTabs(GameObject parent, int count)
        {
            GameObject tabs = RectChild(parent, "Tabs").gameObject;
            for (int i = 0; i < count; i++)
                RectChild(RectChild(tabs, "Tab" + i).gameObject, "Image").gameObject.AddComponent<Image>();
            return tabs.transform;
        }

        // A grid of item slots (rows of four), its tabs, the selected tab's name and the scroll bar.
        static ItemSelector TownItemSelector(GameObject parent, int tabs, int slots)
        {
            GameObject go = RectChild(parent, "ItemSelector").gameObject;
            var selector = go.AddComponent<ItemSelector>();
            selector.tabsParent = TownTabs(go, tabs);
            selector.slots = TownSlots(go, slots, typeof(InventorySlotGUI));
            TownFill(selector, go);
            return selector;
        }

        // A recipe's or an offer's details: the item, its price and the rows of ingredients.
        static BuyDetailsPanel TownBuyDetails(GameObject parent)
        {
            GameObject go = RectChild(parent, "BuyDetails").gameObject;
            var details = go.AddComponent<BuyDetailsPanel>();
            for (int i = 0; i < 4; i++)
                details.ingredientSlots.Add((RequiredIngredientSlotGUI)TownPart(go, "Ingredient" + i, typeof(RequiredIngredientSlotGUI)));
            TownFill(details, go);
            return details;
        }

        // The message and yes/no pop-up of the shopkeepers' panels: the yes and no buttons answer it.
        static void BuildShoperConfirmation(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            var panel = go.AddComponent<ShoperConfirmationPanel>();
            GameObject text = RectChild(go, "Text").gameObject;
            panel.text = text.AddComponent<Text>();
            text.AddComponent<I2.Loc.Localize>().mTarget = panel.text;
            text.AddComponent<I2.Loc.LocalizationParamsManager>();
            // Yes to the left of no.
            panel.buttonAccept = TownAnswerButton(go, "Accept", -30f, out panel.imageAccept, out panel.textYes);
            panel.buttonCancel = TownAnswerButton(go, "Cancel", 30f, out panel.imageCancel, out panel.textNo);
            Calls(panel.buttonAccept, panel, "OnAccept");
            Calls(panel.buttonCancel, panel, "OnCancel");
            panel.animationYes = SpriteAnimation("GUI/Yes");
            panel.animationNo = SpriteAnimation("GUI/No");
        }

        static Button TownAnswerButton(GameObject parent, string name, float x, out Image animation, out Text text)
        {
            GameObject go = RectChild(parent, name).gameObject;
            go.transform.localPosition = new Vector3(x, -20f);
            Button button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            animation = RectChild(go, "Animation").gameObject.AddComponent<Image>();
            text = RectChild(go, "Text").gameObject.AddComponent<Text>();
            return button;
        }

        // A click on the button calls the method, as the prefab's persistent listener would.
        static void Calls(Button button, Component target, string method)
        {
            var calls = button.GetComponent<TriggerCalls>() ?? button.gameObject.AddComponent<TriggerCalls>();
            calls.calls.Add(new TriggerCalls.Call { button = button, target = target, method = method });
        }

        // ... and the end of the field's edit.
        static void Calls(InputField field, Component target, string method)
        {
            var calls = field.GetComponent<TriggerCalls>() ?? field.gameObject.AddComponent<TriggerCalls>();
            calls.calls.Add(new TriggerCalls.Call { field = field, target = target, method = method });
        }

        // A speech bubble: the tail (child 0), the background (child 1) with the text, which has its own
        // canvas group; the bubble with a button has the button's label before the text.
        static void BuildBubble(GameObject go, Component bubble, bool withButton)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            RectChild(go, "Tail").gameObject.AddComponent<Image>();
            GameObject background = RectChild(go, "Background").gameObject;
            background.AddComponent<Image>();
            if (withButton)
                RectChild(background, "Button").gameObject.AddComponent<Text>();
            GameObject text = RectChild(background, "Text").gameObject;
            text.AddComponent<Text>();
            text.AddComponent<CanvasGroup>();
        }

        static Panel BuildBlacksmithPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<BlacksmithPanel>(canvas, out content);
            // Six tabs (armour, short sword, big sword, spear, gloves, bow) over a common slot and two rows.
            GameObject selectorObject = RectChild(content, "ItemSelector").gameObject;
            var selector = selectorObject.AddComponent<TreeItemSelector>();
            selector.tabsParent = TownTabs(selectorObject, 6);
            selector.slots = TownSlots(selectorObject, 9, typeof(BlacksmithSlotGUI));
            TownFill(selector, selectorObject);
            panel.itemSelector = selector;
            panel.animationIngredients = TownIngredients(content, 4);
            TownFill(panel, content);
            return panel;
        }

        static Panel BuildWitchPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<WitchPanel>(canvas, out content);

            // The two views side by side.
            GameObject potionsObject = RectChild(content, "Potions").gameObject;
            potionsObject.transform.localPosition = new Vector3(-200f, 0f);
            var potions = potionsObject.AddComponent<WitchPotionsPanel>();
            potions.itemSelector = TownItemSelector(potionsObject, 0, 8);
            potions.buyDetailsPanel = TownBuyDetails(potionsObject);
            potions.animationIngredients = TownIngredients(potionsObject, 4);
            TownFill(potions, potionsObject);
            panel.panelWitchPotions = potions;

            GameObject enchantmentsObject = RectChild(content, "Enchantments").gameObject;
            enchantmentsObject.transform.localPosition = new Vector3(200f, 0f);
            var enchantments = enchantmentsObject.AddComponent<WitchEnchantmentsPanel>();
            enchantments.itemSelector = TownItemSelector(enchantmentsObject, 6, 8);
            enchantments.animationIngredients = TownIngredients(enchantmentsObject, 4);
            TownFill(enchantments, enchantmentsObject);
            panel.panelWitchEnchantments = enchantments;
            return panel;
        }

        static Panel BuildRivalPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<RivalPanel>(canvas, out content);
            // The five cultures' tabs and the lost weapons' tab.
            panel.itemSelector = TownItemSelector(content, 6, 8);
            panel.buyDetailsPanel = TownBuyDetails(content);
            TownFill(panel, content);
            return panel;
        }

        static Panel BuildHawkerPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<HawkerPanel>(canvas, out content);
            // A tab for each dungeon culture's decorations.
            panel.itemSelector = TownItemSelector(content, 4, 8);
            TownFill(panel, content);
            return panel;
        }

        static Panel BuildBankerPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<BankerPanel>(canvas, out content);
            panel.I2KeyInvestmentConfirmation = "GUI/BANKER_INVESTMENT_CONFIRMATION";
            panel.I2KeyMinimumInvestment = "GUI/BANKER_MINIMUM_INVESTMENT";
            panel.I2KeyInvestmentAccepted = "GUI/BANKER_INVESTMENT_ACCEPTED";
            panel.I2KeyGatherInfo = "GUI/BANKER_GATHER_INFO";
            panel.I2KeyGatherAccepted = "GUI/BANKER_GATHER_ACCEPTED";
            panel.I2KeyGatherCancel = "GUI/BANKER_GATHER_CANCEL";
            // The eight days shown from the investment's day, as GetDayReferences reads them: the first and
            // the last have no rate.
            GameObject days = RectChild(content, "Days").gameObject;
            for (int i = 0; i < 8; i++)
                TownBankerDay(days, "Day" + i, i > 0 && i < 7);
            panel.daysParent = (RectTransform)days.transform;
            panel.currentDayTransform = TownBankerDay(content, "CurrentDay", true).transform;
            // One button for each digit of the sum, from the highest; up adds its amount, down takes it.
            GameObject prizes = RectChild(content, "Prizes").gameObject;
            for (int digit = 4; digit >= 0; digit--)
            {
                var handler = (ButtonPrizeHandler)TownPart(prizes, "Digit" + digit, typeof(ButtonPrizeHandler));
                handler.transform.localPosition = new Vector3(-20f * digit, 0f);
                handler.GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Horizontal };
                handler.moneyToAdd = (int)Mathf.Pow(10, digit);
                panel.buttonPrizeHandlers.Add(handler);
            }
            TownFill(panel, content);
            return panel;
        }

        static GameObject TownBankerDay(GameObject parent, string name, bool withRate)
        {
            GameObject day = RectChild(parent, name).gameObject;
            RectChild(day, "Text - Month").gameObject.AddComponent<Text>();
            GameObject dayBase = RectChild(day, "Image - BankerDayBase").gameObject;
            dayBase.AddComponent<Image>();
            RectChild(dayBase, "Text - Day").gameObject.AddComponent<Text>();
            if (withRate)
            {
                RectChild(dayBase, "Image - BankerDay").gameObject.AddComponent<Image>();
                GameObject percentage = RectChild(dayBase, "Percentage").gameObject;
                RectChild(percentage, "Image - PercentageArrow").gameObject.AddComponent<Image>();
                RectChild(percentage, "Text - Percentage").gameObject.AddComponent<Text>();
                RectChild(dayBase, "Image - QuestionMark").gameObject.AddComponent<Image>();
            }
            return day;
        }

        static Panel BuildTownBoardPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<TownBoardPanel>(canvas, out content);

            // The two pages side by side.
            GameObject staffObject = RectChild(content, "Staff").gameObject;
            staffObject.transform.localPosition = new Vector3(-400f, 0f);
            var staff = staffObject.AddComponent<TownBoardStaffPanel>();
            var types = (TownBoardStaffPanel.TownBoardStaffEntry.Type[])System.Enum.GetValues(typeof(TownBoardStaffPanel.TownBoardStaffEntry.Type));
            foreach (var type in types)
            {
                var data = ScriptableObject.CreateInstance<TownboardStaffData>();
                data.titleLocKey = "GUI/" + type.ToString().ToUpper() + "_TITLE";
                staff.entries.Add(new TownBoardStaffPanel.TownBoardStaffEntry
                {
                    type = type, data = data,
                    slot = TownBoardSlot(staffObject, type.ToString(), new Vector3(40f * (int)type, 0f))
                });
            }
            staff.yesButtonGameObject = TownYesNo(staffObject, "Yes", -30f);
            staff.noButtonGameObject = TownYesNo(staffObject, "No", 30f);
            TownFill(staff, staffObject);
            panel.staffPanel = staff;

            GameObject shopObject = RectChild(content, "Shop").gameObject;
            shopObject.transform.localPosition = new Vector3(400f, 0f);
            var shop = shopObject.AddComponent<TownBoardShopPanel>();
            shop.shopEntries = TownBoardEntries(shopObject, TownBoardShopPanel.TownBoardShopEntry.Type.Shop, 4);
            shop.salesBoxEntries = TownBoardEntries(shopObject, TownBoardShopPanel.TownBoardShopEntry.Type.SalesBox, 3);
            shop.cashMachineEntries = TownBoardEntries(shopObject, TownBoardShopPanel.TownBoardShopEntry.Type.CashMachine, 3);
            shop.bedEntries = TownBoardEntries(shopObject, TownBoardShopPanel.TownBoardShopEntry.Type.Bed, 3);
            shop.bedChestEntries = TownBoardEntries(shopObject, TownBoardShopPanel.TownBoardShopEntry.Type.BedChest, 3);
            shop.yesButtonGameObject = TownYesNo(shopObject, "Yes", -30f);
            shop.noButtonGameObject = TownYesNo(shopObject, "No", 30f);
            TownFill(shop, shopObject);
            panel.shopPanel = shop;
            return panel;
        }

        // One entry per upgrade level of a kind, as many as its cost list in the constants holds: a row per
        // kind, its levels from left to right.
        static List<TownBoardShopPanel.TownBoardShopEntry> TownBoardEntries(GameObject parent, TownBoardShopPanel.TownBoardShopEntry.Type type, int levels)
        {
            var entries = new List<TownBoardShopPanel.TownBoardShopEntry>();
            for (int i = 0; i < levels; i++)
            {
                var data = ScriptableObject.CreateInstance<TownBoardShopData>();
                data.titleLocKey = "GUI/TOWNBOARD_" + type.ToString().ToUpper() + "_TITLE";
                TownBoardSlotGUI slot = TownBoardSlot(parent, type + "" + i, new Vector3(40f * i, -40f * (int)type));
                entries.Add(new TownBoardShopPanel.TownBoardShopEntry
                {
                    type = type, data = data, slot = slot,
                    imagePurchased = RectChild(slot.gameObject, "Purchased").gameObject.AddComponent<Image>()
                });
            }
            return entries;
        }

        // The board's entries are moved between by the selection's own navigation, as laid out.
        static TownBoardSlotGUI TownBoardSlot(GameObject parent, string name, Vector3 position)
        {
            var slot = (TownBoardSlotGUI)TownSlot(parent, name, typeof(TownBoardSlotGUI));
            slot.transform.localPosition = position;
            slot.GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Automatic };
            return slot;
        }

        // The town board's yes or no button, below the entries: its base image and selectable, and the
        // children "Animation", "Selector" and "Text" that the panels find by name.
        static GameObject TownYesNo(GameObject parent, string name, float x)
        {
            GameObject go = RectChild(parent, name).gameObject;
            go.transform.localPosition = new Vector3(x, -300f);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            RectChild(go, "Animation").gameObject.AddComponent<Image>();
            RectChild(go, "Selector").gameObject.AddComponent<Image>();
            RectChild(go, "Text").gameObject.AddComponent<Text>();
            return go;
        }

        static Panel BuildDecorativePanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<DecorativePanel>(canvas, out content);
            // Each slot marks whether its decoration stands in the shop ("Equipped").
            panel.decorativeSlots = TownSlots(content, 6, typeof(InventorySlotGUI));
            panel.decorativeSlots.ForEach(slot => RectChild(slot.gameObject, "Equipped"));
            // Each stat's total: its icon ("Image"), its value ("Text") and the change a choice would make
            // ("Text - Modified", with its "Image - Arrow").
            foreach (FieldInfo f in typeof(DecorativePanel).GetFields())
            {
                if (f.FieldType == typeof(GameObject) && f.Name.EndsWith("TotalEffect"))
                {
                    GameObject stat = RectChild(content, f.Name).gameObject;
                    RectChild(stat, "Image").gameObject.AddComponent<Image>();
                    RectChild(stat, "Text").gameObject.AddComponent<Text>();
                    GameObject modified = RectChild(stat, "Text - Modified").gameObject;
                    modified.AddComponent<Text>();
                    RectChild(modified, "Image - Arrow").gameObject.AddComponent<Image>();
                    f.SetValue(panel, stat);
                }
            }
            TownFill(panel, content);
            return panel;
        }

        // The day's results (and the helper's sales): the shop's tab with its five sections (sold, sales box,
        // stolen, quests, the helper's) and the popularity tab with three (popular, neutral, low).
        static Panel BuildShopResultsPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<ShopResultsPanel>(canvas, out content);
            var shopTab = TownResultsTab<ShopResultsShopTab>(content, "ShopTab", 5);
            shopTab.prefabItemSold = Resources.Load<GameObject>("GUI/ShopResults/ItemSold");
            shopTab.prefabSalesBoxItemSold = Resources.Load<GameObject>("GUI/ShopResults/SalesBoxItemSold");
            panel.shopTab = shopTab;
            var popularityTab = TownResultsTab<ShopResultsPopularityTab>(content, "PopularityTab", 3);
            popularityTab.prefabPopularityChanged = Resources.Load<GameObject>("GUI/ShopResults/PopularityChanged");
            panel.popularityTab = popularityTab;
            TownFill(panel, content);
            return panel;
        }

        // A tab's sections each hold their icon, their canvas, the gold text and the rows added to them.
        static T TownResultsTab<T>(GameObject parent, string name, int sections) where T : ShopResultsTab
        {
            GameObject go = RectChild(parent, name).gameObject;
            var tab = go.AddComponent<T>();
            tab.canvasGroup = go.AddComponent<CanvasGroup>();
            tab.tabs = new ShopResultsTab.ShopResultTabSection[sections];
            for (int i = 0; i < sections; i++)
            {
                GameObject section = RectChild(go, "Section" + i).gameObject;
                tab.tabs[i] = new ShopResultsTab.ShopResultTabSection
                {
                    tabCanvas = section.AddComponent<Canvas>(),
                    tabContent = (RectTransform)section.transform,
                    tabIcon = RectChild(section, "Icon").gameObject.AddComponent<Image>()
                };
                RectChild(section, "Gold").gameObject.AddComponent<Text>();
                tab.tabs[i].tabInternalContent = RectChild(section, "Items");
            }
            GameObject scroll = RectChild(go, "Scroll").gameObject;
            tab.scroll = scroll.AddComponent<ScrollRect>();
            tab.scroll.content = RectChild(scroll, "Content");
            tab.content = tab.scroll.content;
            TownFill(tab, go);
            return tab;
        }

        // The diagram of the dungeons beaten: a path and a cross for each dungeon, the diagram's group and its button's.
        static Panel BuildDiagramPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<DiagramPanel>(canvas, out content);
            panel.canvasGroup = content.AddComponent<CanvasGroup>();
            panel.buttonGroup = Part<CanvasGroup>(content, "Button");
            panel.crosses = new List<Image>();
            panel.paths = new List<Image>();
            for (int i = 0; i < (int)ItemMaster.Culture.Tech; i++)
            {
                panel.paths.Add(Part<Image>(content, "Path" + i));
                panel.crosses.Add(Part<Image>(content, "Cross" + i));
            }
            panel.disabledPathColor = Color.gray;
            panel.enabledPathColor = Color.white;
            return panel;
        }

        static Panel BuildQuestPanel(GameObject canvas)
        {
            GameObject content;
            var panel = TownPanel<QuestPanel>(canvas, out content);
            panel.I2KeyEstimatedDay = "GUI/QUEST_DAY";
            panel.I2KeyDaysLeft = "GUI/QUEST_REMAINING_DAYS";
            panel.I2KeyEstimatedDayReturn = "GUI/QUEST_DAY";
            panel.I2KeyDaysLeftReturn = "GUI/QUEST_REMAINING_DAYS";
            panel.I2KeyQuestStatusCompleted = "GUI/QUEST_STATUS_COMPLETED";
            panel.I2KeyQuestStatusFailed = "GUI/QUEST_STATUS_FAILED";
            TownFill(panel, content);
            return panel;
        }
    }

    /// <summary>
    /// Stands in for the calls that the editor keeps in a prefab's trigger events (persistent listeners, which the
    /// engine stand-in's UnityEvent does not keep in a copy): when the copy wakes, each trigger gets its call.
    /// </summary>
    public class TriggerCalls : MonoBehaviour
    {
        [System.Serializable]
        public class Call
        {
            public ActionTrigger trigger;
            public Button button;
            public InputField field;
            public Component target;
            public string method;
        }

        public List<Call> calls = new List<Call>();

        void Awake()
        {
            foreach (Call call in calls)
            {
                Component target = call.target;
                System.Reflection.MethodInfo method = target.GetType().GetMethod(call.method, System.Type.EmptyTypes);
                if (call.button)
                    call.button.onClick.AddListener(() => method.Invoke(target, null));
                else if (call.field)
                    call.field.onEndEdit.AddListener(text => method.Invoke(target, null));
                else
                    call.trigger.onExecuteAction.AddListener(() => method.Invoke(target, null));
            }
        }
    }
}
