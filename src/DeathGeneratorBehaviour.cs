/*
 * Drives a stationary-style caster enemy with two independent cycles. In the first, it backs away
 * from the hero and fires a ring of electric balls joined by lightning beams when the hero comes
 * within attackRadius. In the second, it boosts one other random enemy in the room. Both cycles
 * start from ChooseAndApplyAction. The boost cycle is gated by hasStarted: StartBoostEffect sets
 * it, and RestartBoostEffect clears it two seconds after the boosted enemy dies or the room is
 * re-entered. The ball attack runs a self-rescheduling Invoke loop until
 * ElectricBallsAttackFinished cancels it and hides the balls.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class DeathGeneratorBehaviour : EnemyBehaviour
{
    #region ENEMY_BEHAVIOUR

    [Header("Death Generator")]
    public Transform boostEffectT;
    /// <summary>
    /// Found on a child of boostEffectT in Start, so boostEffectT must be assigned before Start
    /// runs.
    /// </summary>
    ParticleSystem boostEffect;
    public ParticleSystem boostMyEffect;
    public float attackRadius;

    [Header("ElectricBalls")]
    public Transform electricBallContainer;
    public GameObject electricBallPrefab;
    public GameObject electricBallRayPrefab;
    public int numberOfBalls;
    public float ballRadius;

    const string DEATH_GENERATOR_KEY = "DEATH_GENERATOR_BOOST";

    /// <summary>
    /// Multipliers applied to the boosted enemy's max health and strength when its stat modificator
    /// is built.
    /// </summary>
    float healthPercent = 1.2f, strengthPercent = 1.2f;

    /// <summary>
    /// The hero distance this enemy tries to keep, the live radius of the ball ring (tweened during
    /// an attack), and the seconds the ring holds at full size before the attack ends.
    /// </summary>
    float minimumDistanceToPlayer = 150f,
        currentBallRadius = 100f,
        electricBallsTime = 2f;

    List<Transform> balls;
    /// <summary>
    /// Maps each ball transform to its own beam, so per-ball loops find the matching ray without
    /// relying on index order.
    /// </summary>
    Dictionary<Transform, LightningBeamMesh> ballsToRay;

    public float innerBallRadius = 8;

    /// <summary>
    /// Created once and reused on every boost, so each new boost overwrites the same object's
    /// values.
    /// </summary>
    EnemyStatModificator _modificator;

    /// <summary>
    /// Room floor bounds in world space; width 0 marks it as not yet computed.
    /// </summary>
    Rect dungeonRoomFloor;

    private void Start()
    {
        boostEffect = boostEffectT.GetComponentInChildren<ParticleSystem>();
        hasStarted = false;
        balls = new List<Transform>();
        ballsToRay = new Dictionary<Transform, LightningBeamMesh>();
        // Builds numberOfBalls hidden balls and one beam per ball under the container; each ball's
        // hit detector reports back to this enemy's GameObject.
        for (int i = 0; i < numberOfBalls; i++)
        {
            GameObject ball = Instantiate(electricBallPrefab, electricBallContainer);
            ball.SetActive(false);
            ball.GetComponent<EnemyAttackCollisionDetection>().gameObjectToAdvise = gameObject;

            GameObject ray = Instantiate(electricBallRayPrefab, electricBallContainer);
            balls.Add(ball.transform);
            ballsToRay[ball.transform] = ray.GetComponent<LightningBeamMesh>();
        }
    }

    /// <summary>
    /// False means the boost cycle still has to be (re)launched on the next action tick; the ball
    /// attack only runs once it is true.
    /// </summary>
    bool hasStarted;
    public override void ChooseAndApplyAction()
    {
        // The first tick after a (re)start only launches the boost; movement and the ball attack
        // wait until the following tick.
        if (hasStarted)
        {
            if (enemyState != EnemyState.Attacking)
            {
                MoveEnemy();
                if (Vector2.Distance(transform.position, heroMerchantTransform.position) < attackRadius)
                {
                    ElectricBallsAttack();
                }
            }
        }
        else
        {
            StartBoostEffect();
        }
    }

    /// <summary>
    /// Seconds left before the next retreat attempt after a blocked destination.
    /// </summary>
    float patrollLapse = 0;
    public override void MoveEnemy()
    {
        // Built lazily here because the room reference is needed and Start does not compute it.
        if (dungeonRoomFloor.width == 0)
        {
            dungeonRoomFloor = new Rect(enemy.enemyRoom.transform.position.x - enemy.enemyRoom.roomFloorWidth / 2f,
                enemy.enemyRoom.transform.position.y - enemy.enemyRoom.roomFloorHeight / 2f,
                enemy.enemyRoom.roomFloorWidth, enemy.enemyRoom.roomFloorHeight);
        }
        if (enemyState == EnemyState.Attacking)
            return;
        if (patrollLapse > 0)
        {
            patrollLapse -= Time.deltaTime;
            return;
        }
        // Example: hero 100 away gives distance 50, so it retreats 50 units directly away; hero
        // 130 away gives 20, raised to the 50-unit minimum; hero 200 away gives -50, so it does
        // not move.
        float distance = minimumDistanceToPlayer;
        Vector2 subtraction = (transform.position - heroMerchantTransform.position);
        distance -= subtraction.magnitude;
        Vector2 dir = subtraction;
        dir.Normalize();
        if (distance > 0)
        {
            Vector2 finalDestination = (Vector2)transform.position + dir * Mathf.Max(distance, 50);

            // Clamping keeps the target on the room floor; a clamped point may still be off the
            // navmesh, which the check below catches.
            Vector2 dest = new Vector2(Mathf.Clamp(finalDestination.x, dungeonRoomFloor.xMin, dungeonRoomFloor.xMax), Mathf.Clamp(finalDestination.y, dungeonRoomFloor.yMin, dungeonRoomFloor.yMax));
            LookToDirection(dest - (Vector2)transform.position);
            if (PolyNav2D.current.PointIsValid(dest))
            {
                enemy.navAgent.SetDestination(dest);
            }
            else
            {
                // A blocked point pauses retreating for a random 0 to 1 second instead of retrying
                // every frame.
                patrollLapse = Random.Range(0f, 1f);
                return;
            }
        }
    }

    private void LookToDirection(Vector3 position)
    {
        // Picks the dominant axis of the vector; equal magnitudes count as vertical, and a zero
        // component gives Mathf.Sign 1, so a zero vector faces up.
        bool horizontal = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float axis = Mathf.Sign(horizontal ? position.x : position.y);
        if (horizontal)
        {
            if (axis > 0)
            {
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (axis > 0)
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    void StartBoostEffect()
    {
        // Set before the delayed call so later ticks do not queue another launch during the 0.1
        // second delay.
        hasStarted = true;
        if (boostMyEffect)
        {
            DOVirtual.DelayedCall(0.1f, () =>
            {
                boostMyEffect.Play();
                EnableEnemyBoostEffect();
            });
        }
    }

    /// <summary>
    /// Rotation offset of the ring in degrees; despite the name it is an angle, not a radius.
    /// </summary>
    float electricBallsIncremmentRadius;
    public void ElectricBallsAttack()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetBool("StartAttack", true);
        electricBallsIncremmentRadius = 0;
        currentBallRadius = innerBallRadius;
        // The ring grows from innerBallRadius to ballRadius over 3 seconds, then holds for
        // electricBallsTime (2 by default) before finishing, so an attack lasts about 5 seconds.
        DOTween.To(() => currentBallRadius, radius => currentBallRadius = radius, ballRadius, 3)
            .OnComplete(() =>
            {
                DOVirtual.DelayedCall(electricBallsTime, () => ElectricBallsAttackFinished());
            });

        // Spreads the balls evenly; with 4 balls the step is 90, placing them at 0, 90, 180 and
        // 270 degrees plus the offset.
        float step = 360f / (float)numberOfBalls;
        float startAngle = electricBallsIncremmentRadius;
        for (int i = 0; i < balls.Count; i++)
        {
            Vector2 vectorFromAngle = Extensions.GetVectorFromAngle(startAngle);
            Transform ball = balls[i];
            ball.gameObject.SetActive(true);
            ball.transform.localPosition = (Vector3)vectorFromAngle * currentBallRadius;
            startAngle += step;

            LightningBeamMesh lightning = ballsToRay[ball];
            lightning.isEnabled = true;
            lightning.Begin.transform.position = transform.position;
            lightning.End.transform.position = ball.transform.position;
        }
        WhileElectricBallsAttack();
    }

    /// <summary>
    /// Runs every 0.02 seconds via Invoke, repositioning balls at the current tweened radius and
    /// testing each beam for hits.
    /// </summary>
    void WhileElectricBallsAttack()
    {
        float step = 360f / (float)numberOfBalls;
        float startAngle = electricBallsIncremmentRadius;
        for (int i = 0; i < balls.Count; i++)
        {
            Vector2 vectorFromAngle = Extensions.GetVectorFromAngle(startAngle);
            Transform ball = balls[i];
            ball.transform.localPosition = (Vector3)vectorFromAngle * currentBallRadius;

            CheckCollision(startAngle);

            // The modulo keeps the angle passed to the box check within 0 to 360.
            startAngle = (startAngle + step) % 360;

            LightningBeamMesh lightning = ballsToRay[ball];
            // Beams start on the inner radius rather than the enemy centre, so they join the inner
            // circle to each ball.
            lightning.Begin.transform.position = transform.position + (Vector3)vectorFromAngle * innerBallRadius;
            lightning.End.transform.position = ball.transform.position;
        }
        // Advancing 3.5 degrees per 0.02-second tick spins the ring at about 175 degrees per
        // second.
        electricBallsIncremmentRadius += 3.5f;
        Invoke("WhileElectricBallsAttack", 0.02f);
    }

    void CheckCollision(float angle)
    {
        LayerMask playerLayer = 1 << LayerMask.NameToLayer("Default");

        Vector2 boxSize = Vector2.one;
        boxSize.x = currentBallRadius;
        boxSize.y = 16;
        // The box is centred halfway along the beam, as long as the current radius and 16 wide,
        // and rotated to the beam angle, so it covers the whole beam; every ball runs its own
        // check each tick.
        Collider2D[] colliders = Physics2D.OverlapBoxAll((Vector2)(transform.position + Extensions.GetVectorFromAngle(angle) * currentBallRadius * 0.5f), boxSize, angle, playerLayer);
        if(colliders != null && colliders.Length > 0)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                if(colliders[i].tag == "Player")
                {
                    AttackHit(HeroMerchant.Instance.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Cancelling the Invoke stops the ring loop; isEnterRoom skips the EndAttack animator trigger
    /// when the attack is cleared on room entry.
    /// </summary>
    void ElectricBallsAttackFinished(bool isEnterRoom = false)
    {
        enemyState = EnemyState.Idle;
        CancelInvoke("WhileElectricBallsAttack");
        if (balls != null)
        {
            for (int i = 0; i < balls.Count; i++)
            {
                Transform ball = balls[i];
                ball.gameObject.SetActive(false);

                LightningBeamMesh lightning = ballsToRay[ball];
                lightning.isEnabled = false;
            }
            if (!isEnterRoom)
                enemyAnimator.SetTrigger("EndAttack");
        }
    }

    #endregion

    #region EFFECT

    Enemy affectedEnemy;

    /// <summary>
    /// Runs only when no enemy is currently boosted. If the room has no other enemy, nothing is
    /// boosted and hasStarted stays true, so the cycle waits for a later DisableEnemyBoostEffect to
    /// restart it.
    /// </summary>
    public void EnableEnemyBoostEffect()
    {
        if (affectedEnemy == null)
        {
            List<Enemy> enemies = new List<Enemy>();
            foreach (Enemy e in enemy.enemyRoom.roomEnemies)
            {
                if (e != enemy)
                {
                    enemies.Add(e);
                }
            }
            affectedEnemy = enemies.GetRandom();
            if (affectedEnemy != null)
            {
                EnemyStats stats = affectedEnemy.enemyStats;
                if (stats)
                {
                    if (stats.isAlive)
                    {
                        boostEffectT.position = transform.position;
                        boostEffect.Play();
                        if (boostMyEffect)
                        {
                            boostMyEffect.Play();
                        }
                        boostEffectT.DOMoveX(affectedEnemy.transform.position.x, 1.5f).SetUpdate(false);
                        // The effect travels to the target over 1.5 seconds and is then parented
                        // to it in OnBoostEffectReachesTarget so it follows the target.
                        boostEffectT.DOMoveY(affectedEnemy.transform.position.y, 1.5f).SetUpdate(false).OnComplete(OnBoostEffectReachesTarget);

                        stats.Invencible = false;

                        if (_modificator == null)
                        {
                            _modificator = new EnemyStatModificator();
                        }

                        // Example: target max health 100 and strength 10 give modificator values
                        // 120 and 12.
                        _modificator.maxHealth = stats.maxHealth * healthPercent;
                        _modificator.strength = stats.strength * strengthPercent;

                        stats.AddModificator(DEATH_GENERATOR_KEY, _modificator);
                        stats.Invencible = false;
                        // Subscribing here ties the target's death to DisableEnemyBoostEffect,
                        // which unsubscribes again.
                        stats.OnDeath += OnBoostedEnemyDead;
                    }
                }
            }
        }
    }

    void OnBoostEffectReachesTarget()
    {
        if (affectedEnemy == null)
            return;
        boostEffectT.parent = affectedEnemy.transform;
        boostEffectT.localPosition = Vector2.zero;
    }

    void OnBoostedEnemyDead()
    {
        DisableEnemyBoostEffect();
    }

    /// <summary>
    /// Returns the effect to this enemy, strips the modificator and the death handler from the
    /// target, and schedules RestartBoostEffect two seconds later to begin a new boost cycle.
    /// </summary>
    void DisableEnemyBoostEffect()
    {
        if (boostMyEffect)
        {
            boostMyEffect.Stop();
        }
        if (boostEffectT != null && boostEffect != null)
        {
            boostEffect.Stop();
            boostEffectT.parent = transform;
            boostEffectT.localPosition = Vector2.zero;
        }
        if (affectedEnemy != null)
        {
            affectedEnemy.enemyStats.Invencible = true;
            affectedEnemy.enemyStats.RemoveModificator(DEATH_GENERATOR_KEY);
            affectedEnemy.enemyStats.Invencible = false;
            affectedEnemy.enemyStats.OnDeath -= OnBoostedEnemyDead;
        }
        affectedEnemy = null;

        Invoke("RestartBoostEffect", 2);
    }

    void RestartBoostEffect()
    {
        // Cancelling any other pending restart ensures that several disables within two seconds
        // trigger only one restart.
        CancelInvoke("RestartBoostEffect");
        hasStarted = false;
    }

    #endregion

    /// <summary>
    /// Room entry clears both cycles; the disable still schedules a boost restart two seconds
    /// later.
    /// </summary>
    public override void EnemyRoom_OnRoomEnter()
    {
        DisableEnemyBoostEffect();
        ElectricBallsAttackFinished(true);
        base.EnemyRoom_OnRoomEnter();
    }

    protected override void OnDeath()
    {
        // Releases the boosted enemy before this enemy is removed.
        DisableEnemyBoostEffect();
        HeroStatistics.Instance.RegisterDeathGeneratorsDeath();
        base.OnDeath();
    }
}
