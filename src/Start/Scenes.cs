// The start's scene builders: one per scene name that the code loads. Each makes the GameObjects with the
// components that the code expects in that scene and sets only the fields that their Awake, Start and Update need.
// The builders of each part of the game stand in their own file (Scenes.*.cs).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static partial class Scenes
    {
        public const string First = "ReviewScreen";

        public static void Register()
        {
            SceneManager.RegisterBuilder(First, BuildReviewScreen);
            RegisterCore();
            RegisterHud();
            RegisterShop();
            RegisterDungeon();
            RegisterOptions();
            RegisterStory();
            RegisterTools();
        }

        static void BuildReviewScreen()
        {
            new GameObject("ReviewScreen").AddComponent<ReviewScreenBehaviour>();
        }

        // "Managers", "MainMenu" and "Town", the managers' and the hero's prefabs (Scenes.Core.cs, Scenes.Town.cs).
        static partial void RegisterCore();

        // The HUD's and the camera's prefabs (Scenes.Hud.cs).
        static partial void RegisterHud();

        // The shop's, the visitors' and the items' prefabs (Scenes.Shop.cs).
        static partial void RegisterShop();

        // "Dungeon" and its prefabs (Scenes.Dungeon.cs).
        static partial void RegisterDungeon();

        // The options screens' prefabs (Scenes.Options.cs).
        static partial void RegisterOptions();

        // Parts that other builders put into a scene: the HUD and camera objects that live with the managers and
        // the camera's areas in the town (Scenes.Hud.cs); the shop and the village in the town (Scenes.Shop.cs);
        // the options screens among the managers' GUI (Scenes.Options.cs).
        static partial void AddManagersHud(GUIManager gui);
        static partial void AddTownHud();
        static partial void AddShop();
        static partial void AddManagersOptions(GUIManager gui);

        // The town's people and their panels (Scenes.Shop.cs), the calendar, tutorials, cinematics, notebook and
        // achievements (Scenes.Story.cs), the room editor and the debug tools (Scenes.Tools.cs), languages,
        // sound, analytics and bundles (Scenes.Misc.cs).
        static partial void RegisterStory();
        static partial void RegisterTools();
        static partial void AddManagersTown(GUIManager gui);
        static partial void AddManagersStory(GUIManager gui);
        static partial void AddManagersTools(GameManager gameManager, GUIManager gui);
        static partial void AddManagersMisc();
        static partial void AddTownStory();
    }
}
