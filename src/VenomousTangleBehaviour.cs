/*
 * Enemy behaviour that attacks when the hero is within attackRadius and otherwise wanders between
 * random points checked against the PolyNav2D map. ChooseAndApplyAction chooses between attacking
 * and MoveEnemy, which counts down patrolLapse and gives the nav agent a new random destination
 * when it runs out. LookToDestination feeds the animator the dominant axis toward destinyPosition.
 * TentacleOver and TentacleUnder move the tentacle renderer between the upper sorting layer and
 * one order below the body.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class VenomousTangleBehaviour : EnemyBehaviour
{
    [Header("Venomous Tangle")]

    public Effect venomousEffect;
    public Renderer enemyRenderer;
    public Renderer tentacleRenderer;
    public float attackRadius = 60f;

    private Vector3 destinyPosition;
    /// <summary>
    /// Starts negative so the first MoveEnemy call picks a destination at once.
    /// </summary>
    private float patrolLapse = -1f;

    public override void PlayDeathSound()
    {
    }

    private void TentacleOver()
    {
        tentacleRenderer.sortingLayerName = "UpperDefault";
        tentacleRenderer.sortingOrder = 0;
    }

    private void TentacleUnder()
    {
        tentacleRenderer.sortingLayerName = enemyRenderer.sortingLayerName;
        tentacleRenderer.sortingOrder = enemyRenderer.sortingOrder - 1;
    }

    public override void Init()
    {
        base.Init();
    }

    public override void ChooseAndApplyAction()
    {
        if (Vector2.Distance(transform.position, heroMerchantTransform.position) <= attackRadius)
        {
            LookToPosition();
            StopEnemy();

            AttackPlayer();
        }
        else if (canMove == true)
        {
            MoveEnemy();
            LookToDestination();
        }
    }

    public override void MoveEnemy()
    {
        // Clears a pending attack trigger so the attack animation does not fire while wandering.
        enemyAnimator.ResetTrigger("Attacking");
        if (patrolLapse > 0)
        {
            patrolLapse -= Time.deltaTime;
        }
        else
        {
            // Integer Random.Range excludes the upper bound, so this is always 1 second between
            // new destinations.
            patrolLapse = Random.Range(1, 2);
            MoveRandomly();
        }
    }

    private void LookToDestination()
    {
        float kekDistanceX = destinyPosition.x - transform.position.x;
        float kekDistanceY = (destinyPosition.y) - transform.position.y;
        // Example: dx = 30 and dy = -50 set DistanceY to -50 and DistanceX to 0; ties go to the X
        // axis.
        if (Mathf.Abs(kekDistanceX) >= Mathf.Abs(kekDistanceY))
        {
            enemyAnimator.SetFloat("DistanceX", kekDistanceX);
            enemyAnimator.SetFloat("DistanceY", 0f);
        }
        else
        {
            enemyAnimator.SetFloat("DistanceY", kekDistanceY);
            enemyAnimator.SetFloat("DistanceX", 0f);
        }
    }

    private void MoveRandomly()
    {
        int i = 0;

        var randomPoint = Random.insideUnitCircle;
        // The offset is a point inside the unit circle scaled by a whole number from 40 to 89.
        Vector3 destination = transform.position + new Vector3(randomPoint.x, randomPoint.y, transform.position.z) * Random.Range(40, 90);

        // At most six retries; the last candidate is sent to the agent whether or not it passed
        // the check.
        while (!CheckIfDestinationPointIsReachable(destination) && i < 6)
        {
            i++;
            randomPoint = Random.insideUnitCircle;
            destination = transform.position + new Vector3(randomPoint.x, randomPoint.y, transform.position.z) * Random.Range(40, 90);
        }

        enemy.navAgent.SetDestination(destination);
    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        HeroStatistics.Instance.RegisterVenomousTangleDeath();
    }

    public void PlayWhipAttackSound()
    {
        MasterAudio.PlaySound("forest_dungeon_venomoustangle_whip");
    }

}
