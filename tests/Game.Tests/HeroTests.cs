using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HeroTests
    {
        static ItemStack Stack(string item, int quantity = 1)
        {
            return ItemStack.Create(ItemDatabase.GetItemByName(item), quantity);
        }

        // I opens the hero's inventory; its animator's move on "Opened" enters the "Open" state, which lets it take input.
        static HeroInventoryPanel OpenInventory()
        {
            Input.PressKey(KeyCode.I);
            TestGame.RunUntil(() => GUIManager.Instance.CurrentInventory is HeroInventoryPanel, 10, "the inventory");
            EngineLoop.Run(2);
            return (HeroInventoryPanel)GUIManager.Instance.CurrentInventory;
        }

        [Fact]
        public void AStackPickedUpFromTheGroundIsEquippedFromTheInventoryIntoTheFreeWeaponSet()
        {
            TestGame.PlayTown();
            HeroMerchant hero = HeroMerchant.Instance;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            ItemStack sword = Stack("Training Sword");
            sword.Drop(hero.transform.position, 30f);
            TestGame.RunUntil(() => sword.pickOnWalk.CanPick, 120, "the sword landing");
            // The hero walks over it (the engine's trigger message).
            sword.pickOnWalk.SendMessage("OnTriggerEnter2D", hero.GetComponent<Collider2D>());
            Assert.Same(sword, inventory.GetItem(0));

            HeroInventoryPanel panel = OpenInventory();
            Assert.True(GameManager.Instance.isGamePaused);
            Assert.Same(sword, panel.slots[0].itemStack);
            // C (the right bumper) moves the selected bag stack to the equipment: with the first set's weapon in
            // hand, a weapon goes to the other set while it is free.
            TestGame.Press(KeyCode.C, 40);
            Assert.Null(inventory.GetItem(0));
            Assert.Same(sword, inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2));
            Assert.Same(sword, panel.weaponSlot[1].itemStack);
            Assert.Equal(0f, (float)hero.heroMerchantStats.strength.Value);

            // Z (the left bumper) swaps the sets: the sword is now in hand and adds its strength.
            TestGame.Press(KeyCode.Z);
            Assert.Equal(1, inventory.GetEquippedWeaponSet());
            Assert.Same(sword.Weapon, hero.heroMerchantController.currentEquippedWeapon);
            Assert.Equal(10f, (float)hero.heroMerchantStats.strength.Value);
            Assert.Equal("10", panel.labelStrength.text);

            // L (B) closes the inventory and the game goes on.
            TestGame.Press(KeyCode.L, 30);
            Assert.Null(GUIManager.Instance.CurrentInventory);
            Assert.False(GameManager.Instance.isGamePaused);
        }
    
        // The stick's navigation selects a slot of the open panel; J (A) then taps it.
        static void Tap(InventorySlotGUI slot)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(slot.gameObject);
            TestGame.Press(KeyCode.J);
        }

        [Fact]
        public void CarryingItemsBetweenBagSlotsStacksOntoTheSameItemAndKeepsTheRestInHand()
        {
            TestGame.PlayTown();
            HeroMerchant hero = HeroMerchant.Instance;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            inventory.SetItem(ItemStack.Create(ore, 3), 0);
            inventory.SetItem(ItemStack.Create(ore, ore.maxStack - 1), 1);
            HeroInventoryPanel panel = OpenInventory();

            // Each tap on a stack takes one more of it into the hand.
            Tap(panel.slots[0]);
            Tap(panel.slots[0]);
            Assert.Equal(2, InventorySlotGUI.swapItem.Quantity);
            Assert.Equal(1, inventory.GetItem(0).Quantity);
            // A stack one short of full takes one; the other stays in hand and goes to an empty slot.
            Tap(panel.slots[1]);
            Assert.Equal(ore.maxStack, inventory.GetItem(1).Quantity);
            Assert.Equal(1, InventorySlotGUI.swapItem.Quantity);
            Tap(panel.slots[7]);
            Assert.Null(InventorySlotGUI.swapItem);
            Assert.Equal(1, inventory.GetItem(7).Quantity);
            Assert.Equal(new List<int> { 0, 1, 7 }, inventory.GetItemIndexes(ore).OrderBy(x => x).ToList());
            Assert.Equal(3 + ore.maxStack - 1, inventory.GetBagItemCount(ore));
        }

        [Fact]
        public void AnEquippedPotionHealsTheHurtHeroInTheDungeonUntilItRunsOut()
        {
            TestGame.PlayTown();
            HeroMerchant hero = HeroMerchant.Instance;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            ItemMaster potion = ItemDatabase.GetItemByName("HP Potion I");
            inventory.SetItem(ItemStack.Create(potion, 2), 0);
            Assert.True(inventory.Equip(0));
            // Equipping the same potion again tops the equipped stack up; what does not fit stays in the bag.
            inventory.SetItem(ItemStack.Create(potion, 4), 0);
            inventory.Equip(0);
            ItemStack equipped = inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
            Assert.Equal(potion.maxStack, equipped.Quantity);
            Assert.Equal(6 - potion.maxStack, inventory.GetItem(0).Quantity);

            GameManager.Instance.LoadDungeonScene(ItemMaster.Culture.Golem, 0);
            TestGame.WaitForFloor();
            Stat health = hero.heroMerchantStats.currentHealth;
            // At full health E (the potion button) spends nothing.
            TestGame.Press(KeyCode.E);
            Assert.Equal(potion.maxStack, equipped.Quantity);

            hero.DealDamageToPlayer(70f, "Test");
            Assert.Equal(health.maxValue - 70f, (float)health.Value);
            TestGame.Press(KeyCode.E);
            Assert.Equal(health.maxValue - 30f, (float)health.Value);
            Assert.Equal(potion.maxStack - 1, equipped.Quantity);

            // The last potion used empties the slot.
            equipped.Quantity = 1;
            TestGame.Press(KeyCode.E);
            Assert.Equal((float)health.maxValue, (float)health.Value);
            Assert.Null(inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion));
        }

        static ItemStack WithEffect(string item, string effect)
        {
            ItemStack stack = Stack(item);
            stack.GenerateEffect(ItemEffectManager.Instance.effectPrefabs.Find(x => x.name == effect).gameObject);
            return stack;
        }

        [Fact]
        public void AnItemsEffectMarksTheBagSlotsItReachesAndActsOnTheStacksThere()
        {
            TestGame.PlayTown();
            HeroMerchant hero = HeroMerchant.Instance;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            // A "break" effect reaches left and right: it strips the effect of the stack beside it.
            ItemStack hidden = WithEffect("Golem Shard", "Unknown");
            inventory.SetItem(hidden, 7);
            ItemStack breaker = WithEffect("Iron Ore", "Break");
            inventory.SetItem(breaker, 6);
            Assert.True(inventory.slots[5].isAffected);
            Assert.True(inventory.slots[7].isAffected);
            Assert.False(inventory.slots[1].isAffected);
            Assert.Null(hidden.effect);
            // A plain stack never merges with one that carries an effect.
            Assert.False(inventory.CanPlaceItemAt(Stack("Iron Ore"), 6, true));

            // Taken out of the bag, it lets the slots go.
            inventory.SetItem(null, 6);
            Assert.False(inventory.slots[5].isAffected);
            Assert.False(inventory.slots[7].isAffected);

            // A "send to shop" effect reaches up and down: the stack above it goes home to the rescued items.
            ItemStack above = Stack("Vine Fibre", 3);
            inventory.SetItem(above, 1);
            inventory.SetItem(WithEffect("Iron Ore", "SendToShop"), 6);
            Assert.Null(inventory.GetItem(1));
            Assert.Equal("RescuedItems", above.transform.parent.name);
            // The right edge of the grid stops an effect's reach.
            inventory.SetItem(WithEffect("Iron Ore", "Break"), 9);
            Assert.True(inventory.slots[8].isAffected);
            Assert.False(inventory.slots[10].isAffected);
        }

        [Fact]
        public void TheEquipmentAndTheWeaponSetComeBackEnchantedFromTheSavedSlot()
        {
            string data = TestGame.PlayTown(4);
            HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
            ItemStack sword = Stack("Training Sword");
            sword.Equipment.EnchantWith(RecipeManager.Instance.GetEnchantment("Training Sword", 0));
            inventory.SetEquippedItemByType(sword, HeroMerchantInventory.EquipmentSlot.Weapon2);
            inventory.SetEquippedItemByType(Stack("Cloth Helmet"), HeroMerchantInventory.EquipmentSlot.Head);
            inventory.ToggleWeaponSet();
            Assert.Equal(13f, (float)HeroMerchant.Instance.heroMerchantStats.strength.Value);
            GameManager.Instance.SaveAll();

            // The program started again on the same data folder.
            TestGame.PlayTown(4, data);
            HeroMerchant hero = HeroMerchant.Instance;
            inventory = hero.heroMerchantInventory;
            Assert.Equal(1, inventory.GetEquippedWeaponSet());
            ItemStack saved = inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2);
            Assert.Equal("Training Sword", saved.master.name);
            Assert.Equal(1, saved.Equipment.enchantmentLevel);
            Assert.Same(saved.Weapon, hero.heroMerchantController.currentEquippedWeapon);
            Assert.Equal(13f, (float)hero.heroMerchantStats.strength.Value);
            Assert.Equal(2f, (float)hero.heroMerchantStats.defense.Value);
            Assert.Null(inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1));
        }
    
        // How many of 400 items from a chest of that kind come out with an effect of each harm (none counted last).
        static int[] Draw(Chest.chestType chest)
        {
            int[] counts = new int[4];
            for (int i = 0; i < 400; i++)
            {
                GameObject effect = ItemEffectManager.Instance.GetRandomEffect(chest);
                counts[effect ? (int)effect.GetComponent<InventorySlotAction>().evil : 3]++;
            }
            return counts;
        }

        [Fact]
        public void EachKindOfChestDrawsItsItemsEffectsByItsOwnWeights()
        {
            TestGame.PlayTown();
            Random.InitState(11);
            // A wooden chest's items mostly come plain; a magic chest's mostly carry an effect, good or evil.
            int[] wood = Draw(Chest.chestType.WOOD);
            int[] magic = Draw(Chest.chestType.PURPLE);
            Assert.InRange(wood[3], 270, 330);
            Assert.InRange(magic[3], 30, 90);
            Assert.InRange(magic[(int)InventorySlotAction.Evilness.Evil], 110, 170);
            Assert.True(magic[(int)InventorySlotAction.Evilness.Neutral] > 0 && wood[(int)InventorySlotAction.Evilness.Good] > 0);
        }
    }
}
