/*
 * Registers world-space sprite renderers (icon and outline) and a TextMesh with
 * ButtonPlatformIconManager for an InControl button and action, so the manager can swap what they
 * show. Start builds one ButtonSpriteConfig from the inspector fields, and OnDestroy unregisters
 * that same object. The context-menu helpers fill actionName from the button and create or set up
 * a "Text" child label.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class ButtonSpriteSwitcher : MonoBehaviour
{
    public InputControlType button;

    public string actionName;

    public ButtonSpriteConfig.TargetPlayerActionSet target;

    public SpriteRenderer icon;
    public SpriteRenderer iconOutline;

    /// <summary>
    /// This field is named Text, which hides the UnityEngine.UI.Text type inside this class;
    /// FixLabel therefore spells that type out in full.
    /// </summary>
    public TextMesh Text;

    private ButtonSpriteConfig _config;

    [ContextMenu("Fix")]
    private void Fix()
    {
        actionName = button.ToString();
    }

    private void Start()
    {
        if (button != InputControlType.None)
        {
            _config = new ButtonSpriteConfig();
            _config.targetSprite = icon;
            _config.targetOutlineSprite = iconOutline;
            _config.targetText = Text;
            _config.button = button;
            _config.actionName = actionName;
            _config.target = target;
            // Unlike ButtonIconSwitcher, the fitter is added whenever a TextMesh is assigned, with
            // no option to turn it off.
            if (_config.targetText)
            {
                var fitter = _config.targetText.GetOrAddComponent<ContentSizeFitter>();
                fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            ButtonPlatformIconManager.Instance.RegisterButtonSprite(_config);
        }
        else
        {
            // With button None nothing is registered and _config stays null, and OnDestroy still
            // passes that null to UnregisterButtonSprite.
            Debug.LogWarning("ButtonIconSwitcher " + name + " - Has button type");
        }
    }

    /// <summary>
    /// Builds a UI Text label carrying a ButtonIconSwitcher, not this class, and does not call that
    /// switcher's Fix, so its actionName stays as it was.
    /// </summary>
    [ContextMenu("Fix Label")]
    private void FixLabel()
    {
        var font = (Font) null;

        GameObject labelGO = null;

        if (transform.Find("Text"))
            labelGO = transform.Find("Text").gameObject;
        else
            labelGO = Extensions.AddChild(gameObject, "Text", true, typeof(RectTransform), typeof(UnityEngine.UI.Text),
                typeof(ButtonIconSwitcher));

        var textControl = labelGO.GetOrAddComponent<UnityEngine.UI.Text>();
        textControl.font = font;
        textControl.fontSize = 16;
        textControl.alignment = TextAnchor.MiddleCenter;
        textControl.rectTransform.sizeDelta = new Vector2(32, 32);
        textControl.rectTransform.anchoredPosition = new Vector2(0, 3);

        var actionButton = labelGO.GetOrAddComponent<ButtonIconSwitcher>();
        actionButton.button = button;
    }

    private void OnDestroy()
    {
        ButtonPlatformIconManager.Instance.UnregisterButtonSprite(_config);
    }
}
