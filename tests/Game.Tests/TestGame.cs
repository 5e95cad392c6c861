// Sets the game up for a test as the program starts it (Start.Program.Setup), in a data folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class TestGame
    {
        // A data folder of the test's own.
        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        }

        public static string Start(string folder = null)
        {
            folder = folder ?? NewFolder();
            global::Start.Program.Setup(folder);
            return folder;
        }

        // Steps until the main menu is up.
        public static void RunToMainMenu()
        {
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.NotLoadingScene
                && ActiveScene == GameManager.MainMenuScene, 600, "the main menu");
        }

        public static string StartToMainMenu(string folder = null)
        {
            folder = Start(folder);
            RunToMainMenu();
            return folder;
        }

        // As the start's --slot N: once the main menu is up, the slot is played; steps until the town stands with
        // its shop, the hero and the shopkeepers' dialogs, and the GUI opens panels.
        public static string PlayTown(int slot = 0, string folder = null, bool debug = false)
        {
            folder = folder ?? NewFolder();
            global::Start.Program.Setup(folder, slot, null, debug);
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded()
                && GameManager.Instance.NotLoadingScene && ShopManager.Instance != null
                && ShopManager.Instance.references != null && ShopManager.Instance.bed != null
                && HeroMerchant.Instance != null && GUIManager.Instance.canOpenPanels
                && UnityEngine.Object.FindObjectOfType<OptionsDialog>() != null, 900, "the town");
            EngineLoop.Run(5);
            return folder;
        }

        // A key pressed on the next frame, then the frames given run.
        public static void Press(KeyCode key, int framesAfter = 3)
        {
            Input.PressKey(key);
            EngineLoop.Run(framesAfter);
        }

        // The loading panel closes once the floor stands and puts the hero in its first room; the GUI lets the
        // closed panel go on its next frame.
        public static DungeonManager WaitForFloor(string what = "the dungeon")
        {
            RunUntil(() => GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene
                && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf, 900, what);
            EngineLoop.Run(2);
            return DungeonManager.Instance;
        }

        public static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

        // Steps the loop until the condition holds; fails after the given number of frames.
        public static void RunUntil(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return;
                EngineLoop.Step();
            }
            Assert.True(condition(), what + " did not happen within " + maxFrames + " frames");
        }

        // The moves given (animation events made by name, the loop's frames) log no error.
        public static void WithoutErrors(Action moves)
        {
            var errors = new List<string>();
            Application.LogCallback record = (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
            };
            Application.logMessageReceived += record;
            try
            {
                moves();
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
            Assert.True(errors.Count == 0, string.Join("\n", errors.Distinct()));
        }

        // A program runs Platform.Init once; tests start the game many times in one process, so the platform's
        // controllers (destroyed with the world) are dropped at each reset and made again by the next GameManager.
        // So are the handlers that a finished game's objects left on the game's static events (the hero skips
        // unsubscribing once the GameManager is gone): they would act in the next world, or fail before its own
        // handlers are called; so are the dialogs the shopkeepers share through static fields (kept for a program's
        // whole run under the managers' canvas), the action sets (a program makes them once, with the bindings it
        // reads at its start), and the tutorial's lock on the hero's weapon. The game's random draws
        // start from the same seed, so that each run of a test takes the same path.
        static TestGame()
        {
            var staticEvents = new System.Collections.Generic.List<FieldInfo>();
            foreach (Type type in typeof(GameManager).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly
                        && (field.Name.StartsWith("On") || type.GetEvent(field.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null))
                        staticEvents.Add(field);
                }
            }
            EngineLoop.Resetting += () =>
            {
                UnityEngine.Random.InitState(0);
                TutorialScene1.isWeaponActive = true;
                typeof(EvsaLin.Platforms.Platform).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                typeof(InputActionsManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                foreach (FieldInfo field in staticEvents) field.SetValue(null, null);
                foreach (string field in new[] { "_dialog", "_optionsDialog", "_dialogResource", "_optionsResource" })
                    typeof(ShopkeeperInteractive).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            };
        }
    }
}
