// The start's parts for the calendar, the notebook, the wishlist and the credits among the managers' GUI, the
// tutorial's scenes, and the town's cinematics. The notebook's sections are side panels chained left to right:
// (hero inventory or chest) -> NotebookPanel -> WishlistPanel -> CalendarPanel.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The slot that the start plays as a new game starts, from the tutorial (--tutorial N); -1 for none.
        /// </summary>
        public static int TutorialSlot = -1;

        // The intro's pictures, one animation (and one block of its text) each.
        const int IntroScenes = 6;

        static partial void RegisterStory()
        {
            // The tutorial's scenes that TutorialManager loads by index (the intro), and what the intro loads.
            for (int i = 0; i < IntroScenes; i++)
            {
                SpriteAnimationData animation = ScriptableObject.CreateInstance<SpriteAnimationData>();
                animation.name = "Scene" + i;
                animation.fps = 8f;
                for (int frame = 0; frame < 4; frame++)
                {
                    animation.sprites.Add(Resources.Load<Sprite>("TutorialScene0/Scene" + i + "_" + frame));
                }
                Resources.RegisterAsset("TutorialScene0/Scene" + i, animation);
            }
            Prefab.Make("Tutorial/IntroGUI", BuildIntroGui);
            Prefab.Make("Tutorial/Scenes/Scene0", BuildTutorialScene0);
            RegisterTutorial();
            Prefab.Make("Citizens/Townsperson", go => BuildCitizen(go, "Villager", "Villager"));
            RegisterCinematics();
        }

        // The intro's screen: child 1 the texts' container, 2 the picture, 3 the "continue" prompt; the lower
        // text sits on an image of its own.
        static void BuildIntroGui(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            Part<Image>(go, "Fade");
            GameObject container = Child(go, "Container", typeof(RectTransform), typeof(CanvasGroup));
            Part<Text>(container, "CenterText");
            Part<Text>(Part<Image>(container, "TextBox").gameObject, "LowerText");
            Part<Image>(go, "Background");
            Child(go, "Continue", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>().alpha = 0f;
        }

        static void BuildTutorialScene0(GameObject go)
        {
            TutorialScene0 scene = go.AddComponent<TutorialScene0>();
            scene.GUIPrefab = Resources.Load<GameObject>("Tutorial/IntroGUI");
            scene.introSprites.Add(Resources.Load<Sprite>("TutorialScene0/Intro"));
            for (int i = 0; i < IntroScenes; i++)
            {
                scene.sceneAnimations.Add(new TutorialScene0.IntroSceneAnimation
                {
                    isCenterText = i == 0 || i == IntroScenes - 1,
                    textDelay = 0.5f,
                    animationDuration = 8f,
                    duration = 4f
                });
            }
        }

        static partial void AddManagersStory(GUIManager gui)
        {
            GameObject canvas = gui.gameObject;

            if (TutorialSlot >= 0)
            {
                new GameObject("TutorialFromStart").AddComponent<TutorialFromStart>().slot = TutorialSlot;
            }

            NotebookPanel notebook = BuildNotebookPanel(canvas);
            WishlistPanel wishlist = BuildWishlistPanel(canvas);
            CalendarPanel calendar = BuildCalendarPanel(canvas);
            notebook.right = wishlist;
            wishlist.left = notebook;
            wishlist.right = calendar;
            calendar.left = wishlist;
            // The inventories that open onto the notebook, when their part has made them.
            foreach (HeroInventoryPanel heroPanel in canvas.GetComponentsInChildren<HeroInventoryPanel>(true))
            {
                heroPanel.notebookPanel = notebook;
                heroPanel.right = notebook;
            }
            foreach (SideInventoryPanelContainer panel in canvas.GetComponentsInChildren<SideInventoryPanelContainer>(true))
            {
                if (panel is ChestInventoryPanel || panel is ShowcaseInventoryPanel)
                    panel.right = notebook;
            }
            notebook.gameObject.SetActive(true);
            wishlist.gameObject.SetActive(true);
            calendar.gameObject.SetActive(true);

            gui.creditsPanel = BuildCreditsPanel(canvas);
        }

        // A notebook section.
        static T SidePanel<T>(GameObject canvas, string name, string title) where T : SideInventoryPanelContainer
        {
            T panel = InventoryPanelObject<T>(canvas, name);
            Child(panel.gameObject, "Content", typeof(RectTransform));
            panel.panelName = title;
            panel.spriteCarouselOn = Resources.Load<Sprite>("GUI/" + name + "/CarouselOn");
            panel.spriteCarouselOff = Resources.Load<Sprite>("GUI/" + name + "/CarouselOff");
            return panel;
        }

        // A list entry of the notebook and the wishlist: its icon, name and number.
        static NotebookSlotGUI NotebookSlot(GameObject parent, string name, InventorySlotGUIData data)
        {
            GameObject go = Child(parent, name, typeof(RectTransform), typeof(Button));
            NotebookSlotGUI slot = go.AddComponent<NotebookSlotGUI>();
            slot.data = data;
            slot.imageBackground = Part<Image>(go, "Background");
            slot.imageItem = Part<Image>(go, "Item");
            slot.textQuantity = Part<Text>(go, "Quantity");
            slot.imageOutline = Part<Image>(go, "Outline");
            slot.imageSelector = Part<Image>(go, "Selector");
            slot.imageWishlisted = Part<Image>(go, "Wishlishted");
            slot.imageExclamation = Part<Image>(go, "Exclamation");
            slot.textSlotNumber = Part<Text>(go, "SlotNumber");
            return slot;
        }

        static NotebookPanel BuildNotebookPanel(GameObject canvas)
        {
            NotebookPanel panel = SidePanel<NotebookPanel>(canvas, "NotebookPanel", "GUI/NOTEBOOK");
            GameObject content = panel.transform.Find("Content").gameObject;
            InventorySlotGUIData data = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            panel.colorTable = ScriptableObject.CreateInstance<RichTextColorTable>();

            GameObject culture = Child(content, "Culture", typeof(RectTransform));
            panel.gameObjectCulture = culture;
            panel.gameObjectEmptyCulture = Child(content, "EmptyCulture", typeof(RectTransform));
            for (int i = 0; i < 8; i++)
            {
                panel.notebookSlots.Add(NotebookSlot(culture, "Slot" + i, data));
            }
            panel.firstSelectedGameObject = panel.notebookSlots[0].gameObject;

            // One tab per culture, in the cultures' order (the tab's index is the culture).
            string[] cultures = { "MERCHANT", "GOLEM", "FOREST", "DESERT", "TECH" };
            for (int i = 0; i < cultures.Length; i++)
            {
                NotebookTabHandler tab = Child(content, "Tab" + cultures[i], typeof(RectTransform)).AddComponent<NotebookTabHandler>();
                tab.offset = 4f;
                tab.duration = 0.2f;
                tab.tabInfo = ScriptableObject.CreateInstance<NotebookTabInfo>();
                tab.tabInfo.cultureName = "NOTEBOOK_CULTURE_" + cultures[i];
                panel.notebookTabs.Add(tab);
            }

            panel.topHint = Child(content, "TopHint", typeof(RectTransform));
            panel.textTopHint = Part<Text>(panel.topHint, "Text");
            panel.botHint = Child(content, "BotHint", typeof(RectTransform));
            panel.textBotHint = Part<Text>(panel.botHint, "Text");
            panel.middleHint = Child(content, "MiddleHint", typeof(RectTransform));
            panel.textMiddleHint = Part<Text>(panel.middleHint, "Text");
            panel.rectMiddleHintLine = RectChild(panel.middleHint, "Line");
            panel.rectMiddleHintCoin = RectChild(panel.middleHint, "Coin");

            // The sort button: its arrows are its second and third children.
            GameObject filter = Child(content, "Filter", typeof(RectTransform), typeof(Button));
            Part<Image>(filter, "Label");
            Part<Image>(filter, "Up").color = Color.white;
            Part<Image>(filter, "Down").color = Color.gray;
            panel.gameObjectFilter = filter;

            panel.imageLBButton = Part<Image>(content, "LB");
            panel.textLBButton = Part<Text>(content, "LBText");
            panel.imageRBButton = Part<Image>(content, "RB");
            panel.textRBButton = Part<Text>(content, "RBText");
            panel.imageDescription = Part<Image>(content, "Description");
            panel.labelPage = Part<Text>(content, "Page");
            panel.labelCultureName = Part<Text>(content, "CultureName");
            panel.imageOrnament1Left = Part<Image>(content, "Ornament1Left");
            panel.imageOrnament2Left = Part<Image>(content, "Ornament2Left");
            panel.imageOrnament1Right = Part<Image>(content, "Ornament1Right");
            panel.imageOrnament2Right = Part<Image>(content, "Ornament2Right");
            panel.imageBaseColor = Part<Image>(content, "BaseColor");

            ScrollRect scroll = Child(content, "DescriptionScroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.viewport = RectChild(scroll.gameObject, "Viewport");
            scroll.content = RectChild(scroll.viewport.gameObject, "Content");
            panel.scrollRectDescription = scroll;
            panel.labelDescription = Part<Text>(scroll.content.gameObject, "Text");

            panel.statsGO = Child(content, "Stats", typeof(RectTransform));
            panel.textHealth = Part<Text>(panel.statsGO, "Health");
            panel.textStrength = Part<Text>(panel.statsGO, "Strength");
            panel.textArmor = Part<Text>(panel.statsGO, "Armor");
            panel.textSpeed = Part<Text>(panel.statsGO, "Speed");
            panel.textInt = Part<Text>(panel.statsGO, "Intelligence");
            panel.imageCombatEffect = Part<Image>(panel.statsGO, "CombatEffect");

            // The last prices paid, each label two levels under an image (the tutorial lights it up).
            GameObject prices = Child(content, "Prices", typeof(RectTransform), typeof(Image));
            panel.textLastTooCheap = Part<Text>(Child(prices, "TooCheap", typeof(RectTransform)), "Text");
            panel.textLastCheap = Part<Text>(Child(prices, "Cheap", typeof(RectTransform)), "Text");
            panel.textLastExpensive = Part<Text>(Child(prices, "Expensive", typeof(RectTransform)), "Text");
            panel.textLastTooExpensive = Part<Text>(Child(prices, "TooExpensive", typeof(RectTransform)), "Text");

            GameObject popularity = Child(content, "Popularity", typeof(RectTransform), typeof(Image));
            panel.lowPopularityGO = Child(popularity, "Low", typeof(RectTransform));
            Child(panel.lowPopularityGO, "Top", typeof(RectTransform));
            panel.neutralPopularityGO = Child(popularity, "Neutral", typeof(RectTransform));
            Child(panel.neutralPopularityGO, "Top", typeof(RectTransform));
            panel.popularPopularityGO = Child(popularity, "Popular", typeof(RectTransform));
            Child(panel.popularPopularityGO, "Top", typeof(RectTransform));

            panel.upStick = Child(content, "UpStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            panel.downStick = Child(content, "DownStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            return panel;
        }

        static WishlistPanel BuildWishlistPanel(GameObject canvas)
        {
            WishlistPanel panel = SidePanel<WishlistPanel>(canvas, "WishlistPanel", "GUI/WISHLIST");
            GameObject content = panel.transform.Find("Content").gameObject;
            InventorySlotGUIData data = ScriptableObject.CreateInstance<InventorySlotGUIData>();
            panel.colorTable = ScriptableObject.CreateInstance<RichTextColorTable>();

            for (int i = 0; i < 5; i++)
            {
                panel.wishlistSlots.Add(NotebookSlot(content, "Slot" + i, data));
            }
            panel.firstSelectedGameObject = panel.wishlistSlots[0].gameObject;

            // What the selected recipe asks for, against what the shop holds.
            for (int i = 0; i < 4; i++)
            {
                GameObject ingredient = Child(content, "Ingredient" + i, typeof(RectTransform));
                panel.ingredientDetails.Add(new WishlistPanel.IngredientDetail
                {
                    gameObjectIngredient = ingredient,
                    imageItem = Part<Image>(ingredient, "Item"),
                    textRequired = Part<Text>(ingredient, "Required"),
                    textOwned = Part<Text>(ingredient, "Owned"),
                    imageStatus = Part<Image>(ingredient, "Status")
                });
            }

            panel.labelPage = Part<Text>(content, "Page");
            panel.localizeIngredientTitle = Part<Text>(content, "IngredientTitle").gameObject.AddComponent<I2.Loc.Localize>();
            panel.imageItemDescription = Part<Image>(content, "ItemDescription");
            panel.upStick = Child(content, "UpStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            panel.downStick = Child(content, "DownStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            panel.spriteTick = Resources.Load<Sprite>("GUI/Wishlist/Tick");
            panel.spriteCross = Resources.Load<Sprite>("GUI/Wishlist/Cross");
            panel.buttonWishlist = Part<Image>(content, "ButtonWishlist");
            panel.textWishlist = Part<Text>(content, "TextWishlist");
            return panel;
        }

        static CalendarPanel BuildCalendarPanel(GameObject canvas)
        {
            CalendarPanel panel = SidePanel<CalendarPanel>(canvas, "CalendarPanel", "GUI/CALENDAR");
            GameObject content = panel.transform.Find("Content").gameObject;

            // The month: a grid of 28 days (four 7-day weeks).
            MonthPanel month = Child(content, "Month", typeof(RectTransform)).AddComponent<MonthPanel>();
            month.textMonthName = Part<Text>(month.gameObject, "MonthName");
            DaySpriteReferences daySprites = ScriptableObject.CreateInstance<DaySpriteReferences>();
            daySprites.spriteSelector = Resources.Load<Sprite>("GUI/Calendar/Selector");
            daySprites.spriteBaseDay = Resources.Load<Sprite>("GUI/Calendar/Day");
            daySprites.spriteActiveQuest = Resources.Load<Sprite>("GUI/Calendar/ActiveQuest");
            daySprites.spriteCurrentDayActiveQuest = Resources.Load<Sprite>("GUI/Calendar/CurrentDayActiveQuest");
            daySprites.spriteQuestFullfilled = Resources.Load<Sprite>("GUI/Calendar/QuestFullfilled");
            daySprites.spriteQuestFailed = Resources.Load<Sprite>("GUI/Calendar/QuestFailed");
            daySprites.spriteQuestFullfilledCurrentDay = Resources.Load<Sprite>("GUI/Calendar/QuestFullfilledCurrentDay");
            daySprites.spriteQuestFailedCurrentDay = Resources.Load<Sprite>("GUI/Calendar/QuestFailedCurrentDay");
            for (int i = 0; i < 28; i++)
            {
                GameObject cell = Child(month.gameObject, "Day" + (i + 1), typeof(RectTransform), typeof(Button));
                cell.transform.localPosition = new Vector3(40f * (i % 7), -40f * (i / 7), 0f);
                DayInventorySlotGUI day = cell.AddComponent<DayInventorySlotGUI>();
                day.button = cell.GetComponent<Button>();
                day.data = daySprites;
                day.imageBase = Part<Image>(cell, "Base");
                day.imageSelector = Part<Image>(cell, "Selector");
                day.textTitle = Part<Text>(cell, "Title");
                month.days.Add(day);
            }
            panel.monthPanel = month;

            // What the selected day holds: the quest due that day.
            DayInfoPanel info = Child(content, "DayInfo", typeof(RectTransform)).AddComponent<DayInfoPanel>();
            info.spriteSuccess = Resources.Load<Sprite>("GUI/Calendar/Success");
            info.spriteFail = Resources.Load<Sprite>("GUI/Calendar/Fail");
            info.spriteEmpty = Resources.Load<Sprite>("GUI/Calendar/Empty");
            info.questGiverAnimations = ScriptableObject.CreateInstance<SpriteAnimationDataCollection>();
            // The quest givers' looks, by the name of their animator's controller (the quest visitor's).
            SpriteAnimationData giver = ScriptableObject.CreateInstance<SpriteAnimationData>();
            giver.name = Resources.Load<RuntimeAnimatorController>("Visitors/QuestMerchant").name;
            giver.sprites.Add(Resources.Load<Sprite>("Visitors/QuestMerchant/Idle"));
            info.questGiverAnimations.Add(giver);
            info.textTitle = Part<Text>(info.gameObject, "Title");
            info.imageQuestGiver = Part<Image>(info.gameObject, "QuestGiver");
            info.textQuestQuantity = Part<Text>(info.gameObject, "Quantity");
            info.imageQuestTarget = Part<Image>(info.gameObject, "Target");
            info.textQuestTargetName = Part<Text>(info.gameObject, "TargetName");
            info.textQuestDescription = Part<Text>(info.gameObject, "Description");
            info.imageStatus = Part<Image>(info.gameObject, "Status");
            info.textStatus = Part<Text>(info.gameObject, "StatusText");
            info.textReward = Part<Text>(info.gameObject, "Reward");
            panel.dayInfoPanel = info;

            // The hero's quest slots, lit while free.
            for (int i = 0; i < 4; i++)
            {
                panel.imageQuest.Add(Part<Image>(content, "Quest" + i));
            }
            return panel;
        }

        static CreditsPanel BuildCreditsPanel(GameObject canvas)
        {
            GameObject go = Child(canvas, "CreditsPanel", typeof(RectTransform));
            go.SetActive(false);
            GameObject content = Child(go, "Content", typeof(RectTransform));
            CreditsPanel panel = go.AddComponent<CreditsPanel>();
            // Updates only while shown (Enable turns it on).
            panel.enabled = false;

            ScrollRect scroll = Child(content, "Scroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.viewport = RectChild(scroll.gameObject, "Viewport");
            scroll.content = RectChild(scroll.viewport.gameObject, "Content");
            // The roll's height: with the panel's speed it scrolls by in a minute.
            scroll.content.sizeDelta = new Vector2(1920f, 240f);
            panel.scroll = scroll;
            panel.creditsText = Part<Text>(scroll.content.gameObject, "Credits");
            for (int i = 0; i < 6; i++)
            {
                panel.backerColumns.Add(Part<Text>(scroll.content.gameObject, "Backers" + i));
            }
            panel.skipGroup = Child(content, "Skip", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            panel.chargeSkip = Part<Image>(panel.skipGroup.gameObject, "Charge");
            panel.fade = Child(content, "Fade", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            go.SetActive(true);
            return panel;
        }

        static partial void AddTownStory()
        {
            // The town's cinematics: the worker who builds the shop's upgrades and the new townspeople's houses,
            // and the elder who tells what a beaten boss has opened (his own copy, hidden until then).
            WorldDungeonDoor lastGate = AddTownOutdoors();
            // Where the tutorial puts the training sword it hands over, out of the shop's layers.
            new GameObject("@WorldCanvas");

            GameObject go = new GameObject("TownCinematics");
            go.SetActive(false);
            TownCinematics cinematics = go.AddComponent<TownCinematics>();
            cinematics.lastLevelDungeonDoor = lastGate;
            // The town's own agents' system (the tutorial's, among the managers, goes when the tutorial ends).
            cinematics.agentSystem = GameObject.Find("AgentSystem").GetComponent<AgentSystem>();
            TownBoardInteractive board = Object.FindObjectOfType<TownBoardInteractive>();
            if (board != null)
            {
                cinematics.townboardTrigger = board.GetComponent<ActionTrigger>();
            }

            cinematics.workerMind = Actor(go, "Worker", "Worker");
            cinematics.worker = cinematics.workerMind.gameObject.AddComponent<WorkerCinematicActionable>();
            cinematics.worker.townCinematics = cinematics;
            cinematics.workerTrigger = Trigger(cinematics.workerMind.gameObject, ActionTrigger.ActionTriggerType.instantActionTrigger, cinematics.workerMind.gameObject);
            cinematics.workerTrigger.onExecuteAction.AddListener(cinematics.worker.OnWillInteract);
            cinematics.workerMind.gameObject.SetActive(false);

            cinematics.unlockBossZenonMind = Actor(go, "Zenon", "Grandpa");
            cinematics.unlockBossZenonAnimations = cinematics.unlockBossZenonMind.GetComponent<VisitorAnimations>();
            cinematics.unlockBossZenonMind.gameObject.SetActive(false);

            // Where they walk: by the shop, by the dungeons' gates and the houses of the staff the board hires.
            cinematics.ShopAnimationOuterPoint = Child(go, "ShopOuterPoint", new Vector3(0f, -160f)).transform;
            cinematics.ShopAnimationShopPoint = Child(go, "ShopPoint", new Vector3(0f, -80f)).transform;
            cinematics.ShopAnimationShopCameraPoint = Child(go, "ShopCameraPoint", new Vector3(0f, -40f)).transform;
            cinematics.unlockBossGranpaBegin = Child(go, "GranpaBegin", new Vector3(-200f, 300f)).transform;
            cinematics.unlockBossGranpaEnd = Child(go, "GranpaEnd", new Vector3(-120f, 300f)).transform;
            cinematics.willSpot = Child(go, "WillSpot", new Vector3(-80f, 300f)).transform;
            cinematics.willOffsetDoor = new Vector2(0f, -60f);
            cinematics.willOffsetDoor2 = new Vector2(0f, -120f);
            cinematics.updgradeShopPath = new List<Vector2> { new Vector2(0f, -160f), new Vector2(0f, -80f) };
            cinematics.upgradeBlacksmithPath = new List<Vector2> { new Vector2(-200f, 0f), new Vector2(-240f, 60f) };
            cinematics.upgradeWitchPath = new List<Vector2> { new Vector2(200f, 0f), new Vector2(240f, 60f) };
            cinematics.upgradeHawkerPath = new List<Vector2> { new Vector2(-100f, -100f), new Vector2(-140f, -140f) };
            cinematics.upgradeBankerPath = new List<Vector2> { new Vector2(100f, -100f), new Vector2(140f, -140f) };
            cinematics.upgradeRivalPath = new List<Vector2> { new Vector2(160f, 100f), new Vector2(200f, 140f) };

            cinematics.newDungeonParticles = Child(go, "NewDungeonParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            cinematics.shopCraftParticles = Child(go, "ShopCraftParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            cinematics.shopShinyParticles = Child(go, "ShopShinyParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            go.SetActive(true);
        }

        // The dungeons' gates, west to east, then the last one, which opens once the others' bosses are beaten.
        static readonly ItemMaster.Culture[] GateCultures =
        {
            ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech, ItemMaster.Culture.Unknown
        };

        /// <summary>
        /// The town beyond the shop: the village's outdoors, where the townspeople start and walk, with the
        /// generator that brings them (the elder among them); north of the village the dungeons' gates, each with
        /// its lock and the points where the hero is absorbed and spat out; the zones that lead from the village to
        /// the gates and back. Returns the last gate.
        /// </summary>
        static WorldDungeonDoor AddTownOutdoors()
        {
            GameObject outdoors = Child(new GameObject("Environment"), "VillageOutdoors");
            GameObject starts = Child(outdoors, "StartCitizenPoints");
            GameObject walkable = Child(outdoors, "WalkableCitizenPoints");
            for (int i = 0; i < 4; i++)
            {
                Child(starts, "Point" + i, new Vector3(-150f + 100f * i, -60f));
                Child(walkable, "Point" + i, new Vector3(-150f + 100f * i, -20f));
            }
            // The elder lives in the village; the generator brings the others as the day's part changes.
            CitizenGenerator citizens = Child(outdoors, "CitizenGenerator").AddComponent<CitizenGenerator>();
            BuildCitizen(Child(citizens.gameObject, "Grandpa - Zenon"), "Zenon", "Grandpa").transform.localPosition = new Vector3(-120f, 260f);
            GameObject villager = Resources.Load<GameObject>("Citizens/Townsperson");
            citizens.possibleCitizensLvl1.Add(new CitizenGenerator.WeightedCitizen { citizen = villager, weigth = 1f });
            citizens.possibleNightCitizensLvl1.Add(new CitizenGenerator.WeightedCitizen { citizen = villager, weigth = 1f });

            GameObject entrances = new GameObject("DungeonEntrances");
            WorldDungeonDoor gate = null;
            for (int i = 0; i < GateCultures.Length; i++)
            {
                ItemMaster.Culture culture = GateCultures[i];
                bool last = culture == ItemMaster.Culture.Unknown;
                GameObject door = Child(entrances, culture + "Gate", last ? new Vector3(0f, 620f) : new Vector3(-300f + 200f * i, 500f), typeof(Animator));
                ActionTrigger trigger = Trigger(door, ActionTrigger.ActionTriggerType.instantActionTrigger, door);
                gate = door.AddComponent<WorldDungeonDoor>();
                gate.dungeonType = culture;
                gate.blockedGameObject = Child(door, "Blocked");
                gate.blockedGameObject.SetActive(false);
                gate.pointToAbsorbPlayer = Child(door, "AbsorbPoint", new Vector3(0f, 8f)).transform;
                gate.pointToSpawnPlayer = Child(door, "SpawnPoint", new Vector3(0f, -40f)).transform;
                gate.warpParticleSystem = Child(door, "WarpParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                trigger.onExecuteAction.AddListener(gate.AbsorbPlayerAndTeleportPlayerToDungeon);
                if (!last)
                {
                    Child(door, culture + "Lock", new Vector3(0f, 30f), typeof(SpriteRenderer));
                }
                // The last gate opens by the bosses beaten, not as the hero comes near.
                gate.openByDistance = !last;
            }

            TravelToDungeonZone toGates = Child(outdoors, "TravelToDungeonZone", new Vector3(0f, 250f), typeof(BoxCollider2D)).AddComponent<TravelToDungeonZone>();
            toGates.GetComponent<BoxCollider2D>().isTrigger = true;
            toGates.reeturnPoint = Child(outdoors, "ReturnFromDungeonsPoint", new Vector3(0f, 220f));
            Child(entrances, "TravelToVillageZone", new Vector3(0f, 360f), typeof(BoxCollider2D)).AddComponent<TravelToVillageZone>()
                .GetComponent<BoxCollider2D>().isTrigger = true;
            return gate;
        }

        static void RegisterCinematics()
        {
            Prefab.Make("Cinematics/EndGameAnimation", BuildEndGame);
            Prefab.Make("TrailerCinematics/Scene_1", BuildTrailerShop);
            Prefab.Make("TrailerCinematics/Scene_2", BuildTrailerSwords);
            Prefab.Make("TrailerCinematics/Scene_3", BuildTrailerGates);
        }

        /// <summary>
        /// The ending before the last gate: the townspeople and a child gathered there, the elder, the cops' captain
        /// and his subordinate (each speaks through his conversation: captain, elder, subordinate), the cops before
        /// and after they clear the square, the walks that move them, and the spots the scene puts them on.
        /// </summary>
        static void BuildEndGame(GameObject go)
        {
            EndGameCinematic ending = go.AddComponent<EndGameCinematic>();
            ending.endGamePeople = Child(go, "People");
            for (int i = 0; i < 2; i++)
            {
                ending.endGameVisitors.Add(Actor(ending.endGamePeople, "Villager" + i, "Villager").GetComponent<VisitorAnimations>());
                ending.endGameVisitors[i].transform.localPosition = new Vector3(-80f + 160f * i, 520f);
            }
            ending.childs.Add(Actor(ending.endGamePeople, "Child", "Child").GetComponent<VisitorAnimations>());
            ending.childs[0].transform.localPosition = new Vector3(30f, 510f);

            ending.granpaMind = Actor(go, "Zenon", "Grandpa");
            ending.granpaMind.transform.localPosition = new Vector3(-40f, 560f);
            ending.zenonAnimations = ending.granpaMind.GetComponent<VisitorAnimations>();
            ending.ultraCopMind = Actor(go, "UltraCop", "UltraCop");
            ending.ultraCopMind.transform.localPosition = new Vector3(40f, 580f);
            DummyMind subordinate = Actor(go, "SubordinateCop", "Cop");
            subordinate.transform.localPosition = new Vector3(70f, 580f);
            ending.characterConversations = new[]
            {
                ending.ultraCopMind.gameObject.AddComponent<I2Conversation>(),
                ending.granpaMind.gameObject.AddComponent<I2Conversation>(),
                subordinate.gameObject.AddComponent<I2Conversation>()
            };

            ending.endGameCops = Child(go, "Cops");
            ending.Cops1 = Child(ending.endGameCops, "Cops1");
            ending.Cops2 = Child(ending.endGameCops, "Cops2");
            ending.Cops2.SetActive(false);

            ending.cameraInitialPos = Child(go, "CameraInitialPos", new Vector3(0f, 500f)).transform;
            ending.willWalkToSpot = Child(go, "WillWalkToSpot", new Vector3(0f, 560f)).transform;
            ending.ultraCopMoveTowards = Child(go, "UltraCopMoveTowards", new Vector3(20f, 560f)).transform;
            ending.willCopSpot = Child(go, "WillCopSpot", new Vector3(-40f, 500f)).transform;
            ending.granpaCopSpot = Child(go, "GranpaCopSpot", new Vector3(-70f, 500f)).transform;
            ending.willEndSpot = Child(go, "WillEndSpot", new Vector3(0f, 300f)).transform;
            ending.granpaEndSpot = Child(go, "GranpaEndSpot", new Vector3(-30f, 300f)).transform;
            ending.initialVillagersAnimation = Child(go, "InitialVillagers").AddComponent<EndSceneVillagerAnimation>();
            ending.disperseCopsAnimation = Child(go, "DisperseCops").AddComponent<EndSceneVillagerAnimation>();
            ending.copsDispersingPeopleAnimation = Child(go, "CopsDispersingPeople").AddComponent<EndSceneVillagerAnimation>();
        }

        /// <summary>
        /// The shop's trailer shot: the bag the hero walks to (and its animation, which takes his place), the
        /// visitor who comes in to buy. Its points are offsets from the shop manager (the town's origin).
        /// </summary>
        static void BuildTrailerShop(GameObject go)
        {
            TrailerScene1 scene = go.AddComponent<TrailerScene1>();
            scene.bag = Child(go, "Bag", typeof(SpriteRenderer));
            scene.bagAnimation = Child(go, "BagAnimation", typeof(Animator));
            scene.bagAnimation.SetActive(false);
            scene.willReference = Child(go, "WillReference", typeof(Animator)).GetComponent<Animator>();
            scene.willStartPoint = ShopOrigin + new Vector3(0f, -60f);
            scene.willPathToBag = new List<Vector3> { ShopOrigin + new Vector3(0f, 120f), ShopOrigin + new Vector3(-60f, 120f) };
            scene.vine = Resources.Load<Sprite>("Items/VINE");
            scene.visitor = Resources.Load<GameObject>("Visitors/Villager");
        }

        /// <summary>
        /// The swords' trailer shot in the village: the hero's and his companion's figures, the points they walk
        /// to, the camera's points, the looks they take with their swords, the animation that hands them over.
        /// </summary>
        static void BuildTrailerSwords(GameObject go)
        {
            TrailerScene2 scene = go.AddComponent<TrailerScene2>();
            scene.anim = go.AddComponent<Animator>();
            scene.willMind = Actor(go, "Will", "Will");
            scene.willMind.transform.localPosition = new Vector3(-200f, -40f);
            scene.tomoMind = Actor(go, "Tomo", "Tomo");
            scene.tomoMind.transform.localPosition = new Vector3(-100f, -40f);
            scene.willPoint1 = Child(go, "WillPoint1", new Vector3(-120f, -40f)).transform;
            scene.willPoint2 = Child(go, "WillPoint2", new Vector3(100f, -40f)).transform;
            scene.tomoPoint2 = Child(go, "TomoPoint2", new Vector3(130f, -40f)).transform;
            scene.cameraPoint = Child(go, "CameraPoint", new Vector3(-100f, 0f)).transform;
            scene.cameraPoint2 = Child(go, "CameraPoint2", new Vector3(100f, 0f)).transform;
            scene.willSword = Resources.Load<RuntimeAnimatorController>("Citizens/WillSword");
            scene.tomoSword = Resources.Load<RuntimeAnimatorController>("Citizens/TomoSword");
        }

        // The gates' trailer shot: its animation and the two points the camera pans between.
        static void BuildTrailerGates(GameObject go)
        {
            TrailerScene3 scene = go.AddComponent<TrailerScene3>();
            scene.animator = go.AddComponent<Animator>();
            scene.camPos1 = Child(go, "CamPos1", new Vector3(0f, 420f)).transform;
            scene.camPos2 = Child(go, "CamPos2", new Vector3(0f, 560f)).transform;
        }

        // A townsperson, talked to through his trigger. The cinematics copy the elder (same looks) and hide him
        // while the copy acts.
        static GameObject BuildCitizen(GameObject go, string name, string controller)
        {
            ActorParts(go, name, controller);
            go.AddComponent<Citizen>();
            Trigger(Child(go, "Talk"), ActionTrigger.ActionTriggerType.instantActionTrigger);
            return go;
        }

        /// <summary>
        /// A character of the cinematics, moved by messages (no AI manager): as VisitorAnimations lays a visitor out,
        /// the art (child 0) with the body sprite (0), the shadow (1) and the speech bubble (2: its animator, the
        /// bubble's art with the sprite shown in it).
        /// </summary>
        static DummyMind Actor(GameObject parent, string name, string controller)
        {
            return ActorParts(Child(parent, name), name, controller);
        }

        static DummyMind ActorParts(GameObject go, string name, string controller)
        {
            go.AddComponent<DummyAgent>();
            go.AddComponent<DummyBody>();
            go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Citizens/" + controller);
            GameObject art = Child(go, "Art");
            Child(art, "Body", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender));
            Child(art, "Shadow", typeof(SpriteRenderer));
            GameObject bubble = Child(art, "Bubble", typeof(Animator));
            GameObject bubbleArt = Child(bubble, "BubbleArt");
            Child(bubbleArt, "Frame", typeof(SpriteRenderer));
            Child(bubbleArt, "Content", typeof(SpriteRenderer));
            go.AddComponent<VisitorAnimations>();
            go.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
            DummyMind mind = go.AddComponent<DummyMind>();
            mind.citizenName = name;
            return mind;
        }
    }

    /// <summary>
    /// Stands in for the new game of the slot screen that the main menu lacks: once the menu is up, the slot is
    /// read and, while its tutorial has not been played, the tutorial goes on from its next scene (TutorialManager,
    /// with the agents' system its scenes' characters use, made with the managers, as its scenes are); each scene
    /// ended is written in the slot. A slot that has played the tutorial goes to the town.
    /// </summary>
    public class TutorialFromStart : MonoBehaviour
    {
        public int slot;

        IEnumerator Start()
        {
            yield return Scenes.WaitForMainMenu();

            GameManager.Instance.SelectGameSlot(slot);
            int played = GameManager.Instance.currentGameSlot.playedTutorial;
            if (played >= TutorialTypes.Definitive)
            {
                GameManager.Instance.LoadTownSceneFromMainMenu();
                yield break;
            }

            Debug.Log("Playing the tutorial of slot " + slot + " from its scene " + played);
            // The tutorial's scenes are made among the managers: the intro unloads the main menu it starts on.
            SceneManager.SetActiveScene(gameObject.scene);
            GameObject manager = new GameObject("TutorialManager", typeof(AgentSystem));
            TutorialManager.OnTutorialSceneFinished += OnSceneFinished;
            manager.AddComponent<TutorialManager>().Start(played);
        }

        void OnSceneFinished(int scene)
        {
            if (GameManager.Instance != null && GameManager.Instance.currentGameSlot != null)
            {
                GameManager.Instance.currentGameSlot.playedTutorial = scene + 1;
            }
            // The next scene is made among the managers too, with what it makes before it loads a scene of its
            // own: the dungeon or the town it goes to replaces the one the last scene ended in.
            SceneManager.SetActiveScene(gameObject.scene);
        }

        void OnDestroy()
        {
            TutorialManager.OnTutorialSceneFinished -= OnSceneFinished;
        }
    }
}
