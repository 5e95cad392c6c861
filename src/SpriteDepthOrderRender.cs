/*
 * Sets a SpriteRenderer's sorting order in one of three ways: from its world y so that lower
 * objects draw in front, as a fixed forced value, or following another instance. A follower takes
 * its parent's order plus 1 plus overOffset and re-broadcasts it, so a chain of followers updates
 * in one pass. Start must run first, because it fetches the renderer.
 */
using System;
using UnityEngine;

public class SpriteDepthOrderRender : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance, so changing it shifts every computed order.
    /// </summary>
    public static int baseOrderValue = 15000;

    [HideInInspector]
    public int sortingOrder;
    public int offset;
    public bool isStaticUpdate;
    private SpriteRenderer sprite;

    public SpriteDepthOrderRender over;
    public int overOffset;
    public bool forceOrderValue = false;
    public int forcedOrderValue = 5000;
    public int SortingOrder
    {
        get { return sprite.sortingOrder; }
    }
    public event Action<int> OnDepthChanged;

    public void Start()
    {
        sprite = gameObject.GetComponent<SpriteRenderer>();

        if (over != null)
        {
            SetOver(over);
        }
        else if (!forceOrderValue)
        {

            // Example: y 2.35 with offset 0 gives (int)23.5 = 23, so the order is 15000 - 23 =
            // 14977. The cast truncates toward zero.
            sortingOrder = baseOrderValue + (int)((transform.position.y + offset) * 10) * (-1);
            sprite.sortingOrder = sortingOrder;

        }
        else
        {
            sprite.sortingOrder = forcedOrderValue;
        }

    }

    /// <summary>
    /// Unsubscribes from the previous parent before subscribing to the new one, so repeated calls
    /// with the same parent add the handler only once.
    /// </summary>
    [ContextMenu("SetOver")]
    public void SetOver(SpriteDepthOrderRender other)
    {
        if (over != null)
        {
            over.OnDepthChanged -= OnFatherDepthChanged;
        }

        over = other;

        if (over != null)
        {
            over.OnDepthChanged += OnFatherDepthChanged;
        }

    }


    void OnFatherDepthChanged(int obj)
    {
        // Ignores events that arrive before Start has fetched the renderer.
        if (sprite != null)
        {
            sprite.sortingOrder = obj + 1 + overOffset;
            if (OnDepthChanged != null)
            {
                OnDepthChanged(sprite.sortingOrder);
            }
        }
    }

    public void Update()
    {
        // Because of ReferenceEquals, a destroyed parent that is still assigned keeps this
        // instance in follower mode, and Update does nothing.
        if (ReferenceEquals(over, null))
        {
            if (!forceOrderValue)
            {

                if (!gameObject.isStatic || isStaticUpdate)
                {
                    sortingOrder = baseOrderValue + (int)((transform.position.y + offset) * 10) * (-1);
                    sprite.sortingOrder = sortingOrder;
                }
            }
            else
            {
                sprite.sortingOrder = forcedOrderValue;
            }

            // If subsciber notify change
            if (OnDepthChanged != null)
            {
                // Fires every frame, even when the order has not changed.
                OnDepthChanged(sprite.sortingOrder);
            }
        }
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.DrawCube(transform.position + Vector3.up * offset, Vector3.one);
    }
}
