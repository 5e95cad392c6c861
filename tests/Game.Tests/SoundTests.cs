// Sound and music: the playlists switched as the game goes from the menu to the shop, the town and the
// dungeon and as the day part changes, the ambient sounds, and the sounds that the game's scripts play.
using System.Collections;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests
{
    public class SoundTests
    {
        static PlaylistManager Music { get { return PlaylistManager.Instance; } }

        static void RunToTown()
        {
            TestGame.RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene
                && ShopManager.Instance != null && ShopManager.Instance.references != null, 900, "the town");
        }

        // The voices of a sound group still playing (the stand-in's own count: nothing is heard).
        static int Playing(string group)
        {
            var groups = (IDictionary)typeof(MasterAudio).GetField("groups", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object found = groups.Contains(group) ? groups[group] : null;
            return found == null ? 0 : ((IList)found.GetType().GetField("Voices").GetValue(found)).Count;
        }

        static void AssertPlays(PlaylistController controller, string playlist, float volume)
        {
            Assert.Equal(PlaylistController.PlaylistStates.Playing, controller.PlaylistState);
            Assert.Equal(playlist, controller.PlaylistName);
            Assert.Equal(volume, controller.PlaylistVolume);
        }

        // The hero steps out of his shop through its door.
        static void LeaveTheShop()
        {
            Object.FindObjectOfType<ShopEntranceDoor>().ExitShop();
            TestGame.RunUntil(() => HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.DungeonMode, 120, "the hero outdoors");
            EngineLoop.Run(60);
        }

        [Fact]
        public void TheMenuTheShopAndTheTownEachPlayTheirOwnMusic()
        {
            TestGame.Start();
            TestGame.RunToMainMenu();
            AssertPlays(Music.mainMenuPlaylistController, "MainMenuPlaylist", 1f);

            GameManager.Instance.SelectGameSlot(0);
            GameManager.Instance.LoadTownSceneFromMainMenu();
            RunToTown();
            // The shop's music comes in three seconds after the town, the closed shop's track audible.
            EngineLoop.Run(200);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.mainMenuPlaylistController.PlaylistState);
            AssertPlays(Music.shopPlaylistController, "ShopPlaylist", 1f);
            AssertPlays(Music.shopOpenPlaylistController, "ShopOpenPlaylist", 0f);

            ItemStack ore = ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 2);
            ShopManager.Instance.references.shopShowcases[0].SetItemInPosition(ore, 0);
            Assert.Equal(1, Playing("showcase_place_item"));

            LeaveTheShop();
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.shopPlaylistController.PlaylistState);
            AssertPlays(Music.townPlaylistController, "TownPlaylist", 1f);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.townNightPlaylistController.PlaylistState);
            // The shopkeepers' layers run silent, to be faded in beside them.
            AssertPlays(Music.townBlacksmithPlaylistController, "TownBlacksmithPlaylist", 0f);
            Assert.Equal(1, Playing(AmbientSoundManager.townWindAmbientSound));
        }

        [Fact]
        public void TheDungeonsMusicReplacesTheTownsAndTheTownComesBackWithTheNightsMusic()
        {
            global::Start.Program.Setup(TestGame.NewFolder(), 1);
            RunToTown();
            WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
            TestGame.RunUntil(() => Music.golemDungeonPlaylistController.PlaylistState == PlaylistController.PlaylistStates.Playing,
                1200, "the dungeon's music");
            AssertPlays(Music.golemDungeonPlaylistController, "GolemDungeonPlaylist", 1f);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.shopPlaylistController.PlaylistState);
            Assert.Equal(0f, Music.golemBossPlaylistController.PlaylistVolume);

            // The pendant: home in the afternoon.
            HeroMerchant.Instance.LoadTownScene();
            RunToTown();
            EngineLoop.Run(30);
            Assert.Equal(DayTime.Afternoon, TimeManagerV2.Instance.CurrrentDayTime);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.golemDungeonPlaylistController.PlaylistState);
            AssertPlays(Music.townNightPlaylistController, "TownNightPlaylist", 1f);
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.townPlaylistController.PlaylistState);
        }

        [Fact]
        public void WalkingToTheDungeonGateKeepsTheTownsWindUnderTheGatesWindAndStopsTheMusic()
        {
            global::Start.Program.Setup(TestGame.NewFolder(), 1);
            RunToTown();
            LeaveTheShop();
            Assert.Equal(1, Playing(AmbientSoundManager.townWindAmbientSound));

            // The town's path to the gate: a zone the hero walks into (the engine's trigger message, called by hand).
            TravelToDungeonZone zone = new GameObject("ToDungeon").AddComponent<TravelToDungeonZone>();
            zone.reeturnPoint = new GameObject("ReturnPoint");
            zone.OnTriggerEnter2D(HeroMerchant.Instance.GetComponent<Collider2D>());
            EngineLoop.Run(180);

            Assert.Equal(1, Playing(AmbientSoundManager.dungeonEntranceWindAmbientSound));
            Assert.Equal(1, Playing(AmbientSoundManager.townWindAmbientSound));
            Assert.Equal(PlaylistController.PlaylistStates.Stopped, Music.townPlaylistController.PlaylistState);
            Assert.Equal(zone.reeturnPoint, VillageManager.Instance.lastVillageEntrancePoint);
        }

        [Fact]
        public void AMutedChannelKeepsTheLevelAskedMeanwhileAndThePauseLowersMusicAndEffects()
        {
            TestGame.Start();
            TestGame.RunToMainMenu();
            AudioMixer mixer = GlobalAudioManager.Instance.masterMixer;
            float level;

            GlobalAudioManager.SetVolume("musicVol", 0.5f, 0f);
            GlobalAudioManager.MuteMixer("musicVol");
            GlobalAudioManager.SetVolume("musicVol", 1f, 0f);
            EngineLoop.Run(2);
            Assert.True(mixer.GetFloat("musicVol", out level));
            Assert.Equal(-80f, level);

            GlobalAudioManager.UnMuteMixer("musicVol");
            EngineLoop.Run(20);
            mixer.GetFloat("musicVol", out level);
            Assert.Equal(10f, level);

            GlobalAudioManager.SetVolume("sfxVol", 0.5f, 0f);
            GlobalAudioManager.SetVolume("uiVol", 1f, 0f);
            GlobalAudioManager.UpdateVolume(0.2f, 0f, true);
            EngineLoop.Run(20);
            mixer.GetFloat("musicVol", out level);
            Assert.Equal(-3f, level);
            mixer.GetFloat("sfxVol", out level);
            Assert.Equal(-7f, level);
            mixer.GetFloat("uiVol", out level);
            Assert.Equal(11f, level);
        }
    }
}
