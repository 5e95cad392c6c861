// The start's options part: the pause panel and the options pop-up (OptionsPanel with its game, graphics and
// controls tabs) among the managers' GUI, the button prompt table on GUIManager, the UI's EventSystem when nobody
// made one, and the prefab of the shop's two-option dialog.
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Hands BuildOptionsDialog to Prefab.Make as the builder for the "Dialogs/OptionsDialog"
        /// path, so the dialog's layout is produced by code rather than loaded from an asset.
        /// </summary>
        static partial void RegisterOptions()
        {
            Prefab.Make("Dialogs/OptionsDialog", BuildOptionsDialog);
        }

        /// <summary>
        /// Sets up the options side of the managers' GUI in a fixed order: the prompt icon table,
        /// an EventSystem if the scene lacks one, the options panel with its three tabs, and
        /// finally the pause panel, which in turn builds the info pop-up.
        /// </summary>
        static partial void AddManagersOptions(GUIManager gui)
        {
            // The guard keeps a second call, or a GUI that already carries the icon table, from
            // getting a duplicate component.
            if (!gui.GetComponent<ButtonPlatformIconManager>())
            {
                ButtonPlatformIconManager icons = gui.gameObject.AddComponent<ButtonPlatformIconManager>();
                // The ControllerButtons table is a fresh runtime asset, and only its keyboard
                // fallback sprite is filled here.
                icons.buttonSprites = ScriptableObject.CreateInstance<ControllerButtons>();
                icons.buttonSprites.defaultKeyboardSprite = Resources.Load<Sprite>("GUI/Buttons/Key");
            }

            // At most one EventSystem is created. Its InControlInputModule feeds InControl's input
            // into UI selection and navigation.
            if (!Object.FindObjectOfType<EventSystem>())
                new GameObject("EventSystem", typeof(EventSystem), typeof(InControlInputModule));

            // Away from the other panels and dialogs, so that moving the selection stays among its rows.
            GameObject panelObject = Child(gui.gameObject, "OptionsPanel", new Vector3(-2000f, 0f, 0f), typeof(RectTransform));
            // The panel component goes on before any tab exists; its tab list is assigned further
            // down.
            OptionsPanel panel = panelObject.AddComponent<OptionsPanel>();
            // The tabs wake when the panel first opens.
            GameObject content = Child(panelObject, "Content", typeof(RectTransform));
            content.SetActive(false);

            // The list order is the tab order: the game tab at index 0, graphics at 1 and controls
            // at 2.
            panel.tabs = new List<OptionsTabContent>
            {
                BuildOptionsGameTab(content),
                BuildOptionsGraphicTab(content),
                BuildOptionsControlTab(content)
            };
            gui.optionsPanel = panel;
            // The pause panel and the info pop-up are further children of the same GUI object as
            // the options panel.
            BuildPausePanel(gui.gameObject);
        }

        // The pause panel (GUIManager.GoToPausePanel finds it among its children), away from the other panels so
        // that moving the selection stays among its buttons: its bars open around the mask, whose first child is the
        // column of buttons, each wired to the method it stands for, one under another for the keys' navigation.
        static void BuildPausePanel(GameObject gui)
        {
            GameObject panelObject = Child(gui, "PausePanel", new Vector3(-1000f, 0f, 0f), typeof(RectTransform));
            // The panel is kept inactive while its components and references are added, so
            // PausePanel's Awake and OnEnable only run once everything is wired, when it is
            // activated again below.
            panelObject.SetActive(false);
            PausePanel panel = panelObject.AddComponent<PausePanel>();
            GameObject content = Child(panelObject, "Content", typeof(RectTransform));
            panel.canvasGroup = content.AddComponent<CanvasGroup>();
            panel.rectTop = RectChild(content, "Top");
            panel.rectBot = RectChild(content, "Bottom");
            panel.rectMask = RectChild(content, "Mask");
            panel.spriteSelector = Resources.Load<Sprite>("GUI/Dialogs/Selector");

            // The column is 120 wide and 96 high, which is four rows of 24: the Row spacing for
            // the four buttons at y = 0, -24, -48 and -72.
            RectTransform column = RectChild(panel.rectMask.gameObject, "Buttons");
            column.sizeDelta = new Vector2(120f, 96f);
            // The array order fixes each button's vertical place and its name. Resume comes first,
            // then options, menu and exit.
            UnityEngine.Events.UnityAction[] actions = { panel.ResumeGame, panel.GoToOptions, panel.GoToMenu, panel.ExitGame };
            for (int i = 0; i < actions.Length; i++)
            {
                // Each button is named after its delegate's method, so the second one becomes
                // "GoToOptions" and sits at Row(1), y = -24.
                Button button = Child(column.gameObject, actions[i].Method.Name, Row(i), typeof(RectTransform)).AddComponent<Button>();
                button.onClick.AddListener(actions[i]);
                panel.buttons.Add(button);
            }
            // Activating the panel here wakes PausePanel with its canvas group, rects, sprite and
            // button list already set.
            panelObject.SetActive(true);
            BuildInfoPopUp(gui);
        }

        // The confirmation pop-up that the pause panel's menu and exit buttons ask through, beside the pause panel:
        // its text and, in its "Content", the accept button left of the cancel button.
        static void BuildInfoPopUp(GameObject gui)
        {
            // The pop-up sits at (-1000, 200), 200 units above the pause panel, and is likewise
            // built inactive until its references are set.
            GameObject popUpObject = Child(gui, "InfoPopUp", new Vector3(-1000f, 200f, 0f), typeof(RectTransform));
            popUpObject.SetActive(false);
            popUpObject.AddComponent<CanvasGroup>();
            InfoPopUp popUp = popUpObject.AddComponent<InfoPopUp>();
            GameObject content = Child(popUpObject, "Content", typeof(RectTransform));
            popUp.textInfo = Part<Text>(content, "Text");
            // Both answer buttons share Row(2), y = -48. They are offset by 40 to either side,
            // giving (-40, -48) for accept and (40, -48) for cancel.
            popUp.buttonAccept = Child(content, "Accept", Row(2) + Vector3.left * 40f, typeof(RectTransform)).AddComponent<Button>();
            popUp.buttonCancel = Child(content, "Cancel", Row(2) + Vector3.right * 40f, typeof(RectTransform)).AddComponent<Button>();
            popUpObject.SetActive(true);
        }

        static OptionsTabContent BuildOptionsGameTab(GameObject parent)
        {
            OptionsGameTabContent tab = Child(parent, "Game", typeof(RectTransform)).AddComponent<OptionsGameTabContent>();
            // No option strings are passed, so the language selector starts with an empty option
            // list.
            tab.dropdownLanguages = OptionsSelector(tab.gameObject, "Language", 0);
            // The language selector shows each language's name as a term, in the language being shown.
            tab.dropdownLanguages.label.gameObject.AddComponent<I2.Loc.Localize>();
            // Each selector takes its own row index. The game tab's rows run from 0 (language) to
            // 5 (credits), with the screenshake slider in row 2.
            tab.dropdownTextSpeed = OptionsSelector(tab.gameObject, "TextSpeed", 1, "Slow", "Normal", "Fast");

            GameObject slider = Child(tab.gameObject, "Screenshake", Row(2), typeof(RectTransform));
            tab.stepSliderScreenshake = slider.AddComponent<StepSlider>();
            // The slider is split into four steps, and its activation curve is the identity line
            // from (0,0) to (1,1).
            tab.stepSliderScreenshake.stepCount = 4;
            tab.stepSliderScreenshake.stepParent = RectChild(slider, "Steps");
            tab.stepSliderScreenshake.activationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

            tab.dropdownRumble = OptionsSelector(tab.gameObject, "Rumble", 3, "Off", "On");
            tab.dropdownDifficulty = OptionsSelector(tab.gameObject, "Difficulty", 4, "Easy", "Normal", "Hard");
            tab.buttonCredits = OptionsButton(tab.gameObject, "Credits", 5);
            return tab;
        }

        static OptionsTabContent BuildOptionsGraphicTab(GameObject parent)
        {
            OptionsGraphicTabContent tab = Child(parent, "Graphics", typeof(RectTransform)).AddComponent<OptionsGraphicTabContent>();
            // The resolution selector also starts with an empty option list. Fullscreen and VSync
            // get fixed two-entry lists in rows 1 and 2.
            tab.dropdownResolution = OptionsSelector(tab.gameObject, "Resolution", 0);
            tab.dropdownFullscreen = OptionsSelector(tab.gameObject, "Fullscreen", 1, "Windowed", "Fullscreen");
            tab.dropdownVSync = OptionsSelector(tab.gameObject, "VSync", 2, "Off", "On");
            return tab;
        }

        static OptionsTabContent BuildOptionsControlTab(GameObject parent)
        {
            OptionsControlTabContent tab = Child(parent, "Controls", typeof(RectTransform)).AddComponent<OptionsControlTabContent>();
            // The gamepad button list starts out empty; the build code adds no entries to it.
            tab.gamepadButtons = new List<OptionsControlGamePadButton>();
            tab.buttonReset = OptionsButton(tab.gameObject, "Reset", 0);
            tab.dropdownDevice = OptionsSelector(tab.gameObject, "Device", 1, "Gamepad", "Keyboard");
            // The gamepad and keyboard row sets are placed at the same position, Row(2). They
            // differ only in name and in the forceDevice flag each of their rows receives: true
            // for the gamepad set, false for the keyboard set.
            tab.gamePadSelectables = OptionsBindingRows(tab.gameObject, "Gamepad", true);
            tab.keyboardSelectables = OptionsBindingRows(tab.gameObject, "Keyboard", false);
            return tab;
        }

        // One row per action, in the order the player moves through them; rows from interact onward edit the GUI's
        // actions.
        static OptionsControlTabContent.BindingSelectables OptionsBindingRows(GameObject parent, string name, bool forceDevice)
        {
            GameObject rows = Child(parent, name, Row(2), typeof(RectTransform));
            var s = new OptionsControlTabContent.BindingSelectables();
            s.parent = rows;
            s.imageArrowUp = Part<Image>(rows, "ArrowUp");
            s.imageArrowDown = Part<Image>(rows, "ArrowDown");
            // The post-increment counter gives each row its declaration index, and through Row,
            // its place. The 22 rows run from MovementUp at 0 to MovePageDown at 21 (y = -504),
            // with Interact at index 12.
            int i = 0;
            s.movementUp = OptionsBindingRow(rows, "MovementUp", forceDevice, false, i++);
            s.movementDown = OptionsBindingRow(rows, "MovementDown", forceDevice, false, i++);
            s.movementLeft = OptionsBindingRow(rows, "MovementLeft", forceDevice, false, i++);
            s.movementRight = OptionsBindingRow(rows, "MovementRight", forceDevice, false, i++);
            s.mainAttack = OptionsBindingRow(rows, "MainAttack", forceDevice, false, i++);
            s.secondaryAttack = OptionsBindingRow(rows, "SecondaryAttack", forceDevice, false, i++);
            s.roll = OptionsBindingRow(rows, "Roll", forceDevice, false, i++);
            s.inventory = OptionsBindingRow(rows, "Inventory", forceDevice, false, i++);
            s.usePotion = OptionsBindingRow(rows, "UsePotion", forceDevice, false, i++);
            s.changeWeapon = OptionsBindingRow(rows, "ChangeWeapon", forceDevice, false, i++);
            s.pendantShortcut = OptionsBindingRow(rows, "PendantShortcut", forceDevice, false, i++);
            s.map = OptionsBindingRow(rows, "Map", forceDevice, false, i++);
            s.interact = OptionsBindingRow(rows, "Interact", forceDevice, true, i++);
            s.back = OptionsBindingRow(rows, "Back", forceDevice, true, i++);
            s.close = OptionsBindingRow(rows, "Close", forceDevice, true, i++);
            s.wishlist = OptionsBindingRow(rows, "Wishlist", forceDevice, true, i++);
            s.movePanelLeft = OptionsBindingRow(rows, "MovePanelLeft", forceDevice, true, i++);
            s.movePanelRight = OptionsBindingRow(rows, "MovePanelRight", forceDevice, true, i++);
            s.moveTabLeft = OptionsBindingRow(rows, "MoveTabLeft", forceDevice, true, i++);
            s.moveTabRight = OptionsBindingRow(rows, "MoveTabRight", forceDevice, true, i++);
            s.movePageUp = OptionsBindingRow(rows, "MovePageUp", forceDevice, true, i++);
            s.movePageDown = OptionsBindingRow(rows, "MovePageDown", forceDevice, true, i++);
            return s;
        }

        /// <summary>
        /// Builds one rebindable row at the given row index: a Button as its selectable, plus the
        /// preview image, preview text and fill image that OptionsControlSelectable uses.
        /// </summary>
        static OptionsControlSelectable OptionsBindingRow(GameObject parent, string name, bool forceDevice, bool isGUI, int row)
        {
            GameObject go = Child(parent, name, Row(row), typeof(RectTransform));
            go.AddComponent<Button>();
            OptionsControlSelectable selectable = go.AddComponent<OptionsControlSelectable>();
            selectable.forceDevice = forceDevice;
            selectable.isGUI = isGUI;
            selectable.imageButtonPreview = Part<Image>(go, "Preview");
            selectable.textButtonPreview = Part<Text>(go, "PreviewText");
            selectable.imageFill = Part<Image>(go, "Fill");
            return selectable;
        }

        static HorizontalOptionSelector OptionsSelector(GameObject parent, string name, int row, params string[] options)
        {
            GameObject go = Child(parent, name, Row(row), typeof(RectTransform));
            HorizontalOptionSelector selector = go.AddComponent<HorizontalOptionSelector>();
            selector.label = Part<Text>(go, "Label");
            selector.leftArrow = RectChild(go, "ArrowLeft");
            selector.rightArrow = RectChild(go, "ArrowRight");
            // The params array is copied into a new list, so a call without options leaves the
            // selector with an empty list rather than null.
            selector.options = new List<string>(options);
            return selector;
        }

        /// <summary>
        /// The Button supplies the row's selectable, and the returned SelectableEvents sits beside
        /// it on the same object.
        /// </summary>
        static SelectableEvents OptionsButton(GameObject parent, string name, int row)
        {
            GameObject go = Child(parent, name, Row(row), typeof(RectTransform));
            go.AddComponent<Button>();
            return go.AddComponent<SelectableEvents>();
        }

        // Rows stand one under another, so the UI's automatic navigation moves between them.
        static Vector3 Row(int row)
        {
            // Each step is 24 units downward: Row(0) is y = 0, Row(3) is y = -72.
            return new Vector3(0f, -24f * row, 0f);
        }

        // The dialog's layout as OptionsDialog.Awake reads it: child 0 is flipped, child 1 is the box holding the
        // portrait, the text and the two option buttons (each a base image with its text and selector).
        static void BuildOptionsDialog(GameObject root)
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            OptionsDialog dialog = root.AddComponent<OptionsDialog>();
            dialog.spriteSelector = Resources.Load<Sprite>("GUI/Dialogs/Selector");
            // A fixed width of 120 is given to the dialog's options.
            dialog.optionsFakeWidth = 120f;

            // The arrow is made first so that it is the root's child 0, with the box as child 1.
            Child(root, "Arrow", typeof(RectTransform));
            GameObject box = Child(root, "Box", typeof(RectTransform));
            box.AddComponent<Image>();
            Part<Image>(box, "Portrait");
            GameObject text = Child(box, "Text", typeof(RectTransform));
            text.AddComponent<Text>();
            text.AddComponent<CanvasGroup>();
            GameObject buttons = Child(box, "Buttons", typeof(RectTransform));
            buttons.AddComponent<CanvasGroup>();
            // Builds exactly two options, "Option1" at y = 0 and "Option2" at y = -24.
            for (int i = 0; i < 2; i++)
            {
                GameObject option = Child(buttons, "Option" + (i + 1), Row(i), typeof(RectTransform));
                option.AddComponent<Image>();
                GameObject optionText = Child(option, "Text", typeof(RectTransform));
                optionText.AddComponent<Text>();
                // The selectable sits on the option's text object, not on the option root, and its
                // SelectableEvents is added beside it.
                optionText.AddComponent<Button>();
                optionText.AddComponent<SelectableEvents>();
                Part<Image>(option, "Selector");
            }
        }
    }
}
