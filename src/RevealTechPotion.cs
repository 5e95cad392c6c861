/*
 * Reveal potion for Tech dungeons: it can be used in a loaded dungeon scene of that culture, and
 * consuming it opens the minimap detail panel.
 */
using UnityEngine;
public class RevealTechPotion : MonoBehaviour
{
	public void OnEquipped()
	{
		HUDManager.Instance.SetPotionConsumableIcon();
	}
	public void CanConsume(ConsumableChecker checker)
	{
		checker.canConsume = GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Tech;
	}
	public void Consume()
	{
        HeroMerchant.Instance.DestroyEffects();
        GUIManager.Instance.DisableCurrentPanel();
        // The panel switch waits 0.2 seconds on unscaled time after the current panel is disabled.
        DG.Tweening.DOVirtual.DelayedCall(0.2f, delegate () {
            GUIManager.Instance.GoToMinimapDetailPanel(true);
        }, true);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
