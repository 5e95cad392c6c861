/*
 * Completes the step once the hero merchant's gold reaches the amount given to Init. It checks on
 * every gold update and once right away inside Init.
 */
using UnityEngine;
using EvsaLin;

public class GoldChecker : TutorialChecker
{
	int _goldNeeded = 0;

	private void Start()
	{
		HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated += Gold_OnStateUpdated;
	}

	private void OnDestroy()
	{
		HeroMerchant.Instance.heroMerchantStats.gold.OnStateUpdated -= Gold_OnStateUpdated;
	}

	private void Gold_OnStateUpdated(float obj)
	{
		if(obj >= _goldNeeded)
		{
			OnCompleted();
		}
	}

	public void Init(int goldNeeded)
	{
		_goldNeeded = goldNeeded;
		Gold_OnStateUpdated(HeroMerchant.Instance.heroMerchantStats.gold.Value);
	}
}
