/*
 * Reveal potion for Golem dungeons: it can be used in a loaded dungeon scene of that culture, and
 * consuming it opens the minimap detail panel.
 */
using UnityEngine;
public class RevealGolemPotion : MonoBehaviour
{
	public void OnEquipped()
	{
		HUDManager.Instance.SetPotionConsumableIcon();
	}
	public void CanConsume(ConsumableChecker checker)
	{
		checker.canConsume = GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Golem;
	}
	public void Consume()
	{
        HeroMerchant.Instance.DestroyEffects();
        GUIManager.Instance.DisableCurrentPanel();
        // The current panel closes first, and the minimap opens 0.2 unscaled seconds later.
        DG.Tweening.DOVirtual.DelayedCall(0.2f, delegate () {
            GUIManager.Instance.GoToMinimapDetailPanel(true);
        }, true);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
