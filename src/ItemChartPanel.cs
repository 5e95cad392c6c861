/*
 * Fills in and toggles an item detail card. Each Init overload writes the sprite, name,
 * description and stat labels, then calls Show, which activates the object and sets the flag that
 * IsShowing returns. The utility-slot overload blanks every stat label with a dash. The ItemMaster
 * overload writes only the equipped stats, taking them from the item's equipment stats when it has
 * any. The two position setters move the card base between two configured local positions.
 */
using UnityEngine;
using UnityEngine.UI;
using EvsaLin.Languages.I2;

public class ItemChartPanel : MonoBehaviour
{
    [Header("Item")]
    public Image imageItem;
    public Text labelItemName;
    public Text labelItemType;
    public Text labelItemDescription;
    public Text textEffectName;
    public Text textEffectDescription;
    public Image imageEffect;

    [Header("Bag Stats")]   
    public Text labelBagLife;
    public Text labelBagAttack;
    public Text labelBagArmor;
    public Text labelBagSpeed;
    public Text labelBagIntelligence;

    [Header("Equipment Stats")]
    public Text labelEquippedLife;
    public Text labelEquippedAttack;
    public Text labelEquippedArmor;
    public Text labelEquippedSpeed;
    public Text labelEquippedIntelligence;

    [Header("Other References")]
    public GameObject itemChartBase;
    public Image imageDarkLayer;

    [Header("Positions")]
    public Vector3 itemChartBagPosition;

    [Header("Positions")]
    public Vector3 itemChartChestPosition;

    [Header("Sprites")]
    public Sprite spriteUtilityMirror;
    public Sprite spriteUtilityEmblem;
    public Sprite spriteUtilityPendant;

    bool active = false;

    /// <summary>
    /// Left uses the chest position and right uses the bag position.
    /// </summary>
    public void SetAtLeftPosition()
    {
        itemChartBase.transform.localPosition = itemChartChestPosition;
    }

    public void SetAtRightPosition()
    {
        itemChartBase.transform.localPosition = itemChartBagPosition;
    }

    public void Init(UtilityInventorySlot utilitySlot)
    {
        // A utility value without a case here leaves the previous sprite in place.
        switch(utilitySlot.utility)
        {
            case UtilityItem.Mirror:
                imageItem.sprite = spriteUtilityMirror;
                break;
            case UtilityItem.Pendant:
                imageItem.sprite = spriteUtilityPendant;
                break;
            case UtilityItem.Emblem:
                imageItem.sprite = spriteUtilityEmblem;
                break;
        }

        // The name is looked up by key, while the description is used as stored.
        labelItemName.text = Localization.Get(utilitySlot.nameKey);
        labelItemType.text = string.Empty;
        labelItemDescription.text = utilitySlot.description;

        textEffectName.text = string.Empty;

        labelBagLife.text = "-";
        labelBagAttack.text = "-";
        labelBagArmor.text = "-"; 
        labelBagSpeed.text = "-";
        labelBagIntelligence.text = "-";

        labelEquippedLife.text = "-";
        labelEquippedAttack.text = "-";
        labelEquippedArmor.text = "-";
        labelEquippedSpeed.text = "-";
        labelEquippedIntelligence.text = "-";
   
        Show();
    }

    /// <summary>
    /// Bag stat labels and the effect texts are not written here, so they keep whatever the last
    /// Init set.
    /// </summary>
    public void Init(ItemMaster master)
    {
        imageItem.sprite = ItemDatabase.GetSprite(master);
        labelItemName.text = master.displayName;
        labelItemType.text = string.Empty;
        labelItemDescription.text = master.displayDescription;

        // The as-cast yields null for items that are not equipment, so those items take the dash
        // branch.
        var stats = (master as EquipmentItemMaster)?.stats;
        if (stats != null)
        {
            SetValueWithFormat(labelEquippedLife, stats.health);
            SetValueWithFormat(labelEquippedAttack, stats.strength);
            SetValueWithFormat(labelEquippedArmor, stats.armor);
            SetValueWithFormat(labelEquippedSpeed, stats.speed);
            SetValueWithFormat(labelEquippedIntelligence, stats.intelligence);
        }
        else
        {
            labelEquippedLife.text = "-";
            labelEquippedAttack.text = "-";
            labelEquippedArmor.text = "-";
            labelEquippedSpeed.text = "-";
            labelEquippedIntelligence.text = "-";
        }
       
        Show();
    }

    /// <summary>
    /// The active flag mirrors SetActive so IsShowing can answer without querying the object.
    /// </summary>
    public void Show()
    {
        active = true;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        active = false;
        gameObject.SetActive(false);
    }
    
    public bool IsShowing()
    {
        return active;
    }

    /// <summary>
    /// Rounds to a whole number and shows the sign: 12.6 shows +13, -3.2 shows -3, and exactly 0
    /// shows a dash.
    /// </summary>
    void SetValueWithFormat(Text label, float value)
    {
        if (value > 0)
            label.text = "+" + value.ToString("#.");

        else if (value < 0)
            label.text = value.ToString("#.");

        else
            label.text = "-";
    }    
}
