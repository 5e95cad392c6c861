// Tutorials and cinematics: the tutorial's scenes, the town's cinematics, the trailer shots, the credits.
// The stand-in runs no clips: the end of an animation state or a clip's event is sent as the animator would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        // Steps the game, pressing the action button now and then (a talk goes on with it), until done.
        static void TalkUntil(System.Func<bool> done, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !done(); i += 10)
                TestGame.Press(KeyCode.J, 10);
            Assert.True(done(), what + " did not happen within " + maxFrames + " frames");
        }

        static WorldDungeonDoor Gate(ItemMaster.Culture culture)
        {
            return Object.FindObjectsOfType<WorldDungeonDoor>().First(d => d.dungeonType == culture);
        }

        static void WaitForTown()
        {
            TestGame.RunUntil(() => GameManager.Instance != null && GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene
                && HeroMerchant.Instance != null && Object.FindObjectOfType<TownCinematics>() != null, 900, "the town");
            EngineLoop.Run(2);
        }

        // A data folder whose slot 0 is a new game changed by hand, saved from the main menu.
        internal static string SavedSlot(System.Action<GameSlot> change)
        {
            string folder = TestGame.StartToMainMenu();
            GameManager.Instance.SelectGameSlot(0);
            change(GameManager.Instance.currentGameSlot);
            GameManager.Instance.SerializeGameSlot();
            return folder;
        }

        [Fact]
        public void ABeatenBossMarksTheLastGateAndTheElderAndWorkerOpenTheNext()
        {
            TestGame.PlayTown();
            // The Golem King falls (his room records the culture); home by the pendant.
            HeroMerchant.Instance.LoadDungeonScene(ItemMaster.Culture.Golem);
            TestGame.RunUntil(() => GameManager.Instance.IsDungeonSceneLoaded() && GameManager.Instance.NotLoadingScene, 900, "the dungeon");
            GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Golem;
            HeroMerchant.Instance.LoadTownScene();
            WaitForTown();
            TownCinematics cinematics = Object.FindObjectOfType<TownCinematics>();
            HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;
            GameObject elder = cinematics.worldGranpaZenon;
            Assert.Same(Object.FindObjectOfType<CitizenGenerator>().transform, elder.transform.parent);

            // The hero walks up to the last gate, where the Golem's mark lights up.
            Transform last = cinematics.lastLevelDungeonDoor.transform;
            TestGame.RunUntil(() => cinematics.lastLevelDungeonDoor.portalAnimator.GetFloat("GolemUnlockAnimation") == 1f, 600, "the mark");
            Assert.False(hero.canMove);
            Assert.Equal(last.position.y - 100f, hero.transform.position.y, 1);

            // The elder's copy (the town's one hidden) tells what it means; the worker builds the Forest gate.
            TestGame.RunUntil(() => cinematics.unlockBossZenonMind.gameObject.activeSelf, 900, "the elder");
            Assert.False(elder.activeSelf);
            TalkUntil(() => cinematics.workerMind.gameObject.activeSelf, 3000, "the worker at the gates");
            TestGame.RunUntil(() => GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Developer, 1500, "the end");
            Assert.Equal((Vector2)Gate(ItemMaster.Culture.Forest).transform.position - Vector2.up * 30f, (Vector2)cinematics.workerMind.transform.position);
            Assert.Equal(2, GameManager.Instance.currentGameSlot.culturesDefeated);
            Assert.True(hero.canMove);
            Assert.True(elder.activeSelf);
        }

        [Fact]
        public void TheGatesOpenAsFarAsTheSlotsBossesAreBeaten()
        {
            global::Start.Program.Setup(SavedSlot(slot => slot.culturesDefeated = 1 | 2), 0);
            WaitForTown();
            WorldDungeonDoor forest = Gate(ItemMaster.Culture.Forest), desert = Gate(ItemMaster.Culture.Desert);
            WorldDungeonDoor last = Object.FindObjectOfType<TownCinematics>().lastLevelDungeonDoor;
            Assert.False(Gate(ItemMaster.Culture.Golem).blockedGameObject.activeSelf);
            Assert.False(forest.blockedGameObject.activeSelf);
            Assert.True(desert.blockedGameObject.activeSelf);
            Assert.True(Gate(ItemMaster.Culture.Tech).blockedGameObject.activeSelf);

            // An open gate opens as the hero comes near; a locked one does not, nor the last.
            HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;
            foreach (WorldDungeonDoor gate in new[] { forest, desert, last })
            {
                hero.TeleportTo(gate.transform.position + Vector3.down * 50f);
                EngineLoop.Run(5);
                Assert.Equal(gate == forest, gate.isPortalOpen);
                Assert.Equal(gate == forest, gate.GetComponent<ActionTrigger>().enabled);
            }
        }

        [Fact]
        public void TheEndingEndsInTheCreditsWithTheGameFinished()
        {
            TestGame.PlayTown();
            // The debug overlay's END GAME: the final boss recorded, the ending played.
            GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.Unknown;
            Object.FindObjectOfType<TownCinematics>().FakeEndGame();
            TestGame.RunUntil(() => Object.FindObjectOfType<EndGameCinematic>() != null, 600, "the ending");
            EndGameCinematic ending = Object.FindObjectOfType<EndGameCinematic>();
            WorldDungeonDoor last = Object.FindObjectOfType<TownCinematics>().lastLevelDungeonDoor;

            // The talk goes on with the action button; midway the gate spits the hero out.
            bool spat = false;
            TalkUntil(() =>
            {
                if (!spat && (spat = last.portalAnimator.GetBool("SpitPlayerOut")))
                    last.OnWillHitTheFloor();
                return GUIManager.Instance.currentPopUp == GUIManager.Instance.creditsPanel;
            }, 20000, "the credits");
            Assert.True(spat && ending == null);
            Assert.Equal(1 << (int)ItemMaster.Culture.Developer, GameManager.Instance.currentGameSlot.culturesDefeated);
            Assert.Equal(ItemMaster.Culture.Developer, GameManager.Instance.bossDefeatedCulture);
            bool finished;
            Assert.True(Steamworks.SteamUserStats.GetAchievement("FINISH_GAME", out finished) && finished);
        }

        // A trailer shot played by its button in the console (--debug) in the town: up from the item grid's first
        // button, past its page, to the trailers' row.
        static T PlayTrailer<T>(int index) where T : Component
        {
            MoonlighterConsoleDebugPanel panel = ToolsTests.PlayTownDebugging();
            ToolsTests.Keys(KeyCode.BackQuote, KeyCode.UpArrow, KeyCode.UpArrow);
            for (int i = 1; i < index; i++)
                TestGame.Press(KeyCode.RightArrow);
            TestGame.Press(KeyCode.Return);
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(HeroMerchant.Instance.heroMerchantController.canMove);
            return Object.FindObjectOfType<T>();
        }

        static void EndBubble(VisitorMind visitor)
        {
            visitor.transform.Find("Art/Bubble").GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("Talk" + visitor.LastItemValoration));
        }

        [Fact]
        public void TheShopTrailerSellsThenTheBagTakesTheHerosPlace()
        {
            TrailerScene1 trailer = PlayTrailer<TrailerScene1>(1);
            Assert.False(ShopManager.Instance.IsShopClosed);
            Assert.All(ShopManager.Instance.references.shopShowcases[0].itemPositions, p => Assert.Equal(1, p.itemStack.unitSellingPrice));

            // Its visitor buys a stack for next to nothing.
            VisitorMind visitor = null;
            TestGame.RunUntil(() => (visitor = Object.FindObjectsOfType<VisitorMind>().FirstOrDefault(v => v.PickedItem() != null)) != null, 3000, "a sale");
            EndBubble(visitor);
            CashPoint cash = ShopManager.Instance.references.shopCash;
            TestGame.RunUntil(() => cash.visitorBuying != null, 1200, "the visitor at the counter");
            EngineLoop.Run(40);
            cash.GetComponent<ActionTrigger>().onExecuteAction.Invoke();

            // The hero walks to the bag, whose animation takes his place until the shot ends.
            GameObject hero = HeroMerchant.Instance.gameObject;
            TestGame.RunUntil(() => trailer.bagAnimation.activeSelf, 900, "the bag's animation");
            Assert.False(hero.activeSelf || trailer.bag.activeSelf);
            TestGame.RunUntil(() => trailer == null, 1200, "the end of the shot");
            Assert.True(hero.activeSelf && HeroMerchant.Instance.heroMerchantController.canMove);
        }

        [Fact]
        public void TheSwordsTrailerHandsOverTheSwordsThenWalksOff()
        {
            TrailerScene2 trailer = PlayTrailer<TrailerScene2>(2);
            TestGame.RunUntil(() => !trailer.willMind.gameObject.activeSelf, 900, "the hand-over");
            Assert.True(trailer.anim.GetBool("start"));

            trailer.OnSwordReceived();
            Assert.Same(trailer.willSword, trailer.willMind.GetComponent<Animator>().runtimeAnimatorController);
            TestGame.RunUntil(() => trailer.tomoMind.transform.position.x > trailer.tomoPoint2.position.x, 900, "the walk off");
            Vector2 cameraPoint = trailer.cameraPoint.position;
            TestGame.RunUntil(() => trailer == null, 1500, "the end of the shot");
            Assert.True(HeroMerchant.Instance.heroMerchantController.canMove);
            Assert.Equal(cameraPoint, (Vector2)HeroMerchant.Instance.transform.position);
        }

        [Fact]
        public void TheGatesTrailerOpensEveryGateButTheLast()
        {
            TrailerScene3 trailer = PlayTrailer<TrailerScene3>(3);
            Assert.All(Object.FindObjectsOfType<WorldDungeonDoor>().Where(d => d.dungeonType != ItemMaster.Culture.Unknown), d => Assert.False(d.blockedGameObject.activeSelf));
            Assert.Null(GameObject.Find("TechLock"));
            TestGame.RunUntil(() => trailer.animator.GetBool("end"), 600, "the shot's end");

            trailer.ContinueFromEnd();
            Vector2 camPos1 = trailer.camPos1.position;
            TestGame.RunUntil(() => trailer == null, 1500, "the end of the shot");
            Assert.True(HeroMerchant.Instance.heroMerchantController.canMove);
            Assert.Equal(camPos1, (Vector2)HeroMerchant.Instance.transform.position);
        }

        [Fact]
        public void AShopUpgradeBringsTheWorkerWhoBuildsItAndLeavesOnceTalkedTo()
        {
            TestGame.PlayTown();
            HeroMerchantController hero = HeroMerchant.Instance.heroMerchantController;
            TownCinematics cinematics = Object.FindObjectOfType<TownCinematics>();
            WorkerCinematicActionable worker = cinematics.worker;

            // What the town board does when the shop's next level is bought.
            GameManager.Instance.currentGameSlot.townboardSaveInfo.UpgradeShop(1);
            ShopManager.Instance.UpgradeShopTo(1);
            cinematics.PlayShopUpgradeAnimation();
            Assert.False(hero.canMove);
            Assert.False(ShopManager.Instance.villageEntranceDoor.IsActive);

            // The worker walks to the shop and builds behind the fade; then the hero may talk to him.
            TestGame.RunUntil(() => worker.isActive, 1500, "the upgrade built");
            Assert.True(worker.gameObject.activeSelf);
            Assert.Equal((Vector2)cinematics.ShopAnimationShopPoint.position, (Vector2)worker.transform.position);
            Assert.True(hero.canMove);
            Assert.False(worker.IsInstantActionBlocked());

            // He tells what was built (two lines) and walks back out; the town is the hero's again.
            cinematics.workerTrigger.onExecuteAction.Invoke();
            Assert.False(hero.canMove);
            CitizenDialog dialog = cinematics.workerMind.Dialog;
            TestGame.RunUntil(() => dialog.Active, 60, "the worker talking");
            for (int i = 0; i < 10 && dialog.Active; i++)
                TestGame.Press(KeyCode.J, 10);
            TestGame.RunUntil(() => !worker.gameObject.activeSelf, 600, "the worker gone");
            Assert.True(hero.canMove);
            Assert.True(ShopManager.Instance.villageEntranceDoor.IsActive);
            Assert.True(cinematics.townboardTrigger.IsActive);
        }

        [Fact]
        public void ANewGameOpensOnTheTutorialsIntroWhichShowsItsPicturesAndTextsUntilContinued()
        {
            global::Start.Program.Setup(TestGame.NewFolder(), tutorial: 1);
            TestGame.RunUntil(() => Object.FindObjectOfType<TutorialScene0>() != null, 900, "the intro");
            TutorialScene0 intro = Object.FindObjectOfType<TutorialScene0>();
            TutorialManager manager = Object.FindObjectOfType<TutorialManager>();
            Assert.Equal("Managers", manager.gameObject.scene.name);
            Assert.Equal(0, GameManager.Instance.currentGameSlot.playedTutorial);

            // The pictures follow one another, each with its block of the introduction's text.
            string[] blocks = EvsaLin.Languages.I2.Localization.Get("TUTORIAL/INTRODUCTION_SCENE_0").Replace("(nl)", "\n").Split(new[] { "(n)" }, System.StringSplitOptions.None);
            TestGame.RunUntil(() => intro.centerText != null && intro.centerText.text == blocks[0], 300, "the first text");
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(GameManager.MainMenuScene).isLoaded);
            TestGame.RunUntil(() => intro.text.text == blocks[1], 600, "the second text");
            TestGame.RunUntil(() => intro.centerText.text == blocks[blocks.Length - 1], 2400, "the last text");

            // Then the prompt to go on comes up, and the action button ends the scene: the tutorial goes on with
            // its next scene, and the slot remembers the intro has been seen.
            CanvasGroup prompt = GameObject.Find("Continue").GetComponent<CanvasGroup>();
            TestGame.RunUntil(() => prompt.alpha > 0.5f, 900, "the prompt to go on");
            Assert.True(intro != null);
            TestGame.Press(KeyCode.J, 10);
            Assert.Equal(1, GameManager.Instance.currentGameSlot.playedTutorial);
            Assert.True(intro == null);
            Assert.True(manager != null);
        }

        // A slot with the tutorial played up to a scene, played from the start (--tutorial 0).
        static void PlayTutorialFrom(int scene, int gold = 0)
        {
            global::Start.Program.Setup(SavedSlot(slot =>
            {
                slot.playedTutorial = scene;
                slot.willGold = gold;
                if (scene > 1)
                    Gear(slot);
            }), tutorial: 0);
        }

        // The gear the later scenes use (a new game gives none): a weapon for the second set, the roll.
        static void Gear(GameSlot slot)
        {
            for (int i = 0; i < (int)HeroMerchantInventory.EquipmentSlot.Count; i++)
                slot.willEquippedItems.Add(new ItemSaveInfo());
            slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Weapon1] = new ItemSaveInfo { name = "Training Bow", prefabName = "ItemStack", quantity = 1 };
            slot.willEquippedItems[(int)HeroMerchantInventory.EquipmentSlot.Ability1] = new ItemSaveInfo { name = "Roll", prefabName = "ItemStack", quantity = 1 };
        }

        // Through the room's east door (its entry, as the hero's body would call it).
        static DungeonRoom NextRoom()
        {
            DungeonManager.Instance.currentDungeonRoom.roomDoors[DungeonLevelBlueprint.East].OnPlayerEnter(HeroMerchant.Instance.gameObject);
            EngineLoop.Run(60);
            return DungeonManager.Instance.currentDungeonRoom;
        }

        static void KillEnemies(DungeonRoom room)
        {
            TestGame.RunUntil(() => room.roomEnemies.Count > 0, 60, "the enemies");
            foreach (Enemy enemy in new List<Enemy>(room.roomEnemies))
                enemy.enemyStats.CurrentHealth = 0;
        }

        static GameObject Clone(string prefab)
        {
            return GameObject.Find(prefab + "(Clone)");
        }

        static void EndState(string figure, string state)
        {
            Clone(figure).GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash(state));
        }

        [Fact]
        public void TheFirstDungeonEndsInTheHerosFallAndTheOldMansRescue()
        {
            PlayTutorialFrom(1);
            TestGame.RunUntil(() => Object.FindObjectOfType<TutorialScene1>() != null && DungeonManager.Instance != null
                && Clone("WillStartAnimation") != null, 900, "the first dungeon");
            // The new hero in the tutorial's floor, hidden until his arrival's animation ends.
            DungeonManager manager = DungeonManager.Instance;
            HeroMerchant hero = HeroMerchant.Instance;
            Assert.Equal(8, manager.dungeonRooms.Count);
            Assert.NotNull(manager.initialDungeonRoom.GetComponentInChildren<DungeonLastLevelDoor>());
            EngineLoop.Run(60);
            Assert.False(hero.heroMerchantController.canMove);
            EndState("WillStartAnimation", "Scene2");
            TestGame.RunUntil(() => HUDManager.Instance.isBagBlocked, 600, "the hero free, his bag closed");
            Assert.True(hero.heroMerchantController.canMove && !hero.canUsePendant && !TutorialScene1.isWeaponActive);

            // Weapons wake in the sixth room, by the potion; then a slime.
            NextRoom();
            NextRoom();
            NextRoom();
            Assert.Same(manager.transform.GetChild(5).GetComponent<DungeonRoom>(), NextRoom());
            Assert.True(TutorialScene1.isWeaponActive);
            Assert.Contains(Object.FindObjectsOfType<ItemStack>(), s => s.master.name == "HP Potion I" && s.pickOnWalk.CanPick);
            KillEnemies(NextRoom());
            NextRoom();
            // The last room shuts, fills his bag, and there he falls.
            Assert.True(NextRoom().isLocked);
            Assert.Contains(hero.heroMerchantInventory.slots, s => s.item != null && s.item.master.tier == ItemMaster.Tier.Tier5);
            hero.DealDamageToPlayer(100000f, "Slime");
            hero.OnWillDeathAnimationEnded();
            Assert.Null(GUIManager.Instance.currentInventory);

            // At the dungeon's entrance the old man finds him and talks.
            TestGame.RunUntil(() => manager == null && Clone("WillStartAnimation") != null, 900, "the dungeon's entrance");
            TestGame.RunUntil(() => Clone("WillStartAnimation").GetComponent<Animator>().GetBool("Scene5"), 300, "the hero there");
            Assert.False(hero.heroMerchantStats.isDead);
            EndState("WillStartAnimation", "Scene5");
            DummyMind oldMan = Clone("GreenOldMan").GetComponent<DummyMind>();
            TestGame.RunUntil(() => oldMan.Dialog != null && oldMan.Dialog.Active, 900, "the old man talking");
            TalkUntil(() => Object.FindObjectOfType<TutorialScene2>() != null, 3000, "the next scene");

            // The next scene goes to the town (the next scene is made among the managers).
            Assert.Equal(2, GameManager.Instance.currentGameSlot.playedTutorial);
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene, 900, "the town");
            Assert.Equal("Managers", Object.FindObjectOfType<TutorialScene2>().gameObject.scene.name);
        }

        [Fact]
        public void TheShopsFirstDayTeachesPricesThenTheOldManLeaves()
        {
            PlayTutorialFrom(2);
            TestGame.RunUntil(() => Clone("GreenOldMan") != null && GameManager.Instance.IsTownSceneLoaded()
                && GameManager.Instance.NotLoadingScene, 900, "the shop");
            HeroMerchant hero = HeroMerchant.Instance;
            HeroMerchantInventory inventory = hero.heroMerchantInventory;
            ShopReferences shop = ShopManager.Instance.references;
            // The hero in bed (an animation in the bed's place); two stacks on the first table.
            EngineLoop.Run(2);
            Assert.True(ShopManager.Instance.bed == null && shop.shopShowcases[0].blocked && !ShopManager.Instance.canOpenShop);
            int cheap = shop.shopShowcases[0].itemPositions[1].itemStack.unitSellingPrice;
            int dear = shop.shopShowcases[0].itemPositions[2].itemStack.unitSellingPrice;

            // The old man talks (his papers confirmed with A) and hands over a sword; the hero gets up.
            TalkUntil(() => Clone("GreenOldManSitting").GetComponent<Animator>().GetBool("Stand"), 9000, "the old man up");
            Assert.Equal("Training Bow", inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Weapon2).master.name);
            EndState("GreenOldManSitting", "StandFromBed");
            TestGame.RunUntil(() => Clone("WillBedAnimation").GetComponent<Animator>().GetBool("Scene93"), 900, "the hero getting up");
            EndState("WillBedAnimation", "Scene_9_3");
            TestGame.RunUntil(() => hero.heroMerchantController.canMove, 300, "the hero up");

            // In the shop, the old man has him open it (the door's long action).
            hero.heroMerchantController.TeleportTo(shop.shopCameraPoint.position);
            TalkUntil(() => ShopManager.Instance.canOpenShop, 3000, "the shop to be opened");
            System.Array.Find(shop.shopEntranceDoor.GetComponents<ActionTrigger>(), x => x.type == ActionTrigger.ActionTriggerType.longPressedActionTrigger).onExecuteAction.Invoke();

            // The first visitor finds his price cheap and pays, the second finds the other too dear.
            var judged = new List<VisitorMind>();
            int atCounter = 0;
            TalkUntil(() =>
            {
                if (shop.shopCash.visitorBuying != null && ++atCounter == 5)
                    shop.shopCash.GetComponent<ActionTrigger>().onExecuteAction.Invoke();
                foreach (VisitorMind visitor in Object.FindObjectsOfType<VisitorMind>().Where(v => v.LastItemValoration != ItemPriceValoration.Ignore && !judged.Contains(v)))
                {
                    judged.Add(visitor);
                    EndBubble(visitor);
                }
                return Object.FindObjectOfType<HeroInventoryPanel>().blockInput;
            }, 9000, "the bag to open");
            Assert.Equal(new[] { ItemPriceValoration.Cheap, ItemPriceValoration.TooExpensive }, judged.ConvertAll(v => v.LastItemValoration).ToArray());

            // The bag (I), then the notebook (E) with the prices judged; I closes it.
            TestGame.Press(KeyCode.I, 10);
            TestGame.Press(KeyCode.E, 60);
            NotebookPanel notebook = Object.FindObjectOfType<NotebookPanel>();
            Assert.True(notebook.IsActive());
            ItemMaster energy = ItemDatabase.GetItemByName("Crystalized Energy");
            Assert.Equal(new[] { cheap, dear }, new[] { ItemPriceValoration.Cheap, ItemPriceValoration.TooExpensive }.Select(v => ItemPriceManager.Instance.GetLastPrice(energy, v)));
            Assert.NotEqual("????", notebook.textLastCheap.text);
            EngineLoop.Run(240);
            TestGame.Press(KeyCode.I, 10);

            // He walks out; the tutorial goes on with its last part.
            TalkUntil(() => Object.FindObjectOfType<TutorialScene3>() != null, 6000, "the tutorial's last part");
            Assert.Equal(3, GameManager.Instance.currentGameSlot.playedTutorial);
            Assert.True(!shop.shopShowcases[0].blocked && GameManager.Instance.CanSave);
        }

        [Fact]
        public void TheSecondDungeonLeadsToPeteThenHomeWhereTheElderTalks()
        {
            PlayTutorialFrom(3, 1200);
            TestGame.RunUntil(() => Object.FindObjectOfType<TutorialScene3>() != null && Clone("GreenOldMan") != null
                && GameManager.Instance.IsTownSceneLoaded() && GameManager.Instance.NotLoadingScene, 900, "the town");
            HeroMerchant hero = HeroMerchant.Instance;

            // The old man sends him to the Golem's gate (its absorbing clip ends with the load).
            TalkUntil(() => hero.heroMerchantController.canMove, 1200, "the hero free");
            WorldDungeonDoor gate = Gate(ItemMaster.Culture.Golem);
            hero.heroMerchantController.TeleportTo(gate.transform.position + Vector3.down * 40f);
            TestGame.RunUntil(() => gate.isPortalOpen, 60, "the gate opening");
            gate.GetComponent<ActionTrigger>().onExecuteAction.Invoke();
            TestGame.RunUntil(() => gate.portalAnimator.GetBool("AbsorbPlayer"), 120, "the gate absorbing the hero");
            gate.LoadDungeon();
            TestGame.RunUntil(() => DungeonManager.Instance != null && GameManager.Instance.NotLoadingScene && hero.heroMerchantController.canMove, 900, "the dungeon");
            Assert.Equal(7, DungeonManager.Instance.dungeonRooms.Count);

            // Through the rooms to the camp, which shuts behind him.
            NextRoom();
            KillEnemies(NextRoom());
            NextRoom();
            NextRoom();
            NextRoom();
            DungeonRoom camp = NextRoom();
            Assert.True(camp.isLocked);
            Assert.Contains(Object.FindObjectsOfType<ItemStack>(), s => s.master.name == "Teethstone" && s.Quantity == 3);

            // Pete talks, then his minion; their diagram confirmed, they drop loot to fill the bag.
            Transform characters = camp.transform.GetChild(3).GetChild(0);
            int bag = hero.heroMerchantInventory.GetBagItemCount();
            characters.GetChild(0).GetComponent<ActionTrigger>().onExecuteAction.Invoke();
            TalkUntil(() => !characters.GetChild(1).GetComponent<ActionTrigger>().IsBlocked, 1200, "the minion's turn");
            characters.GetChild(1).GetComponent<ActionTrigger>().onExecuteAction.Invoke();
            System.Func<int> loot = () => Object.FindObjectsOfType<ItemStack>().Count(x => x.master.tier == ItemMaster.Tier.Tier5 && x.pickOnWalk.CanPick);
            TalkUntil(() => loot() > 0, 1500, "the loot");
            Assert.Equal(Constants.GetInt("itemsToShowPendant") - bag, loot());
            Assert.True(hero.canUsePendant);
            TalkUntil(() => GUIManager.Instance.currentPopUp == null && hero.heroMerchantController.canMove, 600, "the pendant's hint");

            // The pendant (held B, its clip's end, the results) takes him home: the tutorial ends.
            Input.HoldKey(KeyCode.L, true);
            TestGame.RunUntil(() => hero.heroMerchantStats.gold.Value < 1200, 180, "the pendant's use");
            Input.HoldKey(KeyCode.L, false);
            hero.GetComponent<SMAnimatorHandler>().InternalStateExit(Animator.StringToHash("UsePendant"));
            EngineLoop.Run(2);
            TestGame.Press(KeyCode.Backspace, 10);
            TestGame.RunUntil(() => GameManager.Instance.IsTownSceneLoaded() && Object.FindObjectOfType<TutorialManager>() == null, 900, "the town");
            Assert.Equal(TutorialTypes.Definitive, GameManager.Instance.currentGameSlot.playedTutorial);

            // The elder talks, the worker builds the Golem's gate.
            TownCinematics cinematics = Object.FindObjectOfType<TownCinematics>();
            TestGame.RunUntil(() => cinematics.unlockBossZenonMind.gameObject.activeSelf, 1500, "the elder");
            TalkUntil(() => GameManager.Instance.bossDefeatedCulture == ItemMaster.Culture.Developer, 6000, "the end");
            Assert.Equal(1, GameManager.Instance.currentGameSlot.culturesDefeated);
            Assert.True(hero.heroMerchantController.canMove);
        }

        // The options' game tab, from the main menu: its credits button.
        static CreditsPanel OpenCredits()
        {
            TestGame.StartToMainMenu();
            EngineLoop.Run(30);
            GUIManager.Instance.ShowOptionsPopUp();
            EngineLoop.Run(20);
            EventSystem.current.SetSelectedGameObject(Object.FindObjectOfType<OptionsGameTabContent>().buttonCredits.gameObject);
            TestGame.Press(KeyCode.Return, 2);
            CreditsPanel credits = GUIManager.Instance.creditsPanel;
            Assert.Same(credits, GUIManager.Instance.currentPopUp);
            Assert.True(credits.IsActive() && credits.enabled);
            return credits;
        }

        [Fact]
        public void TheCreditsRollTheBackersToTheEndAndCloseByThemselves()
        {
            CreditsPanel credits = OpenCredits();
            // The backers are dealt out over the columns, one name a line.
            string[] names = BackersDatabase.backers.Replace("\r", string.Empty).Split('\n');
            Assert.Equal(names[0] + "\n", credits.backerColumns[0].text.Substring(0, names[0].Length + 1));
            Assert.StartsWith(names[1] + "\n", credits.backerColumns[1].text);
            Assert.Equal(names.Length, credits.backerColumns.ConvertAll(c => c.text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Length).Sum());
            Assert.True(credits.scroll.verticalNormalizedPosition > 0.99f);

            // Holding the action button rolls them faster; at the bottom they fade out and close.
            Input.HoldKey(KeyCode.J, true);
            TestGame.RunUntil(() => credits.scroll.verticalNormalizedPosition <= 0f, 600, "the end of the credits");
            Input.HoldKey(KeyCode.J, false);
            TestGame.RunUntil(() => !credits.IsActive(), 600, "the credits closed");
            Assert.Null(GUIManager.Instance.currentPopUp);
            Assert.False(credits.enabled);
        }

        [Fact]
        public void HoldingBForASecondSkipsTheCredits()
        {
            CreditsPanel credits = OpenCredits();
            Input.HoldKey(KeyCode.L, true);
            EngineLoop.Run(30);
            Assert.True(credits.chargeSkip.fillAmount > 0.4f && credits.chargeSkip.fillAmount < 0.6f);
            EngineLoop.Run(35);
            Input.HoldKey(KeyCode.L, false);
            float position = credits.scroll.verticalNormalizedPosition;
            Assert.True(position > 0f);
            // The roll stops where it is; the screen fades and the panel closes a few seconds later.
            TestGame.RunUntil(() => !credits.IsActive(), 600, "the credits closed");
            Assert.Equal(position, credits.scroll.verticalNormalizedPosition);
            Assert.Null(GUIManager.Instance.currentPopUp);
        }
    }
}
