using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        // The hero's action on the first showcase opens its panel on the bag's first slot, where the stack lies. C (the
        // right bumper) sends the stack to the showcase's first slot; left twice reaches that slot and down its price
        // label. The action edits the price from its units: up adds one, left goes to the next digit; the action
        // again keeps it, and B closes the panel.
        static ItemStack PlaceAndPrice(string item, int quantity, int unitPrice)
        {
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(item), quantity);
            HeroMerchant.Instance.heroMerchantInventory.SetItem(stack, 0);
            ActOn(ShopManager.Instance.references.shopShowcases[0], ActionTrigger.ActionTriggerType.instantActionTrigger);
            Assert.IsType<ShowcaseInventoryPanel>(GUIManager.Instance.currentInventory);
            EngineLoop.Run(2);
            TestGame.Press(KeyCode.C, 40);
            TestGame.Press(KeyCode.A);
            TestGame.Press(KeyCode.A);
            TestGame.Press(KeyCode.S);
            TestGame.Press(KeyCode.J);
            for (int amount = unitPrice; amount > 0; amount /= 10)
            {
                for (int i = 0; i < amount % 10; i++)
                    TestGame.Press(KeyCode.W);
                TestGame.Press(KeyCode.A);
            }
            TestGame.Press(KeyCode.J);
            TestGame.Press(KeyCode.L, 30);
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.Same(stack, ShopManager.Instance.references.shopShowcases[0].itemPositions[0].itemStack);
            Assert.Equal(unitPrice, stack.unitSellingPrice);
            return stack;
        }

        static VisitorMind Judging(ItemStack stack)
        {
            VisitorMind judge = null;
            TestGame.RunUntil(() => (judge = System.Array.Find(Object.FindObjectsOfType<VisitorMind>(), x => x.PickedItem() == stack
                || x.LastItemValoration != ItemPriceValoration.Ignore)) != null, 3000, "a visitor judging the price");
            return judge;
        }

        // The engine's animator ends a speech bubble when its clip is over; the stand-in runs no clips, so the
        // test ends it through the bubble's state handler as the animator's state would.
        static void EndBubble(VisitorMind mind, string state)
        {
            mind.transform.Find("Art/Bubble").GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash(state));
        }

        // The hero's action on an interactive: its trigger's event, as the action button fires it.
        static void ActOn(Component interactive, ActionTrigger.ActionTriggerType type)
        {
            System.Array.Find(interactive.GetComponents<ActionTrigger>(), x => x.type == type).onExecuteAction.Invoke();
        }

        static int Gold { get { return (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value; } }

        [Fact]
        public void ADaysSaleTakesAFairlyPricedStackFromTheShowcaseToTheCounterForGold()
        {
            TestGame.PlayTown();
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            CultureManager.Instance.DiscoverItem(ore);
            int price = ItemPriceManager.Instance.GetCorrectPrice(ore);
            ItemStack stack = PlaceAndPrice("Iron Ore", 3, price);
            int gold = Gold;

            // Holding the action on the shop's door opens the shop.
            ActOn(ShopManager.Instance.references.shopEntranceDoor, ActionTrigger.ActionTriggerType.longPressedActionTrigger);
            Assert.False(ShopManager.Instance.IsShopClosed);
            VisitorMind visitor = Judging(stack);
            TestGame.RunUntil(() => visitor.PickedItem() == stack, 300, "the visitor taking the stack");
            Assert.Equal(ItemPriceValoration.Cheap, visitor.LastItemValoration);
            Assert.Null(ShopManager.Instance.references.shopShowcases[0].itemPositions[0].itemStack);

            EndBubble(visitor, "TalkCheap");
            CashPoint cash = ShopManager.Instance.references.shopCash;
            TestGame.RunUntil(() => cash.visitorBuying != null, 1200, "the visitor at the counter");
            EngineLoop.Run(40);
            ActOn(cash, ActionTrigger.ActionTriggerType.instantActionTrigger);

            Assert.Equal(gold + price * 3, Gold);
            Assert.Equal(price, ItemPriceManager.Instance.GetLastPrice(ore, ItemPriceValoration.Cheap));
            TestGame.RunUntil(() => cash.visitorBuying == null && visitor == null, 1200, "the visitor leaving");

            // Holding the action on the door again closes the shop: once the others have left, the day's results
            // show its sale and the visitors who came in.
            int customers = HeroStatistics.Instance.customersThisRun;
            Assert.True(customers >= 1);
            ActOn(ShopManager.Instance.references.shopEntranceDoor, ActionTrigger.ActionTriggerType.longPressedActionTrigger);
            TestGame.RunUntil(() => GUIManager.Instance.currentInventory is ShopResultsPanel, 1200, "the day's results");
            EngineLoop.Run(120);
            ShopResultsShopTab results = ((ShopResultsPanel)GUIManager.Instance.currentInventory).shopTab;
            Assert.Equal((price * 3).ToString("N0"), results.textTotal.text);
            Assert.Equal(customers.ToString("N0"), results.textCustomers.text);
        }

        // A slot whose sales box is bought: the hero's action opens the box, and at the end of its opening (the
        // animation's event, which the stand-in plays no clip for) its panel, on the bag's first slot. C sends that
        // stack into the box; the shop's close sells what the box holds.
        [Fact]
        public void TheSalesBoxTakesAStackFromTheBagAndTheShopsCloseSellsIt()
        {
            TestGame.PlayTown(0, TutorialTests.SavedSlot(slot => slot.townboardSaveInfo.UpgradeSalesBox(1)));
            Chest box = ShopManager.Instance.references.salesBox;
            Assert.True(box.gameObject.activeSelf);
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 3);
            HeroMerchant.Instance.heroMerchantInventory.SetItem(stack, 0);
            int gold = Gold;

            box.GetComponentInChildren<ActionTrigger>().onExecuteAction.Invoke();
            box.OpenChestGUI();
            var panel = Assert.IsType<SalesBoxInventoryPanel>(GUIManager.Instance.currentInventory);
            EngineLoop.Run(2);
            TestGame.Press(KeyCode.C, 40);
            Assert.Null(HeroMerchant.Instance.heroMerchantInventory.GetItem(0));
            Assert.Same(stack, box.ChestContent[0]);
            Assert.Same(stack, panel.chestSlots[0].itemStack);
            TestGame.Press(KeyCode.L, 30);
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.False(box.isChestOpened);

            ActOn(ShopManager.Instance.references.shopEntranceDoor, ActionTrigger.ActionTriggerType.longPressedActionTrigger);
            ActOn(ShopManager.Instance.references.shopEntranceDoor, ActionTrigger.ActionTriggerType.longPressedActionTrigger);
            Assert.True(ShopManager.Instance.IsShopClosed);
            Assert.Null(box.ChestContent[0]);
            // Each unit at its price less the box's level-1 share.
            float share = Constants.GetFloatArray("salesboxPricePercentPerLevel")[1];
            Assert.Equal(gold + 3 * (int)(ItemPriceManager.Instance.GetCorrectPrice(stack.master) * (1f - share)), Gold);
        }

        // A save from a bigger shop holds one chest more than this level has: its stack is dropped at the hero's
        // place by the bed as the town loads.
        [Fact]
        public void AStackSavedInAChestThatTheShopsLevelLacksIsDroppedByTheBed()
        {
            TestGame.PlayTown(0, TutorialTests.SavedSlot(slot =>
            {
                while (slot.shopSaveInfo.shopChests.Count < 2)
                    slot.shopSaveInfo.shopChests.Add(new ChestSaveInfo());
                slot.shopSaveInfo.shopChests[1].items.Add(new ItemSaveInfo { name = "Iron Ore", prefabName = "ItemStack", quantity = 3 });
            }));
            Assert.Single(ShopManager.Instance.references.shopChests);
            ItemStack ore = System.Array.Find(Object.FindObjectsOfType<ItemStack>(), x => x.master.name == "Iron Ore");
            Assert.Equal(3, ore.Quantity);
            Assert.Same(GameObject.FindGameObjectWithTag("ItemCanvas").transform, ore.transform.parent);
        }

        [Fact]
        public void AStackPricedFarAboveItsValueIsRefusedAndTheRefusalRemembered()
        {
            TestGame.PlayTown();
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            CultureManager.Instance.DiscoverItem(ore);
            int price = ItemPriceManager.Instance.GetCorrectPrice(ore) * 3;
            ItemStack stack = PlaceAndPrice("Iron Ore", 2, price);
            int gold = Gold;

            ShopManager.Instance.references.shopEntranceDoor.OpenShop();
            VisitorMind visitor = Judging(stack);
            Assert.Equal(ItemPriceValoration.TooExpensive, visitor.LastItemValoration);
            Assert.Equal(price, ItemPriceManager.Instance.GetLastPrice(ore, ItemPriceValoration.TooExpensive));
            EndBubble(visitor, "TalkTooExpensive");
            EngineLoop.Run(120);

            Assert.Same(stack, ShopManager.Instance.references.shopShowcases[0].itemPositions[0].itemStack);
            Assert.Null(visitor.PickedItem());
            Assert.Equal(gold, Gold);
        }

        // Exposes the visitors' judgement of a price.
        class Judge : CommonVisitorMind
        {
            public ItemPriceValoration Of(ItemStack stack, float overprice) { return GetPriceValoration(stack, overprice); }
        }

        [Fact]
        public void APriceIsJudgedAgainstTheItemsValueAndTheVisitorsOverprice()
        {
            TestGame.PlayTown();
            var judge = new GameObject("Judge").AddComponent<Judge>();
            ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName("Golem Shard"), 1);
            int value = ItemPriceManager.Instance.GetCorrectPrice(stack.master);
            var cases = new Dictionary<float, ItemPriceValoration>
            {
                { 0.5f, ItemPriceValoration.TooCheap }, { 0.95f, ItemPriceValoration.Cheap }, { 1f, ItemPriceValoration.Cheap },
                { 1.1f, ItemPriceValoration.Expensive }, { 2f, ItemPriceValoration.TooExpensive }
            };
            foreach (var c in cases)
            {
                stack.unitSellingPrice = (int)(value * c.Key);
                Assert.Equal(c.Value, judge.Of(stack, 0f));
            }
            // A noble's overprice makes an expensive price a fair one.
            stack.unitSellingPrice = (int)(value * 1.1f);
            Assert.Equal(ItemPriceValoration.Cheap, judge.Of(stack, 0.2f));

            // A quest's proof item is cloned into the catalogue once, has no value and is ignored.
            Quest hunt = QuestManager.GetQuests(x => !string.IsNullOrEmpty(x.killQuestTarget))[0];
            QuestManager.GenerateItemForQuest(hunt);
            QuestManager.GenerateItemForQuest(hunt);
            ItemMaster notes = ItemDatabase.GetItemByName(hunt.killQuestTarget);
            Assert.True(ItemDatabase.IsGenerated(notes));
            Assert.Single(ItemDatabase.GetItems(x => x.name == hunt.killQuestTarget));
            ItemStack proof = ItemStack.Create(notes, 1);
            proof.unitSellingPrice = 100;
            Assert.Equal(ItemPriceValoration.Ignore, judge.Of(proof, 0f));
        }

        [Fact]
        public void AQuestAcceptedFromAVisitorComesDueOnADayNoOtherGiverReturns()
        {
            TestGame.PlayTown();
            ActOn(ShopManager.Instance.references.shopEntranceDoor, ActionTrigger.ActionTriggerType.longPressedActionTrigger);
            VisitorGenerator generator = ShopManager.Instance.visitorGenerator;
            VisitorGenerator.QuestVisitorGenerationParams giver = generator.questVisitors[0];
            Agent agent = generator.SpawnVisitor(generator.questVisitorPrefab.gameObject);
            agent.GetComponent<Animator>().runtimeAnimatorController = giver.runtimeAnimatorController;
            QuestVisitorMind mind = agent.GetComponent<QuestVisitorMind>();
            mind.visitorType = giver.questVisitorType;
            QuestPoint point = ShopManager.Instance.references.shopQuest;
            TestGame.RunUntil(() => point.offeringVisitor == agent, 1200, "the quest giver at the quest point");
            // Another giver already comes back on the day this quest would be due.
            var other = new ActiveQuest(mind.selectedQuest, true, "Other");
            HeroMerchant.Instance.activeQuests.Add(other);

            // The hero accepts in the quest panel.
            agent.SendAgentMessage(new QuestTransactionComplete(true));
            EngineLoop.Run(10);

            ActiveQuest accepted = HeroMerchant.Instance.activeQuests.Find(x => x.giverVisitorPrefabName == giver.runtimeAnimatorController.name);
            Assert.Same(mind.selectedQuest, accepted.quest);
            Assert.Equal(MoonlighterCalendar.TotalDays + accepted.quest.daysToComplete, other.completeDay);
            Assert.Equal(other.completeDay + 1, accepted.completeDay);
            Assert.Null(point.offeringVisitor);
        }

        [Fact]
        public void ABagEffectReachesOnlyTheNeighboursInsideTheGrid()
        {
            Assert.Equal(-HeroMerchantInventory.width + 1, InventorySlotAction.GetIndexByDirection(InventorySlotAction.Direction.TopRight));
            int lastOfFirstRow = HeroMerchantInventory.width - 1;
            Assert.False(InventorySlotAction.CanAffectSlotFrom(lastOfFirstRow, InventorySlotAction.Direction.Right));
            Assert.False(InventorySlotAction.CanAffectSlotFrom(lastOfFirstRow, InventorySlotAction.Direction.Top));
            Assert.True(InventorySlotAction.CanAffectSlotFrom(lastOfFirstRow, InventorySlotAction.Direction.BottomLeft));
            Assert.False(InventorySlotAction.CanAffectSlotFrom(HeroMerchantInventory.width, InventorySlotAction.Direction.Left));
        }
    }
}
