/*
 * Guide potion for Golem dungeons: it can be used only while a dungeon scene of that culture is
 * loaded, and consuming it clears hero effects, turns on the dungeon guide and plays a sound.
 */
using UnityEngine;
public class GuidanceGolemPotion : MonoBehaviour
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
        DungeonManager.Instance.ActivateGuide();
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
