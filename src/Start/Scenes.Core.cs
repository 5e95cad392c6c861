// The start's builders of the "Managers" and "MainMenu" scenes, and the hero's prefab. "Managers" is loaded
// single by the review screen and stays; GameManager loads the main menu, the town and the dungeon beside it.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The slot that the start plays once the main menu is up (--slot N); -1 for none.
        /// </summary>
        public static int SlotToLoad = -1;

        /// <summary>
        /// Prefabs that code finds by name through PrefabRegister ("ItemStack"...): each part adds its own in its
        /// Register*; the "Managers" builder hands them to the scene's PrefabRegister.
        /// </summary>
        public static readonly List<GameObject> RegisteredPrefabs = new List<GameObject>();

        public const string HeroPrefab = "Hero/HeroMerchant";

        static partial void RegisterCore()
        {
            RegisteredPrefabs.Clear();
            SceneManager.RegisterBuilder("Managers", BuildManagers);
            SceneManager.RegisterBuilder(GameManager.MainMenuScene, BuildMainMenu);
            SceneManager.RegisterBuilder(GameManager.TownScene, BuildTown);
            RegisterItems();
            Prefab.Make(HeroPrefab, BuildHero);
        }

        static void BuildManagers()
        {
            // Before GameManager, whose Awake fills it with the recipes (its own Awake starts it empty).
            new GameObject("RecipeManager").AddComponent<RecipeManager>();
            // Next, so that its Awake reads the platform and the data before the other managers wake.
            GameObject core = new GameObject("GameManager");
            GameManager gameManager = core.AddComponent<GameManager>();
            core.AddComponent<HeroStatistics>();
            gameManager.heroMerchantPrefab = Resources.Load<GameObject>(HeroPrefab);
            gameManager.emblemPortalPrefab = Resources.Load<GameObject>("Dungeon/EmblemPortal");

            new GameObject("PrefabRegister").AddComponent<PrefabRegister>().prefabs = new List<GameObject>(RegisteredPrefabs);
            // Items brought back from the dungeon wait here for the results panel and the rival.
            new GameObject("RecuperableItems");
            // Items sent home from the dungeon (the home chest, the send-to-shop effect) wait here for the shop.
            new GameObject("RescuedItems");

            GameObject canvas = new GameObject("Canvas - GUI", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            GUIManager gui = canvas.AddComponent<GUIManager>();
            gui.content = RectChild(canvas, "Content");
            gui.dynamicBackground = RectChild(canvas, "DynamicBackground");
            gui.dynamicForeground = RectChild(canvas, "DynamicForeground");
            gui.darkLayer = RectChild(canvas, "DarkLayer").gameObject.AddComponent<Image>();
            gui.darkLayer.enabled = false;
            gui.fade = RectChild(canvas, "Fade").gameObject.AddComponent<Image>();
            gui.fade.color = new Color(0f, 0f, 0f, 0f);
            gui.fade.enabled = false;

            // The wheel of the day's time, turned while the shop is open and when the day changes.
            GameObject wheelPanel = RectChild(canvas, "DayAfternoonPanel").gameObject;
            DayAfternoonPanel dayAfternoon = wheelPanel.AddComponent<DayAfternoonPanel>();
            dayAfternoon.transformWheel = RectChild(wheelPanel, "Wheel");
            dayAfternoon.transformDayTimeWheel = RectChild(dayAfternoon.transformWheel.gameObject, "DayTimeWheel");
            dayAfternoon.imageFade = RectChild(wheelPanel, "Fade").gameObject.AddComponent<Image>();
            dayAfternoon.textDayMonth = RectChild(wheelPanel, "DayMonth").gameObject.AddComponent<Text>();
            gui.dayAfternoonPanel = dayAfternoon;
            AddManagersHero(canvas);

            new GameObject("TimeManagerV2").AddComponent<TimeManagerV2>();
            new GameObject("SoundManager").AddComponent<SoundManager>();

            // One playlist controller for each of the manager's playlists.
            PlaylistManager playlists = new GameObject("PlaylistManager").AddComponent<PlaylistManager>();
            foreach (FieldInfo field in typeof(PlaylistManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(PlaylistController))
                {
                    GameObject controller = new GameObject(field.Name);
                    controller.transform.SetParent(playlists.transform, false);
                    field.SetValue(playlists, controller.AddComponent<PlaylistController>());
                }
            }

            AddManagersHud(gui);
            AddManagersDungeon(gui);
            AddManagersOptions(gui);
            AddManagersTown(gui);
            AddManagersStory(gui);
            AddManagersTools(gameManager, gui);
            AddManagersMisc();
        }

        static RectTransform RectChild(GameObject parent, string name)
        {
            return (RectTransform)Child(parent, name, typeof(RectTransform)).transform;
        }

        // A child object; under a UI object it is a UI object too, as the editor makes it.
        static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            GameObject child = new GameObject(name, components);
            if (parent.transform is RectTransform)
            {
                child.AddComponent<RectTransform>();
            }
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition, params System.Type[] components)
        {
            GameObject child = Child(parent, name, components);
            child.transform.localPosition = localPosition;
            return child;
        }

        static T Part<T>(GameObject parent, string name) where T : Component
        {
            return RectChild(parent, name).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// A one-frame animation of a placeholder sprite, at 12 frames a second, named by its path.
        /// </summary>
        static SpriteAnimationData SpriteAnimation(string spritePath)
        {
            SpriteAnimationData data = ScriptableObject.CreateInstance<SpriteAnimationData>();
            data.name = spritePath;
            data.fps = 12;
            data.sprites.Add(Resources.Load<Sprite>(spritePath));
            return data;
        }

        /// <summary>
        /// The hero with the parts his Init finds by name: his art, the weapon and armour pieces, the trail.
        /// </summary>
        static void BuildHero(GameObject hero)
        {
            hero.tag = "Player";
            hero.AddComponent<Rigidbody2D>();
            hero.AddComponent<BoxCollider2D>();
            // With no clips nor transitions he stays in the state his controller starts in, where moving is allowed.
            Animator animator = hero.AddComponent<Animator>();
            animator.defaultState = "Idle";
            animator.SetStateTag("Idle", "Idle");
            SMAnimatorHandler states = hero.AddComponent<SMAnimatorHandler>();
            states.names = HeroStates();
            states.nameHashes = states.names.ConvertAll(Animator.StringToHash);
            hero.AddComponent<HeroMerchantStats>();
            HeroMerchantInventory inventory = hero.AddComponent<HeroMerchantInventory>();
            HeroMerchantController controller = hero.AddComponent<HeroMerchantController>();
            HeroMerchant merchant = hero.AddComponent<HeroMerchant>();
            merchant.heroMerchantController = controller;

            merchant.depthOrderer = Child(hero, "HeroMerchantArt", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender)).GetComponent<SpriteDepthOrderRender>();
            Child(hero, "AbilityGhostEffect", typeof(GhostEffect));
            // What stands on each side of him, to act on.
            controller.frontActionArea = Child(hero, "FrontActionArea", typeof(BoxCollider2D), typeof(ActionArea));
            controller.backActionArea = Child(hero, "BackActionArea", typeof(BoxCollider2D), typeof(ActionArea));
            controller.leftActionArea = Child(hero, "LeftActionArea", typeof(BoxCollider2D), typeof(ActionArea));
            controller.rightActionArea = Child(hero, "RightActionArea", typeof(BoxCollider2D), typeof(ActionArea));
            controller.MerchantHeroMerchantTrail = Child(hero, "MerchantTrail", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            controller.foresHeroMerchantTrail = Child(hero, "ForestTrail", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            controller.abilityEffect = Child(hero, "AbilityEffect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            // Holding B in the dungeon charges the pendant (or feeds the mirror); only grass and the tutorial turn it off.
            controller.canUseMirrorShortcut = true;
            controller.potionGameObjectEffect = Resources.Load<GameObject>("Hero/PotionEffect");
            // The flash of a shield charge lost to a hit, and its wave.
            merchant.spriteRendererWillShieldLoss = Child(hero, "ShieldLoss", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            merchant.spriteRendererWillShieldLossWave = Child(hero, "ShieldLossWave", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            merchant.willShieldLossAnimation = SpriteAnimation("Hero/ShieldLoss");
            merchant.willShieldLossWaveAnimation = SpriteAnimation("Hero/ShieldLossWave");
            // The items he carries hang from him, so they go with him from scene to scene.
            inventory.weaponParent = Child(hero, "Weapon");
            inventory.headParent = Child(hero, "Head", typeof(SpriteRenderer), typeof(Animator));
            inventory.bodyParent = Child(hero, "Body", typeof(SpriteRenderer), typeof(Animator));
            inventory.bootsParent = Child(hero, "Boots", typeof(SpriteRenderer), typeof(Animator));
            inventory.abilityParent = Child(hero, "Ability");
            inventory.potionParent = Child(hero, "Potion");
            inventory.bagInventoryParent = Child(hero, "Bag");
        }

        static void BuildMainMenu()
        {
            GameObject menu = new GameObject("MainMenu", typeof(RectTransform));
            Child(menu, "Logo", typeof(Image), typeof(MainMenuLogoSequence));
            Child(menu, "CloudLeft", typeof(Image), typeof(MainMenuCloud)).GetComponent<MainMenuCloud>().moveDirection = MainMenuCloud.StartScreenCloudMoveDirection.Left;
            Child(menu, "CloudRight", typeof(Image), typeof(MainMenuCloud)).GetComponent<MainMenuCloud>().moveDirection = MainMenuCloud.StartScreenCloudMoveDirection.Right;
            Child(menu, "LowCloud", typeof(Image), typeof(MainMenuLowCloud));

            // Played once: a return to the menu leaves the player on it.
            if (SlotToLoad >= 0)
            {
                menu.AddComponent<SlotFromStart>().slot = SlotToLoad;
                SlotToLoad = -1;
            }
        }

        // What the start asks for once the main menu is up: a coroutine yields this until then.
        internal static IEnumerator WaitForMainMenu()
        {
            while (!GameManager.Instance.NotLoadingScene || SceneManager.GetActiveScene().name != GameManager.MainMenuScene)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Stands in for the slot screen that the main menu lacks: once the menu is up, the slot given to the start
    /// is played through GameManager (a new game when the slot has never been saved).
    /// </summary>
    public class SlotFromStart : MonoBehaviour
    {
        public int slot;

        IEnumerator Start()
        {
            yield return Scenes.WaitForMainMenu();

            Debug.Log("Playing slot " + slot);
            GameManager.Instance.SelectGameSlot(slot);
            GameManager.Instance.LoadTownSceneFromMainMenu();
        }
    }
}
