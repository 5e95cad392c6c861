/*
 * Percentage healing potion that can be used in a loaded dungeon scene while health is below
 * maximum.
 */
using UnityEngine;
public class HyperPotion : MonoBehaviour
{
	public float HPRecoveryAmount = 100.0f; 
	public void OnEquipped()
	{
		HUDManager.Instance.SetPotionConsumableIcon ();
	}
	public void CanConsume(ConsumableChecker checker)
	{	
		HeroMerchantStats heroMerchantStats = HeroMerchant.Instance.heroMerchantStats;
		checker.canConsume = GameManager.Instance.IsDungeonSceneLoaded() && heroMerchantStats.currentHealth.Value < heroMerchantStats.currentHealth.maxValue;
	}
	public void Consume()
	{
		HeroMerchantStats hms = HeroMerchant.Instance.heroMerchantStats;
		bool varStat = hms.currentHealth.variableStat;
		hms.currentHealth.variableStat = true;
		// HPRecoveryAmount is a percentage of maximum health: with a maximum of 250 and the
		// default 100, health rises by 250; with 40 it would rise by 100.
		hms.currentHealth.Value += (hms.currentHealth.maxValue * HPRecoveryAmount / 100.0f);
		hms.currentHealth.variableStat = varStat;
		HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
