using DG.Tweening;
using UnityEngine;

/// <summary>
/// A blob of lava an enemy throws: it flies in an arc to target, then burns the ground there for a while. The hero
/// stepping into the burning area is hit by the thrower (enemyToAdvise's AttackHit).
/// </summary>
public class AreaEffect : MonoBehaviour
{
    [HideInInspector]
    public Vector3 target;
    [HideInInspector]
    public EnemyBehaviour enemyToAdvise;

    public float flightTime = 0.8f;
    public float jumpHeight = 60f;
    public float burnTime = 3f;

    private bool _burning;

    public void Spawn()
    {
        _burning = false;
        transform.DOJump(target, jumpHeight, 1, flightTime).SetEase(Ease.Linear).OnComplete(Land).SetUpdate(false);
    }

    public void SpawnAfterTime(float time)
    {
        Invoke("Spawn", time);
    }

    private void Land()
    {
        _burning = true;
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger("Land");
        }
        Destroy(gameObject, burnTime);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_burning && enemyToAdvise)
        {
            enemyToAdvise.AttackHit(other.gameObject);
        }
    }
}
