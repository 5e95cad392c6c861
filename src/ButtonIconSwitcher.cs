/*
 * Registers this object's UI Image and Text with ButtonPlatformIconManager, tied to an InControl
 * button and action name, so the manager can show the matching icon or label. Start builds one
 * ButtonSwitchConfig from the inspector fields, and OnDestroy unregisters that same object. Two
 * editor context-menu helpers fill actionName from the button and create or set up a "Text" child
 * label.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class ButtonIconSwitcher : MonoBehaviour
{
    public InputControlType button;

    public string actionName;

    public ButtonSwitchConfig.TargetPlayerActionSet target;

    public bool useFitter = true;

    private ButtonSwitchConfig _config;

    /// <summary>
    /// Sets actionName to the enum member's name, e.g. InputControlType.Action1 gives "Action1".
    /// </summary>
    [ContextMenu("Fix")]
    private void Fix()
    {
        actionName = button.ToString();
    }

    private void Start()
    {
        if (button != InputControlType.None)
        {
            _config = new ButtonSwitchConfig();
            _config.targetImage = GetComponent<Image>();
            _config.targetText = GetComponent<Text>();
            _config.button = button;
            _config.actionName = actionName;
            _config.target = target;
            // With a Text present and useFitter on, the Text sizes itself to its preferred width
            // and height.
            if (_config.targetText && useFitter)
            {
                var fitter = _config.targetText.GetOrAddComponent<ContentSizeFitter>();
                fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            ButtonPlatformIconManager.Instance.RegisterButton(_config);
        }
        else
        {
            // With button None nothing is registered and _config stays null, and OnDestroy still
            // passes that null to UnregisterButton.
            Debug.LogWarning("ButtonIconSwitcher " + name + " - Has button type");
        }
    }

    [ContextMenu("Fix Label")]
    private void FixLabel()
    {
        var font = (Font) null;

        GameObject labelGO = null;

        if (transform.Find("Text"))
            labelGO = transform.Find("Text").gameObject;
        else
            labelGO = Extensions.AddChild(gameObject, "Text", true, typeof(RectTransform), typeof(Text),
                typeof(ButtonIconSwitcher));

        // Font is set to null and the size to 32 by 32 with a 3-unit upward offset, whether the
        // label was found or newly added.
        var textControl = labelGO.GetOrAddComponent<Text>();
        textControl.font = font;
        textControl.fontSize = 16;
        textControl.alignment = TextAnchor.MiddleCenter;
        textControl.rectTransform.sizeDelta = new Vector2(32, 32);
        textControl.rectTransform.anchoredPosition = new Vector2(0, 3);

        // The label gets its own switcher that copies this button, with actionName filled by its
        // Fix.
        var actionButton = labelGO.GetOrAddComponent<ButtonIconSwitcher>();
        actionButton.button = button;
        actionButton.Fix();
    }

    private void OnDestroy()
    {
        ButtonPlatformIconManager.Instance.UnregisterButton(_config);
    }
}
