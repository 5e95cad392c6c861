/*
 * Slides a notebook tab up or down on Select and Deselect. On selection it also fills the shared
 * header with the tab's localized culture name, ornament sprites and background colour. Both
 * target heights are taken once in Awake, so `offset` must be set before then.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin;
using EvsaLin.Languages;

public class NotebookTabHandler : MonoBehaviour
{
    Tween tween;
    public float offset;
    public float duration;
    public bool snap;
    public bool isEmpty;

    float startPosY;
    float endPosY;

    public NotebookTabInfo tabInfo;

    [HideInInspector]
    public Text labelCultureName;
    [HideInInspector]
    public Image imageOrnament1Left;
    [HideInInspector]
    public Image imageOrnament2Left;
    [HideInInspector]
    public Image imageOrnament1Right;
    [HideInInspector]
    public Image imageOrnament2Right;
    [HideInInspector]
    public Image imageBaseColor;

    void Awake()
    {
        startPosY = transform.localPosition.y;
        // A tab resting at y = 0 with offset 20 rises to 20 on Select and returns to 0 on
        // Deselect.
        endPosY = transform.localPosition.y + offset;
    }

    public void Select()
    {
        transform.DOLocalMoveY(endPosY, duration, snap);

        if(tabInfo)
        {
            labelCultureName.text = EvsaLin.Languages.I2.Localization.Get("GUI/" + tabInfo.cultureName, 10);
            // Ornaments are swapped only when the tab supplies them, so a null keeps the previous
            // tab's sprites.
            if (tabInfo.ornament1 != null)
            {
                imageOrnament1Left.sprite = tabInfo.ornament1;
                imageOrnament1Right.sprite = tabInfo.ornament1;
            }
            if (tabInfo.ornament2 != null)
            {
                imageOrnament2Left.sprite = tabInfo.ornament2;
                imageOrnament2Right.sprite = tabInfo.ornament2;
            }
            imageBaseColor.color = tabInfo.backgroundColor;
        }
    }

    public void Deselect()
    {
        transform.DOLocalMoveY(startPosY, duration, snap);
    }
}
