using EvsaLin.Languages.I2;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used to generate shop menu data on both sides of the menu
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/GUI/TownboardShopData")]
public class TownBoardShopData : ScriptableObject
{
    public Sprite spritePreview;
    [Space]
    public int chestCount;
    public int showcaseCount;
    [Space]
    [TermsPopup("")] public string titleLocKey;
    [TermsPopup("")] public string descriptionLocKey;
    [TermsPopup("")] public string cannotUnlockKey;
    [Space]
    public Vector2 scaleMod = Vector2.one;

    /// <summary>
    /// Set UI element data for the description of the shop
    /// </summary>
    public void SetInfo(Image preview, Text title, Text description, Text showcases, Text chests)
    {
        preview.sprite = spritePreview;
        preview.SetNativeSize();

        title.text = Localization.Get(titleLocKey);
        description.text = Localization.Get(descriptionLocKey);
        // Zero or negative counts show an empty field; "N0" adds group separators, e.g. 1200
        // becomes "1,200" in English cultures.
        chests.text = chestCount <= 0 ? string.Empty : chestCount.ToString("N0");
        showcases.text = showcaseCount <= 0 ? string.Empty : showcaseCount.ToString("N0");

        // The scale is set after SetNativeSize, so scaleMod multiplies the sprite's native size.
        preview.transform.localScale = scaleMod;
    }
}
