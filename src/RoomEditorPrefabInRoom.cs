/*
 * A placed prefab marker tied to one PrefabSpawn record. It can follow the mouse until a click
 * drops it, take typed X and Y values, open its info panel, or ask the editor to delete it. Each
 * change is reported back to the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorPrefabInRoom : MonoBehaviour {
    public DungeonRoomEditorGUI editor;
    public string prefabInRoomName;
    public Image image;
    public Button button;
    public DungeonRoomInfo.PrefabSpawn info;
    public RectTransform infoHolder;
    public RectTransform rTransform;
    public InputField X, Y;

    public bool isSpawning = false;

    void Awake () {
        rTransform = this.GetComponent<RectTransform> ();
    }

    public void OnDelete () {
        editor.OnDeletedPrefabInRoom (this);
    }

    public void OnPositionChanged () {
        // An empty field keeps the current coordinate. Text that is not a number makes
        // Convert.ToSingle throw a FormatException before the editor is notified.
        info.position = new Vector2 (
            string.IsNullOrEmpty (X.text) ? info.position.x : System.Convert.ToSingle (X.text),
            string.IsNullOrEmpty (Y.text) ? info.position.y : System.Convert.ToSingle (Y.text));
        editor.OnPrefabInRoomPositionChangedFromText (this);
    }

    public void OnButtonClick () {
        infoHolder.gameObject.SetActive (true);
    }

    public void Update () {
        if (isSpawning) {
            image.rectTransform.position = Input.mousePosition;
        }

        // The marker drops on the frame the left button goes down, at the mouse position set just
        // above.
        if (isSpawning && Input.GetKeyDown (KeyCode.Mouse0)) {
            isSpawning = false;
            OnSpawnFinished ();
        }
    }

    private void OnSpawnFinished () {
        editor.OnPrefabInRoomPositionChanged (this);
    }

    internal void SetSpawnMode () {
        isSpawning = true;
    }
}
