/*
 * Loads each listed prefab path from Resources in its own coroutine, instantiates the loaded
 * canvas under the "Panels" child of the GUI content, stretches it to fill that parent and calls
 * Init on every Panel inside it. A shared counter of running loads backs isLoading. Unload, also
 * run from OnDestroy, destroys the canvases that were created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelInstancer : MonoBehaviour
{
    /// <summary>
    /// Resource paths passed to Resources.LoadAsync, one coroutine per entry.
    /// </summary>
    public List<string> canvasPrefabs;

    private List<GameObject> _canvasInstances = new List<GameObject>();
    /// <summary>
    /// Incremented when each LoadCanvas coroutine starts and decremented when it ends, including
    /// when the asset is missing, so isLoading drops back to false once every request has finished.
    /// </summary>
    private int _panelsLoading = 0;
    
    public bool loadOnAwake = true;
    
    /// <summary>
    /// True while any canvas is still loading; it is false
    /// before Load has started any coroutine.
    /// </summary>
    public bool isLoading => _panelsLoading > 0;

    void Awake()
    {
        if (loadOnAwake)
        {
            Load();
        }
    }

    public void Load()
    {
        for (int i = 0; i < canvasPrefabs.Count; i++)
        {
            // All requests start together, so canvases are added to _canvasInstances in the order
            // their loads complete, not necessarily in list order.
            StartCoroutine(LoadCanvas(Resources.LoadAsync(canvasPrefabs[i])));
        }
    }

    IEnumerator LoadCanvas(ResourceRequest resourceRequest)
    {
        _panelsLoading++;
        
        yield return resourceRequest;

        // A null asset skips instantiation but still falls through to the decrement below.
        if (resourceRequest.asset)
        {
            GameObject canvasGO = Instantiate(resourceRequest.asset as GameObject);
            // Passing false keeps the prefab's local transform values rather than its world
            // position.
            canvasGO.transform.SetParent(GUIManager.Instance.content.Find("Panels"), false); // Set parent
            yield return null; // One frame to initialize

            RectTransform rect = canvasGO.GetRectTransform();
            // Anchors at 0 and 1 with zero position and sizeDelta make the canvas fill its parent
            // exactly.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;        
            rect.anchoredPosition = Vector2.zero;        
            rect.sizeDelta = Vector2.zero;        
            
            // Init panels
            Panel[] panels = canvasGO.GetComponentsInChildren<Panel>();
            foreach (var panel in panels)
            {
                panel.Init();
            }
            
            // Add canvas instance
            _canvasInstances.Add(canvasGO);
        }

        _panelsLoading--;
    }
    
    void OnDestroy()
    {
        Unload();
    }

    public void Unload()
    {
        for (int i = 0; i < _canvasInstances.Count; i++)
        {
            // Unity's null check skips canvases already destroyed elsewhere.
            if(_canvasInstances[i])
                Destroy(_canvasInstances[i]);
        }
    }
}
