/*
 * Plays the Gizmo root attack sound once per call.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsPortalAttack : MonoBehaviour
{
	public void PlayRootAttack()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_root");
	}
}
