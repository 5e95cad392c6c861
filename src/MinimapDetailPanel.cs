/*
 * Builds a full-screen, double-size copy of the HUD minimap's room and icon images. It centers the
 * copy on the average position of visited rooms and shows statistics for the current run. Start
 * hides the content and subscribes UpdateMap to the HUD minimap's OnMapChanged, so the copies are
 * rebuilt on every map change, even while the panel is hidden. Enable and Disable fade the
 * CanvasGroup, swap visibility with the HUD minimap and play or stop the corrupted-room particles.
 * RevealMap snapshots the current tiles, triggers the HUD reveal after a delay, and fades in any
 * tile it did not see before.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;

public class MinimapDetailPanel : Panel
{
	public RectTransform minimapContainer;
	public GameObject corruptedRoomEffect;

	[Header("References")]
	public Image rightArrow;
	public Image upArrow;
	public Image leftArrow;
	public Image downArrow;
	public Color arrowSelected;
	public Color arrowUnselected;

	public Text textEnemiesKilles, textWoodenChestsOpened, textIronChestsOpened, textGoldChestsOpened, textPurpleChestsOpened, textPercentageSpoiled;

	public DungeonTrailGizmo dungeonTrailGizmo;

	public Text exploitedLabel;

	private float speed = 10.0f;

	private Vector2 middleRoomPosition;

	private CanvasGroup minimapGroup;
	private List<GameObject> graphics;

	private bool isJustLoaded;
	private bool isInit;
	List<ParticleSystem> mapParticles = new List<ParticleSystem>();

	private GameObject _minimapContent;

	/// <summary>
	/// Bounding box of the enabled rooms' anchored positions, recomputed on each load. It is seeded
	/// with int extremes so the first enabled room overwrites both corners.
	/// </summary>
	private Vector2 minPos = Vector2.zero;
	private Vector2 maxPos = Vector2.zero;

	private Rect bounds;

	private Tweener fadeAnimation;

	public void RevealMap()
	{
		GUIManager.Instance.PreventPanelChange();
		GUIManager.Instance.currentInventory.blockInput = true;

		// Make a copy of previous images
		List<Image> previousImages = new List<Image>();

		// Images are later compared by reference, so any tile present after the reveal but not in
		// this list counts as new and is faded in from zero alpha.
		foreach (var graphicTile in graphics)
		{
			previousImages.Add(graphicTile.GetComponent<Image>());
		}

		// The first 1.5 s delay precedes the reveal. The nested 1.5 s delay matches the fade
		// duration, so panel changes and inventory input stay blocked until the new tiles are
		// fully visible.
		DOVirtual.DelayedCall(1.5f, () =>
		{
			HUDManager.Instance.minimap.Reveal();
			foreach (var graphicTile in graphics)
			{
				var image = graphicTile.GetComponent<Image>();

				// If the image is new
				if (previousImages.IndexOf(image) == -1)
				{
					// Set alpha to 0
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
					// Fade it in
					image.DOFade(1, 1.5f);
				}
			}

			 DOVirtual.DelayedCall(1.5f, () =>
			 {
				 GUIManager.Instance.AllowPanelChange();
				 GUIManager.Instance.currentInventory.blockInput = false;
			 });
		});
	}
	
	
    // Start is called before the first frame update
    void Start()
    {
		dungeonTrailGizmo.Init();
		
		_minimapContent = transform.Find("Content").gameObject;
		_minimapContent.SetActive(false);
		minimapGroup = GetComponent<CanvasGroup>();
	
		graphics = new List<GameObject>();
		
		Disable();
		
		HUDManager.Instance.minimap.OnMapChanged += UpdateMap;
		GameManager.Instance.OnTownLoaded += Disable;
    }

	private void OnDestroy()
	{
		GameManager.Instance.OnTownLoaded -= Disable;
		HUDManager.Instance.minimap.OnMapChanged -= UpdateMap;
	}

	private void LoadMinimapGraphics()
	{
		// Sums the unscaled grid positions of rooms that are visited or have isInit set, then
		// averages them below to choose the scroll target.
		middleRoomPosition = Vector2.zero;
		int middleRoomCount = 0;
		if (HUDManager.Instance.minimap.minimapGraphics != null)
		{
			List<MinimapRoom> minimapRooms = new List<MinimapRoom>(HUDManager.Instance.minimap.minimapGraphics.Values);
			if (HUDManager.Instance.minimap.bossMinimapGraphic != null)
			{
				minimapRooms.Add(HUDManager.Instance.minimap.bossMinimapGraphic);
			}
			mapParticles = new List<ParticleSystem>();
			// Each room's tile is placed at twice its HUD grid position and at scale 2, so the
			// layout keeps its proportions at double size.
			minPos = Vector2.one * int.MaxValue;
			maxPos = Vector2.one * int.MinValue;


			foreach (var minimapRoom in minimapRooms)
			{
				if (minimapRoom.roomImage.enabled)
				{
					GameObject imageGO =
						new GameObject(minimapRoom.roomImage.gameObject.name, typeof(RectTransform));
					Image image = imageGO.AddComponent<Image>();
					image.sprite = minimapRoom.roomImage.sprite;

					var t = HUDManager.Instance.minimap;
					var pos = new Vector2(minimapRoom.x * t.roomWidth, minimapRoom.y * t.roomHeight);

					imageGO.transform.SetParent(minimapContainer.transform);
					// The origin is shifted by half the container size; the container itself is
					// moved later to bring the averaged room position to the middle.
					image.rectTransform.anchoredPosition = -(minimapContainer.sizeDelta * 0.5f) + pos * 2;
					image.rectTransform.localScale = Vector2.one * 2f;
					image.SetNativeSize();

					image.color = minimapRoom.roomImage.color;

					if (minimapRoom.room.hasBeenVisited || minimapRoom.room.isInit)
					{
						middleRoomCount++;
						middleRoomPosition += pos;
					}

					graphics.Add(imageGO);

					if (minimapRoom.isCorrupted)
					{
						var corruptedEffect = Instantiate(corruptedRoomEffect, imageGO.transform.position,
							Quaternion.identity);
						corruptedEffect.transform.SetParent(imageGO.transform);
						mapParticles.Add(corruptedEffect.GetComponentInChildren<ParticleSystem>());
						// The effect plays at once only while the panel is active; otherwise
						// Enable starts it.
						if (_isActive)
						{
							mapParticles[mapParticles.Count - 1].Play();
						}
					}
					if (minimapRoom.iconsSprites.Count > 0)
					{
						// Icons are laid out at most four per room, two per row. With 3 icons,
						// colNumber = 2 and rowNumber = 2. Index 0 lands at (-0.5w, -0.5h) and
						// index 1 at (0.5w, -0.5h). At index 2, rowNumber is recomputed as
						// ceil(1/2) = 1, so iconStartX becomes 0 and the lone icon is centered at
						// (0, 0.5h).
						int iconsCount = Mathf.Min(minimapRoom.iconsSprites.Count, 4);
						int colNumber = (int)Mathf.Max(Mathf.Ceil(iconsCount / 2f), 1);
						int rowNumber = (int)Mathf.Max(Mathf.Ceil(iconsCount / (float) colNumber), 1);
						float iconStartX = -(rowNumber / 2f - 0.5f);
						float iconStartY = -(colNumber / 2f - 0.5f);
						for (int spriteIndex = 0; spriteIndex < iconsCount; spriteIndex++)
						{
							int y = (int) Mathf.Floor(spriteIndex / 2f);
							int x = (int) Mathf.Floor(spriteIndex % 2f);
							
							if (x == 0)
							{
								rowNumber = (int)Mathf.Max(Mathf.Ceil((iconsCount - spriteIndex) / (float) colNumber), 1);
								iconStartX = -(rowNumber / 2f - 0.5f);
							}
							
							GameObject imageIconGO = new GameObject(minimapRoom.iconsSprites[spriteIndex].name, typeof(RectTransform));
							Image imageIcon = imageIconGO.AddComponent<Image>();
							imageIcon.sprite = minimapRoom.iconsSprites[spriteIndex];

							imageIconGO.transform.SetParent(minimapContainer.transform);
							imageIcon.rectTransform.anchoredPosition = image.rectTransform.anchoredPosition;
							// The offsets use the full texture size of the sprite, not the sprite
							// rect, multiplied by the column or row slot.
							imageIcon.rectTransform.anchoredPosition += (Vector2.right * imageIcon.sprite.texture.width) * (x + iconStartX);
							imageIcon.rectTransform.anchoredPosition += (Vector2.up * imageIcon.sprite.texture.height) * (y + iconStartY);
							imageIcon.rectTransform.localScale = Vector2.one;
							imageIcon.SetNativeSize();
							
							graphics.Add(imageIconGO);
						}
					}

					// Only enabled rooms widen minPos and maxPos; disabled rooms are drawn but do
					// not extend the bounds.
					if (minimapRoom.isEnabled)
					{
						if (image.rectTransform.anchoredPosition.x < minPos.x)
						{
							minPos.x = image.rectTransform.anchoredPosition.x;
						}
						if (image.rectTransform.anchoredPosition.y < minPos.y)
						{
							minPos.y = image.rectTransform.anchoredPosition.y;
						}
						if (image.rectTransform.anchoredPosition.x > maxPos.x)
						{
							maxPos.x = image.rectTransform.anchoredPosition.x;
						}
						if (image.rectTransform.anchoredPosition.y > maxPos.y)
						{
							maxPos.y = image.rectTransform.anchoredPosition.y;
						}
					}
				}
			}


			// When no room is visited or initialised, both the sum and the count are zero, so the
			// division yields NaN. The checks below then skip the scroll tween.
			middleRoomPosition = (2 * middleRoomPosition) / middleRoomCount;

			if (!float.IsNaN(minimapContainer.sizeDelta.x))
				if (!float.IsNaN(minimapContainer.sizeDelta.y))
					if (!float.IsNaN(middleRoomPosition.x))
						if (!float.IsNaN(middleRoomPosition.y))
							minimapContainer.DOAnchorPos(minimapContainer.sizeDelta * 0.5f - middleRoomPosition, 1, false).SetEase(Ease.OutQuad);

			isJustLoaded = false;
		}
	}

	/// <summary>
	/// Icons and corrupted effects are destroyed too, because icons are in graphics and effects are
	/// parented under tiles. Clear stops the next load from appending to stale entries.
	/// </summary>
	private void UnloadMinimapGraphics()
	{
		foreach (var graphicTile in graphics)
		{
			Destroy(graphicTile);
		}
		
		graphics.Clear();
	}


	public override void Enable()
	{
		_minimapContent.SetActive(true);
		// The running fade is paused so that a quick Enable after Disable, or the reverse, does
		// not leave two tweens fighting over the alpha.
		if (fadeAnimation != null)
			fadeAnimation.Pause();
		fadeAnimation = minimapGroup.DOFade(1, 1).OnComplete(() =>
		{
			// Input is accepted only once the fade-in has finished.
			receiveInput = true;
		});
		// The map is rebuilt before the particle loop, so effects created by this rebuild are
		// started as well.
		UpdateMap();
		foreach (var ps in mapParticles)
		{
			// An entry is null when the effect prefab has no ParticleSystem child, or when it has
			// already been destroyed.
			if(ps != null)
				ps.Play();
		}
		base.Enable();
		dungeonTrailGizmo.UpdateProgress((DungeonTrailGizmo.Progress)DungeonManager.Instance.level, true);

		// "N0" formats with group separators and no decimals, for example 12345 becomes "12,345"
		// under an English culture.
		textEnemiesKilles.text = HeroStatistics.Instance.enemiesKilledThisRun.ToString("N0");
		textWoodenChestsOpened.text = HeroStatistics.Instance.woodenChestsOpenedThisRun.ToString("N0");
		textIronChestsOpened.text = HeroStatistics.Instance.ironChestsOpenedThisRun.ToString("N0");
		textGoldChestsOpened.text = HeroStatistics.Instance.goldChestsOpenedThisRun.ToString("N0");
		textPurpleChestsOpened.text = HeroStatistics.Instance.purpleChestsOpenedThisRun.ToString("N0");

		// The small HUD minimap is hidden while this panel is open; Disable shows it again.
		HUDManager.Instance.DisableMinimap();
		HUDManager.Instance.HideBagInfo();
	}

	public override void Disable()
	{
		// The content is hidden at once, while the CanvasGroup alpha and receiveInput only change
		// as the 0.25 s fade-out runs and completes.
		_minimapContent.SetActive(false);
		if (fadeAnimation != null)
			fadeAnimation.Pause();
		fadeAnimation = minimapGroup.DOFade(0, 0.25f).OnComplete(() =>
		{
			receiveInput = false;
		});
		foreach (var ps in mapParticles)
		{
			if (ps != null)
				ps.Stop();
		}
		base.Disable();
		HUDManager.Instance.EnableMinimap();
		HUDManager.Instance.ShowBagInfo();
	}

	public override bool OnBButtonPressed()
	{
		Disable();
		return base.OnBButtonPressed();
	}

	public override bool OnYButtonPressed()
	{
		// Y closes the panel the same way B does.
		Disable();
		return base.OnBButtonPressed();
	}

	/// <summary>
	/// Updates the exploited percent.
	/// </summary>
	private void UpdateExploitedPercent()
	{
		// Counts the opened and total chests, skipping secret rooms.
		List<DungeonRoom> dungeonRooms = DungeonManager.Instance.dungeonRooms;
		if (dungeonRooms != null)
		{
			int totalChests = 0;
			int consumedChests = 0;
			foreach (DungeonRoom dungeonRoom in dungeonRooms)
			{
				if (!dungeonRoom.isSecret)
				{
					foreach (var chest in dungeonRoom.roomChests)
					{
						List<ItemStack> contents = chest.ChestContent;
						if (chest.hasBeenOpened)
						{
							consumedChests++;
						}
						totalChests++;
					}
				}
			}

			// The guard checks DungeonManager.chestCount rather than the local total. The
			// percentage is rounded to a whole number, so 3 of 7 opened gives "43". When
			// chestCount is zero the label reads 100%.
			if(DungeonManager.Instance.chestCount > 0){
				string value = (((float)consumedChests / (float)totalChests) * 100.0f).ToString("n0");
				exploitedLabel.text = value + "% " + Localization.Get("GUI/MINIMAP_PANEL_EXPLOITED");
			} else {
				exploitedLabel.text = ((int)(100.0f)).ToString() + "% " + Localization.Get("GUI/MINIMAP_PANEL_EXPLOITED");
			}
		}
	}
	
	void UpdateMap()
	{
		// Unloading first keeps graphics from accumulating duplicate tiles across map changes.
		UnloadMinimapGraphics();
		LoadMinimapGraphics();
		
		UpdateExploitedPercent();
	}

	public void EnableFromGUI()
	{
		isJustLoaded = true;
		isInit = true;

		// All four arrows start unselected each time the panel is opened through the GUI.
		rightArrow.color = arrowUnselected;
		upArrow.color    = arrowUnselected;
		leftArrow.color  = arrowUnselected;
		downArrow.color  = arrowUnselected;		


		Enable();
	}

	private void InitPath()
	{
    }
}
