/*
 * An area that, each physics step the player stays inside with no ability in use, creates or
 * restarts one speed effect on the hero, and for slime areas sets a temporary step sound. The
 * static speedEffect is shared by all areas, so overlapping areas restart the same instance.
 * OnExit runs when that instance is destroyed, clears the step sound if it is still this area's,
 * and nulls the field so the next stay creates a new one.
 */
using DG.Tweening;
using UnityEngine;

public class SlimeArea : MonoBehaviour
{
	public enum SlowAreaType
	{
		None,
		Slime,
		Stairs,
		Healing
	}

	private Collider2D myCollider;

	public SpeedEffect speedEffectPrefab;

	public float speedFactor = 0.5f;

	private bool isPlayerInside;

	public SlowAreaType areaType;

	private static SpeedEffect speedEffect;

	private string areaSound = string.Empty;

	private int count;

	private void Start()
	{
		myCollider = GetComponent<Collider2D>();
	}

	private void OnPlayerEnter()
	{
		if (!HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse)
		{
			PlayStepSound();
			if (speedEffect == null)
			{
				speedEffect = MoonlighterEffect.Create(speedEffectPrefab, HeroMerchant.Instance.gameObject) as SpeedEffect;
				speedEffect.OnEffectInstanceDestroyed += OnExit;
			}
			else
			{
				speedEffect.Restart();
			}
		}
	}

	private void PlayStepSound()
	{
		areaSound = string.Empty;
		switch (areaType)
		{
		case SlowAreaType.Slime:
			areaSound = "will_step_dungeon_slime";
			break;
		}
		if (!string.IsNullOrEmpty(areaSound))
		{
			HeroMerchant.Instance.heroMerchantController.SetStepTemporalSound(areaSound);
		}
	}

	private void OnExit()
	{
		speedEffect.OnEffectInstanceDestroyed -= OnExit;
		// The sound is cleared only if no other source has replaced it since.
		if (areaSound == HeroMerchant.Instance.heroMerchantController.stepTemporalSound)
		{
			HeroMerchant.Instance.heroMerchantController.SetStepTemporalSound(null);
		}
		speedEffect = null;
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		if (other.tag == "Player")
		{
			OnPlayerEnter();
		}
	}
}
