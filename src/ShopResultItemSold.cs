/*
 * Fills one result row with an item's sprite, a quantity, a gold amount and a name, all formatted
 * with "N0" grouping. The quest overload differs only in the name: generated items show the
 * quest's localized term instead of displayName.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopResultItemSold : MonoBehaviour
{
    public Image imageItem;
    public Text textQuantity;
    public Text textGold;
    public Text textName;

	public void Init(ItemMaster master, int quantity, int gold)
    {
		imageItem.overrideSprite = ItemDatabase.GetSprite(master);

        // A quantity of zero or less hides the quantity text's parent rather than showing 0. The
        // quest reward row passes 0 here.
        if (quantity > 0)
            textQuantity.text = quantity.ToString("N0");
        else
            textQuantity.transform.parent.gameObject.SetActive(false);

        textGold.text = gold.ToString("N0");
        textName.text = master.displayName;
    }

    public void Init(Quest quest, ItemMaster master, int quantity, int gold)
    {
		imageItem.overrideSprite = ItemDatabase.GetSprite(master);

        if (quantity > 0)
            textQuantity.text = quantity.ToString("N0");
        else
            textQuantity.transform.parent.gameObject.SetActive(false);

        textGold.text = gold.ToString("N0");

        if (ItemDatabase.IsGenerated(master))
            textName.text = I2.Loc.ScriptLocalization.Get("QUESTS/" + quest.killQuestTargetKey);
        else
            textName.text = master.displayName;
    }
}
