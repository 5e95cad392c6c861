/*
 * Drives a day-time wheel that slides up from below with a fade and a day-and-month label, turns
 * half a circle and slides back down. Show and Hide move the wheel between the hidden position set
 * in Awake and outPosY. StartWheelAnimation turns it with a timed tween that the pause, resume and
 * stop methods reach through _tweenRoatation. PlayWheelBounceAnimation instead turns it with a
 * curve-driven coroutine once Show has finished sliding in.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DayAfternoonPanel : Panel
{
    [Space]
    public AnimationCurve linear;

    public AnimationCurve outElastic;

    [Header("References")]
    public RectTransform transformWheel;
    public RectTransform transformDayTimeWheel;
    public Image imageFade;
    public Text textDayMonth;


    [Header("Animation Values")]
    public float rotationDuration = 1f;
    public float inOutDuration = 1f;
    public float outPosY = -9f;
    public Tween _tweenRoatation;

    public void Awake()
    {
        // Hidden position: the wheel sits half its own height below the anchor, the same target
        // Hide moves back to.
        transformWheel.anchoredPosition = new Vector3(0, -transformWheel.sizeDelta.y * 0.5f, 0);
        imageFade.color = new Color32(255, 255, 255, 0);
    }

    public void SetAngle(int angle)
    {
        transformDayTimeWheel.localRotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// Morning points the wheel at 180 degrees; Afternoon and any other value use 0.
    /// </summary>
    public void SetAngle(DayTime time)
    {
        int angle = 0;
        switch (time)
        {
            case DayTime.Morning:
                angle = 180;
                break;
            case DayTime.Afternoon:
                angle = 0;
                break;
        }
        SetAngle(angle);
    }

    public void PlayWheelBounceAnimation()
    {
        this.Show(delegate
        {
            StartCoroutine(AnimateWheelWithBounce());
        });
    }

    public void StartWheelAnimation(float time)
    {
        this.Show();

        // Relative 180-degree turn that follows Time.timeScale, unlike the slide in Show, and
        // hides the wheel when it completes.
        _tweenRoatation = transformDayTimeWheel.DORotate(new Vector3(0f, 0f, 180f), time, RotateMode.Fast).SetRelative().SetUpdate(false).SetEase(linear).OnComplete(new TweenCallback(Hide));
    }

    public void PauseWheelAnimation()
    {
        if (_tweenRoatation != null)
            _tweenRoatation.Pause();
    }

    public void ResumeWheelAnimation()
    {
        if (_tweenRoatation != null)
            _tweenRoatation.Play();
    }

    public void StopWheelAnimation()
    {
        if (_tweenRoatation != null)
            _tweenRoatation.Kill(false);
        Hide();
    }

    public void Show(TweenCallback callback = null)
    {
        string text = EvsaLin.Languages.I2.Localization.Get("GUI/" + MoonlighterCalendar.ShortMonthNames[MoonlighterCalendar.Month]);
        if (!string.IsNullOrEmpty(text))
            text = text.ToUpper();
        else
            text = "-";

        // Day is shown one higher, so a Day of 0 reads as 1; an empty localization gives a dash
        // for the month.
        textDayMonth.text = string.Format("{0} {1}", MoonlighterCalendar.Day + 1, text);

        imageFade.DOFade(1, inOutDuration).SetUpdate(true);

        // The slide starts after 30% of inOutDuration, and the callback runs 0.5 s after the wheel
        // arrives, ignoring Time.timeScale.
        transformWheel.DOAnchorPosY(outPosY, inOutDuration, true).SetUpdate(true).SetEase(Ease.InOutSine).OnComplete(delegate
        {
            if (callback != null)
                DOVirtual.DelayedCall(0.5f, callback, true);
        }).SetDelay(inOutDuration * 0.3f);
    }

    [ContextMenu("Hide")]
    public void Hide()
    {
        transformWheel.DOAnchorPosY(-transformWheel.sizeDelta.y * 0.5f, inOutDuration, true).SetEase(Ease.InOutSine);
        imageFade.DOFade(0, inOutDuration).SetDelay(inOutDuration);
    }

    private IEnumerator AnimateWheelWithBounce()
    {
        float diff = 180;
        float from = transformDayTimeWheel.localRotation.eulerAngles.z;
        float lapse = 0f;
        // Advances a fixed step per frame rather than by elapsed time; with rotationDuration 1 the
        // step is 0.0128, so the loop runs 79 frames, and the sum of both curves sampled over 0 to
        // rotationDuration scales the 180-degree turn.
        float step = 0.016f / rotationDuration * 0.8f;
        float animatedValue = 0;

        while (lapse < rotationDuration)
        {
            animatedValue = from + (linear.Evaluate(lapse) * diff + outElastic.Evaluate(lapse) * diff);
            SetAngle((int)animatedValue);
            lapse += step;
            yield return null;
        }

        // The end angle is snapped to exactly 180 degrees past the start; eulerAngles.z is below
        // 360, so one subtraction brings any result above 360 back into range, for example 450
        // becomes 90.
        animatedValue = from + diff;
        if (animatedValue > 360)
            animatedValue -= 360;
        SetAngle((int)animatedValue);

        DOVirtual.DelayedCall(0.5f, Hide, true);
    }
}
