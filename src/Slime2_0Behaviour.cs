/*
 * Slime enemy that dashes at the hero when he is near, traps him on contact, and lets him break
 * free by flicking the left stick. ChooseAndApplyAction runs the walk-or-dash branch normally.
 * While enemyState is Attacking, it instead pins the hero to the WillAbsorbedPoint child, turns
 * his facing to follow the stick and counts stick sign flips. A Player hit in AttackHit leads to
 * TryAbsorbPlayer, which sets the trap flags and freezes the hero. Four flips or the hero's death
 * only fire the Release animator trigger; ReleasePlayer does the actual freeing and throws him to
 * a random clear spot. Death or disabling restores his controls without animation.
 */
using UnityEngine;

public class Slime2_0Behaviour : EnemyBehaviour {
	/////////////////////////////////////////////////////////////////////
	/*VARIABLES*/
	/////////////////////////////////////////////////////////////////////

    public CommonEnemyCulture slimeCulture;

    /// <summary>
    /// Child transform found by name in Init. Every action tick in the Attacking state moves the
    /// trapped hero onto it.
    /// </summary>
    private Transform willAbsorbedPoint;

    /// <summary>
    /// True from a successful TryAbsorbPlayer until ReleasePlayer or ReleaseWithoutAnimation clears
    /// it. Both release paths check it, so each acts at most once per capture.
    /// </summary>
    private bool hasHeroMerchantTrapped;
    /// <summary>
    /// Blocks new dashes until EnableDash clears it, dashDisabledTime seconds after a dash or a
    /// release. It is also set on capture.
    /// </summary>
    private bool isDashing;

    /// <summary>
    /// A dash starts only when the hero is closer than this many world units.
    /// </summary>
    private float dashRadius = 100;
    private float dashForce = 1500;
    private float dashDisabledTime = 1.5f;

    private float absorbTimeThreshold = 0.8f;
    /// <summary>
    /// Number of stick sign flips that frees the hero: the fourth flip fires the release.
    /// </summary>
    private int buttonCountThreshold = 4;

    private float lastButtonPress;

    /// <summary>
    /// Set when the release trigger fires and cleared on the next capture. While it is set, further
    /// flips are not counted during the release animation.
    /// </summary>
    private bool isReleasing;
    private int buttonCount;
    private Rigidbody2D body;
    /// <summary>
    /// Real time of the last release. TryAbsorbPlayer refuses a new capture until
    /// timeBetweenAbsortions seconds have passed. Because it starts at 0, a capture in the first
    /// 2.3 s after startup is also refused.
    /// </summary>
    private float timeLastExpell;
    private float timeBetweenAbsortions = 2.3f;
	/////////////////////////////////////////////////////////////////////
	/*METHODS*/
	/////////////////////////////////////////////////////////////////////
	public override void Init () {
        willAbsorbedPoint = transform.Find("WillAbsorbedPoint");
        // A dying hero fires the release trigger through this static event;
        // ReleaseWithoutAnimation removes the subscription.
        HeroMerchant.OnDie += ReleasePlayerInmediatelly;
        body = GetComponent<Rigidbody2D>();
        base.Init();
    }
    /// <summary>
    /// Restores the hero's controls if this slime is switched off during a capture, so he is not
    /// left frozen.
    /// </summary>
    private void OnDisable() {
        ReleaseWithoutAnimation();
    }
    /// <summary>
    /// Releases first, then runs the base death handling, then counts the kill by culture; any
    /// other culture counts nothing.
    /// </summary>
    protected override void OnDeath() {
        ReleaseWithoutAnimation();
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

    private void ReleaseWithoutAnimation() {
        // Reads the flag before clearing it, so a later call (for example OnDisable after OnDeath)
        // finds it false and restores nothing.
        bool wasHoldingHero = hasHeroMerchantTrapped;
        hasHeroMerchantTrapped = false;
        HeroMerchant heroMerchant = HeroMerchant.Instance as HeroMerchant;
        // Only a slime holding the hero, in the room the hero is in, may restore his controls, so
        // another slime cannot free a hero trapped by another.
        if (wasHoldingHero && heroMerchant && DungeonManager.Instance.currentDungeonRoom == enemy.enemyRoom) {
            heroMerchant.heroMerchantController.AllowMovement();
            heroMerchant.heroMerchantController.AllowAttack();
            heroMerchant.heroMerchantController.isTrapped = false;
            HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
        }
        // Unsubscribes whether or not the hero was held.
        HeroMerchant.OnDie -= ReleasePlayerInmediatelly;
    }

    public override void ChooseAndApplyAction () {
        if (enemyState != EnemyState.Attacking) {
            // A dash starts only when none is pending and the hero is within dashRadius; otherwise
            // the slime walks.
            if (!isDashing && Vector3.Distance(transform.position, heroMerchantTransform.position) < dashRadius) {
                isDashing = true;
                EnemyDashTowardsThePlayer(dashForce);
                // Invoked by method name, so renaming EnableDash silently stops dashes from
                // re-enabling.
                Invoke("EnableDash", dashDisabledTime);
            } else {
                MoveEnemy();
            }
        }
        else {
            // Zero travel time snaps the hero onto the point on each tick.
            HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(willAbsorbedPoint.position.x, willAbsorbedPoint.position.y), 0, false, false);
            HeroMerchantActions input = HeroMerchant.Instance.heroMerchantController.inputDevice;
            HeroMerchantController.Direction dir = HeroMerchantController.Direction.Right;
            // Facing follows the stronger stick axis. For (0.6, -0.8), |y| is larger and y is
            // negative, so Front. A centred stick normalises to (0, 0), fails both comparisons and
            // gives Left.
            Vector2 joystick = input.LeftStick.Value.normalized;
            float absX = Mathf.Abs(joystick.x);
            float absY = Mathf.Abs(joystick.y);
            if (absX < absY) {
                if (joystick.y > 0) {
                    dir = HeroMerchantController.Direction.Back;
                } else {
                    dir = HeroMerchantController.Direction.Front;
                }
            } else {
                if (joystick.x > 0) {
                    dir = HeroMerchantController.Direction.Right;
                } else {
                    dir = HeroMerchantController.Direction.Left;
                }
            }
            HeroMerchant.Instance.heroMerchantController.SetDirection(dir);
            if (!isReleasing) {
                // Counts a flip when either axis changes sign from the last frame. Mathf.Sign
                // returns 1 for 0, so going from positive to rest does not count, but going from
                // negative to rest does.
                if (Mathf.Sign(input.LeftStick.Value.x) != Mathf.Sign(input.LeftStick.LastValue.x) || Mathf.Sign(input.LeftStick.Value.y) != Mathf.Sign(input.LeftStick.LastValue.y)) {
                    buttonCount++;
                    // On reaching the threshold it fires the release and resets the count;
                    // isReleasing then stops any more counting.
                    if (buttonCount >= buttonCountThreshold) {
                        ReleasePlayerInmediatelly();
                        buttonCount = 0;
                    }
                }
            }
        }
    }

    private void EnableDash() {
        // Cancels any other pending EnableDash, so one timer clears the flag and later ones do not
        // fire again.
        CancelInvoke("EnableDash");
        isDashing = false;
    }

    public override void AttackHit (GameObject other) {
        // A Holes-tagged hit stops the body dead; a Player hit attempts a capture.
        if (other.tag == "Holes") {
            enemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        } else if (other.tag == "Player") {
            TryAbsorbPlayer();
        }
    }

    public override void EnemyWasHit (float newHealthValue) {
        base.EnemyWasHit(newHealthValue);
        // The sound plays only when the new value is below the current health stat as read after
        // base.EnemyWasHit runs.
        if (newHealthValue < enemy.enemyStats.CurrentHealth) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_slime_hit");
        }
    }

    private void TryAbsorbPlayer() {
        HeroMerchant merchant = HeroMerchant.Instance as HeroMerchant;
        // A capture needs all four: more than 2.3 s of real time since the last release, this
        // slime alive, the hero not already trapped by anything, and his equipped ability not in
        // use.
        if (Time.realtimeSinceStartup - timeLastExpell > timeBetweenAbsortions && enemy.enemyStats.isAlive && !merchant.heroMerchantController.isTrapped && !merchant.heroMerchantController.currentEquipedAbility.isInUse) {
            isDashing = true;
            merchant.heroMerchantController.isTrapped = true;
            enemyAnimator.SetTrigger("Absorb");
            hasHeroMerchantTrapped = true;
            enemyState = EnemyState.Attacking;
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.ForbidAttack();
            HeroMerchant.Instance.heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
            HeroMerchant.Instance.heroMerchantController.ResetCurrentWeaponAnimator();
            HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
            HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
            // Moves the slime to the TransparentFX layer and draws its sprite over the hero's;
            // ReleasePlayer switches the layer back to GroundEnemy and clears SetOver.
            gameObject.layer = LayerMask.NameToLayer("TransparentFX");
            SpriteDepthOrderRender render = gameObject.GetComponentInChildren<SpriteDepthOrderRender>();
            render.SetOver(HeroMerchant.Instance.GetComponentInChildren<SpriteDepthOrderRender>());
            render.overOffset = 5;
            // Stops the slime's own motion and starts the escape count from zero.
            body.velocity = Vector2.zero;
            buttonCount = 0;
            isReleasing = false;
        }
    }

    /// <summary>
    /// Does not free the hero. It only sets isReleasing and fires the Release trigger, leaving
    /// hasHeroMerchantTrapped set for ReleasePlayer to clear.
    /// </summary>
    private void ReleasePlayerInmediatelly() {
        if (hasHeroMerchantTrapped) {
            isReleasing = true;
            enemyAnimator.SetTrigger("Release");
        }
    }

    public void ReleasePlayer() {
        if (hasHeroMerchantTrapped) {
            HeroMerchant merchant = HeroMerchant.Instance as HeroMerchant;
            hasHeroMerchantTrapped = false;
            // Control returns to pursuit; the hero's movement and attack are restored before he is
            // moved.
            enemyState = EnemyState.PursuingPlayer;
            merchant.heroMerchantController.AllowMovement();
            merchant.heroMerchantController.AllowAttack();
            HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
            merchant.heroMerchantController.isTrapped = false;
            gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(null);
            gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
            float heroTimeToMove = 0.1f;
            float releaseRadius = 40.0f;
            // Makes one try plus up to 100 retries at random points 40 units away, stopping at the
            // first whose ray hits no boundary or risen obstacle. After 100 retries the hero is
            // set down at the slime's own position.
            Vector2 move = GetRandomCircleBorderPoint(releaseRadius);
            LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle"));
            int iter = 0;
            while (Physics2D.Raycast(transform.position, move, releaseRadius, mask).collider != null && iter < 100) {
                move = GetRandomCircleBorderPoint(releaseRadius);
                iter++;
            }
            if (iter >= 100) {
                move = Vector2.zero;
            }
            // The hero travels to the chosen point in 0.1 s.
            HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)transform.position + move, heroTimeToMove, true, false);
            // The on-attack effect is applied only if the hero is alive, effectOnAttack is set and
            // his health stat's variableStat is set.
            if (!HeroMerchant.Instance.heroMerchantStats.isDead && effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat) {
                MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
            }
            // Stamps the time used by the capture cooldown. It then cancels any older timer and
            // blocks dashing for a full dashDisabledTime.
            timeLastExpell = Time.realtimeSinceStartup;
            isDashing = true;
            CancelInvoke("EnableDash");
            Invoke("EnableDash", dashDisabledTime);
        }
    }

    private Vector3 GetRandomCircleBorderPoint(float radius) {
        Vector3 result = Vector3.zero;
        // The integer overload of Random.Range excludes the upper bound, so this is one of 0 to
        // 359. The same value feeds Cos and Sin, so the result always has length radius.
        float randomDegrees = Random.Range(0, 360);
        result = new Vector3(Mathf.Cos(randomDegrees), Mathf.Sin(randomDegrees), 0) * radius;
        return result;
    }
}
