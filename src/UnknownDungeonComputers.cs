/*
 * Fires the ComputerInteract audio event at computerSound on Interact.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class UnknownDungeonComputers : MonoBehaviour {

    public Transform computerSound;


    public void Interact() {
        MasterAudio.FireCustomEvent("ComputerInteract", computerSound);
    }
}
