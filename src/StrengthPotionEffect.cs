/*
 * Keeps a single active strength buff through a static reference; another potion restarts the
 * timer without stacking the bonus.
 */
using UnityEngine;
public class StrengthPotionEffect : MonoBehaviour
{
	private static StrengthPotionEffect _actualEffect;
	private float _factor;
	public void Init(float factor,float time)
	{
		_factor = factor;
		if(_actualEffect == null)
		{
			Stat strStat = HeroMerchant.Instance.heroMerchantStats.strength;
			strStat.Value += factor;
		}
		else
		{
			_actualEffect.CancelInvoke("RevertEffect");
			// A replacement keeps the amount actually added. Example: 4 is added, then a potion
			// with factor 6 is drunk; strength stays at +4 and the revert removes 4.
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
			Stat strStat = HeroMerchant.Instance.heroMerchantStats.strength;
			strStat.Value -= _factor;
			Destroy(gameObject,1.0f);
			_actualEffect = null;
		}
	}
}
