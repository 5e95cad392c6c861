/*
 * Asset that holds the fonts, sprites and colors inventory slot widgets use for outlines, blocked
 * and affect markers, selection, notebook, decorative, result, showcase and equipment-base
 * visuals. It has no logic. It only groups values under inspector headers, so widgets can share
 * one configured instance instead of each holding its own references.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Adds an entry under Create &gt; Scriptables &gt; Inventory Slot GUI Data in the editor, so
/// instances can be made as assets.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/Inventory Slot GUI Data")]
public class InventorySlotGUIData : ScriptableObject
{
    [Header("Font")]
    public Font fontBig;
    public Font fontSmall;
    [Header("Outline normal")]
	public Sprite spriteOutline;
	public Sprite spriteOutlineEffect;
    public Sprite spriteOutlineWishlisted;
    [Header("Chest Outline")]
    public Sprite spriteChestOutline;
    public Sprite spriteChestOutlineEffect;
    [Space()]
    public Color colorWoodenOutline;
    public Color colorWoodenShopOutline;
    public Color colorIronOutline;
    public Color colorGoldOutline;
    public Color colorPurpleOutline;
    public Color colorBlueOutline;
    public Color colorPirateOutline;
    public Color colorPedestalOutline;
    public Color colorSalesBoxOutline;
    [Header("Outline Affected")]
    public Sprite spriteOutlineAffected;
    public Sprite spriteOutlineAffectedEffect;
    public Color colorEffect;
    [Header("Blocked")]
    public Sprite spriteBlocked;
    [Header("Affect")]
    public Sprite spriteAffectDiagonal;
    public Sprite spriteAffectRight;
    public Sprite spriteAffectUp;
    [Header("Utils")]
    public Sprite spriteEmpty;
    public Sprite spriteExcalamation;
    public Sprite spriteIngredientOfWishlist;
    [Header("Selected")]
    public Sprite spriteSelected;
    public Sprite spriteSelectedOff;

    [Header("Notebook")]
    public Sprite spriteNotebookSlot;
    public Sprite spriteUpArrow;
    public Sprite spriteDownArrow;
    /// <summary>
    /// The two notebook text colors are Color32, with byte channels from 0 to 255, while the other
    /// colors here are float Color.
    /// </summary>
    public Color32 colorTextItemName;
    public Color32 colorTextSlotNumber;

    [Header("Decorative")]
    public Sprite spriteDecorativeBase;
    public Color colorTextDecorativeEquipped;

    [Header("Result Sprites")]
    public Sprite spriteLostItem;
    public Sprite spriteLostBagItem;


    [Header("Showcase Sprites")]
    public Sprite spriteShowcaseOutline;

    /// <summary>
    /// Placeholder sprites for each equipment slot type, for slots with nothing equipped.
    /// </summary>
    [Header("Equipment Base Sprites")]
    public Sprite imageHeadEquipmentBase;
    public Sprite imageHeadBodyEquipmentBase;
    public Sprite imageHeadBootsEquipmentBase;
    public Sprite imageWeaponEquipmentBase;
    public Sprite imagePotionEquipmentBase;
}
