/*
 * Runs a boss that circles the player on a nav agent and cycles through four attacks: spore rings,
 * lobbed minion spawners, roots erupting near the player, and a jump smash. The attack index is
 * stored in curentMovemment and handed to the animator. OnPositionReached drives wandering: it
 * picks a point 100 units from the player and re-invokes itself every 1–4 seconds.
 * StartAttackingPlayer computes bossRect from the boss room, and the spawn and roots attacks clamp
 * their targets to it, so it must run first. Death cancels pending invokes, destroys tracked
 * minions, slows time and locks the player before items drop.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;

public class CarnivorousMutaeBossBehaviour : BossBehaviour {

	/// <summary>
	/// Driven together by the StartTentacles*, StopTentaclesAttack and ActivateAlltentacles loops.
	/// </summary>
	public List<CarnivorousMutaeBossTentacle> tentacles;

    /// <summary>
    /// Current nav destination; ChooseAndApplyAction compares the boss position against it as a
    /// fallback arrival check.
    /// </summary>
    Vector3 target;
    public SpriteDepthOrderRender baseRenderOrderer;
    /// <summary>
    /// Opened by SetDamage and closed by EndDamage; contact with the player hurts only while this
    /// is true.
    /// </summary>
    bool isDamageEnabled;

    /// <summary>
    /// Each root is told to disappear after a short random delay once the death animation ends.
    /// </summary>
    public List<CarnivorousMutaeBossRoots> chestRoots;

    [Header("Spore attack")]
    public GameObject CarnivorousMutaeSporeProjectile;
    /// <summary>
    /// Base angle in degrees of the current spore volley. StartSporeAttack resets it to 0 and each
    /// volley advances it, so the rings rotate.
    /// </summary>
    float sporeSpreadAngle;
    /// <summary>
    /// Projectiles per volley, spread evenly over 360 degrees.
    /// </summary>
    public int sporeAttackNumberOfRows = 4;
    public float sporeAttackAngleIncreaseByShot = 4;

    [Header("Spawn attack")]
    public float ySpawnpointOffset;
    /// <summary>
    /// Once spawnedEnemies holds this many or more, OnMovemmentEnded skips the spawn attack.
    /// </summary>
    public int maxSpawnedEnemies;
    public ParticleSystem spawnEffect;
    public GameObject CarnivorousMutaeSpawnProjectile;
    /// <summary>
    /// Minions added by OnEnemySpawned and removed by OnEnemyDead; any still listed are destroyed
    /// on boss death.
    /// </summary>
    List<EnemyBehaviour> spawnedEnemies = new List<EnemyBehaviour>();

    [Header("Roots attack")]
    public GameObject CarnivorousMutaeRoots;
    public GameObject CarnivorousMutaeRootHoles;
    public float rootsRadius;
    /// <summary>
    /// Compared against an int loop counter, so a fractional value rounds up: 5.5 gives 6 roots.
    /// </summary>
    public float numberOfRootsPerShot = 5;

    [Header("Jump attack")]
    float jumpMaxDistance = 200f;

    Rect bounds;
    Vector3 jumpDirection;
    /// <summary>
    /// True from DoJumpAttack until OnJumpFinished. While set, the boss cannot be confused and does
    /// not hurt other enemies it touches.
    /// </summary>
    bool isJumping;

    /// <summary>
    /// Arena used for spawn targets and root clamping: 80% of the boss room size, centred on the
    /// room position raised by YOffset.
    /// </summary>
    Rect bossRect;

    /// <summary>
    /// Order matters because curentMovemment is an index into these values and the value count sets
    /// the cycle length.
    /// </summary>
    enum CarnivorousMutaeBossMovemment
    {
        SporeAttack,
        SpawnAttack,
        Roots,
        Smash
    }

    /// <summary>
    /// While true, OnPositionReached stops choosing new destinations but keeps rescheduling itself.
    /// </summary>
    bool isStunned;

    /// <summary>
    /// Applied to the base sprite depth orderer once the wake-up animation finishes.
    /// </summary>
    int layerOffsetAfterWakeUp = -60;
    /// <summary>
    /// Starts at 1 (SpawnAttack). OnEndedBossStartAnimation pushes this value to the animator.
    /// </summary>
    int curentMovemment = 1;

    #region Confuse

    public override void Init()
    {
        base.Init();
        // Reaching a destination immediately picks the next one.
        enemy.navAgent.OnDestinationReached += OnPositionReached;
    }

    public override bool CanGetConfused()
    {
        return !isJumping;
    }

    public override void OnAppliedConfusedEffect()
    {
        isStunned = true;
    }

    public override void OnCancelConfusedEffect()
    {
        isStunned = false;
        enemyAnimator.SetBool("isMoving",true);
    }
    #endregion
    #region states

    public void OnMovemmentEnded()
    {
        // Advances cyclically through the four values: 3 wraps to 0 (SporeAttack).
        curentMovemment = (curentMovemment + 1) % System.Enum.GetValues(typeof(CarnivorousMutaeBossMovemment)).Length;
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);
        // At the minion cap, recursing skips SpawnAttack and lands on Roots. The animator integer
        // is then overwritten with 2, and the recursion stops because Roots is not SpawnAttack.
        if (curentMovemment == (int)CarnivorousMutaeBossMovemment.SpawnAttack && spawnedEnemies.Count >= maxSpawnedEnemies)
        {
            OnMovemmentEnded();
        }
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            if (enemyState == EnemyState.PursuingPlayer)
            {
                // Fallback for the destination event: arriving within one unit beyond the stopping
                // distance counts as arrival.
                if (Vector2.Distance(transform.position, target) <= enemy.navAgent.stoppingDistance+1)
                {
                    OnPositionReached();
                }
            }
        }
    }
    #endregion
    #region wall bouncing

    void OnPositionReached()
    {
        if (!isStunned)
        {
            // Clears any pending call so only one wander timer runs at a time.
            CancelInvoke("OnPositionReached");
            target = GetRandomCircleBorderPoint(100) + heroMerchantTransform.position;
            enemy.navAgent.SetDestination(target);
        }

        // Rescheduled even while stunned, so wandering resumes after the stun. The int overload of
        // Random.Range excludes 5, giving 1–4 seconds.
        Invoke("OnPositionReached", Random.Range(1, 5));
    }
    #endregion
    public void StartEnemyMovemment()
    {
        Debug.Log("START ENEMY MOVEMMENT ");
        enemyAnimator.SetBool("isMoving", true);
        enemyState = EnemyState.PursuingPlayer;
        StartTargetingPlayer();
        OnPositionReached();
    }
    /// <summary>
    /// Cancelling the wander timer first keeps OnPositionReached from setting a new destination
    /// after the agent stops.
    /// </summary>
    public void StopEnemyMovemmen()
    {
        CancelInvoke("OnPositionReached");
        enemyAnimator.SetBool("isMoving", false);
        enemy.navAgent.Stop();
        enemyState = EnemyState.Idle;
    }

    #region Actions

    public override void StartWakeAnimation()
    {
        enemyAnimator.SetTrigger("StartWakeAnimation");
        SetBossHealthBar();
    }

    void StartAttackingPlayer()
    {
        // The room centre, raised by YOffset, is used as the position here; the next line shifts
        // it by half the size to make it the corner. For a 1000×600 room, the rect is 800×480 with
        // its origin moved 400 left and 240 down.
        bossRect = new Rect(new Vector2(DungeonManager.Instance.bossRoom.transform.position.x, DungeonManager.Instance.bossRoom.transform.position.y + DungeonManager.Instance.bossRoom.YOffset), new Vector2(DungeonManager.Instance.bossRoom.size.x, DungeonManager.Instance.bossRoom.size.y) * 0.8f);
        bossRect.position += -bossRect.size * 0.5f;

        enemyState = EnemyState.PursuingPlayer;
        AllowEnemyMovement();
        StartEnemyMovemment();
    }
    /// <summary>
    /// Left empty; this boss moves only through the destinations set in OnPositionReached.
    /// </summary>
    public override void MoveEnemy()
    {
    }

    public override void StopEnemy()
    {
    }

    public override void StartMovingEnemy()
    {
    }

    /// <summary>
    /// Fires a volley every 0.2 seconds until EndSporeAttacK or death cancels it.
    /// </summary>
    public void StartSporeAttack()
    {
        InvokeRepeating("ThrowSpores", 0f, .2f);
        sporeSpreadAngle = 0;
    }
    /// <summary>
    /// Each volley spaces its projectiles evenly from the current base angle. With 4 rows and an
    /// increase of 4, the first volley fires at 0, 90, 180 and 270 degrees and the next at 4, 94,
    /// 184 and 274.
    /// </summary>
    void ThrowSpores()
    {
        Vector2 projectileDirection = Extensions.GetVectorFromAngle(sporeSpreadAngle);
        float startAngle = sporeSpreadAngle;
        float increaseAngle = 360f / sporeAttackNumberOfRows;
        for (int i = 0; i < sporeAttackNumberOfRows; i++)
        {
            // Spores appear 100 units out from the boss centre along their direction.
            GameObject g = Instantiate(CarnivorousMutaeSporeProjectile, transform.position + (Vector3)projectileDirection.normalized * 100, Quaternion.identity);
            CarnivorousMutaeBossSporeProjectile projectile = g.GetComponent<CarnivorousMutaeBossSporeProjectile>();
            projectile.projectileDirection = projectileDirection;
            projectile.projectileOwner = this;
            projectile.StartMove();

            startAngle += increaseAngle;

            projectileDirection = Extensions.GetVectorFromAngle(startAngle);
        }

        // Kept within [0, 360) so the base angle does not grow without limit.
        sporeSpreadAngle = (sporeSpreadAngle + sporeAttackAngleIncreaseByShot) % 360f;
    }

    public void EndSporeAttacK()
    {
        CancelInvoke("ThrowSpores");
    }

    /// <summary>
    /// The projectile lands on a random point inside bossRect and registers the minion it creates
    /// through OnEnemySpawned.
    /// </summary>
    public void DoSpawnAttack()
    {
        GameObject g = Instantiate(CarnivorousMutaeSpawnProjectile, transform.position + Vector3.up * ySpawnpointOffset, Quaternion.identity);
        CarnivorousMutaeBossSpawnProjectile projectile = g.GetComponent<CarnivorousMutaeBossSpawnProjectile>();
        projectile.projectileTargetPosition = new Vector2(Random.Range(bossRect.xMin, bossRect.xMax),Random.Range(bossRect.yMin, bossRect.yMax));
        projectile.projectileOwner = this;
        if(spawnEffect != null)
       {
            spawnEffect.Play();
        }
        projectile.StartMove();

        VibrateOnCarnivorousMutaeAttack();
    }
    /// <summary>
    /// Each root lands at a random point within rootsRadius of the player, clamped to bossRect so
    /// none appear outside the arena.
    /// </summary>
    public void DoRootsAttack()
    {
        RumbleCamera();
        VibrateOnCarnivorousMutaeAttack();
        for (int i = 0; i < numberOfRootsPerShot; i++)
        {
            Vector2 targetPos = HeroMerchant.Instance.transform.position + GetRandomCirclePoint(rootsRadius);
            targetPos.x = Mathf.Clamp(targetPos.x, bossRect.xMin, bossRect.xMax);
            targetPos.y = Mathf.Clamp(targetPos.y, bossRect.yMin, bossRect.yMax);

            GameObject g = Instantiate(CarnivorousMutaeRoots, targetPos, Quaternion.identity);
            CarnivorousMutaeBossRoots roots = g.GetComponent<CarnivorousMutaeBossRoots>();

            EnemyAttackCollisionDetection detector = g.GetComponent<EnemyAttackCollisionDetection>();
            if (detector)
            {
                // Routes collision reports from the root back to this boss object.
                detector.gameObjectToAdvise = gameObject;
            }

            roots.Attack();
        }
    }

    public void SpawnRootHoles()
    {
        Instantiate(CarnivorousMutaeRootHoles, transform.position,Quaternion.identity);
    }

    /// <summary>
    /// Aims at the player, caps the travel at jumpMaxDistance and clamps the landing to the full
    /// room rect, not bossRect. With the player 500 units away, the boss lands 200 units along that
    /// line.
    /// </summary>
    public void DoJumpAttack()
    {
        DungeonBossRoom room = DungeonManager.Instance.bossRoom;

        Vector3 roomPos = room.transform.position;
        Rect bounds = new Rect(roomPos.x - room.size.x / 2, roomPos.y - room.size.y / 2, room.size.x, room.size.y);

        Vector3 jumpDirection = HeroMerchant.Instance.transform.position - transform.position;

        if (jumpDirection.magnitude > jumpMaxDistance)
        {
            jumpDirection = jumpDirection.normalized * jumpMaxDistance;
        }

        Vector3 jumpEndPos = transform.position + jumpDirection;
        jumpEndPos = new Vector3(Mathf.Clamp(jumpEndPos.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(jumpEndPos.y, bounds.y, bounds.y + bounds.height));

        // The arc height is the vertical distance plus 10, so even a level jump rises 10 units.
        // The jump takes 0.6 seconds and calls OnJumpFinished on landing.
        MakeJump(jumpEndPos, Mathf.Abs(jumpEndPos.y - transform.position.y) + 10, 0.6f, OnJumpFinished, Ease.OutCubic);

        isJumping = true;
    }

    void OnJumpFinished()
    {
        isJumping = false;
        RumbleCamera();
        VibrateOnCarnivorousMutaeAttack();
    }

    /// <summary>
    /// Ends the intro by restoring depth and pause, starting the base end-of-intro logic and
    /// wandering, then telling the animator which attack comes first.
    /// </summary>
    public void OnEndedBossStartAnimation()
    {
        baseRenderOrderer.offset = layerOffsetAfterWakeUp;
        GUIManager.Instance.canOpenPause = true;
        base.EndedBossStartAnimation();
        StartAttackingPlayer();
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);
        GUIManager.Instance.AllowPanelChange();
    }

    public void OnEndedBossDieAnimation()
    {
        GUIManager.Instance.canOpenPause = true;
        foreach (CarnivorousMutaeBossRoots tentacle in chestRoots)
        {
            tentacle.DisappearAfterTime();
        }
    }

    public void StartTentaclesAttack()
    {
        foreach (CarnivorousMutaeBossTentacle tentacle in tentacles)
        {
            tentacle.StartTentacleAttack();
        }
    }

    public void StopTentaclesAttack()
    {
        foreach (CarnivorousMutaeBossTentacle tentacle in tentacles)
        {
            tentacle.StopTentacleAttack();
        }
    }

    public void StartTentaclesDeath()
    {
        foreach (CarnivorousMutaeBossTentacle tentacle in tentacles)
        {
            tentacle.StartTentacleDeath();
        }
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
    }

    /// <summary>
    /// Stops every scheduled behaviour (spores, wandering, nav, jump), clears minions, slows time
    /// and locks the player. Before dropping items, it pushes the body out of the room centre.
    /// </summary>
    protected override void OnDeath()
    {
        VibrateOnCarnivorousMutaeDeath();
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"), true);
        MasterAudio.PlaySound("boss_kill_stinger");
        GUIManager.Instance.Flash(Color.white, 0.25f);
        DestroyAllEnemies();
        enemyAnimator.speed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
        GUIManager.Instance.PreventPanelChange();
        enemyAnimator.SetTrigger("Death");
        HeroMerchant.Instance.canUsePendant = false;
        GUIManager.Instance.canOpenPause = false;
        CameraManager.Instance.SetFollowTarget(this.transform);
        canMove = false;
        CancelInvoke("ThrowSpores");
        CancelInvoke("OnPositionReached");
        enemy.navAgent.Stop();
        EndJump();

        HeroStatistics.Instance.RegisterCarnivorousMutaeDeath();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.PreventPanelChange();

        float timeTillFade = 0.25f;
        FadeWhite(0.6f);

        // Runs after half of timeTillFade (0.125 seconds), in scaled time.
        DOVirtual.DelayedCall(timeTillFade * 0.5f, () => {
            Vector3 dungeonPos = DungeonManager.Instance.bossRoom.transform.position + DungeonManager.Instance.bossRoom.YOffset * Vector3.up;
            Vector3 enemyPos = transform.position;

            // Keeps the drop point at least 150 units from the raised room centre. A boss 50 units
            // right of centre is moved to 150 right.
            if (Vector2.Distance(dungeonPos, enemyPos) < 150f)
            {
                transform.position = (enemyPos - dungeonPos).normalized * 150f + dungeonPos;
            }
            enemy.DropItemsOnDeath();
        }).SetUpdate(false);
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);

        Platform.Achievements.UnlockAchievement("DEFEAT_FOREST_BOSS");
        // Adds 1 only when the equipped weapon set's weapon is named "Broom Spear" and the stat
        // currently equals exactly 1.
        if (HeroMerchant.Instance.heroMerchantInventory.GetWeaponSetWeapon(HeroMerchant.Instance.heroMerchantInventory.GetEquippedWeaponSet()).weaponMaster.name == "Broom Spear" &&
            Platform.Achievements.GetStatValue("BOSSES_KILLED_BROOM") == 1)
        {
            Platform.Achievements.AddToStatValue("BOSSES_KILLED_BROOM", 1);
        }
    }
    #endregion

    /// <summary>
    /// The null check covers minions already destroyed; Unity's equality treats destroyed objects
    /// as null.
    /// </summary>
    void DestroyAllEnemies()
    {
        for(int i = 0; i < spawnedEnemies.Count; i++)
        {
            EnemyBehaviour enemy = spawnedEnemies[i];
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
    }
    public void SetDamage()
    {
        isDamageEnabled = true;
    }
    public void EndDamage()
    {
        isDamageEnabled = false;
    }

    public void ActivateAlltentacles()
    {
        foreach (CarnivorousMutaeBossTentacle tentacle in tentacles)
        {
            tentacle.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// If the boss died before the lobbed projectile landed, the new minion is destroyed instead of
    /// tracked.
    /// </summary>
    public void OnEnemySpawned(EnemyBehaviour enemy) {
        if (this.enemy.enemyStats.isAlive)
        {
            spawnedEnemies.Add(enemy);
        }
        else
        {
            Destroy(enemy.gameObject);
        }
    }
    /// <summary>
    /// Removing an enemy that is not in the list does nothing.
    /// </summary>
    public void OnEnemyDead(EnemyBehaviour enemy){
        spawnedEnemies.Remove(enemy);
    }

    /// <summary>
    /// Returns a vector of length radius whose angle comes from an integer 0–359 passed to
    /// Mathf.Cos and Mathf.Sin.
    /// </summary>
    Vector3 GetRandomCircleBorderPoint(float radius)
    {
        Vector3 returnPos = Vector3.zero;

        float angle = Random.Range(0, 360);

        returnPos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0)*radius;

        return returnPos;
    }
    /// <summary>
    /// The length is uniform in [0, radius], not uniform over the area, so points gather toward the
    /// centre.
    /// </summary>
    Vector3 GetRandomCirclePoint(float radius)
    {
        Vector3 returnPos = Vector3.zero;

        float angle = Random.Range(0, 360);

        returnPos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * Random.Range(0.0f, radius);

        return returnPos;
    }
    /// <summary>
    /// The player is hurt only during the damage window while the boss is alive. Other enemies are
    /// hurt unless the boss is jumping. Damage receivers are always hit, using the boss strength.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {

        if (collision.collider.tag == "Player")
        {
            if (isDamageEnabled && enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name,HeroMerchant.DamageType.Normal);
            }
        }
        else if (collision.collider.tag == "HardEnemy" || collision.collider.tag == "SoftEnemy")
        {
            if (!isJumping)
            {
                Enemy enemy = collision.collider.GetComponent<Enemy>();
                // The base qualifier reaches the boss's own enemy component, because a local
                // variable of the same name shadows it.
                enemy.DealDamageToEnemy(base.enemy.enemyStats.strength, null);
            }
        }
        else if (collision.collider.tag == "EnemyDamageReceiver")
        {
            EnemyDamageReceiver receiver = collision.collider.GetComponent<EnemyDamageReceiver>();
            receiver.DealDamageToEnemy(base.enemy.enemyStats.strength);
        }
    }
    
    /// <summary>
    /// Each vibration helper reads its intensity and duration from Constants keys.
    /// </summary>
    public void VibrateOnCarnivorousMutaeAwake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAppearVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAppearVibrationDuration"));
    }

    public void VibrateOnCarnivorousMutaeAwakeHit()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAppearHitVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAppearHitVibrationDuration"));
    }

    public void VibrateOnCarnivorousMutaeDeath()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeDeathVibrationIntensity"), Constants.GetFloat("carnivorousMutaeDeathVibrationDuration"));
    }

    public void VibrateOnCarnivorousMutaeAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAttackVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAttackVibrationDuration"));
    }
}
