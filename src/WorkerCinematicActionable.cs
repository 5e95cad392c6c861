/*
 * Lets the player talk to a worker during a town cinematic. The instant action shows the localized
 * talk prompt and is blocked until isActive is set, and OnWillInteract forwards the interaction to
 * townCinematics. Long-press queries throw NotSupportedException.
 */
using EvsaLin.Languages.I2;
using UnityEngine;

public class WorkerCinematicActionable : MonoBehaviour, IActionable
{
    public TownCinematics townCinematics;
    public bool isActive = false;

    public void OnWillInteract()
    {
        townCinematics.OnWorkerInteract();
    }

	public bool IsInstantActionBlocked()
    {
		return !isActive;
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        throw new System.NotSupportedException();
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new System.NotSupportedException();
    }
}
