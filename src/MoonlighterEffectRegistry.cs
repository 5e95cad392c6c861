/*
 * Keeps a global list of live effects in a ScriptableObject singleton, so that effects can find
 * others of the same kind. Effects add themselves with Register after init and remove themselves
 * with Unregister from OnDestroy. The lookups filter that list by exact runtime type, by target,
 * or by both. Instance reuses an existing registry object or creates one on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoonlighterEffectRegistry : ScriptableObject
{

	[Serializable]
	private class MoonlighterEffectEntry
	{
		public MoonlighterEffect effect;
	}

	private static MoonlighterEffectRegistry _instance;
	private static MoonlighterEffectRegistry Instance
	{
		get
		{
			if( !_instance )
			{
				_instance = FindObjectOfType<MoonlighterEffectRegistry>();
			}

			if( !_instance )
			{
				_instance = CreateInstance<MoonlighterEffectRegistry>();
			}

			return _instance;
		}
	}

	[SerializeField]
	private List<MoonlighterEffectEntry> _reg = new List<MoonlighterEffectEntry>();

	public static void Register( MoonlighterEffect effect )
	{
		// An effect that is already listed, compared by reference, is ignored, so repeated calls
		// leave a single entry.
		var entry = Instance._reg.Find( x => x.effect == effect );

		if( entry == null )
		{
			Instance._reg.Add( new MoonlighterEffectEntry() { effect = effect } );
		}
	}

	public static void Unregister( MoonlighterEffect effect )
	{
		Instance._reg.RemoveAll( x => x.effect == effect );
	}

	public static MoonlighterEffect GetEffect( Type effect, MoonlighterEffect.EffectDamageTarget target )
	{
		// Types are compared with ==, so a subclass of the asked type does not match, and the
		// first match in registration order is returned.
		var entry = Instance._reg.Find( x => x.effect.GetType() == effect && x.effect.target == target );
		return entry == null ? null : entry.effect;
	}

	public static MoonlighterEffect GetEffect<T>( MoonlighterEffect.EffectDamageTarget target )
	{
		var entry = Instance._reg.Find( x => x.effect.GetType() == typeof(T) && x.effect.target == target );
		return entry == null ? null : entry.effect;
	}

	public static List<MoonlighterEffect> GetEffects( Type effect, MoonlighterEffect.EffectDamageTarget target )
	{
		// FindAll gives an empty list when nothing matches, and ConvertAll builds a new list that
		// the caller may change.
		var entry = Instance._reg.FindAll( x => x.effect.GetType() == effect && x.effect.target == target );
		return entry == null ? null : entry.ConvertAll( x => x.effect );
	}

	public static List<MoonlighterEffect> GetEffects<T>( MoonlighterEffect.EffectDamageTarget target )
	{
		var entry = Instance._reg.FindAll( x => x.effect.GetType() == typeof(T) && x.effect.target == target );
		return entry == null ? null : entry.ConvertAll( x => x.effect );
	}

	public static MoonlighterEffect GetEffect( Type effect )
	{
		var entry = Instance._reg.Find( x => x.effect.GetType() == effect );
		return entry == null ? null : entry.effect;
	}

	public static MoonlighterEffect GetEffect<T>()
	{
		var entry = Instance._reg.Find( x => x.effect.GetType() == typeof(T) );
		return entry == null ? null : entry.effect;
	}

	public static List<MoonlighterEffect> GetEffects( Type effect )
	{
		var entry = Instance._reg.FindAll( x => x.effect.GetType() == effect );
		return entry == null ? null : entry.ConvertAll( x => x.effect );
	}

	public static List<MoonlighterEffect> GetEffects( MoonlighterEffect.EffectDamageTarget target )
	{
		var entry = Instance._reg.FindAll( x => x.effect.target == target );
		return entry == null ? null : entry.ConvertAll( x => x.effect );
	}

	public static List<MoonlighterEffect> GetEffects<T>()
	{
		var entry = Instance._reg.FindAll( x => x.effect.GetType() == typeof(T) );
		return entry == null ? null : entry.ConvertAll( x => x.effect );
	}

	private void OnEnable()
	{
		// This flag stops Unity's unused-asset unloading from discarding the registry and, with
		// it, the list.
		hideFlags = HideFlags.DontUnloadUnusedAsset;
	}
}
