/*
 * Singleton that tracks the dungeon's rooms and the room the hero is in, moving the camera,
 * navigation area and hero between rooms. Door transitions arrive through
 * DungeonDoor.OnLeavingRoomWithDoor at ChangeRoomTo. ChangeRoomToSpecial runs a pixelated fade
 * transition instead. Both raise OnHeroChangingRoom with the previous and the new room. After
 * generation, OnGeneratedDungeon schedules the wanderer's warning and spawn with Invoke, and
 * SpawnWanderer keeps retrying while the hero is in the initial or healing room. The class also
 * serves weighted breakable drops and a guide effect that points toward the boss room.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DungeonManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so Instance is null before any manager has woken, and the latest Awake
	/// replaces an earlier one.
	/// </summary>
	static DungeonManager _instance;

	/// <summary>
	/// Parallel to breakableObjectProbs: the name at index i pairs with the weight at index i when
	/// Awake feeds both to the weighted list.
	/// </summary>
	public List<string> breakableObjectNames = new List<string>();
	public List<float> breakableObjectProbs = new List<float>();
	WeightedList<string> _breakableObjectProbs = new WeightedList<string>();
	/// <summary>
	/// Stays empty until SetSkeletonBreakableProbs fills it, whereas the normal table is filled in
	/// Awake.
	/// </summary>
	WeightedList<string> _skeletonBreakableObjectProbs = new WeightedList<string>();

	public GameObject wandererPrefab;
	public List<DungeonRoom> dungeonRooms;
	public DungeonRoom initialDungeonRoom; //This will be the dungeon the player will start once the game has begun
	public DungeonRoom currentDungeonRoom; //This is only want we want to use
	public DungeonRoom healingDungeonRoom;
	public int totalDungeonRooms;
	public int chestCount;
	public int level;
	public int visitedDungeonRooms;
	public ItemMaster.Culture culture;
	public static event Action<DungeonRoom, DungeonRoom> OnHeroChangingRoom;
	public PolyNav2D polyNavInstance;
	public DungeonBossRoom bossRoom;
	/// <summary>
	/// The door the hero last came through. It is set by ChangeRoomTo or ChangeLastDoorUsed and
	/// used for teleports and for placing the wanderer.
	/// </summary>
	DungeonDoor lastDoorUsed;
	public DungeonBossRoomEnterDoor dungeonBoosEnterDoor;

	public DungeonRoomGenerator roomGenerator;

	public List<BreakableObjectBehaviour.BreakableObjectSkin> skeletonBreakableSkins;
	public int sleketonsDeployed = 0;

	Wanderer wanderer;

	public static DungeonManager Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Set when the wanderer spawns. While set, entering or leaving the healing room does not touch
	/// the onsen playlist.
	/// </summary>
	[HideInInspector] public bool isWandererActive;
	/// <summary>
	/// Gate for spawning the wanderer. OnGeneratedDungeon turns it on, and a spawn or
	/// RemoveWandererFromDungeon turns it off.
	/// </summary>
	public bool loadWanderer = false;

	public GameObject guidancePrefab;

	Transform _guidanceEffect = null;
	ParticleSystem _guidanceEffectParticles = null;

	/// <summary>
	/// Maps each room reached from the boss room to the door in that room that leads one step
	/// toward it. It is filled by ActivateGuide.
	/// </summary>
	Dictionary<DungeonRoom, DungeonDoor> guide;
	bool isGuideActive;

	void Awake()
	{
		roomGenerator = Resources.Load<DungeonRoomGenerator>("DungeonRoomGenerator");
		_instance = this;

		_breakableObjectProbs.SetItems(breakableObjectNames, breakableObjectProbs);
	}

	void Start()
	{
		{
			// Unless arriving through the emblem portal, the tracked room starts as the initial room.
			if (!GameManager.Instance.isSceneLoadedFromEmblemPortal && initialDungeonRoom)
			{
				currentDungeonRoom = initialDungeonRoom;
			}

			// Falls back to the initial room, or to a random listed room, when nothing assigned a
			// room before Start.
			if (!currentDungeonRoom)
			{
				if (initialDungeonRoom)
					currentDungeonRoom = initialDungeonRoom;
				else
					currentDungeonRoom = dungeonRooms.GetRandom();
			}

			if (CameraManager.Instance)
			{
				// The camera is moved with an empty callback, and PolyNav2D.current is enabled
				// only when a camera manager exists.
				CameraManager.Instance.MoveCamera(currentDungeonRoom.transform, () => { }, false);

				PolyNav2D.current.enabled = true;
			}

			if (HeroMerchant.Instance)
			{
				HeroMerchant.Instance.ChangeToDungeonModeWithReposition();
			}
		}

		GameObject guidanceEffect = !guidancePrefab ? null : Instantiate(guidancePrefab);
		if (guidanceEffect)
		{
			_guidanceEffect = guidanceEffect.transform;
			// Parented to the manager, so the effect is destroyed along with it.
			_guidanceEffect.transform.parent = transform;
			_guidanceEffectParticles = _guidanceEffect.GetComponent<ParticleSystem>();
		}
	}

	private void OnDestroy()
	{
		HeroMerchant.OnDie -= HeroMerchant_OnDie;
	}

	public void Init()
	{
		// Must be called from outside. Each call adds another subscription, and OnDestroy removes
		// one.
		HeroMerchant.OnDie += HeroMerchant_OnDie;
	}

	public void SetBreakableProbs(ICollection<string> names, ICollection<float> probs)
	{
		_breakableObjectProbs.SetItems(names, probs);
	}

	public void SetSkeletonBreakableProbs(ICollection<string> names, ICollection<float> probs)
	{
		_skeletonBreakableObjectProbs.SetItems(names, probs);
	}

	public string GetRandomBreakableDrop(bool isSkeleton)
	{
		if (isSkeleton)
			return _skeletonBreakableObjectProbs.GetRandom();

		return _breakableObjectProbs.GetRandom();
	}

	void HeroMerchant_OnDie()
	{
		// Unlocks panel changes only long enough to switch to the results panel, then locks them
		// again.
		GUIManager.Instance.AllowPanelChange();
		GUIManager.Instance.DisableCurrentPanel();
		GUIManager.Instance.GoToResultsPanel(false, true);
		GUIManager.Instance.PreventPanelChange();
	}

	public void OnEnable()
	{
		DungeonDoor.OnLeavingRoomWithDoor += ChangeRoomTo;
	}

	public void OnDisable()
	{
		DungeonDoor.OnLeavingRoomWithDoor -= ChangeRoomTo;

		// Cancels pending wanderer invokes, so a disabled manager spawns nothing later.
		CancelInvoke("SpawnWanderer");
		HideWandererFeedback();
		CancelInvoke("MoveWandererToCurrentRoom");
	}

	/// <summary>
	/// The destination must be a room: only the collider step checks for null, and the later lines
	/// dereference it.
	/// </summary>
	public void ChangeRoomTo(DungeonRoom to, DungeonDoor door)
	{
		DungeonRoom previous = currentDungeonRoom;
		lastDoorUsed = door;

		if (to != null)
		{
			to.DisableRoomDoorsColliders();
		}

		// ExitRoom runs only on a real change, so re-entering the current room does not exit it.
		if (previous != to)
			previous.ExitRoom();

		currentDungeonRoom = to;
		CameraManager.Instance.followTarget = to.cameraObjective.gameObject;

		if (polyNavInstance == null)
			polyNavInstance = FindObjectOfType<PolyNav2D>();

		// Centers the navigation area on the room's camera objective. Boss rooms are shifted up by
		// YOffset, so a YOffset of 3 raises it 3 units.
		polyNavInstance.transform.position = to.cameraObjective.gameObject.transform.position + (!(to is DungeonBossRoom) ? Vector3.zero : Vector3.up * (to as DungeonBossRoom).YOffset);

		// Sizes the navigation collider to the room, so pathfinding covers the whole room.
		polyNavInstance.GetComponent<BoxCollider2D>().size = to.size;
		to.EnterRoom();

		if (OnHeroChangingRoom != null)
		{
			OnHeroChangingRoom.Invoke(previous, to);
		}

		CameraManager.Instance.MoveCamera(
			to.transform,
			(() =>
			{
				// Movement and input come back only after the camera has finished moving, and boss
				// rooms then switch to following the hero.
				HeroMerchant.Instance.heroMerchantController.AllowMovement();
				HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

				if (to is DungeonBossRoom)
					(to as DungeonBossRoom).CameraFollowPlayer();

				if (isGuideActive)
					PlayGuideAnimation();
			})
			, false
		);

		// The onsen playlist starts on entering the healing room and stops on leaving it, unless
		// the wanderer's playlist is active.
		if (to == healingDungeonRoom && !isWandererActive)
		{
			PlaylistManager.Instance.StartOnsenPlaylist(level, culture);
		}

		if (previous == healingDungeonRoom && !isWandererActive)
		{
			PlaylistManager.Instance.StopOnsenPlaylist(level, culture);
		}
	}

	public void ChangeRoomToSpecial(DungeonRoom to, bool teleportToLastDoor = false)
	{
		// The hero is frozen for the whole fade. The previous room is always exited, even when it
		// is the destination.
		HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
		HeroMerchant.Instance.heroMerchantController.ForbidMovement();

		DungeonRoom previous = currentDungeonRoom;
		previous.ExitRoom();

		// The current room changes at once, but the navigation area and EnterRoom are only updated
		// inside the fade-out callback.
		currentDungeonRoom = to;

		if (polyNavInstance == null)
			polyNavInstance = FindObjectOfType<PolyNav2D>();

		// Kills running fade tweens so the new fade starts from the current state.
		GUIManager.Instance.fade.DOKill();

		if (OnHeroChangingRoom != null)
		{
			OnHeroChangingRoom.Invoke(previous, to);
		}

		float duration = 1.5f;
		CameraManager.Instance.PlayPixelatedEffect(duration);
		// The wanderer HUD status is captured before the transition and restored once the fade-in
		// ends.
		WandererFeedback.WandererStatus wandererStatus = HUDManager.Instance.wandererFeedback.status;
		GUIManager.Instance.FadeOut(
			() =>
			{
				CameraManager.Instance.RewindPixelatedEffect(duration);
				polyNavInstance.transform.position =
					to.cameraObjective.gameObject.transform.position + (!(to is DungeonBossRoom) ? Vector3.zero : Vector3.up * (to as DungeonBossRoom).YOffset);

				polyNavInstance.GetComponent<BoxCollider2D>().size = to.size;

				to.EnterRoom();

				// In secret rooms the hero stays frozen until the fade-in finishes.
				if (!to.isSecret)
				{
					HeroMerchant.Instance.heroMerchantController.AllowMovement();
					HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
				}

				if (teleportToLastDoor)
				{
					TeleportHeroToLastDoorUsed();
				}

				GUIManager.Instance.FadeIn(
					() =>
					{
						HUDManager.Instance.wandererFeedback.RestoreStatus(wandererStatus);
						HeroMerchant.Instance.heroMerchantController.AllowMovement();
						HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

						if (!to.isSecret && isGuideActive)
							PlayGuideAnimation();
					}
					, duration
					, true
				);
			}
			, duration
		);

		if (wanderer != null)
		{
			// A unit-length random direction times 1000 places the wanderer about 1000 units from
			// the new room. For example, (0.6, 0.8, 0) gives an offset of (600, 800), with z kept.
			Vector3 newPos = UnityEngine.Random.onUnitSphere * 1000;
			newPos.z = wanderer.transform.position.z;

			wanderer.transform.position = currentDungeonRoom.transform.position + newPos;
			wanderer.OnPlayerLeaveRoom();
		}
	}

	public void TeleportHeroToLastDoorUsed()
	{
		DungeonDoor randomDoor = currentDungeonRoom.GetUsedDoors().GetRandom();

		// Without a last door, the hero goes one tileSize from a random used door toward the room
		// center. A door at (10,0), a center at (0,0) and a tileSize of 1 give (9,0).
		Vector3 position = !lastDoorUsed
			? randomDoor.transform.position + (currentDungeonRoom.transform.position - randomDoor.transform.position).normalized * Constants.GetFloat("tileSize")
			: lastDoorUsed.playerEnterDestinyRoomPoint.position;

		HeroMerchant.Instance.heroMerchantController.TeleportTo(position);
	}

	public void OnGeneratedDungeon()
	{
		// Only a hero with more than 50 gold gets a wanderer.
		if (HeroMerchant.Instance.heroMerchantStats.gold.Value > 50)
		{
			loadWanderer = true;
			// The delay doubles when gold is at most half the pendant cost and triples in demo
			// mode. A base of 60 with 80 gold and a cost of 200 gives 120 seconds, or 360 in demo
			// mode.
			float timeToAppearWanderer = Constants.GetFloat("wandererTimeToAppear") * ((float)HeroMerchant.Instance.heroMerchantStats.gold.Value <= HeroMerchant.GetPendantCost() * 0.5f ? 2 : 1);
			if (Constants.GetBool("demoModeEnabled"))
			{
				timeToAppearWanderer = timeToAppearWanderer * 3;
			}

			Invoke("SpawnWanderer", timeToAppearWanderer);

			// The warning runs earlier than the spawn by wandererFeedbackTimeToAppear.
			Invoke("SpawnWandererFeedback", timeToAppearWanderer - Constants.GetFloat("wandererFeedbackTimeToAppear"));
		}
	}

	public void RemoveWandererFromDungeon()
	{
		if (wanderer != null)
		{
			Destroy(wanderer.gameObject);
			wanderer = null;
		}

		loadWanderer = false;
	}

	public void SpawnWandererFeedback()
	{
		// Tests bit number culture of culturesDefeated. Culture value 2 checks mask 4, and a set
		// bit blocks the warning.
		bool _wandererIsBossWanderer = (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)culture)) > 0;
		if (wandererPrefab != null && wanderer == null && !_wandererIsBossWanderer && loadWanderer)
		{
			// Shown only while the boss room is missing or not yet visited, and the culture is
			// known.
			if (bossRoom == null || !bossRoom.hasBeenVisited)
			{
				if (culture != ItemMaster.Culture.Unknown)
				{
					HUDManager.Instance.wandererFeedback.PlaySeekAnimation();
				}
			}
		}
	}

	public void HideWandererFeedback()
	{
		CancelInvoke("SpawnWandererFeedback");
		
		HUDManager.Instance.wandererFeedback.PlayHideAnimation(false);
	}

	public void SpawnWanderer()
	{
		// Clears any other pending call so that only one retry is ever queued.
		CancelInvoke("SpawnWanderer");
		bool _wandererIsBossWanderer = (GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, (int)culture)) > 0;
		if (wandererPrefab != null && wanderer == null && !_wandererIsBossWanderer && loadWanderer)
		{
			if (bossRoom == null || !bossRoom.hasBeenVisited)
			{
				if (culture != ItemMaster.Culture.Unknown)
				{
					// Plays on every attempt, retries included, because it runs before the room
					// check.
					HUDManager.Instance.wandererFeedback.PlayAngryAnimation();
					
					if (currentDungeonRoom.isInit || currentDungeonRoom == healingDungeonRoom)
					{
						// The wanderer never appears in the initial or healing room, so the spawn
						// is retried every 20 seconds until the hero leaves.
						Invoke("SpawnWanderer", 20);
					}
					else
					{
						// Cleared first, so later scheduled calls cannot spawn a second wanderer.
						loadWanderer = false;
						GameObject wandererObj = Instantiate(wandererPrefab, currentDungeonRoom.transform);
						Enemy enemy = wandererObj.GetComponent<Enemy>();
						if (enemy)
						{
							enemy.Init(wandererPrefab.name);
							enemy.enemyBehaviour.EnemyRoom_OnRoomEnter();
							enemy.transform.parent = currentDungeonRoom.transform;
							// In a boss room the wanderer appears at the initial room's position.
							// Elsewhere it appears at the last door's entry point, or at the room
							// center when there is no last door.
							enemy.transform.position = currentDungeonRoom is DungeonBossRoom
								? initialDungeonRoom.transform.position
								: (lastDoorUsed != null ? lastDoorUsed.playerEnterDestinyRoomPoint.transform.position : currentDungeonRoom.transform.position);
							wanderer = enemy.enemyBehaviour as Wanderer;
							// In secret rooms, boss rooms and rooms holding CrazyPeteNotes, the
							// wanderer is told the player has left, so it does not act there yet.
							if (currentDungeonRoom.isSecret)
								wanderer.OnPlayerLeaveRoom();
							wanderer.StartTargetingPlayer();
							isWandererActive = true;
							CrazyPeteNotes crazyPeteNotes = currentDungeonRoom.GetComponentInChildren<CrazyPeteNotes>();
							if (currentDungeonRoom is DungeonBossRoom || crazyPeteNotes != null)
							{
								enemy.enemyBehaviour.OnPlayerLeaveRoom();
							}
							PlaylistManager.Instance.StartWandererPlaylist(level, culture);
							MoonlighterAnalytics.WandererLogEvent();
						}
					}
				}
			}
		}
	}

	[ContextMenu("ForceSpawnWanderer")]
	public void ForceSpawnWanderer()
	{
		CancelInvoke("ForceSpawnWanderer");
		if (wanderer == null)
		{
			loadWanderer = false;
			GameObject wandererObj = Instantiate(wandererPrefab, currentDungeonRoom.transform);
			Enemy enemy = wandererObj.GetComponent<Enemy>();
			if (enemy)
			{
				HUDManager.Instance.wandererFeedback.PlayAngryAnimation();
				enemy.Init(wandererPrefab.name);
				enemy.enemyBehaviour.EnemyRoom_OnRoomEnter();
				enemy.transform.parent = enemy.enemyRoom.transform;
				enemy.transform.position = currentDungeonRoom is DungeonBossRoom
					? initialDungeonRoom.transform.position
					: (lastDoorUsed != null ? lastDoorUsed.playerEnterDestinyRoomPoint.transform.position : currentDungeonRoom.transform.position);
				wanderer = enemy.enemyBehaviour as Wanderer;
				wanderer.StartTargetingPlayer();
				isWandererActive = true;
				if (currentDungeonRoom is DungeonBossRoom)
				{
					enemy.enemyBehaviour.OnPlayerLeaveRoom();
				}
				PlaylistManager.Instance.StartWandererPlaylist(level, culture);
				MoonlighterAnalytics.WandererLogEvent();
			}
		}
	}

	public void ActivateGuide()
	{
		guide = new Dictionary<DungeonRoom, DungeonDoor>();

		// The search includes inactive children, so the door is found even while hidden.
		NextLevelDoor bossLevelDoor = GetComponentInChildren<NextLevelDoor>(true);

		// The search starts from the boss room, or else from the room of the next-level door. With
		// neither, no guide is built.
		DungeonRoom auxRoom = bossRoom != null
			? bossRoom
			: (bossLevelDoor != null
				? bossLevelDoor.doorRoom
				: null);

		if (auxRoom)
		{
			guide[auxRoom] = bossLevelDoor;

			DungeonRoom next = null;
			var list = new List<DungeonRoom> {auxRoom};

			while (list.Count > 0)
			{
				// Expands frontier rooms in random order. Each neighbor keeps the door from the
				// first room that reached it, so the routes depend on that order.
				auxRoom = list.GetRandom();

				next = auxRoom.GetNorthRoom();

				if (next && !guide.ContainsKey(next) && next.roomDoors != null)
				{
					// Find returns null when the neighbor has no door back, leaving a null entry.
					guide[next] = next.roomDoors.Find(x => x != null && x.destinationRoom == auxRoom);
					list.Add(next);
				}

				next = auxRoom.GetEastRoom();

				if (next && !guide.ContainsKey(next) && next.roomDoors != null)
				{
					guide[next] = next.roomDoors.Find(x => x != null && x.destinationRoom == auxRoom);
					list.Add(next);
				}

				next = auxRoom.GetWestRoom();

				if (next && !guide.ContainsKey(next) && next.roomDoors != null)
				{
					guide[next] = next.roomDoors.Find(x => x != null && x.destinationRoom == auxRoom);
					list.Add(next);
				}

				next = auxRoom.GetSouthRoom();

				if (next && !guide.ContainsKey(next) && next.roomDoors != null)
				{
					guide[next] = next.roomDoors.Find(x => x != null && x.destinationRoom == auxRoom);
					list.Add(next);
				}

				list.Remove(auxRoom);
			}

			isGuideActive = true;
			PlayGuideAnimation();
		}
	}

	void PlayGuideAnimation()
	{
		// Shows nothing in the boss room, in secret rooms or in rooms the guide never reached.
		if (_guidanceEffect && currentDungeonRoom && currentDungeonRoom != bossRoom && !currentDungeonRoom.isSecret && guide.ContainsKey(currentDungeonRoom))
		{
			if (_guidanceEffectParticles)
			{
				_guidanceEffectParticles.Stop();
			}
			_guidanceEffect.position = HeroMerchant.Instance.transform.position;
			if (_guidanceEffectParticles)
			{
				_guidanceEffectParticles.Play();
			}
			
			Vector3 heroDistance = HeroMerchant.Instance.transform.position - currentDungeonRoom.transform.position;
			// Vertical means the hero is farther from the room center in y than in x. An offset of
			// (5,1) counts as horizontal, so y uses InBack.
			bool vertical = Mathf.Abs(heroDistance.x) < Mathf.Abs(heroDistance.y);

			Vector3 doorPosition = guide[currentDungeonRoom].transform.position;
			
			// Both axes tween to the door's position over one second, with only the y axis eased.
			_guidanceEffect.DOMoveX(doorPosition.x, 1);
			_guidanceEffect.DOMoveY(doorPosition.y, 1).SetEase(!vertical ? Ease.InBack : Ease.OutBack);
		}
	}

	public bool HasLastDoorUsed()
	{
		return lastDoorUsed != null;
	}

	public void ChangeLastDoorUsed(DungeonDoor _lastDoorUsed)
	{
		// Changes where TeleportHeroToLastDoorUsed and the wanderer spawn place things.
		lastDoorUsed = _lastDoorUsed;
	}
}
