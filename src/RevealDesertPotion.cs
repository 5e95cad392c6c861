/*
 * Reveal potion for Desert dungeons: it can be used in a loaded dungeon scene of that culture, and
 * consuming it opens the minimap detail panel.
 */
using UnityEngine;
public class RevealDesertPotion : MonoBehaviour
{
	public void OnEquipped()
	{
		HUDManager.Instance.SetPotionConsumableIcon();
	}
	public void CanConsume(ConsumableChecker checker)
	{
		checker.canConsume = GameManager.Instance.IsDungeonSceneLoaded() && DungeonManager.Instance.culture == ItemMaster.Culture.Desert;
	}
	public void Consume()
	{
        HeroMerchant.Instance.DestroyEffects();
        GUIManager.Instance.DisableCurrentPanel();
        // The panel opens 0.2 seconds after the current one is disabled, and the delay ignores
        // time scale.
        DG.Tweening.DOVirtual.DelayedCall(0.2f, delegate () {
            GUIManager.Instance.GoToMinimapDetailPanel(true);
        }, true);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
