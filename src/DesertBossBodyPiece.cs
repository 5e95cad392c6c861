/*
 * Drives one segment of the desert boss body. A segment either trails the segment ahead of it or,
 * during the bounce attack, ricochets around the room at a fixed speed. In follow mode,
 * ChooseAndApplyAction steers the nav agent toward the engage point of the piece in target, and
 * each piece places its own engage point behind itself, so a piece that targets it lines up in a
 * chain. StartRandomBounce switches to physics bouncing and EndRandomBounce reverses those
 * changes; EndRandomBounce reads the sound handle that StartRandomBounce sets. Health changes and
 * death are reported to the boss, and BeamSet and DesertBossRefPoint are plain serializable data
 * holders.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class BeamSet
{
    public List<DynamicWaterBeam> beams;
}

[System.Serializable]
public class DesertBossRefPoint
{
    public float angle;
    public Vector3 position;
    public List<float> availableDirections;
}

public class DesertBossBodyPiece : EnemyBehaviour
{
    private PhysicsMaterial2D bounceMaterial;

    public DesertBossBehaviour.DesertBossAttacks attack;

    public DesertBossBehaviour boss;
    public DesertBossBodyPiece target;
    public Transform targetTransform;
    public ParticleSystem embers;
    public ParticleSystem bounce;
    public Rigidbody2D body;
    public Transform engage;
    public Transform _target;

    public float speed;
    public bool isActive;
    public float velocityPercent = .9f;

    public Transform TrailParticles;

    public int engageDistance = 70;

    private bool isFollowingParent;

    private float colliderSize;

    private float checkAngle = 30f;

    private Vector2 projectileDirection = Vector2.zero;

    private SpriteRenderer _renderer;
    private CircleCollider2D _collider;
    private SpriteDepthOrderRender _dephOrder;

    private int currentNumberOfCollisions;
    
    private bool canDamagePlayer;

    private float colliderDistace = 50;

    private LayerMask mask;

    private RaycastHit2D hit;
    private Vector3 lastVelocity = Vector3.zero;

    private List<Vector2> posibleStartDirections = new List<Vector2>
    {
        Vector2.one, -Vector2.one, new Vector2(-1,1), new Vector2(1,-1)
    };

    private float linearDrag;
    private PlaySoundResult idleSoundResult;

    private void Start()
    {
        // Bounciness 1 with no friction lets walls reflect the piece without losing speed. The
        // material is assigned only between StartRandomBounce and EndRandomBounce.
        bounceMaterial = new PhysicsMaterial2D("Bounce")
        {
            bounciness = 1f,
            friction = 0
        };
        mask = (1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("FlyingEnemy") | 1 << LayerMask.NameToLayer("EnemyBoundary"));

        _collider = GetComponent<CircleCollider2D>();
        _renderer = transform.GetComponentInChildren<SpriteRenderer>();
        _dephOrder = transform.GetComponentInChildren<SpriteDepthOrderRender>();

        colliderSize = _collider.radius;
    }

    /// <summary>
    /// Puts the piece into follow mode and subscribes to the stats events, so health changes are
    /// passed on to the boss.
    /// </summary>
    public void Initialize()
    {
        canMove = true;
        isFollowingParent = true;
        StartTargetingPlayer();
        
        enemy.enemyStats.OnDeath += OnDeath;
        enemy.enemyStats.OnHealthChanged += OnHealthChanged;
    }

    public override bool CanGetConfused()
    {
        return false;
    }

    public override void OnAppliedConfusedEffect()
    {
        return;
    }

    public override void OnCancelConfusedEffect()
    {
        return;
    }

    void OnHealthChanged(float currentHealth)
    {
        boss.OnPieceValueChanged(-1, currentHealth, this);
    }

    public override void ChooseAndApplyAction()
    {
        if (isActive && canMove)
        {
            if (isFollowingParent)
                FollowParent();
            else
            {
                // Bounce mode holds a constant speed of 300 whatever collisions did to the
                // magnitude. A zero velocity normalizes to zero, so the direction of the last
                // nonzero velocity is reused instead. For example, a piece stopped dead after
                // moving along (1,1) restarts at about (212,212).
                body.velocity = body.velocity.normalized * 300f;
                if (body.velocity.magnitude > 0)
                    lastVelocity = body.velocity;
                else
                    body.velocity = lastVelocity.normalized * 300f;
            }
        }
        else
        {
            // When the piece is inactive or frozen, both the physics body and the nav agent are
            // halted on every tick, so neither keeps drifting.
            body.velocity = Vector2.zero;
            enemy.navAgent.Stop();
        }
    }

    public void StopMovemment()
    {
        enemy.navAgent.Stop();
        canMove = false;
    }

    private void FollowParent()
    {
        body.velocity = Vector2.zero;

        // Prefers the engage point of the piece ahead. Once within 0.5 units of it, or with no
        // piece ahead, it falls back to targetTransform. If it is close to both, the previous
        // _target is kept.
        if (target != null && Vector3.Distance(transform.position, target.engage.position) > 0.5f)
            _target = target.engage;
        else if (Vector3.Distance(transform.position, targetTransform.position) > 0.5f)
            _target = targetTransform;

        // Speed scales with the gap to the destination, capped at 1.7 times the base: 20 units
        // gives 0.5×, 40 gives 1×, and 68 or more gives 1.7×. StartChargeAttack sets its own max
        // speed, so this scaling is skipped while charging.
        if (!isCharging)
            enemy.navAgent.maxSpeed = enemy.enemyStats.speed * Mathf.Min(1.7f, Vector2.Distance(transform.position, _target.position) / 40);
        enemy.navAgent.SetDestination(_target.position);
        Vector3 position = transform.position;
        // direction points from _target to this piece, so the engage point sits engageDistance
        // units behind the piece, away from where it is heading. A piece whose target is this one
        // aims there.
        Vector3 direction = new Vector3(position.x - _target.position.x, transform.position.y - _target.position.y,0);
        engage.transform.localPosition = direction.normalized * engageDistance;
    }

    public void StartRandomBounce()
    {
        if (idleSoundResult != null)
        {
            idleSoundResult.ActingVariation.Stop();
        }
        idleSoundResult = MasterAudio.PlaySound3DFollowTransform("desert_dungeon_boss_pieces_idle", transform);
        
        enemy.navAgent.Stop();
        isFollowingParent = false;
        enemyState = EnemyState.Attacking;

        GetComponent<Collider2D>().sharedMaterial = bounceMaterial;

        canDamagePlayer = true;

        // The current drag is saved so EndRandomBounce can restore it; zero drag keeps the bounce
        // from slowing down.
        linearDrag = body.drag;
        
        body.drag = 0;
        // The start force is one of the four unit diagonals and is small on its own. On the next
        // tick, ChooseAndApplyAction rescales the resulting velocity to 300 while keeping its
        // direction.
        lastVelocity = posibleStartDirections.GetRandom();
        body.AddForce(lastVelocity);
        
        boss.VibrateOnNajaAttack();

        var parts = TrailParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var part in parts)
            part.Play();
    }

    public void EndRandomBounce()
    {
        transform.DOKill();
        body.velocity = Vector2.zero;
        body.drag = linearDrag;
        GetComponent<Collider2D>().sharedMaterial = null;
        enemyState = EnemyState.Idle;
        canDamagePlayer = false;
        isFollowingParent = true;
        
        idleSoundResult.ActingVariation.Stop();

        var parts = TrailParticles.GetComponentsInChildren<ParticleSystem>();
        foreach (var part in parts)
            part.Stop();
    }

    private void OnDestroy()
    {
        if (idleSoundResult != null)
        {
            idleSoundResult.ActingVariation.Stop();
        }
        enemy.enemyStats.OnHealthChanged -= OnHealthChanged;
    }

    public void SetFlyingLayer()
    {
        _dephOrder.forceOrderValue = true;
        _renderer.sortingLayerName = "UpperDefault";
        gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
    }

    public void SetGroundLayer()
    {
        _dephOrder.forceOrderValue = false;
        _renderer.sortingLayerName = "Default";
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        // At zero or less health the piece stops acting and the boss is told it has been
        // destroyed.
        if (newValue <= 0)
        {
            isActive = false;
            boss.OnPieceDestroyed(this);
        }
    }
    
    private float chargeSpeed;
    private float acceleration;
    private bool isCharging;

    /// <summary>
    /// Stores the base speed so EndChargeAttack can restore it, then quadruples the nav agent's max
    /// speed. isCharging also stops FollowParent from overwriting that value.
    /// </summary>
    public void StartChargeAttack()
    {
        chargeSpeed = enemy.enemyStats.speed;
        enemy.navAgent.maxSpeed = chargeSpeed * 4;
        isCharging = true;
    }

    public void EndChargeAttack()
    {
        isCharging = false;
        enemy.navAgent.maxSpeed = chargeSpeed;
    }

    //Events
    public void StartEmberEffect()
    {
        embers.Play();
    }

    public void NajaAttackVibration()
    {
        boss.VibrateOnNajaAttack();
    }
}
