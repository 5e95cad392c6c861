/*
 * Applies a timed stun to the hero or an enemy, and undoes it when the effect object is destroyed.
 * Applying freezes the target: player movement and input, or enemy movement, navigation, animator
 * and tweens. It also schedules DestroyAfterTime after confusedTime. OnDestroy then picks
 * RestorePlayer or RestoreEnemy by target and stops the sound.
 */
using DG.Tweening;
using UnityEngine;

public class ConfusedEffect : MoonlighterEffect
{
	public override float GetDuration()
	{
		return this.confusedTime;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (this.target == MoonlighterEffect.EffectDamageTarget.Enemy)
		{
			this.RestoreEnemy();
		}
		else if (this.target == MoonlighterEffect.EffectDamageTarget.Player)
		{
			this.RestorePlayer();
		}
		this.StopSound();
	}

	[ContextMenu("Appley")]
	public void ApplyToPlayer()
	{
		this.ApplyToHeroMerchant(HeroMerchant.Instance);
	}

	protected override void ApplyToHeroMerchant(HeroMerchant merchant)
	{
		if (merchant.heroMerchantStats.isDead)
		{
			return;
		}
		// The third argument makes DOTween's delay ignore Time.timeScale, so the player's stun
		// lasts confusedTime real seconds even during slowdowns.
		DOVirtual.DelayedCall(this.confusedTime, delegate
		{
			this.DestroyAfterTime();
		}, true);
		base.ApplyToHeroMerchant(merchant);
		this.merchant = merchant;
		merchant.heroMerchantController.ForbidMovement();
		merchant.heroMerchantController.DisableMoveInput();
		this.PlaySound();
	}

	private void RestorePlayer()
	{
		// Move input is re-enabled only when no secondary attack is ready; when one is ready, only
		// movement is restored and move input stays disabled.
		if (!this.merchant.heroMerchantStats.isDead && !this.merchant.heroMerchantController.secondaryAttackReady)
		{
			this.merchant.heroMerchantController.AllowMovement();
			this.merchant.heroMerchantController.EnableMoveInput();
		}
		if (this.merchant.heroMerchantController.secondaryAttackReady)
		{
			this.merchant.heroMerchantController.AllowMovement();
		}
	}

	protected override void ApplyToEnemy(Enemy enemy)
	{
		if (enemy.enemyStats.Invencible || !enemy.enemyBehaviour.CanGetConfused())
		{
			// Rejected enemies end the effect at once; the enemy field stays unset, so
			// RestoreEnemy does nothing in OnDestroy.
			this.DestroyAfterTime();
			return;
		}
		enemy.enemyBehaviour.OnAppliedConfusedEffect();
		// Invoke runs on scaled time, unlike the player's delayed call.
		base.Invoke("DestroyAfterTime", this.confusedTime);
		base.ApplyToEnemy(enemy);
		this.enemy = enemy;
		enemy.enemyBehaviour.ForbidEnemyMovement();
		enemy.navAgent.Stop();
		if (enemy.enemyBehaviour.enemyAnimator)
		{
			this.lastEnemyAnimatorSpeed = enemy.enemyBehaviour.enemyAnimator.speed;
			// A saved speed of 0 is replaced by 1 so RestoreEnemy never leaves the animator
			// frozen.
			if (this.lastEnemyAnimatorSpeed == 0f)
			{
				this.lastEnemyAnimatorSpeed = 1f;
			}
			enemy.enemyBehaviour.enemyAnimator.speed = 0f;
		}
		enemy.DOPause();
		enemy.transform.DOPause();
		this.PlaySound();
	}

	private void RestoreEnemy()
	{
		if (this.enemy)
		{
			this.enemy.enemyBehaviour.OnCancelConfusedEffect();
			if (this.enemy.enemyBehaviour.enemyAnimator)
			{
				this.enemy.enemyBehaviour.enemyAnimator.speed = this.lastEnemyAnimatorSpeed;
			}
			this.enemy.enemyBehaviour.AllowEnemyMovement();
			this.enemy.DOPlay();
			this.enemy.transform.DOPlay();
		}
	}

	private void DestroyAfterTime()
	{
		this.Destroy();
	}

	public float confusedTime = 2f;

	[TestButton("ApplyToPlayer")]
	private HeroMerchant merchant;

	private Enemy enemy;

	private float lastEnemyAnimatorSpeed;
}
