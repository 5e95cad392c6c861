/*
 * A UI button for one room entry. Setting originalName also updates its label, and a click hands
 * this button to the editor's OnRoomSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class DungeonRoomEditorButton : MonoBehaviour {
    private string _originalName;

    public DungeonRoomInfo roomInfo;

    public Text textHolder;

    public string originalName {
        get { return _originalName; }
        set { _originalName = value; textHolder.text = value;}
    }

    public DungeonRoomEditorGUI editor;

    public void OnButtonClick () {
        editor.OnRoomSelected (this);
    }
}
