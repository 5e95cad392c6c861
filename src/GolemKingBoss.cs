/*
 * Runs the golem king boss fight: it tracks the hero sideways, cycles through three attacks and
 * handles the death sequence. The Animator and this code talk through parameters: OnMovemmentEnded
 * advances the `curentMovemment` integer, and each attack reports completion through a Finished…
 * bool or trigger. Start builds a pool of hidden rocks, and SpawnRocks lays them out in a fan of
 * lines for the avalanche attack. The sticky arm is driven by DOTween in this order:
 * StartChasingPlayer and the repeated AimStickyArmAtWill, then StopChasingPlayer,
 * ShootStickyArmInTheCurrentDirection, DoSwipeAttack and RecoverStickyArm, all sharing
 * `targetRotation`. The rocket punch re-fires from OnRecoverRocketPunch until `rocketPunches`
 * shots have been made.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;

public class GolemKingBoss : BossBehaviour
{
    public float delayToTown = 1f;

    /// <summary>
    /// Values are cast to int and stored in `curentMovemment`, so declaration order (0 Punch, 1
    /// Rocks, 2 SlimeAttack) is the order in which the Animator sees the attacks.
    /// </summary>
    private enum GolemBossMovemment
    {
        Punch,
        Rocks,
        SlimeAttack
    }

    //Animators
    public Animator booksAnimator;

    //Eye and ball
    public GameObject eyeball;

    //Rocks
    public ParticleSystem rocksParticles;
    /// <summary>
    /// Prefabs are picked at random per pool slot in Start; each prefab needs a
    /// GolemKingRockBehaviour in its children, two levels below a root transform.
    /// </summary>
    public List<GameObject> attackRockPrefabs;
    [HideInInspector]
    public List<GolemKingRockBehaviour> golemKingRocks;
    public List<RockMovement> rockMovemments;
    [Header("Rocks attack")]
    public float noRockProb = 0.05f;
    public float randomSlimeProb = 0.05f;
    /// <summary>
    /// Fixed distance limit used by IsPlayerInRange.
    /// </summary>
    private float pursuingDistance = 200f;

    //Sticky arm
    [Header("Sticky arm")]
    public CurvedMesh curveedMesh;
    public Transform beginStickyArm;
    public Transform endStickyArm;
    public Transform middleStickyArm;
    public GameObject stickyArmReference;
    public float stickyArmRepunchProb;

    //Rocket punch
    [Header("Rock punch")]
    public GameObject rockPunchReference;

    //Force push
    [Header("Force push")]
    public GolemKingForcePushAttack pushAttack;
    public float pushRadius;
    public LayerMask pushMask;
    public float pushForce;

    //Slime trap
    [Header("Slime Trap")]
    public GolemKingSlimeTrap slimeTrapPrefab;
    public Transform slimeSpawnPoint;

    //Boss container data
    public float pushProb = 0.2f;
    /// <summary>
    /// Starts at Rocks (1), so the first attack the Animator sees is the rock avalanche.
    /// </summary>
    private int curentMovemment = (int)GolemBossMovemment.Rocks;
    /// <summary>
    /// Index into `rockMovemments` for the next avalanche pattern; it is 0 while Start sizes the
    /// pool, then re-rolled after each SpawnRocks.
    /// </summary>
    private int currentRockMovemment;
    public float enemyInRockProb;
    private float percentPrevious = 0.4f;
    public float rocksSpawnDelay = 0.5f;
    public float slimeArmProb;
    private float positionToWill;
    private Vector3 targetRotation;

    public float rocksDelay;
    public float startAnimationAngle = 235;
    public int rocketPunches = 5;

    /// <summary>
    /// Number of punches fired in the current rocket punch attack, compared against `rocketPunches`
    /// in OnRecoverRocketPunch.
    /// </summary>
    private int rocketPunchCount;
    private GolemKingPunchBehaviour rocketPunch;

    /// <summary>
    /// Builds the rock pool from pattern 0's lines × rocks-per-line, so every other pattern
    /// SpawnRocks picks must index within that count.
    /// </summary>
    private void Start()
    {
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);

        // Pool index is line × rocksPerLine + rock; SpawnRocks uses the same layout with line in
        // `j` and rock in `i`.
        for ( int i = 0 ; i < rockMovemments[currentRockMovemment].numOfLineRocks ; i++ )
        {
            for( int j = 0 ; j < rockMovemments[currentRockMovemment].numOfRocksPerLine ; j++ )
            {
                Vector3 instancePosition = Vector3.zero;

                int rockIndex = i * rockMovemments[currentRockMovemment].numOfRocksPerLine + j;

                golemKingRocks.Add(Instantiate(attackRockPrefabs.GetRandom(),instancePosition, Quaternion.identity).GetComponentInChildren<GolemKingRockBehaviour>());
                golemKingRocks[rockIndex].Hide();
                golemKingRocks[rockIndex].Disable();
                // Moves each rock's holder (its grandparent transform) out to the boss's parent,
                // so the idle pool is not parented under the boss; SpawnRocks reparents placed
                // rocks under the boss.
                golemKingRocks[rockIndex].transform.parent.parent = transform.parent;
            }
        }

        // Chosen only after the pool loop, because the loop above must read pattern 0.
        currentRockMovemment = UnityEngine.Random.Range(0, rockMovemments.Count);
    }

    /// <summary>
    /// Steps through the attack cycle, wrapping with the enum's length: Rocks (1) → SlimeAttack (2)
    /// → Punch (0) → Rocks. Each step also fires the force push, which Push skips once the boss is
    /// dead.
    /// </summary>
    public void OnMovemmentEnded()
    {
        curentMovemment = (curentMovemment + 1) % Enum.GetValues(typeof(GolemBossMovemment)).Length;
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);

        Push();
    }

    /// <summary>
    /// Called repeatedly by the base behaviour; it refreshes the Animator's range flag on every
    /// call and only moves while in the pursuing state.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        enemyAnimator.SetBool("PlayerInRange", IsPlayerInRange());
        if (enemyState == EnemyState.PursuingPlayer)
        {
            MoveEnemy();
        }
    }

    public bool IsPlayerInRange()
    {
        if ((gameObject.transform.position.x - 50 < HeroMerchant.Instance.transform.position.x || gameObject.transform.position.x + 50 > HeroMerchant.Instance.transform.position.x)
            && Vector2.Distance(gameObject.transform.position, HeroMerchant.Instance.transform.position) < pursuingDistance)
        {
            return true;
        }
        return false;
    }

    public override void StartWakeAnimation()
    {
        enemyAnimator.SetTrigger("StartWakeAnimation");
        SetBossHealthBar();
    }

    public override void EndedBossStartAnimation()
    {
        GUIManager.Instance.canOpenPause = true;
        GUIManager.Instance.AllowPanelChange();

        base.EndedBossStartAnimation();

        CameraManager.Instance.SetSecondaryFollowTarget(transform, 1f, 400f);
    }

    public override void StartMovingEnemy()
    {
        enemyState = EnemyState.PursuingPlayer;
    }
    
    public void StopMovingEnemy()
    {
        enemyState = EnemyState.Idle;
    }

    public void StartEnemyAttack()
    {
        enemyState = EnemyState.Attacking;
    }

    public void StopEnemyAttack()
    {
        enemyState = EnemyState.Idle;
    }

    /// <summary>
    /// Keeps the boss's own y in the destination, so the nav agent only follows the hero
    /// horizontally.
    /// </summary>
    public override void MoveEnemy()
    {
        if (canMove)
            enemy.navAgent.SetDestination(new Vector2(heroMerchantTransform.position.x, transform.position.y));
    }

    /// <summary>
    /// Fires one last force push and drops loot after the base death animation handling.
    /// </summary>
    public override void EndedBossDieAnimation()
    {
        GUIManager.Instance.canOpenPause = true;

        base.EndedBossDieAnimation();
        pushAttack.Push();
        enemy.DropItemsOnDeath();
    }

    /// <summary>
    /// Freezes the body, locks hero input, the pause menu and panel changes, and points the camera
    /// at the boss, so the death animation plays without interference.
    /// </summary>
    protected override void OnDeath()
    {
        VibrateOnGolemBossDeath();
       
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"));
        MasterAudio.PlaySound("boss_kill_stinger");
        GUIManager.Instance.Flash(Color.white, 0.25f);

        enemyAnimator.speed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
        enemyAnimator.SetTrigger("Death");
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        GUIManager.Instance.PreventPanelChange();

        HeroMerchant.Instance.canUsePendant = false;

        GUIManager.Instance.canOpenPause = false;
        CameraManager.Instance.SetFollowTarget(transform);
        HeroStatistics.Instance.RegisterGolemKingDeath();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.PreventPanelChange();

        // Each pooled rock gets the boss-death destruction, and DestroyRocksInRoom runs a second
        // pass after one second on rocks still flagged active.
        foreach (GolemKingRockBehaviour golemKingRock in golemKingRocks)
        {
            golemKingRock.DestroyRockOnBossDead();
        }
        Invoke("DestroyRocksInRoom",1f);

        Platform.Achievements.UnlockAchievement("DEFEAT_GOLEM_BOSS");

        // The broom stat is only raised from 0 to 1 here, so this path never takes it past 1.
        if (HeroMerchant.Instance.heroMerchantInventory.GetWeaponSetWeapon(HeroMerchant.Instance.heroMerchantInventory.GetEquippedWeaponSet()).weaponMaster.name == "Broom Spear")
        {
            if (Platform.Achievements.GetStatValue("BOSSES_KILLED_BROOM") == 0)
            {
                Platform.Achievements.AddToStatValue("BOSSES_KILLED_BROOM", 1);
            }
        }

        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
    }

    public void DoRocksAttack()
    {
        SpawnRocks();
        StopEnemyAttack();
    }

    public void SetFinishedRocksAttackToTrue()
    {
        enemyAnimator.SetBool("FinishedRocksAttack", true);
    }

    public void SetFinishedRocksAttackToFalse()
    {
        enemyAnimator.SetBool("FinishedRocksAttack", false);
    }

    public void SetFinishedAllAttacks()
    {
        enemyAnimator.SetBool("FinishedRocksAttack", false);
        enemyAnimator.SetBool("FinishedStickyArmAttack", false);
        enemyAnimator.SetBool("FinishedRocketPunchAttack", false);
    }

    /// <summary>
    /// Places the avalanche for pattern `currentRockMovemment`. It builds one direction vector per
    /// line across `spreadRadius` degrees, then walks outward in `numOfRocksPerLine` steps, placing
    /// a pooled rock or a slime trap on each line. Inner steps are thinned so rocks keep a minimum
    /// arc spacing.
    /// </summary>
    private void SpawnRocks()
    {
        Vector3 position = gameObject.transform.position;
        List<Vector3> rocksDirections = new List<Vector3>();

        // Degrees between adjacent lines, so the first and last lines sit exactly at the spread
        // edges; this needs at least two lines. Example: spread 90 with 4 lines gives 30° per
        // line.
        float rotationPerLine = rockMovemments[currentRockMovemment].spreadRadius / (rockMovemments[currentRockMovemment].numOfLineRocks - 1);
        float rotationPerLineInRad = Mathf.Deg2Rad * rotationPerLine;         

        Vector2 direction;
        // Aimed patterns fan around the direction to the hero; otherwise the fan points straight
        // down.
        if (rockMovemments[currentRockMovemment].aimAtWill)
        {
            Vector3 betweenPosition = HeroMerchant.Instance.transform.position - transform.position;
            direction = betweenPosition.normalized;
        }
        else
        {
            direction = Vector2.down;
        }
        
        // The vector below rotates the centre direction clockwise by half the spread, to the first
        // line's edge. The loop then rotates it counter-clockwise by `rotationPerLine` per line.
        // With spread 90 and 4 lines, the lines lie at −45°, −15°, 15° and 45° from the centre.
        float halfSpreadRadiusInRad = Mathf.Deg2Rad * rockMovemments[currentRockMovemment].spreadRadius / 2f;

        //Rock positions
        Vector2 auxiliarDirection = new Vector2(Mathf.Cos(halfSpreadRadiusInRad) * direction.x + Mathf.Sin(halfSpreadRadiusInRad) * direction.y,
                                                     -Mathf.Sin(halfSpreadRadiusInRad) * direction.x + Mathf.Cos(halfSpreadRadiusInRad) * direction.y);

        direction = auxiliarDirection.normalized;

        for(int i = 0 ; i < rockMovemments[currentRockMovemment].numOfLineRocks ; i++)
        {
            // Each stored vector runs from the boss to the far end of its line, `radius` long.
            rocksDirections.Add(direction.normalized * rockMovemments[currentRockMovemment].radius);

            direction = new Vector2(Mathf.Cos(rotationPerLineInRad) * direction.x - Mathf.Sin(rotationPerLineInRad) * direction.y,
                      Mathf.Sin(rotationPerLineInRad) * direction.x + Mathf.Cos(rotationPerLineInRad) * direction.y);
        }



        // Enemy slot in rock
        bool slotUsed = UnityEngine.Random.Range(0f, 1f) < enemyInRockProb;

        // −1 means no rock hides an enemy. Otherwise the slot is an int from 0 up to rocksPerLine
        // + lines × rocksPerLine (exclusive), and it only takes effect if it equals a
        // `rocksCounter` that actually gets a rock.
        int enemySlot = !slotUsed ? -1 : UnityEngine.Random.Range(0, rockMovemments[currentRockMovemment].numOfRocksPerLine + (rockMovemments[currentRockMovemment].numOfLineRocks * rockMovemments[currentRockMovemment].numOfRocksPerLine));

        // Rock distance
        float minSeparation = 15;
        // Shrinks the required separation by 5% per step outward, starting from 15.
        float rockSpawnProb = 0.95f;
        float startDistance = 8f;

        // Per step, the number of lines skipped between placements, and a running counter that
        // decides which lines get a rock.
        int[] rocksSpawnUpperLimit = new int[rockMovemments[currentRockMovemment].numOfRocksPerLine];
        int[] rocksCountPerColumn = new int[rockMovemments[currentRockMovemment].numOfRocksPerLine];

        for (int i = 0 ; i < rockMovemments[currentRockMovemment].numOfRocksPerLine ; i++)
        {
            minSeparation *= rockSpawnProb;

            // Distance of step `i` from the boss, and the arc between adjacent lines at that
            // distance. Example: radius 200 with 10 steps puts step 1 at 20; at 30° per line the
            // arc there is π·30·20/180 ≈ 10.47.
            float distance = rockMovemments[currentRockMovemment].radius / rockMovemments[currentRockMovemment].numOfRocksPerLine * i;
            float arcLength = Mathf.PI * rotationPerLine * distance / 180;

            // Continuing the example, step 1's separation is 15·0.95² ≈ 13.54, and round(13.54 /
            // 10.47) = 1, so only every second line gets a rock. Far steps round to 0, so every
            // line gets one. Step 0 has a zero arc, but the placement loop starts at 1 and never
            // reads it.
            rocksSpawnUpperLimit[i] = (int)Mathf.Round(minSeparation/arcLength);
            rocksCountPerColumn[i] = 0;
        }

        float invokeDelay = 0.1f;
        float lastPlayTime = 0;

        // Step 0 (the boss's own position) is skipped, and each later step is timed `i ×
        // rocksSpawnDelay` after the attack starts.
        for (int i = 1; i < rockMovemments[currentRockMovemment].numOfRocksPerLine ; i++)
        {
            // Schedules the avalanche sound only when at least 0.1 s has passed since the last
            // scheduled play. Example: with a 0.05 s step and no extra delay, steps 1 and 2 (0.05,
            // 0.1) stay silent, step 3 plays at 0.15 and step 5 at 0.25.
            if ((i * rocksSpawnDelay + rocksDelay - lastPlayTime) > invokeDelay)
            {
                lastPlayTime = (i* rocksSpawnDelay + rocksDelay);
                MasterAudio.PlaySound("golem_dungeon_king_golem_avalanch_rock", 1f, null, lastPlayTime);
            }
            
            for (int j = 0 ; j < rockMovemments[currentRockMovemment].numOfLineRocks ; j++)
            {
                // Inner steps below `rowsToIgnore` are left empty on every line; `continue` also
                // skips the counter increment.
                if (i < rockMovemments[currentRockMovemment].rowsToIgnore)
                {
                    continue;
                }

                if (rocksCountPerColumn[i] > rocksSpawnUpperLimit[i])
                {
                    rocksCountPerColumn[i] = 0;
                }

                if (rocksCountPerColumn[i] == 0)
                {
                    // Places the rock at fraction i/rocksPerLine along line `j`. Random patterns
                    // instead pick any line and any fraction.
                    Vector3 rockPosition = Vector3.Lerp(position, rocksDirections[j] + position, 1f/rockMovemments[currentRockMovemment].numOfRocksPerLine * i);

                    if (rockMovemments[currentRockMovemment].random)
                    {
                        rockPosition = Vector3.Lerp(position, rocksDirections.GetRandom() + position, UnityEngine.Random.Range(0f, 1f));
                    }

                    // Jitter of up to 8 units on each axis, so rocks don't sit exactly on the
                    // lines.
                    rockPosition += new Vector3(UnityEngine.Random.Range(-startDistance,startDistance),UnityEngine.Random.Range(-startDistance,startDistance),0);

                    // Same index layout as Start's pool (line × rocksPerLine + step), so each
                    // line/step pair maps to its own pooled rock.
                    int rocksCounter = j*rockMovemments[currentRockMovemment].numOfRocksPerLine + i;

                    // Positions within 80 units of the boss never get a rock; they, and slots
                    // losing the `noRockProb` roll, get a slime trap instead.
                    if (UnityEngine.Random.Range(0f, 1f) > noRockProb && Vector3.Distance(rockPosition, gameObject.transform.position) > 80f)
                    {
                        GolemKingRockBehaviour golemRock = golemKingRocks[rocksCounter];
                        golemRock.GolemKing = enemy;
                        golemRock.PlayRockAnimationAfterTime(i * rocksSpawnDelay);
                        if (enemySlot == rocksCounter)
                        {
                            golemRock.EnableEnemy();
                        }
                        golemRock.Show();
                        golemRock.transform.parent.position = rockPosition;
                        // Parented under the boss while in use; Start had moved the idle pool
                        // elsewhere.
                        golemRock.transform.parent.parent = transform;
                    }
                    else
                    {
                        // The spawn position passed here is replaced by `slimeSpawnPoint` just
                        // below, so the trap starts at the boss and plays its fall animation from
                        // there.
                        GameObject slimeTrapInstance = Instantiate(slimeTrapPrefab.gameObject,rockPosition,Quaternion.identity);
                        slimeTrapInstance.transform.SetParent(DungeonManager.Instance.bossRoom.transform);
                        slimeTrapInstance.transform.position = slimeSpawnPoint.position;
                        slimeTrapInstance.GetComponent<GolemKingSlimeTrap>().PlayFallAnimation();
                    }

                    // Independent extra roll on every placed slot, so a slot can yield both a rock
                    // and a delayed slime trap.
                    if (UnityEngine.Random.Range(0f, 1f) < randomSlimeProb)
                    {
                        rockPosition = Vector3.Lerp(position, rocksDirections.GetRandom() + position, UnityEngine.Random.Range(0f, 1f));
                        GameObject slimeTrapInstance = Instantiate(slimeTrapPrefab.gameObject,rockPosition,Quaternion.identity);
                        slimeTrapInstance.transform.SetParent(DungeonManager.Instance.bossRoom.transform);
                        slimeTrapInstance.transform.position = slimeSpawnPoint.position;
                        slimeTrapInstance.GetComponent<GolemKingSlimeTrap>().PlayFallAnimationAfterTime();
                    }
                }

                rocksCountPerColumn[i]++;
            }
        }

        // Picks the next pattern now and marks rocks as present, so the Animator can react until
        // DestroyRocksInRoom clears the flag.
        currentRockMovemment = UnityEngine.Random.Range(0, rockMovemments.Count);
        enemyAnimator.SetBool("RocksInRoom",true);
    }

    /// <summary>
    /// Only rocks flagged active are destroyed, each after a random 0.5–1 s delay, so they don't
    /// all break at once.
    /// </summary>
    public void DestroyRocksInRoom()
    {
        foreach (GolemKingRockBehaviour golemKingRock in golemKingRocks)
        {
            if (golemKingRock.isActive)
            {
                golemKingRock.DestroyRock(UnityEngine.Random.Range(0.5f,1f));
            }
        }
        enemyAnimator.SetBool("RocksInRoom",false);
    }

    public void DoRocksScreenShake()
    {
        rocksParticles.Play();
        CameraManager.Instance.Rumble(Constants.GetFloat("golemKingRockShakeTime"),
                                      Constants.GetFloat("golemKingRockShakeForce"),
                                      UnityEngine.Random.insideUnitSphere.normalized,
                                      Constants.GetInt("golemKingAttacksShakeVibration"));
    }

    /// <summary>
    /// Ten independent rolls against `slimeArmProb`, so between 0 and 10 traps are thrown; with 0.3
    /// the average is 3.
    /// </summary>
    public void SlimeAttack()
    {
        for ( int i = 0; i < 10; i++)
        {
            if (UnityEngine.Random.Range(0f,1f) < slimeArmProb)
            {
                GolemKingSlimeTrap slimeTrapInstance = Instantiate(slimeTrapPrefab.gameObject, slimeSpawnPoint.position, Quaternion.identity).GetComponent<GolemKingSlimeTrap>();
                slimeTrapInstance.transform.SetParent(DungeonManager.Instance.bossRoom.transform);
                slimeTrapInstance.transform.position = slimeSpawnPoint.position;
                slimeTrapInstance.PlayThrowAnimation();
            }
        }
    }

    /// <summary>
    /// Resets the arm to its folded pose at `startAnimationAngle`, then re-aims it every 0.1 s
    /// until StopChasingPlayer cancels the repeat.
    /// </summary>
    public void StartChasingPlayer()
    {
        enemyAnimator.SetBool("FinishedStickyArmAttack",false);
        stickyArmReference.transform.eulerAngles = Vector3.forward * startAnimationAngle;
        targetRotation =  Extensions.GetVectorFromAngle(startAnimationAngle);

        beginStickyArm.localPosition = 24*Vector3.right;
        middleStickyArm.localPosition = 40 * Vector3.right;
        endStickyArm.localPosition = 50 * Vector3.right;

        middleStickyArm.GetChild(0).localPosition = 1 * Vector3.right;
        beginStickyArm.GetChild(0).localPosition = 1 * Vector3.right;

        // The method is invoked by name as a string, so renaming it silently stops the aiming.
        InvokeRepeating("AimStickyArmAtWill",0,0.1f);
    }

    private void AimStickyArmAtWill()
    {
        float auxI = 0.99f;
        // Keeps 1% of the previous aim and takes 99% of the vector to the hero, so the arm nearly
        // snaps to the hero on each 0.1 s tick.
        targetRotation = targetRotation * (1 - auxI) + auxI * (HeroMerchant.Instance.transform.position - stickyArmReference.transform.position);

        float angle = Extensions.GetAngleFromVector(Vector3.right,targetRotation);
        stickyArmReference.transform.eulerAngles = Vector3.forward * angle;

        float minHoleRadius = 16;
        float maxHoleRadius = 24;

        // Maps the angle range 180–360 to 0–1, then folds it into a tent that peaks at 1 for 270°
        // (pointing down).
        float auxAngle = (angle - 180) / 180;

        auxAngle = 1 - Mathf.Abs((auxAngle - 0.5f)*2);

        // Scales the tent to a hole radius of 16–24. Example: 270° → 24, 225° → 20, 180° or 360° →
        // 16.
        auxAngle = auxAngle * (maxHoleRadius - minHoleRadius) + minHoleRadius;

        curveedMesh.holeRadius = auxAngle;
        EnableStickyArm();
    }

    public void StopChasingPlayer()
    {
        CancelInvoke("AimStickyArmAtWill");
    }

    /// <summary>
    /// Uses the last `targetRotation` from aiming, so it must follow StartChasingPlayer; the arm
    /// extends along the already-rotated reference.
    /// </summary>
    public void ShootStickyArmInTheCurrentDirection()
    {
        float time = 1f;
        Vector3 direction = HeroMerchant.Instance.transform.position;
        Vector3 position = stickyArmReference.transform.position;
        direction.z = position.z;

        float angle = Extensions.GetAngleFromVector(Vector3.right,targetRotation);

        float minSize = 5f;
        float maxSize = 4f;

        // Length factor grows from 4 at 180° to 5 at 360°. Example: at 270° it is 4.5, so the end
        // segment tweens to 630 and the middle to 225.
        float sizeMultiplier = (angle - 180) / 180 * (minSize - maxSize) + maxSize;

        beginStickyArm.DOLocalMoveX(24, time).SetEase(Ease.OutBack);
        endStickyArm.DOLocalMoveX(140 * sizeMultiplier, time).SetEase(Ease.OutBack);
        middleStickyArm.GetChild(0).DOLocalMoveX(-50, time).SetEase(Ease.OutBack);
        middleStickyArm.DOLocalMoveX(50 * sizeMultiplier, time).SetEase(Ease.OutBack);
        // Raises the mesh shape factor to 1 alongside the extension; RecoverStickyArm brings it
        // back to 0.
        DOTween.To(() => { return curveedMesh.shapeFactor; } , value => { curveedMesh.shapeFactor = value; }, 1f, time).SetEase(Ease.OutBack);

        VibrateOnGolemBossAttack();
        PlayShootSlimeArmSound();
    }

    /// <summary>
    /// Sweeps the extended arm in two tweens. The first goes from the current angle to whichever
    /// end of 180–360 is farther, and the second sweeps back across to the opposite end in 3 s.
    /// Segment positions are recomputed every update, since the reference rotation is zeroed and
    /// the arm is driven by local positions alone.
    /// </summary>
    public void DoSwipeAttack()
    {
        float endPosition = endStickyArm.localPosition.x;
        float middlePosition = middleStickyArm.localPosition.x;
        float angle = Extensions.GetAngleFromVector(Vector3.right, targetRotation); ;

        Vector2 currentAngle = Extensions.GetVectorFromAngle(angle % 360).normalized;
        float distanceToBegin = 24;
        
        float middleAngle = angle;
        float targetAngle = 360;

        // Angles above 270 sweep down to 180; the rest sweep up to 360.
        if (angle > 270)
        {
            targetAngle = 180;
        }

        float time = 3;
        // The first sweep takes 2 s per 180° it covers. Example: 300° → 180° covers 120°, so it
        // takes about 1.33 s.
        float currentTime = (Mathf.Abs(targetAngle - angle) / 180 * 2);
        
        MasterAudio.FireCustomEvent("launch_golem_boss_arm", middleStickyArm);

        // `angle`, `middleAngle`, `targetAngle` and `currentAngle` are captured by both tweens'
        // callbacks, so the second sweep continues from where the first left them.
        DOTween.To(() => { return angle; } , value => { angle = value; }, 
        targetAngle, currentTime).SetUpdate(false).SetEase(Ease.InExpo)
        .OnUpdate(()=>{

            stickyArmReference.transform.eulerAngles = Vector3.zero;
            
            // Moves `middleAngle` 30% of the way toward `angle` each update, so the begin and end
            // segments lag behind the middle and the arm bends while sweeping.
            middleAngle = middleAngle * 0.7f + angle * 0.3f;
            Vector2 direction = Extensions.GetVectorFromAngle(middleAngle % 360).normalized;
            
            currentAngle = Extensions.GetVectorFromAngle(angle % 360).normalized;

            middleStickyArm.transform.localPosition = currentAngle * middlePosition;
            beginStickyArm.localPosition = direction * distanceToBegin;
            endStickyArm.transform.localPosition = direction * endPosition;

            // Counter-offset of the middle child, 30% of the end distance, opposite the sweep
            // direction.
            middleStickyArm.GetChild(0).transform.localPosition = -currentAngle * endPosition * 0.3f;
            
            beginStickyArm.GetChild(0).transform.localPosition = (Vector3)currentAngle * 10;
            endStickyArm.transform.eulerAngles = angle * Vector3.forward;
        })
        .OnComplete(()=>{

            // The second sweep heads to the opposite end from the first.
            if (targetAngle == 360)
            {
                targetAngle = 180;
            }
            else
            {
                targetAngle = 360;
            }

            DOTween.To(() => { return angle; } , value => { angle = value; }, 
            targetAngle, time).SetUpdate(false).SetEase(Ease.InExpo)
            .OnUpdate(()=>{
                
                middleAngle = middleAngle * 0.7f + angle * 0.3f;
                Vector2 direction = Extensions.GetVectorFromAngle(middleAngle % 360).normalized;
                
                currentAngle = Extensions.GetVectorFromAngle(angle % 360).normalized;

                middleStickyArm.transform.localPosition = currentAngle * middlePosition;
                beginStickyArm.localPosition = direction * distanceToBegin;
                endStickyArm.transform.localPosition = direction * endPosition;

                middleStickyArm.GetChild(0).transform.localPosition = -currentAngle * endPosition * 0.3f;
                
                beginStickyArm.GetChild(0).transform.localPosition = (Vector3)currentAngle * 10;
                endStickyArm.transform.eulerAngles = angle * Vector3.forward;
            })
            .OnComplete(()=>{

                // Straightens the segments along local +x, rotates the whole reference to the
                // final angle, and sets the Animator flag after 0.3 s.
                endStickyArm.transform.eulerAngles = Vector2.zero;
                stickyArmReference.transform.eulerAngles = Vector3.forward*targetAngle;

                beginStickyArm.localPosition = Vector2.right*distanceToBegin;
                endStickyArm.localPosition = Vector2.right*endPosition;
                middleStickyArm.localPosition = Vector2.right*middlePosition;

                middleStickyArm.GetChild(0).transform.localPosition = -Vector3.right * endPosition * 0.3f;
                
                beginStickyArm.GetChild(0).transform.localPosition = (Vector3)Vector2.right * 10;
                
                Invoke("FinishSlimeAttack",0.3f);

                MasterAudio.FireCustomEvent("stop_golem_boss_arm", middleStickyArm);
            });

        });
    }

    void FinishSlimeAttack()
    {
        enemyAnimator.SetBool("FinishedStickyArmAttack",true);
    }

    /// <summary>
    /// Swings the arm back to `startAnimationAngle` over 1.4 s, folding the segments to their
    /// StartChasingPlayer positions. Afterwards it flattens the shape factor and deactivates the
    /// arm.
    /// </summary>
    public void RecoverStickyArm()
    {
        float time = 1.4f;
        float targetAngle = startAnimationAngle;
        
        // Unity reports euler angles in 0–360, so an angle near 0 is nudged to −1 and read back as
        // about 359. The tween then turns from 359 down to the start angle instead of from 0 up.
        if (Mathf.Abs(stickyArmReference.transform.eulerAngles.z) <= 1f)
        {
            stickyArmReference.transform.eulerAngles = -Vector3.forward;
        }

        DOTween.To(()=> stickyArmReference.transform.eulerAngles.z,
                   angle => stickyArmReference.transform.eulerAngles = Vector3.forward.normalized * angle,
                   targetAngle,
                   time);

        endStickyArm.DOLocalMoveX(50, time).SetEase(Ease.OutCirc);
        middleStickyArm.DOLocalMoveX(40, time).SetEase(Ease.OutCirc);
        beginStickyArm.DOLocalMoveX(24, time).SetEase(Ease.OutCirc);
        middleStickyArm.GetChild(0).DOLocalMoveX(-5, time).SetEase(Ease.OutCirc);
        beginStickyArm.GetChild(0).DOLocalMoveX(2, time*0.7f).SetEase(Ease.OutCirc);
        // Delayed by the full recovery time, so the mesh flattens only once the segments have
        // folded back.
        DOTween.To(() => { return curveedMesh.shapeFactor; } , value => { curveedMesh.shapeFactor = value; }, 0f, 0.5f).SetDelay(time).SetEase(Ease.OutBack);
        EnableStickyArm();

        Vector3 position = stickyArmReference.transform.position + new Vector3(0,-10,0) ;
        PlayRecoverSlimeArmSound();
        // Deactivation is timed to the recovery length, so the arm stays visible for the whole
        // tween.
        Invoke("DisableStickyArm",time);
    }

    private void EnableStickyArm()
    {
        stickyArmReference.SetActive(true);
    }

    private void DisableStickyArm()
    {
        stickyArmReference.SetActive(false);
    }

    /// <summary>
    /// Starts a punch sequence: resets the count before the first shot, since OnRecoverRocketPunch
    /// compares against it.
    /// </summary>
    public void DoRocketPunchAttack()
    {
        rocketPunchCount = 0;
        EnableRocketPunch();
        ShootRocketPunch(0.75f);
    }

    /// <summary>
    /// Each shot caches the punch behaviour on first use, hands it this boss and the reference
    /// object, queues its animation after 1.6 s and counts the shot.
    /// </summary>
    public void ShootRocketPunch(float fallDuration = 0.75f)
    {
        Vector3 destination = HeroMerchant.Instance.transform.position;

        if (rocketPunch == null)
        {
            rocketPunch = rockPunchReference.GetComponentInChildren<GolemKingPunchBehaviour>();
        }

        rocketPunch.GolemKing = this;
        rocketPunch.rockPunchReference = rockPunchReference;
        rocketPunch.PlayPunchAnimationAfterTime(1.6f);
        rocketPunchCount++;
    }

    /// <summary>
    /// Shoots again while the boss is alive and under the limit. With `rocketPunches` at 5, the
    /// counts after recovery are 1–4 (re-fire), and at 5 the attack ends, giving five punches.
    /// </summary>
    public void OnRecoverRocketPunch()
    {
        if (enemy.enemyStats.isAlive && rocketPunchCount < rocketPunches)
        {
            ShootRocketPunch(0.75f);
        }
        else
        {
            enemyAnimator.SetTrigger("FinishedRocketPunchAttack");
            DisableRocketPunch();
        }
    }

    private void EnableRocketPunch()
    {
        rockPunchReference.SetActive(true);
    }

    private void DisableRocketPunch()
    {
        rockPunchReference.SetActive(false);
    }
        
    public void PLayGetUpSound()
    {

    }

    public override void EnemyWasHit(float newHealthValue)
    {       
        base.EnemyWasHit(newHealthValue);

        float randvalue = UnityEngine.Random.Range(0f,1f);

        if (randvalue < pushProb)
        { 
        }
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        if (newValue <= 0f)
        {
        }
        base.HealthDecreasedWhenHit(newValue);
    }

    public void ChangeToTownWithDelay()
    {
    }

    /// <summary>
    /// Plays the push sound and starts the force push only while the boss is alive.
    /// </summary>
    private void Push()
    {
        if (enemy.enemyStats.isAlive)
        {
            PlayPushGolemBossSound();
            pushAttack.StartPush();
        }
    }

    public void SpawnEyeball()
    {
        eyeball.gameObject.SetActive(true);
    }

    public void BooksHit()
    {
        booksAnimator.SetTrigger("Hit");
    }

    public void PlayAwakeGolemBossSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_awake");
    }

    public void PlayDeathGolemBossSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_death");
    }

    public void PlayPushGolemBossSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_wave");
    }

    public void PlayStartRockAttackSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_avalanch");
    }

    public void PlayPrepareSlimeArmSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_slimearm_prepare");
    }

    public void PlayShootSlimeArmSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_slimearm");
    }

    public void PlaySweepSlimeArmSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_sweep");
    }

    public void PlaySweep2SlimeArmSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_sweep_2");
    }

    public void PlayRecoverSlimeArmSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_slimearm_end");
    }

    public void PlayHandRocketPrepareSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_handcrash_prepare");
    }

    public void PlayRoarAttackSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_roar");
    }

    public void VibrateOnGolemBossAwake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemKingAppearVibrationIntensity"),
                                                                    Constants.GetFloat("golemKingAppearVibrationDuration"));
    }

    public void VibrateOnGolemBossDeath()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemKingDeathVibrationIntensity"),
                                                                    Constants.GetFloat("golemKingDeathVibrationDuration"));
    }

    public void VibrateOnGolemBossDeathHit()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemKingDeathHitVibrationIntensity"),
                                                                    Constants.GetFloat("golemKingDeathHitVibrationDuration"));
    }

    public void VibrateOnGolemBossAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemKingAttackVibrationIntensity"),
                                                                    Constants.GetFloat("golemKingAttackVibrationDuration"));
    }

    /// <summary>
    /// Contact with an object tagged EnemyProjectile destroys the rock component found in its
    /// children.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "EnemyProjectile")
        {
            collision.gameObject.GetComponentInChildren<GolemKingRockBehaviour>().DestroyRock();
        }
    }
}
