/*
 * Keeps one active invulnerability effect through a static reference; a newer effect replaces the
 * old one and restarts the timer.
 */
using UnityEngine;
public class InvulneravilityPotionEffect : MonoBehaviour
{
	private static InvulneravilityPotionEffect _actualEffect;
	public void Init(float time)
	{
		// Only the first effect calls SetInvencible; a replacement keeps the state already set.
		if(_actualEffect == null)
		{
			HeroMerchant.Instance.heroMerchantStats.SetInvencible(0.0f);
		}
		else
		{
			_actualEffect.CancelInvoke("RevertEffect");
			Destroy(_actualEffect.gameObject,1.0f);
		}
		
		_actualEffect = this;
		Invoke("RevertEffect",time);
	}
	void RevertEffect()
	{
		if(_actualEffect == this)
		{
			HeroMerchant.Instance.heroMerchantStats.SetVencible();
			Destroy(gameObject,1.0f);
			_actualEffect = null;
		}
	}
}
