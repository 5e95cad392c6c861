/*
 * Plays the door's unlock, key, lock, open and close sounds as untracked one-shots, and a loop
 * sound at this transform.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsPirateDungeonDoor : MonoBehaviour
{
	public void PlayUnlockDoor()
	{
		MasterAudio.PlaySound("dungeon_general_5th_door_unlock_door");
	}

	public void PlayUnlockKey()
	{
		MasterAudio.PlaySound("dungeon_general_5th_door_unlock");
	}

	public void PlayLockDoor()
	{
		MasterAudio.PlaySound("dungeon_general_5th_door_lock_open");
	}

	public void PlayOpenDoor()
	{
		MasterAudio.PlaySound("dungeon_general_5th_door_open");
	}

	public void PlayCloseDoor()
	{
		MasterAudio.PlaySound("dungeon_general_5th_door_close");
	}

	public void PlayLoopDoor()
	{
		MasterAudio.PlaySound3DAtTransform("dungeon_general_5th_door_loop", transform);
	}

	/// <summary>
	/// Stops every playing instance of the loop group, including ones started by other objects,
	/// because the stop is not tied to this transform.
	/// </summary>
	public void StopLoopDoor()
	{
		MasterAudio.StopAllOfSound("dungeon_general_5th_door_loop");
	}
}
