/*
 * Animator state behaviour that ties a panel's input flag to one animator state. Entering the
 * state sets receiveInput, and leaving it clears it, so the panel takes input only while the
 * animator is in that state. If no panel is assigned, each transition logs a warning and changes
 * nothing.
 */
using UnityEngine;


public class InventroyPanelOpenState : StateMachineBehaviour
{
    public InventoryPanel inventoryPanel;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (inventoryPanel != null)
        {
            // Handlers on the Panel base return true only while this flag is set.
            inventoryPanel.receiveInput = true;
        }
        else
        {
            Debug.LogWarning("Null Inventory Panel - enabling input");
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        // Clearing the flag on exit means the panel stops taking input as soon as the animator
        // leaves this state, for example during a closing animation.
        if (inventoryPanel != null)
            inventoryPanel.receiveInput = false;
        else
            Debug.LogWarning("Null Inventory Panel - disabling input");
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        if(inventoryPanel != null && !inventoryPanel.receiveInput)
        {
        }
    }

}
