/*
 * Scales the hero's speed by multiplier, or makes an enemy stop targeting the player, and undoes
 * that when the effect object is destroyed. When hasTimer is set, a DOTween delayed call destroys
 * the effect after time seconds, and Restart replaces it with a fresh full-length timer. The
 * destroyed flag makes the undo run once and turns later restarts and timer calls into no-ops.
 */
using DG.Tweening;
using UnityEngine;

public class SpeedEffect : MoonlighterEffect
{
	private HeroMerchant merchant;
	private Enemy enemy;
	private Tween destroyCall;

	public float time = 20.0f;
	public float multiplier = 1.0f;
	public bool hasTimer = true;

	private bool destroyed;

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if( destroyCall != null )
		{
			destroyCall.Kill();
		}

		destroyCall = null;

		// target was set by InternalInit after ApplyTo ran, and it decides which side gets
		// restored.
		if( destroyed == false )
		{
			destroyed = true;

			if( target == EffectDamageTarget.Enemy )
			{
				RestoreEnemy();
			}
			else
			{
				RestorePlayer();
			}
		}

	}

	public void Restart()
	{
		if( destroyed )
		{
			return;
		}

		if( destroyCall != null )
		{
			destroyCall.Kill();
		}

		destroyCall = null;

		if( hasTimer )
		{
			// The false argument keeps the delay on scaled time, so the delay pauses while
			// Time.timeScale is 0.
			destroyCall = DOVirtual.DelayedCall( time, DestroyAfterTime, false );
		}
	}

	protected override void ApplyToHeroMerchant( HeroMerchant merchant )
	{
		if( hasTimer )
		{
			destroyCall = DOVirtual.DelayedCall( time, DestroyAfterTime, false );
		}

		base.ApplyToHeroMerchant( merchant );

		this.merchant = merchant;
		merchant.heroMerchantController.AddSpeedFactorMultiplier( multiplier );
	}

	private void RestorePlayer()
	{
		if( !merchant )
		{
			merchant = HeroMerchant.Instance;
		}

		if( merchant )
		{
			// The reciprocal of the applied factor is passed, for example 0.5 for a multiplier of
			// 2.
			merchant.heroMerchantController.AddSpeedFactorMultiplier( 1.0f / multiplier );
		}
	}

	protected override void ApplyToEnemy( Enemy enemy )
	{
		if( hasTimer )
		{
			destroyCall = DOVirtual.DelayedCall( time, DestroyAfterTime, false );
		}

		base.ApplyToEnemy( enemy );

		this.enemy = enemy;
		enemy.enemyBehaviour.StopTargetingPlayer();
	}

	private void RestoreEnemy()
	{
		enemy.enemyBehaviour.StartTargetingPlayer();
	}

	private void DestroyAfterTime()
	{
		if( destroyed == false )
		{
			Destroy();
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		CancelInvoke( "DestroyAfterTime" );
	}
}
