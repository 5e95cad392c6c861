/*
 * A patrol golem walks the room one tile at a time and fires water beams. MakeMove picks a free
 * direction and sets one direction bool on the animator, and ChooseAndApplyAction asks for a new
 * step only when none is set. Every step passes through CheckAttacksOnStep. A hero within
 * attackPlayerDistance triggers a front beam that sweeps toward them; otherwise every seventh step
 * starts lateral beams, which stay on for seven more steps while the golem keeps walking.
 * currentDirectionIndex, numberOfSteps, isLateralBeamAttack and enemyState are shared by all these
 * paths, and entering the room resets them.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class PatrolGolemBehaviour : EnemyBehaviour
{
    [Header("PatrolGolemBehaviour")]
    public float attackPlayerDistance;

    [Header("Lateral beam set")]
    public BeamSet upDownSet;
    public BeamSet leftRightSet;

    [Header("Front beam set")]
    public EnergyBeam frontBeam;


    /// <summary>
    /// Order matters: index i and index 3 - i are opposite directions (up/down, right/left), and
    /// the lateral-attack reversal relies on this.
    /// </summary>
    private List<Vector2> posibleMoves = new List<Vector2>() { Vector2.up, Vector2.right, -Vector2.right, -Vector2.up };

    /// <summary>
    /// Index into posibleMoves for the current heading; it starts at 0, which is up.
    /// </summary>
    private int currentDirectionIndex;
    private float tileSize;

    private int numberOfSteps;
    private int startBeamAttackSteps = 6;
    private int endBeamAttackSteps = 6;
    private bool isLateralBeamAttack = false;

    private void Start()
    {
        MakeMove();
    }


    public override void Init()
    {
        tileSize = Constants.GetFloat("tileSize");
        base.Init();
        MakeMove();
        DisableAllBeams();
        enemy.enemyRoom.OnRoomEnter += OnPatrolRoomEnter;
        SetEnemyMass(9999f);
    }

    public override void ChooseAndApplyAction()
    {
        bool goingSomewhere = enemyAnimator.GetBool("DirectionRight") || enemyAnimator.GetBool("DirectionLeft") ||
            enemyAnimator.GetBool("DirectionUp") || enemyAnimator.GetBool("DirectionDown");

        if(!goingSomewhere)
        {
            MakeMove();
        }
    }

    public void MakeMove()
    {
        // World-space centre of the tile the golem stands on, so steps stay on the grid even after
        // the golem drifts.
        Vector2 currentTilePosition = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2)enemy.enemyRoom.transform.position;
        Vector2 nextTilePosition = currentTilePosition + posibleMoves[currentDirectionIndex] * tileSize;
        LayerMask mask = (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("SunkenObstacle")) |
            (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("LevelBoundary"));
        // The check box is half a tile wide, so only blockers near the next tile's centre count.
        Collider2D hit = Physics2D.OverlapBox(nextTilePosition, Vector2.one *  tileSize * 0.5f, 0, mask);
        int i = 0;
        if (!isLateralBeamAttack)
        {
            // Tries each following index in turn, at most four times: starting at up it tests
            // right, then left, then down, then up again. If all four are blocked, hit stays set
            // and the error below is logged.
            while (hit != null && i < 4)
            {
                currentDirectionIndex = (currentDirectionIndex + 1) % posibleMoves.Count;
                nextTilePosition = currentTilePosition + posibleMoves[currentDirectionIndex] * tileSize;
                hit = Physics2D.OverlapBox(nextTilePosition, Vector2.one * tileSize * 0.5f, 0, mask);
                i++;
            }
        }
        else if(hit != null)
        {
            // During a lateral attack the golem only reverses. Keeping the same axis means
            // GetBeamSet still returns the set whose beams are running; the reversed tile is not
            // checked.
            currentDirectionIndex = posibleMoves.Count - 1 - currentDirectionIndex;
            hit = null;
        }


        if (hit == null)
        {
            LookToDirection(posibleMoves[currentDirectionIndex]);
            CheckAttacksOnStep();
        }
        else
        {
            Debug.LogError("Could not move, patrol golem");
        }
    }

    private void CheckAttacksOnStep()
    {
        // Steps count in every state, and a front attack resets the count when it starts.
        numberOfSteps++;

        if(enemyState != EnemyState.Attacking)
        {
            if (Vector3.Distance(heroMerchantTransform.position, transform.position) < attackPlayerDistance)
            {
                StartFrontAttack();
                numberOfSteps = 0;
            }
            else if(numberOfSteps > startBeamAttackSteps)
            {
                // Reached only when the count is above startBeamAttackSteps, so the seventh step
                // since the last reset starts the lateral beams.
                numberOfSteps = 0;
                StartLateralAttack();
            }
        }
        else if(isLateralBeamAttack)
        {
            // The same threshold ends the beams on the seventh step of the attack. During a front
            // attack, steps trigger nothing here.
            if(numberOfSteps > endBeamAttackSteps)
            {
                numberOfSteps = 0;
                EndLateralAttack();
            }
        }
    }

    private void LookToDirection(Vector3 position)
    {
        // Uses the dominant axis of the direction; the unit vectors from posibleMoves always have
        // a clear one, and exactly one bool ends up true.
        bool isXDirection = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float sign = Mathf.Sign(isXDirection ? position.x : position.y);
        print("meow im: " + sign + "  xDir "+ isXDirection);
        if (isXDirection)
        {
            if (sign > 0)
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
            if (sign > 0)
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


    private void StartLateralAttack()
    {
        isLateralBeamAttack = true;
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("LateralAttack");
        foreach(DynamicWaterBeam beam in GetBeamSet().beams)
        {
            beam.StartBeamAttack();
        }
        // The same intensity value is passed for both vibration arguments.
        HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationIntensity"));
    }

    private void EndLateralAttack()
    {
        HeroMerchant.Instance.heroMerchantController.StopVibration();
        foreach (DynamicWaterBeam beam in GetBeamSet().beams)
        {
            beam.EndBeamAttack();
        }
        isLateralBeamAttack = false;
        enemyState = EnemyState.PursuingPlayer;
        enemyAnimator.SetTrigger("LateralAttackEnd");
    }


    private BeamSet GetBeamSet()
    {
        // Indices 1 and 2 move horizontally and use upDownSet, while 0 and 3 move vertically and
        // use leftRightSet, so the beams point across the path.
        if(currentDirectionIndex == 1 || currentDirectionIndex == 2)
        {
            return upDownSet;
        }
        else
        {
            return leftRightSet;
        }
    }

    private void StartFrontAttack()
    {
        isLateralBeamAttack = false;
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("FrontAttack");
        int startAngle = 0;
        int endAngle = 0;
        frontBeam.StartBeamAttack();
        Vector3 position = (heroMerchantTransform.position - transform.position).normalized;
        // Picks a 90-degree sweep centred on the hero's dominant direction. Right sweeps 405 to
        // 315 (45 to -45 through 0, written above 360 so the tween passes 360 instead of
        // wrapping); left sweeps 135 to 225, up 135 to 45, and down 315 to 225.
        if (Mathf.Abs(position.x) > Mathf.Abs(position.y))
        {
            if(position.x > 0)
            {
                startAngle = 405;
                endAngle = 315;
            }
            else
            {
                startAngle = 135;
                endAngle = 225;
            }
        }
        else
        {
            if(position.y > 0)
            {
                startAngle = 135;
                endAngle = 45;
            }
            else
            {
                startAngle = 315;
                endAngle = 225;
            }
        }
        frontBeam.angle = startAngle;
        // The beam end is placed one unit along the start angle and forced there, so the sweep
        // begins at that point instead of at the beam's previous end.
        frontBeam.mesh.End.position = frontBeam.mesh.Begin.position + 1f * Extensions.GetVectorFromAngle(startAngle);
        frontBeam.mesh.endEffectContainer.position = frontBeam.mesh.End.transform.position;
        frontBeam.mesh.ForceEndPosition();

        // Kills tweens targeted at this component, so an earlier sweep cannot keep writing
        // frontBeam.angle.
        this.DOKill();
        DOTween.To(() => frontBeam.angle, f => frontBeam.angle = f, endAngle, 0.4f).SetUpdate(false).SetDelay(0.3f).SetEase(Ease.OutQuad).SetDelay(0.4f).SetTarget(this);
    }


    public void DisableFrontAttack()
    {
        frontBeam.EndBeamAttack();
    }



    /// <summary>
    /// Returns to patrolling and takes a step right away.
    /// </summary>
    public void EndFrontAttack()
    {
        isLateralBeamAttack = false;
        enemyState = EnemyState.PursuingPlayer;
        MakeMove();
    }


    private void DisableAllBeams()
    {
        // Hides each lateral beam: scales its end effect to zero, disables its mesh, ends its
        // attack and empties its collider so it cannot hit.
        foreach (DynamicWaterBeam beam in upDownSet.beams)
        {
            beam.endEffectContainer.localScale = Vector3.zero;
            beam.mesh.Disable();
            beam.EndBeamAttack();
            beam.mesh.polygonCollider.points = new Vector2[0];
        }

        foreach (DynamicWaterBeam beam in leftRightSet.beams)
        {
            beam.endEffectContainer.localScale = Vector3.zero;
            beam.mesh.Disable();
            beam.EndBeamAttack();
            beam.mesh.polygonCollider.points = new Vector2[0];
        }
        frontBeam.EndBeamAttack();
    }

    public override void OnCancelConfusedEffect()
    {
        // Snaps back to the tile grid and resumes stepping, unless a front attack is running.
        if (enemyState != EnemyState.Attacking || isLateralBeamAttack)
        {
            Vector2 currentTilePosition = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2)enemy.enemyRoom.transform.position;
            transform.position = currentTilePosition;
            MakeMove();
        }
        base.OnCancelConfusedEffect();
       
    }

    /// <summary>
    /// Clears beams and attack state, then restarts from the tile centre with the step count at
    /// zero.
    /// </summary>
    public void OnPatrolRoomEnter()
    {
        DisableAllBeams();
        isLateralBeamAttack = false;
        enemyState = EnemyState.PursuingPlayer;
        numberOfSteps = 0;
        Vector2 currentTilePosition = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2)enemy.enemyRoom.transform.position;
        transform.position = currentTilePosition;
        MakeMove();
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // Unsubscribes so that entering the room no longer calls into a dead golem.
        enemy.enemyRoom.OnRoomEnter -= OnPatrolRoomEnter;
        HeroStatistics.Instance.RegisterPatrolGolemsDeath();
    }
}
