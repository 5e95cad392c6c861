/*
 * A click reports this button's culture to the editor's OnCultureChanged.
 */
using UnityEngine;

public class RoomEditorCultureButton : MonoBehaviour {
    public ItemMaster.Culture culture;

    public DungeonRoomEditorGUI roomEditor;

    public void OnButtonClick () {
        roomEditor.OnCultureChanged (culture);
    }
}
