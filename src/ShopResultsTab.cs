using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the sections displaying items in both victory and defeat
/// </summary>
public class ShopResultsTab : MonoBehaviour
{
    /// <summary>
    /// Description of an individual results tab section
    /// </summary>
    [Serializable]
    public class ShopResultTabSection
    {
        /// <summary>
        /// Icon used to signify which segment of all possible items you've selected
        /// </summary>
        public Image tabIcon;

        /// <summary>
        /// Section of the items results that belong to this tab. It is used to make proper future positioning calculations
        /// </summary>
        public RectTransform tabContent;

        /// <summary>
        /// This is where elements are placed in the Hierarchy. It's the top view the user fits, because of this it can be calculated
        /// how many scroll values from top to bottom the user may need
        /// </summary>
        public RectTransform tabInternalContent;

        /// <summary>
        /// Used to enable/disable the current tab visibility
        /// </summary>
        public Canvas tabCanvas;

        /// <summary>
        /// Allows us to add more padding to this tab. This fixes some positioning and sizing issues that can arise when number of values gets
        /// to a point where new rows are added
        /// </summary>
        [Space]
        public float extraSpace;

        public void SetActive(bool enabled)
        {
            // Hiding only the icon and canvas keeps the tab's objects and layout alive, so heights
            // and positions stay valid while hidden.
            tabIcon.enabled = enabled;
            tabCanvas.enabled = enabled;
        }

        public GameObject AddElement(GameObject prefabItemSold)
        {
            // The new element is parented under tabInternalContent, so it counts toward GetHeight
            // on the next rebuild.
            return Instantiate(prefabItemSold, tabInternalContent);
        }

        public float GetHeight()
        {
            // Instantiated children have no layout until the next frame; rebuilding first makes
            // the preferred height include them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(tabInternalContent);

            // extraSpace is added after measuring, e.g. a preferred height of 420 with extraSpace
            // 30 gives 450.
            return LayoutUtility.GetPreferredHeight(tabInternalContent) + extraSpace;
        }

        public void SetPosition(float currentHeight)
        {
            tabContent.anchoredPosition = new Vector2(0, currentHeight);
            // Rebuilds right after the move so the section's children are laid out at the new
            // position in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(tabContent);

        }
    }

    [Space] public ShopResultTabSection[] tabs;
    public float initialHeight;
    public float finalHeight;
    public RectTransform content;
    public ScrollRect scroll;
    public Image imageBase;

    /// <summary>
    /// Used to change the total ScrollRects alpha
    /// </summary>
    public CanvasGroup canvasGroup;

    /// <summary>
    /// Handles the scrolling tween specifcally for this section
    /// </summary>
    protected Tween _scrollTween;

    /// <summary>
    /// On awake it takes the default scroll size for future calculations
    /// </summary>
    protected Vector2 initialContentSize;

    /// <summary>
    /// Keeps track of what objects are being created while on this tab
    /// Makes it easier to destory all on disable
    /// </summary>
    protected List<GameObject> _createdObjects = new List<GameObject>();

    /// <summary>
    /// Is the current tab playing the tween-scroll down
    /// </summary>
    public bool IsScrolling => _scrollTween != null && _scrollTween.IsPlaying();

    private void Awake()
    {
        // Read once on Awake, before any items are added, so it holds the empty size.
        initialContentSize = scroll.GetRectTransform().sizeDelta;
    }

    public virtual void Init()
    {
    }

    public void Enable()
    {
        canvasGroup.alpha = 1;
    }

    public void Disable()
    {
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Destory/reset all the element compomnent of the current Tab
    /// </summary>
    public void DestroyCreatedItems()
    {
        // Removes every instance the tab has recorded, then clears the list so a later call never
        // destroys them again.
        _createdObjects.ForEach((x) => Destroy(x));
        _createdObjects.Clear();
    }

    /// <summary>
    /// Smoothly starts or continue a vertical movement tween, it destroys the previous tween if so it stops
    /// any previous tweens before starting any new ones
    /// </summary>
    public Tween Scroll(float target, float speed)
    {
        // Negative targets are mirrored and the result is clamped, so any input maps to a fraction
        // from 0 to 1.
        target = Mathf.Clamp(Mathf.Abs(target), 0, 1);

        // Killing the running tween first keeps two tweens from driving the same anchor at once.
        if (_scrollTween != null)
            _scrollTween.Kill();

        // Lerps from content height minus up to 240 toward 1; e.g. height 1000 gives a start of
        // 760, and height 200 gives 0, since the subtraction never exceeds the height.
        _scrollTween = _scrollTween = scroll.content.DOAnchorPosY(
            Mathf.Lerp(
                scroll.content.sizeDelta.y - Mathf.Min(300 - 60, scroll.content.sizeDelta.y),
                1,
                target
                ),
            speed)
                        .SetSpeedBased()
                        .SetUpdate(true);

        return _scrollTween;
    }

    public void StopScroll()
    {
        if (_scrollTween != null && _scrollTween.IsPlaying())
            _scrollTween.Kill();
    }

    /// <summary>
    /// Checks if we'll need to scroll any further down to see all elements. This is used to know if we can change tabs on smaller screens
    /// </summary>
    public bool IsAtBottom()
    {
        Vector2 contentDiff = scroll.content.sizeDelta;

        // Content shorter than the 300 view height fits completely, so it always counts as at the
        // bottom.
        if (contentDiff.y < 300)
        {
            return true;
        }

        Vector2 posDiff = scroll.content.anchoredPosition;

        // True once scrolled offset plus the 300 view height passes the content height, e.g.
        // offset 710 with height 1000.
        return Mathf.Abs(posDiff.y) + 300 > scroll.content.sizeDelta.y;
    }
}
