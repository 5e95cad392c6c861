/*
 * Keeps a single active speed buff through a static reference; drinking again restarts the timer
 * without stacking.
 */
using UnityEngine;
public class SpeedPotionEffect : MonoBehaviour
{
	private static SpeedPotionEffect _actualEffect;
	private float _factor;
	public void Init(float factor,float time)
	{
		_factor = factor;
		if(_actualEffect == null)
		{
			Stat speedStat = HeroMerchant.Instance.heroMerchantStats.speed;
			speedStat.Value += factor;
		}
		else
		{
			_actualEffect.CancelInvoke("RevertEffect");
			// A replacement keeps the amount actually added. Example: factor 2 is added, then a
			// factor 3 potion is drunk; speed stays at +2 and the revert subtracts 2.
			_factor = _actualEffect._factor;
			Destroy(_actualEffect.gameObject,1.0f);
		}
		
		_actualEffect = this;
		Invoke("RevertEffect",time);
	}
	void RevertEffect()
	{
		if(_actualEffect == this)
		{
			Stat speedStat = HeroMerchant.Instance.heroMerchantStats.speed;
			speedStat.Value -= _factor;
			Destroy(gameObject,1.0f);
			_actualEffect = null;
		}
	}
}
