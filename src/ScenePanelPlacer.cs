/*
 * At Start, moves each listed canvas object under the GUI manager's "Panels" child and stretches
 * it to fill that parent. It then runs Init on every Panel inside it, and destroys the objects
 * when this component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenePanelPlacer : MonoBehaviour
{
	public List<GameObject> canvasObjects;

	void Start()
	{
		for (int i = 0; i < canvasObjects.Count; i++)
		{
			var go = canvasObjects[i];
			go.transform.SetParent(GUIManager.Instance.content.Find("Panels"), false);

			var rect = go.GetRectTransform();
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.anchoredPosition = Vector2.zero;
			rect.sizeDelta = Vector2.zero;

			var comps = go.GetComponentsInChildren<Panel>();
			foreach (var comp in comps)
				comp.Init();
		}
	}

	void OnDestroy()
	{
		for (int i = 0; i < canvasObjects.Count; i++)
		{
			Destroy(canvasObjects[i]);
		}
	}

}
