/*
 * OpenDoorEyes swaps the door art's sprite for the opened-eyes sprite.
 */
using UnityEngine;

public class PrototypeBossRoomDoor : MonoBehaviour {

    public Sprite openedEyesSprite;
    public GameObject levelDoorArt;

    public void OpenDoorEyes() {
        this.levelDoorArt.GetComponent<SpriteRenderer>().sprite = openedEyesSprite;
    }

}
