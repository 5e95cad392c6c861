/*
 * Shows one ingredient icon with an endless hover. Show resets the colors, sets the sprite and
 * starts a looping yoyo tween on the icon's anchored Y. StopAnim and Hide kill that tween, and
 * Hide also clears the sprite and makes the icon and shadow transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CraftAnimationIngredient : MonoBehaviour
{
    static Vector3 itemHoverMov = new Vector3(0,10,0);

    public Image item;
    public Image shadow;

    private void Start()
    {
    }

    public void Show(Sprite itemSprite)
    {
        // Killing the old tween first stops repeated Show calls from stacking several infinite
        // loops on one icon.
        StopAnim();

        item.color = Color.white;
        shadow.color = Color.white;

        item.sprite = itemSprite;

        item.GetRectTransform().anchoredPosition = new Vector2(0, 5);
        float initialY = itemHoverMov.y + item.GetRectTransform().anchoredPosition.y;
        // The icon moves from y 5 to 20 (10 + 5 + 5) over one second and back, forever. The random
        // delay of up to one second keeps several icons from bobbing in step.
        item.GetRectTransform().DOAnchorPosY(initialY + 5, 1).SetLoops(-1, LoopType.Yoyo).SetDelay(Random.Range(0f, 1f));
    }

    public void StopAnim()
    {
        item.transform.DOKill();
    }

    public void Hide()
    {
        item.sprite = null;
        item.color = Color.clear;
        shadow.color = Color.clear;
        item.GetRectTransform().DOKill();
    }
}
