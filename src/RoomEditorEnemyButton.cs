/*
 * A click hands this button, with its enemy name and image, to the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorEnemyButton : MonoBehaviour {
    public Image image;
    public DungeonRoomEditorGUI editor;
    public string enemyName;

    public void OnButtonClick () {
        editor.OnEnemySelected (this);
    }

}
