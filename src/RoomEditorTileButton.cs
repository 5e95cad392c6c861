/*
 * One tile of the editor grid, with separate enemy and obstacle images. Start puts its child
 * canvas on sorting order 1 and builds the transparent color that Clear uses to hide both images.
 * Each setter shows its sprite in white at native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomEditorTileButton : MonoBehaviour {
    public int index;
    public Image enemyImage, obstacleImage;
    public DungeonRoomEditorGUI editor;

    Color transparent;

    private void Start () {
        var canvas = GetComponentInChildren<Canvas> ();
        canvas.overrideSorting = true;
        canvas.sortingOrder = 1;

        transparent = new Color (1, 1, 1, 0);
    }

    public void Clear () {
        enemyImage.sprite = null;
        enemyImage.color = transparent;

        obstacleImage.sprite = null;
        obstacleImage.color = transparent;
    }

    public void SetEnemySprite (Sprite s) {
        enemyImage.sprite = s;
        enemyImage.color = Color.white;
        enemyImage.SetNativeSize ();
    }

    public void SetObstacleSprite (Sprite s) {
        obstacleImage.sprite = s;
        obstacleImage.color = Color.white;
        obstacleImage.SetNativeSize ();
    }
}
