/*
 * Healing potion that restores a fixed 500 health. CanConsume allows it only in a loaded dungeon
 * scene while health is below maximum; Consume clears hero effects, adds the amount and plays the
 * potion sound.
 */
using UnityEngine;
public class HPPotionIV : MonoBehaviour
{
	public float HPRecoveryAmount = 500.0f; 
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
        HeroMerchant.Instance.DestroyEffects();
        HeroMerchantStats hms = HeroMerchant.Instance.heroMerchantStats;
        bool varStat = hms.currentHealth.variableStat;
        // variableStat is forced to true around the addition and then set back to its saved value.
        hms.currentHealth.variableStat = true;
        hms.currentHealth.Value += HPRecoveryAmount;
        hms.currentHealth.variableStat = varStat;
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
	}
}
