// The start's parts for the calendar, the notebook, the wishlist and the credits among the managers' GUI, the
// tutorial's scenes, and the town's cinematics. The notebook's sections are side panels chained left to right:
// (hero inventory, showcase or chest) -> NotebookPanel -> WishlistPanel -> CalendarPanel.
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
        }

        // The intro's screen: child 1 the texts' container, 2 the picture, 3 the "continue" prompt; the lower
        // text sits on an image of its own.
        static void BuildIntroGui(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            UiImage(go, "Fade");
            GameObject container = Child(go, "Container", typeof(RectTransform), typeof(CanvasGroup));
            UiText(container, "CenterText");
            UiText(UiImage(container, "TextBox").gameObject, "LowerText");
            UiImage(go, "Background");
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

        static partial void AddManagersStory()
        {
            GUIManager gui = Object.FindObjectOfType<GUIManager>();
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
            foreach (ChestInventoryPanel chestPanel in canvas.GetComponentsInChildren<ChestInventoryPanel>(true))
            {
                chestPanel.right = notebook;
            }
            foreach (ShowcaseInventoryPanel showcasePanel in canvas.GetComponentsInChildren<ShowcaseInventoryPanel>(true))
            {
                showcasePanel.right = notebook;
            }
            notebook.gameObject.SetActive(true);
            wishlist.gameObject.SetActive(true);
            calendar.gameObject.SetActive(true);

            gui.creditsPanel = BuildCreditsPanel(canvas);
        }

        // A notebook section, inactive until its references are set (its Awake reads them).
        static T SidePanel<T>(GameObject canvas, string name, string title) where T : SideInventoryPanelContainer
        {
            GameObject go = Child(canvas, name, typeof(RectTransform));
            go.SetActive(false);
            Child(go, "Content", typeof(RectTransform));
            T panel = go.AddComponent<T>();
            panel.animator = go.AddComponent<Animator>();
            // Its animator's "Open" state lets it take input.
            panel.animator.AddStateBehaviour<InventroyPanelOpenState>("Open");
            panel.panelName = title;
            panel.spriteCarouselOn = Resources.Load<Sprite>("GUI/" + name + "/CarouselOn");
            panel.spriteCarouselOff = Resources.Load<Sprite>("GUI/" + name + "/CarouselOff");
            return panel;
        }

        static Text UiText(GameObject parent, string name)
        {
            return Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        }

        static Image UiImage(GameObject parent, string name)
        {
            return Child(parent, name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        }

        // A list entry of the notebook and the wishlist: its icon, name and number.
        static NotebookSlotGUI NotebookSlot(GameObject parent, string name, InventorySlotGUIData data)
        {
            GameObject go = Child(parent, name, typeof(RectTransform), typeof(Button));
            NotebookSlotGUI slot = go.AddComponent<NotebookSlotGUI>();
            slot.data = data;
            slot.imageBackground = UiImage(go, "Background");
            slot.imageItem = UiImage(go, "Item");
            slot.textQuantity = UiText(go, "Quantity");
            slot.imageOutline = UiImage(go, "Outline");
            slot.imageSelector = UiImage(go, "Selector");
            slot.imageWishlisted = UiImage(go, "Wishlishted");
            slot.imageExclamation = UiImage(go, "Exclamation");
            slot.textSlotNumber = UiText(go, "SlotNumber");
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
            panel.textTopHint = UiText(panel.topHint, "Text");
            panel.botHint = Child(content, "BotHint", typeof(RectTransform));
            panel.textBotHint = UiText(panel.botHint, "Text");
            panel.middleHint = Child(content, "MiddleHint", typeof(RectTransform));
            panel.textMiddleHint = UiText(panel.middleHint, "Text");
            panel.rectMiddleHintLine = RectChild(panel.middleHint, "Line");
            panel.rectMiddleHintCoin = RectChild(panel.middleHint, "Coin");

            // The sort button: its arrows are its second and third children.
            GameObject filter = Child(content, "Filter", typeof(RectTransform), typeof(Button));
            UiImage(filter, "Label");
            UiImage(filter, "Up").color = Color.white;
            UiImage(filter, "Down").color = Color.gray;
            panel.gameObjectFilter = filter;

            panel.imageLBButton = UiImage(content, "LB");
            panel.textLBButton = UiText(content, "LBText");
            panel.imageRBButton = UiImage(content, "RB");
            panel.textRBButton = UiText(content, "RBText");
            panel.imageDescription = UiImage(content, "Description");
            panel.labelPage = UiText(content, "Page");
            panel.labelCultureName = UiText(content, "CultureName");
            panel.imageOrnament1Left = UiImage(content, "Ornament1Left");
            panel.imageOrnament2Left = UiImage(content, "Ornament2Left");
            panel.imageOrnament1Right = UiImage(content, "Ornament1Right");
            panel.imageOrnament2Right = UiImage(content, "Ornament2Right");
            panel.imageBaseColor = UiImage(content, "BaseColor");

            ScrollRect scroll = Child(content, "DescriptionScroll", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.viewport = RectChild(scroll.gameObject, "Viewport");
            scroll.content = RectChild(scroll.viewport.gameObject, "Content");
            panel.scrollRectDescription = scroll;
            panel.labelDescription = UiText(scroll.content.gameObject, "Text");

            panel.statsGO = Child(content, "Stats", typeof(RectTransform));
            panel.textHealth = UiText(panel.statsGO, "Health");
            panel.textStrength = UiText(panel.statsGO, "Strength");
            panel.textArmor = UiText(panel.statsGO, "Armor");
            panel.textSpeed = UiText(panel.statsGO, "Speed");
            panel.textInt = UiText(panel.statsGO, "Intelligence");
            panel.imageCombatEffect = UiImage(panel.statsGO, "CombatEffect");

            // The last prices paid, each label two levels under an image (the tutorial lights it up).
            GameObject prices = Child(content, "Prices", typeof(RectTransform), typeof(Image));
            panel.textLastTooCheap = UiText(Child(prices, "TooCheap", typeof(RectTransform)), "Text");
            panel.textLastCheap = UiText(Child(prices, "Cheap", typeof(RectTransform)), "Text");
            panel.textLastExpensive = UiText(Child(prices, "Expensive", typeof(RectTransform)), "Text");
            panel.textLastTooExpensive = UiText(Child(prices, "TooExpensive", typeof(RectTransform)), "Text");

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
                    imageItem = UiImage(ingredient, "Item"),
                    textRequired = UiText(ingredient, "Required"),
                    textOwned = UiText(ingredient, "Owned"),
                    imageStatus = UiImage(ingredient, "Status")
                });
            }

            panel.labelPage = UiText(content, "Page");
            panel.localizeIngredientTitle = UiText(content, "IngredientTitle").gameObject.AddComponent<I2.Loc.Localize>();
            panel.imageItemDescription = UiImage(content, "ItemDescription");
            panel.upStick = Child(content, "UpStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            panel.downStick = Child(content, "DownStick", typeof(RectTransform), typeof(Image), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
            panel.spriteTick = Resources.Load<Sprite>("GUI/Wishlist/Tick");
            panel.spriteCross = Resources.Load<Sprite>("GUI/Wishlist/Cross");
            panel.buttonWishlist = UiImage(content, "ButtonWishlist");
            panel.textWishlist = UiText(content, "TextWishlist");
            return panel;
        }

        static CalendarPanel BuildCalendarPanel(GameObject canvas)
        {
            CalendarPanel panel = SidePanel<CalendarPanel>(canvas, "CalendarPanel", "GUI/CALENDAR");
            GameObject content = panel.transform.Find("Content").gameObject;

            // The month: a grid of 28 days (four 7-day weeks).
            MonthPanel month = Child(content, "Month", typeof(RectTransform)).AddComponent<MonthPanel>();
            month.textMonthName = UiText(month.gameObject, "MonthName");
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
                day.imageBase = UiImage(cell, "Base");
                day.imageSelector = UiImage(cell, "Selector");
                day.textTitle = UiText(cell, "Title");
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
            info.textTitle = UiText(info.gameObject, "Title");
            info.imageQuestGiver = UiImage(info.gameObject, "QuestGiver");
            info.textQuestQuantity = UiText(info.gameObject, "Quantity");
            info.imageQuestTarget = UiImage(info.gameObject, "Target");
            info.textQuestTargetName = UiText(info.gameObject, "TargetName");
            info.textQuestDescription = UiText(info.gameObject, "Description");
            info.imageStatus = UiImage(info.gameObject, "Status");
            info.textStatus = UiText(info.gameObject, "StatusText");
            info.textReward = UiText(info.gameObject, "Reward");
            panel.dayInfoPanel = info;

            // The hero's quest slots, lit while free.
            for (int i = 0; i < 4; i++)
            {
                panel.imageQuest.Add(UiImage(content, "Quest" + i));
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
            panel.creditsText = UiText(scroll.content.gameObject, "Credits");
            for (int i = 0; i < 6; i++)
            {
                panel.backerColumns.Add(UiText(scroll.content.gameObject, "Backers" + i));
            }
            panel.skipGroup = Child(content, "Skip", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            panel.chargeSkip = UiImage(panel.skipGroup.gameObject, "Charge");
            panel.fade = Child(content, "Fade", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            go.SetActive(true);
            return panel;
        }

        static partial void AddTownStory()
        {
            // The town's cinematics: the worker who builds the shop's upgrades and the new townspeople's houses,
            // and the elder who tells what a beaten boss has opened (his own copy, hidden until then).
            GameObject go = new GameObject("TownCinematics");
            go.SetActive(false);
            TownCinematics cinematics = go.AddComponent<TownCinematics>();
            cinematics.agentSystem = Object.FindObjectOfType<AgentSystem>();
            TownBoardInteractive board = Object.FindObjectOfType<TownBoardInteractive>();
            if (board != null)
            {
                cinematics.townboardTrigger = board.GetComponent<ActionTrigger>();
            }

            cinematics.workerMind = Actor(go, "Worker", "Worker");
            cinematics.worker = cinematics.workerMind.gameObject.AddComponent<WorkerCinematicActionable>();
            cinematics.worker.townCinematics = cinematics;
            cinematics.workerMind.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            cinematics.workerTrigger = cinematics.workerMind.gameObject.AddComponent<ActionTrigger>();
            cinematics.workerTrigger.type = ActionTrigger.ActionTriggerType.instantActionTrigger;
            cinematics.workerTrigger.actionableHolder = cinematics.workerMind.gameObject;
            cinematics.workerTrigger.onExecuteAction.AddListener(cinematics.worker.OnWillInteract);
            cinematics.workerMind.gameObject.SetActive(false);

            cinematics.unlockBossZenonMind = Actor(go, "Zenon", "Grandpa");
            cinematics.unlockBossZenonAnimations = cinematics.unlockBossZenonMind.GetComponent<VisitorAnimations>();
            cinematics.unlockBossZenonMind.gameObject.SetActive(false);

            // Where they walk: by the shop, by the dungeons' gates and the houses of the staff the board hires.
            cinematics.ShopAnimationOuterPoint = Point(go, "ShopOuterPoint", new Vector3(0f, -160f));
            cinematics.ShopAnimationShopPoint = Point(go, "ShopPoint", new Vector3(0f, -80f));
            cinematics.ShopAnimationShopCameraPoint = Point(go, "ShopCameraPoint", new Vector3(0f, -40f));
            cinematics.unlockBossGranpaBegin = Point(go, "GranpaBegin", new Vector3(-200f, 300f));
            cinematics.unlockBossGranpaEnd = Point(go, "GranpaEnd", new Vector3(-120f, 300f));
            cinematics.willSpot = Point(go, "WillSpot", new Vector3(-80f, 300f));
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

        static Transform Point(GameObject parent, string name, Vector3 position)
        {
            Transform point = Child(parent, name).transform;
            point.localPosition = position;
            return point;
        }

        /// <summary>
        /// A character of the cinematics, moved by messages (no AI manager): as VisitorAnimations lays a visitor out,
        /// the art (child 0) with the body sprite (0), the shadow (1) and the speech bubble (2: its animator, the
        /// bubble's art with the sprite shown in it).
        /// </summary>
        static DummyMind Actor(GameObject parent, string name, string controller)
        {
            GameObject go = Child(parent, name, typeof(DummyAgent), typeof(DummyBody), typeof(Animator));
            go.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Citizens/" + controller);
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
            while (!GameManager.Instance.NotLoadingScene || SceneManager.GetActiveScene().name != GameManager.MainMenuScene)
            {
                yield return null;
            }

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
        }

        void OnDestroy()
        {
            TutorialManager.OnTutorialSceneFinished -= OnSceneFinished;
        }
    }
}
