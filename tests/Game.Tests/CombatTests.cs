using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        static HeroMerchant hero;

        // A new game: the hero, with what he is given, goes down into the Golem dungeon and through the first door of
        // its floor, into a room whose enemies come for him: the first floor whose room holds a slime and a tangle.
        static DungeonRoom EnterFight(params string[] equipment)
        {
            for (int seed = 1; ; seed++)
            {
                Assert.True(seed < 20, "no floor with a slime and a tangle behind its first door");
                TestGame.PlayTown(1);
                hero = HeroMerchant.Instance;
                foreach (string item in equipment)
                {
                    hero.heroMerchantInventory.SetItem(ItemStack.Create(ItemDatabase.GetItemByName(item), 1), 0);
                    hero.heroMerchantInventory.Equip(0);
                }
                Random.InitState(seed);
                WorldDungeonDoor.OnDungeonPortalActivate(ItemMaster.Culture.Golem, false);
                DungeonManager manager = TestGame.WaitForFloor();
                DungeonDoor door = manager.currentDungeonRoom.roomDoors.First(d => d != null && d.destinationRoom != null && d.destinationRoom != manager.healingDungeonRoom);
                door.OnPlayerEnter(hero.gameObject);
                DungeonRoom room = door.destinationRoom;
                TestGame.RunUntil(() => room.roomEnemies.Count > 0, 120, "the enemies");
                if (Find(room, "Slime") && Find(room, "Tangle"))
                {
                    // The hero walks in through the door before he is given control.
                    TestGame.RunUntil(() => hero.heroMerchantController.canMove && hero.heroMerchantController.canAttack, 120, "the hero in the room");
                    return room;
                }
            }
        }

        static Enemy Find(DungeonRoom room, string name)
        {
            return room.roomEnemies.Find(x => x.name == name);
        }

        // The engine's messages for colliders touching: to every component of the object, by name.
        static void Touch(Component hitbox, Component other)
        {
            hitbox.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
        }

        static void Leave(Component hitbox, Component other)
        {
            hitbox.SendMessage("OnTriggerExit2D", other.GetComponent<Collider2D>());
        }

        static WeaponCollisionDetection Hitbox(ItemStack weapon, WeaponCollisionDetection.WeaponAttackType type)
        {
            return weapon.GetComponentsInChildren<WeaponCollisionDetection>(true).First(x => x.weaponAttackType == type);
        }

        // The animator entering one of the hero's states (the stand-in plays no transitions).
        static void EnterState(string state)
        {
            hero.GetComponent<SMAnimatorHandler>().InternalStateEnter(Animator.StringToHash(state));
        }

        [Fact]
        public void TheSwordsSwingHitsAnEnemyThroughItsHitboxForTheHerosStrength()
        {
            DungeonRoom room = EnterFight("Training Sword", "Roll");
            HeroMerchantController controller = hero.heroMerchantController;
            ItemStack sword = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
            Enemy slime = Find(room, "Slime");

            // J swings: the hero's animator is asked for the sword's attack, and its first state starts the swing.
            Input.PressKey(KeyCode.J);
            EngineLoop.Run(2);
            Assert.True(controller.characterAnimator.GetBool("ShortSwordMainAttack"));
            EnterState("ShortSwordMainFirstDown");
            Assert.Equal(1, controller.comboCounter);
            Assert.False(controller.IsMoveInputEnabled());

            WeaponCollisionDetection hitbox = Hitbox(sword, WeaponCollisionDetection.WeaponAttackType.MAINATTACK);
            Touch(hitbox, slime);
            Assert.Equal(30f - 10f, slime.enemyStats.CurrentHealth);
            Assert.Single(QuantitytIndicatorManager.Instance.quantityIndicators);
            // The flash that follows a hit keeps the enemy from being hurt again at once.
            Assert.True(slime.enemyBehaviour.IsEnemyPlayingDamagedEffect());
            slime.DealDamageToEnemy(10f);
            Assert.Equal(20f, slime.enemyStats.CurrentHealth);

            // While the hitbox stays on the enemy it hits again every attackTickTime.
            TestGame.RunUntil(() => slime.enemyStats.CurrentHealth < 20f, 60, "the next tick");
            Assert.Equal(10f, slime.enemyStats.CurrentHealth);
            Leave(hitbox, slime);
            EngineLoop.Run(60);
            Assert.Equal(10f, slime.enemyStats.CurrentHealth);

            controller.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("ShortSwordMainFirstDown"));
            Assert.True(controller.IsMoveInputEnabled());
        }

        [Fact]
        public void TheLastSwingOfACombinationHitsTwiceAsHardAndIdlingStartsItAgain()
        {
            DungeonRoom room = EnterFight("Training Sword", "Roll");
            HeroMerchantController controller = hero.heroMerchantController;
            ItemStack sword = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
            WeaponCollisionDetection hitbox = Hitbox(sword, WeaponCollisionDetection.WeaponAttackType.MAINATTACK);
            Enemy slime = Find(room, "Slime");

            // The damage numbers shown over the enemy, one per swing of the combination.
            foreach (string swing in new[] { "First", "Second", "Third" })
            {
                EnterState("ShortSwordMain" + swing + "Down");
                Touch(hitbox, slime);
                Leave(hitbox, slime);
                TestGame.RunUntil(() => !slime.enemyBehaviour.IsEnemyPlayingDamagedEffect(), 60, "the flash");
            }
            var shown = QuantitytIndicatorManager.Instance.quantityIndicators.Select(x => x.GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(new[] { "10", "10", "20" }, shown);
            Assert.False(slime.enemyStats.isAlive);

            EnterState("IdleDown");
            Assert.Equal(0, controller.comboCounter);
        }
    
        [Fact]
        public void ATangleChasesTheHeroAndItsHitHurtsHimOncePerInvincibility()
        {
            DungeonRoom room = EnterFight("Cloth Helmet", "Roll");
            Enemy tangle = Find(room, "Tangle");
            Stat health = hero.heroMerchantStats.currentHealth;
            float distance = Vector2.Distance(tangle.transform.position, hero.transform.position);
            EngineLoop.Run(30);
            Assert.True(Vector2.Distance(tangle.transform.position, hero.transform.position) < distance);

            // Its attack's hitbox meets the hero.
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 6f, (float)health.Value);
            Assert.False(health.variableStat);
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 6f, (float)health.Value);
            // A second later he can be hurt again.
            TestGame.RunUntil(() => (bool)health.variableStat, 120, "the end of the invincibility");
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 12f, (float)health.Value);
            Assert.Equal("Tangle", hero.GetLastObjectToDealDamage());
        }

        [Fact]
        public void ASwordBlockTurnsAwayAttacksFromInFrontOnly()
        {
            DungeonRoom room = EnterFight("Training Sword", "Roll");
            Enemy tangle = Find(room, "Tangle");
            Stat health = hero.heroMerchantStats.currentHealth;
            // Not blocking, the sword keeps nothing off.
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 6f, (float)health.Value);
            TestGame.RunUntil(() => (bool)health.variableStat, 120, "the end of the invincibility");

            // K holds the shield up; the animator plays the block the way the tangle stands.
            Input.HoldKey(KeyCode.K, true);
            EngineLoop.Run(2);
            Assert.True(hero.heroMerchantController.characterAnimator.GetBool("ShortSwordSecondaryAttack"));
            Vector3 towards = tangle.transform.position - hero.transform.position;
            bool sideways = Mathf.Abs(towards.x) > Mathf.Abs(towards.y);
            string facing = sideways ? (towards.x > 0f ? "Right" : "Left") : (towards.y > 0f ? "Up" : "Down");
            string away = sideways ? (towards.x > 0f ? "Left" : "Right") : (towards.y > 0f ? "Down" : "Up");
            hero.heroMerchantController.characterAnimator.Play("Blocking" + facing);
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 6f, (float)health.Value);
            // Blocking the other way, the same attack gets through.
            hero.heroMerchantController.characterAnimator.Play("Blocking" + away);
            tangle.enemyBehaviour.AttackHit(hero.gameObject);
            Assert.Equal(health.maxValue - 12f, (float)health.Value);
            Input.HoldKey(KeyCode.K, false);
        }

        [Fact]
        public void ASlimeHoldsTheHeroInsideItUntilHeWrigglesFree()
        {
            DungeonRoom room = EnterFight("Training Sword", "Roll");
            Slime2_0Behaviour slime = (Slime2_0Behaviour)Find(room, "Slime").enemyBehaviour;
            HeroMerchantController controller = hero.heroMerchantController;
            // A slime takes the hero only some time after letting him go (and after the start).
            TestGame.RunUntil(() => Time.realtimeSinceStartup > 2.5f, 300, "the slime ready");

            slime.AttackHit(hero.gameObject);
            Assert.True(controller.isTrapped);
            Assert.False(controller.canMove);
            Assert.False(controller.canAttack);
            EngineLoop.Run(2);
            // He is held at the slime's middle, where it carries him.
            Assert.True(Vector2.Distance(hero.transform.position, slime.transform.Find("WillAbsorbedPoint").position) < 2f);

            // Each flip of the stick counts; four make the slime let go (its release animation ends in ReleasePlayer).
            for (int i = 0; i < 2; i++)
            {
                Input.PressKey(KeyCode.A);
                EngineLoop.Run(3);
            }
            Assert.True(slime.enemyAnimator.GetBool("Release"));
            Vector3 at = slime.transform.position;
            slime.ReleasePlayer();
            Assert.False(controller.isTrapped);
            Assert.True(controller.canMove && controller.canAttack);
            Assert.Equal(EnemyBehaviour.EnemyState.PursuingPlayer, slime.enemyState);
            EngineLoop.Run(10);
            // He is thrown clear of it.
            Assert.InRange(Vector2.Distance(hero.transform.position, at), 39f, 41f);
        }

        [Fact]
        public void AKilledEnemyDropsItsLootForTheHeroToPickUp()
        {
            DungeonRoom room = EnterFight("Iron Sword", "Roll");
            Enemy tangle = Find(room, "Tangle");
            ItemMaster drop = ItemDatabase.GetItemByName(tangle.itemDrops.Single().item);
            ItemStack sword = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon1);
            WeaponCollisionDetection hitbox = Hitbox(sword, WeaponCollisionDetection.WeaponAttackType.MAINATTACK);
            EnterState("ShortSwordMainFirstDown");
            Touch(hitbox, tangle);
            Leave(hitbox, tangle);
            Assert.False(tangle.enemyStats.isAlive);
            Assert.Equal(1, HeroStatistics.Instance.golemTanglesKilledThisRun);
            Assert.Single(room.deadEnemies);

            // The body fades and is gone; its loot falls in the room.
            TestGame.RunUntil(() => tangle == null, 60, "the body gone");
            ItemStack loot = room.GetComponentsInChildren<ItemStack>().Single();
            Assert.Same(drop, loot.master);
            TestGame.RunUntil(() => loot.pickOnWalk.CanPick, 120, "the loot landing");
            Touch(loot.pickOnWalk, hero);
            Assert.Equal(1, hero.heroMerchantInventory.GetBagItemCount(drop));
        }

        [Fact]
        public void TheBowsArrowFliesTheWayTheHeroFacesAndHurtsTheFirstEnemyItMeets()
        {
            DungeonRoom room = EnterFight("Training Bow", "Roll");
            HeroMerchantController controller = hero.heroMerchantController;
            Enemy slime = Find(room, "Slime");
            Enemy tangle = Find(room, "Tangle");
            controller.SetDirection(HeroMerchantController.Direction.Right);
            Vector3 start = hero.transform.position;

            // The shot's animation event.
            controller.CreateAndShootMainAttackArrow();
            BowArrow arrow = Object.FindObjectOfType<BowArrow>();
            EngineLoop.Run(10);
            Assert.True(arrow.transform.position.x > start.x + 20f);
            Touch(arrow, slime);
            Assert.Equal(30f - 8f, slime.enemyStats.CurrentHealth);
            // Its colliders are off now: it reaches nothing else, and it is gone after its crash.
            Assert.False(arrow.GetComponent<Collider2D>().enabled);
            TestGame.RunUntil(() => arrow == null, 60, "the arrow gone");

            // A charged shot's arrow hits harder, by the bow's secondary multiplier.
            controller.CreateAndShootSecondaryAttackArrow();
            arrow = Object.FindObjectsOfType<BowArrow>().Single();
            Touch(arrow, tangle);
            Assert.Equal(20f - 8f * 2f, tangle.enemyStats.CurrentHealth);
        }

        [Fact]
        public void TheHerosShieldDrainingAndDeathFollowTheKindOfHit()
        {
            DungeonRoom room = EnterFight("Roll");
            HeroMerchantStats stats = hero.heroMerchantStats;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            // A shield charge takes a whole hit.
            stats.shield.Value = 1;
            hero.DealDamageToPlayer(50f, "Test");
            Assert.Equal(0f, (float)stats.shield.Value);
            Assert.Equal(100f, (float)stats.currentHealth.Value);
            stats.SetVencible();

            // A draining hit throws three of the bag's stacks on the floor of the room.
            for (int i = 0; i < 4; i++)
            {
                inventory.SetItem(ItemStack.Create(ItemDatabase.GetItemByName("Iron Ore"), 1), i);
            }
            hero.DealDamageToPlayer(10f, "Test", HeroMerchant.DamageType.ItemDrain);
            Assert.Equal(1, inventory.GetBagItemCount());
            Assert.Equal(3, DungeonManager.Instance.currentDungeonRoom.GetComponentsInChildren<ItemStack>().Length);
            Assert.Equal(90f, (float)stats.currentHealth.Value);
            stats.SetVencible();

            bool died = false;
            HeroMerchant.OnDie += () => died = true;
            hero.DealDamageToPlayer(500f, "Test");
            Assert.True((bool)stats.isDead);
            Assert.True(GameManager.Instance.isGamePaused);
            Assert.True(hero.heroMerchantController.characterAnimator.GetBool("Death"));
            // The end of the death animation.
            hero.OnWillDeathAnimationEnded();
            Assert.True(died);
        }
    
        [Fact]
        public void TheRollCarriesTheHeroTheWayHeFacesAndWaitsForItsCooldown()
        {
            EnterFight("Roll");
            HeroMerchantController controller = hero.heroMerchantController;
            controller.SetDirection(HeroMerchantController.Direction.Left);
            Vector3 start = hero.transform.position;
            Ability roll = controller.currentEquipedAbility;

            // Space rolls: the ability is spent and, while it lasts, the hero passes through enemies and holes.
            Input.PressKey(KeyCode.Space);
            EngineLoop.Run(2);
            Assert.True(roll.isInUse);
            Assert.False(roll.CanUseAbility());
            Assert.True(controller.GetIntangibleMode());
            TestGame.RunUntil(() => !roll.isInUse, 60, "the end of the roll");
            Assert.True(hero.transform.position.x < start.x - 10f);
            Assert.Equal(start.y, hero.transform.position.y, 3);
            TestGame.RunUntil(() => roll.CanUseAbility(), 60, "the cooldown");
        }
    
        [Fact]
        public void TheBagStaysShutDuringAFightAndAfterItShowsTheArmourWorn()
        {
            DungeonRoom room = EnterFight("Cloth Helmet", "Roll");
            Assert.True(hero.IsInCombat);
            Input.PressKey(KeyCode.I);
            EngineLoop.Run(3);
            Assert.Null(GUIManager.Instance.CurrentInventory);

            foreach (Enemy enemy in new List<Enemy>(room.roomEnemies))
            {
                enemy.enemyStats.CurrentHealth = 0;
            }
            Assert.False(hero.IsInCombat);
            Input.PressKey(KeyCode.I);
            TestGame.RunUntil(() => GUIManager.Instance.CurrentInventory is HeroInventoryPanel, 10, "the inventory");
            HeroInventoryPanel panel = (HeroInventoryPanel)GUIManager.Instance.CurrentInventory;
            EngineLoop.Run(2);
            Equipment helmet = hero.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Head).Equipment;
            Assert.NotNull(panel.imageHeadPreview.overrideSprite);
            Assert.Same(helmet.InGameArt.GetComponentInChildren<SpriteRenderer>().sprite, panel.imageHeadPreview.overrideSprite);
            Assert.Null(panel.imageChestPreview.overrideSprite);
            Assert.Equal("2", panel.labelDefense.text);
        }

        // Every enemy that the console's spawner lists, spawned by its buttons page by page into the hero's room in a
        // dungeon: each comes from the prefab of its path, with the behaviour that is its own, which goes on running
        // with the loop, and none logs an error.
        [Fact]
        public void EveryEnemyTheConsolesSpawnerListsComesWithItsBehaviourRunning()
        {
            TestGame.PlayTown(debug: true);
            // The town's music starts a while after it is loaded; its shop must still stand then.
            TestGame.RunUntil(() => !PlaylistManager.Instance.IsInvoking("StartShopPlaylist"), 300, "the town's music");
            MoonlighterConsoleDebugPanel panel = GUIManager.Instance.GetComponentInChildren<MoonlighterConsoleDebugPanel>(true);
            TestGame.Press(KeyCode.BackQuote);
            panel.teleportToSelector.value = 1;
            TestGame.WaitForFloor();

            var spawned = new List<Enemy>();
            TestGame.WithoutErrors(() =>
            {
                for (int page = 0; page < panel.enemySpawnerPageSelector.options.Count; page++)
                {
                    panel.enemySpawnerPageSelector.value = page;
                    foreach (var button in panel.enemySpawnerButtons.Where(x => x.text.text != "-"))
                    {
                        Enemy[] before = Object.FindObjectsOfType<Enemy>();
                        button.button.onClick.Invoke();
                        Enemy enemy = Object.FindObjectsOfType<Enemy>().Except(before).Single();
                        Assert.Equal(button.text.text, enemy.name);
                        spawned.Add(enemy);
                    }
                }
                Assert.Equal(44, spawned.Count);
                // The blade tree sprout's shot, its attack clip's event: the leaf stops where it meets no wall, and goes.
                spawned.Single(x => x.name == "BladeTreeSprout").SendMessage("ShootProjectile");

                EngineLoop.Run(120);
            });
            Assert.Empty(Object.FindObjectsOfType<BladeTreeLeafProjectile>());
            Assert.All(spawned, x => Assert.True(x != null && x.enemyBehaviour.isActiveAndEnabled && x.enemyStats.isAlive));
        }
    }
}
