/*
 * Once SetSpawnMode is called, the image follows the mouse every frame. Releasing the left mouse
 * button ends the mode and calls the editor's OnReleaseEnemyMove.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorEnemyMoveButton : MonoBehaviour
{
    public Image image;
    public DungeonRoomEditorGUI editor;
    public string enemyMoveName;

    public int index = 0;

    bool isSpawning = false;

    public void Update()
    {
        if ( isSpawning ) {
            image.rectTransform.position = Input.mousePosition;
        }

        if (isSpawning && Input.GetKeyUp(KeyCode.Mouse0)) 
        {
            isSpawning = false;
            OnSpawnFinished();
        }
    }

    private void OnSpawnFinished()
    {
        editor.OnReleaseEnemyMove();
    }

    internal void SetSpawnMode()
    {
        isSpawning = true;
    }
}
