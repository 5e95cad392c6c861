/*
 * Slot widget for recipe notebook entries, built on InventorySlotGUI. GetReferences, also runnable
 * from the editor context menu, reuses the outline image as a hidden wishlist marker and adds a
 * notebook background behind the other images. SetItem hides the wishlisted icon and shows the
 * outline when the wishlist manager holds a recipe for the item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using I2.Loc;
using DarkTonic.MasterAudio;

public class RecipeSlotGUI : InventorySlotGUI
{
    [Header("Recipe Slot")]
    public Image imageBackground;

    [ContextMenu("GetReferences - RecipeSlotGUI")]
    public override void GetReferences()
    {
        base.GetReferences();

        imageOutline.sprite = data.spriteOutlineWishlisted;
        imageOutline.SetNativeSize();
        imageOutline.rectTransform.anchoredPosition = new Vector2(0,3);
        imageOutline.enabled = false;

        imageBackground = GetOrAddChild("Background").GetOrAddComponent<Image>();
        // Centered anchors and pivot with a 30×30 size.
        SetRect(imageBackground.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(30, 30));
        imageBackground.sprite = data.spriteNotebookSlot;
        // As the first sibling it is drawn behind every other child image.
        imageBackground.rectTransform.SetAsFirstSibling();
    }

    public override bool SetItem(ItemMaster master, int howMany = 0, bool forInitialize = false)
    {

        if (base.SetItem(master, howMany, forInitialize))
        {
            imageWishlisted.enabled = false;

            // Without a HeroMerchant instance the outline stays as it was; GetReferences leaves it
            // disabled.
            if (HeroMerchant.Instance)
            {
                WishlistManager wM = HeroMerchant.Instance.wishlistManager;
                imageOutline.enabled = wM.ContainsRecipeFor(master);
            }


            return true;
        }

        return false;
    }

}
