/*
 * Trigger zone that starts the boss wake-up animation when the player enters, then deactivates
 * itself so it fires once.
 */
using UnityEngine;

public class DungeonRoomBossAlertArea : MonoBehaviour
{
	public DungeonBossRoom bossRoom;

	void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.tag == "Player")
		{
			bossRoom.StartBossAwakeAnimation();
			gameObject.SetActive(false);
		}
	}
}
