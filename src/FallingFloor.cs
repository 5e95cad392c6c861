/*
 * Turns a floor tile into a trap that falls once when the player steps on it and resets whenever
 * the room is entered. Start picks the edge animation from the room layout. Fall marks the tile's
 * grid cell and raises OnFallingFloorFall. Restart, hooked to OnRoomEnter, re-arms the tile and
 * restores its grid value.
 */
using UnityEngine;
using DG.Tweening;

public class FallingFloor : MonoBehaviour
{
    public RuntimeAnimatorController wallCaseAnimator;
    Animator animator;
    DungeonRoom myRoom;
    bool isFall = false;

    public static System.Action OnFallingFloorFall;

    void Start()
    {
        animator = GetComponent<Animator>();
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        myRoom.OnRoomEnter += Restart;

        int x = 0, y = 0;
        myRoom.TranslatePositionToTile(transform.position, ref x, ref y);

        var packs = myRoom.roomInfo.obstaclesSpawnPacks;
        if (packs != null && packs.Count > 0)
        {
            var spawns = packs[0].spawns;
            bool nextToHole = true;
            foreach (var item in spawns)
            {
                // Looks for the cell one row down: x 3, y 2 on a 10-wide grid gives index 13. Only
                // the first spawn pack is checked.
                if (item.index == x + (y - 1)* myRoom.gridSlicesX)
                {
                    if (item.tile == DungeonRoomInfo.DungeonTile.Holes || item.tile == DungeonRoomInfo.DungeonTile.FallingFloors)
                    {
                        nextToHole = false;
                        break;
                    }
                }
            }
            if (nextToHole)
            {
                // Without a hole or falling floor below, the child uses the wall-case controller.
                GetComponentInChildren<Animator>().runtimeAnimatorController = wallCaseAnimator;
            }
            animator.SetTrigger("Reset");
        }
        if (Random.Range(0f, 1f) > 0.5f)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }
    void Fall()
    {
        if (!isFall)
        {
            // The flag makes the fall happen once until Restart clears it.
            isFall = true;
            animator.SetTrigger("Fall");
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fallingFloorStartIntesity"), Constants.GetFloat("fallingFloorStartDuration"));

            SoundManager.Instance.PlayFallingFloor(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
            int index = myRoom.TranslatePositionToTile(transform.position);
            // Writes 2 into this tile's grid cell; Restart writes 8 back.
            myRoom.obstaclesGrid[index] = 2;

            OnFallingFloorFall?.Invoke();
        }
    }
    void Restart()
    {
        isFall = false;
        animator.SetTrigger("Reset");
        int index = myRoom.TranslatePositionToTile(transform.position);
        myRoom.obstaclesGrid[index] = 8;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            Fall();
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
        }
    }
}
