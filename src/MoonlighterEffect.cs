/*
 * Base component for status effects that live as children of a hero or enemy object. A Create or
 * Init call stores optional source stats and runs InternalInit. InternalInit finds the hero or
 * enemy above the object, settles duplicates of the same type through the registry according to
 * unique, and calls the virtual ApplyTo hook. It then sets target and registers the effect.
 * Subclasses override the hooks, ResetEffect and GetDuration. Destroy removes the object, and
 * OnDestroy unregisters it, raises the destroyed events and drops the room-exit subscription.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class MoonlighterEffect : MonoBehaviour
{

	public static event Action<MoonlighterEffect> OnEffectCreated;
	public static event Action<MoonlighterEffect> OnEffectReset;
	public static event Action<MoonlighterEffect> OnEffectDestroyed;
	public event Action OnEffectInstanceDestroyed;

	public enum EffectDamageTarget
	{
		None,
		Player,
		Enemy
	}

	public enum UniqueAction
	{
		None,
		ResetOther,
		EraseThis
	}

	[Header( "MoonlighterEffect" )]
	public EffectDamageTarget target;
	[Space]
	public ParticleSystem particleSystem;
	public string soundName;
	public float _yOffset;
	[Space]
	public UniqueAction unique;
	[Space]
	public Sprite sprite;

	private ParticleSystem _particleSystemInstance;

	private GameObject _target;

	private PlaySoundResult result;

	/// <summary>
	/// These are the stats of the effect's source, set before InternalInit so the ApplyTo hooks can
	/// read them; either one may stay null.
	/// </summary>
	protected HeroMerchantStats _heroMerchantStats;
	protected EnemyStats _enemyStats;
	public string effectName;
	private DungeonRoom enemyDungeonRoom;

	public void Init()
	{
		InternalInit();
	}

	public void Init( HeroMerchantStats stats )
	{
		_heroMerchantStats = stats;
		InternalInit();
	}

	public void Init( EnemyStats stats )
	{
		_enemyStats = stats;
		InternalInit();
	}

	public static MoonlighterEffect Create( MoonlighterEffect prefab, GameObject target )
	{
		MoonlighterEffect effect = target.AddChild( prefab.gameObject, true ).GetComponent<MoonlighterEffect>();
		effect.effectName = prefab.effectName;
		effect.InternalInit();
		return effect;
	}

	public static MoonlighterEffect Create( MoonlighterEffect prefab, GameObject target, HeroMerchantStats stats )
	{
		MoonlighterEffect effect = target.AddChild( prefab.gameObject, true ).GetComponent<MoonlighterEffect>();
		effect.effectName = prefab.effectName;
		effect._heroMerchantStats = stats;
		effect.InternalInit();
		return effect;
	}

	public static MoonlighterEffect Create( MoonlighterEffect prefab, GameObject target, EnemyStats stats )
	{
		MoonlighterEffect effect = target.AddChild( prefab.gameObject, true ).GetComponent<MoonlighterEffect>();
		effect.effectName = prefab.effectName;
		effect._enemyStats = stats;
		effect.InternalInit();
		return effect;
	}

	protected virtual void InternalInit()
	{
		HeroMerchant merchant = GetMerchant();

		if( merchant )
		{
			// The hero branch matches any registered effect of this exact type that is aimed at
			// the player, whatever its parent.
			MoonlighterEffect effect = MoonlighterEffectRegistry.GetEffect( GetType(), EffectDamageTarget.Player );

			if( effect && effect != this )
			{
				// With EraseThis the newcomer is dropped. With ResetOther the existing effect's
				// ResetEffect runs, and this instance is neither applied nor registered. With None
				// both stay.
				if( unique == UniqueAction.EraseThis )
				{
					Destroy();
					return;
				}
				else if( unique == UniqueAction.ResetOther )
				{
					effect.ResetEffect();
					return;
				}
			}

			ApplyToHeroMerchant( merchant );
			_target = merchant.gameObject;
			target = EffectDamageTarget.Player;

		}
		else if( string.IsNullOrEmpty( effectName ) == false && UnityEngine.Random.Range( 0.0f, 1.0f ) <= Constants.GetFloat( effectName ) )
		{
			// Getting here needs a chance roll per effect name: if Constants.GetFloat(effectName)
			// is 0.25, a roll in [0,1] passes about a quarter of the time. An empty effectName
			// always fails, and the effect is destroyed.
			Enemy enemy = GetEnemy();

			// Breakable objects, and objects with no enemy above them, get no effect and are
			// destroyed.
			if( enemy && ( enemy is BreakableObject ) == false )
			{
				// Only an existing effect that shares this effect's parent counts as a
				// duplicate here.
				MoonlighterEffect effect = MoonlighterEffectRegistry.GetEffects( GetType(), EffectDamageTarget.Enemy ).Find( x => x.transform.parent == transform.parent );

				if( effect && effect != this )
				{
					if( unique == UniqueAction.EraseThis )
					{
						Destroy();
						return;
					}
					else if( unique == UniqueAction.ResetOther )
					{
						effect.ResetEffect();
						return;
					}
				}

				// Subscribing Destroy to the room's exit ends the effect when the room is left,
				// and OnDestroy removes the handler again.
				if( DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom )
				{
					enemyDungeonRoom = DungeonManager.Instance.currentDungeonRoom;
					enemyDungeonRoom.OnRoomExit += Destroy;
				}

				ApplyToEnemy( enemy );
				_target = enemy.gameObject;
				target = EffectDamageTarget.Enemy;
			}
			else
			{
				Destroy();
				return;
			}
		}
		else
		{
			Destroy();
			return;
		}

		// Registering after target is set matters, because the registry lookups filter on target.
		Register();

		if( OnEffectCreated != null )
		{
			OnEffectCreated( this );
		}
	}

	public void Register()
	{
		MoonlighterEffectRegistry.Register( this );
	}

	protected HeroMerchant GetMerchant()
	{
		HeroMerchant merchant = GetComponentInParent<HeroMerchant>();
		return merchant;
	}

	protected Enemy GetEnemy()
	{
		return GetComponentInParent<Enemy>();
	}


	protected virtual void ResetEffect()
	{
		if( OnEffectReset != null )
		{
			OnEffectReset( this );
		}
	}

	protected virtual void ApplyToHeroMerchant( HeroMerchant merchant )
	{
		SpawnParticles();
	}

	protected virtual void ApplyToEnemy( Enemy enemy )
	{
		if( enemy.enemyStats.Invencible == false )
		{
			SpawnParticles();
		}
	}

	private void SpawnParticles()
	{
		if( particleSystem )
		{
			// The particle instance is placed _yOffset units up in local space and started at
			// once.
			_particleSystemInstance = gameObject.AddChild( particleSystem.gameObject, true ).GetComponent<ParticleSystem>();
			_particleSystemInstance.transform.localPosition = Vector2.up * _yOffset;
			_particleSystemInstance.Play();
		}
	}

	protected void PlaySound()
	{
		if( string.IsNullOrEmpty( soundName ) )
		{
			return;
		}

		// Fading the previous sound over 0.1 seconds keeps repeated ticks from stacking their
		// playbacks.
		if( result != null )
		{
			result.ActingVariation.FadeOutNow( 0.1f );
		}

		result = MasterAudio.PlaySound( soundName );
	}

	public void StopSound()
	{
		if( string.IsNullOrEmpty( soundName ) )
		{
			return;
		}

		if( result != null )
		{
			result.ActingVariation.FadeOutNow( 0.1f );
		}

		// The hard stop runs after the 0.1 second fade and reads result as it is at that time.
		DOVirtual.DelayedCall( 0.1f, () =>
		{
			if( result != null )
			{
				result.ActingVariation.Stop();
			}
		} );
	}

	public virtual void Destroy()
	{
		// Unity queues the destroy, so OnDestroy runs later and not during this call.
		if( gameObject )
		{
			Destroy( gameObject );
		}
	}

	public virtual float GetDuration()
	{
		// No fixed length is known here; subclasses that have one override this.
		return -1;
	}

	protected virtual void OnDestroy()
	{
		MoonlighterEffectRegistry.Unregister( this );

		if( OnEffectDestroyed != null )
		{
			OnEffectDestroyed( this );
		}

		if( OnEffectInstanceDestroyed != null )
		{
			OnEffectInstanceDestroyed();
		}

		if( enemyDungeonRoom )
		{
			enemyDungeonRoom.OnRoomExit -= Destroy;
		}
	}
}
