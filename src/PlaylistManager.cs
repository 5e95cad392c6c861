/*
 * Drives background music by starting named MasterAudio playlists on per-scene controllers and
 * crossfading their volumes. Town music runs several layered controllers at once with only the day
 * or night track raised; the shop runs an open and a closed track together and crossfades between
 * them; dungeons use one controller per culture, with a shared generic controller faded over it
 * for wanderer and onsen scenes. The main menu, town, shop, dungeon and credits starts stop all
 * playlists first, while the boss, wanderer and onsen transitions only change volumes over what is
 * already playing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PlaylistManager : MonoBehaviour {

	/// <summary>
	/// Finds the scene's PlaylistManager on first access and caches it; if none exists it returns
	/// null and searches again next time.
	/// </summary>
	public static PlaylistManager Instance {
		get	{
			if (_instance == null) {
				_instance = FindObjectOfType<PlaylistManager>();
			}
			return PlaylistManager._instance;
		}
	}
	static PlaylistManager _instance;

	public PlaylistController mainMenuPlaylistController;
	public PlaylistController townPlaylistController;
	public PlaylistController townBlacksmithPlaylistController;
	public PlaylistController townWitchPlaylistController;
	public PlaylistController townRivalPlaylistController;
	public PlaylistController townHawkerPlaylistController;
	public PlaylistController townBankerPlaylistController;
	public PlaylistController shopPlaylistController;
	public PlaylistController shopOpenPlaylistController;
	public PlaylistController townNightPlaylistController;
	public PlaylistController creditsPlaylistController;
	public PlaylistController introPlaylistController;

	public PlaylistController genericDungeonPlaylistController;

	public PlaylistController golemDungeonPlaylistController;
	public PlaylistController golemBossPlaylistController;

	public PlaylistController forestDungeonPlaylistController;
	public PlaylistController forestBossPlaylistController;

	public PlaylistController desertDungeonPlaylistController;
	public PlaylistController desertBossPlaylistController;

	public PlaylistController techDungeonPlaylistController;
	public PlaylistController techBossPlaylistController;

	public PlaylistController unknownDungeonPlaylistController;
	public PlaylistController unknownBoss1PlaylistController;
	public PlaylistController unknownBoss2PlaylistController;

	//---------------------------------------------------------------------- UNITY FUNCTIONS

	void Start()
	{
		// Shop music begins 3 s after the town loads from the main menu.
		GameManager.Instance.OnTownLoadedFromMainMenu += StartShopPlaylistInFixedTime;

		// These controllers start muted so StartDungeonPlaylist can raise the culture's one with
		// FadeToVolume(1).
		golemDungeonPlaylistController.PlaylistVolume = 0;
		golemBossPlaylistController.PlaylistVolume = 0;

		forestDungeonPlaylistController.PlaylistVolume = 0;

		desertDungeonPlaylistController.PlaylistVolume = 0;

		techDungeonPlaylistController.PlaylistVolume = 0;
	}

	//---------------------------------------------------------------------- PLAYLIST PLAYING

	public void StartMainMenuPlaylist()
	{
		StopAllMusic();

		// Volume is snapped to 0 before starting and to 1 after, so the playlist begins at full
		// volume with no fade.
		mainMenuPlaylistController.FadeToVolume(0f, 0f);
		mainMenuPlaylistController.StartPlaylist("MainMenuPlaylist");
		mainMenuPlaylistController.FadeToVolume(1f, 0f);
	}

	public void TownResetVolumes()
	{
		// Mutes every town layer, then raises only the day or night main track over 1 s; the five
		// character layers stay at 0.
		townPlaylistController.FadeToVolume(0f);
		townNightPlaylistController.FadeToVolume(0f);

		townBlacksmithPlaylistController.FadeToVolume(0f, 1f);
		townWitchPlaylistController.FadeToVolume(0f, 1f);
		townRivalPlaylistController.FadeToVolume(0f, 1f);
		townHawkerPlaylistController.FadeToVolume(0f, 1f);
		townBankerPlaylistController.FadeToVolume(0f, 1f);

		if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
		{
			townPlaylistController.FadeToVolume(1f, 1f);
		}
		else
		{
			townNightPlaylistController.FadeToVolume(1f, 1f);
		}
	}

	public void StartTownPlaylist()
	{
		StopAllMusic();

		// With a dead hero merchant nothing starts, so the town stays silent after StopAllMusic.
		if (!HeroMerchant.Instance.heroMerchantStats.isDead)
		{
			// The five character layers start together and are muted below, leaving only the day
			// or night main track audible.
			townBlacksmithPlaylistController.StartPlaylist("TownBlacksmithPlaylist");
			townWitchPlaylistController.StartPlaylist("TownWitchPlaylist");
			townRivalPlaylistController.StartPlaylist("TownRivalPlaylist");
			townHawkerPlaylistController.StartPlaylist("TownHawkerPlaylist");
			townBankerPlaylistController.StartPlaylist("TownBankerPlaylist");

			if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
			{
				townPlaylistController.StartPlaylist("TownPlaylist");
			}
			else
			{
				townNightPlaylistController.StartPlaylist("TownNightPlaylist");
			}

			townBlacksmithPlaylistController.FadeToVolume(0f);
			townWitchPlaylistController.FadeToVolume(0f);
			townRivalPlaylistController.FadeToVolume(0f);
			townHawkerPlaylistController.FadeToVolume(0f);
			townBankerPlaylistController.FadeToVolume(0f);

			townPlaylistController.FadeToVolume(0f);
			townNightPlaylistController.FadeToVolume(0f);

			// Any day time other than Morning selects the night track, matching the choice made
			// when starting above.
			if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
			{
				townPlaylistController.FadeToVolume(1f, 0f);
			}
			else
			{
				townNightPlaylistController.FadeToVolume(1f, 0f);
			}
		}
	}

	public void StartShopPlaylistInFixedTime()
	{
		// Invoke calls by method name, so renaming StartShopPlaylist makes this call find nothing.
		Invoke("StartShopPlaylist", 3f);
	}

	public void StartShopPlaylist()
	{
		StopAllMusic();

		// Both shop tracks run at once; the shop's open state picks which one is audible, with a 0
		// s crossfade here.
		shopOpenPlaylistController.StartPlaylist("ShopOpenPlaylist");
		shopPlaylistController.StartPlaylist("ShopPlaylist");

		if (ShopManager.Instance.IsShopOpen())
		{
			StartOpenShopTrack(0f);
		}
		else
		{
			StartCloseShopTrack(0f);
		}
	}

	public void StartOpenShopTrack(float fadeTime = 1f)
	{
		shopPlaylistController.FadeToVolume(0f, fadeTime);
		
		// The incoming track is snapped to 0 first so its fade always starts from silence.
		// Example: fadeTime 1 crossfades both tracks over one second.
		shopOpenPlaylistController.FadeToVolume(0f, 0f);
		shopOpenPlaylistController.FadeToVolume(1f, fadeTime);
	}

	public void StartCloseShopTrack(float fadeTime = 1f)
	{
		shopOpenPlaylistController.FadeToVolume(0f, fadeTime);
		
		// Mirror of StartOpenShopTrack: the closed track comes in from 0 while the open track
		// fades out.
		shopPlaylistController.FadeToVolume(0f, 0f);
		shopPlaylistController.FadeToVolume(1f, fadeTime);
	}

	public void StartWandererPlaylist(int dungeonLevel, ItemMaster.Culture culture)
	{
		PlaylistController playlistController = null;
		// Unknown and any other culture have no dungeon controller here, so only the generic
		// controller changes.
		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				playlistController = golemDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Forest:
				playlistController = forestDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Desert:
				playlistController = desertDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Tech:
				playlistController = techDungeonPlaylistController;
				break;
		}
		
		// transition volumes
		if (playlistController)
		{
			playlistController.FadeToVolume(0f, 1f);
		}
		// The generic controller is muted before the wanderer playlist starts, then faded up over
		// 1 s while the culture track fades down over the same second.
		genericDungeonPlaylistController.FadeToVolume(0f);
		genericDungeonPlaylistController.StartPlaylist("WandererPlaylist");
		genericDungeonPlaylistController.FadeToVolume(1f, 1f);
	}

	public void StartOnsenPlaylist(int dungeonLevel, ItemMaster.Culture culture)
	{
		PlaylistController playlistController = null;
		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				playlistController = golemDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Forest:
				playlistController = forestDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Desert:
				playlistController = desertDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Tech:
				playlistController = techDungeonPlaylistController;
				break;
		}
		
		// transition volumes
		if (playlistController)
		{
			playlistController.FadeToVolume(0f, 1f);
		}
		// Same crossfade as the wanderer transition, with the onsen playlist on the generic
		// controller.
		genericDungeonPlaylistController.FadeToVolume(0f);
		genericDungeonPlaylistController.StartPlaylist("OnsenPlaylist");
		genericDungeonPlaylistController.FadeToVolume(1f, 1f);
	}
	
	public void StopOnsenPlaylist(int dungeonLevel, ItemMaster.Culture culture)
	{
		PlaylistController playlistController = null;
		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				playlistController = golemDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Forest:
				playlistController = forestDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Desert:
				playlistController = desertDungeonPlaylistController;
				break;
			case ItemMaster.Culture.Tech:
				playlistController = techDungeonPlaylistController;
				break;
		}
		
		// transition volumes
		if (playlistController)
		{
			// Reverses StartOnsenPlaylist: the culture track returns to full and the generic one
			// fades to 0 over 1 s without being stopped.
			playlistController.FadeToVolume(1f, 1f);
		}
		genericDungeonPlaylistController.FadeToVolume(0, 1f);
	}

	public void StartDungeonPlaylist(int dungeonLevel, ItemMaster.Culture culture)
	{
		StopAllMusic(false);

		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				// Level 0 starts only when the controller's state isn't Playing; levels 1 and 2
				// always start their own playlist, and other levels start nothing but the
				// controller is still raised to 1.
				switch (dungeonLevel)
				{
					case 0:
						if (golemDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
						{
							golemDungeonPlaylistController.StartPlaylist("GolemDungeonPlaylist");
						}
						break;
					case 1:
						golemDungeonPlaylistController.StartPlaylist("GolemDungeonLevel1Playlist");
						break;
					case 2:
						golemDungeonPlaylistController.StartPlaylist("GolemDungeonLevel2Playlist");
						break;
				}
				
				golemDungeonPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Forest:
				switch (dungeonLevel)
				{
					case 0:
						if (forestDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
						{
							forestDungeonPlaylistController.StartPlaylist("ForestDungeonPlaylist");
						}
						break;
					case 1:
						forestDungeonPlaylistController.StartPlaylist("ForestDungeonLevel1Playlist");
						break;
					case 2:
						forestDungeonPlaylistController.StartPlaylist("ForestDungeonLevel2Playlist");
						break;
				}
				
				forestDungeonPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Desert:
				switch (dungeonLevel)
				{
					case 0:
						if (desertDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
						{
							desertDungeonPlaylistController.StartPlaylist("DesertDungeonPlaylist");
						}
						break;
					case 1:
						desertDungeonPlaylistController.StartPlaylist("DesertDungeonLevel1Playlist");
						break;
					case 2:
						desertDungeonPlaylistController.StartPlaylist("DesertDungeonLevel2Playlist");
						break;
				}
				
				desertDungeonPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Tech:
				switch (dungeonLevel)
				{
					case 0:
						if (techDungeonPlaylistController.PlaylistState != PlaylistController.PlaylistStates.Playing)
						{
							techDungeonPlaylistController.StartPlaylist("TechDungeonPlaylist");
						}
						break;
					case 1:
						techDungeonPlaylistController.StartPlaylist("TechDungeonLevel1Playlist");
						break;
					case 2:
						techDungeonPlaylistController.StartPlaylist("TechDungeonLevel2Playlist");
						break;
				}
				
				techDungeonPlaylistController.FadeToVolume(1f);
				break;
			// Unknown plays no dungeon music, after all playlists were stopped.
			case ItemMaster.Culture.Unknown:
				break;
		}
	}
	
	public void StartBossPlaylist(ItemMaster.Culture culture)
	{
		// Nothing is stopped here: each case fades a dungeon controller down, starts the boss
		// playlist by name on the controller it then fades up; Unknown changes nothing.
		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				golemDungeonPlaylistController.FadeToVolume(0f);
				golemBossPlaylistController.StartPlaylist("GolemBossPlaylist");
				golemBossPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Forest:
				forestDungeonPlaylistController.FadeToVolume(0f);
				golemBossPlaylistController.StartPlaylist("ForestBossPlaylist");
				golemBossPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Desert:
				desertDungeonPlaylistController.FadeToVolume(0f);
				desertDungeonPlaylistController.StartPlaylist("DesertBossPlaylist");
				desertDungeonPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Tech:
				techDungeonPlaylistController.FadeToVolume(0f);
				techBossPlaylistController.StartPlaylist("TechBossPlaylist");
				techBossPlaylistController.FadeToVolume(1f);
				break;
			case ItemMaster.Culture.Unknown:
				break;
		}
	}

	public void StartCreditsPlaylist() {
		// Credits start at full volume right after the other playlists stop.
		StopAllMusic(false);

		creditsPlaylistController.StartPlaylist("CreditsPlaylist");
		creditsPlaylistController.FadeToVolume(1f, 0.0f);
	}

	//---------------------------------------------------------------------- STOP PLAYLIST

	public void StopAllPlaylists()
	{
		// Stops playlists only; ambient sounds from AmbientSoundManager keep playing.
		MasterAudio.StopAllPlaylists();
	}

	//---------------------------------------------------------------------- FADE PLAYLIST

	public void FadeOutAllMusic(float time = 0.5f)
	{
		// Fades every playlist to 0 over time seconds, 0.5 by default, without stopping them.
		MasterAudio.FadeAllPlaylistsToVolume(0, time);
	}

	//---------------------------------------------------------------------- STOP MUSIC

	public void StopAllMusic(bool stopAmbients = true)
	{
		// Stops every playlist at once, with no fade.
		MasterAudio.StopAllPlaylists();
	}

	//---------------------------------------------------------------------- PAUSE MUSIC

	public void PauseAllPlaylists()
	{
		// Silences music over 1 s without stopping playlists, and stops ambience with its own 0.2
		// s fade.
		MasterAudio.FadeAllPlaylistsToVolume(0, 1f);
		AmbientSoundManager.StopCurrentAmbient();
	}
}
