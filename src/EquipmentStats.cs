/*
 * Holds the summed stat bonuses of one equipment piece and applies them to the hero's stats step
 * by step. It remembers how much of each stat it has already pushed, so adding again pushes only
 * the difference and subtracting removes exactly what was pushed. While the bonuses are applied,
 * AddModificator pushes again at once, which keeps enchantments in effect on worn items.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class EquipmentStats : MonoBehaviour
{
	/// <summary>
	/// True between AddToHeroMerchant and SubtractToHeroMerchant; during that time
	/// _HeroMerchantStats holds the target stats.
	/// </summary>
	private bool _Added = false;
	private HeroMerchantStats _HeroMerchantStats = null;
	public StatsModificator modificator;
	public virtual void Awake()
	{
		modificator = new StatsModificator(); 
	}
	public void AddModificator(StatsModificator mod)
	{
		bool oldAdded = _Added;
		HeroMerchantStats oldHMStats = _HeroMerchantStats;
		modificator.health += mod.health;
		modificator.strength += mod.strength;
		modificator.armor += mod.armor;
		modificator.speed += mod.speed;
		modificator.intelligence += mod.intelligence;
		if(oldAdded)
		{
			AddToHeroMerchant(oldHMStats);
		}
	}
	/// <summary>
	/// Amounts already pushed to the hero for each stat; SubtractToHeroMerchant removes these and
	/// resets them to zero.
	/// </summary>
	float _HealthAdded = 0;
    float _StrengthAdded = 0;
    float _DefenseAdded = 0;
    float _SpeedAdded = 0;
    float _IntelligenceAdded = 0;
    float _KarmaAdded = 0;
	public void AddToHeroMerchant(HeroMerchantStats heroMerchantStats)
	{
		_Added = true;
		_HeroMerchantStats = heroMerchantStats;
		// Only the difference since the last push is applied. Example: strength 5 was pushed and
		// an enchantment raises it to 7, so this call adds 2 and records 7.
		float health =  modificator.health - _HealthAdded;
		float strength =  modificator.strength - _StrengthAdded;
		float defense = modificator.armor - _DefenseAdded;
		float speed = modificator.speed - _SpeedAdded;
		float intelligence = modificator.intelligence - _IntelligenceAdded;
		Stat currenthealth_Stat =  heroMerchantStats.currentHealth;
		// The health bonus raises the maximum of currentHealth, not its current value.
		currenthealth_Stat.maxValue += health;
		Stat strength_Stat = heroMerchantStats.strength;
		strength_Stat.Value += strength;
		Stat defense_Stat = heroMerchantStats.defense;
		defense_Stat.Value += defense;
		Stat speed_Stat = heroMerchantStats.speed;
		speed_Stat.Value += speed;
		Stat intelligence_Stat = heroMerchantStats.intelligence;
		intelligence_Stat.Value += intelligence;
		_HealthAdded = modificator.health;
		_StrengthAdded = modificator.strength;
		_DefenseAdded = modificator.armor;
		_SpeedAdded = modificator.speed;
		_IntelligenceAdded = modificator.intelligence;
	}
	public void SubtractToHeroMerchant(HeroMerchantStats heroMerchantStats)
	{
		if(_Added)
		{
			_Added = false;
			_HeroMerchantStats = null;
			if(_HealthAdded != 0)
			{
				Stat currenthealth =  heroMerchantStats.currentHealth;
				currenthealth.maxValue -= _HealthAdded;
			}
			if(_StrengthAdded != 0)
			{
				Stat strength = heroMerchantStats.strength;
				strength.Value -= _StrengthAdded;
			}
			if(_DefenseAdded != 0)
			{
				Stat defense = heroMerchantStats.defense;
				defense.Value -= _DefenseAdded;
			}
			if(_SpeedAdded != 0)
			{
				Stat speed = heroMerchantStats.speed;
				speed.Value -= _SpeedAdded;
			}
			if(_IntelligenceAdded != 0)
			{
				Stat intelligence = heroMerchantStats.intelligence;
				intelligence.Value -= _IntelligenceAdded;
			}
			SetAddedValuesToZero();
		}
	}
	void SetAddedValuesToZero()
	{
		_HealthAdded = 0;
		_StrengthAdded = 0; 
		_DefenseAdded = 0; 
		_SpeedAdded = 0; 
		_IntelligenceAdded = 0; 
	}
}
