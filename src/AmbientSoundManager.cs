/*
 * Plays looping background ambience for the town, the dungeon entrance and dungeon interiors
 * through MasterAudio, and tracks what it started in one shared static list. Every Play method
 * first calls StopCurrentAmbient, which fades out, stops and forgets everything in that list, then
 * adds its new sound results, so only one ambience set is tracked at a time.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class AmbientSoundManager
{
	public static string townWindAmbientSound = "town_wind_ambient";
	public static string dungeonEntranceWindAmbientSound = "dungeon_entrance_wind_ambient";
	public static string golemDungeonMainAmbient = "golem_dungeon_main_ambient";
	public static string forestDungeonMainAmbient = "forest_dungeon_main_ambient";
	public static string desertDungeonMainAmbient = "desert_dungeon_main_ambient";
	public static string teslaDungeonMainAmbient = "tesla_dungeon_main_ambient";
	public static string unknownDungeonMainAmbient = "unknown_dungeon_ambient";

	public static string townNightAmbientSound = "town_night_ambient";

	public static List<PlaySoundResult> _currentAmbientPlaying = new List<PlaySoundResult>();

	public static void PlayTownMorningAmbient()
	{
		StopCurrentAmbient();
		
		_currentAmbientPlaying.Add(MasterAudio.PlaySound(townWindAmbientSound));
	}
	
	public static void PlayTownNightAmbient()
	{
		StopCurrentAmbient();
		
		_currentAmbientPlaying.Add(MasterAudio.PlaySound(townNightAmbientSound));
	}
	
	public static void PlayDungeonEntranceAmbient(bool playTownAmbient = false)
	{
		StopCurrentAmbient();

		_currentAmbientPlaying.Add(MasterAudio.PlaySound(dungeonEntranceWindAmbientSound));
		// Layers the town ambience over the entrance wind; any day time other than Morning picks
		// the night track. Both results are tracked, so one stop ends both.
		if (playTownAmbient)
		{
			if (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning)
			{
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(townWindAmbientSound));
			}
			else
			{
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(townNightAmbientSound));
			}
		}
	}

	public static void StopCurrentAmbient()
	{
		// Completing, not just killing, pending "ambient" delayed calls runs their Stop at once,
		// so variations still fading from an earlier stop end before new ones are handled.
		DOTween.Kill("ambient", true);
		
		// Drops entries without an acting variation so the loop below can use it without a null
		// check.
		_currentAmbientPlaying.RemoveAll(x => (x == null) || (x.ActingVariation == null));
		if ((_currentAmbientPlaying != null) && (_currentAmbientPlaying.Count > 0))
		{
			foreach (var playSoundResult in _currentAmbientPlaying)
			{
				playSoundResult.ActingVariation.FadeOutNow(0.2f);
				
				var variation = playSoundResult.ActingVariation;
				// Stops the variation once the 0.2 s fade has run; the "ambient" id lets the next
				// StopCurrentAmbient complete this call early.
				DOVirtual.DelayedCall(0.2f,
					() =>
					{
						variation.Stop();
					}).SetId("ambient");
			}
			_currentAmbientPlaying.Clear();
		}
	}

	public static void PlayDungeonMainAmbient(ItemMaster.Culture culture)
	{
		StopCurrentAmbient();
		
		// Cultures without a case start nothing, leaving the ambience silent.
		switch (culture)
		{
			case ItemMaster.Culture.Golem:
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(golemDungeonMainAmbient));
				break;
			case ItemMaster.Culture.Forest:
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(forestDungeonMainAmbient));
				break;
			case ItemMaster.Culture.Desert:
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(desertDungeonMainAmbient));
				break;
			case ItemMaster.Culture.Tech:
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(teslaDungeonMainAmbient));
				break;
			case ItemMaster.Culture.Unknown:
				_currentAmbientPlaying.Add(MasterAudio.PlaySound(unknownDungeonMainAmbient));
				break;
		}
	}
}
