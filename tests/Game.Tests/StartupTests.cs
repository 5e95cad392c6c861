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
            EngineLoop.Run(Mathf.FloorToInt(delay * 60f) - 2);
            Assert.Equal("ReviewScreen", TestGame.ActiveScene);
            EngineLoop.Run(4);
            Assert.Equal("Managers", TestGame.ActiveScene);
        }
    }
}
