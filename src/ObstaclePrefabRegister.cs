/*
 * Loads dungeon obstacle prefabs from Resources, either from a folder named after the Culture enum
 * value or from the shared Common folder. Example: Culture.Tech reads
 * DungeonGeneration/Obstacles/Tech. A missing asset yields null and a missing folder yields an
 * empty array.
 */
using static ItemMaster;
using UnityEngine;

public class ObstaclePrefabRegister
{
    public static GameObject[] GetObstacles(Culture culture)
    {
        return Resources.LoadAll<GameObject>(string.Format("DungeonGeneration/Obstacles/{0}", culture.ToString()));
    }
    public static GameObject[] GetCommonObstacles()
    {
        return Resources.LoadAll<GameObject>(string.Format("DungeonGeneration/Obstacles/Common"));
    }

    public static GameObject GetObstacleByName(Culture culture, string name)
    {
        return Resources.Load<GameObject>(string.Format("DungeonGeneration/Obstacles/{0}/{1}", culture.ToString(), name));
    }
    public static GameObject GetCommonObstacleByName(string name)
    {
        return Resources.Load<GameObject>(string.Format("DungeonGeneration/Obstacles/Common/{0}", name));
    }
}
