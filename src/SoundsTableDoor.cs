/*
 * Plays the table door opening and closing sounds, one call each.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsTableDoor : MonoBehaviour
{
	public void PlayTableDoorOpen()
	{
		MasterAudio.PlaySound("table_door_open");
	}

	public void PlayTableDoorClose()
	{
		MasterAudio.PlaySound("table_door_close");
	}
}
