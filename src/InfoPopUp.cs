/*
 * Shows one scene-wide popup with a text message, either as a plain notice or as an accept/cancel
 * question. The static Show overloads work through the instance registered in Awake. Each stores
 * one kind of callback, sizes the panel to the text through Resize, and fades it in. Hide fades
 * the panel out and, for questions, restores the UI selection saved when the popup opened. Input
 * comes from Update polling the GUIManager actions and from the two buttons' click events, and
 * every path ends in Hide before any bool callback runs.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InfoPopUp : Panel
{
    /// <summary>
    /// Set in Awake, and every static method dereferences it, so calling Show or Hide before that
    /// Awake throws.
    /// </summary>
    static InfoPopUp _instance;

    #region STATIC METHODS
    public static void Show(string text, Action<bool> callback)
    {
        // Both callbacks are cleared before Enable so that no callback from an earlier popup
        // carries into this one.
        _instance._callback = null;
        _instance._boolCallback = null;

        _instance.Enable();
        _instance._Show(text, callback);
        // Question mode locks the panel underneath, and Hide unlocks it again.
        if (GUIManager.Instance.CurrentPanel) GUIManager.Instance.CurrentPanel.blockInput = true;
    }

    public static void Show(string text, Action callback = null)
    {
        _instance._callback = null;
        _instance._boolCallback = null;

        _instance.Enable();
        _instance._Show(text, callback);
        // Notices clear the saved selection, so Hide restores a previous selection only after a
        // question.
        _selectedGameObjectBefore = null;
    }

    public static void Hide()
    {
        _instance.Disable();
        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = false;
            //Force Select the button we were before -> Only necessary with GamePad
            if (_selectedGameObjectBefore)
            {

                // Clearing the selection first makes the next call a real change, so the earlier
                // control is selected again even if the event system still lists it.
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_selectedGameObjectBefore);
                _selectedGameObjectBefore = null;
            }
        }


    }

    private void _Show(string text, Action<bool> callback = null)
    {
        _selectedGameObjectBefore = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // The callbacks are stored before Resize because Resize reads _boolCallback to choose
        // between the question layout and the notice layout.
        _boolCallback = callback;
        _callback = null;
        Resize(text);
        textInfo.text = text;
    }

    private void _Show(string text, Action callback = null)
    {
        _callback = callback;
        _boolCallback = null;
        Resize(text);
        textInfo.text = text;
    }

    Vector2 GetTextSize(string text)
    {
        TextGenerator generator = textInfo.cachedTextGenerator;
        TextGenerationSettings generationSettings = textInfo.GetGenerationSettings(rectText);
        // Measuring at scale 1 gives sizes in the rect's own units, whatever the canvas scaling
        // is.
        generationSettings.scaleFactor = 1;
        generator.Populate(text, generationSettings);
        // Width never drops below rectText.x; height is the preferred text height at scale 1.
        return new Vector2(Mathf.Max(rectText.x, generator.GetPreferredWidth(text, generationSettings)), generator.GetPreferredHeight(text, generationSettings));
    }

    private void Resize(string text)
    {
        Vector2 size = GetTextSize(text);
        textInfo.rectTransform.sizeDelta = size;

        // Worked example: text size (200,50) with margin (20,10,20,30) gives a panel of (240,90),
        // and the notice branch then offsets the text by -((0,-20)*0.25) = (0,5).
        size += new Vector2(margin.x + margin.z, margin.y + margin.w);
        if (_boolCallback != null)
        {
            // The question layout also shifts the text by a quarter of the button margin
            // difference and makes room for the buttons.
            textInfo.rectTransform.anchoredPosition = (new Vector2(buttonMargin.x - buttonMargin.z + (margin.x - margin.z), buttonMargin.y - buttonMargin.w + (margin.y - margin.w)) * 0.25f) * -1f;
            size += new Vector2(buttonMargin.x + buttonMargin.z, buttonMargin.y + buttonMargin.w);

            buttonAccept.gameObject.SetActive(true);
            buttonCancel.gameObject.SetActive(true);
            // Cancel gets the default focus, so a gamepad user starts on the non-accepting choice.
            buttonCancel.Select();
        }
        else
        {
            textInfo.rectTransform.anchoredPosition = (new Vector2((margin.x - margin.z), (margin.y - margin.w)) * 0.25f) * -1f;
            buttonAccept.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);
        }

        _rectTransform.sizeDelta = size;
    }

    [ContextMenu("Resize")]
    private void Resize()
    {
        Resize(textInfo.text);
    }
    #endregion

    #region OVERRIDE METHODS
    public override void Init()
    {
        base.Init();

        // The panel starts invisible, and Enable fades it in.
        _canvasGroup.alpha = 0;
    }

    public override void Enable()
    {
        base.Enable();
        // receiveInput turns on only after the 0.2 s fade, so presses made during the fade-in are
        // not taken as input.
        _canvasGroup.DOFade(1, .2f).OnComplete(() => receiveInput = true);
        Active = true;
        enabled = true;
    }

    public override void Disable()
    {
        base.Disable();
        receiveInput = false;
        // Active stays true until the fade-out finishes, even though input stops at once.
        _canvasGroup.DOFade(0, .2f).OnComplete(() => Active = false);
        // Disabling the component stops the Update polling below.
        enabled = false;
    }

    public override bool OnBButtonPressed()
    {
        // In notice mode B also goes through OnCancel, which hides the popup without calling the
        // plain callback.
        if (base.OnBButtonPressed())
        {
            OnCancel();
            return true;
        }
        return false;
    }

    public override bool OnAButtonPressed(bool repeated = false)
    {
        if (!repeated && base.OnAButtonPressed())
        {
            // In question mode the press is only consumed here, and the answer arrives only
            // through OnAccept or OnCancel.
            if (_boolCallback == null)
            {
                // The notice callback runs before Hide.
                if (_callback != null) _callback();
                Hide();
            }

            return true;
        }
        return false;
    }
    #endregion

    #region VARIABLES	
    [Header("Info PopUp")]
    public Text textInfo;
    public Button buttonAccept;
    public Button buttonCancel;
    [Space]
    public Vector2 rectText;
    public Vector4 margin;
    public Vector4 buttonMargin;

    public static bool Active;

    private RectTransform _rectTransform;
    private CanvasGroup _canvasGroup;

    private Action<bool> _boolCallback;
    private Action _callback;
    #endregion

    #region UNITY METHODS
    void Awake()
    {
        _instance = this;

        _rectTransform = transform as RectTransform;
        _canvasGroup = GetComponent<CanvasGroup>();

        // GetOrAddComponent makes sure each button carries the event component that routes clicks
        // to OnAccept and OnCancel.
        buttonAccept.GetOrAddComponent<SelectableEvents>().OnClickEvent += OnAccept;
        buttonCancel.GetOrAddComponent<SelectableEvents>().OnClickEvent += OnCancel;
    }


    /// <summary>
    /// Runs only while enabled, that is between Enable and Disable. The repeated flag is passed on
    /// so that a held A key does not fire again.
    /// </summary>
    private void Update()
    {
        //Inputs for Mobile/Desktop
        if (GUIManager.Instance.input.Action1.WasPressed) OnAButtonPressed(GUIManager.Instance.input.Action1.WasRepeated);
        if (GUIManager.Instance.input.Action2.WasPressed) OnBButtonPressed();

    }
    #endregion

    #region PRIVATE METHODS
    void OnCancel()
    {
        Hide();
        // Hide comes first, so the popup is hidden and the panel underneath is unlocked before the
        // callback runs.
        if (_boolCallback != null) _boolCallback(false);
    }

    void OnAccept()
    {
        Hide();
        if (_boolCallback != null) _boolCallback(true);
    }
    #endregion
    /// <summary>
    /// Saved by the question overload of _Show and consumed by Hide.
    /// </summary>
    public static GameObject _selectedGameObjectBefore;
}
