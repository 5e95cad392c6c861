/*
 * Runs the town shop. It builds the shop, bed, bed chest and cash machine from level-numbered
 * prefabs loaded through Resources, fills their chests and showcase slots from the current save
 * slot, and writes them back when the game saves before a dungeon trip. An upgrade swaps in a new
 * shop prefab and carries the chest, sales box, showcase, helper and bed chest contents across.
 * Opening starts a DOTween delayed call that ends the day after a duration set by the shop level;
 * closing stops spawning, sells the sales box and waits for visitors before fading to night and
 * saving. Init must run first, since it creates shopStats and the shop instance that references
 * points into.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Events;
using System;

/// <summary>
/// Scene singleton: Awake stores this component in Instance and OnDestroy clears it, so static
/// helpers such as GetItemCountFromSave fall back to save data while no shop is loaded.
/// </summary>
public class ShopManager : MonoBehaviour
{
    public static ShopManager Instance;
    public VisitorGenerator visitorGenerator;
    /// <summary>
    /// Found by name in Awake; RecoverRescuedItems moves the ItemStacks parented under the scene
    /// object called RescuedItems into the shop chests.
    /// </summary>
    private Transform _rescuedItemsParent;
    /// <summary>
    /// Points at the ShopReferences component of the current shop instance. LoadShopFromSave and
    /// UpgradeShopTo reassign it, and most methods reach chests, showcases, doors and spawn points
    /// through it, so it must be set before they run.
    /// </summary>
    public ShopReferences references;
    public ActionTrigger villageEntranceDoor;
    public GameObject environment;
    public GameObject shopHelperPrefab;
    /// <summary>
    /// The instantiated Shop_Lvl prefab, moved into the Town scene; on upgrade it is replaced and
    /// the old one is destroyed after a short delay.
    /// </summary>
    private GameObject _shop;
    /// <summary>
    /// Built in Init from the shop transform; PlacePolynavInShop sizes the navigation collider to
    /// it, and the gizmos draw it.
    /// </summary>
    private BoundingBox2D _shopBB2D;
    private PolyNav2D _polynav;
    /// <summary>
    /// Keyed multipliers and counters, created in Init and reset to defaults by ResetShopStats on
    /// load and on upgrade; OpenShop scales the day length by its longerDays entry.
    /// </summary>
    public ShopStats shopStats;

    public bool IsShopClosed { get; private set; }
    /// <summary>
    /// Set by CloseShop and cleared by OnClosedResultPanel once the results panel is dismissed.
    /// </summary>
    public bool IsShopWaitingForResult { get; private set; } = false;
    //En el momento que cierro la tienda e ya no entran más clientes y espero a que los que haya dentro se vayan. Este espera es esto bool
    public bool IsWaitingToCloseShop { get; private set; } = false;

    /// <summary>
    /// Both events are static, so subscribers do not need a ShopManager reference; the two close
    /// paths raise OnShopClose after spawning stops, and OpenShop raises OnShopOpen last.
    /// </summary>
    public static event Action OnShopClose;
    public static event Action OnShopOpen;

    [HideInInspector]
    public Transform willStartPoint;
    [HideInInspector]
    public Transform bedChestStartPoint;
    [HideInInspector]
    public Bed bed;
    [HideInInspector]
    public Animator bedAnimator;
    [HideInInspector]
    public Chest bedChest;
    /// <summary>
    /// Backing field for isWillInShop; writing it directly skips the speed effect, the helper check
    /// and the camera refresh that the property setter performs.
    /// </summary>
    public bool _isWillInShop = true;
    /// <summary>
    /// Follows the day time, true in the morning, and is cleared when the shop closes for the day;
    /// OpenShop, CloseShop and CloseShopWithoutResultsPanel return early while it is false.
    /// </summary>
    public bool canOpenShop = true;
    [HideInInspector]
    public Animator cashAnimator;

    List<ItemStack> showcaseSoldItems;
    /// <summary>
    /// Inspector-filled list that PrepareTestList turns into rescued item stacks.
    /// </summary>
    public List<ItemQuantity> listItems;
    /// <summary>
    /// The setter applies or removes the shop speed effect only when the value actually changes,
    /// but it re-checks the helper and refreshes the camera's day time on every assignment.
    /// </summary>
    public bool isWillInShop
    {
        get { return _isWillInShop; }
        set
        {
            if (_isWillInShop != value)
            {
                OnWillInShopChanged(value);
            }
            _isWillInShop = value;
            CheckHelperInstance();
            CameraManager.Instance.RefreshDayTime();

        }
    }

    /// <summary>
    /// Static, so the single speed effect parented to the hero is shared across shop instances;
    /// ApplySpeedFactor restarts it while it still exists instead of creating a second one.
    /// </summary>
    static SpeedEffect shopSpeedEffect;

    /// <summary>
    /// Index into the per-level constant arrays such as maxNumberOfVisitorsPerShop; it comes from
    /// the town board save on load and from the argument on upgrade.
    /// </summary>
    int shopLevel = 0;
    /// <summary>
    /// Serializable name and count pair so test item lists can be edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public class ItemQuantity
    {
        public string name;
        public int quantity;
    }
    /// <summary>
    /// Cash-register queue; a visitor's index here is its queue position, which
    /// GetTargetPointByQueuePosition maps onto a queue point.
    /// </summary>
    Queue<Visitor> visitorsInQueue=new Queue<Visitor>();
    /// <summary>
    /// Quest-giver queue, run the same way as the cash queue but with the quest queue points;
    /// OpenShop replaces it with an empty queue each day.
    /// </summary>
    Queue<QuestVisitor> questVisitorsInQueue = new Queue<QuestVisitor>();

    /// <summary>
    /// Flat list of all showcase slots, ordered by showcase and then by position. The save stores
    /// showcase items in this same order, so LoadShopFromSave's counter c and the slot loop in
    /// GameSlot_OnSaveToDungeon have to stay aligned.
    /// </summary>
    public List<ShowcaseSlot> itemPoints;

    /// <summary>
    /// Rebuilds the shop from a save slot. It instantiates the level prefab, then fills the
    /// showcases, bed, chests, helper chest, sales box, bed chest and decorations, and finally
    /// wires up visitors and the cash machine. Init calls it after shopStats exists.
    /// </summary>
    void LoadShopFromSave(GameSlot savedInfo)
    {
        ShopSaveInfo saveInfo = savedInfo.shopSaveInfo;

        shopLevel = savedInfo.townboardSaveInfo.GetShopLevel();

        // With shop level 2 this loads the Resources path Shop/Shop_Lvl2; Bed_Lvl, Bed_Chest_Lvl
        // and CashMachine_Lvl prefabs follow the same naming pattern.
        _shop = Instantiate(Resources.Load<GameObject>("Shop/Shop_Lvl" + shopLevel));
        
        ResetShopStats();
        // The shop prefab's visitor cap is folded into the overcapacity stat here, after the
        // reset; UpgradeShopTo resets the stats too and adds the new level's cap, so the stat
        // carries exactly one level's cap.
        shopStats["overcapacity"] = shopStats["overcapacity"] + Constants.GetIntArray("maxNumberOfVisitorsPerShop")[shopLevel];

        // Instantiate places the object in the active scene, and moving it ties the shop's
        // lifetime to the Town scene.
        var townScene = SceneManager.GetSceneByName("Town");
        SceneManager.MoveGameObjectToScene(_shop, townScene);

        references = _shop.GetComponent<ShopReferences>();

        // c walks the saved showcase list in the same flattened order as itemPoints, so entry c
        // belongs to position j of showcase i. For example, with two showcases of three positions
        // each, showcase 1 position 0 reads entry 3. Positions past the saved count stay empty.
        // itemPoints is filled here and rebuilt again by RefreshItemPositions at the end.
        int c = 0;
        for (int i = 0; i < references.shopShowcases.Count; i++)
        {
            for (int j = 0; j < references.shopShowcases[i].itemPositions.Count; j++)
            {
                itemPoints.Add(references.shopShowcases[i].itemPositions[j]);
                // An entry is restored only when its prefab name resolves in the PrefabRegister
                // and it carries an item name; otherwise the slot stays empty, but c still
                // advances so later entries keep their slots.
                if (c < saveInfo.shopShowcases.Count)
                {
                    var prefabName = saveInfo.shopShowcases[c].prefabName;
                    if (prefabName != null && prefabName != string.Empty)
                    {
                        GameObject prefab = PrefabRegister.Instance.GetPrefabByName(prefabName);
                        if (prefab != null)
                        {
                            if (saveInfo.shopShowcases[c].name != null && saveInfo.shopShowcases[c].name != string.Empty)
                            {
                                var master = ItemDatabase.GetItemByName(saveInfo.shopShowcases[c].name);
                                var itemStack = ItemStack.Create(master, saveInfo.shopShowcases[c].quantity);
                                // The saved price is copied onto the stack as the per-unit selling
                                // price before the stack is placed.
                                itemStack.unitSellingPrice = saveInfo.shopShowcases[c].sellingPrize;

                                references.shopShowcases[i].SetItemInPosition(itemStack, j);
                                CultureManager.Instance.DiscoverItem(master);
                            }
                        }
                    }
                    c++;
                }
            }
        }
        // The bed comes before the chests, since a surplus chest's items drop at its start point.
        UpgradeBedTo(savedInfo.townboardSaveInfo.GetBedLevel());
        // Saved chests are matched to the prefab's chests by index. When the save holds more
        // chests than this level has, chest stays null and those items are dropped near the bed
        // instead.
        for (int k = 0; k < saveInfo.shopChests.Count; k++)
        {
            Chest chest = null;
            ChestSaveInfo chestInfo = saveInfo.shopChests[k];
            if (k < references.shopChests.Count)
            {
                chest = references.shopChests[k];
            }

            for (int j = 0; j < chestInfo.items.Count; j++)
            {
                ItemSaveInfo itemInfo = chestInfo.items[j];
                if (itemInfo != null)
                {
                    var prefabName = itemInfo.prefabName;
                    if (!string.IsNullOrEmpty(prefabName))
                    {
                        GameObject prefab = PrefabRegister.Instance.GetPrefabByName(prefabName);
                        if (!(prefab == null))
                        {
                            if (!string.IsNullOrEmpty(chestInfo.items[j].name))
                            {
                                ItemMaster master = ItemDatabase.GetItemByName(chestInfo.items[j].name);
                                ItemStack tempStack = ItemStack.Create(master, chestInfo.items[j].quantity);

                                // The enchantment is rebuilt by applying the item's level-0
                                // enchantment recipe enchantmentLevel times; a saved level of 3
                                // calls EnchantWith three times with the same recipe.
                                if (itemInfo.enchantmentLevel > 0)
                                {
                                    Equipment eq = tempStack.GetComponent<Equipment>();
                                    EnchantmentRecipe enc = RecipeManager.Instance.GetEnchantment(master.name, 0);
                                    for (int l = 0; l < itemInfo.enchantmentLevel; l++)
                                    {
                                        eq.EnchantWith(enc);
                                    }
                                }

                                if (chest)
                                {
                                    chest.SetItem(tempStack, j);
                                    CultureManager.Instance.DiscoverItem(tempStack.master);
                                }
                                else
                                {
                                    // Relies on willStartPoint, which is only set by
                                    // UpdateBedSpawnPoints (through UpgradeBedTo above).
                                    tempStack.Drop(willStartPoint.transform.position, 30);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Either reference may be empty on a shop prefab, so each chest is restored only when it
        // is set; the sales box preview is refreshed after its contents load.
        if (references.shopHelperChest)
        {
            SetChestFromSave(references.shopHelperChest, saveInfo.helperChest);
        }
        if(references.salesBox)
        {
            SetChestFromSave(references.salesBox, saveInfo.salesBox);
            SalesBoxInventoryPanel.UpdateSalesBoxPreview(references.salesBox);
        }

        // The bed chest is created after UpgradeBedTo because UpgradeBedChestTo places it at the
        // bed's BedChestStartPoint child and parents it beside the bed.
        UpgradeBedChestTo(savedInfo.townboardSaveInfo.GetBedChestLevel());

        SetChestFromSave(bedChest, saveInfo.bedChest);

        // Saved names are matched to shopDecorativeSlots by index, so the save list must not be
        // longer than the slot list; a null or empty name leaves its slot untouched.
        for (int i = 0; i < saveInfo.shopDecorativeItems.Count; i++)
        {
            var itemName = saveInfo.shopDecorativeItems[i];
            if (!string.IsNullOrEmpty(itemName))
            {
                var item = ItemDatabase.GetItemByName(itemName);
                if (item != null)
                {
                    references.shopDecorativeSlots[i].SetDecorativeItem(item as DecorativeItemMaster);
                }
            }
        }

        // The sales box stays hidden until the town board sales box level is above zero.
        if(references.salesBox)
        {
            references.salesBox.gameObject.SetActive(savedInfo.townboardSaveInfo.GetSalesBoxLevel() > 0);
        }

        // Rebuilds itemPoints from scratch and hands it, the interest points and the sales box to
        // the static visitor data.
        RefreshItemPositions();

        visitorGenerator.Init(references.shopExit);

        UpgradeCashMachineTo(savedInfo.townboardSaveInfo.GetCashMachineLevel());
    }

    /// <summary>
    /// Lowers the item's popularity by one enum step, but never below the value 1; if the enum
    /// value is 3 it becomes 2, and at 1 it stays 1. The sale then shifts visitor odds toward
    /// thieves, and the statistics record Neutral if that is the result, or a descent to low for
    /// any other result.
    /// </summary>
    public void OnExpensiveItemSold(ItemMaster master)
    {
        var oldPop = ItemPriceManager.Instance.GetPopularity(master);
        var newPop = (ItemPriceInfo.Popularity)Mathf.Max(1, (int)oldPop - 1);
        ItemPriceManager.Instance.SetPopularity(master, newPop);

        visitorGenerator.IncrementThiefProbability(Constants.GetFloat("thiefProbIncrement"));
        visitorGenerator.DecrementRichProbability(-Constants.GetFloat("richProbDecrement"));

        if (newPop == ItemPriceInfo.Popularity.Neutral)
        {
            HeroStatistics.Instance.RegisterPopularityDescendedToNeutral(master);
        }
        else
        {
            HeroStatistics.Instance.RegisterPopulatityDescendedToLow(master);
        }
    }

    /// <summary>
    /// Makes sure the current shop has a helper at its start point. An existing ShopHelperMind
    /// under checkReferences is re-parented and restarted; otherwise a new one is created from
    /// shopHelperPrefab. The helper is active in the morning, or at other times while the save says
    /// the helper sold items and its saved chest still holds a named item.
    /// </summary>
    private void CheckHelperInstance(ShopReferences checkReferences = null)
    {
        if (checkReferences == null)
            checkReferences = references;

        var _slot = GameManager.Instance.currentGameSlot;
        // Example: helperSoldItems is true and one saved helper chest entry has a non-empty name,
        // so the helper stays active even in the afternoon.
        bool shopHelperWasHelping = _slot.shopSaveInfo.helperSoldItems && _slot.shopSaveInfo.helperChest.items.Find(x => !string.IsNullOrEmpty(x.name)) != null;
        if (references.shopHelperStartPoint)
        {
            // The true argument also finds a helper that is currently inactive.
            var helperMind = checkReferences.GetComponentInChildren<ShopHelperMind>(true);
            if (references.shopHelperStartPoint)
            {
                if (helperMind != null)
                {
                    helperMind.transform.SetParent(references.shopHelperStartPoint);
                    helperMind.gameObject.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || shopHelperWasHelping);
                    helperMind.Restart();
                    if (checkReferences != references)
                    {
                        // Upgrade case: the old helper chest, with its contents, takes the new
                        // chest's parent and position, and the new prefab's own chest is destroyed
                        // so that references.shopHelperChest points at the moved chest.
                        checkReferences.shopHelperChest.transform.SetParent(references.shopHelperChest.transform.parent);
                        checkReferences.shopHelperChest.transform.position = references.shopHelperChest.transform.position;
                        Destroy(references.shopHelperChest.gameObject);
                        // Switching it off first makes the next SetActive run the object's disable
                        // and enable callbacks again after the move, whenever the helper should be
                        // active.
                        helperMind.gameObject.SetActive(false);
                        helperMind.gameObject.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || shopHelperWasHelping);
                        references.shopHelperChest = checkReferences.shopHelperChest;
                    }
                }
                else
                {
                    // No helper exists yet, so one is added under the start point and the entrance
                    // door bell plays.
                    var init = references.shopHelperStartPoint.AddChild(shopHelperPrefab);
                    init.SetActive(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning || shopHelperWasHelping);
                    references.shopEntranceDoor.PlayShopDoorBell();
                }
            }
        }
    }

    /// <summary>
    /// Replaces the bed with the Bed_Lvl prefab for the level, hooks OnAnimationFinished to the
    /// exit of its Bed_WakeUp state, and refreshes willStartPoint and bedChestStartPoint from the
    /// new bed. It must run before UpgradeBedChestTo, which reads both bed and bedChestStartPoint.
    /// </summary>
    public void UpgradeBedTo(int level)
    {
        if (bed)
        {
            Destroy(bed.gameObject);
        }

        bed = (references.bedSpawnPoint.AddChild(Resources.Load<GameObject>("Shop/Bed_Lvl" + level))).GetComponent<Bed>();
        bedAnimator = bed.GetComponent<Animator>();

        bedAnimator.GetComponent<SMAnimatorHandler>().RegisterOnExit("Bed_WakeUp", OnAnimationFinished);

        UpdateBedSpawnPoints();
    }

    /// <summary>
    /// Creates the bed chest for the level at the bed's chest point and parents it beside the bed
    /// rather than under the start point. It sets the capacity from bedChestSizePerLevel, then
    /// moves items from any previous chest into the same indexes and destroys the old chest.
    /// </summary>
    public void UpgradeBedChestTo(int level)
    {
        var oldChest = bedChest;
        // Called first so that bedChestStartPoint comes from the current bed and any existing
        // chest is moved to that point.
        UpdateBedSpawnPoints();
        bedChest = bedChestStartPoint.AddChild(Resources.Load<GameObject>("Shop/Bed_Chest_Lvl" + level)).GetComponent<Chest>();
        bedChest.transform.parent = bed.transform.parent;
        bedChest.transform.position = bedChestStartPoint.position;
        // A level 1 bed chest gets bedChestSizePerLevel[1] slots; items copied below keep their
        // old indexes, so every occupied old index has to fit within this capacity.
        bedChest.SetCapacity(Constants.GetIntArray("bedChestSizePerLevel")[level]);

        //Si ja m'havies col·locat un cofre, agafo els objectes que hi ha en ell.
        if (oldChest)
        {
            //Guarda els objectes que ja hi havies col.locat en el nou cofre
            var chestOccupiedIndexes = oldChest.GetItemIndexes();
            for (int i = 0; i < chestOccupiedIndexes.Count; i++)
            {
                var index = chestOccupiedIndexes[i];
                bedChest.SetItem(oldChest.ChestContent[index], index);
            }
            Destroy(oldChest.gameObject);
        }
    }


    /// <summary>
    /// Only the bed's direct children are checked, by exact name; if a child is missing, the
    /// matching field keeps its value from the previous bed.
    /// </summary>
    void UpdateBedSpawnPoints()
    {
        foreach (Transform child in bed.transform)
        {
            if (child.name == "WillStartPoint")
            {
                willStartPoint = child;
            }
            if (child.name == "BedChestStartPoint")
            {
                bedChestStartPoint = child;
                if (bedChest)
                {
                    bedChest.transform.position = bedChestStartPoint.transform.position;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the cash machine with the level prefab and passes the cash table's orderer to
    /// SetOver on its depth orderer so the two sprites sort together.
    /// </summary>
    public void UpgradeCashMachineTo(int level)
    {
        if (cashAnimator)
        {
            Destroy(cashAnimator.gameObject);
        }
        cashAnimator = references.cashMachineSpawnPoint.AddChild(Resources.Load<GameObject>("Shop/CashMachine_Lvl" + level)).GetComponent<Animator>();
        cashAnimator.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(references.cashTableOrderer);
    }

    /// <summary>
    /// Shows the sales box once it is unlocked; a shop prefab without a sales box is left as it is.
    /// </summary>
    public void UnlockSalesBoxIfAvailable()
    {
        if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps the shop for the given level while keeping the player's goods. Sales box and chest
    /// contents are copied by index, showcase items move to the first free new slot, the helper is
    /// carried over, and the bed, bed chest and cash machine are rebuilt for their saved levels.
    /// The old shop is hidden at once and destroyed 0.2 seconds later, after its contents have been
    /// handed over.
    /// </summary>
    public void UpgradeShopTo(int level)
    {
        var oldShop = _shop;
        _shop = Instantiate(Resources.Load<GameObject>("Shop/Shop_Lvl" + level));

        ResetShopStats();

        var townScene = SceneManager.GetSceneByName("Town");
        SceneManager.MoveGameObjectToScene(_shop, townScene);

        // The stats were just reset, so only the new level's visitor cap is added, once.
        shopLevel = level;
        shopStats["overcapacity"] = shopStats["overcapacity"] + Constants.GetIntArray("maxNumberOfVisitorsPerShop")[shopLevel];
        
        var oldReferences = references;
        references = _shop.GetComponent<ShopReferences>();

        // Sales box contents are copied slot by slot only while the sales box is unlocked; the new
        // box needs at least as many slots as the old one.
        if(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel() > 0)
        {
            var oldSellBox = oldReferences.salesBox;
            var newSellBox = references.salesBox;
            for(int i = 0; i < oldSellBox.ChestContent.Count; i++)
            {
                newSellBox.SetItem(oldSellBox.ChestContent[i], i);

            }
        }
        else if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(false);
        }

        // Old chest i maps to new chest i; an old chest with no counterpart at that index is
        // skipped.
        for (int i = 0; i < oldReferences.shopChests.Count; i++)
        {
            var oldChest = oldReferences.shopChests[i];
            if (references.shopChests.Count > i)
            {
                var newChest = references.shopChests[i];

                for (int j = 0; j < oldChest.ChestContent.Count; j++)
                {
                    newChest.SetItem(oldChest.ChestContent[j], j);
                }
            }
        }

        // Items are first pulled off the old slots, then each goes to the first empty slot in the
        // new layout, scanning showcases and then positions. If the first new showcase already has
        // positions 0 and 1 filled, the next item lands in position 2.
        List<ItemStack> itemsToTransfer = new List<ItemStack>();
        for (int i = 0; i < oldReferences.shopShowcases.Count; i++)
        {
            var oldShowcase = oldReferences.shopShowcases[i];
            for (int j = 0; j < oldShowcase.itemPositions.Count; j++)
            {
                var oldPos = oldShowcase.itemPositions[j];

                if (oldPos.itemStack)
                {
                    itemsToTransfer.Add(oldPos.RetrieveItem());
                }
            }
        }

        if (itemsToTransfer.Count > 0)
        {
            for (int i = 0; i < itemsToTransfer.Count; i++)
            {
                var itemToTransfer = itemsToTransfer[i];
                bool placed = false;
                for (int j = 0; j < references.shopShowcases.Count; j++)
                {
                    var newShowcase = references.shopShowcases[j];
                    for (int k = 0; k < newShowcase.itemPositions.Count; k++)
                    {
                        var newPos = newShowcase.itemPositions[k];
                        if (!newPos.itemStack)
                        {
                            newPos.SetItem(itemToTransfer);
                            // The slot shows the stack's total price: 5 items at 10 each gives 50.
                            newPos.SetPrice(itemToTransfer.Quantity*itemToTransfer.unitSellingPrice);
                            placed = true;
                            break;
                        }
                    }

                    if (placed)
                    {
                        break;
                    }
                }
            }
        }

        // Passing the old references lets CheckHelperInstance find the existing helper and its
        // chest inside the old shop before that shop is deactivated.
        CheckHelperInstance(oldReferences);

        oldShop.SetActive(false);
        Destroy(oldShop, 0.2f);

        // The village door is re-pointed at the new shop's entrance; its listeners are cleared
        // first so the old door's OpenDoorFromOutside is no longer called.
        villageEntranceDoor.SetActionable(references.shopEntranceDoor);
        villageEntranceDoor.onExecuteAction.RemoveAllListeners();
        villageEntranceDoor.onExecuteAction.AddListener(references.shopEntranceDoor.OpenDoorFromOutside);

        var slot = GameManager.Instance.currentGameSlot;

        if (references.salesBox)
        {
            references.salesBox.gameObject.SetActive(slot.townboardSaveInfo.GetSalesBoxLevel() > 0);
        }


        RefreshItemPositions();

        visitorGenerator.Init(references.shopExit);

        UpgradeBedTo(slot.townboardSaveInfo.GetBedLevel());

        // The contents are read before UpgradeBedChestTo replaces the chest, then written back
        // into the same indexes of the new one.
        var oldBedItems = bedChest.ChestContent;
        UpgradeBedChestTo(slot.townboardSaveInfo.GetBedChestLevel());
        for (int i = 0; i < oldBedItems.Count; i++)
        {
            bedChest.SetItem(oldBedItems[i], i);
        }

        UpgradeCashMachineTo(slot.townboardSaveInfo.GetCashMachineLevel());

        // Reaching shop level 1 fills every decorative slot with a merchant pot: table slots get
        // the table pot and all other places get the wall pot.
        if (level == 1)
        {
            var potTable = ItemDatabase.GetItemByName("MerchantTablePot");
            var potWall = ItemDatabase.GetItemByName("MerchantWallPot");
            for (int i = 0; i < references.shopDecorativeSlots.Count; i++)
            {
                var slotDec = references.shopDecorativeSlots[i];
                if (slotDec.place == DecorativeItemMaster.DecorationPlace.Table)
                {
                    slotDec.SetDecorativeItem(potTable as DecorativeItemMaster);
                }
                else
                {
                    slotDec.SetDecorativeItem(potWall as DecorativeItemMaster);
                }
            }
        }
    }

    /// <summary>
    /// CommonVisitorMind receives the itemPoints list object itself, so a later Clear or Add here
    /// is visible to visitors. The sales box lookup needs references.salesBox to be set.
    /// </summary>
    public void RefreshItemPositions()
    {
        itemPoints.Clear();

        for (int i = 0; i < references.shopShowcases.Count; i++)
        {
            for (int j = 0; j < references.shopShowcases[i].itemPositions.Count; j++)
            {
                itemPoints.Add(references.shopShowcases[i].itemPositions[j]);
            }
        }

        CommonVisitorMind._showcasePoints = itemPoints;
        CommonVisitorMind._interestingPoints = references.interestPoints;
        CommonVisitorMind._salesBoxPoint = new ChestVisitorSlot()
        {
            chest = references.salesBox,
            target = references.salesBox.GetComponentInChildren<TargetPoint>()
        };
    }


    /// <summary>
    /// Registers the singleton and the save hook, marks the shop closed, and runs the day-time
    /// handler once so that canOpenShop matches the current time before any change event arrives.
    /// </summary>
    void Awake()
    {
        Instance = this;
        GameManager.Instance.OnSaveToDungeon += GameSlot_OnSaveToDungeon;

        IsShopClosed = true;
        _rescuedItemsParent = GameObject.Find("RescuedItems").transform;

        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
    }

    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        canOpenShop = obj == DayTime.Morning;
    }

    /// <summary>
    /// If the shop is destroyed while open, the pending day-end call is completed at once and the
    /// night fade and wheel animation are stopped.
    /// </summary>
    void OnDestroy()
    {
        Instance = null;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnSaveToDungeon -= GameSlot_OnSaveToDungeon;
        }

        if (!IsShopClosed)
        {
            changeTimeAndCloseCall.Complete();
            CameraManager.Instance.nightFilter.StopFade(false);
            GUIManager.Instance.dayAfternoonPanel.StopWheelAnimation();
        }
    }

    /// <summary>
    /// Every slot is serialized, including empty ones, so an entry's index in items equals its
    /// chest slot index and SetChestFromSave can put it back in place.
    /// </summary>
    ChestSaveInfo GetChestSaveInfo(Chest chest)
    {
        var chestInfo = new ChestSaveInfo();
        ItemSaveInfo itemSlotInfo = null;
        itemSlotInfo = null;
        for (int j = 0; j < chest.ChestContent.Count; j++)
        {
            itemSlotInfo = new ItemSaveInfo(chest.ChestContent[j]);
            chestInfo.items.Add(itemSlotInfo);
            
        }
        return chestInfo;
    }

    /// <summary>
    /// Restores items to the same slot index; an entry with an empty name or an unknown item is
    /// skipped, leaving that slot as it was.
    /// </summary>
    void SetChestFromSave(Chest chest, ChestSaveInfo save)
    {
        for (int j = 0; j<save.items.Count;j++)
        {
            if (!string.IsNullOrEmpty(save.items[j].name))
            {
                var master = ItemDatabase.GetItemByName(save.items[j].name);
                if (master != null)
                {
                    ItemStack tempStack = ItemStack.Create(master, save.items[j].quantity);
                    if (save.items[j].enchantmentLevel > 0)
                    {
                        Equipment eq = tempStack.GetComponent<Equipment>();
                        var enc = RecipeManager.Instance.GetEnchantment(master.name, 0);
                        for (int k = 0; k < save.items[j].enchantmentLevel; k++)
                        {
                            eq.EnchantWith(enc);
                        }
                    }
                    chest.SetItem(tempStack, j);

                }
            }
        }
    }

    /// <summary>
    /// Copies the helper chest into the save only while no earlier helper batch is pending, and
    /// sets helperSoldItems when the chest has any slots.
    /// </summary>
    void GameSlot_SaveOnDayChange()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;

        //ShopHelper
        Chest chest = references.shopHelperChest;
        if (chest && !gameSlot.shopSaveInfo.helperSoldItems)
        {
            gameSlot.shopSaveInfo.helperChest = GetChestSaveInfo(chest);
            if (chest.ChestContent.Count > 0)
            {
                gameSlot.shopSaveInfo.helperSoldItems = true;
            }
        }
    }


    /// <summary>
    /// Writes every shop container into the given slot: shop chests in order, the sales box, the
    /// helper chest, the bed chest, one entry per showcase slot in itemPoints order, and one name
    /// or null per decorative slot. The lists are cleared first so repeated saves replace the
    /// entries instead of appending to them.
    /// </summary>
    public void GameSlot_OnSaveToDungeon(GameSlot obj)
    {
        ItemSaveInfo itemSlotInfo = null;
        Chest chest = null;
        //Shop chests
        obj.shopSaveInfo.shopChests.Clear();
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            chest = references.shopChests[i];
            obj.shopSaveInfo.shopChests.Add(GetChestSaveInfo(chest));
        }

        //Sales Box
        chest = references.salesBox;
        if (chest)
        {
            obj.shopSaveInfo.salesBox = GetChestSaveInfo(chest);
        }

        // shop helper
        chest = references.shopHelperChest;
        if (chest && !obj.shopSaveInfo.helperSoldItems)
        {
            // The helper chest is saved only when it holds at least one named item, so an empty
            // chest does not overwrite a pending saved batch.
            if (chest.ChestContent.Find(x => x != null && !string.IsNullOrEmpty(x.name)) != null)
            {
                obj.shopSaveInfo.helperChest = GetChestSaveInfo(chest);
                if (chest.ChestContent.Count > 0)
                {
                    obj.shopSaveInfo.helperSoldItems = true;
                }
            }
        }

        // bed chest
        chest = bedChest;
        if (chest)
        {
            obj.shopSaveInfo.bedChest = GetChestSaveInfo(chest);
        }

        obj.shopSaveInfo.shopShowcases.Clear();
        for (int i = 0; i < itemPoints.Count; i++)
        {
            var showcaseSlot = itemPoints[i];
            // An entry is made for empty slots too, keeping one entry per slot for the loader's
            // counter.
            itemSlotInfo = new ItemSaveInfo(showcaseSlot.itemStack);

            obj.shopSaveInfo.shopShowcases.Add(itemSlotInfo);

        }

        obj.shopSaveInfo.shopDecorativeItems.Clear();
        for (int i = 0; i < references.shopDecorativeSlots.Count; i++)
        {
            if(references.shopDecorativeSlots[i] && references.shopDecorativeSlots[i].decorativeMaster != null)
                obj.shopSaveInfo.shopDecorativeItems.Add(references.shopDecorativeSlots[i].decorativeMaster.name);
            else
                obj.shopSaveInfo.shopDecorativeItems.Add(null);

        }
    }

    /// <summary>
    /// Entry point: creates shopStats before LoadShopFromSave uses it and moves this object to the
    /// shop's position. It then prepares the shared PolyNav2D map with automatic regeneration off,
    /// links the village door to the shop door, and moves rescued items into the chests.
    /// </summary>
    public void Init()
    {
        shopStats = new ShopStats();

        ResetShopStats();
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;

        LoadShopFromSave(gameSlot);

        transform.position = _shop.transform.position;

        _shopBB2D = new BoundingBox2D(_shop.transform);
        _polynav = PolyNav2D.current;
        // Map generation is switched off here and done explicitly by PlacePolynavInBB when the
        // player enters the shop.
        _polynav.generateOnUpdate = false;
        _polynav.regenerateFlag = false;

        _polynav.transform.position = Vector3.zero;

		villageEntranceDoor.SetActionable(references.shopEntranceDoor);
        villageEntranceDoor.onExecuteAction.AddListener(references.shopEntranceDoor.OpenDoorFromOutside);

        RecoverRescuedItems();
    }

    /// <summary>
    /// Multipliers start at 1, luxury at 0.2 and the counters at 0; both callers add the level's
    /// visitor cap to overcapacity after this reset.
    /// </summary>
    void ResetShopStats()
    {
        shopStats["fasterWalkers"] = 1f;
        shopStats["generousCustomers"] = 1f;
        shopStats["repelThieves"] = 0;
        shopStats["luxury"] = 0.2f;
        shopStats["longerDays"] = 1f;
        shopStats["patientCustomers"] = 1;
        shopStats["overcapacity"] = 0;
        shopStats["delay"] = 0;
    }

    /// <summary>
    /// Context-menu helper: creates stacks from listItems under the rescued items parent and runs
    /// the same recovery that Init runs.
    /// </summary>
    [ContextMenu("PrepareTestList")]
    public void PrepareTestList()
    {
        foreach (var item in listItems)
        {
            var itemStack = ItemStack.Create(ItemDatabase.GetItemByName(item.name), item.quantity);
            itemStack.transform.SetParent(_rescuedItemsParent);
        }

        RecoverRescuedItems();
    }

    /// <summary>
    /// Moves every ItemStack under the rescued items parent into the shop chests, trying the chests
    /// from index 0 upward; a stack that no chest accepts is dropped 30 units below the first
    /// chest. The drop branch reads shopChests[0], so the shop needs at least one chest.
    /// </summary>
    void RecoverRescuedItems()
    {
        List<ItemStack> rescuedItemStacks = new List<ItemStack>(_rescuedItemsParent.GetComponentsInChildren<ItemStack>());
        // Each pass removes item 0, placed or dropped; an item placed nowhere leaves the inner
        // loop through the drop branch.
        while (rescuedItemStacks.Count > 0)
        {
            var item = rescuedItemStacks[0];
            // Destroyed or empty stacks are discarded without trying any chest.
            if (item == null || item.Quantity == 0)
            {
                rescuedItemStacks.RemoveAt(0);
                if (item != null)
                    GameObject.Destroy(item.gameObject);
                continue;
            }
            
            bool placed = false;
            int index = 0;
            while (!placed)
            {
                if (index < references.shopChests.Count)
                {
                    // On success the stack leaves the work list, and it is destroyed once its
                    // Quantity has reached zero.
                    placed = references.shopChests[index].TryAddItem(item);
                    if (placed)
                    {
                        if (item.Quantity <= 0)
                        {
                            GameObject.Destroy(item.gameObject);
                        }
                        rescuedItemStacks.RemoveAt(0);
                    }

                    index++;
                }
                else
                {
                    // The stack is unparented first so that it no longer counts as a rescued item.
                    item.SetParent(null, false);
                    item.transform.position = references.shopChests[0].transform.position - Vector3.up * 30;
                    item.Drop(references.shopChests[0].transform.position - Vector3.up * 30, 20);
                    rescuedItemStacks.RemoveAt(0);
                    placed = true;
                }
            }
        }
    }


    public void OnWillInShopChanged(bool _isWillInShop)
    {
        if (_isWillInShop)
        {
            ApplySpeedFactor();
        }
        else
        {
            UnapplySpeedFactor();
        }
    }

    /// <summary>
    /// Creates a single timer-less speed effect on the hero using willShopModeSpeedFactor, or
    /// restarts the existing one; UnapplySpeedFactor destroys it and clears the static reference so
    /// the next call builds a new one.
    /// </summary>
    public void ApplySpeedFactor()
    {
        if (shopSpeedEffect)
        {
            shopSpeedEffect.Restart();
        }
        else
        {
            GameObject effectObject = new GameObject("shopSpeedEffect");
            shopSpeedEffect = effectObject.AddComponent<SpeedEffect>();
            shopSpeedEffect.hasTimer = false;
            shopSpeedEffect.multiplier = Constants.GetFloat("willShopModeSpeedFactor");
            shopSpeedEffect.transform.SetParent(HeroMerchant.Instance.transform);
            shopSpeedEffect.Init();
        }
    }

    public void UnapplySpeedFactor()
    {
        if (shopSpeedEffect)
        {
            shopSpeedEffect.Destroy();
            shopSpeedEffect = null;
        }
    }

    /// <summary>
    /// Starts the bed wake-up. The hero is put on the flying layer with movement and panel changes
    /// locked, and the bed benefits are granted now; OnAnimationFinished, hooked in UpgradeBedTo,
    /// releases the locks when the Bed_WakeUp state exits.
    /// </summary>
    public void PlayWillBedAnimation()
    {
        bedAnimator.SetTrigger("WakeUp");
        HeroMerchantController hm = HeroMerchant.Instance.heroMerchantController;
        hm.SetFlyingLayer();
        hm.ForbidMovement();
        hm.DisableMoveInput();
        GUIManager.Instance.PreventPanelChange();
        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Reads the absorption and shield values from constant arrays indexed by bed level and applies
    /// each only when it is positive, so a level whose entries are 0 leaves the hero's current
    /// values alone.
    /// </summary>
    public static void GiveWillBedBenefits(int bedLevel)
    {
        float absorption = Constants.GetFloatArray("bedAbsorptionPerLevel")[bedLevel];
        int shield = Constants.GetIntArray("bedShieldsPerLevel")[bedLevel];

        HeroMerchantStats stats = HeroMerchant.Instance.heroMerchantStats;
        if (absorption > 0)
        {
            HeroMerchant.Instance.SetAbsorption(absorption);
        }

        if (shield > 0)
        {
            stats.shield.Value = shield;
        }
    }

    /// <summary>
    /// Hands control back after the wake-up. It teleports the hero to willStartPoint and re-checks
    /// the helper, then forces one depth-order pass so the sprite sorts correctly right away.
    /// Finally it reapplies the shop speed and reopens input, pause and the HUD.
    /// </summary>
    void OnAnimationFinished()
    {
        HeroMerchantController hm = HeroMerchant.Instance.heroMerchantController;
        hm.SetDefaultLayer();
        hm.TeleportTo(willStartPoint.position);
        hm.EnableHeroMerchantArt(false);
        CheckHelperInstance();
        var depthOrderer = hm.heroMerchantArt.GetComponentInChildren<SpriteDepthOrderRender>();
        if (depthOrderer)
        {
            depthOrderer.Start();
            depthOrderer.Update();
        }
        hm.EnableMoveInput();
        hm.AllowMovement();
        hm.SetDirection(HeroMerchantController.Direction.Front);
        ApplySpeedFactor();
        GUIManager.Instance.canOpenPause = true;
        GUIManager.Instance.AllowPanelChange();
        HUDManager.Instance.ShowAll();
    }

    public void PlayCashRegisterAnimation() //of the sale animation
    {
        if (cashAnimator)
        {
            cashAnimator.SetTrigger("Charge");
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("cashRegisterSaleVibrationIntensity"), Constants.GetFloat("cashRegisterSaleVibrationDuration"));
        }
    }

    /// <summary>
    /// Counts the showcase slots that currently hold a stack.
    /// </summary>
    public int GetRemainingNumberOfItemsToSell()
    {
        int count = 0;
        for (short i = 0; i < Instance.itemPoints.Count; i++)
        {
            if (Instance.itemPoints[i].itemStack != null)
                count++;
        }
        return count;
    }

    /// <summary>
    /// On entering the shop, the property setter applies the speed effect and the navigation map is
    /// regenerated over the shop's bounds. A SlimePet, if present, is disabled, and the helper
    /// start point is shown with Reset called on its first child.
    /// </summary>
    public void PlacePolynavInShop()
    {
        isWillInShop = true;
        
        _polynav.transform.position = _shopBB2D.Center;
        PlacePolynavInBB(_shopBB2D);

        //Disable the pet if present
        SlimePet pet = FindObjectOfType<SlimePet>();
        if (pet)
        {
            pet.enabled = false;
        }

        if(references.shopHelperStartPoint)
        {
            references.shopHelperStartPoint.gameObject.SetActive(true);
            if (references.shopHelperStartPoint.childCount > 0)
                references.shopHelperStartPoint.GetChild(0).Reset();
        }
    }

    /// <summary>
    /// Reverses the shop entry: the setter removes the speed effect, the pet is enabled again and
    /// the helper start point is hidden.
    /// </summary>
    public void PlacePolynavInEnvironment()
    {
        isWillInShop = false;

        //Enable the pet if present
        SlimePet pet = FindObjectOfType<SlimePet>();
        if (pet)
        {
            pet.enabled = true;
        }

        if (references.shopHelperStartPoint)
        {
            references.shopHelperStartPoint.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The master collider is cast to BoxCollider2D, so PolyNav2D needs a box collider for this
    /// sizing to apply.
    /// </summary>
    void PlacePolynavInBB(BoundingBox2D bb)
    {
        (_polynav.masterCollider as BoxCollider2D).size = bb.Size;
        _polynav.GenerateMap(true);
    }

    /// <summary>
    /// Closes the shop on the player's request and ends with the results panel. Completing
    /// changeTimeAndCloseCall runs ChangeTimeAndCloseShop now instead of when the timer ends. After
    /// spawning stops, the sales box is sold and prices register the end of the run. If nobody is
    /// buying or stealing, results show at once; otherwise visitors are told to leave and
    /// VisitorGenerator_OnVisitorLeft waits for an empty shop.
    /// </summary>
    public void CloseShop()
    {
        if (!canOpenShop)
            return;
        PlaylistManager.Instance.StartCloseShopTrack();

        changeTimeAndCloseCall.Complete();
        visitorGenerator.DisableSpawn();
        IsShopWaitingForResult = true;
        IsShopClosed = true;
        GUIManager.Instance.dayAfternoonPanel.Hide();
        CameraManager.Instance.nightFilter.PauseFade();

        SellAllSaleBoxItems();
        ItemPriceManager.Instance.RegisterEndOfRun();
        if (OnShopClose != null)
            OnShopClose();

        if (!VisitorMind.IsAnyoneBuying() && !ThiefVisitorMind.IsAnyoneBusy())
        {
            ShowShopResultsAndClose();
        }
        else
        {
            IsWaitingToCloseShop = true;
            visitorGenerator.generatedVisitors.ForEach(x => x.SendAgentMessage<CloseShopMessage>());
            VisitorGenerator.OnVisitorLeft += VisitorGenerator_OnVisitorLeft;
        }
    }

    /// <summary>
    /// Unsubscribes itself once the visitor count reaches zero, so the results show once per close.
    /// </summary>
    private void VisitorGenerator_OnVisitorLeft(Agent obj)
    {
        if (visitorGenerator.VisitorsInShop <= 0)
        {
            ShowShopResultsAndClose();
            VisitorGenerator.OnVisitorLeft -= VisitorGenerator_OnVisitorLeft;
            IsWaitingToCloseShop = false;
        }
    }

    //Callback, not for preventing the closing wait
    public void OnClosedResultPanel()
    {
        // Clears the waiting flag after the panel closes and re-runs CheckHelperInstance for the
        // current shop.
        IsShopWaitingForResult = false;
        CheckHelperInstance();
    }

    /// <summary>
    /// Ends the day for good: canOpenShop is cleared and the helper is destroyed after 0.2 seconds.
    /// Visitors not in the cash queue are sent away, and the screen fades to night with the results
    /// panel. Any ShopHelper gets a close message, being given an agent system first if it has
    /// none.
    /// </summary>
    private void ShowShopResultsAndClose()
    {
        canOpenShop = false;
        //Stop Shop Helper instance from working
        var helperMind = references.GetComponentInChildren<ShopHelperMind>(true);
        if (helperMind)
        {
            Destroy(helperMind.gameObject, 0.2f);
        }

        for (int i = 0; i < visitorGenerator.generatedVisitors.Count; i++)
        {
            var visitor = visitorGenerator.generatedVisitors[i] as Visitor;

            if (visitor && !visitorsInQueue.Contains(visitor))
            {
                visitor.SendAgentMessage<CloseShopMessage>();
            }
        }

        FadeToNightAndCloseShopDefinitely(true);

        ShopHelper helper = FindObjectOfType<ShopHelper>();
        if(helper)
        {
            if(helper.AgentSystem() == null)
            {
                helper.Init(FindObjectOfType<AgentSystem>(), null, null);
            }
            helper.SendAgentMessage(new CloseShopMessage());
        }
        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Runs the same close sequence without the results panel and without the wait flags. When
    /// nobody is buying it fades right away; otherwise it only sends close messages.
    /// </summary>
    public void CloseShopWithoutResultsPanel()
    {
        if (!canOpenShop)
            return;
        canOpenShop = false;
        PlaylistManager.Instance.StartCloseShopTrack();

        changeTimeAndCloseCall.Complete();
        visitorGenerator.DisableSpawn();
        IsShopClosed = true;
        GUIManager.Instance.dayAfternoonPanel.Hide();
        CameraManager.Instance.nightFilter.PauseFade();

        if (OnShopClose != null)
            OnShopClose();

        // Only buyers are checked here; CloseShop also waits for busy thieves.
        if (!VisitorMind.IsAnyoneBuying())
        {
            for (int i = 0; i < visitorGenerator.generatedVisitors.Count; i++)
            {
                var visitor = visitorGenerator.generatedVisitors[i] as Visitor;

                if (visitor && !visitorsInQueue.Contains(visitor))
                {
                    visitor.SendAgentMessage<CloseShopMessage>();
                }
            }

            FadeToNightAndCloseShopDefinitely();
        }
        else
        {
            // While someone is still buying, the fade is left to UpdateQueue and
            // OnOpenedShopDayChanged, which start it once their closing checks pass.
            visitorGenerator.generatedVisitors.ForEach(x => x.SendAgentMessage<CloseShopMessage>());
        }

        //Stop Shop Helper instance from working
        ShopHelper shopHelper = FindObjectOfType<ShopHelper>();
        if (shopHelper)
        {
            if (shopHelper.AgentSystem() == null)
            {
                shopHelper.Init(FindObjectOfType<AgentSystem>(), null, null);
            }
            shopHelper.SendAgentMessage(new CloseShopMessage());
        }

        SellAllSaleBoxItems();

        GiveWillBedBenefits(GameManager.Instance.currentGameSlot.townboardSaveInfo.GetBedLevel());
    }

    /// <summary>
    /// Removes the day-change watcher and stops the night filter, then fades. In the first callback
    /// time moves to afternoon, all generated visitors are destroyed and the slot is saved; in the
    /// second, either the results panel opens or the hero gets movement back.
    /// </summary>
    private void FadeToNightAndCloseShopDefinitely(bool showShopResultPanel = false)
    {
        TimeManagerV2.Instance.OnDayTimeChange -= OnOpenedShopDayChanged;

        CameraManager.Instance.nightFilter.StopFade(false);

        GUIManager.Instance.FadeBoth(() => {
            ChangeTimeAndCloseShop();
            GUIManager.Instance.dayAfternoonPanel.StopWheelAnimation();

            for (int i = 0; i < visitorGenerator.generatedVisitors.Count; i++)
            {
                Destroy(visitorGenerator.generatedVisitors[i].gameObject);
            }

            GameManager.Instance.SaveSlotOnGoToDungeon(true);
        }, () =>
        {
            if (showShopResultPanel)
            {
                GUIManager.Instance.GoToShopResultsPanel();
            }
            else
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            }


        }, 1f, true);
    }

    /// <summary>
    /// Sells the whole sales box for gold at a reduced price: correct price × (1 −
    /// salesboxPricePercentPerLevel[level]), truncated. A correct price of 40 with 0.25 gives 30
    /// per unit, so 3 units add 90 gold. With 0.99 the result is 0.4, truncated to 0 and raised to
    /// 1.
    /// </summary>
    public void SellAllSaleBoxItems()
    {
        int amountToSell = 0;
        var saleBoxContent = new List<ItemStack>(references.salesBox.ChestContent);
        // Destroyed or empty slots are dropped from the working copy so that only real stacks are
        // priced and destroyed.
        saleBoxContent.RemoveAll(x => !x);
        if (saleBoxContent != null)
        {
            for (int i = 0; i < saleBoxContent.Count; i++)
            {
                var itemStack = saleBoxContent[i];
                // Each item sells for at least 1 gold.
                var sellingPrice = Mathf.Max(1, (int)(ItemPriceManager.Instance.GetCorrectPrice(itemStack.master)
                        * (1f - Constants.GetFloatArray("salesboxPricePercentPerLevel")[GameManager.Instance.currentGameSlot.townboardSaveInfo.GetSalesBoxLevel()])));
                if (sellingPrice > 0)
                {
                    amountToSell += (sellingPrice * itemStack.Quantity);
                    references.salesBox.SetItem(null, i);
                }
                itemStack.Hide();
            }
            // Statistics receive every sold item's master and the total before the gold is added.
            HeroStatistics.Instance.RegisterSalesBoxSell(saleBoxContent.ConvertAll(x => x.master), amountToSell);
            if (amountToSell > 0)
            {
                HeroMerchant.Instance.addGold(amountToSell);
            }
            saleBoxContent.ForEach(x => Destroy(x));
        }
    }

    /// <summary>
    /// Day-end step used both as the timer callback and inside the fade. It completes the timer so
    /// it does not fire later, closes the entrance door if it is open, and switches time to
    /// afternoon.
    /// </summary>
    void ChangeTimeAndCloseShop()
    {
        changeTimeAndCloseCall.Complete();
        if (IsShopOpen())
        {            
            references.shopEntranceDoor.CloseShop();
        }
        TimeManagerV2.Instance.ChangeToAfternoon();

    }

    /// <summary>
    /// Pending day-end delayed call, set by OpenShop and completed by the close paths and by
    /// OnDestroy.
    /// </summary>
    Tween changeTimeAndCloseCall;

    /// <summary>
    /// The shop day lasts timePerShopLvl[level] minutes, converted to seconds and scaled by
    /// longerDays; 3 minutes with longerDays 1.2 gives 216 seconds. The same duration drives the
    /// day-end call, the night filter fade and the day wheel, so all three finish together, and all
    /// follow Unity's time scale.
    /// </summary>
    public void OpenShop()
    {
        if (!canOpenShop)
            return;
        float shopDuration = Constants.GetFloatArray("timePerShopLvl")[GameManager.Instance.currentGameSlot.townboardSaveInfo.GetShopLevel()] * 60;
        shopDuration *= shopStats["longerDays"];
        //Finish visit day in X seconds
        changeTimeAndCloseCall = DOVirtual.DelayedCall(shopDuration, ChangeTimeAndCloseShop, false);
        CameraManager.Instance.nightFilter.SetFade(1f, shopDuration).SetUpdate(false);
        GUIManager.Instance.dayAfternoonPanel.StartWheelAnimation(shopDuration);

        //Also execute change it on shop closed
        TimeManagerV2.Instance.OnDayTimeChange += OnOpenedShopDayChanged;

        questVisitorsInQueue = new Queue<QuestVisitor>();
        questVisitorsInQueue.Clear();

        if (references && references.shopQuest)
        {
            references.shopQuest.InUse = false;
        }

        visitorGenerator.EnableSpawn();
        IsShopClosed = false;
        PlaylistManager.Instance.StartOpenShopTrack();

        if (OnShopOpen != null)
            OnShopOpen();
    }

    /// <summary>
    /// After closing, a day-time change starts the final fade once nobody is queued, buying or
    /// stealing.
    /// </summary>
    void OnOpenedShopDayChanged(DayTime time)
    {
        if (visitorsInQueue.Count == 0 && IsShopClosed && !VisitorMind.IsAnyoneBuying() && !ThiefVisitorMind.IsAnyoneBusy())
        {
            FadeToNightAndCloseShopDefinitely();
        }
    }

    /// <summary>
    /// Reports the entrance door state, which is separate from IsShopClosed.
    /// </summary>
    public bool IsShopOpen()
    {
        return references.shopEntranceDoor.opened;
    }

    public bool IsThereAnyVisitorInTheShop()
    {
        return visitorGenerator.generatedVisitors.Count > 0;
    }

    // - Queue mechanism
    public int WaitInCashQueue(Visitor visitor)
    {
        // The returned position is the queue length before joining, so the first visitor gets 0
        // and the third gets 2; GetTargetPointByQueuePosition turns it into a point.
        var queuePosition = visitorsInQueue.Count;
        visitorsInQueue.Enqueue(visitor);
        Debug.Log("Queue request: " + queuePosition + " with " + visitorsInQueue.Count);
        return queuePosition;
    }

    public TargetPoint GetTargetPointByQueuePosition(int i)
    {
        // Positions past the last queue point share the final point, so position 7 with five
        // points uses point 4.
        if (i < references.queuePoints.Count)
        {
            return references.queuePoints[i];
        }
        return references.queuePoints.Last();
    }

    /// <summary>
    /// Tells each visitor from advanceFromIndex onward its position, which is its index in the
    /// current queue order; once the queue is empty after closing and nobody is buying, the final
    /// fade starts.
    /// </summary>
    public void UpdateQueue(int advanceFromIndex = 0)
    {
        Debug.Log("Update queue with count " + visitorsInQueue.Count);
        Visitor[] queue = visitorsInQueue.ToArray();
        for (int i = advanceFromIndex; i < queue.Length; i++)
        {
            var visitor = queue[i];
            visitor.SendAgentMessage(new AdvanceInQueueMessage(i));
        }
        if (visitorsInQueue.Count == 0 && IsShopClosed && !VisitorMind.IsAnyoneBuying())
        {
            FadeToNightAndCloseShopDefinitely();
        }
    }

    public void LeaveQueue(int index)
    {
        // Removes the visitor at a position by rebuilding the queue, then advances only those
        // behind it. With A, B, C, D and index 1, B leaves, and C and D are told positions 1 and
        // 2.
        var aux = new List<Visitor>(visitorsInQueue.ToArray());
        aux.RemoveAt(index);
        visitorsInQueue = new Queue<Visitor>(aux);
        Instance.UpdateQueue(index);
    }
    // --

    // - Quest Queue mechanism
    public int WaitInQuestQueue(QuestVisitor visitor)
    {
        // Uses the same position scheme as the cash queue, mapped onto the quest queue points.
        var queuePosition = questVisitorsInQueue.Count;
        questVisitorsInQueue.Enqueue(visitor);
        Debug.Log("Queue request: " + queuePosition + " with " + questVisitorsInQueue.Count);
        return queuePosition;
    }

    public TargetPoint GetTargetPointByQuestQueuePosition(int i)
    {
        if (i < references.queueQuestPoints.Count)
        {
            return references.queueQuestPoints[i];
        }
        return references.queueQuestPoints.Last();
    }

    /// <summary>
    /// Unlike UpdateQueue, it does not check for the end of the day.
    /// </summary>
    public void UpdateQuestQueue(int advanceFromIndex = 0)
    {
        QuestVisitor[] queue = questVisitorsInQueue.ToArray();
        for (int i = advanceFromIndex; i < queue.Length; i++)
        {
            var visitor = queue[i];
            visitor.SendAgentMessage(new AdvanceInQueueMessage(i));
        }
    }

    public void LeaveQuestQueue(int index)
    {
        // Removes by position and advances only those behind, as LeaveQueue does for the cash
        // queue.
        var aux = new List<QuestVisitor>(questVisitorsInQueue.ToArray());
        aux.RemoveAt(index);
        questVisitorsInQueue = new Queue<QuestVisitor>(aux);
        UpdateQuestQueue(index);
    }
    // --

    public void OnDrawGizmosSelected()
    {
        // Needs _shop and _shopBB2D from Init; it draws a grey diagonal across each renderer's
        // bounds and the shop box in red.
        foreach (var renderer in _shop.GetComponentsInChildren<Renderer>(true))
        {
            Gizmos.color = Color.gray;
            var bounds = renderer.bounds;
            Gizmos.DrawLine(bounds.min, renderer.bounds.max);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(_shopBB2D.Center, _shopBB2D.Size);
    }

    #region Inventory
    /// <summary>
    /// Appends matching stacks from the shop chests and then the bed chest to the caller's list and
    /// returns the summed counts; -1 marks a null search item.
    /// </summary>
    public int GetChestItemsNonAlloc(ItemMaster searchItem, List<ItemStack> result)
    {
        if (searchItem == null)
            return -1;
        int count = 0;
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            var chest = references.shopChests[i];
            count += chest.GetItemsNonAlloc(searchItem, result);
        }
        count += bedChest.GetItemsNonAlloc(searchItem, result);
        return count;
    }

    /// <summary>
    /// Total across all shop chests plus the bed chest; 0 for a null item.
    /// </summary>
    public int GetChestItemCount(ItemMaster searchItem)
    {
        if (searchItem == null)
            return 0;
        int count = 0;
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            var chest = references.shopChests[i];
            count += chest.GetItemCount(searchItem);
        }
        count += bedChest.GetItemCount(searchItem);
        return count;
    }

    /// <summary>
    /// Removes only when the chests hold enough, so a request for 5 with 3 stored returns false and
    /// removes nothing.
    /// </summary>
    public bool TryRemoveChestItem(ItemMaster item, int quantity = 1)
    {
        if (GetChestItemCount(item) >= quantity)
        {
            RemoveChestItem(item, quantity);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes from the shop chests in order until the quantity is met, then asks the bed chest for
    /// the rest. A request of 5 where chest 0 gives 2 and chest 1 gives 3 leaves 0 for the bed
    /// chest.
    /// </summary>
    public int RemoveChestItem(ItemMaster item, int quantity = 1)
    {
        int removedCount = 0;
        for (int i = 0; i < references.shopChests.Count && quantity > 0; i++)
        {
            var chest = references.shopChests[i];
            var count = chest.RemoveItem(item, quantity);
            quantity -= count;
            removedCount += count;
        }
        var count2 = bedChest.RemoveItem(item, quantity);
        quantity -= count2;
        removedCount += count2;
        return removedCount;
    }

    /// <summary>
    /// Searches only the shop chests; the bed chest is not included, and the list stays empty
    /// before references is set.
    /// </summary>
    List<ItemStack> GetAllChestItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<ItemStack> list = new List<ItemStack>();
        if (!references)
            return list;
        for (int i = 0; i < references.shopChests.Count; i++)
        {
            var chest = references.shopChests[i];
            list.AddRange(chest.GetAllItemsOfType(types));
        }
        return list;
    }

    /// <summary>
    /// Uses the live chests when a ShopManager exists, and otherwise sums the saved bed chest and
    /// shop chests by name; the hero's bag and equipment are added in both cases.
    /// </summary>
    public static int GetItemCountFromSave(ItemMaster searchItem)
    {
        GameSlot slot = GameManager.Instance.currentGameSlot;
        int count = 0;
        if (Instance)
        {
            count += Instance.GetChestItemCount(searchItem);
        }
        else
        {
            //retrieve chest order by order
            count += GetItemCountFromChestSave(searchItem, slot.shopSaveInfo.bedChest);
            for (int i = 0; i < slot.shopSaveInfo.shopChests.Count; i++)
            {
                count += GetItemCountFromChestSave(searchItem, slot.shopSaveInfo.shopChests[i]);
            }

        }
        count += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(searchItem);
        count += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(searchItem);
        return count;

    }

    /// <summary>
    /// Matches saved entries by item name and sums their quantities; entries with another name,
    /// including empty ones, add nothing.
    /// </summary>
    public static int GetItemCountFromChestSave(ItemMaster master, ChestSaveInfo chest)
    {
        int count = 0;
        for (int i = 0; i < chest.items.Count; i++)
        {
            if (chest.items[i].name == master.name)
            {
                count += chest.items[i].quantity;
            }
        }
        return count;
    }

    /// <summary>
    /// Sums the live chests, the hero's bag and the hero's equipment.
    /// </summary>
    public int GetItemCount(ItemMaster searchItem)
    {
        int count = GetChestItemCount(searchItem);
        count += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(searchItem);
        count += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(searchItem);
        return count;
    }

    /// <summary>
    /// Takes from the hero inventory first and passes only the remainder to the chests: quantity 5
    /// with 2 removed from the bag leaves 3 for RemoveChestItem. A remainder of zero or less leaves
    /// the chests untouched.
    /// </summary>
    public void RemoveItems(ItemMaster item, int quantity = -1)
    {
        quantity -= HeroMerchant.Instance.heroMerchantInventory.RemoveItem(item, quantity);
        if (quantity > 0)
        {
            RemoveChestItem(item, quantity);
        }
    }

    /// <summary>
    /// Chest items come first, followed by the hero inventory's items.
    /// </summary>
    public List<ItemStack> GetAllItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        List<ItemStack> itemStacks = new List<ItemStack>();
        itemStacks.AddRange(GetAllChestItemsOfType(types));
        itemStacks.AddRange(HeroMerchant.Instance.heroMerchantInventory.GetAllItemsOfType(types));
        return itemStacks;
    }
    #endregion
}
