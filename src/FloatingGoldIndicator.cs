/*
 * Moves a gold amount label to a set local position over one second while fading its text out.
 * SetDestinyPosition has to be called before StartTween, otherwise the label moves to the zero
 * vector.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class FloatingGoldIndicator : MonoBehaviour
{
    Vector3 endPosition;
    Text damageText;
    [HideInInspector]
    /// <summary>
    /// Quantity Indicator MUST BE FLY after instanciated, so, tween will occure, when it stops, it is destroyed
    /// </summary>
    public Tweener floatingMove;

    // Use this for initialization
    void Start()
    {
        damageText = this.gameObject.GetComponent<Text>();
    }

    public Tweener StartTween()
    {
        Vector3 currentPosition = this.gameObject.GetComponent<RectTransform>().localPosition;

        // Uses scaled time and the same one-second length as the text fade, so both finish
        // together.
        floatingMove = gameObject.transform.DOLocalMove(endPosition, 1.0f).SetUpdate(false);
        floatingMove.OnComplete(DestroyNow);
        damageText.CrossFadeAlpha(0.0f, 1.0f, false);
        return floatingMove;
    }

    public void SetText(string damage)
    {
        // The Text is looked up on demand because Start has not run yet when the manager sets text
        // right after Instantiate; StartTween relies on one of these setters having filled it.
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.text = damage;
    }

    public void SetDestinyPosition(Vector3 destinyPos)
    {
        endPosition = destinyPos;
    }

    public void SetTextColor(Color color)
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.color = color;
    }


    public void DestroyAfterTime(float time = 0)
    {
        Destroy(this.gameObject, time);
    }

    public void DestroyNow()
    {
        Destroy(this.gameObject);
    }
}
