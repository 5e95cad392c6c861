/*
 * Moves a cloud in a straight line to a target over a set time, after a random delay of 5 to 15
 * seconds. On completion it restarts the same tween, so the cloud loops from its start position.
 */
using DG.Tweening;
using UnityEngine;

public class VillageCloud : MonoBehaviour
{
    private Vector3 destinyPosition;
    private float travelTime;
    private Tweener moveTweener;

    public Vector3 DestinyPosition
    {
        get { return destinyPosition; }
        set { destinyPosition = value; }
    }

    public float TravelTime
    {
        get { return travelTime; }
        set { travelTime = value; }
    }

    public void StartMove(Vector3 endPosition, float moveTime)
    {
        destinyPosition = endPosition;
        travelTime = moveTime;
        moveTweener = transform.DOMove(destinyPosition, travelTime).OnComplete(RepeatMovement).SetUpdate(false);
        moveTweener.SetDelay(UnityEngine.Random.Range(5f, 15f));
        moveTweener.SetEase(Ease.Linear);
    }

    public void RepeatMovement()
    {
        // Restart replays from the start position, and by default waits the delay again.
        moveTweener.Restart();
    }
}
