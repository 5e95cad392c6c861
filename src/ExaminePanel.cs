/*
 * Shows an item's image, name and description, and takes input 0.1 s after it opens. Any key then
 * gives input back to the origin panel, clears origin and hides this one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ExaminePanel : Panel
{
    public Image imageItem;
    public Text labelItemName;
    public Text labelItemDescription;

    public override void Enable()
    {
        base.Enable();
        gameObject.SetActive(true);
        DOVirtual.DelayedCall(.1f, EnableInput);
    }
    public override void Disable()
    {
        base.Disable();
        gameObject.SetActive(false);      
    }

    Panel origin;

    public override bool OnAnyKeyPressed()
    {
        if(base.OnAnyKeyPressed()){
            // Relies on origin having been set before the key press.
            GUIManager.Instance.currentInventory = origin;
            GUIManager.Instance.panelChangedDuringInput = true;
            origin.receiveInput = true;
            origin = null;
            Disable();
            return true;
        }
        return false;
    }
}
