/*
 * Runs an in-game debug console. It gives items, spawns enemies, sets shop level, grants starter
 * packs, teleports to dungeons and changes slot state. Awake sorts every item by culture into
 * named pages sized to the item button grid, fills the dropdowns, and wires each grid button to
 * its own index. The current item and enemy page indices, set by the page dropdowns, decide what a
 * button click acts on. Enable and Disable come in pairs: Enable turns off the game's own GUI and
 * action input, saves the selection and the InControl module's actions, and swaps in this panel's
 * GUIActions; Disable restores what Enable saved. An editor context-menu method collects the grid
 * buttons and links their explicit navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using I2.Loc;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MoonlighterConsoleDebugPanel : MonoBehaviour
{
	/// <summary>
	/// One grid cell: its button, the icon Image on the button's first child, and its label.
	/// </summary>
	[Serializable]
	public class GridButtonReferences
	{
		public Button button;

		public Image image;

		public Text text;
	}

	public GameObject firstSelectedGameObject;

	/// <summary>
	/// The previously selected UI object and the InControl module's actions, saved by Enable and
	/// put back by Disable.
	/// </summary>
	private GameObject m_LastSelectedGameObject;

	private GUIActions m_Input;

	private PlayerAction m_LastSubmitAction;

	private PlayerAction m_LastCancelAction;

	private PlayerTwoAxisAction m_LastMoveAction;

	/// <summary>
	/// Entry 0 in these three dropdowns is a placeholder. Each handler resets its dropdown to 0 and
	/// ignores index 0, so picking an entry runs it once and the dropdown shows the prompt again.
	/// </summary>
	private List<string> shopOptions = new List<string> { "SelectToConfirm", "ShopLvl1", "ShopLvl2", "ShopLvl3", "ShopLvl4", "ShopLv5" };

	private List<string> starterPacks = new List<string> { "SelectToConfirm", "StarterGolem", "StarterForest", "StarterDesert", "StarterTesla", "StarterPirate" };

	private List<string> teleportTo = new List<string> { "SelectToConfirm", "Golem", "Forest", "Desert", "Tesla", "Uknown" };

	private List<string> enemySpawnerTabNames = new List<string> { "Golem", "Forest", "Desert", "Tesla", "Uknown" };

	/// <summary>
	/// Rows are indexed by enemySpawnerPage, in enemySpawnerTabNames order, and columns by button
	/// index; each entry is a Resources path to an enemy prefab.
	/// </summary>
	private string[][] enemyPaths = new string[5][]
	{
		new string[12]
		{
			"Enemies/Golem/BabySlime", "Enemies/Golem/BrokenGolemTurret", "Enemies/Golem/FlyingKamikazeGolem", "Enemies/Golem/FlyingRepairGolem", "Enemies/Golem/GolemButler", "Enemies/Golem/GolemHead", "Enemies/Golem/GolemSoldier", "Enemies/Golem/GolemTurret", "Enemies/Golem/HermitSlime", "Enemies/Golem/KamikazeGolem",
			"Enemies/Golem/Slime", "Enemies/Golem/Tangle"
		},
		new string[11]
		{
			"Enemies/Forest/BladeTreeSprout", "Enemies/Forest/ForestBabySlime", "Enemies/Forest/ForestLandscaper", "Enemies/Forest/ForestSeeder", "Enemies/Forest/ForestSlime", "Enemies/Forest/ForestTangle", "Enemies/Forest/FruitTurret", "Enemies/Forest/SpiningMushroom", "Enemies/Forest/SporeBush", "Enemies/Forest/VenomousTangle",
			"Enemies/Forest/WindTreeSprout"
		},
		new string[10]
		{
			"Enemies/Desert/BardPuppet", "Enemies/Desert/ClothTangle", "Enemies/Desert/DesertBabySlime", "Enemies/Desert/DesertSlime", "Enemies/Desert/FirePuppet", "Enemies/Desert/KatamariGolem", "Enemies/Desert/LavaCatapultGolem", "Enemies/Desert/MagicianPuppet", "Enemies/Desert/MotherGolem", "Enemies/Desert/PatrolGolem"
		},
		new string[10]
		{
			"Enemies/Tesla/DeathGenerator", "Enemies/Tesla/ElectricPost", "Enemies/Tesla/ElectromagneticBall", "Enemies/Tesla/GraafGenerator", "Enemies/Tesla/Recharger", "Enemies/Tesla/RepairDrone", "Enemies/Tesla/TechBabySlime", "Enemies/Tesla/TechSlime", "Enemies/Tesla/TechTurret", "Enemies/Tesla/TeslaTangle"
		},
		new string[1] { "Enemies/Unknown/Wanderer" }
	};

	/// <summary>
	/// Has the same shape as enemyPaths, with each entry naming the sprite animation for the enemy
	/// at the same row and column; some entries point at shared Common animations.
	/// </summary>
	private string[][] enemyAnimations = new string[5][]
	{
		new string[12]
		{
			"Enemies/Animations/Common/BabySlime", "Enemies/Animations/Golem/BrokenGolemTurret", "Enemies/Animations/Golem/FlyingKamikazeGolem", "Enemies/Animations/Golem/FlyingRepairGolem", "Enemies/Animations/Golem/GolemButler", "Enemies/Animations/Golem/GolemHead", "Enemies/Animations/Golem/GolemSoldier", "Enemies/Animations/Golem/GolemTurret", "Enemies/Animations/Golem/HermitSlime", "Enemies/Animations/Golem/KamikazeGolem",
			"Enemies/Animations/Common/Slime", "Enemies/Animations/Golem/Tangle"
		},
		new string[11]
		{
			"Enemies/Animations/Forest/BladeTreeSprout", "Enemies/Animations/Forest/ForestBabySlime", "Enemies/Animations/Forest/ForestLandscaper", "Enemies/Animations/Forest/ForestSeeder", "Enemies/Animations/Forest/ForestSlime", "Enemies/Animations/Forest/ForestTangle", "Enemies/Animations/Forest/FruitTurret", "Enemies/Animations/Forest/SpiningMushroom", "Enemies/Animations/Forest/SporeBush", "Enemies/Animations/Forest/VenomousTangle",
			"Enemies/Animations/Forest/WindTreeSprout"
		},
		new string[10]
		{
			"Enemies/Animations/Desert/BardPuppet", "Enemies/Animations/Desert/ClothTangle", "Enemies/Animations/Desert/DesertBabySlime", "Enemies/Animations/Desert/DesertSlime", "Enemies/Animations/Desert/FirePuppet", "Enemies/Animations/Desert/KatamariGolem", "Enemies/Animations/Desert/LavaCatapultGolem", "Enemies/Animations/Desert/MagicianPuppet", "Enemies/Animations/Desert/MotherGolem", "Enemies/Animations/Desert/PatrolGolem"
		},
		new string[10]
		{
			"Enemies/Animations/Tesla/DeathGenerator", "Enemies/Animations/Tesla/ElectricPost", "Enemies/Animations/Tesla/ElectromagneticBall", "Enemies/Animations/Tesla/GraafGenerator", "Enemies/Animations/Tesla/Recharger", "Enemies/Animations/Tesla/RepairDrone", "Enemies/Animations/Tesla/TechBabySlime", "Enemies/Animations/Tesla/TechSlime", "Enemies/Animations/Tesla/TechTurret",
			"Enemies/Animations/Tesla/TeslaTangle"
		},
		new string[1] { "Enemies/Animations/Common/Wanderer" }
	};

	/// <summary>
	/// Parallel lists: page name i labels item page i.
	/// </summary>
	private List<string> itemGiverPageNames;

	private List<List<ItemMaster>> itemGiverPagesContent;

	/// <summary>
	/// Current page indices, read by GiveItem and SpawnEnemy to turn a button index into an item or
	/// enemy.
	/// </summary>
	private int itemGiverPage;

	private int enemySpawnerPage;

	[Header("References")]
	public Dropdown shopSelector;

	public Dropdown starterPackSelector;

	public Dropdown teleportToSelector;

	[Header("ItemGiver")]
	public Transform itemGiverHolder;

	public Dropdown itemGiverPageSelector;

	public Toggle itemGiverFullStackCheck;

	[Space]
	public List<GridButtonReferences> itemGiverButtons;

	[Header("EnemySpawner")]
	public Transform enemySpawnerHolder;

	public Dropdown enemySpawnerPageSelector;

	[Space]
	public List<GridButtonReferences> enemySpawnerButtons;

	private void Awake()
	{
		m_Input = new GUIActions();
		itemGiverPageNames = new List<string>();
		itemGiverPagesContent = new List<List<ItemMaster>>();
		List<ItemMaster> items = ItemDatabase.GetItems(null);
		// Sorting by culture makes each culture a contiguous run; the order of items within one
		// culture is not guaranteed by List.Sort.
		items.Sort((ItemMaster x, ItemMaster y) => x.culture.CompareTo(y.culture));
		int count = itemGiverButtons.Count;
		int num = 1;
		int num2 = 0;
		// Steps by num2, the size of the page just built, so each pass starts a new page.
		for (int i = 0; i < items.Count; i += num2)
		{
			ItemMaster.Culture culture = items[i].culture;
			// Labels pages as culture plus a running number, e.g. "Golem(1)"; num counts pages
			// within the same culture.
			itemGiverPageNames.Add($"{culture.ToString()}({num.ToString()})");
			// Finds the first index from i whose culture differs, or -1 when this culture runs to
			// the end of the list.
			int num3 = items.FindIndex(i, (ItemMaster x) => x.culture != culture);
			int num4 = num3 - i;
			if (num4 < 0)
			{
				num4 = items.Count - i;
			}
			// A page holds at most as many items as there are buttons. With 20 buttons and 45
			// Forest items, the pages are Forest(1) with 20, Forest(2) with 20 and Forest(3) with
			// 5, and the short last page resets num to 1 for the next culture.
			num2 = Mathf.Min(count, num4);
			itemGiverPagesContent.Add(items.GetRange(i, num2));
			if (num4 >= count)
			{
				num++;
			}
			else
			{
				num = 1;
			}
		}
		shopSelector.options.Clear();
		shopSelector.AddOptions(shopOptions);
		shopSelector.onValueChanged.AddListener(OnSetShopLvl);
		starterPackSelector.options.Clear();
		starterPackSelector.AddOptions(starterPacks);
		starterPackSelector.onValueChanged.AddListener(OnStartedPackSelected);
		teleportToSelector.options.Clear();
		teleportToSelector.AddOptions(teleportTo);
		teleportToSelector.onValueChanged.AddListener(OnTeleportTo);
		itemGiverPageSelector.options.Clear();
		itemGiverPageSelector.AddOptions(itemGiverPageNames);
		itemGiverPageSelector.onValueChanged.AddListener(OnItemGiverPageSelected);
		enemySpawnerPageSelector.options.Clear();
		enemySpawnerPageSelector.AddOptions(enemySpawnerTabNames);
		enemySpawnerPageSelector.onValueChanged.AddListener(OnEnemySpawnerPageSelected);
		for (int j = 0; j < itemGiverButtons.Count; j++)
		{
			// Copies j so each delegate captures its own value; capturing the shared loop variable
			// would make every button use the final count.
			int index = j;
			itemGiverButtons[j].button.onClick.AddListener(delegate
			{
				GiveItem(index);
			});
		}
		for (int k = 0; k < enemySpawnerButtons.Count; k++)
		{
			int index2 = k;
			enemySpawnerButtons[k].button.onClick.AddListener(delegate
			{
				SpawnEnemy(index2);
			});
		}
	}

	/// <summary>
	/// Ignores indexes past the current page's items, i.e. cells that show "-". The full-stack
	/// toggle is passed on to HUDDebug.
	/// </summary>
	private void GiveItem(int index)
	{
		if (index < itemGiverPagesContent[itemGiverPage].Count)
		{
			ItemMaster itemMaster = itemGiverPagesContent[itemGiverPage][index];
			HUDDebug.GiveItemToWill(itemMaster, itemGiverFullStackCheck.isOn);
		}
	}

	/// <summary>
	/// Works only while a dungeon is loaded. Loads the prefab at the page and index path and names
	/// the enemy by the last path segment, e.g. "Enemies/Golem/Slime" gives "Slime"; a missing
	/// prefab does nothing.
	/// </summary>
	private void SpawnEnemy(int index)
	{
		if (!(bool)(UnityEngine.Object)DungeonManager.Instance)
		{
			return;
		}
		if (index < enemyPaths[enemySpawnerPage].Length)
		{
			string text = enemyPaths[enemySpawnerPage][index];
			GameObject gameObject = Resources.Load<GameObject>(text);
			if ((bool)(UnityEngine.Object)gameObject)
			{
				string enemyName = text.Split('/').Last();
				HUDDebug.SpawnEnemy(enemyName, gameObject);
			}
		}
	}

	/// <summary>
	/// Shows the panel, blocks game input and hands UI navigation to this panel's Submit, Action2
	/// (as cancel) and LeftStick. Both grids are reset to page 0, and the handlers are called
	/// directly so the grids are refilled even when the dropdown already held 0 and no change event
	/// fires.
	/// </summary>
	public void Enable()
	{
		base.gameObject.SetActive(value: true);
		GUIManager.Instance.input.Enabled = false;
		InputActionsManager.Instance.actions.Enabled = false;
		m_Input.Enabled = true;
		m_LastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		if ((bool)(UnityEngine.Object)firstSelectedGameObject)
		{
			EventSystem.current.SetSelectedGameObject(firstSelectedGameObject);
		}
		InControlInputModule inControlInputModule = UnityEngine.Object.FindObjectOfType<InControlInputModule>();
		if ((bool)(UnityEngine.Object)inControlInputModule)
		{
			m_LastSubmitAction = inControlInputModule.SubmitAction;
			m_LastCancelAction = inControlInputModule.CancelAction;
			m_LastMoveAction = inControlInputModule.MoveAction;
			inControlInputModule.SubmitAction = m_Input.Submit;
			inControlInputModule.CancelAction = m_Input.Action2;
			inControlInputModule.MoveAction = m_Input.LeftStick;
		}
		itemGiverPageSelector.value = 0;
		itemGiverPageSelector.RefreshShownValue();
		OnItemGiverPageSelected(0);
		enemySpawnerPageSelector.value = 0;
		enemySpawnerPageSelector.RefreshShownValue();
		OnEnemySpawnerPageSelected(0);
	}

	/// <summary>
	/// Reverses Enable. The earlier selection is restored only if that object still exists, and the
	/// InControl actions are set back to the ones Enable stored.
	/// </summary>
	public void Disable()
	{
		base.gameObject.SetActive(value: false);
		GUIManager.Instance.input.Enabled = true;
		InputActionsManager.Instance.actions.Enabled = true;
		m_Input.Enabled = false;
		if ((bool)(UnityEngine.Object)m_LastSelectedGameObject)
		{
			EventSystem.current.SetSelectedGameObject(m_LastSelectedGameObject);
		}
		m_LastSelectedGameObject = null;
		InControlInputModule inControlInputModule = UnityEngine.Object.FindObjectOfType<InControlInputModule>();
		if ((bool)(UnityEngine.Object)inControlInputModule)
		{
			inControlInputModule.SubmitAction = m_LastSubmitAction;
			inControlInputModule.CancelAction = m_LastCancelAction;
			inControlInputModule.MoveAction = m_LastMoveAction;
		}
	}

	/// <summary>
	/// Start or Action2 first collapses an open dropdown, found by the "Dropdown List" child that
	/// Unity's Dropdown creates while it is expanded. Only when nothing was collapsed does it clear
	/// GameManager's consoleDebug flag.
	/// </summary>
	private void Update()
	{
		if (m_Input.ButtonStart.WasPressed || m_Input.Action2.WasPressed)
		{
			bool flag = false;
			if ((bool)(UnityEngine.Object)EventSystem.current.currentSelectedGameObject)
			{
				Dropdown componentInParent = EventSystem.current.currentSelectedGameObject.GetComponentInParent<Dropdown>();
				if ((bool)(UnityEngine.Object)componentInParent && (bool)(UnityEngine.Object)componentInParent.transform.Find("Dropdown List"))
				{
					componentInParent.Hide();
					flag = true;
				}
			}
			if (!flag)
			{
				GameManager.Instance.consoleDebug = false;
			}
		}
	}

	/// <summary>
	/// Pages beyond the animation table are ignored.
	/// </summary>
	private void OnEnemySpawnerPageSelected(int page)
	{
		if (page >= enemyAnimations.Length)
		{
			return;
		}
		enemySpawnerPage = page;
		for (int i = 0; i < enemySpawnerButtons.Count; i++)
		{
			GridButtonReferences gridButtonReferences = enemySpawnerButtons[i];
			// Stops the tween left on this image by the previous page without jumping it to its
			// end, before a new one is started.
			gridButtonReferences.image.DOKill(complete: false);
			if (i < enemyAnimations[page].Length)
			{
				SpriteAnimationData spriteAnimationData = Resources.Load<SpriteAnimationData>(enemyAnimations[page][i]);
				if ((bool)(UnityEngine.Object)spriteAnimationData)
				{
					// A loop count of -1 repeats the animation without end.
					spriteAnimationData.PlayOnImage(gridButtonReferences.image, true).SetLoops(-1);
				}
				gridButtonReferences.text.text = enemyPaths[page][i].Split('/').Last();
				continue;
			}
			// Cells past this page's enemy count are blanked and shown as "-".
			gridButtonReferences.image.overrideSprite = null;
			gridButtonReferences.text.text = "-";
		}
	}

	/// <summary>
	/// Same layout as the enemy page: fills each cell with the item's sprite and name, or blanks it
	/// with "-" past the page's item count.
	/// </summary>
	private void OnItemGiverPageSelected(int page)
	{
		if (page >= itemGiverPagesContent.Count)
		{
			return;
		}
		itemGiverPage = page;
		for (int i = 0; i < itemGiverButtons.Count; i++)
		{
			GridButtonReferences gridButtonReferences = itemGiverButtons[i];
			if (i < itemGiverPagesContent[page].Count)
			{
				ItemMaster itemMaster = itemGiverPagesContent[page][i];
				gridButtonReferences.image.overrideSprite = ItemDatabase.GetSprite(itemMaster);
				gridButtonReferences.text.text = itemMaster.name;
			}
			else
			{
				gridButtonReferences.image.overrideSprite = null;
				gridButtonReferences.text.text = "-";
			}
		}
	}

	/// <summary>
	/// Builds the path from the index, e.g. 3 gives "TrailerCinematics/Scene_3", and instantiates
	/// that prefab.
	/// </summary>
	public void PlayTrailerScene(int index)
	{
		UnityEngine.Object.Instantiate(Resources.Load("TrailerCinematics/Scene_" + index + string.Empty) as GameObject);
	}

	public void OnSetShopLvl(int index)
	{
		// Resetting to 0 may call this handler again with index 0, which does nothing.
		shopSelector.value = 0;
		if ((bool)(UnityEngine.Object)ShopManager.Instance && index != 0)
		{
			// Dropdown index 1 maps to level 0, e.g. "ShopLvl3" at index 3 calls UpgradeShopTo(2).
			// This needs a ShopManager instance.
			HUDDebug.UpgradeShopTo(index - 1);
		}
	}

	public void OnStartedPackSelected(int index)
	{
		starterPackSelector.value = 0;
		if (!(bool)(UnityEngine.Object)HeroMerchant.Instance || index == 0)
		{
			return;
		}
		// Indices 1 to 5 follow the starterPacks order; the Tesla entry gives the Tech pack.
		switch (index)
		{
		case 1:
			HUDDebug.GiveGolemStarterPack();
			break;
		case 2:
			HUDDebug.GiveForestStarterPack();
			break;
		case 3:
			HUDDebug.GiveDesertStarterPack();
			break;
		case 4:
			HUDDebug.GiveTechStarterPack();
			break;
		case 5:
			HUDDebug.GivePirateStarterPack();
			break;
		}
	}

	public void OnAddHealth(int health)
	{
		if ((bool)(UnityEngine.Object)HeroMerchant.Instance)
		{
			Stat stat = HeroMerchant.Instance.heroMerchantStats.currentHealth;
			// Adds the amount to current health through a float round trip on the obscured value;
			// a negative amount subtracts.
			stat.Value = (ObscuredFloat)((float)stat.Value + (float)health);
		}
	}

	public void OnTeleportTo(int index)
	{
		teleportToSelector.value = 0;
		if (!(bool)(UnityEngine.Object)HeroMerchant.Instance || index == 0)
		{
			return;
		}
		// Indices follow the teleportTo list; "Tesla" loads the Tech culture and the last entry
		// loads Unknown.
		switch (index)
		{
		case 1:
			HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, false);
			break;
		case 2:
			HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Forest, false);
			break;
		case 3:
			HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Desert, false);
			break;
		case 4:
			HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Tech, false);
			break;
		case 5:
			HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Unknown, false);
			break;
		}
	}

	public void OnAddCoins(int coins)
	{
		if ((bool)(UnityEngine.Object)HeroMerchant.Instance)
		{
			HeroMerchant.Instance.addGold(coins);
		}
	}

	/// <summary>
	/// Only in a dungeon: opens a portal at the hero's position and closes the current GUI panel.
	/// </summary>
	public void OnFreeEmblemUse()
	{
		if ((bool)(UnityEngine.Object)DungeonManager.Instance)
		{
			GameManager.Instance.OpenPortalInDungeon(HeroMerchant.Instance.transform.position);
			GUIManager.Instance.DisableCurrentPanel();
		}
	}

	/// <summary>
	/// Adds one "HP Potion III". If the equipped potion stack has room, its quantity goes up by
	/// one. If no potion is equipped, a new stack of one is equipped. Otherwise the new stack is
	/// offered to the inventory: a stack left at quantity 0 is destroyed, and any remainder, or the
	/// whole stack if adding fails, is dropped at the hero's position.
	/// </summary>
	public void OnAdditionalPotion()
	{
		HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
		ItemMaster itemByName = ItemDatabase.GetItemByName("HP Potion III");
		ItemStack equippedItemByType = heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
		if ((bool)(UnityEngine.Object)equippedItemByType && equippedItemByType.FreeStack > 0)
		{
			equippedItemByType.Quantity++;
			heroMerchantInventory.SetEquippedItemByType(equippedItemByType, HeroMerchantInventory.EquipmentSlot.Potion);
			return;
		}
		if (!(bool)(UnityEngine.Object)equippedItemByType)
		{
			equippedItemByType = ItemStack.Create(itemByName, 1);
			heroMerchantInventory.SetEquippedItemByType(equippedItemByType, HeroMerchantInventory.EquipmentSlot.Potion);
			return;
		}
		equippedItemByType = ItemStack.Create(itemByName, 1);
		if (heroMerchantInventory.TryAddItem(equippedItemByType, 0))
		{
			if (equippedItemByType.Quantity == 0)
			{
				UnityEngine.Object.Destroy(equippedItemByType.gameObject);
			}
			else
			{
				equippedItemByType.Drop(HeroMerchant.Instance.transform.position, 30f, null);
			}
		}
		else
		{
			equippedItemByType.Drop(HeroMerchant.Instance.transform.position, 30f, null);
		}
	}

	public void OnSerializeButton()
	{
		GameManager.Instance.SerializeGameSlot();
	}

	public void OnNewSlotButton()
	{
		GameManager.Instance.ResetSlot();
	}

	public void OnFakeContinueButton()
	{
		// Marks the current slot's tutorial as definitive and unlocks the blacksmith and the witch
		// on its town board.
		GameManager.Instance.currentGameSlot.playedTutorial = TutorialTypes.Definitive;
		GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockBlacksmith();
		GameManager.Instance.currentGameSlot.townboardSaveInfo.UnlockWitch();
	}

	public void OnLoadSlotButton()
	{
		GameManager.Instance.PreloadGameSlot();
	}

	public void OnSaveSlotButton()
	{
		GameManager.Instance.SaveAll();
	}

	/// <summary>
	/// Editor-only setup. Each child of a holder is a row and each row's children are buttons, so
	/// the lists are rebuilt row by row to match page content indices. Buttons are linked left and
	/// right within a row, and up and down with the same column of the previous row, which must
	/// have at least as many buttons.
	/// </summary>
	[ContextMenu("GetButtonReferences")]
	private void GetButtonReferences()
	{
		List<List<Button>> list = new List<List<Button>>();
		itemGiverButtons.Clear();
		for (int i = 0; i < itemGiverHolder.childCount; i++)
		{
			List<Button> list2 = new List<Button>();
			Transform child = itemGiverHolder.GetChild(i);
			for (int j = 0; j < child.childCount; j++)
			{
				Button component = child.GetChild(j).GetComponent<Button>();
				GridButtonReferences gridButtonReferences = new GridButtonReferences
				{
					button = component,
					image = component.transform.GetChild(0).GetComponent<Image>(),
					text = component.GetComponentInChildren<Text>()
				};
				itemGiverButtons.Add(gridButtonReferences);
				list2.Add(component);
				SwapLeftNavigation((j > 0) ? list2[j - 1] : null, component);
				if (i > 0)
				{
					SwapUpNavigation(list[i - 1][j], component);
				}
			}
			list.Add(list2);
		}
		// Reuses the row list for the enemy grid.
		list.Clear();
		enemySpawnerButtons.Clear();
		for (int k = 0; k < enemySpawnerHolder.childCount; k++)
		{
			List<Button> list3 = new List<Button>();
			Transform child2 = enemySpawnerHolder.GetChild(k);
			for (int l = 0; l < child2.childCount; l++)
			{
				Button component2 = child2.GetChild(l).GetComponent<Button>();
				GridButtonReferences gridButtonReferences2 = new GridButtonReferences
				{
					button = component2,
					image = component2.transform.GetChild(0).GetComponent<Image>(),
					text = component2.GetComponentInChildren<Text>()
				};
				GridButtonReferences gridButtonReferences3 = gridButtonReferences2;
				enemySpawnerButtons.Add(gridButtonReferences3);
				// Enemy icons are sized to 64 by 64.
				gridButtonReferences3.image.rectTransform.sizeDelta = new Vector2(64f, 64f);
				list3.Add(component2);
				SwapLeftNavigation((l > 0) ? list3[l - 1] : null, component2);
				if (k > 0)
				{
					SwapUpNavigation(list[k - 1][l], component2);
				}
			}
			list.Add(list3);
		}
	}

	/// <summary>
	/// Switches both buttons to explicit navigation and links last to the right of button's left.
	/// With last null, the button gets no left target, so the first column leads nowhere leftward.
	/// </summary>
	private void SwapLeftNavigation(Button last, Button button)
	{
		if ((bool)last)
		{
			Navigation navigation = last.navigation;
			navigation.mode = Navigation.Mode.Explicit;
			navigation.selectOnRight = button;
			last.navigation = navigation;
		}
		if ((bool)button)
		{
			Navigation navigation2 = button.navigation;
			navigation2.mode = Navigation.Mode.Explicit;
			navigation2.selectOnLeft = last;
			button.navigation = navigation2;
		}
	}

	/// <summary>
	/// Same as SwapLeftNavigation for the vertical direction: last's down becomes button, and
	/// button's up becomes last, or nothing in the first row.
	/// </summary>
	private void SwapUpNavigation(Button last, Button button)
	{
		if ((bool)last)
		{
			Navigation navigation = last.navigation;
			navigation.mode = Navigation.Mode.Explicit;
			navigation.selectOnDown = button;
			last.navigation = navigation;
		}
		if ((bool)button)
		{
			Navigation navigation2 = button.navigation;
			navigation2.mode = Navigation.Mode.Explicit;
			navigation2.selectOnUp = last;
			button.navigation = navigation2;
		}
	}
}
