/*
 * Runs a talk-to-shopkeeper interaction. When the stand's action trigger fires, a coroutine stops
 * the hero, plays a greeting split into pages, and then either shows a two-option dialog or opens
 * a panel directly. One CitizenDialog and one OptionsDialog are loaded once and shared by every
 * instance through static fields. _usingDialog and _usingOptionsDialog record which instance owns
 * each dialog, so only that instance's Update moves it over its stand. Subclasses fill in the
 * virtual hooks for options, panels, unlock text and the warning signal, and pressing Action2
 * skips the remaining steps and hands control back to the player.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopkeeperInteractive : MonoBehaviour
{
    [Header("Shopkeeper Interactive")]
    public GameObject gameObjectWarningSignal = null;
    public ActionTrigger stand = null;

	[Space]
	[TermsPopup("")]
	public string I2UnlockGreetingPrefix;
	[TermsPopup("")]
	public string I2GreetingPrefix;
	public int numOfGreetings = 3;

	[Space]
	[TermsPopup("")]
	public string I2SelectionKey;
    [TermsPopup("")]
    public string I2SelectionFirstOptionKey;
    [TermsPopup("")]
    public string I2SelectionSecondOptionKey;

    [Space]
    public string citizenName;
    public Sprite portrait = null;

    public Material portraitMaterial = null;

    /// <summary>
    /// Shared by all shopkeepers and null until the first instance's Start has loaded and
    /// instantiated it.
    /// </summary>
    protected static CitizenDialog _dialog = null;
    protected static OptionsDialog _optionsDialog = null;
    /// <summary>
    /// Set by ShowDialog for the duration of a page and cleared when it ends; Update positions the
    /// shared dialog only for this owner.
    /// </summary>
    protected static ShopkeeperInteractive _usingDialog = null;
    protected static ShopkeeperInteractive _usingOptionsDialog = null;
    private static AsyncResource<CitizenDialog> _dialogResource = null;
    private static AsyncResource<OptionsDialog> _optionsResource = null;
    /// <summary>
    /// Non-null while ShowDialogs runs, so OnWillInteract ignores repeated triggers until the
    /// coroutine clears it at its end.
    /// </summary>
    private Coroutine _dialogCoroutine = null;

    public virtual void RefreshHasToSeeSomething()
    {
    }

    protected virtual void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
    }

    protected virtual void Init()
    {
    }

    protected virtual void OpenPanel()
    {
    }

    protected virtual void OnOption1Selected()
    {
    }

    protected virtual void OnOption2Selected()
    {
    }

    protected virtual bool HasToPlayUnlockText()
    {
        // By default the unlock text plays whenever a key is set; overrides can pair this with
        // MarkUnlockTextAsPlayed so it plays only once.
        return !String.IsNullOrEmpty(I2UnlockGreetingPrefix);
    }

    protected virtual KeyValuePair<string, string>[] GetDialogParams()
    {
        return null;
    }

    protected virtual void MarkUnlockTextAsPlayed()
    {
    }

    private void OnWillInteract()
    {
        if (_dialogCoroutine == null)
        {
            _dialogCoroutine = StartCoroutine(ShowDialogs());
            // The stand stays blocked until a 0.2 second delayed unblock, either at the end of
            // ShowDialogs or in AllowPlayerToContinue.
            stand.BlockInteraction();
        }
    }

    private IEnumerator ShowDialogs()
    {
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        GUIManager.Instance.canOpenPanels = false;

        List<string> dialogTokens = new List<string>();

        // The unlock text takes priority, and a random greeting is used only when there is none.
        if (HasToPlayUnlockText())
        {
            dialogTokens.AddRange(GetTokens(Localization.Get(I2UnlockGreetingPrefix)));
            MarkUnlockTextAsPlayed();
        }
        else if (!string.IsNullOrEmpty(I2GreetingPrefix))
		{
			// The int Random.Range excludes its upper bound, so id runs from 1 to numOfGreetings.
			// The prefix's last character is replaced by id, so with "X_0" and 3 greetings the key
			// is "X_1", "X_2" or "X_3".
			int id = UnityEngine.Random.Range(0, numOfGreetings) + 1;
			dialogTokens.AddRange(GetTokens(Localization.Get(I2GreetingPrefix.Remove(I2GreetingPrefix.Length - 1) + id.ToString())));
		}

		if (dialogTokens.Count > 0)
        {
            for (int i = 0; i < dialogTokens.Count; i++)
            {
                // Checked before each page, so Action2 skips the rest. Because no yield follows
                // the break, the same frame's press is seen again below and also skips the options
                // dialog.
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }

                yield return StartCoroutine(ShowDialog(dialogTokens[i]));
            }

            // Hides the shared dialog once after the pages, whether they were all shown or
            // skipped.
            _dialog.HideDialog(null);
        }

        string optionsDialogText = Localization.Get(I2SelectionKey);

        if (!GUIManager.Instance.input.Action2.WasPressed)
        {
            if (!string.IsNullOrEmpty(optionsDialogText))
            {
                yield return StartCoroutine(ShowOptionsDialog(optionsDialogText));
            }
            else
            {
                // Without a selection text, control goes back to the player and the subclass panel
                // opens straight away.
                AllowPlayerToContinue();
                OpenPanel();
            }
        }

        // After an Action2 skip, movement, move input and panel changes are restored here, since
        // AllowPlayerToContinue was not reached.
        if (GUIManager.Instance.input.Action2.WasPressed)
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
        }

        // Waits while an inventory panel is open, such as one opened by OpenPanel or an option
        // callback, before refreshing the signal and unblocking the stand.
        while (GUIManager.Instance.currentInventory)
        {
            yield return null;
        }

        RefreshHasToSeeSomething();
        // _dialogCoroutine is cleared at once, but the stand stays blocked until the 0.2 second
        // delay ends, so a new conversation cannot start before then.
        DOVirtual.DelayedCall(.2f, stand.UnblockInteraction);
        _dialogCoroutine = null;
    }

    private IEnumerator ShowOptionsDialog(string optionsDialogText)
    {
        var option1 = Localization.Get(I2SelectionFirstOptionKey);
		var option2 = Localization.Get(I2SelectionSecondOptionKey);

        // Claims the shared options dialog so that Update keeps it over this stand.
        _usingOptionsDialog = this;
        _optionsDialog.ShowDialog(optionsDialogText, option1, option2, portrait, portraitMaterial);
        // The callbacks are virtual, so the subclass overrides run when the player picks an
        // option.
        _optionsDialog.Init(OnOption1Selected, OnOption2Selected);
        yield return null;

        // While the text is typing, either button completes it instead of choosing.
        while (_optionsDialog.IsAnimatingText())
        {
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                _optionsDialog.CompleteTextAnimation();
            }

            yield return null;
        }

        // Picking an option is left to the dialog and its Init callbacks. Here only Action2
        // cancels, hiding the dialog and returning control, and the loop ends once the dialog
        // stops waiting.
        while (_optionsDialog.IsWaitingForInput())
        {
            if (GUIManager.Instance.input.Action2.WasPressed)
            {
                _optionsDialog.HideDialog(null);
                AllowPlayerToContinue();
                _usingOptionsDialog = null;
            }

            yield return null;
        }

        _usingOptionsDialog = null;
    }

    /// <summary>
    /// Splits on the literal "(n)" marker and keeps empty entries, so "A(n)(n)B" gives "A", "" and
    /// "B", and text without the marker is one page.
    /// </summary>
    private string[] GetTokens(string v)
    {
        return v.Split(new string[] { "(n)" }, StringSplitOptions.None);
    }

    private IEnumerator ShowDialog(string dialogText)
    {
        _usingDialog = this;

        if (!String.IsNullOrEmpty(citizenName))
        {
			// Puts the speaker's name in a fixed colour on its own line above the text.
			dialogText = string.Format("<color=#422909FF>{0}:</color>\n{1}", citizenName, dialogText);
		}
            
        _dialog.ShowDialog(dialogText, portrait, portraitMaterial, GetDialogParams());
        yield return null;

        while (_dialog.Active)
        {
            // The first press while the text animates completes it, and a later press ends this
            // page. The loop also ends if the dialog deactivates itself.
            if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
            {
                if (_dialog.IsAnimatingText())
                {
                    _dialog.CompleteTextAnimation();
                }
                else
                {
                    break;
                }
            }

            yield return null;
        }

        _usingDialog = null;
    }

    private void Awake()
    {
        if (gameObjectWarningSignal)
        {
            gameObjectWarningSignal.SetActive(false);
        }
    }

    private IEnumerator Start()
    {
        yield return null;
        Init();

        if (!stand)
        {
            Debug.LogFormat("{0} does not have action trigger.", gameObject.name);
        }
        else
        {
            stand.onExecuteAction.AddListener(OnWillInteract);
        }

        TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
        // Called once with the current day time, so subclasses start in the right state without
        // waiting for the next change.
        TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);

        RefreshHasToSeeSomething();

        // The static is assigned before the yield, so instances starting during the load skip this
        // block and rely on the first one to set _dialog.
        if (_dialogResource == null)
        {
            _dialogResource = AsyncResource<CitizenDialog>.Create("Citizen/CitizenDialog");
            yield return StartCoroutine(_dialogResource.Load());

            GameObject dialogGO = Instantiate(_dialogResource.Get().gameObject);
            _dialog = dialogGO.GetComponent<CitizenDialog>();
            // Kept hidden until a ShowDialog call.
            _dialog.HideDialog(null);
        }

        if (_optionsResource == null)
        {
            _optionsResource = AsyncResource<OptionsDialog>.Create("Dialogs/OptionsDialog");
            yield return StartCoroutine(_optionsResource.Load());

            GameObject dialogGO = Instantiate(_optionsResource.Get().gameObject);
            _optionsDialog = dialogGO.GetComponent<OptionsDialog>();
            _optionsDialog.HideDialog(null);
        }
    }

    private void Update()
    {
        // Only the owning instance moves a shared dialog, placing it at the stand position plus
        // its world offset with z forced to 0.
        if (_usingOptionsDialog == this && _optionsDialog)
        {
            var _pos = stand.transform.position + stand._worldOffset;
            _pos.z = 0;
            _optionsDialog.transform.position = _pos;
            _optionsDialog.CheckOrientation();
        }

        if (_usingDialog == this && _dialog)
        {
            var _pos = stand.transform.position + stand._worldOffset;
            _pos.z = 0;
            _dialog.transform.position = _pos;
            _dialog.CheckOrientation();
        }
    }

    private void AllowPlayerToContinue()
    {
        // DOTween's third argument false makes the 0.2 second delay follow the time scale.
        DOVirtual.DelayedCall(.2f, stand.UnblockInteraction, false);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    private void OnDestroy()
    {
        // Matches the subscription made in Start.
        TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
    }

    #region Async

    /// <summary>
    /// Wraps Resources.LoadAsync for one path. Load does nothing once loaded, and Get returns null
    /// before loading, or if the asset is missing or not a T, because of the as cast.
    /// </summary>
    private class AsyncResource<T> where T : UnityEngine.Object
    {
        private string _path;
        private T _object;
        private bool _loaded;

        public static AsyncResource<T> Create(string path)
        {
            AsyncResource<T> o = new AsyncResource<T>();
            o._path = path;
            return o;
        }

        public string Path
        {
            get { return _path; }
        }

        public bool IsLoaded
        {
            get { return _loaded; }
        }

        public T Get()
        {
            return _object;
        }

        public IEnumerator Load()
        {
            if (!_loaded)
            {
                ResourceRequest req = Resources.LoadAsync<T>(_path);
                yield return req;
                _object = req.asset as T;
                _loaded = true;
            }
        }
    }

    #endregion Async
}
