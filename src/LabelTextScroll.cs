/*
 * Scrolls a Text sideways inside a RectMask2D when the text is wider than this object. LateUpdate
 * reacts only to text changes and first stops any running scroll. If the text overflows, it pins
 * the label's pivot and anchors to the left middle and, after timeToWaitUntilScroll, slides it
 * left by the overflow at speedScroll units per second. Otherwise it restores the layout saved in
 * Awake, and in both cases the label's x position returns to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(RectMask2D))]
public class LabelTextScroll : MonoBehaviour
{
    public float timeToWaitUntilScroll;
    public float speedScroll;            
    public Text labelToScroll;

    private Tween scrollTween;
    private Tween delayedTween;

    private float sizeDiffX;
    private string currentText = "";
    private Vector2 RTWhenScroll = new Vector2(0, 0.5f);
    private RectTransform childRT;
    private Vector2 oldPivot;
    private Vector2 oldAnchorMin;
    private Vector2 oldAnchorMax;

    void Awake()
    {
        childRT = labelToScroll.GetComponent<RectTransform>();
        oldPivot = childRT.pivot;
        oldAnchorMin = childRT.anchorMin;
        oldAnchorMax = childRT.anchorMax;
    }

    void OnDisable()
    {
        KillScroll();
    }

    void LateUpdate()
    {
        if (labelToScroll.text != currentText)
        {
            KillScroll();

            currentText = labelToScroll.text;
            // The overflow in units: a text 250 wide in a rect 200 wide gives 50.
            sizeDiffX = labelToScroll.preferredWidth - gameObject.GetRectTransform().rect.width;
            if (sizeDiffX >= 0)
            {
                childRT.pivot = RTWhenScroll;
                childRT.anchorMin = RTWhenScroll;
                childRT.anchorMax = RTWhenScroll;
                delayedTween = DOVirtual.DelayedCall(timeToWaitUntilScroll, () =>
                {
                    TextScroll();
                });
            }
            else
            {
                childRT.pivot = oldPivot;
                childRT.anchorMin = oldAnchorMin;
                childRT.anchorMax = oldAnchorMax;
            }
            childRT.anchoredPosition = new Vector2(0, childRT.anchoredPosition.y);
        }
    }

    void TextScroll()
    {
        scrollTween = labelToScroll.GetRectTransform().DOAnchorPosX(-sizeDiffX, speedScroll).SetUpdate(true).SetSpeedBased(true).SetRelative(true).SetEase(Ease.Linear);
    }

    void KillScroll()
    {
        if (scrollTween != null)
        {
            // Completing the tween before killing it jumps the label to its end point; in
            // LateUpdate, the x reset that follows puts it back.
            scrollTween.Kill(true);
        }

        if (delayedTween != null)
        {
            delayedTween.Kill();
        }
    }
}
