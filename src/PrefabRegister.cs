/*
 * Keeps a list of prefabs filled in the inspector and serves them by name through a scene
 * singleton found on demand. The first Instance access searches the scene and clears null and
 * repeated entries from the list. OnDestroy drops the cached instance, so the next access searches
 * the scene again. The component also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PrefabRegister : MonoBehaviour
{
    public static PrefabRegister Instance
    {
        get
        {
            if (_instance  == null)
            {
                _instance = FindObjectOfType<PrefabRegister>();
                _instance.RemoveNullReferences();
            }
            return _instance;
        }
        private set { _instance = value; }
    }
    private static PrefabRegister _instance;

    public List<GameObject> prefabs;

    #region Public Enemies
    /// <summary>
    /// Matching ignores spaces on both sides, so "Big Rock" finds a prefab named BigRock. The first
    /// match in list order wins; a miss logs a warning and returns null.
    /// </summary>
    public GameObject GetPrefabByName(string prefabName)
    {
        prefabName = prefabName.Replace(" ", string.Empty);

        GameObject prefab = prefabs.Find(x => x.name.Replace(" ", string.Empty) == prefabName);
        if (prefab == null)
        {
            Debug.LogWarning("Prefab with name " + prefabName + " not registered. Returning NULL.");
        }
        return prefab;
    }

    #endregion
    #region Utils
    
    /// <summary>
    /// Keeps the first occurrence of each prefab in list order and logs each later copy.
    /// </summary>
    [ContextMenu("Remove Null References And Repeated")]
    public void RemoveNullReferences()
    {
        //Remove null references
        prefabs.RemoveAll(x => x == null);

        //Remove repeated
        List<GameObject> onlyOnes = new List<GameObject>();
        foreach (var prefab in prefabs)
        {
            if (onlyOnes.Find(x => x == prefab) == null)
            {
                onlyOnes.Add(prefab);
            }
            else
            {
                Debug.Log(prefab.name + " was repeated.");
            }
        }
        prefabs = onlyOnes;
    }
    #endregion
    #region MonoBehaviour
    void OnDestroy()
    {
        if (this == _instance)
        {
            _instance = null;
        }
    }
    #endregion
}
