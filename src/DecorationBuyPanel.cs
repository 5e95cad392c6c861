/*
 * Fills a shop detail panel for one decorative item. It first clears the panel, then writes the
 * item's name, sprite, owned flag, colour-tagged description and formatted price. It also shows a
 * single shop-stat effect, picked as the first non-zero stat in a fixed priority order. That
 * effect is drawn with its icon, localized term and magnitude, plus an up or down arrow that shows
 * its sign.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DecorationBuyPanel : MonoBehaviour
{
	[Header("References")]
	public Text textName;

	public Image itemImage;

	public Text textOwned;

	public Text textDescription;

	public Text textCost;

	[Space]
	public Image imageSelectedEffect;

	public Text textEffect;

	public Image imageArrowUp;

	public Image imageArrowDown;

	public Localize localizeSelectedEffect;

	[Space]
	public DecorationGUIData delay;

	public DecorationGUIData fasterWalkers;

	public DecorationGUIData generousCustomers;

	public DecorationGUIData longerDays;

	public DecorationGUIData luxury;

	public DecorationGUIData overcapacity;

	public DecorationGUIData patientCustomers;

	public DecorationGUIData repelThieves;

	public RichTextColorTable colorTable;

	/// <summary>
	/// Calls Reset before the null check, so a null master leaves the panel blank instead of
	/// showing the previous item.
	/// </summary>
	public void Detail(DecorativeItemMaster decorativeMaster, int price)
	{
		Reset();
		if (decorativeMaster == null)
		{
			return;
		}
		textName.text = decorativeMaster.displayName;
		itemImage.overrideSprite = ItemDatabase.GetSprite(decorativeMaster);
		// Shows only "1" or "0": the item counts as owned when the slot's discovered list contains
		// its name, and no larger count is shown.
		textOwned.text = ((!GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains(decorativeMaster.name)) ? "0" : "1");
		textDescription.text = colorTable.CheckTable(decorativeMaster.displayDescription);
		// "N0" rounds to a whole number and adds group separators for the current culture, e.g.
		// 12500 becomes "12,500".
		textCost.text = price.ToString("N0");
		// Only one effect is displayed. Stats are tested in the order fasterWalkers,
		// generousCustomers, repelThieves, luxury, longerDays, patientCustomers, overcapacity,
		// delay, and once one is non-zero the null checks skip all later ones.
		DecorationGUIData decorationGUIData = null;
		float num = 0f;
		if ((float)decorativeMaster.shopStats.fasterWalkers != 0f)
		{
			decorationGUIData = fasterWalkers;
			num = decorativeMaster.shopStats.fasterWalkers;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.generousCustomers != 0f)
		{
			decorationGUIData = generousCustomers;
			num = decorativeMaster.shopStats.generousCustomers;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.repelThieves != 0f)
		{
			decorationGUIData = repelThieves;
			num = decorativeMaster.shopStats.repelThieves;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.luxury != 0f)
		{
			decorationGUIData = luxury;
			num = decorativeMaster.shopStats.luxury;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.longerDays != 0f)
		{
			decorationGUIData = longerDays;
			num = decorativeMaster.shopStats.longerDays;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.patientCustomers != 0f)
		{
			decorationGUIData = patientCustomers;
			num = decorativeMaster.shopStats.patientCustomers;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.overcapacity != 0f)
		{
			decorationGUIData = overcapacity;
			num = decorativeMaster.shopStats.overcapacity;
		}
		if (decorationGUIData == null && (float)decorativeMaster.shopStats.delay != 0f)
		{
			decorationGUIData = delay;
			num = decorativeMaster.shopStats.delay;
		}
		imageSelectedEffect.overrideSprite = decorationGUIData.sprite;
		// The sign is dropped here because the arrows show it. Percentage stats are scaled by 100,
		// e.g. -0.15 with isPercentage gives 15 and "15%", while a flat 3 gives "3".
		textEffect.text = Mathf.Abs((float)num * ((!decorationGUIData.isPercentage) ? 1f : 100f)).ToString("N0") + ((!decorationGUIData.isPercentage) ? string.Empty : "%");
		localizeSelectedEffect.SetTerm(decorationGUIData.I2Key);
		((Behaviour)imageArrowDown).enabled = (float)num < 0f;
		((Behaviour)imageArrowUp).enabled = (float)num > 0f;
	}

	/// <summary>
	/// Blanks the texts and sprites that Detail fills, including the Text that the effect's
	/// Localize component targets.
	/// </summary>
	private void Reset()
	{
		textName.text = string.Empty;
		itemImage.overrideSprite = null;
		textOwned.text = string.Empty;
		textDescription.text = string.Empty;
		textCost.text = string.Empty;
		(localizeSelectedEffect.mTarget as Text).text = string.Empty;
		imageSelectedEffect.overrideSprite = null;
	}
}
