/*
 * A click hands this button, which names a prefab, to the editor's OnPrefabSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorPrefabButton : MonoBehaviour {
    public string prefabName;
    public Image image;

    public DungeonRoomEditorGUI editor;

    public void OnButtonclick () {
        editor.OnPrefabSelected (this);
    }
}
