// Languages: terms looked up in the current language through the game's Localization class, the language
// chosen in the options and kept, the localized texts refreshed and sized, and the markup checker run over the
// language data file.
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Localization = EvsaLin.Languages.I2.Localization;

namespace Game.Tests
{
    /// <summary>
    /// Each test first starts the game through TestGame and then advances whole frames with
    /// EngineLoop, so components can react to a language change before the asserts read them.
    /// </summary>
    public class LanguageTests
    {
        // A text of a scene: a Text beside the given components.
        static Text SceneText(string name, params System.Type[] components)
        {
            // The Text is on the object before the extra components are added, so any of them that
            // looks up the Text when added finds it.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
            foreach (System.Type component in components) go.AddComponent(component);
            return go.GetComponent<Text>();
        }

        [Fact]
        public void TheLanguageChosenInTheOptionsTranslatesTheGamesTermsAndIsKeptForTheNextStart()
        {
            // PlayTown returns the data folder, which is kept for reading the options file and for
            // the restart at the end.
            string folder = TestGame.PlayTown();
            ItemMaster ore = ItemDatabase.GetItemByName("Iron Ore");
            // The game starts in English, so these three English values are the baseline that the
            // Spanish ones below are compared against.
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Assert.Equal("Spear", Localization.Get("GUI/SELECTOR_SPEAR"));
            // The display name keeps its size markup around the term; after the switch, only the
            // text inside it changes.
            Assert.Equal("<size=10>Iron Ore</size>", ore.displayName);

            // Escape, then the pause panel's options; their first row is the language, which D steps right.
            OptionsTests.OpenOptions();
            // The selector is fetched before the key press so that its label can be checked both
            // before and after the switch.
            HorizontalOptionSelector languages = Object.FindObjectOfType<OptionsGameTabContent>().dropdownLanguages;
            Assert.Equal("English", languages.label.text);
            // From English, one D press steps the selector one language right, which lands on
            // Spanish as asserted below; the 12 frames let the selector apply it.
            Input.PressKey(KeyCode.D);
            EngineLoop.Run(12);

            Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
            Assert.Equal("Lanza", Localization.Get("GUI/SELECTOR_SPEAR"));
            Assert.Equal("<size=10>Mineral de hierro</size>", ore.displayName);
            // The label shows the language's own name, while CurrentLanguage keeps the English
            // name "Spanish".
            Assert.Equal("Español", languages.label.text);
            Assert.Equal(Object.FindObjectOfType<FontSizeManager>().defaultFontSize, languages.label.fontSize);
            // The choice is already in the OptionsManager's GAME section before the panel is
            // closed and the file is written.
            Assert.Equal("Spanish", OptionsManager.Get("GAME", "Language", ""));
            Input.PressKey(KeyCode.Backspace);
            EngineLoop.Run(30);
            // The options file is read straight from disk under the folder's steam_remote
            // directory, so this checks what a later start will find.
            Assert.Contains("Language=Spanish", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "steam_remote", "options.ini")));

            // This restarts in the same folder, and a term not asserted before the restart shows
            // that Spanish was read back from the file.
            TestGame.StartToMainMenu(folder);
            Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
            Assert.Equal("Cargando", Localization.Get("GUI/LOADING_PANEL"));
        }

        [Fact]
        public void AJoinedWordLanguageIsSpacedBetweenCharactersWithItsMarkupKeptWhole()
        {
            TestGame.StartToMainMenu();
            Text title = SceneText("Title", typeof(TextLocalization));
            title.GetComponent<TextLocalization>().Key = "GUI/LOADING_PANEL";
            Text authored = SceneText("Authored", typeof(TextLocalization));
            authored.text = "as authored";
            // This term is not in the data, so after the switch the authored text stays as it is.
            authored.GetComponent<TextLocalization>().Key = "GUI/NO_SUCH_TERM";

            // The language is set by its code rather than its name, and the manager resolves "ja"
            // to Japanese.
            LocalizationManager.CurrentLanguageCode = "ja";
            EngineLoop.Run(2);

            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            // Japanese is spaced between every pair of characters of the looked-up term.
            Assert.Equal("読 み 込 み 中", title.text);
            Assert.Equal("as authored", authored.text);
            // Markup tags stay whole and unspaced; only the characters inside them are spaced.
            Assert.Equal("<size=9>鉄 鉱 石</size>", ItemDatabase.GetItemByName("Iron Ore").displayName);
            // The braced placeholder is kept unsplit, with no spaces put inside it.
            Assert.Equal("残 り{[DAYS_REMAINING]} 日", Localization.Get("GUI/QUEST_REMAINING_DAYS"));
            Assert.Equal("ゴ ー ル ド が 足 り な い ね 。(n) 貯 ま っ た ら ま た 来 て 。", Localization.Get("GUI/SHOP_HELPER_GUARD_NOT_ENOUGH_GOLD"));
            // A term name with a trailing space is a key of its own, and its result also ends in a
            // space.
            Assert.Equal("階 ", Localization.Get("GUI/SCROLL_FLOOR "));
            // A missing term asked for with the extra argument gives an empty string, with no
            // wrapping text around it.
            Assert.Equal(string.Empty, Localization.Get("GUI/NO_SUCH_TERM", 9));
        }

        [Fact]
        public void ASwitchRefreshesEveryLocalizedTextWithItsOwnSizesOrTheManagersDefaults()
        {
            TestGame.StartToMainMenu();
            Text plain = SceneText("Plain", typeof(Localize));
            plain.GetComponent<Localize>().SetTerm("GUI/LOADING_PANEL");
            Text sized = SceneText("Sized", typeof(FontSizeLocalize));
            sized.GetComponent<FontSizeLocalize>().entries = new[]
            {
                new FontSizeLocalize.FontSizeEntry { language = "Japanese", fontSize = 12, lineSpacing = 1.5f }
            };
            sized.GetComponent<Localize>().SetTerm("GUI/SELECTOR_BOW");
            Assert.Equal("Bow", sized.text);
            // In English the sized text has size 9, because its only entry is for Japanese.
            Assert.Equal(9, sized.fontSize);

            // No frames run after this setter, so the asserts below show that the refresh happens
            // within the assignment itself.
            LocalizationManager.CurrentLanguage = "Japanese";

            Assert.Equal("読み込み中", plain.text);
            // Plain has no entries, so it takes the manager's Japanese defaults of 16 and 0.75.
            Assert.Equal(16, plain.fontSize);
            Assert.Equal(0.75f, plain.lineSpacing);
            Assert.Equal("弓", sized.text);
            // Sized takes its own Japanese entry instead of the manager's defaults.
            Assert.Equal(12, sized.fontSize);
            Assert.Equal(1.5f, sized.lineSpacing);
        }

        [Fact]
        public void TheToggleExampleStepsToTheNextLanguageEveryThreeSecondsAndWraps()
        {
            TestGame.StartToMainMenu();
            new GameObject("Toggle").AddComponent<ToggleLanguage>();
            List<string> languages = LocalizationManager.GetAllLanguages();

            // At 60 frames a second, 185 frames is just over three seconds, so exactly one step
            // has happened.
            EngineLoop.Run(185);
            Assert.Equal(languages[1], LocalizationManager.CurrentLanguage);
            // Count - 1 more steps from index 1 reach index 0 by wrapping; for example, with 4
            // languages the steps go 1, 2, 3, 0.
            EngineLoop.Run(185 * (languages.Count - 1));
            Assert.Equal(languages[0], LocalizationManager.CurrentLanguage);
        }

        // The checker's report: the lines it logs after "Report:", once it has gone over the data file.
        static List<string> CheckerReport(System.Action start)
        {
            var logs = new List<string>();
            // The trace and the log type are ignored, so every kind of log line is recorded.
            Application.LogCallback record = (text, trace, type) => logs.Add(text);
            Application.logMessageReceived += record;
            try
            {
                // Start runs only after the handler is attached, so no line it logs is missed.
                start();
                // This waits up to 7200 frames, two minutes at 60 a second, for a line that is
                // exactly "Report:".
                TestGame.RunUntil(() => logs.Contains("Report:"), 60 * 60 * 2, "the checker's report");
            }
            finally
            {
                // The handler is detached in finally, so a timeout does not leave it adding to the
                // list later.
                Application.logMessageReceived -= record;
            }
            // The report is every line after the first "Report:"; for example, with 10 lines and
            // "Report:" at index 6, this gives GetRange(7, 3).
            return logs.GetRange(logs.IndexOf("Report:") + 1, logs.Count - logs.IndexOf("Report:") - 1);
        }

        [Fact]
        public void TheMarkupCheckerSceneOpenedByTheStartReportsNoFaultInTheDataFile()
        {
            // Setup with this scene starts straight into the checker, as the ActiveScene assert
            // confirms.
            List<string> report = CheckerReport(() => global::Start.Program.Setup(TestGame.NewFolder(), scene: "MarkupChecker"));
            Assert.Empty(report);
            Assert.Equal("MarkupChecker", TestGame.ActiveScene);
        }

        [Fact]
        public void TheMarkupCheckerReportsTagsMissingFromItsList()
        {
            TestGame.StartToMainMenu();
            List<string> report = CheckerReport(() =>
                // Every tag the data file uses but bold.
                new GameObject("Checker").AddComponent<Main>().validTokensList = new List<string> { "<color>", "<size>", "<i>" });

            // Tags missing from the list give warnings, not errors.
            Assert.DoesNotContain(report, line => line.StartsWith("ERROR"));
            foreach (string language in LocalizationManager.GetAllLanguages())
                Assert.Contains("WARNING - GAME_ENDING/END_GAME_PEOPLE_1, " + language + ": Tokens not in valid tokens list", report);
            // A term that uses no bold gets no report line.
            Assert.DoesNotContain(report, line => line.Contains("GUI/BUY_SUCCESSFUL"));
        }
    }
}
