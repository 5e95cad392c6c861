/*
 * Runs a dungeon boss encounter from first entry to exit portal. Start reads the save slot to
 * decide whether this culture's boss is already beaten; if not, it hooks the boss's
 * start-animation and death events and begins tracking a no-damage run, otherwise it hides the
 * boss and chest. The awaken sequence pans the camera to the boss and locks the hero until the
 * boss's start animation ends. Boss death plays a key-flight cutscene, then pans to the unlocked
 * chest, and closing the chest opens a portal and pans to it. These steps are chained through
 * Invoke by method name and DOTween delays, so renaming those methods or changing durations shifts
 * the whole timeline.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;
using DG.Tweening;

public class DungeonBossRoom : DungeonRoom 
{
	public delegate void OnPlayerAction();

    [Header("BossRoom")]
    public int YOffset;

	public BossBehaviour Boss;
	public Transform BossHolder;
    public Transform playerBossRoomDestinyPoint;

    public DungeonBossRoomEnterDoor bossRoomEnterDoor;
    public DungeonBossRoomExitDoor southDoor;

    public GameObject enterRoomPrefab;

    public Chest bossChest;
	public GameObject bossKeyPrefab;

	/// <summary>
	/// Key instance created by PlayKeyObtainAnimation; the delayed tween callback destroys it.
	/// </summary>
	private GameObject bossKey;

    public Sprite darkLayer;

    public Transform portalDoor;

    public OnPlayerAction OnPlayerEnteredRoom;
    public OnPlayerAction OnPlayerExitRoom;

    [Header("Golem")]
    public List<GolemKingRockBehaviour> rocksToChest;
    public Collider2D chestUpperAreaCollider;

    [Header("Desert")]
    public ParticleSystem mainChestParticles;
    public ParticleSystem secondaryChestParticles;
    public GameObject mainChestCollider;

    [Header("Tech")]
    public Animator upperBarrier;
    public Animator lowerBarrier;

    /// <summary>
    /// Makes StartCameraMoveToPortal run only once per room instance.
    /// </summary>
    private bool isPortalOpened;

    /// <summary>
    /// Set true in Start when the boss is live; the first damage the hero takes clears it, and
    /// InternalOnBossDeath reads it to grant the perfect-fight achievement.
    /// </summary>
    private bool perfectBoss;

    /// <summary>
    /// Seconds the camera takes to settle on the chest in ChestToFollowInFixedTime.
    /// </summary>
    private float cameraMoveDuration = 1;
    private float cameraFollowPlayerPortalTime = 2.8f;
    private float cameraFollowPlayerChestTime = 1.8f;

    public void Start()
    {
        InitializeRoom();

        // Culture values index a bitmask, so a culture whose enum value is 3 tests bit 8 (2^3).
        // The boss also counts as beaten when it is the culture defeated in the current run but
        // not yet saved.
        bool culturePendantAlreadyObtained =
            (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)roomInfo.culture)) > 0
        || GameManager.Instance.bossDefeatedCulture == roomInfo.culture;
        
        if (!culturePendantAlreadyObtained)
        {
            Boss.enemy.enemyRoom = this;
            Boss.OnBossEndedStartAnimation += BossStartAnimationEnded;
            Boss.OnBossDeath += InternalOnBossDeath;
            foreach (GolemKingRockBehaviour rock in rocksToChest)
            {
                rock.PlayRockAnimationAfterTime(0.1f);
            }
            perfectBoss = true;
            // Static event, so the handler must be removed on the first hit and again in OnDestroy
            // to avoid calls into a destroyed room.
            HeroMerchant.OnDealedDamage += OnHeroDamaged;
        } 
        else 
        {
            if(chestUpperAreaCollider)
            {
                chestUpperAreaCollider.enabled = false;
            }

            Boss.gameObject.SetActive(false);
            bossChest.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes itself, so only the first hit counts and later damage costs nothing.
    /// </summary>
    private void OnHeroDamaged(float damage, string enemy)
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectBoss = false;
    }

    [ContextMenu("Start")]
    public override void EnterRoom()
    {
        // Keeps the base room's enemies-defeated handler from opening the doors.
        OnAllEnemiesDefeated -= OpenAllDoors;
        PolyNav2D.current.GenerateMap();
        gameObject.SetActive(true);

        // Door, chest and minimap setup runs on the first visit only; re-entering just regenerates
        // the navigation map and reactivates the room.
        if (!hasBeenVisited)
        {
            hasBeenVisited = true;

            bool culturePendantAlreadyObtained =
                (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)roomInfo.culture)) > 0
            || GameManager.Instance.bossDefeatedCulture == roomInfo.culture;

            // Unknown-culture rooms leave the south door untouched.
            if (roomInfo.culture != ItemMaster.Culture.Unknown)
            {
                if (culturePendantAlreadyObtained)
                {
                    GetSouthDoor().OpenDoor();
                }
                else
                {
                    GetSouthDoor().CloseDoor();
                }
            }
            
            if (!culturePendantAlreadyObtained)
            {
                DungeonManager.Instance.RemoveWandererFromDungeon();
            }
            
            // Paired with the removal in OnClosedBossChest, so the portal opens only once.
            bossChest.OnChestClosed += OnClosedBossChest;

            EnableRoomDoorsColliders();

            MimimapUpdateOnEnterRoom();
			
			MoonlighterAnalytics.EnterBossRoomLogEvent();
        }
    }

	/// <summary>
	/// Returns the camera and music to normal dungeon behaviour before the base exit logic runs.
	/// </summary>
	public override void ExitRoom()
	{
		CameraManager.Instance.StopFollowingTarget();
		PlaylistManager.Instance.StartDungeonPlaylist(DungeonManager.Instance.level, DungeonManager.Instance.culture);
		base.ExitRoom();
	}

	/// <summary>
	/// Called on boss death. It dims the screen, raises the hero and key above the dim layer, arcs
	/// the key toward the midpoint between the boss holder and the hero, then flies it into the
	/// hero and flashes it out. With animDuration 0.8 the key reaches the hero at 2.8 s, flashes
	/// from 6.8 s, and the HUD and camera return at 7.8 s, ending in the pan to the chest.
	/// </summary>
	public void PlayKeyObtainAnimation()
    {
        bossKey = Instantiate(bossKeyPrefab);
		// Trail length zero hides the trail during the arc; it is set to 1 when the flight to the
		// hero starts.
		bossKey.GetComponentInChildren<TrailRenderer>().time = 0;
		HUDManager.Instance.HideAll();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

		GUIManager.Instance.PreventPanelChange();

        var _fade = gameObject.AddChild("Fade",true).AddComponent<SpriteRenderer>();
		// Scaling by twice the screen size in pixels makes the dark sprite cover the whole view.
		_fade.transform.localScale = new Vector3(Screen.width*2, Screen.height*2, 0);
		_fade.sprite = darkLayer;
        _fade.color = new Color32(8, 8, 8, 200);
        _fade.transform.position = HeroMerchant.Instance.transform.position;

        // The fade sits at order 0 in the Effects layer, so the hero and the key (order 1) are
        // drawn above it.
        foreach (SpriteRenderer sprite in HeroMerchant.Instance.gameObject.GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.sortingLayerName = "Effects";
        }

        HeroMerchant.Instance.depthOrderer.forcedOrderValue = 1;
        HeroMerchant.Instance.depthOrderer.forceOrderValue = true;

        foreach (SpriteRenderer sprite in bossKey.GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.sortingLayerName = "Effects";
            sprite.sortingOrder = 1;
        }

        _fade.sortingLayerName = "Effects";
        _fade.sortingOrder = 0;

		bossKey.gameObject.SetActive(true);
        bossKey.transform.position = BossHolder.transform.position;

        CameraManager.Instance.SetFollowTarget(bossKey.transform);

		Color32 transparency = new Color32(255, 255, 255, 0);

        // From() makes the sprite fade in from fully transparent to its own colour.
        bossKey.GetComponentInChildren<SpriteRenderer>().DOColor(transparency, 1f).From();

        var heroPos = HeroMerchant.Instance.transform.position;
        var halfwayPos = (heroPos + bossKey.transform.position) * 0.5f;

        float animDuration = 0.8f;
        bossKey.transform.DOMoveX(halfwayPos.x, animDuration)
                   .SetEase(Ease.Linear);
        // Example: delay = 0.56 s and moveUpAndDownDuration = 0.24 s, so the small hop of 3.75
        // units goes up from 0.56 s to 0.68 s and back down by 0.8 s.
        float delay = animDuration * 0.7f;
        float moveUpAndDownDuration = animDuration * 0.3f;
        bossKey.transform.DOMoveY(halfwayPos.y + 3.75f, moveUpAndDownDuration*0.5f, true)
                   .SetEase(Ease.OutQuad)
                   .SetDelay(delay).SetUpdate(false);

		bossKey.transform.DOMoveY(halfwayPos.y, moveUpAndDownDuration * 0.5f, true)
				   .SetEase(Ease.InQuad)
                   .SetDelay(delay + moveUpAndDownDuration * 0.5f).SetUpdate(false);

        // The main arc: starting at once, the key rises 60 units above the midpoint of its start
        // and target heights over 0.28 s, then falls to the midpoint height over the next 0.28 s.
        bossKey.transform.DOMoveY((halfwayPos.y + bossKey.transform.position.y) * 0.5f + 60, delay*0.5f, true)
                   .SetEase(Ease.OutQuad).SetUpdate(false);

        bossKey.transform.DOMoveY(halfwayPos.y, delay * 0.5f, true)
				   .SetEase(Ease.InQuad)
                   .SetDelay(delay * 0.5f).SetUpdate(false);

		MasterAudio.PlaySound("will_found_object");


        // 2.8 s: the key rests for two seconds at the midpoint before flying 40 units above the
        // hero.
        float flyHeroDelay = animDuration + 2;
        bossKey.transform.DOMove(heroPos + Vector3.up * 40 , 1)
					.SetEase(Ease.InExpo)
					.SetDelay(flyHeroDelay);

		DOVirtual.DelayedCall(flyHeroDelay, () =>
		{
			bossKey.GetComponentInChildren<TrailRenderer>().time = 1;
			float vibrationTransition = Constants.GetFloat("usePendantVibrationIntensity");
			HeroMerchant.Instance.heroMerchantController.StartVibration(vibrationTransition, vibrationTransition);
		});
		
        // Flash material drives the key to white (_FlashAmount 0 to 1) and then fades its alpha
        // out before cleanup.
        Material flashMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
		flashMaterial.SetColor("_Color", new Color(1,1,1,1));
        flashMaterial.SetFloat("_FlashAmount", 0);

		bossKey.gameObject.GetComponent<SpriteRenderer>().material = flashMaterial;

		DOVirtual.Float(0, 1, 0.5f,
			(float f) => {
				flashMaterial.SetFloat("_FlashAmount", f);
			}).SetEase(Ease.OutSine).SetDelay(flyHeroDelay + 4);

		DOVirtual.Float(1, 0, 0.5f,
            (float f) => {
				flashMaterial.SetColor("_Color", new Color(1, 1, 1, f));
            }).SetEase(Ease.OutSine).SetDelay(flyHeroDelay + 4).SetDelay(4.5f).OnComplete(() => {
				Destroy(_fade);
				Destroy(bossKey);
                HeroMerchant.Instance.heroMerchantController.StopVibration();
            });

		// The final false argument makes this call use scaled time, so it is tied to game time.
		DOVirtual.DelayedCall(flyHeroDelay + 5, ()=>
		{
			HUDManager.Instance.ShowAll();
			StartCameraMoveToChest();

            foreach (SpriteRenderer sprite in HeroMerchant.Instance.gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                sprite.sortingLayerName = "Default";
            }
            
            HeroMerchant.Instance.depthOrderer.forceOrderValue = false;
		}, false);
    }

    /// <summary>
    /// Awakens the boss only while its culture bit is not yet in the save slot; control stays
    /// locked until the boss raises its start-animation-ended event, which calls
    /// BossStartAnimationEnded.
    /// </summary>
    public void StartBossAwakeAnimation()
    {
        
		bool culturePendantAlreadyObtained =
            (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)roomInfo.culture)) > 0;

		if (!culturePendantAlreadyObtained)
        {
            HeroMerchant.Instance.canUsePendant = false;
            StartCameraMoveToBoss();

            GUIManager.Instance.canOpenPause = true;
            GUIManager.Instance.PreventPanelChange();
            HeroMerchant.Instance.IsInCombat = true;
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            // Cancels any pending call queued by StartBossAwakeAnimationWithDelay so the awakening
            // cannot run twice.
            CancelInvoke("StartBossAwakeAnimation");
            
            Boss.StartWakeAnimation();

            if (roomInfo.culture == ItemMaster.Culture.Tech)
            {
                if(lowerBarrier)
                {
                    lowerBarrier.SetTrigger("Activate");
                }
                if(upperBarrier)
                {
                    upperBarrier.SetTrigger("Activate");
                }
            }
        }
    }

    public void StartBossPlaylist()
    {
        PlaylistManager.Instance.StartBossPlaylist(DungeonManager.Instance.culture);
    }

    /// <summary>
    /// Handler for the boss's start-animation-ended event, subscribed in Start, that gives control
    /// back to the hero and lets the boss move.
    /// </summary>
    public void BossStartAnimationEnded()
    {
        HeroMerchant.Instance.canUsePendant = true;
        AllowPlayerAndEnemyMovement();
        StartCameraFollowPlayer();
    }

    public void AllowPlayerAndEnemyMovement()
    {
        CameraFollowPlayer();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        Boss.StartMovingEnemy();
    }

    public void CameraFollowPlayer()
    {
        // Clamps the camera to this room's area (shifted by YOffset) and clears the follow target.
        CameraManager.Instance.SetArea(transform.position + Vector3.up*YOffset,size,true);
        CameraManager.Instance.SetFollowTarget(null);
    }
    
    public void StartCameraMoveToBoss()
    {
        CameraManager.Instance.MoveCamera(Boss.transform);
    }

    /// <summary>
    /// Unlocks the chest, stops the desert particles and collider, and queues
    /// ChestToFollowInFixedTime after 1.5 s, which then hands the camera back to the player.
    /// </summary>
    public void StartCameraMoveToChest()
    {
        CameraManager.Instance.MoveCamera(bossChest.transform);
        Invoke("ChestToFollowInFixedTime", 1.5f);
		bossChest.isLocked = false;
        if(mainChestParticles)
        {
            mainChestParticles.Stop();
        }
        if(secondaryChestParticles)
        {
            DOVirtual.DelayedCall(1.9f, () => 
            {
                secondaryChestParticles.Stop();
            });
        }
        if(mainChestCollider)
        {
            mainChestCollider.SetActive(false);
        }
    }

    public void StartCameraMoveToPortal()
    {
        if (!isPortalOpened)
        {
            isPortalOpened = true;
            CameraManager.Instance.MoveCamera(portal.transform);
            Invoke("StartCameraFollowPlayer", 3.5f);
        }
    }

    private void ChestToFollowInFixedTime()
    {
        var newPos = bossChest.transform.position;
        // Keeps the camera's own z so only x and y move toward the chest.
        var targetPos = new Vector3(newPos.x, bossChest.transform.position.y, CameraManager.Instance.transform.position.z);
        CameraManager.Instance.MoveTo(targetPos, cameraMoveDuration, false, false, true).SetUpdate(false);
        Invoke("StartCameraFollowPlayer", cameraFollowPlayerChestTime);
    }

    /// <summary>
    /// Jumps the camera to the portal door, then restores control after
    /// cameraFollowPlayerPortalTime.
    /// </summary>
    private void PortalToFollowInFixedTime()
    {
        CameraManager.Instance.TeleportCameraToPoint(portalDoor.gameObject,true);
        Invoke("StartCameraFollowPlayer", cameraFollowPlayerPortalTime);
    }

    /// <summary>
    /// Final step of each camera sequence: re-enables panel changes and hero input and returns the
    /// camera to the room area.
    /// </summary>
    public void StartCameraFollowPlayer()
    {
        GUIManager.Instance.AllowPanelChange();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        CameraFollowPlayer();
    }

    /// <summary>
    /// Queues StartBossAwakeAnimation after one second.
    /// </summary>
    public void StartBossAwakeAnimationWithDelay()
    {
        Invoke("StartBossAwakeAnimation", 1);
    }

    /// <summary>
    /// Death handler subscribed in Start. It reveals the chest, ends combat, starts the key
    /// cutscene, clears leftover enemies and effects, and records the culture as beaten for this
    /// run so Start and EnterRoom treat it as done.
    /// </summary>
    public virtual void InternalOnBossDeath()
    {
        HeroMerchant.Instance.canUsePendant = false;
        
        if(chestUpperAreaCollider)
        {
            chestUpperAreaCollider.enabled = false;
        }

        // Unsubscribed at once so a repeated death event cannot replay the cutscene.
        Boss.OnBossDeath -= InternalOnBossDeath;

        bossChest.gameObject.SetActive(true);
        HeroMerchant.Instance.IsInCombat = false;
        PlayKeyObtainAnimation();

        foreach (GolemKingRockBehaviour rock in rocksToChest)
        {
            rock.DestroyRockOnBossDead();
        }
        
        GameManager.Instance.bossDefeatedCulture = roomInfo.culture;

        if (roomInfo.culture == ItemMaster.Culture.Tech)
        {
            if (lowerBarrier)
            {
                lowerBarrier.SetTrigger("Deactivate");
            }

            if (upperBarrier)
            {
                upperBarrier.SetTrigger("Deactivate");
            }
        }

        DestroyMenacingInstances();

        // Only a fight with no hero damage since Start unlocks the per-culture achievement;
        // cultures without a case unlock nothing.
        if(perfectBoss)
        {
            switch(roomInfo.culture)
            {
                case ItemMaster.Culture.Golem:
                    Platform.Achievements.UnlockAchievement("PERFECT_GOLEM_BOSS");
                    break;
                case ItemMaster.Culture.Forest:
                    Platform.Achievements.UnlockAchievement("PERFECT_FOREST_BOSS");
                    break;
                case ItemMaster.Culture.Desert:
                    Platform.Achievements.UnlockAchievement("PERFECT_DESERT_BOSS");
                    break;
                case ItemMaster.Culture.Tech:
                    Platform.Achievements.UnlockAchievement("PERFECT_TECH_BOSS");
                    break;
            }
        }
    }

    /// <summary>
    /// Destroys every Enemy except the boss and breakable objects, and every AreaEffect, so nothing
    /// can hurt the hero during the cutscene.
    /// </summary>
    private void DestroyMenacingInstances()
    {
        Enemy[] enemies = FindObjectsOfType<Enemy>();
        foreach (Enemy enemy in enemies)
        {
            if (enemy != Boss.enemy && !(enemy is BreakableObject))
                Destroy(enemy.gameObject);
        }

        {
            AreaEffect[] effects = FindObjectsOfType<AreaEffect>();
            foreach (AreaEffect effect in effects)
                Destroy(effect.gameObject);
            HeroMerchant.Instance.DestroyEffects();
        }
    }

    /// <summary>
    /// Removes any existing dungeon portal before opening a new one at portalDoor, so there is
    /// never more than one.
    /// </summary>
    public void OnClosedBossChest()
    {
		bossChest.OnChestClosed -= OnClosedBossChest;
        if (GameManager.Instance._dungeonPortal) Destroy(GameManager.Instance._dungeonPortal.gameObject);
        GameManager.Instance._dungeonPortal = null;
        GameManager.Instance.OpenPortalInDungeon(portalDoor.transform.position);
		MasterAudio.PlaySound("dungeon_general_emblem_portal_open");
        StartCameraMoveToPortal();
    }

    /// <summary>
    /// Releases the static damage subscription made in Start.
    /// </summary>
    void OnDestroy()
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
    }
}
