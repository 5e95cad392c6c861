/*
 * Plays the sound for placing an item into the showcase.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsShowcase : MonoBehaviour
{
	public void PlayPlaceItem()
	{
		MasterAudio.PlaySound("showcase_place_item");
	}
}
