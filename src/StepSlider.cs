/*
 * A selectable slider drawn as stepCount Image bars under stepParent, where the value counts how
 * many bars from the left are "on", meaning raised to stepOnHeight. Awake builds the bars, reusing
 * existing children that carry an Image. SetStep animates only the bars between the old and new
 * value, and Init snaps every bar with zero duration. OnMove's left and right input changes the
 * value by one. After a change, the bars are recoloured from the gradient when animateColor is set
 * and the labels are refreshed; SetStep and the move handlers also raise OnStepChange, but Init
 * does not.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StepSlider : Selectable {
    [Header("Step Slider")]
    public Sprite stepSprite;
    public Gradient stepSpriteColor;
    [Space]
    public float stepSpacing;
    public int stepCount;
    public RectTransform stepParent;
    public Text textPercentage;
    public Text textUnits;
    [Space]
    public Vector4 offset = new Vector4();
    [Header("Animation")]
    public float stepWidth;
    public float stepOffHeight;
    public float stepOnHeight;
    public AnimationCurve activationCurve;
    public float stepAnimationDuration;
    [Space]
    public bool animateColor;

    public bool allowNoValue;

    /// <summary>
    /// One Image per step, with index i the i-th bar from the left. It is serialized, so it is
    /// saved with the object.
    /// </summary>
    [Header("Private")] [SerializeField] private List<Image> m_StepImages;
    private Vector2 m_BackgroundSize;
    /// <summary>
    /// Count of lit bars: indices 0 to m_CurrentStep-1 are on.
    /// </summary>
    private int m_CurrentStep;

    public event Action<int> OnStepChange;

    public int Step {
        get { return m_CurrentStep; }
        set { SetStep(value); }
    }

    protected override void Awake() {
        InitializeSteps();
    }

    public void SetStep(int step) {
        Debug.Log("Current stop in stepSlider: " + step + " of a total of: " + m_StepImages.Count);
        if (m_StepImages == null || m_StepImages.Count == 0)
            return;

        // The upper bound is the image count because the value counts lit bars; with 10 images, a
        // request of 12 lights all 10.
        step = Mathf.Clamp(step, 0, m_StepImages.Count);

        // Going from 3 to 6 turns on indices 3, 4 and 5; going from 6 to 3 turns those same
        // indices off.
        if (m_CurrentStep > step)
            for (var i = step; i < m_CurrentStep; i++)
                InternalTurnOff(i, stepAnimationDuration);
        else if (m_CurrentStep < step)
            for (var i = m_CurrentStep; i < step; i++)
                InternalTurnOn(i, stepAnimationDuration);

        m_CurrentStep = step;

        UpdateColor();
        UpdateLabels();

        if (OnStepChange != null)
            OnStepChange(m_CurrentStep);
    }

    private void UpdateLabels() {
        // The percentage rounds down to tens: 7 of 12 steps gives 5.83, floored to 5, then 50; the
        // "00" pattern pads 0 to two digits.
        if (textPercentage) textPercentage.text = (Mathf.Floor(m_CurrentStep/(float) stepCount*10)*10).ToString("00.") + "%";
        if (textUnits) textUnits.text = m_CurrentStep.ToString("#.");
    }

    public void Init(int step) {
        // The value is set without clamping or raising OnStepChange, and each bar snaps with zero
        // duration.
        m_CurrentStep = step;
        for (var i = 0; i < stepCount; i++)
            if (i < step)
                InternalTurnOn(i, 0f);
            else
                InternalTurnOff(i, 0f);

        UpdateColor();
        UpdateLabels();
    }

    private void UpdateColor() {
        if (!animateColor)
            return;

        // The colour is sampled at the lit fraction, for example 5 of 10 evaluates the gradient at
        // 0.5. It is then tweened onto every bar, lit or not.
        var color = stepSpriteColor.Evaluate(m_CurrentStep / (float) stepCount);
        m_StepImages.ForEach(x => x.DOColor(color, stepAnimationDuration));
    }

    private void InitializeSteps() {
        m_BackgroundSize = stepParent.rect.size;

        if (m_StepImages == null)
            m_StepImages = new List<Image>();

        m_StepImages.Clear();

        // The child at each sibling index is reused if it has an Image and replaced otherwise.
        // Children beyond stepCount are left untouched.
        for (var i = 0; i < stepCount; i++) {
            if (i >= stepParent.childCount) {
                m_StepImages.Add(CreateStep(i));
            } else {
                var rect = stepParent.GetChild(i) as RectTransform;
                var img = rect.GetComponent<Image>();

                if (!img) {
                    // Detaching first removes the child from stepParent at once, since Destroy is
                    // deferred; the new step's SetSiblingIndex(i) then lands in that slot.
                    rect.SetParent(null, false);
                    Destroy(rect.gameObject);
                    m_StepImages.Add(CreateStep(i));
                } else {
                    img.type = Image.Type.Sliced;
                    img.sprite = stepSprite;
                    img.color = stepSpriteColor.Evaluate(0f);
                    m_StepImages.Add(img);
                    PlaceStepInPosition(rect, i);
                }
            }
        }

        UpdateColor();
        UpdateLabels();
    }

    [ContextMenu("Update Steps")]
    private void UpdateSteps() {
        InitializeSteps();
        for (var i = 0; i < m_StepImages.Count; i++)
            PlaceStepInPosition(m_StepImages[i].rectTransform, i);
    }

    private Image CreateStep(int index) {
        var img = new GameObject("Step-" + index, typeof(Image)).GetComponent<Image>();
        img.type = Image.Type.Sliced;
        img.sprite = stepSprite;
        img.color = stepSpriteColor.Evaluate(0f);
        PlaceStepInPosition(img.rectTransform, index);
        img.rectTransform.SetSiblingIndex(index);
        return img;
    }

    private void PlaceStepInPosition(RectTransform rect, int index) {
        rect.SetParent(stepParent, false);
        rect.anchorMin = Vector2.up*0.5f;
        rect.anchorMax = Vector2.up*0.5f;
        rect.pivot = Vector2.one*0.5f;
        // Bars run rightward from the parent's left-middle anchor. With width 10, spacing 4 and
        // index 2, the centre is at 14*2 + 5 = 33, plus offset.x. New placements start at the off
        // height.
        rect.anchoredPosition = new Vector2((stepWidth + stepSpacing)*index + stepWidth*0.5f + offset.x, 0f);
        rect.sizeDelta = new Vector2(stepWidth, stepOffHeight);
    }

    private void InternalIncrementStep() {
        // The bar at the old count is lit, then the value increments: from 3, index 3 turns on and
        // the value becomes 4. The value is capped at stepCount.
        int step = Mathf.Min(m_CurrentStep + 1, stepCount);
        if (step != m_CurrentStep) {
            InternalTurnOn(m_CurrentStep, stepAnimationDuration);
            m_CurrentStep = step;
            UpdateColor();
            UpdateLabels();

            if (OnStepChange != null)
                OnStepChange(m_CurrentStep);
        }
    }

    private void InternalDecrementStep() {
        // Input cannot go below 1 unless allowNoValue is set. The value drops first, then the bar
        // at the new value turns off: from 4, index 3 turns off.
        int value = allowNoValue ? 0 : 1;
        int step = Mathf.Max(m_CurrentStep - 1, value);
        if (step != m_CurrentStep) {
            m_CurrentStep = step;
            InternalTurnOff(m_CurrentStep, stepAnimationDuration);
            UpdateColor();
            UpdateLabels();

            if (OnStepChange != null)
                OnStepChange(m_CurrentStep);
        }
    }

    private void InternalTurnOff(int i, float time) {
        m_StepImages[i].rectTransform.DOKill();
        m_StepImages[i].rectTransform.DOSizeDelta(new Vector2(stepWidth, stepOffHeight), time)
            .SetEase(TurnOffEaseFunction);
    }

    /// <summary>
    /// The activation curve is played in reverse: at elapsed t of duration d, the eased value is 1
    /// - curve(1 - t/d).
    /// </summary>
    private float TurnOffEaseFunction(float time, float duration, float overshootOrAmplitude, float period) {
        return 1f - activationCurve.Evaluate(1f - time/duration);
    }

    private void InternalTurnOn(int i, float time) {
        // Killing the running size tween keeps an earlier on or off tween from overriding this
        // one.
        m_StepImages[i].rectTransform.DOKill();
        m_StepImages[i].rectTransform.DOSizeDelta(new Vector2(stepWidth, stepOnHeight), time)
            .SetEase(activationCurve);
    }

    public override void OnMove(AxisEventData eventData) {
        // Unlike the option selector, there is no throttle, so every left or right move changes
        // the value by one.
        if (eventData.moveDir == MoveDirection.Right)
            InternalIncrementStep();
        else if (eventData.moveDir == MoveDirection.Left)
            InternalDecrementStep();
        else
            base.OnMove(eventData);
    }
}
