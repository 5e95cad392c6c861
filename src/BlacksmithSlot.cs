/*
 * Blacksmith slot that holds a recipe, its crafted item object and an item image.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using EvsaLin;
using EvsaLin.Languages;

public class BlacksmithSlot : NPCSlot
{
    public Recipe Recipe;
    public GameObject CraftedItem;
	public Image ItemImage;
}
