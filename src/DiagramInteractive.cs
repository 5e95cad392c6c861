/*
 * Interactable that opens the diagram panel and shows a warning marker until the diagram has been
 * read.
 */
using EvsaLin.Languages.I2;
using UnityEngine;

public class DiagramInteractive : MonoBehaviour, IActionable
{
    public GameObject WarningSignal;

	void Start()
    {
        // The marker starts visible unless the defeated-boss culture is Developer.
        WarningSignal.SetActive(GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer);
	}
    
    public void ShowDiagram()
    {
        WarningSignal.SetActive(false);
        GUIManager.Instance.GoToDiagramPanel();
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_READ");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        // Blocked while any inventory is open.
        return GUIManager.Instance.currentInventory != null;
    }

    public bool IsLongPressedActionBlocked()
    {
        return false;
    }
}
