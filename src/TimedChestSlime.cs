/*
 * Sinks a chest out of reach over a time set by the room's enemy count, unless the room is cleared
 * first. While sinking, the chest cannot be used. Clearing the room stops the sink and raises the
 * chest back. Running out of time destroys the chest. Leaving the room before it is cleared also
 * destroys it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class TimedChestSlime : MonoBehaviour
{
    public Material chestMaterial;
    public Chest chest;
    private DungeonRoom room;
    private float time;
    private Tweener chestDeathAnimation;
    private float chestPosY;
    private float distance = -18f;

    private void Start ()
    {
        room = DungeonManager.Instance.currentDungeonRoom;
        room.OnRoomExit += DestroyChest;

        if (chest)
        {
            transform.position = chest.transform.position;
            room.OnAllEnemiesDefeated += PreventChestDestruction;
            // Each enemy adds five seconds, e.g. 4 enemies give 20 seconds to sink 18 units; with
            // no enemies the duration is zero.
            time = room.roomEnemies.Count * 5;
            SpriteRenderer[] chestSpriteRenderer = chest.chestRenderers;

            foreach (SpriteRenderer renderer in chestSpriteRenderer)
            {
                renderer.material = chestMaterial;
            }

            chestPosY = chest.transform.position.y;
            
            // The collider stays off while sinking; OnKill turns it back on unless DestroyChest
            // has already cleared the chest.
            chest.GetComponent<Collider2D>().enabled = false;

            chestDeathAnimation = chest.transform
                .DOMoveY(chestPosY + distance, time)
                .OnComplete(() => DestroyChest())
                .SetUpdate(false)
                .OnKill(() =>
                {
                    if (chest)
                    {
                        chest.GetComponent<Collider2D>().enabled = true;
                    }
                });
        }
    }
    
    private void PreventChestDestruction()
    {
        // Once the room is cleared, leaving it no longer destroys the chest.
        room.OnRoomExit -= DestroyChest;

        if (chest)
        {
            // Killing the tween also fires OnKill, which turns the chest's collider back on.
            chestDeathAnimation.Kill();
            chest.transform.DOMoveY(chestPosY, 0.5f).SetEase(Ease.OutBack);
        }
    }

    private void DestroyChest()
    {
        if (chest)
        {
            // The chest is removed from the room's list before it is destroyed, and the cleared
            // field makes later calls do nothing.
            room.roomChests.Remove(chest);
            Destroy(chest.gameObject);
            chest = null;
        }
    }
}
