/*
 * Drives a HUD shortcut that slides a pendant icon in and out, shows a charge fill on it, pulses
 * an advice wave over it, and animates a mirror icon. Inventory, combat stance and panel events
 * each update a field and call CheckPendantState, which recomputes the pendant's position, fill
 * and advice from that shared state. ActiveMirror and DeactiveMirror go through CheckMirrorState,
 * which calls CheckPendantState in turn. Running DOTween tweens are kept in fields so that each
 * check can end the previous one before starting another. The static event subscriptions made in
 * Start are removed in OnDestroy.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PendantShortcutHUD : MonoBehaviour
{
    public Image        imagePendant;
    public Image        imageMirror;
    public Image        imageMirrorGradient;
    public Image        imagePendantFill;
    public Image        imagePendantWave;
    public SpriteAnimationDataCollection mirrorAnimations;

    /// <summary>
    /// Anchored X targets for the pendant: it is moved to _pendantOutX when shown, and
    /// _isPendantOut becomes true there, and to _pendantInX when put away.
    /// </summary>
    float       _pendantOutX = 1;
    float       _pendantInX = 60;
    bool        _CanShowAdvise;
    bool        _IsMirrorPrepared;
    bool        _IsChargingPendant;
    bool        _isPendantOut;
    /// <summary>
    /// Number of inventory slots holding an item, recounted on every add or remove and compared
    /// with the itemsToShowPendant constant.
    /// </summary>
    int         _items;
    /// <summary>
    /// Last panel reported by GUIManager; while it is set, the pendant is hidden and advice is
    /// blocked.
    /// </summary>
    Panel       _panel;
    bool        _isWillInCombat;

    RectTransform           _transformMirror;
    RectTransform           _transformPendant;
    MirrorSounds            _mirrorSounds;

    Tween       _tweenPendant;
    Tween       _tweenPendantFill;
    Tween       _tweenMirror;
    Tween       _tweenDelayedCheckPendant;

    /// <summary>
    /// Advice pulses since advice last stopped. The first pulse (0) gets a 320 wave and double
    /// vibration, later pulses a 160 wave and normal vibration.
    /// </summary>
    int         timesAdvised;

    public bool         IsAdviceActive          => _CanShowAdvise;
    public bool         IsMirrorPrepared        => _IsMirrorPrepared;
    public bool         IsChargingPendant       => _IsChargingPendant;

    /// <summary>
    /// Tweens of the advice pulse now playing; a new pulse starts only once all of them have
    /// finished.
    /// </summary>
    List<Tween>         _tweensPendantAdvise    = new List<Tween>();

    // MONOBEHAVIOUR METHODS -------------------------------------------------------------------------------------------

    private void Awake()
    {
        _transformMirror    = imageMirror.rectTransform;
        _transformPendant   = imagePendant.rectTransform;
        _transformMirror.anchoredPosition.Set(0, _transformMirror.anchoredPosition.y);
        _transformPendant.anchoredPosition.Set(_pendantOutX, _transformPendant.anchoredPosition.y);

        // A zero duration makes the fade take effect at once, so the gradient starts invisible.
        imageMirrorGradient.DOFade(0, 0);
        imagePendantWave.rectTransform.sizeDelta    = Vector2.zero;
        imagePendantFill.fillAmount                 = 0;

        _mirrorSounds                       = imageMirror.GetComponent<MirrorSounds>();
    }

    void Start()
    {
        // Static events outlive this object, so each subscription here has a matching removal in
        // OnDestroy.
        HeroMerchantInventory.OnItemAddedToInventory        += HeroMerchantInventory_OnItemAddedToInventory;
        HeroMerchantInventory.OnItemRemovedFromInventory    += HeroMerchantInventory_OnItemRemovedFromInventory;
        HeroMerchant.OnCombatStanceChange                   += HeroMerchant_OnCombatStanceChange;
        GUIManager.OnPanelChange                            += GUIManager_OnPanelChange;
    }

    void HeroMerchant_OnCombatStanceChange(bool obj)
    {
        _isWillInCombat = obj;
        CheckPendantState();
    }

    private void OnDestroy()
    {
        HeroMerchantInventory.OnItemAddedToInventory        -= HeroMerchantInventory_OnItemAddedToInventory;
        HeroMerchantInventory.OnItemRemovedFromInventory    -= HeroMerchantInventory_OnItemRemovedFromInventory;
        HeroMerchant.OnCombatStanceChange                   -= HeroMerchant_OnCombatStanceChange;
        GUIManager.OnPanelChange                            -= GUIManager_OnPanelChange;
    }

    private void GUIManager_OnPanelChange(Panel obj)
    {
        _panel  = obj;
        CheckPendantState();
    }
    void HeroMerchantInventory_OnItemRemovedFromInventory(ItemStack arg1, int arg2)
    {
        // Copies the slots and counts those with an item; with 3 of 8 slots filled, _items becomes
        // 3.
        _items  = new List<InventorySlot> (HeroMerchant.Instance.heroMerchantInventory.slots).FindAll(x => x.item != null).Count;
        CheckPendantState();
    }

    void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
    {
        _items  = new List<InventorySlot>(HeroMerchant.Instance.heroMerchantInventory.slots).FindAll(x=>x.item!=null).Count;
        CheckPendantState();
    }


    // CHECK STATES ----------------------------------------------------------------------------------------------------

    void CheckPendantState()
    {
        // Completing the running slide snaps it to its end and runs its OnComplete, so
        // _isPendantOut matches the pendant's real place before the decision below.
        if (_tweenPendant != null)
        {
            _tweenPendant.Kill(true);
            _tweenPendant   = null;
        }

        // Hides the pendant if any blocker holds: a prepared mirror, an open panel, no hero, a
        // pendant the hero cannot use, or the hero out of the dungeon. SetUpdate(true) lets the
        // slide run regardless of time scale, and _isPendantOut flips only when it ends.
        if (_isPendantOut && (IsMirrorPrepared || _panel || !HeroMerchant.Instance || !HeroMerchant.Instance.canUsePendant || !GameManager.Instance.IsWillInDungeon())) 
        {
            _tweenPendant  = _transformPendant.DOAnchorPosX(_pendantInX, 0.5f).SetUpdate(true).OnComplete(()=>
            {
                _tweenPendant   = null;
                _isPendantOut   = false;
            });

            // PENDANT ADVISING
            if (_tweensPendantAdvise.Count > 0)
            {
                // Putting the pendant away completes and drops any advice pulse in progress.
                _tweensPendantAdvise.ForEach(x => x.Kill(true));
            }
            _tweensPendantAdvise.Clear();
        }
        else if(!_isPendantOut && !IsMirrorPrepared && !_panel && HeroMerchant.Instance && HeroMerchant.Instance.canUsePendant && GameManager.Instance.IsWillInDungeon())
        {
            _tweenPendant = _transformPendant.DOAnchorPosX(_pendantOutX, 0.5f).SetUpdate(true).OnComplete(() =>
            {
                _tweenPendant   = null;
                _isPendantOut   = true;
                // Checks again once the pendant is out, so advice can start now and any condition
                // that changed during the slide is applied.
                CheckPendantState();
            });
        }

        // PENDANT CHARGE
        if (_IsChargingPendant)
        {
            // The fill starts only once per charge; further checks while charging leave it
            // running.
            if (_tweenPendantFill == null)
            {
                imagePendantFill.fillAmount     = 0;
                imagePendantFill.DOFade(1, 0.2f);

                if (_IsMirrorPrepared)
                {
                    // Starting a charge dismisses a prepared mirror.
                    DeactiveMirror();
                }
                // Fills from 0 to 1 over quickConsumeUsePendantDelay seconds; on completion the
                // charge ends itself without calling CheckPendantState.
                _tweenPendantFill   = imagePendantFill.DOFillAmount(1, Constants.GetFloat("quickConsumeUsePendantDelay")).OnComplete(() =>
                {
                    _IsChargingPendant              = false;
                    imagePendantFill.fillAmount     = 0;
                    _tweenPendantFill               = null;
                });
            }
        }
        else
        {
            // Completing the fill tween runs its OnComplete, which resets the charge flag and the
            // fill before the fade-out.
            if (_tweenPendantFill != null)
            {
                _tweenPendantFill.Kill(true);
            }
            _tweenPendantFill   = null;

            imagePendantFill.DOFade(0, 0.2f).OnComplete(()=> 
            {
                imagePendantFill.fillAmount         = 0;
            });

            // For example, with itemsToShowPendant at 5 and 6 items held, the pendant out, no
            // panel and advice active, this is true.
            bool    isAdvisePendant = _items >= Constants.GetInt ("itemsToShowPendant") && !_panel && _isPendantOut && _CanShowAdvise;
            if (isAdvisePendant)
            {
                // Finished tweens are dropped, so repeated checks during a pulse do not stack new
                // ones.
                _tweensPendantAdvise.RemoveAll(x => !x.IsPlaying());
                if (_tweensPendantAdvise.Count == 0)
                {
                    imagePendantWave.DOFade(1, 0);
                    imagePendantWave.rectTransform.sizeDelta    = Vector2.zero;

                    if (timesAdvised == 0)
                    {
                        _tweensPendantAdvise.Add(imagePendantWave.rectTransform.DOSizeDelta(new Vector2(320, 320), 1.5f).SetEase(Ease.OutCirc));
                    }
                    else
                    {
                        _tweensPendantAdvise.Add(imagePendantWave.rectTransform.DOSizeDelta(new Vector2(160, 160), 1.5f).SetEase(Ease.OutCirc));
                    }

                    _tweensPendantAdvise.Add(imagePendantWave.DOFade(0, 1).SetEase(Ease.InCubic));
                    // Nudges the pendant 5 units sideways for half a second as part of the pulse.
                    _tweensPendantAdvise.Add(imagePendant.rectTransform.DOPunchAnchorPos(new Vector2(5, 0), 0.5f, 10, 1).SetEase(Ease.InCubic).OnComplete(() =>
                    {
                        imagePendant.rectTransform.anchoredPosition.Set(_pendantOutX, imagePendant.rectTransform.anchoredPosition.y);
                    }));

                    HUDManager.Instance.PlayBagRumble();

                    if (timesAdvised == 0)
                    {
                        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("usePendantVibrationIntensity") * 2, Constants.GetFloat("usePendantVibrationDuration") * 2);
                    }
                    else
                    {
                        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("usePendantVibrationIntensity"), Constants.GetFloat("usePendantVibrationDuration"));
                    }
                    timesAdvised++;
                }

                // Only one delayed re-check is pending at a time; it is killed without running its
                // callback before a new one is scheduled.
                if (_tweenDelayedCheckPendant != null)
                {
                    _tweenDelayedCheckPendant.Kill(false);
                    _tweenDelayedCheckPendant = null;
                }
                // Re-runs the check after pendantShortcutAlarmTime, so pulses repeat for as long
                // as the advice condition holds.
                _tweenDelayedCheckPendant = DOVirtual.DelayedCall(Constants.GetFloat("pendantShortcutAlarmTime"), CheckPendantState, false);
            }
            else
            {
                // When advice stops, the wave is cleared and the count reset, so the next advice
                // starts with the large first pulse.
                imagePendantWave.rectTransform.sizeDelta    = Vector2.zero;
                imagePendantWave.DOFade(0, 0);
                timesAdvised                                = 0;
            }
        }
        
    }

    /// <summary>
    /// Moves the mirror and plays its animation according to _IsMirrorPrepared; any mirror
    /// animation still running is completed first.
    /// </summary>
    void CheckMirrorState()
    {
        if (!_IsMirrorPrepared)
        {
            // The bag info is hidden here only when panels cannot be opened.
            if (!GUIManager.Instance.canOpenPanels)
            {
                HUDManager.Instance.HideBagInfo();
            }


            if (_tweenMirror != null)
            {
                _tweenMirror.Kill(true);
            }
            _tweenMirror = null;

            // The mirror returns to X 0 after a 0.5 s delay, and the pendant check runs after the
            // same delay, ignoring time scale, so the pendant can come back once the mirror is
            // gone.
            _transformMirror.DOAnchorPosX(0, 0.2f).SetDelay(0.5f);
            DOVirtual.DelayedCall(0.5f, CheckPendantState, true);

            // Animation 1 plays on dismissal and animation 0 on preparation; the returned tween is
            // kept so the next change can complete it.
            _tweenMirror   = mirrorAnimations[1].PlayOnImage(imageMirror);
            imageMirrorGradient.DOFade (0, 0.3f);

        }
        else if (_IsMirrorPrepared)
        {
            HUDManager.Instance.ShowBagInfo();

            if (_tweenMirror != null)
            {
                _tweenMirror.Kill(true);
            }
            _tweenMirror = null;

            // Slides the mirror left by its own width, e.g. width 100 gives X -100. The following
            // check then hides the pendant, since the mirror is prepared.
            _transformMirror.DOAnchorPosX(-_transformMirror.sizeDelta.x, 0.2f);
            CheckPendantState();

            _tweenMirror    = mirrorAnimations[0].PlayOnImage(imageMirror);
            imageMirrorGradient.DOFade(1, 0.1f);

        }
    }

    // ACTIVATIONS -----------------------------------------------------------------------------------------------------

    public void ActiveAdvice()
    {
        _CanShowAdvise  = true;
        CheckPendantState();
    }

    public void DeactiveAdvice()
    {
        _CanShowAdvise  = false;
        CheckPendantState();
    }

    public void ActiveMirror()
    {
        _IsMirrorPrepared   = true;
        CheckMirrorState();
    }

    public void DeactiveMirror()
    {
        _IsMirrorPrepared   = false;
        CheckMirrorState();
    }

    /// <summary>
    /// The flag is set before the check so that CheckPendantState starts the fill.
    /// </summary>
    public void StartChargingPendant()
    {
        _IsChargingPendant  = true;
        CheckPendantState();

        StartPendantVibration();
        MasterAudio.PlaySound ("will_pendant_charge");
    }

    public void StopChargingPendant()
    {
        _IsChargingPendant  = false;
        // The charge sound fades out over one second rather than stopping abruptly.
        MasterAudio.FadeOutAllOfSound("will_pendant_charge", 1f);
        CheckPendantState();

        StopPendantVibration();
    }


    // ACTIONS ---------------------------------------------------------------------------------------------------------

    public void ThrowItemIntoMirror(ItemStack stack)
    {
        Sprite      s       = ItemDatabase.GetSprite(stack.master);

        // Creates a temporary image under the mirror's first child, puts it at the bag info's
        // position, flies it to the centre over quickConsumeItemDelay, then fades it and destroys
        // it after the same 0.2 s as the fade.
        Image       i       = imageMirror.transform.GetChild(0).AddChild("ItemToConsume", true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        i.sprite            = s;
        i.SetNativeSize();
        i.rectTransform.pivot   = new Vector2(0.5f, 0.5f);

        i.transform.position    = HUDManager.Instance.BagInfo.transform.position;
        i.transform.localScale  = Vector3.one;

        i.rectTransform.DOAnchorPos(Vector2.zero, Constants.GetFloat("quickConsumeItemDelay")).OnComplete(()=> 
        {
            i.DOFade(0, 0.2f);
            GameObject.Destroy(i.gameObject, 0.2f);
        });
    }
    #region PENDANT VIBRATION

    public void StartPendantVibration()
    {
        // Starts a continuous vibration that lasts until StopPendantVibration.
        HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("usePendantVibrationIntensity"), Constants.GetFloat("usePendantVibrationIntensity"));
    }

    public void StopPendantVibration()
    {
        HeroMerchant.Instance.heroMerchantController.StopVibration();
    }

    #endregion
}
