/*
 * Runs a boss fight with three stages: an opening wake sequence with a localized dialog, a
 * pursue-and-attack loop, and a dying crawl back to a machine. In the loop, ChooseAndApplyAction
 * chases the player and starts the current movement once its range or delay condition holds.
 * StartMovemment then sets the animator and runs the movement's setup. OnMovemmentEnded picks the
 * next movement by weighted roll, and the cycle repeats. OnDeath starts the crawl, and
 * OnEnterMachine hands the room to a replacement boss. The static isFirst flag is shared by all
 * instances, so the dialog plays only once per run.
 */
using UnityEngine;
using System.Collections.Generic;
using EvsaLin;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Languages.I2;

public class GizmoBoss : BossBehaviour
{
    /// <summary>
    /// Static, so it outlives this instance. OnEndedBossStartAnimation clears it, and every later
    /// fight skips straight to EndDialog.
    /// </summary>
    public static bool isFirst = true;
    /// <summary>
    /// Indexed by UnknownBossMovement value: Slash, Dash, Slam, FlyingTorment. The roll in
    /// OnMovemmentEnded subtracts these in order, so the cumulative bounds are 0.425, 0.525, 0.95
    /// and 1.1. A roll of 0.97 passes the first three and lands on FlyingTorment.
    /// </summary>
    List<float> attackWeights = new List<float>()
    {
        0.425f,
        0.1f,
        0.425f,
        0.15f
    };

    public Animator machineAnimator;

    public Transform machineCameraTarget;
    
    [Header("Gizmo")] public Transform machine;
    public ParticleSystem machineDestruction;
    public I2Conversation conversation;

    private Rigidbody2D body;
    public float movemmentAreaRadius = 100;
    public float movemmentAngleSpeed = 10;
    private float _movemmentAngle = 0;
    private float _movemmentAngleDirection = 0;
    private bool almostDie = false;
    /// <summary>
    /// Also gates confusion through CanGetConfused, and is mirrored into the animator's
    /// CurrentMovement integer.
    /// </summary>
    private UnknownBossMovement currentMovement;
    private LayerMask levelMask;
    public float betweenAttacksMinTime = 2;
    public float betweenAttacksMaxTime = 7;
    /// <summary>
    /// -1 means no dialog is active. Otherwise it is the index of the next line in dialogs to show.
    /// </summary>
    private int conversationIndex = -1;

    /// <summary>
    /// Localization key prefix. OnEndedBossStartAnimation appends 1 to numberOfConversations to
    /// build each key.
    /// </summary>
    public string Conversation = "CITIZENS/GIZMO_FIGHT_PHASE1_DIALOG_";
    private int numberOfConversations = 6;
    private List<string> dialogs;

    [Header("SlashAttack")] 
    public float startSlashMaxRadius = 60;
    public int numberOfSlashes = 3;
    public float slashPushForce = 20;
    public float slashDistance = 100;
    private int _currentNumberOfSlashes = 0;

    [Header("SlamAttack")] 
    public float startSlamMaxRadius = 90;
    public float slamAttackRadius = 200;

    [Header("Dash")] 
    public float dashDistance = 300;
    public float obligatoryDashDistance = 200;
    const int chooseDashAttackDistance = 200;

    [Header("FlyingAttack")] 
    public Animator headAnimator;
    public GameObject projectilePrefab;

    [Header("Death")] 
    public GameObject deadBoss;

    /// <summary>
    /// While nonzero, ChooseAndApplyAction skips pursuit. A Slash start raises it to 1, and
    /// OnMovemmentEnded resets it to 0.
    /// </summary>
    private int _currentCombo = 0;
    /// <summary>
    /// Either -1 or 1, re-rolled on each movement start and on each hit. It flips the sign of the
    /// angle step in MoveEnemy.
    /// </summary>
    private int _radialDirection = -1;
    private float timeOnMovemmentEnded;

    enum UnknownBossMovement
    {
        Slash,
        Dash,
        Slam,
        FlyingTorment
    }

    /// <summary>
    /// Confusion is refused while the boss flies or dashes.
    /// </summary>
    public override bool CanGetConfused()
    {
        return (currentMovement != UnknownBossMovement.FlyingTorment &&
                currentMovement != UnknownBossMovement.Dash);
    }

    public override void OnAppliedConfusedEffect()
    {
    }

    public override void OnCancelConfusedEffect()
    {
    }

    /// <summary>
    /// Called from EndDialog. body must be cached before StartMovemment, because StartMovemment
    /// writes body.velocity. The first movement is always Slam, started immediately.
    /// </summary>
    void StartAttackingPlayer()
    {
        // Bitmask of three layers, used by the SlashAttack raycast.
        levelMask = (1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("Player") |
                     1 << LayerMask.NameToLayer("RisenObstacle"));
        body = GetComponent<Rigidbody2D>();
        enemyState = EnemyState.PursuingPlayer;
        StartTargetingPlayer();
        AllowEnemyMovement();
        currentMovement = UnknownBossMovement.Slam;
        StartMovemment();
        _radialDirection = Random.Range(0f, 1f) > 0.5f ? -1 : 1;
        PlaylistManager.Instance.unknownBoss1PlaylistController.StartPlaylist("GizmoBossPlaylist");
        PlaylistManager.Instance.unknownBoss1PlaylistController.PlaylistVolume = 1;
    }

    public void OnMovemmentEnded()
    {
        // ChooseAndApplyAction waits 0.5 s of real time after this stamp before starting the next
        // movement.
        timeOnMovemmentEnded = Time.realtimeSinceStartup;
        LookToDirection(heroMerchantTransform.position - transform.position);
        CancelInvoke("OnMovemmentEnded");

        // Weighted pick: the roll is reduced by each weight until it reaches zero or below. For
        // example, 0.5 - 0.425 = 0.075, then 0.075 - 0.1 = -0.025, which selects index 1 (Dash).
        var weight = Random.Range(0f, 1f);
        var newMovement = 1;
        for (int i = 0; i < attackWeights.Count; i++)
        {
            weight -= attackWeights[i];
            if (weight <= 0)
            {
                newMovement = i;
                break;
            }
        }


        // Beyond obligatoryDashDistance (200 by default), the roll is overridden and the boss
        // dashes.
        if (Vector2.Distance(heroMerchantTransform.position, transform.position) > obligatoryDashDistance)
        {
            currentMovement = UnknownBossMovement.Dash;
        }
        else
        {
            currentMovement = (UnknownBossMovement) newMovement;
        }

        switch (currentMovement)
        {
            case UnknownBossMovement.Slam:

                break;
            case UnknownBossMovement.Slash:
                _currentNumberOfSlashes = 0;
                break;
        }

        enemyAnimator.SetInteger("CurrentMovement", (int) currentMovement);
        // Zeroing the combo lets the pursuit branch of ChooseAndApplyAction run again.
        _currentCombo = 0;
        _movemmentAngle = Extensions.GetAngleFromVector(Vector2.right, (transform.position - heroMerchantTransform.position).normalized);
        _movemmentAngleDirection = Random.Range(0f, 1f) > 0.5f ? -1 : 1;
        enemyState = EnemyState.PursuingPlayer;
    }

    /// <summary>
    /// Setting the Attacking state stops the pursuit branch from restarting the movement. The boss
    /// is also halted before the attack plays.
    /// </summary>
    void StartMovemment()
    {
        enemyState = EnemyState.Attacking;
        CancelInvoke("StartMovemment");
        body.velocity = Vector2.zero;
        enemy.navAgent.Stop();
        _radialDirection = Random.Range(0f, 1f) > 0.5f ? -1 : 1;
        switch (currentMovement)
        {
            case UnknownBossMovement.Slam:
                break;
            case UnknownBossMovement.Slash:
                // Post-increment: the animator receives the old value (0 on the first slash), and
                // _currentCombo becomes nonzero until OnMovemmentEnded.
                enemyAnimator.SetInteger("CurrentCombo", _currentCombo++);
                break;
            case UnknownBossMovement.Dash:
                // Snapshot of the hero's position. DashAttack aims at this point, not at where the
                // hero is when the dash runs.
                dashPosition = HeroMerchant.Instance.transform.position;
                break;
        }

        enemyAnimator.SetInteger("CurrentMovement", (int) currentMovement);
        enemyAnimator.SetTrigger("Attack");
        // Only Slam and Slash have setup methods here. Dash and FlyingTorment start only through
        // the Attack trigger.
        switch (currentMovement)
        {
            case UnknownBossMovement.Slam:
                SlamAttack();
                break;
            case UnknownBossMovement.Slash:
                SlashAttack();
                break;
        }
    }

    /// <summary>
    /// Checked in priority order: an active dialog, then the dying crawl, then pursuit. Only one
    /// branch runs per call.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (conversationIndex != -1)
        {
            // Each Action1 press advances one dialog line.
            if (GUIManager.Instance.input.Action1.WasPressed)
                NextDialog();
        }
        else if (almostDie)
        {
            CrawlEnemy();
        }
        else if (canMove && enemyState == EnemyState.PursuingPlayer && _currentCombo == 0)
        {
            MoveEnemy();
            // Uses real time, so the 0.5 s grace is unaffected by Time.timeScale.
            if (Time.realtimeSinceStartup - timeOnMovemmentEnded > 0.5f)
            {
                switch (currentMovement)
                {
                    case UnknownBossMovement.Slam:
                        // Slam waits until the hero is within startSlamMaxRadius (90 by default).
                        if (Vector2.Distance(transform.position, heroMerchantTransform.position) < startSlamMaxRadius)
                        {
                            StartMovemment();
                        }

                        break;
                    case UnknownBossMovement.Slash:
                        if (Vector2.Distance(transform.position, heroMerchantTransform.position) < startSlashMaxRadius)
                        {
                            StartMovemment();
                        }

                        break;
                    case UnknownBossMovement.Dash:
                        // Dash and FlyingTorment start as soon as the grace ends, whatever the
                        // distance.
                        _currentCombo = 0;
                        StartMovemment();
                        break;
                    case UnknownBossMovement.FlyingTorment:
                        StartMovemment();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Steers straight at the hero, with speed scaled by distance. It switches to Dash when the
    /// line to the hero is blocked.
    /// </summary>
    public override void MoveEnemy()
    {
        Vector2 destination = transform.position;
        _movemmentAngle =
            Extensions.GetAngleFromVector(Vector2.right,
                (transform.position - heroMerchantTransform.position).normalized);
        _movemmentAngle += _movemmentAngleDirection * movemmentAngleSpeed * _radialDirection;
        // Wraps the angle into 0 to 360: -10 becomes 350, and 370 % 360 gives 10.
        if (_movemmentAngle < 0)
        {
            _movemmentAngle += 360;
        }

        _movemmentAngle %= 360;
        // The ratio is distance over twice movemmentAreaRadius, capped at 1.2. At distance 100 and
        // radius 100 the scalar is 0.5, giving 400 * 0.5 = 200. At distance 300 it clamps to 1.2,
        // giving 480.
        var moveScalar =
            Mathf.Clamp(
                Vector2.Distance(heroMerchantTransform.position, transform.position) / (movemmentAreaRadius * 2), 0,
                1.2f);
        destination = heroMerchantTransform.position;
        body.velocity = (destination - (Vector2) transform.position).normalized * moveSpeed * moveScalar;
        LookToDirection(heroMerchantTransform.position - transform.position);

        var layerMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("LevelBoundary"));


        var hit = Physics2D.Raycast(transform.position, heroMerchantTransform.position - transform.position, 1000,
            layerMask);
        if (hit.collider != null)
        {
            // The first hit is something other than the hero or an ActionArea-tagged collider, so
            // an obstacle sits between them. The boss switches to Dash, and the animator and combo
            // are updated to match.
            if (hit.collider.transform != heroMerchantTransform && hit.collider.tag != "ActionArea")
            {
                currentMovement = UnknownBossMovement.Dash;
                enemyAnimator.SetInteger("CurrentMovement", (int) currentMovement);
                _currentCombo = 0;
            }
        }
    }

    /// <summary>
    /// Each call drives the boss toward machine at 60 units/s. Within 1 unit it snaps into place,
    /// plays the death and machine-entry animations, and moves the camera to the machine.
    /// </summary>
    void CrawlEnemy()
    {
        if (Vector2.Distance(machine.position, transform.position) < 1.0f)
        {
            PlaylistManager.Instance.StopAllMusic(true);
            enemyAnimator.SetTrigger("Death");
            transform.position = machine.position;
            ForbidEnemyMovement();
            machineAnimator.SetTrigger("EnterMachine");
            MasterAudio.PlaySound("Unknown_dungeon_boss_enter_machine");
            CameraManager.Instance.StopFollowingTarget();
            CameraManager.Instance.MoveCamera(machineCameraTarget.transform, null);
        }
        // After the snap the offset is zero, and normalizing a zero vector in Unity gives zero, so
        // velocity drops to zero.
        body.velocity = (machine.position - transform.position).normalized * 60;
        LookToDirection(machine.position - transform.position);
    }

    /// <summary>
    /// Sets exactly one of the four direction bools, using the dominant axis. Ties go to the
    /// vertical axis, and Mathf.Sign(0) is 1, so a zero vector faces Up. For example, (3, -5) is
    /// vertical and negative, so Down.
    /// </summary>
    void LookToDirection(Vector3 position)
    {
        var horizontal = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        var direction = Mathf.Sign(horizontal ? position.x : position.y);
        if (horizontal)
        {
            if (direction > 0)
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
            if (direction > 0)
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

    void SlashAttack()
    {
        // Stops any running DOTween tween on the boss transform, such as a dash, before the slash.
        transform.DOKill();
        var localSlashDistance = 0.6f;
        var hit = Physics2D.Raycast(transform.position, heroMerchantTransform.position - transform.position,
            slashDistance,
            levelMask);
    }

    void OnSlashAttackEnded()
    {
        LookToDirection(heroMerchantTransform.position - transform.position);
    }

    private Vector3 dashPosition;
    public float moveSpeed = 400;

    /// <summary>
    /// Tweens toward dashPosition over 1.3 s with OutBack overshoot, capped at dashDistance. For
    /// example, a target 500 away with dashDistance 300 ends 300 along that line.
    /// </summary>
    public void DashAttack()
    {
        transform.DOKill();
        var distanceTime = 1.3f;
        var layerMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("LevelBoundary"));
        var hit = Physics2D.Raycast(transform.position, dashPosition - transform.position, dashDistance, layerMask);
        if (hit.collider != null)
        {
            if (hit.collider.tag == "Player" || hit.collider.tag == "ActionArea")
            {
                // Within 250 of the machine, the dash ends at the midpoint, pushed 120 away from
                // the machine. Boss (0,0), target (100,0), machine (0,-50): midpoint (50,0), plus
                // (50,50) normalized times 120 gives about (134.9, 84.9).
                if (Vector3.Distance(transform.position, machine.transform.position) < 250)
                {
                    var newPosition = (dashPosition + transform.position) * 0.5f;
                    var direction = (newPosition - machine.transform.position);
                    newPosition = direction.normalized * 120 + newPosition;
                    transform.DOMove(newPosition, distanceTime).SetEase(Ease.OutBack);
                }
                else
                {
                    transform.DOMove((dashPosition - transform.position).normalized *
                                     Mathf.Min(dashDistance,
                                         Vector2.Distance(transform.position, dashPosition)) + transform.position,
                            distanceTime)
                        .SetEase(Ease.OutBack);
                }
            }
            else
            {
                // A wall or other hit does not shorten the move: the same capped tween toward
                // dashPosition is used.
                transform.DOMove((dashPosition - transform.position).normalized *
                                 Mathf.Min(dashDistance,
                                     Vector2.Distance(transform.position, dashPosition)) + transform.position,
                        distanceTime)
                    .SetEase(Ease.OutBack);
            }
        }
        else
        {
            transform.DOMove((dashPosition - transform.position).normalized *
                             Mathf.Min(dashDistance,
                                 Vector2.Distance(transform.position, dashPosition)) + transform.position,
                    distanceTime)
                .SetEase(Ease.OutBack);
        }
    }

    /// <summary>
    /// Duration of one full room crossing. The first and last legs of the flying attack take half
    /// of it.
    /// </summary>
    public float flyThroughRoomTime = 1.5f;

    void SlamAttack()
    {
    }

    public void ShootWhileFlyingAttack()
    {
        transform.DOKill();
        var direction = heroMerchantTransform.position - transform.position;
        var go = Instantiate(projectilePrefab, GetProyectileSpawnPosition(), Quaternion.identity);
        // Parented to the boss's parent, so the projectile does not move with the boss transform.
        go.transform.parent = transform.parent;
        go.GetComponent<PirateBossProjectile>().projectileDirection = direction;
        go.GetComponent<PirateBossProjectile>().projectileOwner = this.gameObject;
        go.GetComponent<PirateBossProjectile>().StartMove();
    }

    /// <summary>
    /// Count of full crossings. With 2, the legs are: a half-leg (count 1), a full leg (2), a full
    /// leg (3 &gt; 2), then the return to center.
    /// </summary>
    public int numberOfAttacks;
    private int _numberOfAttacks = 0;
    private bool headRight = true;

    public void ShootFlyingAttack()
    {
        _numberOfAttacks = 0;
        headRight = true;
        headAnimator.transform.localPosition = Vector3.zero;
        headAnimator.SetTrigger("Appear");
        headAnimator.transform.localScale = new Vector3(headRight ? 1 : -1, 1, 1);
        // Target x is the room center plus or minus half the room width, which is the room's right
        // or left edge.
        headAnimator.transform
            .DOMoveX(enemy.enemyRoom.transform.position.x + (headRight ? enemy.enemyRoom.size.x : -enemy.enemyRoom.size.x) * 0.5f, flyThroughRoomTime*0.5f)
            .OnComplete(FinishedFlyingAttackMove).SetUpdate(false);
        
        MasterAudio.PlaySound3DAtTransform( "unknown_dungeon_boss_gizmo_fly",transform);
    }

    void FinishedFlyingAttackMove()
    {
        _numberOfAttacks++;
        if (_numberOfAttacks > numberOfAttacks)
        {
            // The scale sign comes from which side of center the head currently sits on, before it
            // tweens back to local zero.
            headAnimator.transform.localScale = new Vector3(headAnimator.transform.localPosition.x > 0 ? 1 : -1, 1, 1);
            headAnimator.transform.DOLocalMove(Vector3.zero, flyThroughRoomTime*0.5f)
                .OnComplete(FinishedFlyingAttack).SetUpdate(false);
        }
        else
        {
            headRight = !headRight;
            // A near-instant Y tween, so each crossing passes at the hero's current height.
            headAnimator.transform.DOMoveY(HeroMerchant.Instance.transform.position.y, 0.01f);
            headAnimator.transform.localScale = new Vector3(headRight ? 1 : -1, 1, 1);
            headAnimator.transform
                .DOMoveX(enemy.enemyRoom.transform.position.x + (headRight ? enemy.enemyRoom.size.x : -enemy.enemyRoom.size.x) * 0.5f, flyThroughRoomTime)
                .OnComplete(FinishedFlyingAttackMove).SetUpdate(false);
        }
    }

    /// <summary>
    /// Closes the flying attack: hides the head, ends the body's attack animation and stops the
    /// looping fly sound.
    /// </summary>
    void FinishedFlyingAttack()
    {
        headAnimator.SetTrigger("Disappear");
        enemyAnimator.SetTrigger("EndAttack");
        MasterAudio.StopAllOfSound("unknown_dungeon_boss_gizmo_fly");
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        _radialDirection = Random.Range(0f, 1f) > 0.5f ? -1 : 1;
        if (!IsEnemyPlayingDamagedEffect())
            PlayDamagedEffect();
    }

    /// <summary>
    /// Starts the dying sequence, not removal. Pending OnMovemmentEnded and StartMovemment calls
    /// are cancelled so no attack restarts. The boss and hero are frozen, and the camera follows
    /// the boss.
    /// </summary>
    protected override void OnDeath()
    {
        _currentCombo = 0;
        MasterAudio.PlaySound("will_found_object");
        enemyAnimator.speed = 1;
        CancelInvoke("OnMovemmentEnded");
        CancelInvoke("StartMovemment");
        ForbidEnemyMovement();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        CameraManager.Instance.SetFollowTarget(transform);
        enemyAnimator.SetTrigger("AlmostDie");
        FadeWhite(0.6f);
    }

    /// <summary>
    /// Places deadBoss where the boss stands. Setting almostDie with movement allowed sends
    /// ChooseAndApplyAction into CrawlEnemy, as long as no dialog is active.
    /// </summary>
    public void AlmostDieAnimationFinished()
    {
        enemyAnimator.speed = 1;
        deadBoss.transform.position = transform.position;
        deadBoss.SetActive(true);
        AllowEnemyMovement();
        almostDie = true;
        enemyState = EnemyState.PursuingPlayer;
    }

    public void OnEnterMachine()
    {
        // After 1.2 s, the machine bursts, the boss stops, and the room, treated as
        // DungeonFinalBossRoom, replaces it.
        DOVirtual.DelayedCall(1.2f, () =>
        {
            machineDestruction.Play();
            canMove = false;
            (enemy.enemyRoom as DungeonFinalBossRoom).ReplaceBoss();
            MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_wakeup");
        });

        FadeWhite(1.5f);
        MasterAudio.PlaySound("unknown_dungeon_boss_transition");
    }

    /// <summary>
    /// Locks the hero, shows the health bar and pans the camera to the machine over 0.8 s.
    /// </summary>
    public override void StartWakeAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        machineAnimator.SetTrigger("StartWakeAnimation");
        MasterAudio.PlaySound("Unknown_boss_gizmo_wake");
        SetBossHealthBar();
        CameraManager.Instance.StopFollowingTarget();
        CameraManager.Instance.MoveTo(machineAnimator.transform.position, 0.8f, allowMouse: false);
    }

    public void ShowBossGUI()
    {
        HUDManager.Instance.OnBossBattleStart(this);
    }

    public void OnEndedBossStartAnimation()
    {
        enemyAnimator.SetTrigger("StartWakeAnimation");
        if(isFirst)
        {
            GUIManager.Instance.PreventPanelChange();
            AllowEnemyMovement();
            StartTargetingPlayer();
            // Each localized entry is split on "(n)" into separate lines. For example, "A(n)B"
            // adds two lines.
            dialogs = new List<string>();
            for(int i = 1; i <= numberOfConversations; i++)
            {
                string complete = Localization.Get(Conversation + i);
                dialogs.AddRange(complete.Split(new string[] { "(n)" }, System.StringSplitOptions.None));
            }

            conversationIndex = 0;
            // Post-increment shows the line and advances. If spawning fails, the index is stepped
            // back, so the next Action1 press retries the same line.
            if (!conversation.SpawnOneShotDialog(dialogs[conversationIndex++]))
            {
                conversationIndex--;
            }
            isFirst = false;
        }
        else
        {
            EndDialog();
        }
    }
    /// <summary>
    /// Once the index passes the last line, the next press ends the dialog.
    /// </summary>
    private void NextDialog()
    {
        if(conversationIndex < dialogs.Count)
        { 
            if (!conversation.SpawnOneShotDialog(dialogs[conversationIndex++]))
            {
                conversationIndex--;
            }
        }
        else
        {
            EndDialog();
        }
    }
    /// <summary>
    /// Clearing conversationIndex first stops ChooseAndApplyAction from reading dialog input. Hero
    /// control and the camera are restored before the attack loop starts.
    /// </summary>
    private void EndDialog()
    {
        // Unity's null check, so a destroyed conversation object is skipped.
        if (conversation) conversation.HideDialog();
        conversationIndex = -1;

        enemyAnimator.SetTrigger("StartTargetingPlayer");
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.canOpenPause = true;
        CameraManager.Instance.followTarget = HeroMerchant.Instance.gameObject;

        StartAttackingPlayer();
        EndedBossStartAnimation();
    }

    public override void EndedBossDieAnimation()
    {
    }

    /// <summary>
    /// Resets the animator and dying flag, and cancels every pending Invoke on this component, so a
    /// re-enabled boss starts clean.
    /// </summary>
    private void OnDisable()
    {
        enemyAnimator.SetTrigger("Reset");
        almostDie = false;
        CancelInvoke();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
    }

    /// <summary>
    /// Intensity and duration come from named Constants entries. The two methods below follow the
    /// same pattern.
    /// </summary>
    public void VibrateOnGizmoAwake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("gizmoAppearVibrationIntensity"),
            Constants.GetFloat("gizmoAppearVibrationDuration"));
    }

    public void VibrateOnGizmoDeath()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("gizmoDeathVibrationIntensity"),
            Constants.GetFloat("gizmoDeathVibrationDuration"));
    }

    public void VibrateOnGizmoAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("gizmoAttackVibrationIntensity"),
            Constants.GetFloat("gizmoAttackVibrationDuration"));
    }
}
