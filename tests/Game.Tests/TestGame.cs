// Sets the game up for a test as the program starts it (Start.Program.Setup), in a data folder of its own.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class TestGame
    {
        public static string Start()
        {
            var folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            global::Start.Program.Setup(folder);
            return folder;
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

        // A program runs Platform.Init once; tests start the game many times in one process, so the platform's
        // controllers (destroyed with the world) are dropped at each reset and made again by the next GameManager.
        static TestGame()
        {
            EngineLoop.Resetting += () => typeof(EvsaLin.Platforms.Platform)
                .GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, null);
        }
    }
}
