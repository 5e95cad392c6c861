/*
 * Routes Animator state enter and exit notifications to per-state callbacks and to events that
 * carry the state name. Awake gives each hash in nameHashes an empty slot in eventsEnter and
 * eventsExit. OnEnable then points every SMStateAdvisor behaviour on the Animator at this
 * component, and those behaviours call InternalStateEnter or InternalStateExit with a state's
 * short name hash. names and nameHashes are parallel lists: a hash's index in nameHashes picks its
 * name in names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SMAnimatorHandler : MonoBehaviour, ISMStateAdvisor
{
	public Animator animator;

	public List<string> names = new List<string>();

	public List<int> nameHashes = new List<int>();

	public Dictionary<int, Action> eventsEnter = new Dictionary<int, Action>();

	public Dictionary<int, Action> eventsExit = new Dictionary<int, Action>();

	private Action<string> onStateExit;

	private Action<string> onStateEnter;

	private static bool initialized;

	/// <summary>
	/// Adds lock-free: it reads the delegate, combines it with the new handler and swaps it in with
	/// CompareExchange, retrying if another thread changed the field in between.
	/// </summary>
	public event Action<string> OnStateExit
	{
		add
		{
			Action<string> action = onStateExit;
			Action<string> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref onStateExit, (Action<string>)System.Delegate.Combine(action2, value), action);
			}
			while ((object)action != action2);
		}
		remove
		{
			Action<string> action = onStateExit;
			Action<string> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref onStateExit, (Action<string>)System.Delegate.Remove(action2, value), action);
			}
			while ((object)action != action2);
		}
	}

	public event Action<string> OnStateEnter
	{
		add
		{
			Action<string> action = onStateEnter;
			Action<string> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref onStateEnter, (Action<string>)System.Delegate.Combine(action2, value), action);
			}
			while ((object)action != action2);
		}
		remove
		{
			Action<string> action = onStateEnter;
			Action<string> action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref onStateEnter, (Action<string>)System.Delegate.Remove(action2, value), action);
			}
			while ((object)action != action2);
		}
	}

	private void Awake()
	{
		animator = GetComponent<Animator>();
		foreach (int nameHash in nameHashes)
		{
			// Both slots are added together, so a hash repeated in nameHashes is skipped. Add
			// throws if only one of the two keys is already present.
			if (!eventsEnter.ContainsKey(nameHash) || !eventsExit.ContainsKey(nameHash))
			{
				eventsEnter.Add(nameHash, null);
				eventsExit.Add(nameHash, null);
			}
		}
	}

	private void OnEnable()
	{
		SMStateAdvisor[] behaviours = animator.GetBehaviours<SMStateAdvisor>();
		foreach (SMStateAdvisor obj in behaviours)
		{
			obj.target = this;
		}
	}

	/// <summary>
	/// Replaces the callback only when the state's hash already has a slot, so a name missing from
	/// nameHashes, or removed by RemoveOnEnter, is ignored. Each state holds one callback, not a
	/// list.
	/// </summary>
	public void RegisterOnEnter(string name, Action callback)
	{
		int key = Animator.StringToHash(name);
		if (eventsEnter.ContainsKey(key))
		{
			eventsEnter[key] = callback;
		}
	}

	public void RegisterOnExit(string name, Action callback)
	{
		int key = Animator.StringToHash(name);
		if (eventsExit.ContainsKey(key))
		{
			eventsExit[key] = callback;
		}
	}

	public void RemoveOnEnter(string name)
	{
		int key = Animator.StringToHash(name);
		if (eventsEnter.ContainsKey(key))
		{
			eventsEnter.Remove(key);
		}
	}

	public void RemoveOnExit(string name)
	{
		int key = Animator.StringToHash(name);
		if (eventsExit.ContainsKey(key))
		{
			eventsExit.Remove(key);
		}
	}

	/// <summary>
	/// Runs the state's own callback first, then the name event. The name lookup needs the hash in
	/// nameHashes, because IndexOf returns -1 for an unknown hash.
	/// </summary>
	public void InternalStateEnter(int namehash)
	{
		if (eventsEnter.ContainsKey(namehash) && eventsEnter[namehash] != null)
		{
			eventsEnter[namehash]();
		}
		if (onStateEnter != null)
		{
			onStateEnter(names[nameHashes.IndexOf(namehash)]);
		}
	}

	public void InternalStateExit(int namehash)
	{
		if (eventsExit.ContainsKey(namehash) && eventsExit[namehash] != null)
		{
			eventsExit[namehash]();
		}
		if (onStateExit != null)
		{
			onStateExit(names[nameHashes.IndexOf(namehash)]);
		}
	}

	/// <summary>
	/// Assigning through the indexer also recreates slots that the Remove methods dropped, so
	/// registration works again afterwards.
	/// </summary>
	public void Clear()
	{
		foreach (int nameHash in nameHashes)
		{
			eventsEnter[nameHash] = null;
			eventsExit[nameHash] = null;
		}
	}
}
