/*
 * Stores items with float weights, sorted by descending weight, and picks one at random with a
 * chance in proportion to its weight. _maxWeight holds the running total of all weights, and each
 * mutator adjusts it, so GetRandom sums again only when a filter narrows the list.
 * OnBeforeSerialize copies the items and weights into two parallel lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeightedList<T> : ISerializationCallbackReceiver
{
	[Serializable]
	public class WeightedListItem
	{
		public T item;

		public float weight;

		public WeightedListItem(T i, float w)
		{
			item = i;
			weight = w;
		}
	}

	[SerializeField]
	private List<T> _serializedItems = new List<T>();

	[SerializeField]
	private List<float> _serializedWeights = new List<float>();

	private float _maxWeight;

	private List<WeightedListItem> _items;

	public WeightedList()
	{
		_items = new List<WeightedListItem>();
		_maxWeight = 0f;
	}

	public void OnBeforeSerialize()
	{
		_serializedItems.Clear();
		_serializedItems.AddRange(_items.ConvertAll((WeightedListItem x) => x.item));
		_serializedWeights.Clear();
		_serializedWeights.AddRange(_items.ConvertAll((WeightedListItem x) => x.weight));
	}

	public void OnAfterDeserialize()
	{
	}

	/// <summary>
	/// Counts must match or it throws before touching the list. Unlike AddItem, it stores zero or
	/// negative weights.
	/// </summary>
	public void SetItems(ICollection<T> l, ICollection<float> w)
	{
		if (l.Count != w.Count)
		{
			throw new NotImplementedException();
		}
		_items.Clear();
		_maxWeight = 0f;
		IEnumerator<T> enumerator = l.GetEnumerator();
		IEnumerator<float> enumerator2 = w.GetEnumerator();
		while (enumerator.MoveNext() && enumerator2.MoveNext())
		{
			_items.Add(new WeightedListItem(enumerator.Current, enumerator2.Current));
			_maxWeight += enumerator2.Current;
		}
		Sort();
	}

	/// <summary>
	/// Assigns weights by position and recomputes the total. A count mismatch is ignored, and the
	/// list is not re-sorted.
	/// </summary>
	public void SetWeights(List<float> weights)
	{
		if (weights.Count == _items.Count)
		{
			_maxWeight = 0f;
			for (int i = 0; i < _items.Count; i++)
			{
				_items[i].weight = weights[i];
				_maxWeight += weights[i];
			}
		}
	}

	private void Sort()
	{
		// The difference is truncated to int, so weights less than 1 apart, such as 2.5 and 2.1,
		// compare equal and their order between them is not fixed.
		_items.Sort((WeightedListItem x, WeightedListItem y) => (int)(y.weight - x.weight));
	}

	public void AddItem(T i, float w)
	{
		// Non-positive weights are ignored, so such items never enter the list.
		if (w > 0f)
		{
			_items.Add(new WeightedListItem(i, w));
			_maxWeight += w;
			Sort();
		}
	}

	public void SetItem(T i, float w)
	{
		WeightedListItem weightedListItem = _items.Find((WeightedListItem x) => x.item.Equals(i));
		if (weightedListItem != null)
		{
			// Adjusts the total by the change: an old weight of 3 and a new weight of 5 add 2.
			// Only the first matching item changes, and the list is not re-sorted.
			_maxWeight += w - weightedListItem.weight;
			weightedListItem.weight = w;
		}
	}

	public void RemoveItem(T i)
	{
		if (_items != null && _items.Count != 0)
		{
			int num = _items.FindIndex((WeightedListItem x) => x.item.Equals(i));
			if (num != -1)
			{
				_maxWeight -= _items[num].weight;
				_items.RemoveAt(num);
			}
		}
	}

	public List<T> Items()
	{
		return _items.ConvertAll((WeightedListItem x) => x.item);
	}

	public List<float> Weights()
	{
		return _items.ConvertAll((WeightedListItem x) => x.weight);
	}

	public T GetRandom(Predicate<WeightedListItem> filter = null)
	{
		if (_maxWeight <= 0f)
		{
			return default(T);
		}
		List<WeightedListItem> list = _items;
		float num = _maxWeight;
		int i = 0;
		if (filter != null)
		{
			list = _items.FindAll(filter);
			num = 0f;
			i = 0;
			for (; i < list.Count; i++)
			{
				num += list[i].weight;
			}
		}
		if (list.Count <= 0 || num <= 0f)
		{
			return default(T);
		}
		// Subtracts weights until the roll is used up. Example: weights 5, 3, 2 and a roll of 6: 6
		// minus 5 is 1, then 1 minus 3 is -2, so the second item is chosen. A roll of exactly 0
		// returns the first item.
		float num2 = UnityEngine.Random.Range(0f, num);
		for (i = 0; num2 > 0f; i++)
		{
			// Covers float rounding that leaves a positive remainder after every weight is
			// subtracted; the last item is returned then.
			if (i == list.Count)
			{
				return list[list.Count - 1].item;
			}
			num2 -= list[i].weight;
		}
		return list[Math.Max(i - 1, 0)].item;
	}

	public WeightedList<T> Clone()
	{
		WeightedList<T> weightedList = new WeightedList<T>();
		// Copies the list and the item objects, so SetItem or SetWeights on one list
		// does not change weights seen by the other.
		weightedList._items = _items.ConvertAll((WeightedListItem x) => new WeightedListItem(x.item, x.weight));
		weightedList._maxWeight = _maxWeight;
		return weightedList;
	}

	public void MergeWith(WeightedList<T> other)
	{
		// Shares item objects with other.
		_items.AddRange(other._items);
		// Recomputes the total from every item. An item present in both lists appears twice, and
		// both of its weights count.
		_maxWeight = 0f;
		_items.ForEach(delegate(WeightedListItem x)
		{
			_maxWeight += x.weight;
		});
		Sort();
	}
}
