// The hero's part of the start: the item bundle's art (the weapons' and armour's in-game art with the weapons'
// hitboxes, the bow's arrow), the effects that chests put on items, the inventory's shared pieces (selector,
// effect tooltip, damage numbers) and, among the managers, the hero's inventory panel and what combat reaches.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// The game's item bundle, which ItemDatabase reads art and prefabs from (GetPrefab, GetSprite): nothing in
        /// the code loads it, so the managers' builder hands ItemDatabase one whose assets are registered here.
        /// </summary>
        public const string ItemBundle = "Bundles/Items";

        // The inGameArtPrefabName of the catalogue's weapons and armour (items.json); a weapon's with the tag of its
        // hitboxes, which what they hit reads: the weapon type of the items that wear it.
        static readonly Dictionary<string, string> WeaponArts = new Dictionary<string, string>
        {
            { "BareHands", "Gloves" }, { "TrainingSword", "ShortSword" }, { "IronSword", "ShortSword" }, { "TrainingBow", "Bow" }
        };
        static readonly string[] ArmourArts = { "ClothHelmet", "ClothVest", "ClothBoots" };

        // The effects a chest may put on an item: InventorySlotAction kind, how harmful, the bag slots it reaches.
        static readonly string[] EffectNames = { "Break", "SendToShop", "Unknown", "Transmute", "Explode" };

        static readonly string[] Directions = { "Down", "Up", "Left", "Right" };

        /// <summary>
        /// RegisterCore calls it before the hero's prefab is made, which uses some of these.
        /// </summary>
        static void RegisterItems()
        {
            foreach (KeyValuePair<string, string> weapon in WeaponArts)
            {
                Prefab.Make(ItemBundle + "/" + weapon.Key, go => BuildItemArt(go, weapon.Value));
            }
            foreach (string art in ArmourArts)
            {
                Prefab.Make(ItemBundle + "/" + art, go => BuildItemArt(go, null));
            }
            Prefab.Make(ItemBundle + "/TrainingArrow", BuildArrow);
            Prefab.Make("Hero/PotionEffect", go => go.AddComponent<ParticleSystem>());
            Prefab.Make("Indicators/FloatingDamage", go => go.AddComponent<RectTransform>().gameObject.AddComponent<Text>().gameObject.AddComponent<FloatingDamageIndicator>());
            Prefab.Make("Indicators/FloatingGold", go => go.AddComponent<RectTransform>().gameObject.AddComponent<Text>().gameObject.AddComponent<FloatingGoldIndicator>());
            Prefab.Make("Items/Selector", BuildSelector);
            Prefab.Make("Items/Effects/EffectTooltip", BuildEffectTooltip);
            Prefab.Make("ItemEffects/Break", go => BuildEffect<BreakEffectAction>(go, "Break", InventorySlotAction.Evilness.Good,
                InventorySlotAction.Direction.Left | InventorySlotAction.Direction.Right));
            Prefab.Make("ItemEffects/SendToShop", go => BuildEffect<SendItemToShopAction>(go, "SendToShop", InventorySlotAction.Evilness.Good,
                InventorySlotAction.Direction.Top | InventorySlotAction.Direction.Bottom));
            Prefab.Make("ItemEffects/Unknown", go => BuildEffect<UknownAction>(go, "Unknown", InventorySlotAction.Evilness.Neutral, 0));
            Prefab.Make("ItemEffects/Transmute", go => BuildEffect<TransmuteSlotAction>(go, "Transmute", InventorySlotAction.Evilness.Neutral,
                InventorySlotAction.Direction.Right));
            Prefab.Make("ItemEffects/Explode", go => BuildEffect<ExplodeInventoryAction>(go, "Explode", InventorySlotAction.Evilness.Evil,
                InventorySlotAction.Direction.Top | InventorySlotAction.Direction.Right | InventorySlotAction.Direction.Bottom | InventorySlotAction.Direction.Left));
        }

        /// <summary>
        /// An item's in-game art: its animator and, under "InGameArt", the sprite drawn over the hero (the inventory's
        /// preview reads InGameArt's first child). A weapon's art (with its hitboxes' tag) holds the hitboxes of its two
        /// attacks.
        /// </summary>
        static void BuildItemArt(GameObject art, string weaponTag)
        {
            art.AddComponent<Animator>();
            GameObject sprite = Child(Child(art, "InGameArt"), "Sprite", typeof(SpriteRenderer), typeof(SpriteDepthOrderRender));
            sprite.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>(ItemBundle + "/Art/" + art.name);
            if (weaponTag != null)
            {
                Hitbox(art, "MainAttack", weaponTag).weaponAttackType = WeaponCollisionDetection.WeaponAttackType.MAINATTACK;
                Hitbox(art, "SecondaryAttack", weaponTag).weaponAttackType = WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK;
            }
        }

        static WeaponCollisionDetection Hitbox(GameObject art, string name, string tag)
        {
            GameObject box = Child(art, name, typeof(BoxCollider2D));
            box.tag = tag;
            box.GetComponent<BoxCollider2D>().isTrigger = true;
            return box.AddComponent<WeaponCollisionDetection>();
        }

        // The bow's arrow: it flies, and its hitbox hands what it meets to the bow that shot it.
        static void BuildArrow(GameObject arrow)
        {
            arrow.AddComponent<Rigidbody2D>();
            arrow.AddComponent<BoxCollider2D>().size = new Vector2(12f, 4f);
            arrow.AddComponent<Animator>();
            arrow.AddComponent<BowArrow>();
            arrow.AddComponent<WeaponCollisionDetection>();
            Child(arrow, "Sprite", typeof(SpriteRenderer));
        }

        static void BuildEffect<T>(GameObject go, string name, InventorySlotAction.Evilness evil, InventorySlotAction.Direction directions) where T : InventorySlotAction
        {
            Effect effect = go.AddComponent<Effect>();
            effect.name = name;
            effect.description = "EFFECT_" + name.ToUpperInvariant();
            effect.spriteEffect = Resources.Load<Sprite>("ItemEffects/Icons/" + name);
            T action = go.AddComponent<T>();
            action.evil = evil;
            action.directions = directions;
        }

        // What a picked item looks like while it is carried between slots.
        static void BuildSelector(GameObject selector)
        {
            selector.AddComponent<RectTransform>();
            selector.AddComponent<Image>();
            RectChild(selector, "Item").gameObject.AddComponent<Image>();
            RectChild(selector, "Quantity").gameObject.AddComponent<Text>();
            RectChild(selector, "Effect").gameObject.AddComponent<Image>();
            Arrows(RectChild(selector, "Affect").gameObject);
        }

        // The tooltip of an item's effect: background, the effect's icon with its eight arrows, text, particles.
        static void BuildEffectTooltip(GameObject tooltip)
        {
            tooltip.AddComponent<RectTransform>();
            tooltip.AddComponent<Image>();
            tooltip.AddComponent<CanvasGroup>();
            tooltip.AddComponent<Canvas>();
            GameObject icon = RectChild(tooltip, "Icon").gameObject;
            icon.AddComponent<Image>();
            Arrows(icon);
            RectChild(tooltip, "Text").gameObject.AddComponent<Text>();
            Child(tooltip, "Particles", typeof(ParticleSystem));
        }

        // One arrow per direction, in the order of the direction flags (child i is 1 << i).
        static void Arrows(GameObject parent)
        {
            for (int i = 0; i < 8; i++)
            {
                RectChild(parent, ((InventorySlotAction.Direction)(1 << i)).ToString()).gameObject.AddComponent<Image>();
            }
        }

        /// <summary>
        /// The states of the hero's animator whose enter and exit his controller listens to (its SMAnimatorHandler
        /// takes callbacks only for the states it lists).
        /// </summary>
        static List<string> HeroStates()
        {
            List<string> states = new List<string> { "UsePendant", "PrepareBigSwordSpin", "BigSwordSpinPrepared", "BigSwordSpinAttackDown", "EndBigSwordSpin" };
            string[] perDirection =
            {
                "BowAttackAnimation", "Idle", "Walk", "BlockPunch", "StopBlocking", "PrepareCharge", "ChargeReady", "ChargingCycle",
                "SpearFinishSecondaryAttack", "GlovesSecondaryAttackCharge", "GlovesSecondaryAttackChargeReady", "GlovesSecondaryAttackPunch",
                "GlovesSecondaryAttackEnd", "BowSecondaryAttackCharge", "BowSecondaryAttackChargeReady", "BowSecondaryAttackShoot",
                "BowSecondaryAttackEnd", "Ability", "MissAttack"
            };
            foreach (string direction in Directions)
            {
                foreach (string combo in new[] { "First", "Second", "Third" })
                {
                    states.Add("ShortSwordMain" + combo + direction);
                    states.Add("BigSwordMain" + combo + direction);
                    states.Add("SpearMain" + combo + direction);
                    states.Add("GlovesMain" + combo + "Punch" + direction);
                }
                foreach (string state in perDirection)
                {
                    states.Add(state + direction);
                }
            }
            return states;
        }

        /// <summary>
        /// Among the managers: the item bundle handed to ItemDatabase, the damage numbers, the effects chests draw
        /// from, and under the GUI canvas the side panels' carousel and the hero's inventory panel.
        /// </summary>
        static void AddManagersHero(GameObject canvas)
        {
            ItemDatabase.SetAssetBundle(new AssetBundle { name = ItemBundle });

            QuantitytIndicatorManager indicators = new GameObject("QuantityIndicators", typeof(RectTransform)).AddComponent<QuantitytIndicatorManager>();
            indicators.quantityIndicators = new List<GameObject>();
            indicators.floatingDamageIndicatorPrefab = Resources.Load<GameObject>("Indicators/FloatingDamage");
            indicators.moneyIndicatorPrefab = Resources.Load<GameObject>("Indicators/FloatingGold");
            indicators.fontBig = Resources.Load<Font>("Fonts/Big");
            indicators.fontSmall = Resources.Load<Font>("Fonts/Small");

            ItemEffectManager effects = new GameObject("ItemEffectManager").AddComponent<ItemEffectManager>();
            effects.effectPrefabs = new List<Effect>();
            foreach (string name in EffectNames)
            {
                effects.effectPrefabs.Add(Resources.Load<Effect>("ItemEffects/" + name));
            }

            GameObject carouselObject = RectChild(canvas, "SidePanelCarousel").gameObject;
            SidePanelCarousel carousel = carouselObject.AddComponent<SidePanelCarousel>();
            RectTransform carouselContent = RectChild(carouselObject, "Content");
            carousel.carouselImageHolder = RectChild(carouselContent.gameObject, "Images");
            carousel.sectionName = RectChild(carouselContent.gameObject, "SectionName");
            carousel.textSectionName = carousel.sectionName.gameObject.AddComponent<Text>();

            BuildHeroInventoryPanel(canvas);
        }

        // An inventory panel, inactive until its references are set (its Awake reads them); its animator's "Open"
        // state lets it take input.
        static T InventoryPanelObject<T>(GameObject parent, string name) where T : InventoryPanel
        {
            GameObject go = Child(parent, name, typeof(RectTransform));
            go.SetActive(false);
            T panel = go.AddComponent<T>();
            panel.animator = InventoryPanelAnimator(go);
            return panel;
        }

        // An inventory panel's controller, as its asset would name it: "Opened" leads into the "Open" state, whose
        // behaviour lets the panel take input, and out of it again.
        static Animator InventoryPanelAnimator(GameObject go)
        {
            Animator animator = go.AddComponent<Animator>();
            animator.AddStateBehaviour<InventroyPanelOpenState>("Open");
            animator.AddTransition("Opened", true, "Open");
            animator.AddTransition("Opened", false, "Closed");
            return animator;
        }

        // An inventory panel beside the bag (the chest's, the sales box's, the showcase's): its "Content" with the
        // selected item's name box and the bag's slots laid out in rows, the first of them selected first.
        static T BagPanel<T>(GameObject parent, string name, InventorySlotGUIData data, out GameObject content) where T : InventoryPanel
        {
            T panel = InventoryPanelObject<T>(parent, name);
            content = Child(panel.gameObject, "Content", typeof(RectTransform));
            // The selected item's name; the panel shows and hides its box (the label's grandparent).
            panel.labelSelectedItem = Part<Text>(Part<Image>(Part<Image>(content, "NameBox").gameObject, "Name").gameObject, "Label");
            GameObject bag = Child(content, "Bag", typeof(RectTransform));
            panel.slots = new List<InventorySlotGUI>();
            // The bag's grid (the constants are not read yet while the managers are built).
            for (int i = 0; i < HeroMerchantInventory.width * HeroMerchantInventory.height; i++)
            {
                BagInventorySlotGUI slot = Slot<BagInventorySlotGUI>(bag, "Slot" + i, data, null);
                slot.transform.localPosition = new Vector3(32f * (i % HeroMerchantInventory.width), -32f * (i / HeroMerchantInventory.width));
                panel.slots.Add(slot);
            }
            panel.utilitySlots = new List<UtilityInventorySlot>();
            panel.firstSelectedGameObject = panel.slots[0].gameObject;
            return panel;
        }

        // A chest's page of 7 x 4 slots, to the right of the bag.
        static List<ChestSlotGUI> ChestSlots(GameObject content, InventorySlotGUIData data)
        {
            GameObject chest = Child(content, "Chest", new Vector3(200f, 0f), typeof(RectTransform));
            List<ChestSlotGUI> slots = new List<ChestSlotGUI>();
            for (int i = 0; i < 28; i++)
            {
                ChestSlotGUI slot = Slot<ChestSlotGUI>(chest, "Slot" + i, data, null);
                slot.transform.localPosition = new Vector3(32f * (i % 7), -32f * (i / 7));
                slots.Add(slot);
            }
            return slots;
        }

        /// <summary>
        /// The hero's inventory (GUIManager.GoToHeroInventoryPanel finds it among its children): the bag's slots, the
        /// equipment's slots, the stats, the weapon sets, the boss keys and the hero's preview. Its animator's "Open"
        /// state lets it take input.
        /// </summary>
        static void BuildHeroInventoryPanel(GameObject canvas)
        {
            HeroInventoryPanel panel = InventoryPanelObject<HeroInventoryPanel>(canvas, "HeroInventoryPanel");
            GameObject panelObject = panel.gameObject;
            panel.spriteCarouselOn = Resources.Load<Sprite>("GUI/HeroInventory/CarouselOn");
            panel.spriteCarouselOff = Resources.Load<Sprite>("GUI/HeroInventory/CarouselOff");
            panel.panelName = "GUI/INVENTORY";
            GameObject content = RectChild(panelObject, "Content").gameObject;

            InventorySlotGUIData data = SlotData();
            data.colorEffect = Color.magenta;

            GameObject bag = RectChild(content, "Bag").gameObject;
            panel.slots = new List<InventorySlotGUI>();
            // The bag's grid (the constants are not read yet while the managers are built).
            for (int i = 0; i < HeroMerchantInventory.width * HeroMerchantInventory.height; i++)
            {
                panel.slots.Add(Slot<BagInventorySlotGUI>(bag, "Slot" + i, data, null));
            }
            panel.utilitySlots = new List<UtilityInventorySlot>();
            panel.firstSelectedGameObject = panel.slots[0].gameObject;

            GameObject equipment = RectChild(content, "Equipment").gameObject;
            panel.headSlot = EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Head, data);
            panel.bodySlot = EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Body, data);
            panel.bootsSlot = EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Boots, data);
            panel.potionSlot = EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Potion, data);
            panel.weaponSlot = new List<EquipmentInventorySlotGUI>
            {
                EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Weapon1, data),
                EquipmentSlot(equipment, HeroMerchantInventory.EquipmentSlot.Weapon2, data)
            };
            panel.imageWeaponSlot1 = Part<Image>(equipment, "WeaponSet1");
            panel.imageWeaponSlot2 = Part<Image>(equipment, "WeaponSet2");
            panel.imageWeaponSlot1Selector = Part<Image>(equipment, "WeaponSet1Selector");
            panel.imageWeaponSlot2Selector = Part<Image>(equipment, "WeaponSet2Selector");
            panel.imageCombatEffect = Part<Image>(equipment, "CombatEffect");
            panel.colorWeaponSetOn = Color.white;
            panel.colorWeaponSetOff = Color.gray;
            panel.spriteWeaponSet1On = Resources.Load<Sprite>("GUI/HeroInventory/WeaponSet1On");
            panel.spriteWeaponSet1Off = Resources.Load<Sprite>("GUI/HeroInventory/WeaponSet1Off");
            panel.spriteWeaponSet2On = Resources.Load<Sprite>("GUI/HeroInventory/WeaponSet2On");
            panel.spriteWeaponSet2Off = Resources.Load<Sprite>("GUI/HeroInventory/WeaponSet2Off");

            GameObject stats = RectChild(content, "Stats").gameObject;
            panel.labelVitality = Part<Text>(stats, "Vitality");
            panel.labelStrength = Part<Text>(stats, "Strength");
            panel.labelDefense = Part<Text>(stats, "Defense");
            panel.labelSpeed = Part<Text>(stats, "Speed");
            panel.labelIntelligence = Part<Text>(stats, "Intelligence");

            GameObject preview = RectChild(content, "Preview").gameObject;
            panel.imageBasePreview = Part<Image>(preview, "Base");
            panel.imageHeadPreview = Part<Image>(preview, "Head");
            panel.imageChestPreview = Part<Image>(preview, "Chest");
            panel.imageBootsPreview = Part<Image>(preview, "Boots");
            panel.imageQuickSearch = Part<Image>(content, "QuickSearch");
            panel.golemKey = Part<Image>(content, "GolemKey");
            panel.forestKey = Part<Image>(content, "ForestKey");
            panel.desertKey = Part<Image>(content, "DesertKey");
            panel.techKey = Part<Image>(content, "TechKey");
            // The selected item's name; the panel shows and hides its box (the label's grandparent).
            panel.labelSelectedItem = Part<Text>(Part<Image>(Part<Image>(content, "NameBox").gameObject, "Name").gameObject, "Label");

            // The book's right half beside the bag (the notebook's side): the item shown on it, its page and the
            // prompt of the trigger that turns to it (the tutorial lights those two up).
            GameObject half = Child(panelObject, "RightHalfBook", typeof(RectTransform), typeof(Animator));
            panel.imageRightHalfBookItem = Part<Image>(half, "Item");
            Part<Image>(half, "Page");
            Part<Image>(half, "Prompt");
            panel.animatorRightHalfBook = half.GetComponent<Animator>();

            panelObject.SetActive(true);
        }

        static EquipmentInventorySlotGUI EquipmentSlot(GameObject parent, HeroMerchantInventory.EquipmentSlot type, InventorySlotGUIData data)
        {
            return Slot<EquipmentInventorySlotGUI>(parent, type.ToString(), data, slot => slot.type = type);
        }

        // A slot of an inventory panel; its parts (item image, quantity, effect, arrows...) come from its GetReferences.
        static T Slot<T>(GameObject parent, string name, InventorySlotGUIData data, System.Action<T> setup) where T : InventorySlotGUI
        {
            RectTransform rect = RectChild(parent, name);
            rect.sizeDelta = Vector2.one * 32f;
            rect.gameObject.AddComponent<Button>();
            T slot = rect.gameObject.AddComponent<T>();
            slot.data = data;
            if (setup != null)
            {
                setup(slot);
            }
            slot.GetReferences();
            return slot;
        }
    }
}
