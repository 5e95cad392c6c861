/*
 * Runs a boss fight as a loop of randomly chosen attacks. The loop starts when the start animation
 * ends: the boss is set up and, one second later, the first move ends. Each move end records the
 * finished move, resets the move number to -1, fires a teleport trigger and schedules the next
 * pick after a random 1 to 5 seconds. A pick never repeats the move before it, and it only sets
 * the animator's move integer, plus the repeat count for the dash. Each attack uses DOTween tweens
 * and delayed calls, with a loop that reschedules itself until a finishing method kills or cancels
 * it. The attacks share the fixed positions and current index, the light transforms and the
 * RepeatAttack animator flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class TeslaBoss : BossBehaviour
{
    /// <summary>
    /// The explicit values matter because moves are stored and compared as ints, cast back in
    /// NextMovemment and PrepareMovemment, and sent to the animator's CurrentMovemment integer.
    /// </summary>
    private enum TeslaBossMovemment
    {
        ElectrifiedDash = 0, HalfCircleAttack = 1, ElectrifiedWall = 2, ElectricBalls = 3
    }

    /// <summary>
    /// The full move set; NextMovemment copies it on each pick, so removing the last move never
    /// shrinks this list.
    /// </summary>
    private List<TeslaBossMovemment> posibleMoves = new List<TeslaBossMovemment>() { TeslaBossMovemment.ElectrifiedDash, TeslaBossMovemment.HalfCircleAttack, TeslaBossMovemment.ElectrifiedWall, TeslaBossMovemment.ElectricBalls};
    private List<TeslaBossMovemment> currentPosibleMoves;

    /// <summary>
    /// The move that ran before the current one. It starts at 0 and OnMovemmentEnded stores only
    /// values other than -1, so the very first pick can never be ElectrifiedDash.
    /// </summary>
    private int _lastCurrentMovemment;

    private int _currentMovement = 0;
    /// <summary>
    /// Every assignment is also pushed to the animator once it exists, so the animator sees the
    /// same number the code uses, including -1 between moves.
    /// </summary>
    private int currentMovemment
    {
        get
        {
            return _currentMovement;
        }
        set
        {
            _currentMovement = value;

            if (enemyAnimator != null)
            {
                enemyAnimator.SetInteger("CurrentMovemment", _currentMovement);
            }

        }
    }

    [Header("TeslaBoss")]
    public List<Transform> fixedMovePositions;

    private Transform target;
    private Rigidbody2D body;

    public SpriteRenderer fade;

    private Rect bounds;
    private float isInFixedPointDistance = 10;

    /// <summary>
    /// Limits in seconds of the random pause before the next pick; the float Random.Range returns a
    /// value from 1 to 5.
    /// </summary>
    private float betweenMovesTime = 1f;
    private float betweenMovesMax = 5f;

    /// <summary>
    /// -1 means no fixed point has been chosen yet, which makes GetRandomPos pick from the whole
    /// list instead of avoiding the current point.
    /// </summary>
    private int currentFixedPositionIndex = -1;

    private void StartAttackingPlayer()
    {
        // Must run first, because it creates the body, the balls and the ball beams that the ball
        // attack later indexes.
        InitializeBoss();

        enemyState = EnemyState.PursuingPlayer;
        StartTargetingPlayer();
        AllowEnemyMovement();
        currentMovemment = -1;
        // The first pick is not immediate: after 1 second OnMovemmentEnded teleports the boss and
        // schedules NextMovemment.
        Invoke("OnMovemmentEnded", 1f);
        target = heroMerchantTransform;
        CameraManager.Instance.SetSecondaryFollowTarget(transform, 1f, 300f);
    }

    private void InitializeBoss()
    {
        DungeonBossRoom bossRoom = DungeonManager.Instance.bossRoom;
        // Rect built from the room's center and size; x starts at the room's left edge, and y
        // starts at the room's lower edge shifted up by 180.
        bounds = new Rect(bossRoom.transform.position.x - bossRoom.size.x / 2, bossRoom.transform.position.y + 180 - bossRoom.size.y / 2, bossRoom.size.x, bossRoom.size.y);

        body = GetComponent<Rigidbody2D>();

        ballsToRay = new Dictionary<Transform, LightningBeamMesh>();

        balls = new List<Transform>();
        // Creates one ball and one beam per numberOfBalls. Each ball's transform is the dictionary
        // key for its beam, and the ball's hit detector reports to this boss object.
        for (int i = 0; i < numberOfBalls; i++)
        {
            var ball = Instantiate(electricBallPrefab, electricBallContainer);
            ball.SetActive(false);

            ball.GetComponent<EnemyAttackCollisionDetection>().gameObjectToAdvise = gameObject;

            var ray = Instantiate(electricBallRayPrefab, electricBallContainer);
            balls.Add(ball.transform);
            ballsToRay[ball.transform] = ray.GetComponent<LightningBeamMesh>();
        }
    }

    private void OnMovemmentEnded()
    {
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("fluxAttackVibrationIntensity"), Constants.GetFloat("fluxAttackVibrationDuration"), false);
        // Clears any other pending call, so only one end runs at a time.
        CancelInvoke("OnMovemmentEnded");
        // Only real moves are remembered; ending from the -1 state, as on the first call, keeps
        // the previous value.
        if (currentMovemment != -1)
        {
            _lastCurrentMovemment = currentMovemment;
        }
        currentMovemment = -1;
        Invoke("NextMovemment", UnityEngine.Random.Range(betweenMovesTime, betweenMovesMax));
        JumpToRandomFixedPoint();
    }

    private void NextMovemment()
    {
        // Removing the last move leaves three choices; for example, after ElectricBalls (3) the
        // pick is among 0, 1 and 2.
        currentPosibleMoves = new List<TeslaBossMovemment>(posibleMoves);

        currentPosibleMoves.Remove((TeslaBossMovemment)_lastCurrentMovemment);

        CancelInvoke("NextMovemment");
        currentMovemment = (int)(currentPosibleMoves.GetRandom());
        PrepareMovemment();
    }

    private void PrepareMovemment()
    {
        TeslaBossMovemment move = (TeslaBossMovemment)currentMovemment;

        switch (move)
        {
            // Only the dash needs setup here: it refills the counter that ElectrifiedDash counts
            // down, for example to 30 with the default dashMoves.
            case TeslaBossMovemment.ElectrifiedDash:
                currentDashMoves = dashMoves;
                break;
            case TeslaBossMovemment.HalfCircleAttack:
                break;
            case TeslaBossMovemment.ElectrifiedWall:
                break;
            case TeslaBossMovemment.ElectricBalls:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns false only during the dash (0); between moves (-1) and during every other attack the
    /// boss can be confused.
    /// </summary>
    public override bool CanGetConfused()
    {
        return currentMovemment != 0;
    }

    public override void OnAppliedConfusedEffect()
    {

    }

    public override void OnCancelConfusedEffect()
    {

    }

    public override void ChooseAndApplyAction()
    {

    }

    private void JumpToRandomFixedPoint()
    {
        // Only fires the animator trigger; TeleportToRandomFixedPoint changes the position.
        enemyAnimator.SetTrigger("Teleport");

    }

    public void TeleportToRandomFixedPoint()
    {
        GetRandomPos();

        // Moves instantly, with no tween, to the point GetRandomPos has just chosen.
        transform.position = fixedMovePositions[currentFixedPositionIndex].position;
    }

    private void OnPositionReached()
    {
        // Stops any drift, goes idle and schedules the next pick with the same random 1 to 5
        // second pause as OnMovemmentEnded.
        body.velocity = Vector2.zero;
        enemyState = EnemyState.Idle;

        CancelInvoke("OnPositionReached");
        Invoke("NextMovemment", UnityEngine.Random.Range(betweenMovesTime, betweenMovesMax));
    }

    /// <summary>
    /// Picks an index away from the current one. A draw r from 0 to count-4 is shifted by 3 when it
    /// is at or past current-1, or by 1 when the current index is the last. With 8 points and
    /// current 2, r ranges over 0..4: r 0 stays 0 and r 1..4 become 4..7, so 1, 2 and 3 are
    /// excluded. With current 7, r 0..4 becomes 1..5.
    /// </summary>
    private void GetRandomPos()
    {
        int countOfMovePositions = fixedMovePositions.Count;
        if (currentFixedPositionIndex >= 0)
        {
            var lastRandomIndex = countOfMovePositions - 3;
            // Because r is at most count-4, r+3 is at most count-1, so the modulo below never
            // wraps.
            var secondRandomIndex = UnityEngine.Random.Range(0, lastRandomIndex);


            if (secondRandomIndex >= currentFixedPositionIndex
                || (currentFixedPositionIndex > 0 && secondRandomIndex >= currentFixedPositionIndex - 1))
            {
                secondRandomIndex = (secondRandomIndex + 3) % countOfMovePositions;
            }
            // last
            else if (currentFixedPositionIndex + 1 >= countOfMovePositions)
            {
                secondRandomIndex = (secondRandomIndex + 1) % countOfMovePositions;
            }

            currentFixedPositionIndex = secondRandomIndex;
        }
        else
        {
            // First placement: any index from 0 to count-1.
            currentFixedPositionIndex = UnityEngine.Random.Range(0, countOfMovePositions);
        }
    }

    [Header("Electric Dash")]
    public int dashMoves = 30;
    public float dashDistance = 300;

    /// <summary>
    /// Dashes left in the current chain; PrepareMovemment sets it, and each dash decrements it
    /// once.
    /// </summary>
    private int currentDashMoves;

    public ParticleSystem dashAdvisor;
    /// <summary>
    /// Picks the next point before the dash reads it, because ElectrifiedDash uses
    /// currentFixedPositionIndex as set here; without this step the dash would reuse the previous
    /// target. The warning particles start 50 units below the boss and slide over 1 s to 50 units
    /// below the target. The dash itself fires at 0.8 s.
    /// </summary>
    public void PrepareDash()
    {
        Vector3 offset = Vector2.down * 50;

        GetRandomPos();

        Vector2 position = fixedMovePositions[currentFixedPositionIndex].position;

        dashAdvisor.transform.position = transform.position + offset;
        dashAdvisor.Play();
        dashAdvisor.transform.DOMove(fixedMovePositions[currentFixedPositionIndex].position + offset, 1);

        DOVirtual.DelayedCall(0.8f, delegate
        {

            dashAdvisor.Stop();
            ElectrifiedDash();
        });

        enemyAnimator.SetBool("RepeatAttack", true);
    }

    public void ElectrifiedDash()
    {
        Vector2 position = fixedMovePositions[currentFixedPositionIndex].position;
        // Turns the lights along the vector from the target point back to the boss.
        halfCircleAttackLights.eulerAngles = Vector3.forward * Extensions.GetAngleFromVector(Vector3.right, transform.position - (Vector3)position);
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxAttackVibrationIntensity"), Constants.GetFloat("fluxAttackVibrationDuration"));
        // SetUpdate(false) keeps the move on scaled time, and the elastic ease overshoots around
        // the target.
        transform.DOMove(position, 1).SetEase(Ease.InOutElastic).SetUpdate(false);

        // The chain continues halfway through the 1 s move, so each dash takes about 1.3 s (0.8 s
        // warning plus 0.5 s). When the counter reaches 0 the flag drops and the chain ends. A
        // counter that starts at 0 or 1 gives a single dash.
        DOVirtual.DelayedCall(0.5f, delegate
        {
            currentDashMoves--;
            if (currentDashMoves > 0)
            {
                enemyAnimator.SetBool("RepeatAttack", true);

                PrepareDash();
            }
            else
            {
                enemyAnimator.SetBool("RepeatAttack", false);
            }
        });

        MasterAudio.PlaySound("tesla_dungeon_boss_dash", 1);
    }

    [Header("HalfCircleAttack")]
    public LightningBeam halfCircleAttack;
    public Transform halfCircleAttackLights;
    public Transform halfCircleAttackBeamStart;

    public void PrepareHalfCirlcleAttack()
    {
        // The start angle is 90 degrees before the player's direction, wrapped into 0..360, so the
        // 180 degree sweep is centered on the player. For a player at 30, the start is 300 and the
        // sweep ends at (300+180)%360 = 120.
        startAngle = Extensions.GetAngleFromVector(Vector2.right, heroMerchantTransform.position - transform.position);
        startAngle -= 90;

        if (startAngle < 0)
        {
            startAngle += 360;
        }

        halfCircleAttackLights.eulerAngles = Vector3.forward * startAngle;
        halfCircleAttackBeamStart.eulerAngles = Vector3.forward * startAngle;
    }



    /// <summary>
    /// Width of the hit box laid along the beam.
    /// </summary>
    private float halfCircleAttackSize = 16;

    private float startAngle;

    /// <summary>
    /// The beam turns 180 degrees in 0.9 s after a 0.2 s delay, so the attack lasts 1.1 s. Each
    /// tween step puts the beam's start point 95 units from the boss along the current angle and
    /// turns both light transforms to match; completion ends the attack.
    /// </summary>
    public void HalfCircleAttack()
    {
        halfCircleAttack.StartBeamAttack();
        halfCircleAttack.angle = startAngle;

        float angle = 0;

        DOTween.To(() => angle, (newAngle) =>
        {
            angle = newAngle;
            halfCircleAttack.angle = (startAngle + angle) % 360;
            halfCircleAttack.mesh.Begin.localPosition = Extensions.GetVectorFromAngle(halfCircleAttack.angle, false) * 95;

            halfCircleAttackLights.eulerAngles = Vector3.forward * halfCircleAttack.angle;

            halfCircleAttackBeamStart.eulerAngles = Vector3.forward * halfCircleAttack.angle;

        }, 180, 0.9f).SetDelay(0.2f).OnComplete(() =>
        {
            EndHalfCircleAttack();
        }).SetUpdate(false);

        // The hit check starts after 0.1 s and then repeats every 0.02 s. EndHalfCircleAttack
        // kills the stored tween, so the tween reference has to be kept up to date each loop.
        halfCircleDelayedCall = DOVirtual.DelayedCall(0.1f, () =>
        {
            WhileHalfCircleAttack();
        });
    }

    /// <summary>
    /// Handle to the pending hit check. It always holds the latest one, so killing it stops the
    /// loop.
    /// </summary>
    private Tween halfCircleDelayedCall;

    private void WhileHalfCircleAttack()
    {
        Vector2 size = Vector2.one;
        Vector3 endPosition = halfCircleAttack.mesh.End.position;

        // The box runs from the boss to the beam's end. With the boss at (0,0) and the end at
        // (100,0), it is 100 by 16, centered on (50,0) and turned by the angle of that line.
        size.x = Mathf.Abs(Vector2.Distance(transform.position, endPosition));
        size.y = halfCircleAttackSize;

        // Only colliders on the Default layer are tested.
        LayerMask layerMask = 1 << LayerMask.NameToLayer("Default");

        var colliders = Physics2D.OverlapBoxAll((transform.position + endPosition) * 0.5f, size, Extensions.GetAngleFromVector(Vector2.right, transform.position - endPosition), layerMask);

        if (colliders != null && colliders.Length > 0)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                // At most one hit per check, however many player colliders overlap; the checks
                // repeat every 0.02 s while the beam runs.
                if (colliders[i].tag == "Player")
                {
                    AttackHit(HeroMerchant.Instance.gameObject);
                    break;
                }
            }
        }

        halfCircleDelayedCall = DOVirtual.DelayedCall(0.02f, () =>
         {
             WhileHalfCircleAttack();
         });
    }



    private void EndHalfCircleAttack()
    {
        // Without this kill, the check loop would keep rescheduling itself after the beam ends.
        halfCircleDelayedCall.Kill();
        halfCircleAttack.EndBeamAttack();
    }

    [Header("ElectrifiedWave")]
    public PolygonCollider2D electrifiedWaveCollider;

    public ParticleSystem electrifiedWaveAdvisor;

    public List<ParticleSystem> electrifiedWaveEffects;

    /// <summary>
    /// Width in degrees of the gap left open in the wave; 360 minus this value is the arc of both
    /// the particles and the collider.
    /// </summary>
    public float electrifiedWaveSafeAngle = 30;

    public float electrifiedWaveRadius = 300;

    /// <summary>
    /// The advise step sets this, and the attack and the collider rebuild read it, so the advise
    /// must run first.
    /// </summary>
    private float safeDirectionAngle;

    public void ElectrifiedWaveAdvise()
    {
        // Aims the gap near the player with an integer offset from -30 to 29 degrees. For example,
        // a player at 90, an offset of 0 and the default gap of 30 turn the advisor to 75 and give
        // it a 330 degree arc.
        safeDirectionAngle = Extensions.GetAngleFromVector(Vector2.right, heroMerchantTransform.position - transform.position) + UnityEngine.Random.Range(-30, 30);

        electrifiedWaveAdvisor.transform.localEulerAngles = Vector3.forward * (safeDirectionAngle - electrifiedWaveSafeAngle * 0.5f);

        electrifiedWaveAdvisor.Play();

        ParticleSystem.ShapeModule shapeModule = electrifiedWaveAdvisor.shape;
        ParticleSystem.EmissionModule emissionModule = electrifiedWaveAdvisor.emission;

        shapeModule.arc = 360 - electrifiedWaveSafeAngle;
        enemyAnimator.SetBool("RepeatAttack", true);
    }

    public void ElectrifiedWaveAttack()
    {
        float discoAttackTime = 1.5f;
        float discoAttackDuration = 2.5f;
        float especificEmissionValue = 1500;
        // Each wave effect grows its radius from 0 to electrifiedWaveRadius and its emission
        // multiplier from 1 to 1500 over 1.5 s. The module structs are handles into the particle
        // system, so writing through these copies changes it.
        foreach (var wave in electrifiedWaveEffects)
        {
            wave.transform.localEulerAngles = Vector3.forward * (safeDirectionAngle - electrifiedWaveSafeAngle * 0.5f);
            wave.Play();

            ParticleSystem.ShapeModule shapeModule = wave.shape;
            ParticleSystem.EmissionModule emissionModule = wave.emission;

            shapeModule.radius = 0;
            shapeModule.arc = 360 - electrifiedWaveSafeAngle;

            emissionModule.rateOverTimeMultiplier = 1;

            DOTween.To(() => { return shapeModule.radius; },
                                  (value) =>
                                  {
                                      // Every effect writes the same value here, and the collider
                                      // rebuild reads it.
                                      currentWaveRadius = value;
                                      shapeModule.radius = value;
                                  }, electrifiedWaveRadius, discoAttackTime).SetEase(Ease.InOutSine).SetUpdate(false);

            DOTween.To(() => { return emissionModule.rateOverTimeMultiplier; },
                                 (value) =>
                                 {

                                     emissionModule.rateOverTimeMultiplier = value;
                                 }, especificEmissionValue, discoAttackTime).SetEase(Ease.InOutSine).SetUpdate(false);

        }

        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxAttackVibrationIntensity"), Constants.GetFloat("fluxAttackVibrationDuration"));

        // Finishes after the 1.5 s growth plus 2.5 s at full size, 4 s in all.
        DOVirtual.DelayedCall(discoAttackTime + discoAttackDuration, delegate
        {
            ElectrifiedWaveAttackFinished();
        });

        // Starts the collider rebuild now, while the radius is still 0, so the hit area grows in
        // 0.2 s steps behind the particles.
        WhileElectrifiedWaveAttack();
    }

    private float currentWaveRadius;

    private Tween whileElectrifiedWaveAttack;

    private void WhileElectrifiedWaveAttack()
    {
        // Builds a fan-shaped polygon: the origin, 20 edge points, then the origin again, 22
        // points in all. With the default gap of 30 and a safe angle of 90, the edge starts at 75
        // and adds 17.25 degrees (345/20) 18 times, reaching 25.5 after the wrap. It then closes
        // at 45, leaving 45 to 75 open.
        List<Vector2> path = new List<Vector2>();

        int divisionOfAttack = 20;

        Vector2 vectorDistance = Vector2.right * currentWaveRadius;
        float currentRotation = safeDirectionAngle - electrifiedWaveSafeAngle * 0.5f;

        path.Add(Vector2.zero);

        path.Add(vectorDistance.Rotate(currentRotation));

        float sub = 360 - electrifiedWaveSafeAngle + electrifiedWaveSafeAngle * 0.5f;

        float degreesPerAttackDivision = sub / divisionOfAttack;

        for (int i = 0; i < divisionOfAttack - 2; i++)
        {
            currentRotation = (currentRotation + degreesPerAttackDivision) % 360;
            path.Add(vectorDistance.Rotate(currentRotation));
        }

        currentRotation = (safeDirectionAngle - electrifiedWaveSafeAngle * 0.5f - electrifiedWaveSafeAngle) % 360;

        path.Add(vectorDistance.Rotate(currentRotation));
        path.Add(Vector2.zero);

        // Replaces path 0 on every call, so the hit area follows the current radius.
        electrifiedWaveCollider.SetPath(0, path.ToArray());

        // Reschedules itself every 0.2 s until ElectrifiedWaveAttackFinished kills the stored
        // handle.
        whileElectrifiedWaveAttack = DOVirtual.DelayedCall(0.2f, delegate
        {
            WhileElectrifiedWaveAttack();
        });
    }

    private void ElectrifiedWaveAttackFinished()
    {
        // Clearing the points removes the hit area right away, before the repeating rebuild is
        // stopped.
        electrifiedWaveCollider.points = null;

        whileElectrifiedWaveAttack.Kill();
        foreach (var wave in electrifiedWaveEffects)
        {
            wave.Stop();
        }
        enemyAnimator.SetBool("RepeatAttack", false);
    }

    [Header("ElectricBalls")]
    public Transform electricBallContainer;
    public GameObject electricBallPrefab;
    public GameObject electricBallRayPrefab;

    public int numberOfBalls;
    public float ballRadius;
    /// <summary>
    /// Current distance of the balls from the boss. It starts at 80 in ElectricBallsAttack, and
    /// each tick and each collision box read it.
    /// </summary>
    private float currentBallRadius = 100;
    private float electricBallsTime = 5;

    /// <summary>
    /// Start angle in degrees of the ball ring; it is reset to 0 at each attack and advanced by 2
    /// each tick.
    /// </summary>
    private float electricBallsIncremmentRadius;

    private List<Transform> balls;
    private Dictionary<Transform, LightningBeamMesh> ballsToRay;

    /// <summary>
    /// Needs the balls from InitializeBoss. The radius grows from 80 to ballRadius over 5 s, then
    /// holds for electricBallsTime (5 s) before finishing, 10 s in all. With 6 balls the balls sit
    /// 60 degrees apart, and each beam runs from 80 units out from the boss to its ball.
    /// </summary>
    public void ElectricBallsAttack()
    {
        enemyAnimator.SetBool("RepeatAttack", true);
        electricBallsIncremmentRadius = 0;

        float raycastLenght = 80;
        currentBallRadius = raycastLenght;

        DOTween.To(() => currentBallRadius, (radius) =>
        {
            currentBallRadius = radius;
        }, ballRadius, 5).OnComplete(() => DOVirtual.DelayedCall(electricBallsTime, () =>
        {
            ElectricBallsAttackFinished();
        })).SetUpdate(false);

        float degreePerBall = 360f / numberOfBalls;

        float angle = electricBallsIncremmentRadius;

        halfCircleAttackLights.eulerAngles = Vector3.forward * angle;
        halfCircleAttackBeamStart.eulerAngles = Vector3.forward * angle;

        for (int i = 0; i < balls.Count; i++)
        {
            Vector2 direction = angle.GetVectorFromAngle(false);
            var ball = balls[i];
            ball.gameObject.SetActive(true);
            ball.transform.localPosition = direction * currentBallRadius;
            angle += degreePerBall;

            LightningBeamMesh lightningBeamMesh = ballsToRay[ball];

            // The beam object itself sits at the camera; only its begin and end points follow the
            // boss and the ball.
            ballsToRay[ball].transform.position = CameraManager.Instance._camera.transform.position;
            lightningBeamMesh.Begin.transform.position = transform.position + (Vector3)direction * raycastLenght;
            lightningBeamMesh.End.transform.position = ball.transform.position;
            lightningBeamMesh.isEnabled = true;
        }

        WhileElectricBallsAttack();
    }


    private void WhileElectricBallsAttack()
    {
        float raycastLenght = 80;

        float degreePerBall = 360f / numberOfBalls;

        // Each tick places every ball at its angle from the shared start angle, checks its spoke
        // for the player and redraws its beam. The start angle then gains 2 degrees, about 100
        // degrees per second at one tick per 0.02 s.
        float angle = electricBallsIncremmentRadius;

        halfCircleAttackLights.eulerAngles = Vector3.forward * angle;
        halfCircleAttackBeamStart.eulerAngles = Vector3.forward * angle;

        for (int i = 0; i < balls.Count; i++)
        {
            Vector2 direction = angle.GetVectorFromAngle(false);
            var ball = balls[i];
            ball.transform.localPosition = direction * currentBallRadius;
            CheckCollision(angle);
            angle = (angle + degreePerBall) % 360;

            //ray
            LightningBeamMesh lightningBeamMesh = ballsToRay[ball];

            ballsToRay[ball].transform.position = CameraManager.Instance._camera.transform.position;
            lightningBeamMesh.Begin.transform.position = transform.position + (Vector3)direction * raycastLenght;
            lightningBeamMesh.End.transform.position = ball.transform.position;
        }

        electricBallsIncremmentRadius += 2;

        // Loops through Invoke until ElectricBallsAttackFinished cancels it by name.
        Invoke("WhileElectricBallsAttack", 0.02f);
    }

    /// <summary>
    /// Tests a box along one spoke from the boss. With radius 80 at angle 0, the box is 80 by 16
    /// and centered 40 units out along the angle. Each ball checks on its own, so several hits can
    /// be reported in one tick.
    /// </summary>
    private void CheckCollision(float angle)
    {
        LayerMask layerMask = 1 << LayerMask.NameToLayer("Default");

        Vector2 size = Vector2.one;
        size.x = currentBallRadius;
        size.y = 16;

        var colliders = Physics2D.OverlapBoxAll(transform.position + angle.GetVectorFromAngle(false) * currentBallRadius * 0.5f, size, angle, layerMask);

        if (colliders != null && colliders.Length > 0)
        {

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].tag == "Player")
                {

                    AttackHit(HeroMerchant.Instance.gameObject);
                    break;
                }
            }
        }

    }

    private void ElectricBallsAttackFinished()
    {
        // Cancelling first means no tick moves hidden balls or reports hits after the attack ends.
        CancelInvoke("WhileElectricBallsAttack");

        for (int i = 0; i < balls.Count; i++)
        {
            var ball = balls[i];
            ball.gameObject.SetActive(false);
            LightningBeamMesh lightningBeamMesh = ballsToRay[ball];
            lightningBeamMesh.isEnabled = false;
        }

        enemyAnimator.SetBool("RepeatAttack", false);
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);

        if (newValue <= 0)
        {

        }
    }

    public void OnEndedBossDieAnimation()
    {
        GUIManager.Instance.canOpenPause = true;
        EndedBossDieAnimation();
    }

    protected override void OnDeath()
    {
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"), true);
        MasterAudio.PlaySound("boss_kill_stinger", 1);
        GUIManager.Instance.Flash(Color.white, 0.25f);
        enemyAnimator.speed = 1;
        // Stops a pending move end or position reach from scheduling another move.
        CancelInvoke("OnMovemmentEnded");
        CancelInvoke("OnPositionReached");
        enemyAnimator.SetTrigger("Death");
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        GUIManager.Instance.PreventPanelChange();
        HeroMerchant.Instance.canUsePendant = false;

        GUIManager.Instance.canOpenPause = false;
        // The camera drops the second target and follows the boss alone.
        CameraManager.Instance.SetSecondaryFollowTarget(null, 0, 0);
        CameraManager.Instance.SetFollowTarget(this.transform);
        FadeWhite(0.6f);
        canMove = false;
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.PreventPanelChange();
        HeroStatistics.Instance.RegisterTeslaBossesDeath();
        EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("DEFEAT_TECH_BOSS");
        // Compares the weapon in the equipped set by its name.
        bool equipedWeaponIsBroom = HeroMerchant.Instance.heroMerchantInventory.GetWeaponSetWeapon(HeroMerchant.Instance.heroMerchantInventory.GetEquippedWeaponSet()).weaponMaster.name == "Broom Spear";
        // The broom stat advances only when it is exactly 3: 3 becomes 4, and any other value is
        // left as it is.
        if (equipedWeaponIsBroom && EvsaLin.Platforms.Platform.Achievements.GetStatValue("BOSSES_KILLED_BROOM") == 3)
        {
            EvsaLin.Platforms.Platform.Achievements.AddToStatValue("BOSSES_KILLED_BROOM", 1);
        }
    }

    public void VibrateOnFluxAwake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxAppearVibrationIntensity"), Constants.GetFloat("fluxAppearVibrationDuration"));
    }

    public void VibrateOnFluxAwakeRay()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxAppearRayVibrationIntensity"), Constants.GetFloat("fluxAppearRayVibrationDuration"));
    }

    public void StartVibrationOnFluxDeath()
    {
        HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("fluxDeathVibrationIntensity"), Constants.GetFloat("fluxDeathVibrationIntensity"));
    }
    public void StopVibrationOnFluxDeath()
    {
        HeroMerchant.Instance.heroMerchantController.StopVibration();
    }

    public void VibrateOnFluxDeathHit()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxDeathHitVibrationIntensity"), Constants.GetFloat("fluxDeathHitVibrationDuration"));
    }

    public void VibrateOnFluxAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxAttackVibrationIntensity"), Constants.GetFloat("fluxAttackVibrationDuration"));
    }
    public void VibrateOnWeakFluxAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fluxWeakAttackVibrationIntensity"), Constants.GetFloat("fluxWeakAttackVibrationDuration"));
    }

    public override void StartWakeAnimation()
    {
        enemyAnimator.SetTrigger("StartWakeAnimation");
        SetBossHealthBar();
    }

    public void OnEndedBossStartAnimation()
    {
        GUIManager.Instance.canOpenPause = true;
        GUIManager.Instance.AllowPanelChange();
        CameraManager.Instance.followTarget = HeroMerchant.Instance.gameObject;
        EndedBossStartAnimation();
        // The fight begins only after the start animation; this call is the entry point of the
        // move loop.
        StartAttackingPlayer();

    }

    public void FadeIn()
    {
        fade.DOFade(1, 0.2f);
    }

    public void FadeOut()
    {
        fade.DOFade(0, 0.2f);
    }

    public override void AttackHit(GameObject other)
    {
        // Hits are passed on only while the boss is alive, so hit checks still looping after death
        // do nothing.
        if (enemy.enemyStats.isAlive)
        {
            base.AttackHit(other);
        }

    }
}
