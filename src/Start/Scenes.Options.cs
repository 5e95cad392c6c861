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
        static partial void RegisterOptions()
        {
            Prefab.Make("Dialogs/OptionsDialog", BuildOptionsDialog);
        }

        static partial void AddManagersOptions(GUIManager gui)
        {
            if (!gui.GetComponent<ButtonPlatformIconManager>())
            {
                ButtonPlatformIconManager icons = gui.gameObject.AddComponent<ButtonPlatformIconManager>();
                icons.buttonSprites = ScriptableObject.CreateInstance<ControllerButtons>();
                icons.buttonSprites.defaultKeyboardSprite = Resources.Load<Sprite>("GUI/Buttons/Key");
            }

            if (!Object.FindObjectOfType<EventSystem>())
                new GameObject("EventSystem", typeof(EventSystem), typeof(InControlInputModule));

            // Away from the other panels and dialogs, so that moving the selection stays among its rows.
            GameObject panelObject = OptionsUi("OptionsPanel", gui.transform);
            panelObject.transform.localPosition = new Vector3(-2000f, 0f, 0f);
            OptionsPanel panel = panelObject.AddComponent<OptionsPanel>();
            // The tabs wake when the panel first opens.
            GameObject content = OptionsUi("Content", panelObject.transform);
            content.SetActive(false);

            panel.tabs = new List<OptionsTabContent>
            {
                BuildOptionsGameTab(content.transform),
                BuildOptionsGraphicTab(content.transform),
                BuildOptionsControlTab(content.transform)
            };
            gui.optionsPanel = panel;
            BuildPausePanel(gui.transform);
        }

        // The pause panel (GUIManager.GoToPausePanel finds it among its children), away from the other panels so
        // that moving the selection stays among its buttons: its bars open around the mask, whose first child is the
        // column of buttons, each wired to the method it stands for, one under another for the keys' navigation.
        static void BuildPausePanel(Transform parent)
        {
            GameObject panelObject = OptionsUi("PausePanel", parent);
            panelObject.transform.localPosition = new Vector3(-1000f, 0f, 0f);
            panelObject.SetActive(false);
            PausePanel panel = panelObject.AddComponent<PausePanel>();
            GameObject content = OptionsUi("Content", panelObject.transform);
            panel.canvasGroup = content.AddComponent<CanvasGroup>();
            panel.rectTop = OptionsUi("Top", content.transform).GetComponent<RectTransform>();
            panel.rectBot = OptionsUi("Bottom", content.transform).GetComponent<RectTransform>();
            panel.rectMask = OptionsUi("Mask", content.transform).GetComponent<RectTransform>();
            panel.spriteSelector = Resources.Load<Sprite>("GUI/Dialogs/Selector");

            GameObject column = OptionsUi("Buttons", panel.rectMask);
            column.GetComponent<RectTransform>().sizeDelta = new Vector2(120f, 96f);
            UnityEngine.Events.UnityAction[] actions = { panel.ResumeGame, panel.GoToOptions, panel.GoToMenu, panel.ExitGame };
            for (int i = 0; i < actions.Length; i++)
            {
                Button button = OptionsUi(actions[i].Method.Name, column.transform, i).AddComponent<Button>();
                button.onClick.AddListener(actions[i]);
                panel.buttons.Add(button);
            }
            panelObject.SetActive(true);
            BuildInfoPopUp(parent);
        }

        // The confirmation pop-up that the pause panel's menu and exit buttons ask through, beside the pause panel:
        // its text and, in its "Content", the accept button left of the cancel button.
        static void BuildInfoPopUp(Transform parent)
        {
            GameObject popUpObject = OptionsUi("InfoPopUp", parent);
            popUpObject.transform.localPosition = new Vector3(-1000f, 200f, 0f);
            popUpObject.SetActive(false);
            popUpObject.AddComponent<CanvasGroup>();
            InfoPopUp popUp = popUpObject.AddComponent<InfoPopUp>();
            GameObject content = OptionsUi("Content", popUpObject.transform);
            popUp.textInfo = OptionsUi("Text", content.transform).AddComponent<Text>();
            popUp.buttonAccept = OptionsUi("Accept", content.transform, 2).AddComponent<Button>();
            popUp.buttonAccept.transform.localPosition += Vector3.left * 40f;
            popUp.buttonCancel = OptionsUi("Cancel", content.transform, 2).AddComponent<Button>();
            popUp.buttonCancel.transform.localPosition += Vector3.right * 40f;
            popUpObject.SetActive(true);
        }

        static OptionsTabContent BuildOptionsGameTab(Transform parent)
        {
            OptionsGameTabContent tab = OptionsUi("Game", parent).AddComponent<OptionsGameTabContent>();
            tab.dropdownLanguages = OptionsSelector(tab.transform, "Language", 0);
            // The language selector shows each language's name as a term, in the language being shown.
            tab.dropdownLanguages.label.gameObject.AddComponent<I2.Loc.Localize>();
            tab.dropdownTextSpeed = OptionsSelector(tab.transform, "TextSpeed", 1, "Slow", "Normal", "Fast");

            GameObject slider = OptionsUi("Screenshake", tab.transform, 2);
            tab.stepSliderScreenshake = slider.AddComponent<StepSlider>();
            tab.stepSliderScreenshake.stepCount = 4;
            tab.stepSliderScreenshake.stepParent = OptionsUi("Steps", slider.transform).GetComponent<RectTransform>();
            tab.stepSliderScreenshake.activationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

            tab.dropdownRumble = OptionsSelector(tab.transform, "Rumble", 3, "Off", "On");
            tab.dropdownDifficulty = OptionsSelector(tab.transform, "Difficulty", 4, "Easy", "Normal", "Hard");
            tab.buttonCredits = OptionsButton(tab.transform, "Credits", 5);
            return tab;
        }

        static OptionsTabContent BuildOptionsGraphicTab(Transform parent)
        {
            OptionsGraphicTabContent tab = OptionsUi("Graphics", parent).AddComponent<OptionsGraphicTabContent>();
            tab.dropdownResolution = OptionsSelector(tab.transform, "Resolution", 0);
            tab.dropdownFullscreen = OptionsSelector(tab.transform, "Fullscreen", 1, "Windowed", "Fullscreen");
            tab.dropdownVSync = OptionsSelector(tab.transform, "VSync", 2, "Off", "On");
            return tab;
        }

        static OptionsTabContent BuildOptionsControlTab(Transform parent)
        {
            OptionsControlTabContent tab = OptionsUi("Controls", parent).AddComponent<OptionsControlTabContent>();
            tab.gamepadButtons = new List<OptionsControlGamePadButton>();
            tab.buttonReset = OptionsButton(tab.transform, "Reset", 0);
            tab.dropdownDevice = OptionsSelector(tab.transform, "Device", 1, "Gamepad", "Keyboard");
            tab.gamePadSelectables = OptionsBindingRows(tab.transform, "Gamepad", true);
            tab.keyboardSelectables = OptionsBindingRows(tab.transform, "Keyboard", false);
            return tab;
        }

        // One row per action, in the order the player moves through them; rows from interact onward edit the GUI's
        // actions.
        static OptionsControlTabContent.BindingSelectables OptionsBindingRows(Transform parent, string name, bool forceDevice)
        {
            GameObject rows = OptionsUi(name, parent, 2);
            var s = new OptionsControlTabContent.BindingSelectables();
            s.parent = rows;
            s.imageArrowUp = OptionsUi("ArrowUp", rows.transform).AddComponent<Image>();
            s.imageArrowDown = OptionsUi("ArrowDown", rows.transform).AddComponent<Image>();
            int i = 0;
            s.movementUp = OptionsBindingRow(rows.transform, "MovementUp", forceDevice, false, i++);
            s.movementDown = OptionsBindingRow(rows.transform, "MovementDown", forceDevice, false, i++);
            s.movementLeft = OptionsBindingRow(rows.transform, "MovementLeft", forceDevice, false, i++);
            s.movementRight = OptionsBindingRow(rows.transform, "MovementRight", forceDevice, false, i++);
            s.mainAttack = OptionsBindingRow(rows.transform, "MainAttack", forceDevice, false, i++);
            s.secondaryAttack = OptionsBindingRow(rows.transform, "SecondaryAttack", forceDevice, false, i++);
            s.roll = OptionsBindingRow(rows.transform, "Roll", forceDevice, false, i++);
            s.inventory = OptionsBindingRow(rows.transform, "Inventory", forceDevice, false, i++);
            s.usePotion = OptionsBindingRow(rows.transform, "UsePotion", forceDevice, false, i++);
            s.changeWeapon = OptionsBindingRow(rows.transform, "ChangeWeapon", forceDevice, false, i++);
            s.pendantShortcut = OptionsBindingRow(rows.transform, "PendantShortcut", forceDevice, false, i++);
            s.map = OptionsBindingRow(rows.transform, "Map", forceDevice, false, i++);
            s.interact = OptionsBindingRow(rows.transform, "Interact", forceDevice, true, i++);
            s.back = OptionsBindingRow(rows.transform, "Back", forceDevice, true, i++);
            s.close = OptionsBindingRow(rows.transform, "Close", forceDevice, true, i++);
            s.wishlist = OptionsBindingRow(rows.transform, "Wishlist", forceDevice, true, i++);
            s.movePanelLeft = OptionsBindingRow(rows.transform, "MovePanelLeft", forceDevice, true, i++);
            s.movePanelRight = OptionsBindingRow(rows.transform, "MovePanelRight", forceDevice, true, i++);
            s.moveTabLeft = OptionsBindingRow(rows.transform, "MoveTabLeft", forceDevice, true, i++);
            s.moveTabRight = OptionsBindingRow(rows.transform, "MoveTabRight", forceDevice, true, i++);
            s.movePageUp = OptionsBindingRow(rows.transform, "MovePageUp", forceDevice, true, i++);
            s.movePageDown = OptionsBindingRow(rows.transform, "MovePageDown", forceDevice, true, i++);
            return s;
        }

        static OptionsControlSelectable OptionsBindingRow(Transform parent, string name, bool forceDevice, bool isGUI, int row)
        {
            GameObject go = OptionsUi(name, parent, row);
            go.AddComponent<Button>();
            OptionsControlSelectable selectable = go.AddComponent<OptionsControlSelectable>();
            selectable.forceDevice = forceDevice;
            selectable.isGUI = isGUI;
            selectable.imageButtonPreview = OptionsUi("Preview", go.transform).AddComponent<Image>();
            selectable.textButtonPreview = OptionsUi("PreviewText", go.transform).AddComponent<Text>();
            selectable.imageFill = OptionsUi("Fill", go.transform).AddComponent<Image>();
            return selectable;
        }

        static HorizontalOptionSelector OptionsSelector(Transform parent, string name, int row, params string[] options)
        {
            GameObject go = OptionsUi(name, parent, row);
            HorizontalOptionSelector selector = go.AddComponent<HorizontalOptionSelector>();
            selector.label = OptionsUi("Label", go.transform).AddComponent<Text>();
            selector.leftArrow = OptionsUi("ArrowLeft", go.transform).GetComponent<RectTransform>();
            selector.rightArrow = OptionsUi("ArrowRight", go.transform).GetComponent<RectTransform>();
            selector.options = new List<string>(options);
            return selector;
        }

        static SelectableEvents OptionsButton(Transform parent, string name, int row)
        {
            GameObject go = OptionsUi(name, parent, row);
            go.AddComponent<Button>();
            return go.AddComponent<SelectableEvents>();
        }

        // A UI object; rows stand one under another, so the UI's automatic navigation moves between them.
        static GameObject OptionsUi(string name, Transform parent, int row = 0)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, -24f * row, 0f);
            return go;
        }

        // The dialog's layout as OptionsDialog.Awake reads it: child 0 is flipped, child 1 is the box holding the
        // portrait, the text and the two option buttons (each a base image with its text and selector).
        static void BuildOptionsDialog(GameObject root)
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<CanvasGroup>();
            OptionsDialog dialog = root.AddComponent<OptionsDialog>();
            dialog.spriteSelector = Resources.Load<Sprite>("GUI/Dialogs/Selector");
            dialog.optionsFakeWidth = 120f;

            OptionsUi("Arrow", root.transform);
            GameObject box = OptionsUi("Box", root.transform);
            box.AddComponent<Image>();
            OptionsUi("Portrait", box.transform).AddComponent<Image>();
            GameObject text = OptionsUi("Text", box.transform);
            text.AddComponent<Text>();
            text.AddComponent<CanvasGroup>();
            GameObject buttons = OptionsUi("Buttons", box.transform);
            buttons.AddComponent<CanvasGroup>();
            for (int i = 0; i < 2; i++)
            {
                GameObject option = OptionsUi("Option" + (i + 1), buttons.transform, i);
                option.AddComponent<Image>();
                GameObject optionText = OptionsUi("Text", option.transform);
                optionText.AddComponent<Text>();
                optionText.AddComponent<Button>();
                optionText.AddComponent<SelectableEvents>();
                OptionsUi("Selector", option.transform).AddComponent<Image>();
            }
        }
    }
}
