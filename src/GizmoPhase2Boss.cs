/*
 * Runs the second phase of a boss fight. After the wake animation, an Invoke loop alternates
 * random pauses with three attack kinds, while the tentacle animators whip on their own timer.
 * OnMovemmentEnded schedules StartMovemment and picks the next kind. StartMovemment then runs the
 * hug pull-and-wave, portal or crack-spawner attack, each advanced through animator triggers and
 * the public step methods. The wave and portal counters, the chosen spawner and the pulled bodies
 * are fields shared by those steps. On death it clears other enemies and spawners, locks the hero,
 * and runs a tweened particle ramp that ends by loading the town scene.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class GizmoPhase2Boss : BossBehaviour {

	/// <summary>
	/// The field default is HugAttack, so the first pick in OnMovemmentEnded excludes it and opens
	/// with a portal or crack attack.
	/// </summary>
	enum UnknownBossMovementPhase2
	{
		HugAttack,
        PortalAttack,
        CrackAttack,
    }

	UnknownBossMovementPhase2 currentMovement;

	[Header("GizmoPhase2")]
	public float minBetweenAttackTime;
	public float maxBetweenAttacksTime;
	public Transform willExpectatorPosition;

	[Header("Tentacles")]
	public Animator leftTentacle;
	public Animator rightTentacle;

	[Header("HugAttack")]
	public int numberOfWaves;
	public PolygonCollider2D waveCircle;
	public List<ParticleSystem> waveEffects;
	/// <summary>
	/// Waves done in the current hug: reset to 0 in HugAttack, then counted and compared with
	/// numberOfWaves in WaveAttack.
	/// </summary>
	private int _numberOfWaves;


	[Header("PortalAttack")]
	public int numberOfPortals;
	public GameObject portalAttackPrefab;
	/// <summary>
	/// Portal steps in the current portal attack; the step after numberOfPortals ends it.
	/// </summary>
	private int _numberOfPortals;

	[Header("CrackAttack")]
	public EnemyWarpSpawner centerSpawner;
	public EnemyWarpSpawner left1Spawner;
	public EnemyWarpSpawner left2Spawner;
	public EnemyWarpSpawner right1Spawner;
	public EnemyWarpSpawner right2Spawner;

    [Header("DeathAnimation")]
    public ParticleSystem deathBlobAnimation;
    public ParticleSystem deathCorruptionAnimation;

	/// <summary>
	/// Attack pool that OnMovemmentEnded copies before filtering, so this list itself stays intact.
	/// </summary>
	List<UnknownBossMovementPhase2> posibleMovemments;
	/// <summary>
	/// Rigidbodies of every other Enemy, refilled at each hug start and pushed on each pull tween
	/// update.
	/// </summary>
	List<Rigidbody2D> enemyBodies;

	/// <summary>
	/// Sound of the running hug pull, kept so a new hug can stop the old one and the tween's end
	/// can fade it.
	/// </summary>
	PlaySoundResult waveAttackSound;

	/// <summary>
	/// SpawnCrack's pick from 0 to 3 and which tentacle took the center spawner; ActivateSpawn
	/// reads both later.
	/// </summary>
	int choosenSpawner;
	bool isCenterRight;
    public GizmoPhase2Boss()
	{
		posibleMovemments = new List<UnknownBossMovementPhase2> {UnknownBossMovementPhase2.HugAttack
                                                                 ,UnknownBossMovementPhase2.PortalAttack
                                                                 ,UnknownBossMovementPhase2.CrackAttack
                                                                };
		enemyBodies = new List<Rigidbody2D> { };
	}

	/// <summary>
	/// Returning false and leaving both confusion hooks empty keeps confusion from affecting this
	/// boss.
	/// </summary>
	public override bool CanGetConfused()
    {
        return false;
    }
    public override void OnAppliedConfusedEffect()
    {

    }

    public override void OnCancelConfusedEffect()
    {

    }

    /// <summary>
    /// OnMovemmentEnded after 1 s opens the attack loop. The whip loop starts after 0, 1 or 2 whole
    /// seconds, because int Random.Range excludes its maximum.
    /// </summary>
    void StartAttackingPlayer()
	{
		CancelInvoke("StartAttackingPlayer");
		this.enemyState = EnemyState.PursuingPlayer;
		this.StartTargetingPlayer();
		this.AllowEnemyMovement();
		base.Invoke("OnMovemmentEnded",1f);
		Invoke("TentaclesAttack", Random.Range(0, 3));
        CameraManager.Instance.SetSecondaryFollowTarget(this.transform, 1f, 600);
        PlaylistManager.Instance.unknownBoss1PlaylistController.StopPlaylist(false);
        PlaylistManager.Instance.unknownBoss1PlaylistController.StartPlaylist("Gizmo2BossPlaylist");
        PlaylistManager.Instance.unknownBoss1PlaylistController.PlaylistVolume = 1f;
    }

	/// <summary>
	/// StartMovemment is scheduled after a random pause between minBetweenAttackTime and
	/// maxBetweenAttacksTime. The current kind is removed from a copy before GetRandom picks, so no
	/// kind runs twice in a row.
	/// </summary>
	public void OnMovemmentEnded()
	{
		CancelInvoke("OnMovemmentEnded");
		enemyState = EnemyState.PursuingPlayer;
		Invoke("StartMovemment",Random.Range(minBetweenAttackTime, maxBetweenAttacksTime));

		var aux = new List<UnknownBossMovementPhase2>(posibleMovemments);
		aux.Remove(currentMovement);
		currentMovement = aux.GetRandom();
	}

	void StartMovemment()
	{
		CancelInvoke("StartMovemment");
		switch (currentMovement)
		{
			case UnknownBossMovementPhase2.HugAttack:
				BeginHugAttack();
				break;
			case UnknownBossMovementPhase2.PortalAttack:
				BeginPortalAttack();
				break;
			case UnknownBossMovementPhase2.CrackAttack:
				BeginCrackAttack();
				break;
		}
	}

	/// <summary>
	/// Left empty: attacks come from the Invoke cycle of OnMovemmentEnded and StartMovemment.
	/// </summary>
	public override void ChooseAndApplyAction()
	{
	}


	/// <summary>
	/// Clears pending tentacle triggers so an earlier Hug, UnHug or Attack cannot fire into the
	/// next state.
	/// </summary>
	void TentaclesReset()
	{
		leftTentacle.ResetTrigger("Hug");
		rightTentacle.ResetTrigger("Hug");
		leftTentacle.ResetTrigger("UnHug");
		rightTentacle.ResetTrigger("UnHug");

		leftTentacle.ResetTrigger("Attack");
		rightTentacle.ResetTrigger("Attack");
	}

	void TentaclesAttack()
	{
		if(enemy.enemyStats.isAlive)
		{
			// Only PortalAttack passes both checks, so whips happen only while that kind is
			// current; each whip picks one side with even odds.
			if (enemy.enemyStats.isAlive && currentMovement != UnknownBossMovementPhase2.HugAttack && currentMovement != UnknownBossMovementPhase2.CrackAttack)
			{
				MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_whip");
				TentaclesReset();
				if (Random.Range(0f, 1f) > 0.5f)
				{
					this.leftTentacle.SetTrigger("Attack");
					this.rightTentacle.ResetTrigger("Attack");
				}
				else
				{
					this.leftTentacle.ResetTrigger("Attack");
					this.rightTentacle.SetTrigger("Attack");
				}
			}
			// The loop reschedules itself every 1 to 4 s even after a skipped whip, and ends once
			// the boss is dead.
			if(enemy.enemyStats.isAlive)
			{
				Invoke("TentaclesAttack", Random.Range(1f, 4));
			}
		}
	}

	void BeginHugAttack()
	{
		if (enemy.enemyStats.isAlive)
		{
			enemyAnimator.SetTrigger("StartHugAttack");
			TentaclesReset();

			// The pull target sits 10 units below the boss.
			Vector3 whatPoint = this.transform.position - Vector3.up * 10;
			float aproach = 0;
			Enemy[] totalEnemies = GameObject.FindObjectsOfType<Enemy>();
			// Rebuilt each time so bodies spawned since the last hug are pulled too; the boss's
			// own Enemy is skipped.
			enemyBodies.Clear();
			foreach (Enemy e in totalEnemies)
			{
				if(e != this.enemy)
					enemyBodies.Add(e.GetComponent<Rigidbody2D>());
			}

			if (waveAttackSound != null)
			{
				waveAttackSound.ActingVariation.Stop();
			}
			waveAttackSound = MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_hug");

			// After a 1 s delay, aproach rises from 0 to 36 over 2.2 s. Each update pushes the
			// hero with up to 36 × 1.5 = 54 and each other body with up to 36 × 500 = 18000 toward
			// the point.
			DOTween.To(() => aproach, (value) => { aproach = value; }, 36, 2.2f).SetDelay(1f).SetEase(Ease.OutSine).OnUpdate(() => 
			{
					HeroMerchant.Instance.heroMerchantController.AddForce((whatPoint - heroMerchantTransform.position).normalized * aproach * 1.5f);
				foreach(Rigidbody2D r in enemyBodies)
					r.AddForce(((Vector2)whatPoint - r.position).normalized * aproach * 500f);
				
			}).OnComplete(()=> {
				// Fades the pull sound over 1 s, then stops it once the fade has run.
				if (waveAttackSound != null)
				{
					waveAttackSound.ActingVariation.FadeOutNow(1);
					DOVirtual.DelayedCall(1, ()=> { waveAttackSound.ActingVariation.Stop(); });
				}
			});
		}
	}

	/// <summary>
	/// Closes both tentacles and sets the wave count to 0, so WaveAttack's first call counts wave
	/// 1.
	/// </summary>
	public void HugAttack()
	{
		if(enemy.enemyStats.isAlive)
		{
			rightTentacle.SetTrigger("Hug");
			leftTentacle.SetTrigger("Hug");
			_numberOfWaves = 0;
			WaveAttack();
		}
	}

	public void DoWave()
	{
		if (enemy.enemyStats.isAlive)
		{
			// The band is 32 thick and grows over 1 s until its centre radius reaches 550 - 16 =
			// 534; its outline uses 20 angle steps.
			float time = 1;
			float torusSize = 32;
			float finalRadius = 550;
			int definition = 20;

			// Restarts every wave effect and plays the wave sound once per effect.
			foreach(ParticleSystem p in waveEffects)
			{
				ParticleSystem.ShapeModule shape = p.shape;
				p.Stop();
				p.Play();
				MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_wave");
			}

			float currentRadius = 0;

			DOTween.To(() => currentRadius, (value) => { currentRadius = value; }, finalRadius - torusSize * 0.5f, time).OnUpdate(() => 
			{
				List<Vector2> vertices = new List<Vector2>();
				List<Vector2> vertices2 = new List<Vector2>();
				float initialAngle = 180;
				// 180 / definition is integer division, giving 9 for 20, so the angles run 180,
				// 189, … 351.
				float increment = 180 / definition;
				// Inner-edge points are added in angle order and outer-edge points are inserted at
				// the front. Appending the outer list therefore walks back along the far edge and
				// closes a band; at currentRadius 100 the edges sit at 84 and 116.
				for (int i = 0; i < definition; i++)
				{
					vertices2.Add(initialAngle.GetVectorFromAngle() * (currentRadius - torusSize * 0.5f));
					vertices.Insert(0, initialAngle.GetVectorFromAngle() * (currentRadius + torusSize * 0.5f));
					initialAngle += increment;
				}
				vertices2.AddRange(vertices);
				waveCircle.points = vertices2.ToArray();
			}).OnComplete(() => {
				// Once the band finishes growing, the collider outline is cleared and the effects
				// stop with their shape radius set back to 1.
				waveCircle.points = null;

				foreach (ParticleSystem p in waveEffects)
				{
					ParticleSystem.ShapeModule shape = p.shape;
					p.Stop();
					shape.radius = 1;
				}
			});
			// The next wave step runs after 0.6 s, while this band is still growing.
			base.Invoke("WaveAttack", 0.6f);
		}
	}

	void WaveAttack()
	{
		if (enemy.enemyStats.isAlive)
		{
			// Example: with numberOfWaves = 3, counts 1 and 2 set Wave, and count 3 sets the UnHug
			// triggers instead.
			CancelInvoke("WaveAttack");
			_numberOfWaves++;
			if (_numberOfWaves >= numberOfWaves)
			{
				rightTentacle.SetTrigger("UnHug");
				leftTentacle.SetTrigger("UnHug");
				enemyAnimator.SetTrigger("UnHug");

			}
			else
				enemyAnimator.SetTrigger("Wave");
		}
	}

	void BeginPortalAttack()
	{
		enemyAnimator.SetTrigger("StartPortalAttack");
		this._numberOfPortals = 0;
	}

	public void PortalAttack()
	{
		if (enemy.enemyStats.isAlive)
		{
			// With numberOfPortals = 3, counts 1 to 3 set SpawnPortal and reschedule this method
			// 2.5 s later. Count 4 sets FinishPortalAttack and ends the chain.
			_numberOfPortals++;
			if (_numberOfPortals > numberOfPortals)
			{
				this.enemyAnimator.SetTrigger("FinishPortalAttack");
			}
			else
			{
				this.enemyAnimator.SetTrigger("SpawnPortal");
				Invoke("PortalAttack", 2.5f);
			}
		}
	}

	public void SpawnPortal()
	{
		if (enemy.enemyStats.isAlive)
		{
			// Portals go under the boss's parent, and their collision detection is pointed at this
			// boss object.
			GameObject portal = Instantiate(portalAttackPrefab, this.transform.parent);
			portal.GetComponent<EnemyAttackCollisionDetection>().gameObjectToAdvise = this.gameObject;
		}
	}

	void BeginCrackAttack()
	{
		enemyAnimator.SetTrigger("StartCrackAttack");
	}

	public void SpawnCrack()
	{
		// Int Random.Range excludes 4, giving 0 to 3. With 0 or 1 the right tentacle takes the
		// center and the left goes to side 2 or side 1. With 2 or 3 the left takes the center and
		// the right goes to side 1 or side 2.
		choosenSpawner = Random.Range(0, 4);
        MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_portal");
        if (choosenSpawner < 2)
		{
			isCenterRight = true;
			rightTentacle.SetTrigger("SpawnerCenter");
			if (choosenSpawner == 0)
			{
				leftTentacle.SetTrigger("SpawnerSide2");
			}
			else{
				leftTentacle.SetTrigger("SpawnerSide1");
			}
		}
		else
		{
			isCenterRight = false;
			leftTentacle.SetTrigger("SpawnerCenter");
			if (choosenSpawner == 3)
			{
				rightTentacle.SetTrigger("SpawnerSide2");
			}
			else{
				rightTentacle.SetTrigger("SpawnerSide1");
			}
		}
	}

	/// <summary>
	/// Receives the tentacle that is ready. The one holding the center enables centerSpawner; the
	/// other enables the side spawner matching choosenSpawner (0 left2, 1 left1, 2 right1, 3
	/// right2).
	/// </summary>
	public void ActivateSpawn(Animator tentacle)
	{
		if (enemy.enemyStats.isAlive)
		{
			if((centerSpawner != null && isCenterRight && tentacle == rightTentacle) || (!isCenterRight && tentacle == leftTentacle))
			{
				centerSpawner.Enable();
			}
			else if (choosenSpawner == 0 && left2Spawner != null)
			{
				left2Spawner.Enable();
			}
			else if (choosenSpawner == 1 && left1Spawner != null)
			{
				left1Spawner.Enable();
			}
			else if(choosenSpawner == 2 && right1Spawner != null)
			{
				right1Spawner.Enable();
			}
			else if(choosenSpawner == 3 && right2Spawner != null)
			{
				right2Spawner.Enable();
			}
		}
	}

	/// <summary>
	/// OnDisable uses this to switch every spawner off without destroying it, unlike
	/// DestroyAllSpawns in OnDeath.
	/// </summary>
	public void DeactivateAllSpawns()
	{
		left1Spawner.Disable();
		left2Spawner.Disable();
		right2Spawner.Disable();
		right1Spawner.Disable();
		centerSpawner.Disable();
	}

	public void DestroyAllSpawns()
	{
		Object.Destroy(left1Spawner);
		Object.Destroy(left2Spawner);
		Object.Destroy(right2Spawner);
		Object.Destroy(right1Spawner);
		Object.Destroy(centerSpawner);
	}

	/// <summary>
	/// Starts the damaged effect only when none is running, so rapid hits don't restart it.
	/// </summary>
	public override void HealthDecreasedWhenHit(float newValue)
	{
		if(!IsEnemyPlayingDamagedEffect())
		{
			PlayDamagedEffect();
		}
	}

	protected override void OnDeath()
	{
		enemyAnimator.speed = 1;
		// Stops the attack loop; the whip loop stops itself through its isAlive checks.
		CancelInvoke("OnMovemmentEnded");
		CancelInvoke("StartMovemment");
		this.ForbidEnemyMovement();
		// Every other EnemyBehaviour in the scene is destroyed, which clears spawned enemies.
		EnemyBehaviour[] totalEnemies = GameObject.FindObjectsOfType<EnemyBehaviour>();
		foreach (EnemyBehaviour e in totalEnemies)
		{
			if(e != this)
				Destroy(e.gameObject);
		}
        HeroMerchant.Instance.DestroyEffects();
		DestroyAllSpawns();
		HeroMerchant.Instance.heroMerchantController.ForbidMovement();
		HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
		GUIManager.Instance.PreventPanelChange();
		MasterAudio.PlaySound("boss_kill_stinger");
		enemyAnimator.SetTrigger("Death");
		leftTentacle.SetTrigger("Death");
		rightTentacle.SetTrigger("Death");
		PlaylistManager.Instance.FadeOutAllMusic(0.5f);
		HeroMerchant.Instance.canUsePendant = false;
        if(OnBossDeath != null)
        {
            OnBossDeath();
        }
        deathBlobAnimation.Play();
        deathCorruptionAnimation.Play();
		MasterAudio.PlaySound("unknown_dungeon_boss_gizmo2_death");
		StartGizmoPhase2DeathVibration();
        // EmissionModule and MinMaxCurve are structs, so the tween setter edits local copies and
        // assigns them back to rateOverTime for the change to take effect. Both systems' rate
        // rises from 0 to 500 over 10 s with an InExpo ease.
        ParticleSystem.EmissionModule blobModule = deathBlobAnimation.emission;
        ParticleSystem.MinMaxCurve blobCurve = blobModule.rateOverTime;

        ParticleSystem.EmissionModule module = deathCorruptionAnimation.emission;
        ParticleSystem.MinMaxCurve curve = module.rateOverTime;
        curve.constant = 0;
		HeroMerchant.Instance.heroMerchantController.TeleportTo(willExpectatorPosition.position);
		HeroMerchant.Instance.heroMerchantController.SetDirection(HeroMerchantController.Direction.Back);
        DOTween.To(() => curve.constant, (value) => { curve.constant = value; blobCurve.constant = value; blobModule.rateOverTime = blobCurve; module.rateOverTime = curve; }, 500,10).SetEase(Ease.InExpo).OnComplete(()=> {
            // After the ramp: colour fade over 1.5 s, room hidden and camera moved to the origin
            // at 2 s, town loaded at 3 s.
            FadeOutColor(Constants.GetColor("greenMoonlighter"), 1.5f);
            DOVirtual.DelayedCall(2, () =>
            {
                (DungeonManager.Instance.currentDungeonRoom).gameObject.SetActive(false);
                CameraManager.Instance.MoveTo(Vector3.zero, 0.1f, false, false, true);
            });
            DOVirtual.DelayedCall(3, () =>
            {
                GameManager.Instance.LoadTownSceneFromEmblemPortal();
                //Open Town
                GUIManager.Instance.fade.color = Color.black;
            });
        });
		RumbleCamera();
        FadeWhite(0.6f);
    }

	/// <summary>
	/// Moves the hero to the room's camera objective, starts all three wake animations and shows
	/// the boss health bar.
	/// </summary>
	public override void StartWakeAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.TeleportTo(this.enemy.enemyRoom.cameraObjective.position);
		enemyAnimator.SetTrigger("StartWakeAnimation");
		leftTentacle.SetTrigger("StartWakeAnimation");
		rightTentacle.SetTrigger("StartWakeAnimation");
		HUDManager.Instance.OnBossBattleStart(this);
		SetBossHealthBar();
	}

	/// <summary>
	/// Gives control back to the hero and camera before StartAttackingPlayer starts the attack and
	/// whip loops.
	/// </summary>
	public void OnEndedBossStartAnimation()
    {
		HeroMerchant.Instance.heroMerchantController.AllowMovement();
        CameraManager.Instance.followTarget = HeroMerchant.Instance.gameObject;
        StartAttackingPlayer();
        base.EndedBossStartAnimation();
    }

    /// <summary>
    /// Stops the vibration that OnDeath started.
    /// </summary>
    public override void EndedBossDieAnimation()
    {
		StopGizmoPhase2DeathVibration();
		this.ForbidEnemyMovement();
        base.EndedBossDieAnimation();
    }

    /// <summary>
    /// Tears down fight state: pending invokes, room enemies, active spawners and the animator are
    /// reset.
    /// </summary>
    private void OnDisable()
    {
		TentaclesReset();
		CancelInvoke();
		foreach (Enemy enemy in this.enemy.enemyRoom.roomEnemies)
		{
			Destroy(enemy.gameObject);
		}

		DeactivateAllSpawns();

		this.enemyAnimator.SetTrigger("Reset");
	}

	public void StartGizmoPhase2DeathVibration()
	{
		HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("gizmoPhase2DeathVibrationIntensity"), Constants.GetFloat("gizmoPhase2DeathVibrationIntensity"));
	}

	public void StopGizmoPhase2DeathVibration()
	{
		HeroMerchant.Instance.heroMerchantController.StopVibration();
	}
}
