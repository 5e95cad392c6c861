/*
 * Gives each Gizmo boss action its own public method. Each method fires its named Master Audio
 * sound group once, with no position and no kept handle, so calls such as animation events can
 * overlap freely. Nothing here can stop a sound once it has started.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsGizmo1 : MonoBehaviour
{
	/// <summary>
	/// The three attack methods differ only in which sound group they trigger.
	/// </summary>
	public void PlayGizmoAttack1()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_attack1");
	}

	public void PlayGizmoAttack2()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_attack2");
	}

	public void PlayGizmoAttack3()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_attack3");
	}

	public void PlayGizmoDash()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_dash");
	}

	public void PlayGizmoSlam()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_slam");
	}

	public void PlayGizmoCrawl()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_crawl");
	}

	/// <summary>
	/// Begin fly, fly and end fly are separate one-shot triggers that play independently of each
	/// other.
	/// </summary>
	public void PlayGizmoBeginFly()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_begin_fly");
	}

	public void PlayGizmoFly()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_fly");
	}

	public void PlayGizmoEndFly()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_end_fly");
	}

	public void PlayGizmoMissile()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_missile");
	}

	public void PlayGizmoWakeup()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_wakeup");
	}

	public void PlayGizmoStep()
	{
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo_step");
	}
}
