// Tutorials and cinematics (job 17): the town's cinematic of a shop upgrade run to its end, the credits, and the
// tutorial's intro scene advancing through its steps from a new game.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        static void Press(KeyCode key, int framesAfter = 10)
        {
            Input.PressKey(key);
            EngineLoop.Run(framesAfter);
        }

        [Fact]
        public void AShopUpgradeBringsTheWorkerWhoBuildsItAndLeavesOnceTalkedTo()
        {
            NotebookTests.PlayTown();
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
                Press(KeyCode.J);
            TestGame.RunUntil(() => !worker.gameObject.activeSelf, 600, "the worker gone");
            Assert.True(hero.canMove);
            Assert.True(ShopManager.Instance.villageEntranceDoor.IsActive);
            Assert.True(cinematics.townboardTrigger.IsActive);
        }

        [Fact]
        public void ANewGameOpensOnTheTutorialsIntroWhichShowsItsPicturesAndTextsUntilContinued()
        {
            global::Start.Program.Setup(TestGame.Start(), tutorial: 1);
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
            Press(KeyCode.J);
            Assert.Equal(1, GameManager.Instance.currentGameSlot.playedTutorial);
            Assert.True(intro == null);
            Assert.True(manager != null);
        }

        // The options' game tab, from the main menu: its credits button.
        static CreditsPanel OpenCredits()
        {
            global::Start.Program.Setup(TestGame.Start());
            TestGame.RunUntil(() => GameManager.Instance != null && GameManager.Instance.NotLoadingScene
                && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == GameManager.MainMenuScene, 900, "the main menu");
            EngineLoop.Run(30);
            GUIManager.Instance.ShowOptionsPopUp();
            EngineLoop.Run(20);
            EventSystem.current.SetSelectedGameObject(Object.FindObjectOfType<OptionsGameTabContent>().buttonCredits.gameObject);
            Press(KeyCode.Return, 2);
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
