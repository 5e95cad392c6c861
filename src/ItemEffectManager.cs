/*
 * Picks random effect prefabs for chests. Init sorts effectPrefabs into one weighted list per
 * chest type: each list holds one group per evilness level of the prefab's InventorySlotAction,
 * weighted by a per-chest probability array read from Constants. GetRandomEffect draws a group by
 * its weight, then draws an effect from that group. The tables must exist before GetRandomEffect
 * runs, and the Instance getter builds them the first time it finds the scene's component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemEffectManager : MonoBehaviour {

    private static ItemEffectManager _instance;
    public static ItemEffectManager Instance
    {
        get
        {
            // On first access, this finds the scene component and builds its tables. Later
            // accesses reuse the cached component.
            if (_instance == null)
            {
                _instance = FindObjectOfType<ItemEffectManager>();
                _instance.Init();
            }

            return _instance;
        }
        private set {}
    }
    public List<Effect> effectPrefabs;

    private List<WeightedList<List<Effect>>> _prefabsByChestAndEvilness;

    public void Init()
    {
        _prefabsByChestAndEvilness = new List<WeightedList<List<Effect>>>();
        // Builds one entry per chest type, from 0 up to PURPLE, so each list index equals
        // (int)chestType, which GetRandomEffect relies on.
        for (int j = 0; j <= (int)Chest.chestType.PURPLE; ++j)
        {
            float[] probabilities;
            switch ((Chest.chestType)j)
            {
                case Chest.chestType.WOOD:
                    probabilities = Constants.GetFloatArray("woodChestItemEffectProbabilities");
                    break;
                case Chest.chestType.IRON:
                    probabilities = Constants.GetFloatArray("ironChestItemEffectProbabilities");
                    break;
                case Chest.chestType.GOLD:
                    probabilities = Constants.GetFloatArray("goldChestItemEffectProbabilities");
                    break;
                case Chest.chestType.BLUE:
                    probabilities = Constants.GetFloatArray("goldChestItemEffectProbabilities");
                    break;
                case Chest.chestType.PURPLE:
                    probabilities = Constants.GetFloatArray("magicChestItemEffectProbabilities");
                    break;
                default:
                    probabilities = new float[1];
                    break;

            }
            WeightedList<List<Effect>> options = new WeightedList<List<Effect>>();
            // Position i in probabilities is matched against evil cast to int. For example, {0.7,
            // 0.3, 0} gives group 0 weight 0.7, group 1 weight 0.3, and group 2 an empty group
            // with weight 0.
            for (int i = 0; i < probabilities.Length; i++)
            {
                if (probabilities[i] > 0)
                {
                    List<Effect> options2 = effectPrefabs.FindAll(x => x != null && x.GetComponent<InventorySlotAction>() && (int)x.GetComponent<InventorySlotAction>().evil == i);
                    options.AddItem(options2, probabilities[i]);
                }
                else
                {
                    // The zero-weight empty group keeps every later index aligned with its
                    // evilness level.
                    options.AddItem(new List<Effect>(), 0);
                }
            }

            this._prefabsByChestAndEvilness.Add(options);
        }
    }

    public GameObject GetRandomEffect(Chest.chestType type)
    {
        Effect res = this._prefabsByChestAndEvilness[(int)type].GetRandom().GetRandom();
        // Unity's implicit bool conversion turns a null or destroyed effect into a null result.
        return res ? res.gameObject : null;
    }
}
