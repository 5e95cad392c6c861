/*
 * Places a marker on the hero and keeps it glued there each Update until StopPursuing is called.
 * It starts on the lower sorting layer. NormalLayer and LowerLayer switch between the two sorting
 * layers.
 */
using UnityEngine;
using DG.Tweening;
using EvsaLin;

public class GizmoBossPortalAttack : MonoBehaviour
{
    private Animator animator;
    public SpriteRenderer render;
    private bool isPursuing = true;

    string appearSorting = "LowerDefault";
    string appearedSorting = "Default";

    /// <summary>
    /// The layer and position are set before Appear. Appear plays Emerge, then triggers Disappear
    /// 0.5 s later.
    /// </summary>
    void Start()
    {
        render.sortingLayerName = appearSorting;
        transform.position = HeroMerchant.Instance.transform.position;
        animator = GetComponent<Animator>();
        Appear();
    }

    public void StopPursuing()
    {
        isPursuing = false;
    }

    public void NormalLayer()
    {
        render.sortingLayerName = appearedSorting;
    }

    public void LowerLayer()
    {
        render.sortingLayerName = appearSorting;
    }

    void Update()
    {
        if (isPursuing)
        {
            transform.position = HeroMerchant.Instance.transform.position;
        }
    }

    void Appear()
    {
        animator.SetTrigger("Emerge");
        Invoke("Disappear", 0.5f);
    }

    public void Disappear()
    {
        animator.SetTrigger("Disappear");
    }
}
