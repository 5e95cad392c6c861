// Analytics: the game's events, raised as it is played, reach the analytics session opened among the
// managers, with the analytics switched on as a build would.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AnalyticsTests
    {
        // The hits waiting for the next dispatch (sent every 20 s; nothing leaves this machine).
        static List<string> Pending()
        {
            GoogleAnalyticsV4 session = GoogleAnalyticsManager.Instance.googleAnalytics;
            return (List<string>)typeof(GoogleAnalyticsV4).GetField("pendingHits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        }

        // Until the town is up and its loading panel gone, with the shop's music started.
        static void RunToTown()
        {
            TestGame.RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene
                && !GUIManager.Instance.dungeonLoadingPanel.animationHolder.activeSelf, 900, "the town");
            EngineLoop.Run(200);
        }

        static List<string> RunUntilHit(string hit)
        {
            TestGame.RunUntil(() => Pending().Contains(hit), 1200, hit);
            return Pending();
        }

        [Fact]
        public void EachTripIntoTheDungeonIsSentWithItsDayPart()
        {
            MoonlighterAnalytics.isEnabled = true;
            try
            {
                global::Start.Program.Setup(TestGame.NewFolder(), 2);
                RunToTown();
                WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
                List<string> hits = RunUntilHit("event Dungeon/go_to_dungeon_day//0");
                Assert.Equal(hits.IndexOf("event Dungeon/go_to_dungeon_day//0") - 1, hits.LastIndexOf("event Dungeon/go_to_dungeon//0"));

                // Back by the pendant, the town in the afternoon: the next trip is a night's.
                HeroMerchant.Instance.LoadTownScene();
                RunToTown();
                WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
                hits = RunUntilHit("event Dungeon/go_to_dungeon_night//0");
                Assert.Equal(hits.IndexOf("event Dungeon/go_to_dungeon_night//0") - 1, hits.LastIndexOf("event Dungeon/go_to_dungeon//0"));
            }
            finally
            {
                MoonlighterAnalytics.isEnabled = false;
            }
        }

        [Fact]
        public void NothingIsSentWhileTheAnalyticsAreSwitchedOff()
        {
            global::Start.Program.Setup(TestGame.NewFolder(), 2);
            RunToTown();
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            TestGame.WaitForFloor();
            Assert.DoesNotContain(Pending(), hit => hit.StartsWith("event"));
        }
    }
}
