/*
 * A selectable UI control that steps through a list of strings with left and right input and shows
 * the current one in a label. If the label has a Localize component whose term is not "-", the
 * option becomes its term; otherwise it is written as plain text. Every index change goes through
 * InternalShow, which updates the label and raises OnIndexChange, then OnOptionChange. Awake seeds
 * the options and builds the two arrow tweens that ShowNext and ShowPrevious replay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HorizontalOptionSelector : Selectable {
    [Header("HorizontalOptionSelector")]
    public Text label;
    public RectTransform leftArrow;
    public RectTransform rightArrow;
    public List<string> options;
    public bool cyclic;

    private int m_Index;
    private Tween m_RightArrowAnimation;
    private Tween m_LeftArrowAnimation;
    private readonly List<string> m_Options = new List<string>();

    private float lastTimePressed;

    public event Action<int> OnIndexChange;

    public event Action<string> OnOptionChange;

    public int Index {
        get { return m_Index; }
        set { SetIndex(value); }
    }

    protected override void Awake() {
        // Null and empty entries are dropped first. Inspector options seed m_Options only if
        // SetOptions has not already filled it.
        options.RemoveAll(string.IsNullOrEmpty);
        if (options.Count > 0 && m_Options != null && m_Options.Count == 0)
            SetOptions(options);

        // Each arrow moves 5 units outward over 0.1 s and back (two Yoyo loops) on unscaled time.
        // It is created paused and not auto-killed, so the same tween can be replayed.
        m_RightArrowAnimation = rightArrow.DOAnchorPos(rightArrow.anchoredPosition + Vector2.right * 5f, 0.1f)
            .SetLoops(2, LoopType.Yoyo).SetUpdate(true).Pause().SetAutoKill(false).SetRecyclable(true);
        m_LeftArrowAnimation = leftArrow.DOAnchorPos(leftArrow.anchoredPosition + Vector2.left * 5f, 0.1f)
            .SetLoops(2, LoopType.Yoyo).SetUpdate(true).Pause().SetAutoKill(false).SetRecyclable(true);
    }

    public void SetOptions(IEnumerable<string> options, int selectIndex = 0) {
        m_Options.Clear();
        m_Options.AddRange(options);

        if (m_Options.Count > 0)
            SetIndex(selectIndex);
    }

    /// <summary>
    /// The index is stored even when out of range; InternalShow then shows nothing and raises no
    /// event.
    /// </summary>
    public void SetIndex(int index) {
        m_Index = index;
        InternalShow(index);
    }

    public void SetOption(string option) {
        var i = m_Options.FindIndex(x => x == option);
        if (i != -1)
            SetIndex(i);
    }

    public override void OnMove(AxisEventData eventData) {
        // Any move within 0.35 s of real time after the last accepted one is dropped entirely,
        // vertical moves included. The timestamp also updates when the control is not
        // interactable.
        if (Time.realtimeSinceStartup - lastTimePressed > 0.35f) {
            lastTimePressed = Time.realtimeSinceStartup;
            if (!interactable) {
                base.OnMove(eventData);
                return;
            }

            var move = eventData.moveVector;
            if (move.x > 0) // Right
                ShowNext();
            else if (eventData.moveVector.x < 0) // Left
                ShowPrevious();
            else
                base.OnMove(eventData);
        }
    }

    public void ShowNext() {
        InternalIncrementIndex();
        InternalShow(m_Index);

        if (rightArrow)
            InternalPlayRightArrowAnimation();
    }

    public void ShowPrevious() {
        InternalDecrementIndex();
        InternalShow(m_Index);

        if (leftArrow)
            InternalPlayLeftArrowAnimation();
    }

    /// <summary>
    /// With three options and index 2, cyclic wraps to 0; otherwise it stays at 2. With no options,
    /// the non-cyclic result is -1, which InternalShow ignores.
    /// </summary>
    private void InternalIncrementIndex() {
        m_Index++;
        if (m_Index >= m_Options.Count) {
            if (cyclic)
                m_Index = 0;
            else
                m_Index = m_Options.Count - 1;
        }
    }

    private void InternalDecrementIndex() {
        m_Index--;
        if (m_Index < 0) {
            if (cyclic)
                m_Index = m_Options.Count - 1;
            else
                m_Index = 0;
        }
    }

    private void InternalShow(int index) {
        if (m_Options == null || index < 0 || index >= m_Options.Count)
            return;

        var locScript = label.GetComponent<Localize>();
        // The option string itself is passed to SetTerm as the localization term.
        if (locScript && locScript.Term != "-")
            locScript.SetTerm(m_Options[index], "FONT_BIG");
        else
            label.text = m_Options[index];

        if (OnIndexChange != null)
            OnIndexChange(index);

        if (OnOptionChange != null)
            OnOptionChange(m_Options[index]);
    }

    private void InternalPlayRightArrowAnimation() {
        // Goto(0, true) rewinds and plays the tween, so a repeated press restarts the nudge from
        // its start.
        m_RightArrowAnimation.Goto(0f, true);
    }

    private void InternalPlayLeftArrowAnimation() {
        m_LeftArrowAnimation.Goto(0f, true);
    }
}
