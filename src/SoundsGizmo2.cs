/*
 * Plays the sounds before and after the Gizmo hug attack, one untracked call per method.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGizmo2 : MonoBehaviour
{
	public void PlayGizmoPreHug()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_pre_hug");
	}

	public void PlayGizmoPostHug()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_post_hug");
	}
}
