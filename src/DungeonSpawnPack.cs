/*
 * Turns named spawn entries into a prefab plus a spawn point and then instantiates them.
 * DungeonSpawnPack asks each DungeonSpawn to resolve its prefab for a culture and pack type,
 * choosing one random point from its list. The resulting DungeonSpawSelection objects are
 * instantiated by calling Spawn on each.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DungeonSpawSelection
{
    public GameObject prefab;
    public Transform spawnPoint;

    public GameObject Spawn()
    {
        // Spawns only into an empty point. An occupied point logs a message and returns null, so
        // callers must handle null.
        if(spawnPoint.childCount == 0)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            instance.transform.parent = spawnPoint;
            // Resets the local transform so the instance sits exactly on the spawn point with unit
            // scale.
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localScale = Vector3.one;
            return instance;
        }

        Debug.Log("Spawner " + spawnPoint.name + " has already something spawned");
        return null;
    }
}

[System.Serializable]
public class DungeonSpawn
{
    public string prefabName;
    public List<Transform> spawnPoints;

    public DungeonSpawSelection Select(ItemMaster.Culture c, SpawnPacksType t)
    {
        GameObject prefab = null;
      
        switch (t)
        {
            case SpawnPacksType.Obstacles:
                prefab = ObstaclePrefabRegister.GetObstacleByName(c, prefabName);
                if (!prefab)
                {
                    // Obstacles missing from the culture's set fall back to the common obstacle
                    // list under the same name.
                    prefab = ObstaclePrefabRegister.GetCommonObstacleByName(prefabName);
                }
                break;
            case SpawnPacksType.Enemies:
                prefab = EnemiesPrefabRegister.GetEnemyByName(c, prefabName);
                break;
            case SpawnPacksType.Chests:
                prefab = PrefabRegister.Instance.GetPrefabByName(prefabName);
                break;
        }

        // A selection is returned even when lookup fails, with prefab and spawnPoint left null.
        // Any pack type not listed above also ends here.
        DungeonSpawSelection selection = new DungeonSpawSelection();
        if (prefab != null)
        {
            selection.prefab = prefab;
            selection.spawnPoint = spawnPoints.GetRandom();
        }
        else
        {
            Debug.LogError("Prefab with name " + prefabName + " not found for culture "  + c);
        }
            return selection;
    }
}

[System.Serializable]
public class DungeonSpawnPack
{
    [SerializeField] public List<DungeonSpawn> packs;

    public List<DungeonSpawSelection> Select(ItemMaster.Culture culture, SpawnPacksType type)
    {
        List<DungeonSpawSelection> spawnObjects = new List<DungeonSpawSelection>();
        foreach (var pack in packs)
        {
            // Gives one selection per entry, in list order, including unresolved ones.
            spawnObjects.Add(pack.Select(culture, type));
        }

        return spawnObjects;
    }
}
