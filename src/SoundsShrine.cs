/*
 * Plays the shrine sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsShrine : MonoBehaviour
{
	public void PlayShrine()
	{
		MasterAudio.PlaySound("dungeon_general_shrine");
	}
}
