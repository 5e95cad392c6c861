/*
 * Shows a scrolling credits screen. Awake deals the backers text into columns once. ShowCredits
 * blocks other input and calls Enable, which starts a linear scroll tween and the credits music.
 * Each frame Update reads input: any button shows the skip hint, holding Action2 fills a charge
 * bar that ends the credits early, and holding Action1 speeds up the scroll. A finished scroll and
 * a full charge both reach CreditsEnd, which waits, fades the cover in and calls HidePanel to
 * restore music, input, selection and hero movement; the shared isEnding flag stops Update from
 * touching the killed scroll tween.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreditsPanel : Panel
{
    public ScrollRect scroll;

    public Text creditsText;

    public CanvasGroup skipGroup;

    public CanvasGroup fade;

    public Image chargeSkip;

    public bool keyPressed;

    public bool inGame;

    public static GameObject _selectedGameObjectBefore;

    public float speed = 4f;

    public int maxNameChars = 2000;
    public List<Text> backerColumns;

    private Tweener scrollMove;

    public float timeToPress = 1f;

    public float timePressed;

    private bool isEnding;

    private float whenAnyButtonWasPressed;

    /// <summary>
    /// Fades the cover group in and out again, then deals the backer names round-robin into three
    /// lists, one name per line; lines of one character or less are skipped and longer names are
    /// cut to maxNameChars plus an ellipsis.
    /// </summary>
    private void Awake()
    {
        this.fade.DOFade(1f, 0.1f);
        this.fade.DOFade(0f, 0.6f).SetDelay(0.1f);
        string text = BackersDatabase.backers;
        int num = 0;

        int num3 = 3;

        List<string> list = new List<string>();
        for (num = 0; num < num3; num++)
        {
            list.Add(string.Empty);
        }
        int index = 0;
        string str = string.Empty;

        // The last character is handled in the same branch as a newline, so a final name without a
        // trailing newline is still added.
        for (num = 0; num < text.Length; num++)
        {
            if (text[num] == '\n' || num == text.Length - 1)
            {
                if (text[num] != '\n')
                {
                    str = str + text[num];
                }
                if (str.Length > 1)
                {
                    if (str.Length > this.maxNameChars)
                    {
                        str = str.Substring(0, this.maxNameChars) + "...";
                    }
                    list[index] = list[index] + str + "\n";
                    index = (index + 1) % num3;
                }
                str = string.Empty;
            }
            else
            {
                str = str + text[num];
            }
        }
        // num5 counts every newline in the raw backers text, skipped short lines included, and
        // num6 is how many lines each column takes; for example 60 newlines and 6 columns give 10
        // lines per column.
        int num5 = BackersDatabase.backers.Length - BackersDatabase.backers.Replace("\n", string.Empty).Length;
        int num6 = num5 / this.backerColumns.Count;
        index = 0;
        for (int i = 0; i < this.backerColumns.Count; i++)
        {
            int num8 = IndexOfN(list[index], "\n", num6);
            // Every column except the last three takes the first num6 lines of its list and leaves
            // the rest for the column three places later; the last three take whatever their list
            // still holds, so with 6 columns and 20 names per list, columns 0 to 2 get 10 names
            // each and columns 3 to 5 the other 10.
            string newValue = (i + num3) >= this.backerColumns.Count ? list[index] : list[index].Substring(0, num8);
            list[index] = (i + num3) >= this.backerColumns.Count ? string.Empty : list[index].Substring(num8 + 1, (list[index].Length - num8) - 1);
            index = (index + 1) % num3;
            this.backerColumns[i].text = newValue;
        }
    }

    /// <summary>
    /// Finds the panel in the scene, blocks input on the open panel and pop-up, enables the credits
    /// and stops the hero if one exists; HideCredits undoes the same steps.
    /// </summary>
    public static void ShowCredits(bool _inGame)
    {
        CreditsPanel panel = FindObjectOfType<CreditsPanel>();
        panel.inGame = _inGame;
        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = true;
        }
        if (GUIManager.Instance.currentPopUp)
        {
            GUIManager.Instance.currentPopUp.blockInput = true;
        }
        panel.Enable();
        if (HeroMerchant.Instance != null)
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        }
    }
    /// <summary>
    /// Returns the position of the n-th occurrence of toFind, or -1 when there are fewer; the
    /// search starts at index 1, so a match at position 0 is never counted, and n of zero or less
    /// returns 0.
    /// </summary>
    private static int IndexOfN(string theString, string toFind, int n)
    {
        int num = 0, index = 0;
        while (num < n)
        {
            index = theString.IndexOf(toFind, index + 1);
            if (index == -1)
            {
                return -1;
            }
            num++;
        }
        return index;
    }

    public static void HideCredits()
    {
        FindObjectOfType<CreditsPanel>().Disable();
        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = false;
        }
        if (GUIManager.Instance.currentPopUp)
        {
            GUIManager.Instance.currentPopUp.blockInput = false;
        }
        if (HeroMerchant.Instance != null)
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        }
    }

    public override void Enable()
    {
        this.isEnding = false;
        base.Enable();
        // The selection is cleared here and the stored object is selected again in HidePanel, so
        // focus returns to what had it before the credits opened.
        _selectedGameObjectBefore = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        this.keyPressed = false;
        this.skipGroup.alpha = 0f;
        this.chargeSkip.fillAmount = 0f;
        // Vector2.up puts the view at the top, so endValue is 0, the bottom; the duration is
        // content height over speed, so a list 4000 units tall at speed 4 scrolls for 1000
        // seconds.
        this.scroll.normalizedPosition = Vector2.up;
        float endValue = 1f - this.scroll.normalizedPosition.y;
        float num3 = this.scroll.content.sizeDelta.y / this.speed;
        this.scrollMove = this.scroll.DOVerticalNormalizedPos(endValue, num3, false).SetEase(Ease.Linear).OnComplete(new TweenCallback(this.CreditsEnd));

        PlaylistManager.Instance.StopAllMusic(true);
        PlaylistManager.Instance.StartCreditsPlaylist();
        // Enabling the component lets Update run; Disable turns it off again.
        base.enabled = true;
    }

    /// <summary>
    /// Stops the scroll, switches back to the town playlist only when the town scene is loaded,
    /// unblocks input, restores the stored selection and, when the credits were opened in game,
    /// gives movement back to the hero.
    /// </summary>
    private void HidePanel()
    {
        this.fade.DOFade(0f, 0.6f).SetDelay(0.1f);
        this.scroll.DOKill(false);
        PlaylistManager.Instance.StopAllMusic(true);
        if (GameManager.Instance.IsTownSceneLoaded())
        {
            PlaylistManager.Instance.StartTownPlaylist();
        }
        if (GUIManager.Instance.currentPopUp)
        {
            GUIManager.Instance.currentPopUp.blockInput = false;
        }
        GameManager.Instance.ClosedCreditsPopup();
        Disable();
        if (GUIManager.Instance.CurrentPanel)
        {
            GUIManager.Instance.CurrentPanel.blockInput = false;
        }
        if (_selectedGameObjectBefore)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(_selectedGameObjectBefore);
            _selectedGameObjectBefore = null;
        }
        if (this.inGame)
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            GUIManager.Instance.AllowPanelChange();
        }
    }

    public override void Disable()
    {
        this.fade.DOFade(0f, 0.6f).SetDelay(0.1f);
        this.scroll.DOKill(false);
        base.Disable();
        base.enabled = false;
    }

    public override bool OnAnyKeyPressed()
    {
        this.skipGroup.DOFade(1f, 0.2f);
        return base.OnAnyKeyPressed();
    }

    private void Update()
    {
        if (!isEnding)
        {
            if (GUIManager.Instance.input.ActiveDevice.AnyButtonWasPressed)
            {
                this.skipGroup.DOFade(1f, 0.2f);
                this.whenAnyButtonWasPressed = Time.time;
            }
            if (GUIManager.Instance.input.Action2.WasPressed && !GUIManager.Instance.input.Action2.WasRepeated)
            {
                this.timePressed = 0f;
                this.skipGroup.DOFade(1f, 0.2f);
            }
            if (GUIManager.Instance.input.Action2.WasReleased)
            {
                this.chargeSkip.fillAmount = 0f;
            }
            // The charge uses unscaled time, so Time.timeScale does not affect it; with
            // timeToPress 1, holding for 0.5 s fills half the bar, and the -1 reset together with
            // isEnding keeps the skip from firing twice.
            if (GUIManager.Instance.input.Action2.IsPressed)
            {
                this.timePressed += Time.unscaledDeltaTime;
                this.chargeSkip.fillAmount = this.timePressed / this.timeToPress;
                if (this.timePressed >= this.timeToPress)
                {
                    this.timePressed = -1f;
                    this.CreditsEnd();
                }
            }
            // Holding Action1 plays the scroll tween 20 times faster without changing where it
            // ends.
            if (GUIManager.Instance.input.Action1.IsPressed)
            {
                this.scrollMove.timeScale = 20f;
            }
            else
            {
                this.scrollMove.timeScale = 1f;
            }
        }
        // Runs even after the credits end: the skip hint fades out once no button is held and two
        // seconds have passed since the last press.
        if (!GUIManager.Instance.input.ActiveDevice.AnyButton && Time.time > (this.whenAnyButtonWasPressed + 2f))
        {
            this.skipGroup.DOFade(0f, 0.2f);
        }
    }

    /// <summary>
    /// Reached from the scroll tween's completion or from a full skip charge; after 5 s it fades
    /// the cover group to opaque over 1.5 s, and 3 s after that step begins it calls HidePanel,
    /// with both delays ignoring Time.timeScale.
    /// </summary>
    private void CreditsEnd()
    {
        this.scrollMove.Kill(false);
        this.isEnding = true;
        DOVirtual.DelayedCall(5f, delegate
        {
            this.fade.DOFade(0f, 0.1f);
            this.fade.DOFade(1f, 1.5f).SetDelay(0.1f);
            DOVirtual.DelayedCall(3f, delegate
            {
                this.HidePanel();
            }, true);
        }, true);
    }
}
