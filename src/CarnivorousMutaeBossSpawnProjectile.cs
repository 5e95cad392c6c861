/*
 * Lobs a projectile in a DOTween arc to projectileTargetPosition. On landing, it spawns
 * enemyPrefab there, parents it to the boss room, initialises it and tells it to hunt the player.
 * The minion is registered with the owning boss and the projectile destroys itself. The caller
 * must set projectileTargetPosition and projectileOwner before StartMove.
 */
using UnityEngine;

using DG.Tweening;

public class CarnivorousMutaeBossSpawnProjectile : MonoBehaviour {

    #region Variables

    [HideInInspector]
    public Vector2 projectileTargetPosition;

    [HideInInspector]
    public CarnivorousMutaeBossBehaviour projectileOwner;

    public GameObject projectileArt;
    public GameObject enemyPrefab;
    public float height;
    bool hasCrashed;

    Vector3 jumpEndPosition;
    float jumpTime;
    System.Action jumpCallback;

    public float timeToDestroyAfterCrash = 0.3f;

    #endregion

    #region Unity Callbacks

    private void Start()
    {
    }

    #endregion


    #region Movement

    public Tweener StartMove()
    {
        MakeJump(projectileTargetPosition, height, 2f, ReachedPosition);

        // Rotates the art by the angle of the target point itself, measured as a vector from the
        // world origin.
        projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileTargetPosition) + 90f);

        return null;
    }

    /// <summary>
    /// Returns the counterclockwise angle in [0, 360) from me to other. With me pointing right and
    /// other pointing down, the unsigned angle is 90 and the cross product is positive, so the
    /// result is 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float ang = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            ang = 360 - ang;
        return ang;
    }
    #endregion

    #region Jump

    public virtual void MakeJump(Vector3 endPosition, float height, float time, System.Action callback)
    {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;

        // In the first half, Y rises to the midpoint of the start and end heights plus height. X
        // moves linearly for the full time, so the two halves together trace an arc.
        transform.DOMoveY((endPosition.y + transform.position.y) / 2 + height, time * 0.5f).SetEase(Ease.OutQuad).OnComplete(ContinueJump).SetUpdate(false);
        transform.DOMoveX(endPosition.x, time).SetEase(Ease.Linear).SetUpdate(false);
    }

    protected virtual void ContinueJump()
    {
        // The second half falls to the target height with an accelerating ease, then EndJump runs
        // the stored callback.
        transform.DOMoveY(jumpEndPosition.y, jumpTime * 0.5f).SetEase(Ease.InQuad).OnComplete(EndJump).SetUpdate(false);
    }
    protected virtual void EndJump()
    {
        jumpCallback();
    }

    #endregion

    #region Ability Callback

    void ReachedPosition()
    {
        // hasCrashed stops a second minion from spawning if the callback fires again before the
        // delayed destroy.
        if (!hasCrashed)
        {
            GameObject g = Instantiate(enemyPrefab, transform.position, Quaternion.identity);
            g.transform.parent = DungeonManager.Instance.bossRoom.transform;
            g.GetComponent<Enemy>().Init(enemyPrefab.name);

            CuttingBehaviour enemy = g.GetComponent<CuttingBehaviour>();
            enemy.enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
            enemy.StartTargetingPlayer();
            enemy.boss = projectileOwner;

            projectileOwner.OnEnemySpawned(enemy);

            hasCrashed = true;

            // The delay lets the landing art remain briefly before removal.
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }

    #endregion
}
