/*
 * Returns the corrupted door prefab for a culture, indexing by culture value minus one, so value 1
 * yields the first entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonPrefabRegister : MonoBehaviour
{
    public List<GameObject> corruptedDoors;
    public GameObject GetCorruptedDoor(ItemMaster.Culture culture)
    {
        return corruptedDoors[(int)culture - 1];
    }
}
