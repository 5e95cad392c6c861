// The HUD's and the camera's part of the scenes: the camera rig (CameraManager), the HUD (HUDManager, under the
// GUI canvas) and the image pop-up that hides it live with the managers; the town gives the camera its areas. Also the dialog prefabs that the code
// instantiates by path: "Citizen/CitizenDialog" and "Dialogs/InteractiveDialog".
using UnityEngine;
using UnityEngine.UI;
using DigitalRuby.SimpleLUT;

namespace Start
{
    public static partial class Scenes
    {
        static partial void RegisterHud()
        {
            Prefab.Make("Citizen/CitizenDialog", BuildCitizenDialog);
            Prefab.Make("Dialogs/InteractiveDialog", BuildInteractiveDialog);
        }

        static partial void AddManagersHud(GUIManager gui)
        {
            BuildCameraRig();
            BuildHud(gui);
        }

        /// <summary>
        /// The town holds the village and the dungeon entrances, the two areas the camera keeps to there. With no
        /// layout in this build they are wide enough for anything placed in the town.
        /// </summary>
        static partial void AddTownHud()
        {
            CameraManager.Instance.townArea = new Rect(Vector2.zero, new Vector2(4096f, 4096f));
            CameraManager.Instance.dungeonEntrancesArea = new Rect(Vector2.zero, new Vector2(4096f, 4096f));
        }

        static void BuildCameraRig()
        {
            // Built inactive so that CameraManager wakes with its cameras set.
            GameObject rig = new GameObject("CameraManager");
            rig.SetActive(false);
            CameraManager manager = rig.AddComponent<CameraManager>();

            // A room is 20 x 11 tiles of 24 units: a view 270 units high and 16:9 wide shows one.
            Camera main = Child(rig, "Main Camera", typeof(Camera)).GetComponent<Camera>();
            main.tag = "MainCamera";
            main.orthographicSize = 135f;
            main.transform.localPosition = new Vector3(0f, 0f, -10f);
            main.gameObject.AddComponent<PixelBoy>().enabled = false;
            MorningNightFilter filter = main.gameObject.AddComponent<MorningNightFilter>();
            filter.nightEffect_v2 = main.gameObject.AddComponent<SimpleLUT>();
            filter.nightEffect_v2.Amount = 0f;
            filter.townNightFilter = Resources.Load<Texture2D>("Camera/TownNightFilter");
            filter.shopNightFilter = Resources.Load<Texture2D>("Camera/ShopNightFilter");
            filter.pirateDungeonFilter = Resources.Load<Texture2D>("Camera/PirateDungeonFilter");

            Camera antiNight = Child(rig, "AntiNight Camera", typeof(Camera)).GetComponent<Camera>();
            antiNight.orthographicSize = main.orthographicSize;
            antiNight.transform.localPosition = main.transform.localPosition;
            Camera gui = Child(rig, "GUI Camera", typeof(Camera)).GetComponent<Camera>();
            gui.orthographicSize = main.orthographicSize;
            gui.transform.localPosition = main.transform.localPosition;

            manager._camera = main;
            manager._AntiNightCamera = antiNight;
            manager._GUICamera = gui;
            manager.nightFilter = filter;
            rig.SetActive(true);
        }

        /// <summary>
        /// The HUD under the GUI canvas, set as GUIManager.HUDSPanel. Its parts: Money, BagInfo (background, icon,
        /// button), Consumable, Attack, Boss, the minimap panel, the pendant shortcut, the wanderer warning and the
        /// holder of the flying items.
        /// </summary>
        static void BuildHud(GUIManager gui)
        {
            GameObject hud = new GameObject("HUD", typeof(RectTransform));
            hud.SetActive(false);
            HUDManager manager = hud.AddComponent<HUDManager>();
            hud.transform.SetParent(gui.transform, false);
            gui.HUDSPanel = manager;

            manager.moneyGroup = Child(hud, "Money", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.textGold = Child(manager.moneyGroup.gameObject, "Gold", typeof(Text)).GetComponent<Text>();

            manager.BagInfo = Child(hud, "BagInfo", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.imageBackgroundBag = Child(manager.BagInfo.gameObject, "Background", typeof(Image)).GetComponent<Image>();
            Child(manager.BagInfo.gameObject, "Icon", typeof(Image));
            manager.imageButtonBag = Child(manager.BagInfo.gameObject, "Button", typeof(Image)).GetComponent<Image>();

            manager.consumableGroup = Child(hud, "Consumable", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.imageConsumable = Child(manager.consumableGroup.gameObject, "Icon", typeof(Image)).GetComponent<Image>();
            manager.textConsumableQuantity = Child(manager.consumableGroup.gameObject, "Quantity", typeof(Text)).GetComponent<Text>();
            manager.spriteEmptyConsumable = Resources.Load<Sprite>("HUD/EmptyConsumable");

            manager.attackGroup = Child(hud, "Attack", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.imageWeaponSet = Child(manager.attackGroup.gameObject, "WeaponSet", typeof(Image)).GetComponent<Image>();

            manager.bossGroup = Child(hud, "Boss", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.imageBossHealth = Child(manager.bossGroup.gameObject, "Health", typeof(Image)).GetComponent<Image>();
            manager.imageBossHealth.type = Image.Type.Filled;
            manager.textBossName = Child(manager.bossGroup.gameObject, "Name", typeof(Text)).GetComponent<Text>();

            manager.minimap = BuildMinimap(hud);
            manager.pendantShortcutHUD = BuildPendantShortcut(hud);
            manager.wandererFeedback = BuildWandererFeedback(hud);
            manager.itemAnimationsParent = (RectTransform)Child(hud, "ItemAnimations").transform;

            hud.SetActive(true);

            gui.imageConfirmationPanel = BuildImageConfirmation(gui.gameObject);
        }

        /// <summary>
        /// The full-screen picture that hides the HUD until the player confirms it (GUIManager's image pop-up).
        /// </summary>
        static ImageConfirmationPanel BuildImageConfirmation(GameObject canvas)
        {
            GameObject go = Child(canvas, "ImageConfirmationPanel", typeof(CanvasGroup));
            ImageConfirmationPanel panel = go.AddComponent<ImageConfirmationPanel>();
            panel.canvasGroup = go.GetComponent<CanvasGroup>();
            GameObject content = Child(go, "Content");
            panel.fade = Child(content, "Fade", typeof(Image)).GetComponent<Image>();
            panel.image = Child(content, "Image", typeof(Image)).GetComponent<Image>();
            panel.coonfirmationButton = Child(content, "Confirm", typeof(CanvasGroup), typeof(Image)).GetComponent<CanvasGroup>();
            return panel;
        }

        /// <summary>
        /// Child 0 ("Content") is the visible map, which the panel shows only inside a dungeon.
        /// </summary>
        static MinimapPanel BuildMinimap(GameObject hud)
        {
            GameObject go = Child(hud, "Minimap");
            GameObject content = Child(go, "Content");
            MinimapPanel minimap = go.AddComponent<MinimapPanel>();
            minimap.roomWidth = 32;
            minimap.roomHeight = 32;
            minimap.currentRoomColor = Color.white;
            minimap.defaultRoomColor = new Color(0.6f, 0.6f, 0.6f, 1f);
            GameObject scroll = Child(content, "Scroll", typeof(ScrollRect));
            minimap.rect = scroll.GetComponent<ScrollRect>();
            minimap.contentBackground = (RectTransform)Child(scroll, "Background").transform;
            minimap.contentTopLayer = (RectTransform)Child(scroll, "TopLayer").transform;
            minimap.rect.content = minimap.contentBackground;
            minimap.minimapDetailLabel = Child(content, "DetailLabel", typeof(CanvasGroup)).GetComponent<CanvasGroup>();

            // The room, door and icon sprites are art: placeholders named by their field.
            FillSprites(minimap, "HUD/Minimap/");
            return minimap;
        }

        static PendantShortcutHUD BuildPendantShortcut(GameObject hud)
        {
            GameObject go = Child(hud, "PendantShortcut");
            PendantShortcutHUD pendant = go.AddComponent<PendantShortcutHUD>();
            pendant.imagePendant = Child(go, "Pendant", typeof(Image)).GetComponent<Image>();
            pendant.imagePendantFill = Child(pendant.imagePendant.gameObject, "Fill", typeof(Image)).GetComponent<Image>();
            pendant.imagePendantWave = Child(pendant.imagePendant.gameObject, "Wave", typeof(Image)).GetComponent<Image>();
            pendant.imageMirror = Child(go, "Mirror", typeof(Image), typeof(MirrorSounds)).GetComponent<Image>();
            Child(pendant.imageMirror.gameObject, "Items");
            pendant.imageMirrorGradient = Child(pendant.imageMirror.gameObject, "Gradient", typeof(Image)).GetComponent<Image>();

            pendant.mirrorAnimations = ScriptableObject.CreateInstance<SpriteAnimationDataCollection>();
            pendant.mirrorAnimations.Add(SpriteAnimation("HUD/Mirror/Open"));
            pendant.mirrorAnimations.Add(SpriteAnimation("HUD/Mirror/Close"));
            return pendant;
        }

        static WandererFeedback BuildWandererFeedback(GameObject hud)
        {
            GameObject go = Child(hud, "WandererFeedback", typeof(Image));
            WandererFeedback feedback = go.AddComponent<WandererFeedback>();
            feedback.image = go.GetComponent<Image>();
            feedback.wandererIdleAnimations = new System.Collections.Generic.List<SpriteAnimationData>
            {
                SpriteAnimation("HUD/Wanderer/Idle")
            };
            feedback.wandererSpot = SpriteAnimation("HUD/Wanderer/Spot");
            feedback.wandererAngry = SpriteAnimation("HUD/Wanderer/Angry");
            return feedback;
        }

        /// <summary>
        /// The speech bubble of citizens and scripted characters: child 0 the tail, child 1 the background with
        /// the portrait, the text and the next button.
        /// </summary>
        static void BuildCitizenDialog(GameObject root)
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            root.AddComponent<CitizenDialog>();
            Child(root, "Tail", typeof(Image));
            GameObject background = Child(root, "Background", typeof(Image));
            Child(background, "Portrait", typeof(Image));
            Child(background, "Text", typeof(Text), typeof(CanvasGroup));
            Child(background, "Next", typeof(Image));
        }

        /// <summary>
        /// The accept/cancel bubble: child 0 accepts, child 1 cancels.
        /// </summary>
        static void BuildInteractiveDialog(GameObject root)
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            root.AddComponent<InteractiveDialog>();
            Child(root, "Accept", typeof(Image), typeof(Button));
            Child(root, "Cancel", typeof(Image), typeof(Button));
        }
    }
}
