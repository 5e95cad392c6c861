// Options: settings changed in the options pop-up, written to the options file and read back at the next
// start; keys rebound through the controls tab; and the rules those rest on. The wishlist: kept in the slot.
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class OptionsTests
    {
        // Starts the game in the given data folder, as the program does, until the managers' GUI is up.
        static string StartIn(string folder)
        {
            global::Start.Program.Setup(folder);
            TestGame.RunUntil(() => GUIManager.Instance != null && GUIManager.Instance.optionsPanel.Content != null, 3000, "the managers' GUI");
            EngineLoop.Run(30);
            return folder;
        }

        // Escape opens the pause panel, whose first button takes the selection once it has opened; S moves down to
        // the options button and Return opens the options on their game tab, its first row selected.
        internal static OptionsPanel OpenOptions()
        {
            TestGame.Press(KeyCode.Escape, 60);
            Assert.True(GameManager.Instance.isGamePaused);
            TestGame.Press(KeyCode.S, 12);
            TestGame.Press(KeyCode.Return, 20);
            Assert.Same(GUIManager.Instance.optionsPanel, GUIManager.Instance.currentPopUp);
            return GUIManager.Instance.optionsPanel;
        }

        // The controls tab is two tabs right of the game tab; the device selector then shows the keyboard rows.
        static OptionsControlTabContent OpenKeyboardControls()
        {
            OpenOptions();
            TestGame.Press(KeyCode.C, 12);
            TestGame.Press(KeyCode.C, 30);
            var controls = Object.FindObjectOfType<OptionsControlTabContent>();
            Assert.Equal(controls.dropdownDevice.gameObject, EventSystem.current.currentSelectedGameObject);
            TestGame.Press(KeyCode.D, 30);
            Assert.True(controls.keyboardSelectables.parent.activeInHierarchy);
            return controls;
        }

        // S or W moves the selection row by row to the given one.
        static void MoveTo(Component row)
        {
            for (int i = 0; i < 30 && EventSystem.current.currentSelectedGameObject != row.gameObject; i++)
                TestGame.Press(EventSystem.current.currentSelectedGameObject.transform.position.y > row.transform.position.y ? KeyCode.S : KeyCode.W, 12);
            Assert.Same(row.gameObject, EventSystem.current.currentSelectedGameObject);
        }

        // Return on the row listens, and the new key is taken.
        static void Rebind(OptionsControlSelectable row, KeyCode newKey)
        {
            MoveTo(row);
            TestGame.Press(KeyCode.Return, 5);
            TestGame.Press(newKey, 30);
        }

        static bool HasKey(PlayerAction action, Key key)
        {
            return action.UnfilteredBindings.Contains(new KeyBindingSource(key));
        }

        [Fact]
        public void TextSpeedChangedInTheGameTabIsSavedAndReadBackAtTheNextStart()
        {
            string folder = TestGame.PlayTown();
            OptionsPanel panel = OpenOptions();
            var game = Object.FindObjectOfType<OptionsGameTabContent>();
            Assert.Equal(game.dropdownLanguages.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(1, game.dropdownTextSpeed.Index);

            // S moves down from the language to the text speed, D steps it right.
            TestGame.Press(KeyCode.S, 12);
            TestGame.Press(KeyCode.D, 12);
            Assert.Equal(2, OptionsManager.Get("GAME", "TextSpeed", 1));

            // Backspace (B) stores the options and goes back to the pause panel, Escape to the game.
            TestGame.Press(KeyCode.Backspace, 30);
            Assert.False(panel.IsActive());
            string file = Directory.GetFiles(folder, "options.ini", SearchOption.AllDirectories).Single();
            Assert.Contains("TextSpeed=2", File.ReadAllText(file));
            PausePanel pause = Assert.IsType<PausePanel>(GUIManager.Instance.currentInventory);
            Assert.Equal("GoToOptions", EventSystem.current.currentSelectedGameObject.name);
            TestGame.Press(KeyCode.Escape, 60);
            Assert.False(pause.IsActive());
            Assert.Null(GUIManager.Instance.currentInventory);
            Assert.False(GameManager.Instance.isGamePaused);

            // Nothing of this run is kept in memory: the next start reads the file.
            OptionsManager.LoadString(string.Empty);
            StartIn(folder);
            Assert.Equal(2, OptionsManager.Get("GAME", "TextSpeed", 1));
            TestGame.PlayTown(0, folder);
            OpenOptions();
            Assert.Equal(2, Object.FindObjectOfType<OptionsGameTabContent>().dropdownTextSpeed.Index);
        }

        [Fact]
        public void ThePausePanelsMenuButtonAsksFirstAndGoesBackToTheMainMenuOnlyOnYes()
        {
            TestGame.PlayTown();
            TestGame.Press(KeyCode.Escape, 60);
            TestGame.Press(KeyCode.S, 12);
            TestGame.Press(KeyCode.S, 12);
            Assert.Equal("GoToMenu", EventSystem.current.currentSelectedGameObject.name);

            // The confirmation selects its cancel button first: Return keeps the game paused, the button selected.
            TestGame.Press(KeyCode.Return, 20);
            Assert.True(InfoPopUp.Active);
            Assert.Equal("Cancel", EventSystem.current.currentSelectedGameObject.name);
            TestGame.Press(KeyCode.Return, 20);
            Assert.Equal("GoToMenu", EventSystem.current.currentSelectedGameObject.name);
            Assert.True(GameManager.Instance.isGamePaused);
            Assert.True(GameManager.Instance.IsTownSceneLoaded());

            // A moves to the accept button on its left.
            TestGame.Press(KeyCode.Return, 20);
            TestGame.Press(KeyCode.A, 12);
            Assert.Equal("Accept", EventSystem.current.currentSelectedGameObject.name);
            TestGame.Press(KeyCode.Return, 1);
            TestGame.RunUntil(() => TestGame.ActiveScene == GameManager.MainMenuScene, 300, "the main menu");
            Assert.False(GameManager.Instance.isGamePaused);
            // The player stays on the menu: the start's slot was played once.
            EngineLoop.Run(300);
            Assert.False(GameManager.Instance.IsTownSceneLoaded());
        }

        [Fact]
        public void KeyReboundInTheControlsTabDrivesTheHerosActionAndSurvivesARestart()
        {
            string folder = TestGame.PlayTown();
            OptionsControlTabContent controls = OpenKeyboardControls();
            HeroMerchantActions actions = InputActionsManager.Instance.actions;
            OptionsControlSelectable mainAttack = controls.keyboardSelectables.mainAttack;
            Assert.Equal("J", mainAttack.textButtonPreview.text);

            Rebind(mainAttack, KeyCode.H);
            Assert.True(HasKey(actions.Action1, Key.H));
            Assert.False(HasKey(actions.Action1, Key.J));
            Assert.Equal("H", mainAttack.textButtonPreview.text);

            Input.PressKey(KeyCode.H);
            EngineLoop.Step();
            Assert.True(actions.Action1.WasPressed);

            // A menu key (the GUI's back, L) goes to the GUI's own action set.
            Rebind(controls.keyboardSelectables.back, KeyCode.N);
            Assert.True(HasKey(GUIManager.Instance.input.Action2, Key.N));

            TestGame.Press(KeyCode.Backspace, 30);
            Assert.False(GUIManager.Instance.optionsPanel.IsActive());

            StartIn(folder);
            Assert.NotSame(actions, InputActionsManager.Instance.actions);
            Assert.True(HasKey(InputActionsManager.Instance.actions.Action1, Key.H));
            Assert.False(HasKey(InputActionsManager.Instance.actions.Action1, Key.J));
            Assert.True(HasKey(GUIManager.Instance.input.Action2, Key.N));
            Assert.False(HasKey(GUIManager.Instance.input.Action2, Key.L));
        }

        [Fact]
        public void KeyTakenFromAnotherActionGivesItTheReboundActionsOldKey()
        {
            TestGame.PlayTown();
            OptionsControlTabContent controls = OpenKeyboardControls();
            HeroMerchantActions actions = InputActionsManager.Instance.actions;

            // K is the secondary attack's (Action3) key.
            Rebind(controls.keyboardSelectables.mainAttack, KeyCode.K);

            Assert.True(HasKey(actions.Action1, Key.K));
            Assert.True(HasKey(actions.Action3, Key.J));
            Assert.False(HasKey(actions.Action3, Key.K));
            Assert.Equal("J", controls.keyboardSelectables.secondaryAttack.textButtonPreview.text);
        }

        [Fact]
        public void ResetPutsTheDefaultKeysBack()
        {
            TestGame.PlayTown();
            OptionsControlTabContent controls = OpenKeyboardControls();
            Rebind(controls.keyboardSelectables.roll, KeyCode.X);
            Assert.True(HasKey(InputActionsManager.Instance.actions.LeftTrigger, Key.X));

            MoveTo(controls.buttonReset);
            TestGame.Press(KeyCode.Return, 30);

            PlayerAction roll = InputActionsManager.Instance.actions.LeftTrigger;
            Assert.True(HasKey(roll, Key.Space));
            Assert.False(HasKey(roll, Key.X));
            Assert.Equal("Space", controls.keyboardSelectables.roll.textButtonPreview.text);
            Assert.False(GUIManager.Instance.optionsPanel.blockInput);
        }

        [Fact]
        public void ListeningWithoutAKeyStopsAfterFourSecondsAndKeepsTheBinding()
        {
            TestGame.PlayTown();
            OptionsControlTabContent controls = OpenKeyboardControls();
            PlayerAction attack = InputActionsManager.Instance.actions.Action1;

            MoveTo(controls.keyboardSelectables.mainAttack);
            TestGame.Press(KeyCode.Return, 5);
            Assert.True(attack.IsListeningForBinding);
            Assert.True(GUIManager.Instance.optionsPanel.blockInput);

            EngineLoop.Run(4 * 60 + 30);
            Assert.False(attack.IsListeningForBinding);
            Assert.False(GUIManager.Instance.optionsPanel.blockInput);
            Assert.True(HasKey(attack, Key.J));
        }

        [Fact]
        public void VSyncTurnedOffIsAppliedWhenTheOptionsAreReadAtTheNextStart()
        {
            string folder = TestGame.PlayTown();
            OpenOptions();
            // C (the right bumper) shows the graphics tab; S twice goes from the resolution down to the VSync.
            TestGame.Press(KeyCode.C, 20);
            var graphics = Object.FindObjectOfType<OptionsGraphicTabContent>();
            TestGame.Press(KeyCode.S, 12);
            TestGame.Press(KeyCode.S, 12);
            Assert.Same(graphics.dropdownVSync.gameObject, EventSystem.current.currentSelectedGameObject);
            TestGame.Press(KeyCode.A, 12);
            Assert.Equal(0, QualitySettings.vSyncCount);
            TestGame.Press(KeyCode.Backspace, 30);

            OptionsManager.LoadString(string.Empty);
            StartIn(folder);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        [Fact]
        public void TheShopsTwoOptionDialogTypesAtTheChosenTextSpeed()
        {
            StartIn(TestGame.NewFolder());
            var dialog = Object.Instantiate(Resources.Load<GameObject>("Dialogs/OptionsDialog")).GetComponent<OptionsDialog>();
            const string text = "Would you like to buy this sword today";

            // Fast: 50 characters a second.
            OptionsManager.Set("GAME", "TextSpeed", 2);
            dialog.ShowDialog(text, "Yes", "No");
            EngineLoop.Run(66);
            Assert.True(dialog.IsWaitingForInput());
            dialog.HideDialog();

            // Normal: 24 characters a second.
            OptionsManager.Set("GAME", "TextSpeed", 1);
            dialog.ShowDialog(text, "Yes", "No");
            EngineLoop.Run(66);
            Assert.False(dialog.IsWaitingForInput());
            EngineLoop.Run(60);
            Assert.True(dialog.IsWaitingForInput());
        }

        [Fact]
        public void FirstStartTakesTheBundledOptionsAndLaterStartsOnlyTheirOwnCopy()
        {
            string folder = TestGame.NewFolder();
            string bundled = Path.Combine(folder, "StreamingAssets", "options.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(bundled));
            File.WriteAllText(bundled, "[GAME]\nTextSpeed=0\n");

            StartIn(folder);
            Assert.Equal(0, OptionsManager.Get("GAME", "TextSpeed", 1));

            File.WriteAllText(bundled, "[GAME]\nTextSpeed=2\n");
            OptionsManager.LoadString(string.Empty);
            StartIn(folder);
            Assert.Equal(0, OptionsManager.Get("GAME", "TextSpeed", 1));
        }
    }

    public class WishlistTests
    {
        [Fact]
        public void AWishlistedRecipeIsKeptInTheSlotAndMarksItsIngredients()
        {
            string data = TestGame.NewFolder();
            TestGame.PlayTown(2, data);
            HeroMerchant.Instance.wishlistManager.AddRecipe(RecipeManager.Instance.GetRecipe("Iron Sword"));
            GameManager.Instance.SaveAll();

            TestGame.PlayTown(2, data);
            WishlistManager wishlist = HeroMerchant.Instance.wishlistManager;
            Assert.Equal(1, wishlist.Count);
            Assert.True(wishlist.ContainsRecipeFor(ItemDatabase.GetItemByName("Iron Sword")));
            Assert.True(wishlist.IsIngredient(ItemDatabase.GetItemByName("Iron Ore")));
            Assert.False(wishlist.IsIngredient(ItemDatabase.GetItemByName("Slime Jelly")));
        }

        [Fact]
        public void SavedNamesFindRecipesThenEnchantmentsAndSkipTheUnknown()
        {
            TestGame.PlayTown(2, TestGame.NewFolder());
            var wishlist = new WishlistManager();

            wishlist.LoadFromString("Iron Sword;No Such Thing;Training Sword;Iron Sword");

            Assert.Equal(2, wishlist.Count);
            Assert.Equal("Iron Sword;Training Sword", wishlist.SaveToString());
            Assert.True(wishlist.IsIngredient(ItemDatabase.GetItemByName("Golem Shard")));
        }
    }
}
