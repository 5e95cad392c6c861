// The start's shop and village: the objects AddShop puts into the "Town" scene (ShopManager, its visitor
// generator and agent system, VillageManager with the town's interactives, the town's navigation map) and the
// prefabs RegisterShop makes (the shop of each level with its showcases, cash point, queues, chests and sales
// box; beds, bed chests and cash machines; the visitors; the item stack). Positions are in the game's units.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        // The shop interior lies north of the village, as its own room of the town.
        static readonly Vector3 ShopOrigin = new Vector3(0f, 1000f, 0f);
        const int ShopLevels = 4;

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
            var shopDoor = Node(village, "ShopDoor", new Vector3(0f, 60f));
            var villageEntranceDoor = Trigger(shopDoor, ActionTrigger.ActionTriggerType.instantActionTrigger);
            var shopObject = new GameObject("ShopManager");
            var generator = Node(shopObject, "VisitorGenerator").AddComponent<VisitorGenerator>();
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
            manager.willShopOutdoorEntrancePoint = Node(village, "WillShopOutdoorEntrancePoint", new Vector3(0f, 40f));
            manager.dungeonEntrancePoint = Node(village, "DungeonEntrancePoint", new Vector3(0f, 400f));
            manager.villageEntrancePointEast = Node(village, "VillageEntrancePointEast", new Vector3(400f, 0f));
            manager.lastVillageEntrancePoint = Node(village, "LastVillageEntrancePoint", new Vector3(0f, -300f));
            village.AddComponent<NightTownInstanceHandler>();
            manager.Blacksmith = Shopkeeper<BlackSmithInteractive>(village, "Blacksmith", new Vector3(-200f, 100f));
            manager.Witch = Shopkeeper<WitchInteractive>(village, "Witch", new Vector3(200f, 100f));
            manager.Rival = Shopkeeper<RivalInteractive>(village, "Rival", new Vector3(200f, -100f));
            var hawker = Shopkeeper<HawkerInteractive>(village, "Hawker", new Vector3(-200f, -100f));
            hawker.GetComponent<HawkerInteractive>().initTrigger = hawker.GetComponent<ActionTrigger>();
            manager.Hawker = hawker;
            manager.Banker = Node(village, "Banker", new Vector3(100f, -200f));
            Trigger(manager.Banker, ActionTrigger.ActionTriggerType.instantActionTrigger, manager.Banker);
            manager.Banker.AddComponent<BankerInteractive>();
            Shopkeeper<TownBoardInteractive>(village, "TownBoard", new Vector3(60f, 80f));
            manager.BlockedBlacksmith = Node(village, "BlockedBlacksmith", new Vector3(-200f, 100f));
            manager.BlockedWitch = Node(village, "BlockedWitch", new Vector3(200f, 100f));
            manager.BlockedRival = Node(village, "BlockedRival", new Vector3(200f, -100f));
            manager.BlockedHawker = Node(village, "BlockedHawker", new Vector3(-200f, -100f));
            manager.BlockedBanker = Node(village, "BlockedBanker", new Vector3(100f, -200f));
            village.SetActive(true);
        }

        static GameObject Node(GameObject parent, string name, Vector3 localPosition = default(Vector3))
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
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
            var go = Node(parent, name, localPosition);
            go.AddComponent<SpriteRenderer>();
            return go.AddComponent<SpriteDepthOrderRender>();
        }

        static GameObject Shopkeeper<T>(GameObject village, string name, Vector3 position) where T : ShopkeeperInteractive
        {
            var go = Node(village, name, position);
            var stand = Trigger(go, ActionTrigger.ActionTriggerType.instantActionTrigger, go);
            var keeper = go.AddComponent<T>();
            keeper.stand = stand;
            keeper.citizenName = name;
            keeper.gameObjectWarningSignal = Node(go, "WarningSignal", new Vector3(0f, 30f));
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
            stack.itemArt = Node(go, "Art");
            var image = Art(stack.itemArt, "Image");
            stack.itemImage = image.GetComponent<SpriteRenderer>();
            stack.depthOrderer = image;
            stack.itemShadow = Art(go, "Shadow").GetComponent<SpriteRenderer>();
            stack.itemQuantityLabel = Node(stack.itemArt, "Quantity").AddComponent<Text>();
        }

        // The shop of a level: more showcases and chests as it grows. Slots, queues and points are laid out
        // around the shop's floor, a 320 x 360 sprite whose bounds the navigation map takes inside the shop.
        static void BuildShop(GameObject go, int level)
        {
            go.transform.position = ShopOrigin;
            var floor = go.AddComponent<SpriteRenderer>();
            floor.sprite = UnityEngine.Sprite.Create(new Texture2D(320, 360), new Rect(0f, 0f, 320f, 360f), new Vector2(0.5f, 0.5f), 1f);
            var refs = go.AddComponent<ShopReferences>();

            var cameraPoints = Node(go, "CameraPoints");
            refs.shopCameraPoint = Node(cameraPoints, "Shop").transform;
            refs.storageCameraPoint = Node(cameraPoints, "Storage", new Vector3(0f, 150f)).transform;
            refs.shopEntrancePoint = Node(go, "ShopEntrancePoint", new Vector3(0f, -70f)).transform;
            refs.shopExit = Node(go, "VisitorSpawnPoint", new Vector3(0f, -95f)).transform;
            refs.bedSpawnPoint = Node(go, "BedSpawnPoint", new Vector3(90f, 150f)).transform;
            refs.shopHelperStartPoint = Node(go, "ShopHelperStartPoint", new Vector3(-100f, -20f)).transform;

            var doorRoot = Node(go, "Shop_Door", new Vector3(0f, -90f));
            var doorGo = Node(doorRoot, "LevelDoor _Down");
            var door = doorGo.AddComponent<ShopEntranceDoor>();
            door.doorAnimator = doorGo.AddComponent<Animator>();
            Calls(Trigger(doorGo, ActionTrigger.ActionTriggerType.instantActionTrigger, doorGo), door, "ExitShop");
            Calls(Trigger(doorGo, ActionTrigger.ActionTriggerType.longPressedActionTrigger, doorGo), door, "SwapShopOpenOrClose");
            refs.shopEntranceDoor = door;

            // The cash counter: the point visitors pay at is the first place of the queue.
            var cashRoot = Node(go, "CashPoint", new Vector3(70f, -30f));
            var logic = Node(cashRoot, "Logic");
            var table = Art(logic, "Table");
            refs.cashTableOrderer = table;
            var cashGo = Node(logic, "Cash", new Vector3(0f, -12f));
            refs.shopCash = cashGo.AddComponent<CashPoint>();
            Calls(Trigger(cashGo, ActionTrigger.ActionTriggerType.instantActionTrigger, cashGo), refs.shopCash, "TryToSellItem");
            Node(logic, "Item_Cash_Point", new Vector3(0f, 6f));
            refs.cashMachineSpawnPoint = Node(cashRoot, "CashMachineSpawnPoint", new Vector3(10f, 4f)).transform;
            refs.queuePoints = new List<TargetPoint> { refs.shopCash };
            var queue = Node(go, "QueuePoints");
            for (int i = 1; i < 5; i++)
            {
                refs.queuePoints.Add(Node(queue, "Queue" + i, new Vector3(70f, -42f - 14f * i)).AddComponent<TargetPoint>());
            }

            var questRoot = Node(go, "QuestPoint", new Vector3(-90f, 30f));
            var stool = Node(questRoot, "Stool");
            refs.shopQuest = stool.AddComponent<QuestPoint>();
            Trigger(stool, ActionTrigger.ActionTriggerType.instantActionTrigger, stool);
            refs.queueQuestPoints = new List<TargetPoint> { refs.shopQuest };
            var questQueue = Node(go, "QuestQueuePoints");
            for (int i = 1; i < 3; i++)
            {
                refs.queueQuestPoints.Add(Node(questQueue, "QuestQueue" + i, new Vector3(-90f, 30f - 14f * i)).AddComponent<TargetPoint>());
            }

            refs.interestPoints = new List<TargetPoint>();
            var interest = Node(go, "InterestPoints");
            Vector3[] interestPositions = { new Vector3(-60f, -40f), new Vector3(-20f, 60f), new Vector3(40f, 50f), new Vector3(20f, -50f) };
            for (int i = 0; i < interestPositions.Length; i++)
            {
                refs.interestPoints.Add(Node(interest, "Point" + i, interestPositions[i]).AddComponent<TargetPoint>());
            }

            // Two showcases, one more per level; from level 2 the last one is the noble visitors' cool one.
            refs.shopShowcases = new List<Showcase>();
            var showcases = Node(go, "Showcases");
            int showcaseCount = 2 + level;
            for (int i = 0; i < showcaseCount; i++)
            {
                bool cool = level >= 2 && i == showcaseCount - 1;
                refs.shopShowcases.Add(BuildShowcase(Node(showcases, "Showcase" + i, new Vector3(-60f + 40f * i, 10f)), cool ? Showcase.Type.Slot2x1 : Showcase.Type.Slot1x1, cool));
            }

            refs.shopChests = new List<Chest>();
            var storage = Node(go, "Storage", new Vector3(0f, 150f));
            for (int i = 0; i < 1 + level; i++)
            {
                var chestGo = Node(storage, "Chest" + i, new Vector3(-60f + 30f * i, 0f));
                BuildChest(chestGo, Chest.chestType.SHOP);
                refs.shopChests.Add(chestGo.GetComponent<Chest>());
            }

            var helperChest = Node(storage, "HelperChest", new Vector3(90f, 0f));
            BuildChest(helperChest, Chest.chestType.SHOP);
            refs.shopHelperChest = helperChest.GetComponent<Chest>();

            var salesBoxRoot = Node(go, "SalesBox", new Vector3(-90f, -60f));
            var salesBoxGo = Node(salesBoxRoot, "Box");
            BuildChest(salesBoxGo, Chest.chestType.WOOD);
            refs.salesBox = salesBoxGo.GetComponent<Chest>();
            Node(salesBoxGo, "VisitorPoint", new Vector3(0f, -14f)).AddComponent<TargetPoint>();

            refs.shopDecorativeSlots = new List<DecorativeSlot>();
            var decorations = Node(go, "DecorativeSlots");
            for (int i = 0; i < 2; i++)
            {
                var slotGo = Node(decorations, "Slot" + i, new Vector3(-100f + 200f * i, 80f));
                var slot = slotGo.AddComponent<DecorativeSlot>();
                slot.place = i == 0 ? DecorativeItemMaster.DecorationPlace.Table : DecorativeItemMaster.DecorationPlace.Wall;
                slot.trigger = Trigger(slotGo, ActionTrigger.ActionTriggerType.instantActionTrigger, slotGo);
                Calls(slot.trigger, slot, "OnWillInteract");
                slot.depthOrderer = Art(slotGo, "Base");
                slot.spriteDepthOrder = Art(slotGo, "Selector");
                slot.spriteRenderer = slot.spriteDepthOrder.GetComponent<SpriteRenderer>();
                refs.shopDecorativeSlots.Add(slot);
            }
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
                var slotRoot = Node(go, "Slot" + i, new Vector3(12f * i, 0f));
                var slot = new ShowcaseSlot { isCool = cool, canPick = true, spriteDepthOrder = stand };
                slot.itemPosition = Node(slotRoot, "ItemPosition", new Vector3(0f, 8f)).transform;
                slot.point = Node(slotRoot, "VisitorPoint", new Vector3(0f, -16f)).AddComponent<TargetPoint>();
                var labels = Node(slotRoot, "PriceLabels", new Vector3(0f, 20f));
                slot.priceLabelsParent = labels.transform;
                var rect = Node(labels, "Labels");
                slot.priceLabelsRectParent = rect.AddComponent<RectTransform>();
                for (int digits = 1; digits <= 5; digits++)
                {
                    Art(rect, "Label" + digits).gameObject.SetActive(false);
                }
                slot.textPrice = Node(rect, "Price").AddComponent<Text>();
                showcase.itemPositions.Add(slot);
            }
            return showcase;
        }

        static void BuildChest(GameObject go, Chest.chestType type)
        {
            go.AddComponent<Animator>();
            go.AddComponent<BoxCollider2D>();
            Art(go, "Art");
            var trigger = Trigger(Node(go, "Trigger"), ActionTrigger.ActionTriggerType.instantActionTrigger, go);
            var chest = go.AddComponent<Chest>();
            Calls(trigger, chest, "OpenChest");
            chest.type = type;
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
            var trigger = Trigger(Node(go, "Trigger"), ActionTrigger.ActionTriggerType.longPressedActionTrigger, go);
            Calls(trigger, go.AddComponent<Bed>(), "SleepInBed");
            Node(go, "WillStartPoint", new Vector3(0f, -30f));
            Node(go, "BedChestStartPoint", new Vector3(-30f, 0f));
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
            var icon = Node(go, "Icon");
            icon.AddComponent<RectTransform>();
            icon.AddComponent<Image>();
            var text = Node(go, "Text");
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
                UiChild(go, "Background").AddComponent<Image>();
            }
            var layout = UiChild(go, "Layout");
            layout.AddComponent<HorizontalLayoutGroup>();
            var text = UiChild(layout, "Text");
            text.AddComponent<Text>();
            text.AddComponent<AutomaticTyper>();
            UiChild(go, "Button").AddComponent<Image>();
        }

        // The fill shown while an action is held: its third child is the filling image.
        static void BuildChargeFill(GameObject go)
        {
            go.AddComponent<RectTransform>();
            UiChild(go, "Background").AddComponent<Image>();
            UiChild(go, "Frame").AddComponent<Image>();
            UiChild(go, "Fill").AddComponent<Image>();
        }

        static GameObject UiChild(GameObject parent, string name)
        {
            var go = Node(parent, name);
            go.AddComponent<RectTransform>();
            return go;
        }

        // A visitor as VisitorAnimations lays it out: art (child 0) with the body sprite (0), the shadow (1)
        // and the bubble (2: its animator, the bubble art with the sprite shown in it); the editor's Reset
        // then fills the components' references from that layout.
        static void BuildVisitorBody(GameObject go, string controller)
        {
            go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Visitors/" + controller);
            go.GetComponent<PolyNavAgent>().maxSpeed = 60f;
            go.GetComponent<PolyNavAgent>().stoppingDistance = 1f;
            var art = Node(go, "Art");
            Art(art, "Body");
            Art(art, "Shadow");
            var bubble = Node(art, "Bubble", new Vector3(0f, 30f));
            bubble.AddComponent<Animator>();
            var handler = bubble.AddComponent<SMAnimatorHandler>();
            handler.names = new List<string> { "TalkThinking", "TalkTooCheap", "TalkCheap", "TalkExpensive", "TalkTooExpensive", "TalkAngry", "Warning", "Waiting" };
            handler.nameHashes = handler.names.ConvertAll(Animator.StringToHash);
            var bubbleArt = Node(bubble, "BubbleArt");
            Node(bubbleArt, "Frame").AddComponent<SpriteRenderer>();
            Node(bubbleArt, "Content").AddComponent<SpriteRenderer>();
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
            var catcher = Node(go, "CaughtTrigger");
            catcher.AddComponent<CircleCollider2D>().isTrigger = true;
            catcher.AddComponent<ThiefCatcher>();
            var mind = go.GetComponent<ThiefVisitorMind>();
            mind.adviseRadius = 80f;
            mind.robRadius = 12f;
            mind.stealShowcase = true;
            mind.CaughtHUD = Node(go, "CaughtHUD", new Vector3(0f, 40f));
            Node(mind.CaughtHUD, "Text").AddComponent<MeshRenderer>();
            mind.CaughtHUD.SetActive(false);
            mind.caughtParticles = Node(go, "CaughtParticles");
            mind.caughtParticles.AddComponent<ParticleSystem>();
        }

        // The helper who stands in the shop in the mornings and offers to guard it; talking to him goes
        // through his employer child's trigger.
        static void BuildShopHelper(GameObject go)
        {
            go.AddComponent<ShopHelper>();
            BuildVisitorBody(go, "ShopHelper");
            var employerGo = Node(go, "Employer");
            Trigger(employerGo, ActionTrigger.ActionTriggerType.instantActionTrigger, employerGo);
            var employer = employerGo.AddComponent<ShopHelperEmployer>();
            employer.gameObjectWarningSignal = Node(employerGo, "WarningSignal", new Vector3(0f, 30f));
        }

        static void BuildQuestVisitor(GameObject go)
        {
            go.AddComponent<QuestVisitor>();
            BuildVisitorBody(go, "QuestMerchant");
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
                call.trigger.onExecuteAction.AddListener(() => method.Invoke(target, null));
            }
        }
    }
}
