/*
 * Loads enemy prefabs and their sprite animations from Resources folders chosen by a Culture
 * value. Each culture maps to one folder under Enemies, and Tech maps to the Tesla folder. Unknown
 * and Developer widen the search to every culture folder plus Unknown. On a miss, Resources.Load
 * yields null and LoadAll an empty array, so name lookups return null and list lookups return an
 * empty list. The static methods hold no state and can be called in any order.
 */
using static ItemMaster;
using System.Collections.Generic;
using UnityEngine;

public class EnemiesPrefabRegister
{
    /// <summary>
    /// Builds a new list on each call, so callers may change it freely. A culture with no case here
    /// yields an empty list. For Unknown or Developer the list holds the enemies of the Golem,
    /// Forest, Desert, Tesla and Unknown folders, in that order.
    /// </summary>
    public static List<GameObject> GetEnemiesByCulture(Culture culture)
    {
        List<GameObject> ens = new List<GameObject>();
        switch (culture)
        {
            case Culture.Golem:
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Golem")));
                break;
            case Culture.Forest:
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Forest")));
                break;
            case Culture.Desert:
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Desert")));
                break;
            case Culture.Tech:
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Tesla")));
                break;
            // Unknown has no statements of its own and falls through into Developer's case, so
            // both load all five folders.
            case Culture.Unknown:
            case Culture.Developer: //ALL
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Golem")));
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Forest")));
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Desert")));
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Tesla")));
                ens.AddRange(Resources.LoadAll<GameObject>(string.Format("Enemies/Unknown")));
                break;
        }
        return ens;
    }

    /// <summary>
    /// Returns the prefab at Enemies/&lt;folder&gt;/&lt;name&gt;, or null when it is not found or
    /// the culture has no case here.
    /// </summary>
    public static GameObject GetEnemyByName(Culture culture, string name)
    {
        GameObject result = null;

        switch (culture)
        {
            case Culture.Golem:
                result = Resources.Load<GameObject>(string.Format("Enemies/Golem/{0}", name));
                break;
            case Culture.Forest:
                result = Resources.Load<GameObject>(string.Format("Enemies/Forest/{0}", name));
                break;
            case Culture.Desert:
                result = Resources.Load<GameObject>(string.Format("Enemies/Desert/{0}", name));
                break;
            case Culture.Tech:
                result = Resources.Load<GameObject>(string.Format("Enemies/Tesla/{0}", name));
                break;
            // Searches the folders in a fixed order and stops at the first hit, because Unity's
            // bool conversion treats a missing asset as false. Example: a name present under both
            // Forest and Tesla resolves to the Forest prefab.
            case Culture.Unknown:
                result = Resources.Load<GameObject>(string.Format("Enemies/Golem/{0}", name));
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Forest/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Desert/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Tesla/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Unknown/{0}", name));
                }
                break;
            // Uses the same search order as Unknown, so both cases return the same prefab for any
            // name.
            case Culture.Developer: //ALL
                result = Resources.Load<GameObject>(string.Format("Enemies/Golem/{0}", name));
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Forest/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Desert/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Tesla/{0}", name));
                }
                if (!result)
                {
                    result = Resources.Load<GameObject>(string.Format("Enemies/Unknown/{0}", name));
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Animations live under Enemies/Animations/&lt;folder&gt;. Unlike the prefab lookups, Unknown
    /// reads only its own folder here, and Developer has no case, so it returns null.
    /// </summary>
    public static SpriteAnimationData GetEnemyAnimation(Culture culture, string name)
    {
        SpriteAnimationData result = null;

        switch (culture)
        {
            case Culture.Golem:
                result = Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Golem/{0}", name));
                break;
            case Culture.Forest:
                result = Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Forest/{0}", name));
                break;
            case Culture.Desert:
                result = Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Desert/{0}", name));
                break;
            case Culture.Tech:
                result = Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Tesla/{0}", name));
                break;
            case Culture.Unknown:
                result = Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Unknown/{0}", name));
                break;
        }

        return result;
    }

    /// <summary>
    /// Reads from the Common animation folder, which no culture owns.
    /// </summary>
    public static SpriteAnimationData GetCommonEnemyAnimation(string name)
    {
        return Resources.Load<SpriteAnimationData>(string.Format("Enemies/Animations/Common/{0}", name));
    }
}
