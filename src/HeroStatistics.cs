/*
 * Keeps per-run and per-day counters in one scene-wide instance that gameplay code raises through
 * the Register methods and that other code reads straight from the public fields. Every kill or
 * chest method raises its own counter and a shared total in one call, and the shop methods fill
 * lists kept aligned by index. The two Reset methods clear the dungeon and shop groups separately.
 * Hero deaths go around both: a static death event increments a counter stored in the current game
 * slot.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counters of the current dungeon run (enemies killed, chests opened) and of the current shop day (customers,
/// items sold, thieves, quest rewards, popularity changes), read by the results panels, plus the deaths of the
/// hero over the whole slot. Lives on the GameManager's object.
/// </summary>
public class HeroStatistics : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so the most recently woken instance wins; OnDestroy clears it only while it
    /// still points at the destroyed object.
    /// </summary>
    public static HeroStatistics Instance;

    /// <summary>
    /// Deaths of the hero in this slot, kept in the slot's achievements record.
    /// </summary>
    public int totalWillDeaths { get { return GameManager.Instance.currentGameSlot.achievements.willDeaths; } }

    [Header("Dungeon run")]
    public int enemiesKilledThisRun;
    public int bardPuppetsKilledThisRun;
    public int bladeTreeSproutsKilledThisRun;
    public int carnivorousMutaesKilledThisRun;
    public int clothTanglesKilledThisRun;
    public int deathGeneratorsKilledThisRun;
    public int desertBabySlimeKilledThisRun;
    public int desertSlimeKilledThisRun;
    public int electricPostsKilledThisRun;
    public int firePuppetKilledThisRun;
    public int flyingKamikazesKilledThisRun;
    public int flyingRepairGolemsKilledThisRun;
    public int forestBabySlimeKilledThisRun;
    public int forestLandscaperKilledThisRun;
    public int forestSeedersKilledThisRun;
    public int forestSlimeKilledThisRun;
    public int forestTanglesKilledThisRun;
    public int fruitTurretsKilledThisRun;
    public int goldMimicKilledThisRun;
    public int golemBabySlimeKilledThisRun;
    public int golemButlersKilledThisRun;
    public int golemHeadsKilledThisRun;
    public int golemHermitsKilledThisRun;
    public int golemKamikazesKilledThisRun;
    public int golemKingsKilledThisRun;
    public int golemSlimeKilledThisRun;
    public int golemSlimeTrapsKilledThisRun;
    public int golemSoldiersKilledThisRun;
    public int golemTanglesKilledThisRun;
    public int golemTurretsKilledThisRun;
    public int graafGeneratorKilledThisRun;
    public int ironMimicKilledThisRun;
    public int katamarisKilledThisRun;
    public int lavaCatapultsKilledThisRun;
    public int magicianPuppetsKilledThisRun;
    public int motherGolemsKilledThisRun;
    public int najaKilledThisRun;
    public int patrolGolemsKilledThisRun;
    public int rechargersKilledThisRun;
    public int repairDronesKilledThisRun;
    public int spinningMushroomsKilledThisRun;
    public int sporeBushesKilledThisRun;
    public int techBabySlimeKilledThisRun;
    public int techSlimeKilledThisRun;
    public int techTurretKilledThisRun;
    public int teslaBossesKilledThisRun;
    public int teslaTanglesKilledThisRun;
    public int venomousTanglesKilledThisRun;
    public int windTreeSproutsKilledThisRun;
    public int woodMimicKilledThisRun;

    /// <summary>
    /// Total over all chest kinds; for example two wooden chests and one boss chest leave wooden at
    /// 2, boss at 1 and this at 3.
    /// </summary>
    public int chestsOpenedThisRun;
    public int woodenChestsOpenedThisRun;
    public int ironChestsOpenedThisRun;
    public int goldChestsOpenedThisRun;
    public int purpleChestsOpenedThisRun;
    public int bossChestsOpenedThisRun;

    [Header("Shop day")]
    public int customersThisRun;
    public int customersBuyingThisRun;
    public int thievesThisRun;
    /// <summary>
    /// One entry per item sold at the counter, with its total quantity and gold at the same index.
    /// </summary>
    public List<ItemMaster> itemsSoldThisRun = new List<ItemMaster>();
    /// <summary>
    /// Grows only inside RegisterItemSell alongside the other two lists; appending to one of them
    /// from elsewhere would misalign every later index.
    /// </summary>
    public List<int> itemsSoldQuantityThisRun = new List<int>();
    /// <summary>
    /// Holds gold totals per item, not unit prices, since each sale's gold is added onto the entry.
    /// </summary>
    public List<int> itemsSoldPriceThisRun = new List<int>();
    /// <summary>
    /// Entries are not merged, so an item sold twice through the sales box appears twice, and the
    /// gold is kept only as one total for all of them.
    /// </summary>
    public List<ItemMaster> salesBoxItemsSoldThisRun = new List<ItemMaster>();
    public int totalSalesBoxGoldThisRun;
    public List<ItemMaster> helperItemsSoldThisRun = new List<ItemMaster>();
    public int totalHelperGoldThisRun;
    /// <summary>
    /// One entry per robbery, even for an item already robbed, with quantity and gold at matching
    /// indexes in the next two lists.
    /// </summary>
    public List<ItemMaster> robbedItemsThisRun = new List<ItemMaster>();
    public List<int> robbedItemsQuantityThisRun = new List<int>();
    public List<int> robbedItemsPriceThisRun = new List<int>();
    /// <summary>
    /// Holds only the quest from the latest RegisterQuestReward call, whereas questRewardsThisRun
    /// adds up the gold of every call.
    /// </summary>
    public Quest questReward;
    public ItemMaster questRewardItem;
    public int questRewardsThisRun;
    /// <summary>
    /// RegisterPopularityChange keeps each item in at most one of these four lists.
    /// </summary>
    public List<ItemMaster> popularityAscendedToNeutral = new List<ItemMaster>();
    public List<ItemMaster> popularityAscendedToPopular = new List<ItemMaster>();
    public List<ItemMaster> popularityDescendedToNeutral = new List<ItemMaster>();
    public List<ItemMaster> popularityDescendedToLow = new List<ItemMaster>();

    void Awake()
    {
        Instance = this;
        // OnDie is a static event, so this subscription outlives any single hero object and must
        // be undone in OnDestroy.
        HeroMerchant.OnDie += RegisterWillDeath;
    }

    void OnDestroy()
    {
        // Without this, the destroyed component's handler would remain on the static event, and a
        // later instance subscribing again would make each death count twice.
        HeroMerchant.OnDie -= RegisterWillDeath;
        // A newer instance may already have replaced Instance in its own Awake; clearing
        // unconditionally would leave it null.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void RegisterWillDeath()
    {
        // Writes into the current slot's achievements, so neither Reset method touches it and the
        // count carries across runs and days; GameManager.Instance and its slot must exist when
        // the hero dies.
        GameManager.Instance.currentGameSlot.achievements.willDeaths++;
    }

    /// <summary>
    /// Called when a dungeon run starts from its first floor.
    /// </summary>
    public void ResetDungeonThisRunStatistics()
    {
        // Clears only dungeon counters; a new kill or chest counter must be zeroed here too, or it
        // would carry from one run into the next. Shop figures stay as they are.
        enemiesKilledThisRun = 0;
        bardPuppetsKilledThisRun = 0;
        bladeTreeSproutsKilledThisRun = 0;
        carnivorousMutaesKilledThisRun = 0;
        clothTanglesKilledThisRun = 0;
        deathGeneratorsKilledThisRun = 0;
        desertBabySlimeKilledThisRun = 0;
        desertSlimeKilledThisRun = 0;
        electricPostsKilledThisRun = 0;
        firePuppetKilledThisRun = 0;
        flyingKamikazesKilledThisRun = 0;
        flyingRepairGolemsKilledThisRun = 0;
        forestBabySlimeKilledThisRun = 0;
        forestLandscaperKilledThisRun = 0;
        forestSeedersKilledThisRun = 0;
        forestSlimeKilledThisRun = 0;
        forestTanglesKilledThisRun = 0;
        fruitTurretsKilledThisRun = 0;
        goldMimicKilledThisRun = 0;
        golemBabySlimeKilledThisRun = 0;
        golemButlersKilledThisRun = 0;
        golemHeadsKilledThisRun = 0;
        golemHermitsKilledThisRun = 0;
        golemKamikazesKilledThisRun = 0;
        golemKingsKilledThisRun = 0;
        golemSlimeKilledThisRun = 0;
        golemSlimeTrapsKilledThisRun = 0;
        golemSoldiersKilledThisRun = 0;
        golemTanglesKilledThisRun = 0;
        golemTurretsKilledThisRun = 0;
        graafGeneratorKilledThisRun = 0;
        ironMimicKilledThisRun = 0;
        katamarisKilledThisRun = 0;
        lavaCatapultsKilledThisRun = 0;
        magicianPuppetsKilledThisRun = 0;
        motherGolemsKilledThisRun = 0;
        najaKilledThisRun = 0;
        patrolGolemsKilledThisRun = 0;
        rechargersKilledThisRun = 0;
        repairDronesKilledThisRun = 0;
        spinningMushroomsKilledThisRun = 0;
        sporeBushesKilledThisRun = 0;
        techBabySlimeKilledThisRun = 0;
        techSlimeKilledThisRun = 0;
        techTurretKilledThisRun = 0;
        teslaBossesKilledThisRun = 0;
        teslaTanglesKilledThisRun = 0;
        venomousTanglesKilledThisRun = 0;
        windTreeSproutsKilledThisRun = 0;
        woodMimicKilledThisRun = 0;

        chestsOpenedThisRun = 0;
        woodenChestsOpenedThisRun = 0;
        ironChestsOpenedThisRun = 0;
        goldChestsOpenedThisRun = 0;
        purpleChestsOpenedThisRun = 0;
        bossChestsOpenedThisRun = 0;
    }

    /// <summary>
    /// Called once the day's shop results have been shown.
    /// </summary>
    public void ResetShopThisRunStatistics()
    {
        // Lists are cleared in place rather than replaced, so code holding a reference to one of
        // them sees it empty. The dungeon counters and the slot's death count are left untouched.
        customersThisRun = 0;
        customersBuyingThisRun = 0;
        thievesThisRun = 0;
        itemsSoldThisRun.Clear();
        itemsSoldQuantityThisRun.Clear();
        itemsSoldPriceThisRun.Clear();
        salesBoxItemsSoldThisRun.Clear();
        totalSalesBoxGoldThisRun = 0;
        helperItemsSoldThisRun.Clear();
        totalHelperGoldThisRun = 0;
        robbedItemsThisRun.Clear();
        robbedItemsQuantityThisRun.Clear();
        robbedItemsPriceThisRun.Clear();
        questReward = null;
        questRewardItem = null;
        questRewardsThisRun = 0;
        popularityAscendedToNeutral.Clear();
        popularityAscendedToPopular.Clear();
        popularityDescendedToNeutral.Clear();
        popularityDescendedToLow.Clear();
    }

    #region Shop
    public void RegisterCustomerEnter()
    {
        customersThisRun++;
    }

    public void RegisterCustomerBuy()
    {
        customersBuyingThisRun++;
    }

    /// <summary>
    /// Thieves are counted here, while what each one took is recorded separately through
    /// RegisterThiefRobbery.
    /// </summary>
    public void RegisterThief()
    {
        thievesThisRun++;
    }

    /// <summary>
    /// Sales of the same item add up in one entry.
    /// </summary>
    public void RegisterItemSell(ItemMaster item, int quantity, int gold)
    {
        // IndexOf uses the item's equality to find an earlier entry; example: selling an item 2
        // for 50 gold and later 3 for 75 leaves one entry with quantity 5 and gold 125.
        int index = itemsSoldThisRun.IndexOf(item);
        if (index < 0)
        {
            // A new item is appended to all three lists together so the shared index stays valid.
            itemsSoldThisRun.Add(item);
            itemsSoldQuantityThisRun.Add(quantity);
            itemsSoldPriceThisRun.Add(gold);
        }
        else
        {
            itemsSoldQuantityThisRun[index] += quantity;
            itemsSoldPriceThisRun[index] += gold;
        }
    }

    public void RegisterSalesBoxSell(ItemMaster item, int gold)
    {
        // Each item is added separately while gold only adds to the total, so per-item gold cannot
        // be read back.
        salesBoxItemsSoldThisRun.Add(item);
        totalSalesBoxGoldThisRun += gold;
    }

    public void RegisterSalesBoxSell(List<ItemMaster> items, int gold)
    {
        // Example: a list of three items sold for 90 adds three entries and raises the total by
        // 90; an empty list still adds its gold.
        salesBoxItemsSoldThisRun.AddRange(items);
        totalSalesBoxGoldThisRun += gold;
    }

    public void RegisterHelperSell(List<ItemMaster> items, int gold)
    {
        // Same pattern as the sales box: items are appended unmerged, and gold is added to one
        // running total.
        helperItemsSoldThisRun.AddRange(items);
        totalHelperGoldThisRun += gold;
    }

    public void RegisterThiefRobbery(ItemMaster item, int quantity, int gold)
    {
        // Unlike RegisterItemSell there is no lookup, so robbing the same item twice leaves two
        // entries.
        robbedItemsThisRun.Add(item);
        robbedItemsQuantityThisRun.Add(quantity);
        robbedItemsPriceThisRun.Add(gold);
    }

    public void RegisterQuestReward(Quest quest, ItemMaster item, int gold)
    {
        // Example: quests paying 100 and then 40 leave questRewardsThisRun at 140, but questReward
        // and questRewardItem describe only the second.
        questReward = quest;
        questRewardItem = item;
        questRewardsThisRun += gold;
    }

    /// <summary>
    /// An item is listed only under its latest change of popularity.
    /// </summary>
    void RegisterPopularityChange(ItemMaster item, List<ItemMaster> list)
    {
        // Removes the item from all four lists, its target included, so repeating the same change
        // adds no duplicate; example: rising to popular and then falling to neutral leaves it only
        // in popularityDescendedToNeutral.
        popularityAscendedToNeutral.Remove(item);
        popularityAscendedToPopular.Remove(item);
        popularityDescendedToNeutral.Remove(item);
        popularityDescendedToLow.Remove(item);
        list.Add(item);
    }

    public void RegisterPopularityAscendedToNeutral(ItemMaster item)
    {
        RegisterPopularityChange(item, popularityAscendedToNeutral);
    }

    public void RegisterPopularityAscendedToPopular(ItemMaster item)
    {
        RegisterPopularityChange(item, popularityAscendedToPopular);
    }

    public void RegisterPopularityDescendedToNeutral(ItemMaster item)
    {
        RegisterPopularityChange(item, popularityDescendedToNeutral);
    }

    public void RegisterPopulatityDescendedToLow(ItemMaster item)
    {
        RegisterPopularityChange(item, popularityDescendedToLow);
    }
    #endregion

    #region Dungeon
    public void RegisterWoodenChestOpened()
    {
        // Each chest method raises its kind and the shared total in one call, so the total equals
        // the sum of the kinds as long as the counters change only through these methods and the
        // dungeon reset.
        woodenChestsOpenedThisRun++;
        chestsOpenedThisRun++;
    }

    public void RegisterIronChestOpened()
    {
        ironChestsOpenedThisRun++;
        chestsOpenedThisRun++;
    }

    public void RegisterGoldChestOpened()
    {
        goldChestsOpenedThisRun++;
        chestsOpenedThisRun++;
    }

    public void RegisterPurpleChestOpened()
    {
        purpleChestsOpenedThisRun++;
        chestsOpenedThisRun++;
    }

    public void RegisterBossChestOpened()
    {
        bossChestsOpenedThisRun++;
        chestsOpenedThisRun++;
    }

    /// <summary>
    /// Each kill method below raises its own kind and enemiesKilledThisRun; adding a kind needs a
    /// field, a method and a line in ResetDungeonThisRunStatistics.
    /// </summary>
    public void RegisterBardPuppetsDeath()
    {
        bardPuppetsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterBladeTreeSproutDeath()
    {
        bladeTreeSproutsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterCarnivorousMutaeDeath()
    {
        carnivorousMutaesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterClothTanglesDeath()
    {
        clothTanglesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterDeathGeneratorsDeath()
    {
        deathGeneratorsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterDesertBabySlimeDeath()
    {
        desertBabySlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterDesertSlimeDeath()
    {
        desertSlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterElectricPostsDeath()
    {
        electricPostsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterFirePuppetDeath()
    {
        firePuppetKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterFlyingKamikazeDeath()
    {
        flyingKamikazesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterFlyingRepairGolemDeath()
    {
        flyingRepairGolemsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterForestBabySlimeDeath()
    {
        forestBabySlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterForestSlimeDeath()
    {
        forestSlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterForestTangleDeath()
    {
        forestTanglesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    /// <summary>
    /// Mimics are counted as enemies like any other kind, so their kills also raise
    /// enemiesKilledThisRun.
    /// </summary>
    public void RegisterGoldMimicDeath()
    {
        goldMimicKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemBabySlimeDeath()
    {
        golemBabySlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemButlerDeath()
    {
        golemButlersKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemHeadDeath()
    {
        golemHeadsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemKamikazeDeath()
    {
        golemKamikazesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemKingDeath()
    {
        golemKingsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemSlimeDeath()
    {
        golemSlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemSlimeTrapDeath()
    {
        golemSlimeTrapsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemSoldierDeath()
    {
        golemSoldiersKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemTangleDeath()
    {
        golemTanglesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGolemTurretDeath()
    {
        golemTurretsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterGraafGeneratorDeath()
    {
        graafGeneratorKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterIronMimicDeath()
    {
        ironMimicKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterKatamarisDeath()
    {
        katamarisKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterLavaCatapultsDeath()
    {
        lavaCatapultsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterMagicianPuppetsDeath()
    {
        magicianPuppetsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterMotherGolemsDeath()
    {
        motherGolemsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterNajaDeath()
    {
        najaKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterPatrolGolemsDeath()
    {
        patrolGolemsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterRechargersDeath()
    {
        rechargersKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterRepairDronesDeath()
    {
        repairDronesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterTechBabySlimeDeath()
    {
        techBabySlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterTechSlimeDeath()
    {
        techSlimeKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterTelsaTanglesDeath()
    {
        teslaTanglesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    /// <summary>
    /// Bosses count one each toward enemiesKilledThisRun, the same as any other kill.
    /// </summary>
    public void RegisterTeslaBossesDeath()
    {
        teslaBossesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterTeslaTurretDeath()
    {
        // Kills reported here land in techTurretKilledThisRun, the only counter this method
        // touches besides the total.
        techTurretKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterVenomousTangleDeath()
    {
        venomousTanglesKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterWindTreeSproutDeath()
    {
        windTreeSproutsKilledThisRun++;
        enemiesKilledThisRun++;
    }

    public void RegisterWoodMimicDeath()
    {
        woodMimicKilledThisRun++;
        enemiesKilledThisRun++;
    }
    #endregion
}
