/*
 * Notebook slot for the wishlist whose reference setup deletes the wishlisted marker image object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;



public class WishlistSlotGUI : NotebookSlotGUI
{
    [ContextMenu("GetReferences - WishlistSlotGUI")]
    public override void GetReferences()
    {
        base.GetReferences();
        DestroyImmediate(imageWishlisted.gameObject);


    }
}
