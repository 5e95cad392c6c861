/*
 * Drives a common enemy's behaviour as a Unity component. Init must run first: it caches the
 * Enemy, Animator and hero transform, builds layer masks and subscribes to the health, death and
 * room-entry events that the other handlers rely on. Each Update either attacks when the hero is
 * in range or steers the nav agent toward the hero, and kills a grounded enemy that stands over a
 * sunken obstacle. Hits run a timed red and white shader flash with invincibility and frozen
 * movement. Death fades the sprites to grey, spawns particles, pushes the body away from the hero
 * and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class EnemyBehaviour : MonoBehaviour {
    public enum CommonEnemyCulture {Golem, Forest, Desert, Tech}
    public enum EnemyState {Idle, PursuingPlayer, Attacking, RunningAway, Stunned}

    [HideInInspector] public Enemy enemy;
    [HideInInspector] public Transform heroMerchantTransform;
    [HideInInspector] public Animator enemyAnimator;
    public ParticleSystem deathParticles;
	[HideInInspector] public EnemyState enemyState = EnemyState.Idle;

    public bool isRigidbodyStatic = false;
    [HideInInspector] public float attackPushBackwardsForce = 200f;
    
    /// <summary>
    /// Countdown in seconds until SetPlayerDestination may run again; MoveEnemy refreshes it to
    /// 0.1.
    /// </summary>
    protected float _lapse;
    /// <summary>
    /// Gates the pursue-or-attack logic in Update; set only by StartTargetingPlayer or its delayed
    /// Invoke.
    /// </summary>
    protected bool targetPlayer = false;

	public bool canMove = true;
    bool playingDamagedEffect = false;
    public bool fallInHoles = true;
    public bool pauseAnimationsWhenDamaged = true;
    
    public List<SpriteRenderer> aditionalSpriteRenderer;
    public List<MeshRenderer> aditionalMeshRenderer;

    public List<Vector2> spawnProyectilePositions;

    [Header ("Audio")]
    public string soundWhenHit = string.Empty;

    /// <summary>
    /// Vertical offset added to the hero position so the enemy paths toward the hero's collider
    /// instead of the transform pivot.
    /// </summary>
    protected Vector3 playerOffset;
    protected LayerMask raycastObstaclesLayer;

    /// <summary>
    /// Side length of the square probed under the enemy for sunken obstacles each frame.
    /// </summary>
    float checkHoles = 1f;
    Vector3 checkHolesOnColliderCenter;

    protected float distanceX, distanceY;
    /// <summary>
    /// Impulse applied on death, read from constants in Init; the hole check sets it to 0 so a
    /// falling enemy is not shoved sideways.
    /// </summary>
    int deadForce = 100;

    public MoonlighterEffect effectOnAttack;

    #region MonoBehaviour
    public virtual void Init ()
    {
        Collider2D collider2D = GetComponent<Collider2D>();
        if(collider2D) {
            checkHolesOnColliderCenter = collider2D.offset;
        }
        // Mask combining the four boundary and obstacle layers, rebuilt on every Init.
        raycastObstaclesLayer = (1 << LayerMask.NameToLayer ("LevelBoundary") |
                                 1 << LayerMask.NameToLayer ("EnemyBoundary") |
                                 1 << LayerMask.NameToLayer ("RisenObstacle") |
                                 1 << LayerMask.NameToLayer ("SunkenObstacle"));
        targetPlayer = false;
        enemy = GetComponent<Enemy>();
        enemyAnimator = GetComponent<Animator>();
        heroMerchantTransform = HeroMerchant.Instance == null ? null : HeroMerchant.Instance.transform;
        playingDamagedEffect = false;
        playerOffset = Constants.GetFloat("merchantColliderYOffset")*Vector2.up;
        enemy.navAgent.maxSpeed = enemy.enemyStats.speed;
        enemyState = EnemyState.Idle;
        // These subscriptions are what route damage and death into EnemyWasHit and
        // EnemyStats_OnDeath, so Init must run before the enemy can take hits.
        enemy.enemyStats.OnHealthDecreased += EnemyWasHit;
        enemy.enemyStats.OnDeath += EnemyStats_OnDeath;
        if(enemy.enemyRoom != null) {
            enemy.enemyRoom.OnRoomEnter += EnemyRoom_OnRoomEnter;
        }
        SetEnemyShaderToDefault();
        deadForce = (int) Constants.GetFloat("deadEnemyPushForce");
    }

    void EnemyStats_OnDeath()
    {
        // Unsubscribes from room entry so the destroyed enemy no longer receives room callbacks.
        if (enemy.enemyRoom) {
            enemy.enemyRoom.OnRoomEnter -= EnemyRoom_OnRoomEnter;
        }
        MoonlighterAnalytics.EnemyKilledLogEvent(enemy.name);
        OnDeath();
    }

    public virtual void EnemyRoom_OnRoomEnter()
    {
        // Re-entering the room puts the enemy back at its local origin with full health.
        transform.localPosition = Vector3.zero;
        enemy.enemyStats.CurrentHealth = enemy.enemyStats.maxHealth;
    }

    public virtual void StartTargetingPlayerAfterTime (float time) {
        // Invoke calls by method name, so renaming StartTargetingPlayer silently breaks this delay
        // and the cancel below.
        Invoke("StartTargetingPlayer", time);
    }

    public virtual void CancelPlayerTargetingAfterTime () {
        CancelInvoke("StartTargetingPlayer");
    }

    public virtual bool CanGetConfused() {
        return true;
    }

    public virtual void OnAppliedConfusedEffect() {
    }

    public virtual void OnCancelConfusedEffect() {
    }
    
    [ContextMenu ("StartTargetingPlayer")]
    public void StartTargetingPlayer () {
        targetPlayer = true;
    }

    [ContextMenu ("StopTargetingPlayer")]
    public void StopTargetingPlayer () {
        targetPlayer = false;
    }

    public virtual void Update () {
        if (targetPlayer) {
            ChooseAndApplyAction ();
        }

        // The hole check applies only to a living enemy on the GroundEnemy layer with fallInHoles
        // set, and never to a BossBehaviour.
        if (enemy && enemy.enemyStats != null && fallInHoles && enemy.enemyStats.isAlive && gameObject.layer == LayerMask.NameToLayer("GroundEnemy") && !(this is BossBehaviour)) {
            // The box is centred on the collider offset captured in Init, so the probe matches the
            // collider rather than the pivot.
            Collider2D otherCollider = Physics2D.OverlapBox (transform.position+checkHolesOnColliderCenter, Vector2.one*checkHoles, 0f, 1 << LayerMask.NameToLayer ("SunkenObstacle"));
            
            if (otherCollider != null) {
                // Clears invincibility before zeroing health so the fall kills an enemy even in
                // the middle of its damaged flash.
                deadForce = 0;
                enemy.enemyStats.Invencible = false;
                enemy.enemyStats.CurrentHealth = 0;
                float yDirection = Random.Range (0f, 1f) > .5f ? -1 : 1;
                float animationTime = .8f;
                // Shrinks the enemy to nothing in 0.4 s while the sprite spins 180 degrees one way
                // or the other for 0.8 s.
                enemy.transform.DOScale(0, animationTime*.5f).SetEase(Ease.InCirc).SetUpdate (false);
                enemy.enemySprite.transform.DORotate (new Vector3 (0, 0, yDirection < 0 ? 180 : -180), animationTime, RotateMode.FastBeyond360);
            }
        }
	}
        
	public virtual void ChooseAndApplyAction () {
		// Attacks when within one unit beyond the agent's stopping distance; otherwise moves and
		// faces the hero only while movement is allowed.
		if (Vector2.Distance (transform.position, heroMerchantTransform.position) <= enemy.navAgent.stoppingDistance + 1) {
			AttackPlayer ();
        } else if (canMove) {
            MoveEnemy ();
			LookToPosition ();
		}
	}

    #endregion

    #region Movement

    public virtual void MoveEnemy () {
        // Clears any pending attack trigger so a trigger set while in range does not fire after
        // the hero has moved away.
        enemyAnimator.ResetTrigger ("Attacking");
        if (canMove) {
            // Throttles path requests: for example at 60 fps, SetPlayerDestination runs about
            // every sixth frame.
            if (_lapse > 0) {
                _lapse -= Time.deltaTime;
            } else {
                SetPlayerDestination ();
                _lapse = .1f;
            }
        }
    }

	public void SetPlayerDestination () {
        Vector3 playerPosition = heroMerchantTransform.position + playerOffset;
        float distance = Extensions.DiamondDistance(playerPosition , transform.position);

        // Between 1.5 and 3 tiles from the hero (for example 24 to 48 units with a tile size of
        // 16), the enemy aims for a point beside the hero instead of the hero itself.
        if (distance > Constants.GetFloat("tileSize") * 1.5f && distance < Constants.GetFloat("tileSize") * 3) {
            Vector2 direction = transform.position - playerPosition;
            Vector2 directionDelta = direction.NormalizeOneDimensional();
            // Picks a single axis: when the x component is positive the offset is vertical, toward
            // the enemy's side in y; otherwise it is horizontal, toward its side in x.
            directionDelta = directionDelta.x > 0 ? Mathf.Sign(direction.y)*Vector2.up : Mathf.Sign(direction.x)*Vector2.right;
            // Places the target 1.2 tiles from the hero along that axis, for example 19.2 units
            // with a tile size of 16.
            directionDelta *= Constants.GetFloat("tileSize") * 1.2f;
            directionDelta += (Vector2)playerPosition;
            
            if(PolyNav2D.current.PointIsValid(directionDelta)) {  
                enemy.navAgent.SetDestination(directionDelta);
            }
            else {
                // If the flanking point is off the navmesh, the hero position itself is used when
                // valid.
                if(PolyNav2D.current.PointIsValid(playerPosition)) {  
                    enemy.navAgent.SetDestination(playerPosition);
                    return;
                }

                // Otherwise, up to 20 random points within 24 units of the hero are tried. If all
                // fail, it falls back to the hero position.
                int pathSafeCount = 20;
                while (!PolyNav2D.current.PointIsValid(directionDelta) && pathSafeCount > 0) {
                    pathSafeCount--;
                    directionDelta = (Vector2)playerPosition + UnityEngine.Random.insideUnitCircle * 24f;
                }
                if(pathSafeCount > 0) {
                    enemy.navAgent.SetDestination(directionDelta);                
                }
                else {
                    enemy.navAgent.SetDestination(playerPosition);                
                }
            }
        } else {
		    enemy.navAgent.SetDestination (playerPosition);
        }
	}
    
    public virtual void StopEnemy () {
		enemy.navAgent.Stop ();
    }

    Vector3 jumpEndPosition;
    float jumpTime;
    System.Action jumpCallback;

    /// <summary>
    /// Arcs the enemy with two tweens: X moves over the whole time, while Y rises for half the time
    /// to the midpoint of the start and end heights plus height, then ContinueJump brings it down.
    /// For example, from y 0 to y 4 with height 2, the peak is y 4.
    /// </summary>
    public virtual void MakeJump (Vector3 endPosition, float height, float time, System.Action callback = null, Ease xEase = Ease.Linear) {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;
        transform.DOMoveY ((endPosition.y + transform.position.y) / 2 + height, time * .5f).SetEase (Ease.OutCubic).OnComplete (ContinueJump).SetUpdate (false);
        transform.DOMoveX (endPosition.x, time).SetEase (xEase).SetUpdate (false);
    }

    /// <summary>
    /// Second half of the jump, chained from the rising tween's OnComplete; it uses the values
    /// stored by MakeJump.
    /// </summary>
    protected virtual void ContinueJump () {
        transform.DOMoveY (jumpEndPosition.y, jumpTime * .5f).SetEase (Ease.InCubic).OnComplete (EndJump).SetUpdate (false);
    }

    protected virtual void EndJump () {
        if (jumpCallback != null) {
            jumpCallback ();
        }
    }

    #endregion

    #region Attack

    public virtual void EnemyDashTowardsThePlayer (float dashPushForce) {
		// Impulse is along the unit vector toward the hero, so its strength depends only on
		// dashPushForce.
		Vector2 dashPosition = (Vector2)(HeroMerchant.Instance.gameObject.transform.position - transform.position);
		dashPosition.Normalize ();

        enemy.GetComponent<Rigidbody2D>().AddForce (dashPosition * dashPushForce, ForceMode2D.Impulse);
    }

    public virtual void ShieldPushEnemy (Vector2 direction, float dashPushForce) {
		Vector2 dashPosition = direction;
		dashPosition.Normalize ();

        // The direction is normalised, and the push is scaled by both the given force and the
        // enemy's shieldPushForce stat.
        enemy.GetComponent<Rigidbody2D>().AddForce (dashPosition * dashPushForce * enemy.enemyStats.shieldPushForce, ForceMode2D.Impulse);
    }
    
    public virtual void AttackPlayer () {
		enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger ("Attacking");
    }

	public virtual void LookToPosition () {
		
		distanceX = heroMerchantTransform.position.x - transform.position.x;
		distanceY = heroMerchantTransform.position.y - transform.position.y;

		if (Mathf.Abs (distanceX) >= Mathf.Abs (distanceY)) {
			enemyAnimator.SetFloat ("DistanceX", distanceX);
			enemyAnimator.SetFloat ("DistanceY", 0);
		} else {
			enemyAnimator.SetFloat ("DistanceY", distanceY);
			enemyAnimator.SetFloat ("DistanceX", 0);
		}
	}

    public Vector2 GetProyectileSpawnPosition () {
        if (spawnProyectilePositions.Count > 0) {
            // Uses distanceX and distanceY from the last LookToPosition call, so the spawn point
            // follows the enemy's facing.
            float angle = Extensions.GetAngleFromVector (Vector2.right, new Vector2 (distanceX, distanceY));
            // Maps the angle onto evenly spaced slots. For example, with 4 positions, 350 degrees
            // rounds to 4, which wraps to slot 0 below.
            int index = Mathf.RoundToInt (angle / 360 * spawnProyectilePositions.Count);
            if (index >= spawnProyectilePositions.Count) {
                index = 0;
            }
            return (Vector2)transform.position + spawnProyectilePositions[index];
        }
        return (Vector2)transform.position;
    }

    public Vector2 GetProyectileSpawnPosition (int index) {
        // An index past the list end falls back to the enemy's own position.
        if (spawnProyectilePositions.Count > 0 && index < spawnProyectilePositions.Count ) {
            return (Vector2)transform.position + spawnProyectilePositions[index];
        }
        return (Vector2)transform.position;
    }

    public virtual void AttackHit (GameObject other) {
		// Damage applies only to the Player-tagged object when this enemy is not blocked by the
		// hero's shield and both sides are still alive.
		if (other.tag == "Player" &&
            !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected (gameObject)) {
            if (!HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive) {
                if (effectOnAttack
                    && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat) {
                    MoonlighterEffect.Create (effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats
                    );
                }
                HeroMerchant.Instance.DealDamageToPlayer (enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal);
            }
        }
    }

    public virtual void AttackHit (Collision2D other) {
		AttackHit (other.gameObject);
    }

    public void PushPlayerBackwards () {
        Vector2 attackPushPosition = (Vector2)(HeroMerchant.Instance.transform.position - transform.position);
        attackPushPosition.Normalize ();

        HeroMerchant.Instance.gameObject.GetComponent<HeroMerchantController> ().AddForce (attackPushPosition * attackPushBackwardsForce);
    }

    public void PushPlayerBackwards (float attackPushForce) {
        Vector2 attackPushPosition = (Vector2)(HeroMerchant.Instance.transform.position - transform.position);
        attackPushPosition.Normalize ();

        HeroMerchant.Instance.gameObject.GetComponent<HeroMerchantController> ().AddForce (attackPushPosition * attackPushForce);
    }

    #endregion

    #region Extras

    /// <summary>
    /// Keeps the physics body and the nav agent at the same mass.
    /// </summary>
    public void SetEnemyMass (float newMass) {
        gameObject.GetComponent<Rigidbody2D>().mass = newMass;
        gameObject.GetComponent<PolyNavAgent>().mass = newMass;
    }

    public void ForbidEnemyMovement () {
		enemy.navAgent.Stop();
        canMove = false;
    }

    public void AllowEnemyMovement () {
        // Static-rigidbody enemies keep whatever kinematic setting they already had.
        if (!isRigidbodyStatic) {
            gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
        }
        canMove = true;
    }

    public virtual void EnemyWasHit (float newHealthValue) {
        // Lower health than current plays the damaged effect, equal health plays the not-damaged
        // animation, and higher health does nothing.
        if (enemy.enemyStats.CurrentHealth > newHealthValue) {
            HealthDecreasedWhenHit (newHealthValue);
        } else if (enemy.enemyStats.CurrentHealth == newHealthValue) {
            HealthNotChangedWhenHit (newHealthValue);
        }
    }

    /// <summary>
    /// Timeline: red for enemyDamagedRedTime, white for enemyDamagedWhiteTime, red again, then
    /// default. For example, with 0.1 and 0.05 it turns white at 0.1 s, red at 0.15 s and default
    /// at 0.25 s.
    /// </summary>
    [ContextMenu ("PlayDamagedEffect")]
    public void PlayDamagedEffect () {
        // Invincibility and frozen movement last until the final Invoke at the same delay as the
        // shader reset.
        SetPlayingDamagedEffectToTrue ();
        CancelInvoke ("SetEnemyShaderColorToWhite");
        CancelInvoke ("SetEnemyShaderColorToRed");
        CancelInvoke ("SetEnemyShaderColorToDefault");
        SetEnemyShaderFlashAmount (1f);
        SetEnemyShaderColorToRed();
        float time = Constants.GetFloat("enemyDamagedRedTime");
        float timeWhite = Constants.GetFloat("enemyDamagedWhiteTime");
        Invoke ("SetEnemyShaderColorToWhite", time);
        Invoke ("SetEnemyShaderColorToRed", time + timeWhite);
        Invoke ("SetEnemyShaderToDefault", time * 2 + timeWhite);
        Invoke ("SetPlayingDamagedEffectToFalse", time * 2 + timeWhite);
    }

    public void SetPlayingDamagedEffectToTrue () {
        enemy.enemyStats.Invencible = true;
        playingDamagedEffect = true;
        ForbidEnemyMovement ();

        // The animator is paused only when no ConfusedEffect child is present, and resumed under
        // the same condition.
        if (gameObject.GetComponentInChildren<ConfusedEffect>() == null && pauseAnimationsWhenDamaged && enemyAnimator != null) {
            enemyAnimator.enabled = false;
        }
    }

    public void SetPlayingDamagedEffectToFalse () {
        enemy.enemyStats.Invencible = false;
        playingDamagedEffect = false;
        AllowEnemyMovement ();

        if (gameObject.GetComponentInChildren<ConfusedEffect>() == null && pauseAnimationsWhenDamaged && enemyAnimator != null ) {
            enemyAnimator.enabled = true;
        }
    }

    public bool IsEnemyPlayingDamagedEffect () {
        return playingDamagedEffect;
    }

    public void SetEnemyShaderFlashAmount (float newValue) {
        // Uses .material, so every renderer gets its own material instance and the flash affects
        // only this enemy.
        enemy.enemySprite.material.SetFloat("_FlashAmount", newValue);

        foreach (MeshRenderer renderer in aditionalMeshRenderer) {
            renderer.material.SetFloat("_FlashAmount", newValue);
        }

        foreach (SpriteRenderer renderer in aditionalSpriteRenderer) {
            renderer.material.SetFloat("_FlashAmount", newValue);
        }
    }

    void SetEnemyShaderColorToRed () {
        SetEnemyShaderColor (Color.red);
    }

    void SetEnemyShaderColorToWhite () {
        SetEnemyShaderColor (Color.white);
    }

    void SetEnemyShaderToDefault () {
        // Champions return to their tint colour and others to white, with the flash cleared in
        // both cases.
        if (enemy.enemyStats.isChampion) {
            SetEnemyShaderColor(enemy.enemyStats.tint);
        } else {
            SetEnemyShaderColorToWhite ();
        }
        SetEnemyShaderFlashAmount (0);
    }
    public void SetEnemyShaderColor (Color newColor) {

        enemy.enemySprite.material.SetColor("_Color", newColor);

        foreach (MeshRenderer renderer in aditionalMeshRenderer) {
            renderer.material.SetColor("_Color", newColor);
        }

        foreach (SpriteRenderer renderer in aditionalSpriteRenderer) {
            renderer.material.SetColor("_Color", newColor);
        }
    }

    public virtual void SpawnDeathParticles () {
        enemy.PlayDeathSound ();
        // The spawned particle copy is destroyed after 5 seconds.
        if (deathParticles != null && deathParticles.gameObject != null) {
            GameObject go = Instantiate (deathParticles, transform.position, Quaternion.identity).gameObject;
            Destroy (go, 5f);

        }
    }

	public virtual void HealthDecreasedWhenHit (float newValue) {
        if (!IsEnemyPlayingDamagedEffect ()) {
            PlayDamagedEffect ();
        }
	}

	public virtual void HealthNotChangedWhenHit (float newHealth) {
        enemyAnimator.SetTrigger ("NotDamagedWhenHit");
    }

	public void SetInvencible () {
		enemy.enemyStats.Invencible = true;
	}

	public void SetVencible () {
		enemy.enemyStats.Invencible = false;
	}

	public virtual void PlayDeathSound () {}

	public void DoScreenShakeFromEnemyAnimation () {
		CameraManager.Instance.Rumble (Constants.GetFloat ("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat ("enemyDefaultAttackScreenShakeValue"), Random.insideUnitSphere.normalized, Constants.GetInt ("golemKingAttacksShakeVibration"));
	}

    /// <summary>
    /// Slows game speed briefly using the kill-effect time scale and duration constants.
    /// </summary>
    public void DoKillEnemyTimePause () {
        GameManager.Instance.SetGameSpeedForTime (Constants.GetFloat ("enemyKilledEffectTimeScale"), Constants.GetFloat ("killedEnemyEffectDuration"), false);
    }

    /// <summary>
    /// Unsubscribes from room entry when the enemy is removed by means other than death.
    /// </summary>
    public virtual void OnEnemyDestroyed () {
        PlayDeathSound ();
        if (enemy && enemy.enemyRoom) {
            enemy.enemyRoom.OnRoomEnter -= EnemyRoom_OnRoomEnter;
        }
	}

    public virtual void OnPlayerLeaveRoom () {

	}

	protected virtual void OnDeath () {
        const float animationTime = .6f;
        
        // Moves the body to TransparentFX and tweens the flash to full and the colour to grey over
        // 0.6 s on the main and additional renderers.
        if (gameObject) {
            gameObject.layer = LayerMask.NameToLayer ("TransparentFX");
            DOTween.To (() => enemy.enemySprite.material.GetFloat ("_FlashAmount"), value => {
                enemy.enemySprite.material.SetFloat ("_FlashAmount", value);
            }, 1, animationTime);
            enemy.enemySprite.material.DOColor (new Color (.6f, .6f, .6f), animationTime);
            foreach (MeshRenderer renderer in aditionalMeshRenderer) {
                DOTween.To (() => renderer.material.GetFloat ("_FlashAmount"), value => {
                    renderer.material.SetFloat ("_FlashAmount", value);
                }, 1, animationTime);
                renderer.material.DOColor (new Color (.6f, .6f, .6f), animationTime);
            }
            foreach (SpriteRenderer renderer in aditionalSpriteRenderer) {
                DOTween.To (() => renderer.material.GetFloat ("_FlashAmount"), value => {
                    renderer.material.SetFloat ("_FlashAmount", value);
                }, 1, animationTime);
                renderer.material.DOColor (new Color (.6f, .6f, .6f), animationTime);
            }
            // Particles spawn at 0.48 s, before Destroy removes the object at 0.6 s.
            Invoke ("SpawnDeathParticles", animationTime * 0.8f);
            Destroy (gameObject, animationTime);

            if (enemyAnimator) {
                enemyAnimator.speed = 0;
                enemyAnimator.enabled = false;
            }
            // Pushes the corpse directly away from the hero by deadForce; after a hole death this
            // force is 0.
            enemy.GetComponent<Rigidbody2D>().AddForce ((transform.position - heroMerchantTransform.position).normalized * deadForce, ForceMode2D.Impulse);
            // Disabling the component stops Update, so no more targeting or hole checks run during
            // the fade.
            enabled = false;
        }
    }
    #endregion
}
