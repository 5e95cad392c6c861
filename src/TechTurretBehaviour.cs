/*
 * Drives a turret enemy that slides along one axis until the hero lines up with it horizontally or
 * vertically, then fires a straight lightning beam at the room boundary. ChooseAndApplyAction is
 * the per-tick entry: when not attacking, it either starts an attack or re-aims with
 * LookToPosition and moves with MoveEnemy. MoveEnemy's direction comes from ChooseDirection as a
 * turn perpendicular to the current aim. AttackPlayer stops the turret, sweeps a warning particle
 * to the impact point and schedules FinishAttack; BeamAttack shows the beam and AttackFinished
 * clears the state. enemyState stays Attacking until AttackFinished runs, so aiming and moving are
 * blocked for the whole attack.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TechTurretBehaviour : EnemyBehaviour
{

    [Header("Death Generator")]
    public LightningBeam beam;
    public GameObject endBeam;
    /// <summary>
    /// Distance in world units, on either axis, within which the hero counts as lined up with the
    /// turret.
    /// </summary>
    private float attackThreshold = 16;
    /// <summary>
    /// Ordered right, up, left, down, so stepping an index by 1 or 3 modulo 4 gives the two
    /// directions perpendicular to any entry.
    /// </summary>
    private List<Vector3> posibleMoves = new List<Vector3>() { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up };
    private Vector2 currentDirection;
    private Vector2 attackDirection;
    private Rigidbody2D body;
    /// <summary>
    /// How far ahead MoveEnemy looks for a boundary before turning: eight tiles.
    /// </summary>
    private float checkObstacleDistance = Constants.GetFloat("tileSize") * 8;
    private LayerMask movemmentMask;
    private LayerMask enemyMask;
    private LayerMask shootMask;
    public ParticleSystem advisor;
    private float damageLapse;
    private float maxDamageLapse = 0.1f;
    private bool canShoot;
    /// <summary>
    /// Same counterclockwise order as posibleMoves; LookToPosition rotates through it when a side
    /// is blocked.
    /// </summary>
    private List<Vector2> checkDirections = new List<Vector2>(){ Vector2.right, Vector2.up, Vector2.left, Vector2.down };
    private HeroMerchantController.Direction aimDirection;
    private Vector2 aimDirectionVector;
    // Use this for initialization
    void Start()
    {
        this.body = this.GetComponent<Rigidbody2D>();
        // Boundaries that stop movement; the attack ray in AttackPlayer checks the same two
        // layers.
        this.movemmentMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        // Layer 0 is Unity's Default layer.
        this.enemyMask = 1 << 0;
        this.shootMask = this.movemmentMask | (1 << LayerMask.NameToLayer("RisenObstacle"));
    }
    public override void EnemyRoom_OnRoomEnter()
    {
        // Entering the room resets to Idle, so the first MoveEnemy call picks a fresh direction,
        // and hides any leftover beam end effect.
        base.EnemyRoom_OnRoomEnter();
        this.enemyState = EnemyState.Idle;
        this.endBeam.SetActive(false);
    }
    protected override void OnDeath()
    {
        this.GetComponent<SoundsTechTurret>().StopTechTurretAttack();
        HeroStatistics.Instance.RegisterTeslaTurretDeath();
        base.OnDeath();
    }
    private void OnDisable()
    {
        // Ends a running beam when the component is disabled, so it is not left on.
        if (this.beam.rayEnabled)
        {
            this.beam.EndBeamAttack();
        }
    }
    public override void ChooseAndApplyAction()
    {
        // While Attacking, only the empty WhileAttacking runs, so the turret stays still. A
        // lined-up hero calls AttackPlayer, which can still decline, and then the turret neither
        // moves nor re-aims that tick.
        if (enemyState != EnemyState.Attacking)
        {
            if (AreTurretCordsAlineatedToTarget(this.transform.position.x, this.transform.position.y))
            {
                AttackPlayer();
            }
            else
            {
                this.LookToPosition();
                this.MoveEnemy();

            }
        }
        else
        {
            WhileAttacking();
        }
    }
    public override void LookToPosition()
    {
        LayerMask mask = 1 << LayerMask.NameToLayer("LevelBoundary");
        // Expected to be one of the four unit axis vectors, since IndexOf below must find it in
        // checkDirections.
        Vector2 lookOrientation = ((Vector2)(this.heroMerchantTransform.position - this.transform.position + this.playerOffset)).NormalizeOneDimensional();
        this.canShoot = false;
        int index = this.checkDirections.IndexOf(lookOrientation);
        // Tries the side facing the hero first, then rotates counterclockwise; a side is open when
        // no LevelBoundary lies within three tiles. If all four are blocked, the index wraps back
        // to its start after four steps, so the turret faces the hero and canShoot stays false.
        for (int i = 0; i < this.checkDirections.Count; i++)
        {
            RaycastHit2D collider = Physics2D.Raycast(this.transform.position, this.checkDirections[index], Constants.GetFloat("tileSize") * 3, mask);
            if (collider.collider == null)
            {
                this.canShoot = true;
                break;
            }
            else
            {
                Debug.DrawLine(this.transform.position, collider.point, Color.green, 2.0f);
                index = (index + 1) % this.checkDirections.Count;
            }

        }
        // Aim and animator flags follow the chosen open side, not necessarily the hero; up maps to
        // Back and down to Front.
        lookOrientation = this.checkDirections[index];
        if (Mathf.Abs(lookOrientation.x) >= Mathf.Abs(lookOrientation.y))
        {
            if (lookOrientation.x >= 0)
            {
                this.aimDirection = HeroMerchantController.Direction.Right;
                this.aimDirectionVector = Vector2.right;
                this.enemyAnimator.SetBool("DirectionRight", true);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                this.aimDirection = HeroMerchantController.Direction.Left;
                this.aimDirectionVector = Vector2.left;
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", true);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (lookOrientation.y >= 0)
            {
                this.aimDirection = HeroMerchantController.Direction.Back;
                this.aimDirectionVector = Vector2.up;
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", true);
                this.enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                this.aimDirection = HeroMerchantController.Direction.Front;
                this.aimDirectionVector = Vector2.down;
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }
    public override void MoveEnemy()
    {
        // Only the first move after Idle picks a direction; after that the state is PursuingPlayer
        // and the direction holds until blocked or until the timed turn fires.
        if (this.enemyState == EnemyState.Idle)
        {
            this.ChooseDirection();
        }
        this.enemyState = EnemyState.PursuingPlayer;
        // Velocity is set before the look-ahead check, so a turn chosen below takes effect on the
        // next call.
        this.body.velocity = this.currentDirection * this.enemy.enemyStats.speed * 2.0f;
        RaycastHit2D collider = Physics2D.Raycast(this.transform.position, this.currentDirection, this.checkObstacleDistance, this.movemmentMask);
        if (collider.collider != null)
        {
            this.ChooseDirection();
        }

    }
    private void ChooseDirection()
    {
        // Cancelling first keeps a single timed turn pending. The new direction is perpendicular
        // to the aim. Example: aim up is index 1; adding 1 gives 2 (left), adding 3 gives 4 % 4 =
        // 0 (right).
        CancelInvoke("ChooseDirection");
        // aimDirectionVector is a Vector2, matched against Vector3 entries through the implicit
        // conversion with z = 0.
        int currentDirectionIndex = this.posibleMoves.IndexOf(this.aimDirectionVector);
        currentDirectionIndex += Random.Range(0.0f, 1.0f) > 0.5f ? 1 : 3;
        currentDirectionIndex = currentDirectionIndex % this.posibleMoves.Count;

        Vector2 newDirection = this.posibleMoves[currentDirectionIndex];
        this.currentDirection = newDirection;
        // The integer overload of Random.Range excludes its upper bound, so the next turn comes
        // after 4 or 5 seconds.
        this.Invoke("ChooseDirection", (float)UnityEngine.Random.Range(4, 6));
    }
    private void LookAtDirection(Vector2 direction)
    {
        // Same facing mapping as LookToPosition, but aimDirectionVector is left unchanged, so only
        // the animation facing and aimDirection move to the attack axis.
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
        {
            if (direction.x >= 0)
            {
                this.enemyAnimator.SetBool("DirectionRight", true);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", false);
                this.aimDirection = HeroMerchantController.Direction.Right;
            }
            else
            {
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", true);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", false);
                this.aimDirection = HeroMerchantController.Direction.Left;
            }
        }
        else
        {
            if (direction.y >= 0)
            {
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", true);
                this.enemyAnimator.SetBool("DirectionDown", false);
                this.aimDirection = HeroMerchantController.Direction.Back;
            }
            else
            {
                this.enemyAnimator.SetBool("DirectionRight", false);
                this.enemyAnimator.SetBool("DirectionLeft", false);
                this.enemyAnimator.SetBool("DirectionUp", false);
                this.enemyAnimator.SetBool("DirectionDown", true);
                this.aimDirection = HeroMerchantController.Direction.Front;
            }
        }
    }
    public override void AttackPlayer()
    {
        // The beam runs along the axis of larger separation, while the spawn point below uses the
        // aimDirection from the last LookToPosition.
        this.attackDirection = this.GetAttackDirection();
        Vector2 spawnPos = this.GetProyectileSpawnPosition((int)this.aimDirection);
        // Casts up to 1000 units toward the boundary the beam will hit; no hit, or a hit within 24
        // units of the turret, means no attack this tick.
        RaycastHit2D hit = Physics2D.Raycast(spawnPos,attackDirection, 1000.0f, (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")));
        if (hit.collider != null)
        {
			if (Vector2.Distance (hit.point, this.transform.position) > 24) {
				CancelInvoke ("ChooseDirection");
				this.damageLapse = 0.0f;
				this.body.velocity = Vector2.zero;
				enemyState = EnemyState.Attacking;
				LookAtDirection (attackDirection);
				advisor.Stop ();
				advisor.transform.position = spawnPos;
				advisor.Play ();

				// The warning particle sweeps from the spawn point to the impact point over 0.15
				// s, and only then does the StartAttack animation begin.
				advisor.transform.DOMove (hit.point, 0.15f).OnComplete (() => {
					enemyAnimator.SetTrigger ("StartAttack");
					advisor.Stop ();
				});
				// The beam is ended four seconds after the attack starts, whatever the animation
				// is doing.
				this.Invoke ("FinishAttack", 4.0f);
			}
        }
    }
    public void BeamAttack()
    {
        // The far-end effect sits endEffectOffset along the attack direction. It is placed again
        // and shown 0.15 s later on a timer that ignores time scale. The beam start is the spawn
        // point in turret-local space, and its angle is measured from the right axis.
        this.endBeam.transform.localPosition = this.beam.mesh.endEffectOffset * this.attackDirection.normalized;
        DOVirtual.DelayedCall(0.15f, () =>
        {
            this.endBeam.transform.localPosition = this.beam.mesh.endEffectOffset * this.attackDirection.normalized;
            this.endBeam.SetActive(true);
        }, true);
        this.beam.mesh.Begin.localPosition = this.transform.InverseTransformPoint(this.GetProyectileSpawnPosition((int)this.aimDirection));
        this.beam.StartBeamAttack(Extensions.GetAngleFromVector(Vector2.right,this.attackDirection));
        HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationIntensity"));
    }
    private void WhileAttacking()
    {

    }
    void FinishAttack()
    {
        // Ends the visuals and vibration but leaves enemyState as Attacking; the turret stays put
        // until AttackFinished runs, and any pending invoke of it is cancelled here.
        this.enemyAnimator.SetTrigger("EndAttack");
        CancelInvoke("AttackFinished");
        this.beam.EndBeamAttack();
        this.endBeam.SetActive(false);
        HeroMerchant.Instance.heroMerchantController.StopVibration();
    }
    public void AttackFinished()
    {
        this.enemyState = EnemyState.Idle;
    }
    public Vector2 GetAttackDirection()
    {
        // Returns a unit axis vector toward the hero on the axis of larger distance; ties go
        // vertical. Example: turret at (0,0), hero at (10,-40) gives distX 10 and distY 40, so the
        // result is (0,-1).
        Vector3 playerPos = this.heroMerchantTransform.position + this.playerOffset;
        float distX = Mathf.Abs(this.transform.position.x - playerPos.x);
        float distY = Mathf.Abs(this.transform.position.y - playerPos.y);
        if (Mathf.Min(distX, distY) != distX)
        {
            return Vector2.right * Mathf.Sign(playerPos.x - transform.position.x);
        }
        else
        {
            return Vector2.up * Mathf.Sign(playerPos.y - transform.position.y);
        }
    }
    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        Vector3 playerPosition = this.heroMerchantTransform.position + this.playerOffset;
        // True when either coordinate is within attackThreshold of the hero's offset position;
        // with 16, an x gap of 15.9 alone is enough.
        return Mathf.Abs(xCord - playerPosition.x) < this.attackThreshold || Mathf.Abs(yCord - playerPosition.y) < this.attackThreshold;
    }
}
