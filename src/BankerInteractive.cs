/*
 * Runs the banker's talk interaction. When the attached action trigger fires, one coroutine
 * freezes the player and builds a list of dialog pages from the saved banker state and the
 * calendar. It shows those pages in a speech bubble spawned from a resource prefab, then may open
 * the banker panel. Update keeps the bubble placed above the trigger while a dialog plays.
 * Re-entry is prevented by the stored coroutine handle: OnWillInteract starts a dialog only while
 * it is null, and ShowDialogs clears it as its last step.
 */
using UnityEngine;
using System.Collections;
using EvsaLin;
using System.Collections.Generic;
using I2.Loc;
using DG.Tweening;
using Localization = EvsaLin.Languages.I2.Localization;

public class BankerInteractive : MonoBehaviour, IActionable
{
	[Header("I2")]
    [TermsPopup]
    public string I2KeyUnlock;
    [TermsPopup, Space()]
    public string I2KeyCannotInvest;
    [TermsPopup]
    public string I2KeyAlreadyInvested;
    [TermsPopup]
    public string I2KeyAlreadyGathered;

    [Header("Citizen")]
	public string citizenName;
	public Sprite portrait;
	
    private float _lapse;

    private ActionTrigger _actionTrigger;
	private CitizenDialog _dialog;
	private GameObject _dialogGO;
	private Coroutine _dialogCoroutine;

	private Vector3 _dialogOffset = new Vector3(7.5f, 15, 0);
	private bool _isTalking;

	void Start()
	{
		_actionTrigger = GetComponent<ActionTrigger>();

		// The bubble is created once per banker from a Resources path and starts inactive; every
		// dialog reuses this one instance.
		GameObject dialogPrefab = (GameObject)Resources.Load("Citizen/CitizenDialog");
		_dialogGO = Object.Instantiate(dialogPrefab);
		_dialog = _dialogGO.GetComponent<CitizenDialog>();
		_dialogGO.SetActive(false);

		// Interaction only works once Start has run, because the listener is attached here.
		_actionTrigger.onExecuteAction.AddListener(OnWillInteract);
	}

	public void Update()
	{
		if (_isTalking && _dialogGO)
		{
			// Bubble position is the object's position plus the trigger's world offset, with z
			// forced to 0 so it stays on the 2D plane.
			Vector3 dest = transform.position + _actionTrigger._worldOffset;
			dest.z = 0;
			_dialog.transform.position = dest;
			_dialog.CheckOrientation();

			// Reapplies the same position 0.1 s later, so any other change to the bubble's
			// position in that window is overwritten; one such call is scheduled every frame while
			// talking.
			DOVirtual.DelayedCall(0.1f, () => { _dialog.transform.position = dest; });
		}
	}

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new System.NotImplementedException();
    }

    public static void PlayContinueDialogSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_press_button");
    }

	void OnWillInteract()
    {
        // A non-null handle means a dialog is already running, so repeated presses are ignored
        // until ShowDialogs clears it.
        if (_dialogCoroutine == null)
        {
            _dialogCoroutine = StartCoroutine(ShowDialogs());

            _actionTrigger.BlockInteraction();
        }
    }

    protected bool HasToPlayUnlockText()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        // Stays true until MarkUnlockTextAsPlayed sets the saved flag, so the unlock text plays
        // once per save slot.
        return !gameSlot.townboardSaveInfo.bankerPlayedUnlockedText;
    }

    protected void MarkUnlockTextAsPlayed()
    {
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        gameSlot.townboardSaveInfo.bankerPlayedUnlockedText = true;
    }

	IEnumerator ShowDialogs()
    {
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        GUIManager.Instance.canOpenPanels = false;
    
        List<string> dialogTokens = new List<string>();
        if (HasToPlayUnlockText())
        {
            // Each "(n)"-separated piece of the localized text becomes its own bubble page.
            dialogTokens.AddRange(GetTokens(Localization.Get(I2KeyUnlock)));
            // The flag is set when the text is queued, before it is shown, so skipping the pages
            // still counts it as played.
            MarkUnlockTextAsPlayed();
        }

        GameSlot slot = GameManager.Instance.currentGameSlot;
        BankerSaveInfo bankerInfo = slot.bankerSaveInfo;

        // An investment is valid when a day was accepted (-1 means none) and fewer than
        // DaysPerWeek days have passed since. Example: accepted on day 10 in a 7-day week, it is
        // valid through day 16; on day 17 the difference is 7, which is not below 7.
        bool isInvestmentValid = bankerInfo.dayAccepted != -1 && (MoonlighterCalendar.TotalDays - bankerInfo.dayAccepted < MoonlighterCalendar.DaysPerWeek);
        bool hasInvested = (bankerInfo.moneyInvested > 0) && isInvestmentValid;
        bool isSunday = MoonlighterCalendar.IsSunday;
        bool isGathered = bankerInfo.gathered;

        bool openPanel = false;
        bool hasToInvest = false;
    
        // Sunday with no active investment opens the panel with hasToInvest true. An active
        // investment accepted on an earlier day opens it with hasToInvest false. Every other case
        // locks the player and only plays a message.
        if (isSunday && !hasInvested)
        {
            openPanel = true;
            hasToInvest = true;
        }
        else if (hasInvested && bankerInfo.dayAccepted != MoonlighterCalendar.TotalDays)
        {
            openPanel = true;
            hasToInvest = false;
        }
        else
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

            // Reaching this with an active investment on Sunday implies it was accepted today,
            // because any earlier acceptance took the second branch.
            if (isSunday && hasInvested)
            {
                dialogTokens.Add(Localization.Get(I2KeyAlreadyInvested));
            }
            else if (isInvestmentValid && isGathered && bankerInfo.dayAccepted != MoonlighterCalendar.TotalDays)
            {
                dialogTokens.Add(Localization.Get(I2KeyAlreadyGathered));
            }
            else
            {
                string cannotInvestText = Localization.Get(I2KeyCannotInvest);
                string[] tokens = cannotInvestText.Split(new string[] { "(n)" }, System.StringSplitOptions.None);
                for (int i = 0; i < tokens.Length; i++)
                {
                    dialogTokens.Add(tokens[i]);
                }
            }
        }

        if (dialogTokens.Count > 0)
        {
            for (int i = 0; i < dialogTokens.Count; i++)
            {
                // Action2 at the start of a page ends the whole sequence, and the remaining pages
                // are skipped.
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }

                string display = dialogTokens[i];
                yield return StartCoroutine(
                    ShowDialog(display,
                    new KeyValuePair<string, string>("DAYS", (MoonlighterCalendar.DaysPerWeek - MoonlighterCalendar.DayOfTheWeek-1).ToString()))
                );
            }

            // The bubble is hidden once, after the last page, so consecutive pages keep the same
            // visible bubble.
            _dialog.HideDialog(null);
        }

        if (openPanel)
        {
            // Panels were disabled when the coroutine began, so they must be re-enabled before the
            // banker panel can open.
            GUIManager.Instance.canOpenPanels = true;
            GUIManager.Instance.GoToBankerPanel(hasToInvest);
            // Polls every frame until no inventory panel is open, which keeps the player locked
            // and the trigger blocked while the panel is up.
            while (GUIManager.Instance.currentInventory)
            {
                yield return null;
            }
        }

        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction);

        // Restores movement, move input and panel changes, including after the message-only path
        // locked them.
        AllowPlayerToContinue();
		// Clearing the handle last is what lets the next OnWillInteract start a new dialog.
		_dialogCoroutine = null;
	}

	private string[] GetTokens(string v)
	{
		// Splits on the literal "(n)" marker and keeps empty pieces, so text without the marker
		// gives a single page.
		return v.Split(new string[] {"(n)"}, System.StringSplitOptions.None);
    }

    IEnumerator ShowDialog(string dialogText, params KeyValuePair<string, string>[] textParams)
	{
		_isTalking = true;

		// The citizen's name is prefixed in a rich-text color tag on its own line; with no name,
		// the text is shown as is.
		if (!string.IsNullOrEmpty(citizenName))
			dialogText = string.Format("<color=#422909FF>{0}:</color>\n{1}", citizenName, dialogText);

        _dialog.ShowDialog(dialogText, portrait, null, textParams);
        // Waits one frame before polling input, so a press in the frame the page opened is not
        // counted against it.
        yield return null;

        while (_dialog.Active)
        {
            // The first press finishes the typing animation; a press after that closes the page.
            // The loop also ends on its own when the dialog becomes inactive.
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
    }

    void AllowPlayerToContinue()
    {
        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction, false);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        GUIManager.Instance.AllowPanelChange();
    }

	/// <summary>
	/// Hides the bubble and, in the hide callback, deactivates it, restores player control and
	/// re-activates the trigger. Half a second later it unblocks the trigger and sets
	/// Citizen.canTalk.
	/// </summary>
	void HideDialog()
	{
		_dialog.HideDialog(() =>
			{
				_dialogGO.SetActive(false);
				HeroMerchant.Instance.heroMerchantController.AllowMovement();
				HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

				GUIManager.Instance.AllowPanelChange();
				_actionTrigger.ActivateWithCollider();
			}
		);

		DOVirtual.DelayedCall(0.5f, () =>
			{
				_actionTrigger.UnblockInteraction();
				Citizen.canTalk = true;
			}
		);
	}
}
