/*
 * Asset holding a serialized, ordered list of animations plus a name lookup built from it. The
 * dictionary is not serialized, so OnEnable rebuilds it on every load. The rebuild skips null
 * entries and keeps the first entry for a repeated name. Count and the int indexer read the list,
 * while the string indexer and TryGetValue read the lookup and give null or false on a miss.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Scriptables/SpriteAnimationDataCollection")]
public class SpriteAnimationDataCollection: ScriptableObject
{
    [SerializeField]
    List<SpriteAnimationData> animations = new List<SpriteAnimationData>();

    Dictionary<string, SpriteAnimationData> _index = new Dictionary<string, SpriteAnimationData>();

    public int Count
    {
        get
        {
            return animations.Count;
        }
    }

    public SpriteAnimationData this[string key]
    {
        get
        {
            if (_index.ContainsKey(key)) return _index[key];
            return null;
        }
    }

    public SpriteAnimationData this[int i]
    {
        get
        {
            return animations[i];
        }
    }

    /// <summary>
    /// A negative index appends the animation. Its name must not already be in the lookup, because
    /// Dictionary.Add throws on a repeated key.
    /// </summary>
    public void Add(SpriteAnimationData animation, int index = -1)
    {
        if (index >= 0)
        {
            animations.Insert(index, animation);
        }
        else
        {
            animations.Add(animation);
        }
        _index.Add(animation.name, animation);
    }

    /// <summary>
    /// Changes only the list; the name lookup keeps its old entry until OnEnable rebuilds it.
    /// </summary>
    public void Set(SpriteAnimationData anim, int index)
    {
        animations[index] = anim;
    }

    /// <summary>
    /// Reads the name before removing the entry, because the removal shifts the later entries down.
    /// </summary>
    public void RemoveAt(int index)
    {
        _index.Remove(animations[index].name);
        animations.RemoveAt(index);
    }

    public bool TryGetValue(string key, out SpriteAnimationData animation)
    {
        if (_index.ContainsKey(key))
        {
            animation = _index[key];
            return true;
        }
        animation = null;
        return false;
    }

    void OnEnable()
    {
        _index.Clear();
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i])
            {
                if (!_index.ContainsKey(animations[i].name))
                {
                    _index.Add(animations[i].name, animations[i]);
                }
            }
        }
    }
}
