/*
 * These tests cover the program's start: the review screen must hold for its delay before the
 * managers load, and a key script passed to Program.Main must drive the hero's input.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ReviewScreenLoadsManagersOnlyAfterItsDelay()
        {
            TestGame.Start();
            EngineLoop.Run(1);
            Assert.Equal("ReviewScreen", TestGame.ActiveScene);
            float delay = Object.FindObjectOfType<ReviewScreenBehaviour>().timeToLoadFirstScene;
            // The delay is counted at 60 frames per second and stopped two frames short: a
            // 3-second delay gives FloorToInt(180) - 2 = 178 frames, with the scene still showing.
            EngineLoop.Run(Mathf.FloorToInt(delay * 60f) - 2);
            Assert.Equal("ReviewScreen", TestGame.ActiveScene);
            EngineLoop.Run(4);
            Assert.Equal("Managers", TestGame.ActiveScene);
        }

        [Fact]
        public void AKeyOfTheStartsKeyScriptReachesTheHerosInventoryAction()
        {
            string data = TestGame.NewFolder();
            Directory.CreateDirectory(data);
            string keys = Path.Combine(data, "keys.txt");
            File.WriteAllText(keys, "# the inventory, once the town is up\n850 I\n");
            // Main returns 0 after running its frames for slot 0.
            Assert.Equal(0, global::Start.Program.Main(new[] { "--data", data, "--slot", "0", "--frames", "860", "--keys", keys }));
            Assert.IsType<HeroInventoryPanel>(GUIManager.Instance.CurrentInventory);
        }
    }
}
