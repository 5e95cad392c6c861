/*
 * Slime enemy driven from its own Update. It dashes at the hero inside dashDistance, attacks him
 * at close range while a dash is cooling down, and on a Player hit traps him inside itself. He
 * escapes by rapid left-stick changes or when his health reaches zero. Capture and release are
 * split across public methods. AbsorbPlayer sets the flags and StopPlayerMovementIfColliding
 * freezes the hero and removes the slime's collision. ExpelPlayerFromSlime clears the trap flag
 * and restarts the dash cooldown, and AllowPlayerMovementAndTeleportOutsideOfSlime moves him to a
 * clear spot and restores the slime. A hit freezes the slime for 0.1 s.
 */
using UnityEngine;

public class SlimeBehaviour : EnemyBehaviour {

    /////////////////////////////////////////////////////////////////////
    /*VARIABLES*/
    /////////////////////////////////////////////////////////////////////

    private float timeToMovePlayerToSlimeCenter = 0.01f;
    /// <summary>
    /// Seconds the hero takes to travel to the release point.
    /// </summary>
    private float timeToMovePlayerOutOfSlime = 0.1f;
    /// <summary>
    /// Largest gap allowed between two stick changes for the later one to count toward escape.
    /// </summary>
    private float absorbTimeThreshold = 0.8f; // Seconds
    /// <summary>
    /// The fourth counted stick change expels the hero.
    /// </summary>
    private int buttonCountThreshold = 4;
    private float dashForce = 1500;
    private float dashDistance = 60;
    /// <summary>
    /// Seconds before canDash and movement return after a dash or an expel.
    /// </summary>
    private float dashDisabledTime = 2.5f;

    /// <summary>
    /// While true, Update pins the hero and reads his escape input every frame.
    /// </summary>
    public bool isPlayerAbsorbed = false;
    private Transform willAbsorbedPoint;
    private float lastButtonPress;
    private int buttonCount = 0;

    /// <summary>
    /// False from a dash until EnableDash. While it is false and the hero is within stopping
    /// distance plus 1, the slime attacks instead of moving.
    /// </summary>
    private bool canDash = true; 

    private Rect playerExpelBounds;
    public CommonEnemyCulture slimeCulture;

    /////////////////////////////////////////////////////////////////////
    /*METHODS*/
    /////////////////////////////////////////////////////////////////////
    
    public override void Init () {
        base.Init();
        // Restores the hero's controls when this slime dies, in case it dies while holding him.
        enemy.enemyStats.OnDeath += ReleasePlayerOnDeath;
        willAbsorbedPoint = transform.Find("WillAbsorbedPoint");

        // Bounds are built only for slimes with initAtStart false and a room; others keep an
        // all-zero Rect.
        if (!enemy.initAtStart && enemy.enemyRoom != null) {
            Vector3 roomPos = enemy.enemyRoom.transform.position;
            // Centred on the room: a room at (100, 50) with a 200 by 100 floor gives x from 0 to
            // 200 and y from 0 to 100.
            playerExpelBounds = new Rect(roomPos.x - enemy.enemyRoom.roomFloorWidth / 2.0f, 
                                         roomPos.y - enemy.enemyRoom.roomFloorHeight / 2.0f,
                                         enemy.enemyRoom.roomFloorWidth,
                                         enemy.enemyRoom.roomFloorHeight);
        }
    }

    public override void Update() {
        if (targetPlayer) {
            // The action runs before capture handling on each frame.
            ChooseAndApplyAction();
            if (isPlayerAbsorbed) {
                // Expels a hero at zero health or below. The rest of this block still runs this
                // frame.
                if (HeroMerchant.Instance.heroMerchantStats.currentHealth.Value <= 0) {
                    ExpelPlayerFromSlime();
                }

                HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(willAbsorbedPoint.position.x, willAbsorbedPoint.position.y), 0, true, false);


                // A stick change counts only within absorbTimeThreshold of the previous one. A
                // slower change resets the count but starts a new window from itself.
                if (HeroMerchant.Instance.heroMerchantController.inputDevice.LeftStick.HasChanged && Time.time - lastButtonPress < absorbTimeThreshold) {
                    lastButtonPress = Time.time;
                    buttonCount++;
                    if (buttonCount >= buttonCountThreshold) {
                        ExpelPlayerFromSlime();
                    }
                } else {
                    // Any frame without a stick change also lands here and zeroes the count, so
                    // the four counted changes must come on consecutive frames.
                    buttonCount = 0;
                    if (HeroMerchant.Instance.heroMerchantController.inputDevice.LeftStick.HasChanged) {
                        lastButtonPress = Time.time;
                    }
                }
            }
        }
    }

    public override void ChooseAndApplyAction() {
        // Once a dash has been used, a hero within the nav agent's stopping distance plus 1 is
        // attacked. Otherwise, when movement is allowed, the slime may dash, then moves and turns.
        if (!canDash && Vector2.Distance(transform.position, heroMerchantTransform.position) <= enemy.navAgent.stoppingDistance + 1) {
            AttackPlayer();
        } else if (canMove) {
            // A dash needs all of: the hero within dashDistance, a dash ready, no one held by this
            // slime, the hero not trapped by anything and not intangible.
            if (Vector2.Distance(transform.position, heroMerchantTransform.position) <= dashDistance && canDash && !isPlayerAbsorbed && !HeroMerchant.Instance.heroMerchantController.isTrapped && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode()) {
                EnemyDashTowardsThePlayer(dashForce);
                ForbidEnemyMovement();
                canDash = false;
                // Invoked by method name, so renaming EnableDash breaks the cooldown.
                Invoke("EnableDash", dashDisabledTime);
            }
            MoveEnemy();
            LookToPosition();
        }
    }
    public override void AttackPlayer() {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Attacking");
    }

    private void EnableDash() {
        // Also gives back the movement taken away when the dash started.
        canDash = true;
        AllowEnemyMovement();
    }

    public override void AttackHit(GameObject other) {
        // Only a Player hit on a free, tangible hero captures. Cancelling the dash timer keeps
        // canDash false until ExpelPlayerFromSlime restarts it.
        if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.isTrapped && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode()) {
            AbsorbPlayer();
            CancelInvoke("EnableDash");
            if (!HeroMerchant.Instance.heroMerchantStats.isDead && effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat) {
                MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
            };
        }
    }

    // Used by animator
    public void ResetAttackTrigger() {
        enemyAnimator.ResetTrigger("Attacking");
    }

    // Invoked by animation do not delete it!
    public void AbsorbPlayer() {
        // Only sets flags and the animator bool; the hero is frozen later by
        // StopPlayerMovementIfColliding. The escape window starts now with a zero count.
        isPlayerAbsorbed = true;
        HeroMerchant.Instance.heroMerchantController.isTrapped = true;
        enemyAnimator.SetBool("WillAbsorbed", isPlayerAbsorbed);
        lastButtonPress = Time.time;
        buttonCount = 0;
    }

    // Invoked by animation do not delete it!
    public void ExpelPlayerFromSlime() {
        // Clears the trap flag and restarts the dash cooldown, but does not restore the hero's
        // movement or attack; AllowPlayerMovementAndTeleportOutsideOfSlime does that.
        isPlayerAbsorbed = false;
        HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
        HeroMerchant.Instance.heroMerchantController.isTrapped = false;
        HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
        enemyAnimator.SetBool("WillAbsorbed", isPlayerAbsorbed);
        CancelInvoke("EnableDash");
        Invoke("EnableDash", dashDisabledTime);
    }

    // Invoked by Animator on Collision Enter
    public void StopPlayerMovementIfColliding() {
        // Acts only while a hero is held.
        if (isPlayerAbsorbed) {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.ForbidAttack();
            HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(willAbsorbedPoint.position.x, willAbsorbedPoint.position.y), 0, true, false);
            HeroMerchant.Instance.heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
            // Collision is turned off by moving to the ItemNoCollision layer, and the huge mass
            // keeps the slime from being pushed. Both are undone when the hero is teleported out.
            DisableEnemyCollider();
            SetEnemySpriteOverPlayerSprite();
            enemy.GetComponent<Rigidbody2D>().mass = 9999;
        }
    }

    // Invoked by animation do not delete it!

    public void AllowPlayerMovementAndTeleportOutsideOfSlime() {
        float releaseRadius = 40.0f;
        Vector2 move = GetRandomCircleBorderPoint(releaseRadius);
        // This mask checks LevelBoundary and EnemyProjectile only.
        LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyProjectile"));
        // Tries up to 360 random directions until a 40-unit ray meets no LevelBoundary or
        // EnemyProjectile collider; otherwise releases at the slime's position.
        int attempts = 0;
        while (Physics2D.Raycast(transform.position, move, releaseRadius, mask).collider != null) {
            if (++attempts >= 360) {
                move = Vector2.zero;
                break;
            }
            move = GetRandomCircleBorderPoint(releaseRadius);
        }
        HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)transform.position + move, timeToMovePlayerOutOfSlime, true, false);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.AllowAttack();
        HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)transform.position + move, timeToMovePlayerOutOfSlime, true, false);
        SetEnemySpriteToDefaultSpriteOrder();
        EnableEnemyCollider();
        // Restores the mass from the stats weight, undoing the 9999.
        enemy.GetComponent<Rigidbody2D>().mass = enemy.enemyStats.weight;
    }

    private Vector3 GetRandomCircleBorderPoint (float radius) {
        Vector3 result = Vector3.zero;
        // One of the whole values 0 to 359; Cos and Sin of the same value keep the result's length
        // at radius.
        float randomDegrees = Random.Range(0, 360);
        result = new Vector3(Mathf.Cos(randomDegrees), Mathf.Sin(randomDegrees), 0) * radius;
        return result;
    }

    // Invoked by animation do not delete it!
    public void AllowPlayerMovement() {
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
    }

    /// <summary>
    /// Subscribed to the slime's death in Init. It always re-enables the hero's move input, and
    /// clears the trap state only if he is held.
    /// </summary>
    private void ReleasePlayerOnDeath() {
        AllowPlayerMovement();
        if (isPlayerAbsorbed) {
            isPlayerAbsorbed = false;
            HeroMerchant.Instance.heroMerchantController.isTrapped = false;
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.AllowAttack();
        }
    }

    public void EnableEnemyCollider() {
        // Collision is switched by layer rather than by disabling the collider.
        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
    }

    public void DisableEnemyCollider() {
        gameObject.layer = LayerMask.NameToLayer("ItemNoCollision");
    }

    // Used by attacking animation
    public void DisableEnemyAttackCollider() {
        // Needs a child named AttackCollider with a BoxCollider2D.
        transform.Find("AttackCollider").GetComponent<BoxCollider2D>().enabled = false;
    }

    // Invoked by animation do not delete it!
    public void SetEnemySpriteOverPlayerSprite() {
        gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(HeroMerchant.Instance.GetComponentInChildren<SpriteDepthOrderRender>());
    }

    // Invoked by animation do not delete it!
    public void SetEnemySpriteToDefaultSpriteOrder() {
        gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(null);
    }

    /// <summary>
    /// Lifts any movement lock the slime still had when it was destroyed.
    /// </summary>
    public override void OnEnemyDestroyed() {
        base.OnEnemyDestroyed();
        AllowEnemyMovement();
    }

    public override void EnemyWasHit(float newHealthValue) {
        base.EnemyWasHit(newHealthValue);
        // Unlike the other slime, this one stops and plays the sound on every hit.
        StopEnemyMotion();
        DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_slime_hit");
    }

    public void StopEnemyMotion() {
        // Freezes the slime for 0.1 s and cancels its attack. EnableEnemyMotion restores physics
        // and movement, but the attack collider stays off here.
        gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
        gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        ForbidEnemyMovement();
        enemyAnimator.SetTrigger("CancelAttack");
        DisableEnemyAttackCollider();
        Invoke("EnableEnemyMotion", 0.1f);
    }

    public void EnableEnemyMotion() {
        gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
        AllowEnemyMovement();
    }

    /// <summary>
    /// Kills are counted by culture; any other value counts nothing.
    /// </summary>
    protected override void OnDeath() {
        base.OnDeath();
        switch (slimeCulture) {
            case CommonEnemyCulture.Golem:
                HeroStatistics.Instance.RegisterGolemSlimeDeath();
                break;
            case CommonEnemyCulture.Forest:
                HeroStatistics.Instance.RegisterForestSlimeDeath();
                break;
            case CommonEnemyCulture.Desert:
                HeroStatistics.Instance.RegisterDesertSlimeDeath();
                break;
            case CommonEnemyCulture.Tech:
                HeroStatistics.Instance.RegisterTechSlimeDeath();
                break;
            default:
                break;
        }
    }
}
