/*
 * A click hands this button, with its DungeonTile and image, to the editor's OnObstacleSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorObstacleButton : MonoBehaviour {
    public DungeonRoomInfo.DungeonTile tile;
    public DungeonRoomEditorGUI editor;
    public Image image;

    public void OnButtonClick () {
        editor.OnObstacleSelected (this);
    }
}
