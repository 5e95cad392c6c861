/*
 * Deals repeated damage to the hero or enemy this effect sits under, one hit every
 * timeBetweenTicks seconds for ticks hits, and then destroys itself. The base class's init calls
 * ApplyToHeroMerchant or ApplyToEnemy, and each starts a coroutine that is kept in _activeEffect.
 * ResetEffect restarts that coroutine from a full tick count, and Destroy stops it. Damage to the
 * hero scales with the stored enemy stats, and damage to an enemy scales with the stored hero
 * stats.
 */
using System.Collections;
using UnityEngine;

public class DamageOverTimeEffect : MoonlighterEffect
{
	[Header( "Damage Over Time" )]
	[Range( 0.0f, 1.0f )]
	public float damagePerTick;
	public int ticks;
	public float timeBetweenTicks;

	private Coroutine _activeEffect;

	public override float GetDuration()
	{
		// With ticks 3 and timeBetweenTicks 0.5 this returns (3 + 1) × 0.5 = 2 seconds.
		return ( ticks + 1 ) * timeBetweenTicks;
	}

	protected override void ResetEffect()
	{
		base.ResetEffect();
		StopCoroutine( _activeEffect );
		HeroMerchant merchant = GetMerchant();
		if( merchant )
		{
			_activeEffect = StartCoroutine( DamageHeroMerchant( merchant ) );
		}
		else
		{
			Enemy enemy = GetEnemy();
			if( enemy )
			{
				_activeEffect = StartCoroutine( DamageToEnemy( enemy ) );
			}
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		if( _activeEffect != null )
		{
			StopCoroutine( _activeEffect );
		}
	}

	protected override void ApplyToHeroMerchant( HeroMerchant merchant )
	{
		base.ApplyToHeroMerchant( merchant );
		_activeEffect = StartCoroutine( DamageHeroMerchant( merchant ) );
	}

	private IEnumerator DamageHeroMerchant( HeroMerchant merchant )
	{
		// The one wait object is reused for every tick, so with ticks 3 and a 0.5 interval the
		// hits land at 0.5, 1.0 and 1.5 seconds.
		WaitForSeconds wait = new WaitForSeconds( timeBetweenTicks );

		for( int _ticks = ticks; _ticks > 0; _ticks-- )
		{
			yield return wait;

			if( HeroMerchant.Instance.heroMerchantStats.isDead )
			{
				StopCoroutine( _activeEffect );
				yield return null;
			}

			HeroMerchant.Instance.DealDamageToPlayer( damagePerTick * _enemyStats.strength, "DamageOverTime", HeroMerchant.DamageType.Normal );
			PlaySound();
		}

		Destroy();
	}

	protected override void ApplyToEnemy( Enemy enemy )
	{
		if( enemy.enemyStats && enemy.enemyStats.isAlive == true && enemy.enemyStats.Invencible == false )
		{
			base.ApplyToEnemy( enemy );
			_activeEffect = StartCoroutine( DamageToEnemy( enemy ) );
		}
	}

	private IEnumerator DamageToEnemy( Enemy enemy )
	{
		WaitForSeconds wait = new WaitForSeconds( timeBetweenTicks );

		int _ticks = ticks;

		while( _ticks > 0 )
		{

			yield return wait;

			if( enemy.enemyStats.isAlive == false )
			{
				StopCoroutine( _activeEffect );
				yield return null;
			}

			// Invincibility is lifted for each tick so this damage lands even while the enemy
			// would otherwise ignore hits, and is given back after it.
			bool wasInvencible = enemy.enemyStats.Invencible;
			enemy.enemyStats.Invencible = false;

			enemy.DealDamageToEnemy( damagePerTick * _heroMerchantStats.strength.Value, effect: true );
			enemy.enemyStats.Invencible = wasInvencible;
			PlaySound();

			_ticks--;
		}

		Destroy();
	}
}
