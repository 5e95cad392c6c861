using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class TownTests
    {
        internal static GameSlot Slot { get { return GameManager.Instance.currentGameSlot; } }
        internal static HeroMerchantInventory Bag { get { return HeroMerchant.Instance.heroMerchantInventory; } }
        internal static int Gold { get { return (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value; } }

        internal static void Give(string item, int quantity)
        {
            Assert.True(Bag.TryAddItem(ItemStack.Create(ItemDatabase.GetItemByName(item), quantity)));
        }

        // The hero's action on an interactive: its trigger's event, as the action button fires it.
        internal static void ActOn(Component interactive)
        {
            interactive.GetComponent<ActionTrigger>().onExecuteAction.Invoke();
        }

        // The hero talks to the townsperson: each press of the action finishes a line's typing or turns
        // the page, until the lines are over.
        internal static void Talk(Component person)
        {
            ActOn(person);
            for (int i = 0; i < 40 && System.Array.Exists(Object.FindObjectsOfType<CitizenDialog>(), d => d.Active); i++)
                TestGame.Press(KeyCode.J, 10);
        }

        // The townsperson the town board has hired, as the town shows him once hired.
        internal static T Hired<T>(GameObject person) where T : Component
        {
            person.SetActive(true);
            EngineLoop.Run(3);
            return person.GetComponent<T>();
        }

        // The panel's "Opened" leads its animator into the "Open" state, which lets the panel take input.
        internal static T Opened<T>() where T : InventoryPanel
        {
            TestGame.RunUntil(() => GUIManager.Instance.currentInventory is T, 120, typeof(T).Name + " opening");
            EngineLoop.Run(2);
            return (T)GUIManager.Instance.currentInventory;
        }

        internal static ShoperConfirmationPanel Confirmation(Component panel)
        {
            return panel.GetComponentInChildren<ShoperConfirmationPanel>(true);
        }

        // The yes button of the pop-up is to the left of the no button, which it selects first.
        internal static void AcceptConfirmation(Component panel)
        {
            var confirmation = Confirmation(panel);
            TestGame.RunUntil(() => EventSystem.current.currentSelectedGameObject == confirmation.buttonCancel.gameObject, 60, "the pop-up's buttons");
            TestGame.Press(KeyCode.A);
            Assert.Same(confirmation.buttonAccept.gameObject, EventSystem.current.currentSelectedGameObject);
            TestGame.Press(KeyCode.Return, 20);
        }

        // The townsperson's two choices: the first is selected once the question is typed, the second
        // lies below it.
        internal static void ChooseOption(int option)
        {
            OptionsDialog dialog = null;
            TestGame.RunUntil(() => (dialog = Object.FindObjectOfType<OptionsDialog>()) != null && dialog.IsWaitingForInput()
                && EventSystem.current.currentSelectedGameObject != null
                && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(dialog.transform), 600, "the question");
            if (option == 2)
                TestGame.Press(KeyCode.S);
            TestGame.Press(KeyCode.Return);
        }

        [Fact]
        public void TheBlacksmithForgesAnIronSwordFromTheEquippedTrainingSwordForGoldAndOre()
        {
            TestGame.PlayTown();
            var blacksmith = Hired<BlackSmithInteractive>(VillageManager.Instance.Blacksmith);
            ItemMaster training = ItemDatabase.GetItemByName("Training Sword");
            Bag.SetEquippedItemByType(ItemStack.Create(training, 1), HeroMerchantInventory.EquipmentSlot.Weapon1);
            Give("Iron Ore", 4);
            Give("Golem Shard", 1);
            HeroMerchant.Instance.addGold(1000);

            Talk(blacksmith.stand);
            var panel = Opened<BlacksmithPanel>();
            // The panel opens on the armour; the bumper goes on to the short swords.
            TestGame.Press(KeyCode.C);
            Assert.Equal("Iron Sword", panel.selectedRecipe.craftedItemName);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel);
            EngineLoop.Run(60);

            Assert.Equal(1000 - 200 - (150 + 3 * 40 + 300), Gold);
            Assert.Equal("Iron Sword", Bag.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1).master.name);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.Equal(0, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Golem Shard")));
        }

        [Fact]
        public void TheWitchBrewsAPotionFromJellyAndResinForHerLabourAndTheIngredientsValue()
        {
            TestGame.PlayTown();
            var witch = Hired<WitchInteractive>(VillageManager.Instance.Witch);
            Give("Slime Jelly", 2);
            Give("Amber Resin", 1);
            HeroMerchant.Instance.addGold(1000);

            Talk(witch.stand);
            ChooseOption(1);
            var panel = Opened<WitchPanel>();
            Assert.Equal("HP Potion II", panel.panelWitchPotions.selectedRecipe.craftedItemName);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel.panelWitchPotions);
            EngineLoop.Run(60);

            Assert.Equal(1000 - (100 + 2 * 25 + 450), Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("HP Potion II")));
            Assert.Equal(0, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Slime Jelly")));
            Assert.Equal(0, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Amber Resin")));
        }

        [Fact]
        public void TheWitchEnchantsTheEquippedSwordOneLevelUpForHerLabourAndOre()
        {
            TestGame.PlayTown();
            var witch = Hired<WitchInteractive>(VillageManager.Instance.Witch);
            ItemStack sword = ItemStack.Create(ItemDatabase.GetItemByName("Training Sword"), 1);
            Bag.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon1);
            Give("Iron Ore", 3);
            HeroMerchant.Instance.addGold(500);

            Talk(witch.stand);
            ChooseOption(2);
            var panel = Opened<WitchPanel>();
            // The armour tab is empty; the bumper goes on to the short swords.
            TestGame.Press(KeyCode.C);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel.panelWitchEnchantments);
            EngineLoop.Run(180);

            Assert.Equal(1, sword.Equipment.enchantmentLevel);
            Assert.Equal(400, Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.False(panel.blockInput);
        }

        [Fact]
        public void TheRivalSellsADiscoveredMaterialAtHalfAgainItsValue()
        {
            TestGame.PlayTown();
            var rival = Hired<RivalInteractive>(VillageManager.Instance.Rival);
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            CultureManager.Instance.DiscoverItem(ore);
            HeroMerchant.Instance.addGold(1000);
            int price = (int)(ItemPriceManager.Instance.GetCorrectPrice(ore) * 1.5f);

            Talk(rival.stand);
            var panel = Opened<RivalPanel>();
            // The merchant's tab first, then the golems' materials.
            TestGame.Press(KeyCode.C);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel);
            EngineLoop.Run(30);

            Assert.Equal(1000 - price, Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ore));
        }

        [Fact]
        public void TheHawkerSellsADecorationOfADiscoveredCultureOnceAndItGoesToTheShop()
        {
            TestGame.PlayTown();
            var hawker = Hired<HawkerInteractive>(VillageManager.Instance.Hawker);
            CultureManager.Instance.DiscoverItem(ItemDatabase.GetItemByName("Iron Ore"));
            ItemMaster statue = ItemDatabase.GetItemByName("GolemTableStatue");
            HeroMerchant.Instance.addGold(2000);
            int price = ItemPriceManager.Instance.GetCorrectPrice(statue);

            Talk(hawker.stand);
            var panel = Opened<HawkerPanel>();
            // The golems' tab lists their decorations but the boss's, the king not being beaten yet.
            Assert.Equal(statue, panel.itemSelector.slots[0].item);
            Assert.Null(panel.itemSelector.slots[1].item);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel);
            EngineLoop.Run(30);

            Assert.Equal(2000 - price, Gold);
            Assert.Contains("GolemTableStatue", Slot.decorativeItemsDiscovered);
            // Bought once, it is not sold again.
            TestGame.Press(KeyCode.J, 10);
            Assert.Equal(2000 - price, Gold);
            Assert.False(Confirmation(panel).IsWaitingForUserInput());
        }

        // The banker takes gold on a Sunday and pays it back later in the week at the day's rate.
        [Fact]
        public void TheBankerTakesASundayInvestmentAndPaysItBackAtTheDaysRate()
        {
            TestGame.PlayTown();
            Slot.townboardSaveInfo.bankerUnlocked = true;
            var banker = Hired<BankerInteractive>(VillageManager.Instance.Banker);
            MoonlighterCalendar.Instance.Init(6);
            Assert.True(MoonlighterCalendar.IsSunday);
            HeroMerchant.Instance.addGold(5000);

            Talk(banker);
            var panel = Opened<BankerPanel>();
            // From the units to the thousands, then one up.
            TestGame.Press(KeyCode.A, 10);
            TestGame.Press(KeyCode.A, 10);
            TestGame.Press(KeyCode.A, 10);
            TestGame.Press(KeyCode.W, 10);
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel);
            TestGame.Press(KeyCode.J, 30);
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.Equal(4000, Gold);
            Assert.Equal(1000, Slot.bankerSaveInfo.moneyInvested);
            Assert.Equal(6, Slot.bankerSaveInfo.dayAccepted);

            MoonlighterCalendar.Instance.Init(9);
            Talk(banker);
            panel = Opened<BankerPanel>();
            TestGame.Press(KeyCode.J);
            AcceptConfirmation(panel);
            int paid = Gold - 4000;
            Assert.Equal(panel.textTotal.text, paid.ToString("N0"));
            Assert.InRange(paid, 900, 1100);
            Assert.True(Slot.bankerSaveInfo.gathered);
            Assert.Equal(-1, Slot.bankerSaveInfo.dayAccepted);
        }

        internal static TownBoardInteractive Board { get { return Object.FindObjectOfType<TownBoardInteractive>(); } }

        // On the town board the action on an entry asks to confirm, "no" selected; "yes" is to its left.
        internal static void BuyOnTheBoard()
        {
            TestGame.Press(KeyCode.Return);
            TestGame.Press(KeyCode.A);
            TestGame.Press(KeyCode.Return);
        }

        [Fact]
        public void TheTownBoardHiresTheBlacksmithForHisFee()
        {
            TestGame.PlayTown();
            HeroMerchant.Instance.addGold(1000);

            Talk(Board.stand);
            ChooseOption(1);
            Opened<TownBoardPanel>();
            // The blacksmith's entry comes first.
            BuyOnTheBoard();

            Assert.True(Slot.townboardSaveInfo.IsBlacksmithUnlocked());
            Assert.Equal(1000 - Constants.GetInt("townboardBlacksmithUnlockCost"), Gold);
            // Hired once, the entry asks no more.
            BuyOnTheBoard();
            Assert.Equal(1000 - Constants.GetInt("townboardBlacksmithUnlockCost"), Gold);
        }

        // The board's shop page: the shop's row of levels from left to right, the first selected. The level bought,
        // its worker builds it.
        static void BuyShopLevel(int level, WorkerCinematicActionable worker)
        {
            Talk(Board.stand);
            ChooseOption(2);
            Opened<TownBoardPanel>();
            for (int i = 1; i < level; i++)
                TestGame.Press(KeyCode.D);
            BuyOnTheBoard();
            Assert.Equal(level, Slot.townboardSaveInfo.GetShopLevel());
            TestGame.RunUntil(() => worker.isActive, 1500, "level " + level + " built");
        }

        // The slot's progress: its four bosses beaten. Each beaten boss offers the shop's next level, whose worker
        // builds it; the second level brings the banker to the staff page.
        [Fact]
        public void TheTownBoardOffersAShopLevelForEachBeatenBossAndTheBankerWithTheSecond()
        {
            TestGame.PlayTown(0, TutorialTests.SavedSlot(slot => slot.culturesDefeated = 1 << (int)ItemMaster.Culture.Golem | 1 << (int)ItemMaster.Culture.Forest
                | 1 << (int)ItemMaster.Culture.Desert | 1 << (int)ItemMaster.Culture.Tech));
            HeroMerchant.Instance.addGold(40000);
            WorkerCinematicActionable worker = Object.FindObjectOfType<TownCinematics>().worker;
            Assert.True(Board.gameObjectWarningSignal.activeSelf);
            Assert.False(Slot.townboardSaveInfo.IsBankerAvailable());
            int[] shopCosts = Constants.GetIntArray("townboardShowUpgradeCost");

            BuyShopLevel(1, worker);
            // The new level's visitor cap takes the old one's place.
            Assert.Equal(Constants.GetIntArray("maxNumberOfVisitorsPerShop")[1], ShopManager.Instance.shopStats["overcapacity"]);

            // The first level lets the sales box and the cash machine be bought, below the shop's row.
            Talk(Board.stand);
            ChooseOption(2);
            Opened<TownBoardPanel>();
            TestGame.Press(KeyCode.S);
            BuyOnTheBoard();
            Assert.Equal(1, Slot.townboardSaveInfo.GetSalesBoxLevel());
            Assert.True(ShopManager.Instance.references.salesBox.gameObject.activeSelf);
            TestGame.Press(KeyCode.S);
            BuyOnTheBoard();
            Assert.Equal(1, Slot.townboardSaveInfo.GetCashMachineLevel());
            int spent = shopCosts[0] + Constants.GetIntArray("townboardSalesBoxUpgradeCost")[0] + Constants.GetIntArray("townboardCashMachineUpgradeCost")[0];
            Assert.Equal(40000 - spent, Gold);
            TestGame.Press(KeyCode.W);
            TestGame.Press(KeyCode.W);
            TestGame.Press(KeyCode.D);
            BuyOnTheBoard();
            Assert.Equal(2, Slot.townboardSaveInfo.GetShopLevel());
            TestGame.RunUntil(() => worker.isActive, 1500, "the second level built");

            // The banker's entry, three to the right of the blacksmith's.
            Talk(Board.stand);
            ChooseOption(1);
            Opened<TownBoardPanel>();
            for (int i = 0; i < 3; i++)
                TestGame.Press(KeyCode.D);
            BuyOnTheBoard();
            Assert.True(Slot.townboardSaveInfo.IsBankerUnlocked());
            Assert.Equal(40000 - spent - shopCosts[1] - Constants.GetInt("townboardBankerUnlockCost"), Gold);

            // The third and fourth levels, the last: the shop opens at it and a visitor comes in.
            TestGame.Press(KeyCode.L, 30);
            HeroMerchant.Instance.addGold(shopCosts[2] + shopCosts[3]);
            BuyShopLevel(3, worker);
            BuyShopLevel(4, worker);
            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            TestGame.RunUntil(() => Object.FindObjectOfType<VisitorMind>() != null, 3000, "a visitor");
        }

        [Fact]
        public void TheShopsDiagramCrossesTheBeatenDungeonsAndTheActionClosesIt()
        {
            TestGame.PlayTown(0, TutorialTests.SavedSlot(slot => slot.culturesDefeated = 1 << (int)ItemMaster.Culture.Golem | 1 << (int)ItemMaster.Culture.Forest));
            DiagramInteractive diagram = Object.FindObjectOfType<DiagramInteractive>();
            HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;

            ActOn(diagram);
            DiagramPanel panel = Assert.IsType<DiagramPanel>(GUIManager.Instance.currentInventory);
            Assert.False(hero.canMove);
            Assert.Equal(new[] { 1f, 1f, 0f, 0f }, panel.crosses.Select(c => c.color.a));
            Assert.Equal(new[] { true, true, false, false }, panel.paths.Select(p => p.color == panel.enabledPathColor));

            TestGame.RunUntil(() => panel.receiveInput, 150, "the diagram's button");
            TestGame.Press(KeyCode.J, 40);
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.False(panel.IsActive());
            Assert.True(hero.canMove);
        }

        [Fact]
        public void ADecorationPlacedOnTheShopsTableAddsItsStatsAndTakingItAwayRemovesThem()
        {
            TestGame.PlayTown();
            // A decoration is used when picked up and becomes the shop's to place.
            Assert.True(Bag.TryAddItem(ItemStack.Create(ItemDatabase.GetItemByName("MerchantTablePot"), 1)));
            DecorativeSlot table = ShopManager.Instance.references.shopDecorativeSlots.Find(x => x.place == DecorativeItemMaster.DecorationPlace.Table);
            float luxury = ShopManager.Instance.shopStats["luxury"];

            ActOn(table);
            TestGame.RunUntil(() => GUIManager.Instance.currentInventory is DecorativePanel, 60, "the decorations");
            TestGame.Press(KeyCode.Return);
            Assert.Equal("MerchantTablePot", table.decorativeMaster.name);
            Assert.Equal(luxury + 0.05f, ShopManager.Instance.shopStats["luxury"], 3);

            // The same one again takes it off the table.
            TestGame.Press(KeyCode.Return);
            Assert.Null(table.decorativeMaster);
            Assert.Equal(luxury, ShopManager.Instance.shopStats["luxury"], 3);
            TestGame.Press(KeyCode.L, 30);
            Assert.Null(GUIManager.Instance.currentInventory);
        }

        // A quest giver sent into the open shop as the visitor generator sends one.
        internal static QuestVisitor QuestGiver(ActiveQuest returning = null)
        {
            VisitorGenerator generator = ShopManager.Instance.visitorGenerator;
            VisitorGenerator.QuestVisitorGenerationParams giver = generator.questVisitors[0];
            Agent agent = generator.SpawnVisitor(generator.questVisitorPrefab.gameObject);
            agent.GetComponent<Animator>().runtimeAnimatorController = giver.runtimeAnimatorController;
            agent.GetComponent<QuestVisitorMind>().visitorType = giver.questVisitorType;
            if (returning != null)
                agent.SendAgentMessage(new HasReturnedForQuestMessage(returning));
            QuestPoint point = ShopManager.Instance.references.shopQuest;
            TestGame.RunUntil(() => point.offeringVisitor == agent, 1500, "the quest giver at the quest point");
            return (QuestVisitor)agent;
        }

        [Fact]
        public void AQuestOfferedAtTheQuestPointIsAcceptedInTheQuestPanel()
        {
            TestGame.PlayTown();
            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            QuestVisitor giver = QuestGiver();
            Quest quest = ((QuestVisitorMind)giver.Mind()).selectedQuest;

            ActOn(ShopManager.Instance.references.shopQuest);
            var panel = (QuestPanel)GUIManager.Instance.currentInventory;
            Assert.Equal(quest.reward.ToString("N0"), panel.textReward.text);
            Assert.Equal(0f, Time.timeScale);
            // The answer's dialog selects "accept" once shown.
            TestGame.RunUntil(() => EventSystem.current.currentSelectedGameObject != null, 60, "the answer");
            TestGame.Press(KeyCode.Return, 10);

            Assert.Equal(1f, Time.timeScale);
            ActiveQuest accepted = HeroMerchant.Instance.activeQuests.Find(x => x.quest == quest);
            Assert.NotNull(accepted);
            Assert.Equal(MoonlighterCalendar.TotalDays + quest.daysToComplete, accepted.completeDay);
            TestGame.RunUntil(() => giver == null, 1500, "the giver leaving");
        }

        [Fact]
        public void AQuestGiverBackOnTheDueDayTakesTheItemsFromTheShopAndPaysTheReward()
        {
            TestGame.PlayTown();
            Quest quest = QuestManager.GetQuests(x => x.name == "IronOreForTheForge")[0];
            var active = new ActiveQuest(quest, true, "QuestMerchant");
            HeroMerchant.Instance.activeQuests.Add(active);
            Give("Iron Ore", quest.quantity + 1);
            int gold = Gold;

            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            QuestGiver(active);
            ActOn(ShopManager.Instance.references.shopQuest);
            Assert.False(active.failed);
            Assert.Equal(gold + quest.reward, Gold);
            Assert.Equal(1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.True(active.completed);
            Assert.DoesNotContain(active, HeroMerchant.Instance.activeQuests);
            // After the reward's animation the action closes the panel; the giver leaves with the goods.
            EngineLoop.Run(150);
            TestGame.Press(KeyCode.J, 20);
            Assert.Null(GUIManager.Instance.currentInventory);
        }

        // The stand-in sends no trigger messages: the test calls the thief's catcher as the hero's touch
        // (with an ability in use) would.
        [Fact]
        public void AThiefCaughtRunningWithAShowcasesStackGivesItBackToTheHero()
        {
            TestGame.PlayTown();
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 3);
            stack.unitSellingPrice = 40;
            ShopManager.Instance.references.shopShowcases[0].SetItemInPosition(stack, 0);
            // The shop opens and a thief comes in, alone (no customer in the way).
            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            VisitorGenerator generator = ShopManager.Instance.visitorGenerator;
            generator.DisableSpawn();
            Agent thief = generator.SpawnVisitor(Resources.Load<GameObject>("Visitors/Thief"));

            TestGame.RunUntil(() => stack.transform.parent == thief.transform, 6000, "the theft");
            Assert.Null(ShopManager.Instance.references.shopShowcases[0].itemPositions[0].itemStack);
            Assert.True(ThiefVisitorMind.IsAnyoneBusy());
            thief.GetComponentInChildren<ThiefCatcher>().CatchThief();
            EngineLoop.Run(10);
            Assert.False(GUIManager.Instance.canOpenPanels);

            EngineLoop.Run(150);
            Assert.Equal(3, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.True(GUIManager.Instance.canOpenPanels);
            Assert.Empty(HeroStatistics.Instance.robbedItemsThisRun);
        }

        [Fact]
        public void TheShopHelperSellsWhatIsLeftInHisChestWhileTheHeroIsAwayAndKeepsHisShare()
        {
            TestGame.PlayTown();
            // The helper waits in the shop in the mornings: the hero steps out to the village and back in.
            ShopManager.Instance.PlacePolynavInEnvironment();
            ShopManager.Instance.PlacePolynavInShop();
            ShopHelperEmployer helper = null;
            TestGame.RunUntil(() => (helper = Object.FindObjectOfType<ShopHelperEmployer>()) != null, 60, "the helper in the shop");
            EngineLoop.Run(5);
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            int gold = Gold;

            // He offers his contract; the answer's dialog selects "accept".
            Talk(helper);
            TestGame.RunUntil(() => EventSystem.current.currentSelectedGameObject != null, 60, "the answer");
            TestGame.Press(KeyCode.Return, 20);
            Assert.False(ShopManager.Instance.canOpenShop);
            Chest chest = ShopManager.Instance.references.shopHelperChest;
            Assert.True(chest.gameObject.activeSelf);
            chest.SetItem(ItemStack.Create(ore, 4), 0);

            // Leaving for the dungeon saves the town; coming back, he pays what he sold.
            GameManager.Instance.SaveSlotOnGoToDungeon(false);
            Assert.True(Slot.shopSaveInfo.helperSoldItems);
            ActOn(helper);
            Assert.Equal(gold + (int)(4 * ItemPriceManager.Instance.GetCorrectPrice(ore) * (1f - Constants.GetFloat("shopHelperSellPercentage"))), Gold);
            Assert.False(Slot.shopSaveInfo.helperSoldItems);
            Assert.IsType<ShopResultsPanel>(GUIManager.Instance.currentInventory);
        }

        [Fact]
        public void TheBankerTakesNothingOnAWeekdayNorLessThanTheMinimumOnASunday()
        {
            TestGame.PlayTown();
            Slot.townboardSaveInfo.bankerUnlocked = true;
            var banker = Hired<BankerInteractive>(VillageManager.Instance.Banker);
            HeroMerchant.Instance.addGold(5000);

            // On a weekday he only tells to come back on Sunday.
            Talk(banker);
            EngineLoop.Run(30);
            Assert.Null(GUIManager.Instance.currentInventory);

            MoonlighterCalendar.Instance.Init(6);
            Talk(banker);
            var panel = Opened<BankerPanel>();
            TestGame.Press(KeyCode.A, 10);
            TestGame.Press(KeyCode.A, 10);
            TestGame.Press(KeyCode.W, 10);
            TestGame.Press(KeyCode.J, 20);
            Assert.True(Confirmation(panel).IsActive());
            Assert.False(Confirmation(panel).IsWaitingForUserInput());
            Assert.Equal(5000, Gold);
            Assert.Equal(-1, Slot.bankerSaveInfo.dayAccepted);
        }

        [Fact]
        public void AQuestGiverBackToAShopWithoutTheItemsPaysNothingAndTheQuestEnds()
        {
            TestGame.PlayTown();
            Quest quest = QuestManager.GetQuests(x => x.name == "IronOreForTheForge")[0];
            var active = new ActiveQuest(quest, true, "QuestMerchant");
            HeroMerchant.Instance.activeQuests.Add(active);
            Give("Iron Ore", quest.quantity - 1);
            int gold = Gold;

            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            QuestGiver(active);
            ActOn(ShopManager.Instance.references.shopQuest);
            Assert.True(active.failed);
            Assert.Equal(gold, Gold);
            Assert.Equal(quest.quantity - 1, Bag.GetBagItemCount(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.DoesNotContain(active, HeroMerchant.Instance.activeQuests);
        }

        // A thief comes into the open shop, alone, for the fair-priced stack on the first showcase.
        static Agent ThiefAfter(ItemStack stack)
        {
            stack.unitSellingPrice = 40;
            ShopManager.Instance.references.shopShowcases[0].SetItemInPosition(stack, 0);
            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            ShopManager.Instance.visitorGenerator.DisableSpawn();
            return ShopManager.Instance.visitorGenerator.SpawnVisitor(Resources.Load<GameObject>("Visitors/Thief"));
        }

        [Fact]
        public void AThiefThatGetsAwayIsTheDaysRobberyAndOneThatFoundACustomerInTheWayTriesAgain()
        {
            TestGame.PlayTown();
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 3);
            TargetPoint point = ShopManager.Instance.references.shopShowcases[0].itemPositions[0].point;
            // A customer stands at the showcase for a while.
            point.InUse = true;
            Agent thief = ThiefAfter(stack);
            EngineLoop.Run(1000);
            Assert.Null(stack.transform.parent == thief.transform ? stack : null);
            point.InUse = false;

            TestGame.RunUntil(() => stack.transform.parent == thief.transform, 6000, "the theft");
            TestGame.RunUntil(() => thief == null, 3000, "the thief leaving");
            Assert.Equal(new[] { stack.master }, HeroStatistics.Instance.robbedItemsThisRun.ToArray());
            Assert.Equal(new[] { 3 * 40 }, HeroStatistics.Instance.robbedItemsPriceThisRun.ToArray());
            Assert.Equal(0, Bag.GetBagItemCount(stack.master));
        }

        // The helper's change into his guard's clothes ends in an animation event, which the stand-in runs
        // no clips for: the test calls it as the animation would.
        [Fact]
        public void TheShopHelperGuardingTheOpenShopCatchesTheThiefAndTheStackComesBack()
        {
            TestGame.PlayTown();
            // The thief's wandering is drawn at random; on this draw the helper reaches him before the door, where
            // he could no longer be caught.
            Random.InitState(2);
            ShopManager.Instance.PlacePolynavInEnvironment();
            ShopManager.Instance.PlacePolynavInShop();
            ShopHelperMind helper = null;
            TestGame.RunUntil(() => (helper = Object.FindObjectOfType<ShopHelperMind>()) != null, 60, "the helper in the shop");
            EngineLoop.Run(5);
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 3);
            Agent thief = ThiefAfter(stack);
            helper.GuardModeChanged();

            TestGame.RunUntil(() => Bag.GetBagItemCount(stack.master) == 3, 9000, "the stack back in the bag");
            Assert.Empty(HeroStatistics.Instance.robbedItemsThisRun);
            Assert.True(GUIManager.Instance.canOpenPanels);
        }

        [Fact]
        public void TheTownBoardHiresNoOneNotYetInTownNorTheBankerAtNight()
        {
            TestGame.PlayTown();
            // A shop of the second level brings the banker.
            Slot.townboardSaveInfo.UpgradeShop(2);
            TimeManagerV2.Instance.ChangeToAfternoon();
            HeroMerchant.Instance.addGold(10000);

            Talk(Board.stand);
            ChooseOption(1);
            var panel = Opened<TownBoardPanel>();
            // The rival's entry, two to the right of the blacksmith's, then the banker's.
            TestGame.Press(KeyCode.D);
            TestGame.Press(KeyCode.D);
            TestGame.Press(KeyCode.Return);
            Assert.False(panel.staffPanel.noButtonGameObject.activeSelf);
            TestGame.Press(KeyCode.D);
            TestGame.Press(KeyCode.Return);
            Assert.False(panel.staffPanel.noButtonGameObject.activeSelf);
            Assert.Equal(10000, Gold);
            Assert.False(Slot.townboardSaveInfo.IsRivalUnlocked());
            Assert.False(Slot.townboardSaveInfo.IsBankerUnlocked());
        }
    }
}
