/*
 * Plays the cloth tangle attack sound at this object's position.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsTangleShot : MonoBehaviour
{
	public void PlayClothTangleAttack()
	{
		MasterAudio.PlaySound3DAtTransform("desert_dungeon_ClothTangle_attack", transform);
	}
}
