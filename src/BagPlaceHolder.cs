/*
 * Switches the hero merchant between shop mode and dungeon mode. The placed bag sprite is hidden
 * when leaving the shop and shown again on return, and isBagPlaced always mirrors whether that
 * sprite is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class BagPlaceHolder: MonoBehaviour
{
    public SpriteRenderer placedBag;

    [HideInInspector]
    public bool isBagPlaced = true;

    public void Start()
    {
    }

    /// <summary>
    /// Swaping Bag and Character mode
    /// </summary>
    public void SwapBagAndCharacterMode()
    {
        // Dungeon mode is entered only when no visitor is inside, the shop is closed and the hero
        // is currently in shop mode. Every other case falls through to shop mode, including a call
        // made while already in dungeon mode.
        if (!ShopManager.Instance.IsThereAnyVisitorInTheShop() &&  !ShopManager.Instance.IsShopOpen() &&  HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
        {
            placedBag.enabled = false;
            isBagPlaced = false;
            HeroMerchant.Instance.ChangeToDungeonMode();
            // Clears any pending Damaged trigger so a hit queued before the switch does not play
            // once the mode has changed.
            HeroMerchant.Instance.heroMerchantController.characterAnimator.ResetTrigger("Damaged");
            
        }
        else
        {
            placedBag.enabled = true;
            isBagPlaced = true;
            HeroMerchant.Instance.ChangeToShopMode();
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.tag == "ActionArea")
        {
        }
    }
    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "ActionArea")
        {
        }
    }
}
