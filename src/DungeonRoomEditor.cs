/*
 * Edits a room's obstacle layout as a flat integer grid and draws it with gizmos. OnClick turns a
 * point measured from the room centre into a cell and writes the current mode's value into it, or
 * NONE's value when clearing. ChangeMode steps the mode and wraps around at both ends. OnClick and
 * OnDrawGizmos both create the grid on first use with gridSlicesX * gridSlicesY cells, and both
 * address cell (x, y) as x + gridSlicesX * y.
 */
using UnityEngine;

public class DungeonRoomEditor : MonoBehaviour {
    [SerializeField]
    public DungeonRoomGenerator.EditionMode mode;

    public DungeonRoom room;

    public void GetMiddleDetailFromGrid () {
        room.GetMiddleDetailFromGrid ();
    }

    public void OnClick (float currentX, float currentY, bool value) {
        if (room.obstaclesGrid.Length == 0) {
            room.obstaclesGrid = new int[room.gridSlicesX * room.gridSlicesY];
        }

        float width = Constants.GetFloat ("tileSize");
        float height = Constants.GetFloat ("tileSize");

        Vector3 pos = Vector3.one;
        // Adding half the grid width moves the centre-based point to the grid's left edge before
        // dividing. With 10 slices of 32, x = -150 gives floor(10 / 32) = column 0, and x = 170
        // gives column 10, which the bounds check below rejects.
        pos.x = Mathf.Floor ((currentX + room.gridSlicesX * width / 2) / width);
        pos.y = Mathf.Floor ((currentY + room.gridSlicesY * height / 2) / height);
        if (pos.x < 0 || pos.x >= room.gridSlicesX || pos.y < 0 || pos.y >= room.gridSlicesY) {
            return;
        }

        room.obstaclesGrid[(int)pos.x + room.gridSlicesX * (int)pos.y] = value ? (int)mode : (int)DungeonRoomGenerator.EditionMode.NONE;
    }

    public void ChangeMode (float incremment) {
        // The float step is cast to int, which truncates toward zero, so 0.9 moves nothing and
        // -1.5 moves back one. With five enum names, stepping -1 from 0 gives -1, which becomes 4
        // once the count is added; stepping +1 from 4 gives 5 % 5 = 0. The result is cast back by
        // position, so the wrap lines up with the enum only when its values run from 0 to count-1.
        int i = (int)mode + (int)incremment;
        if (i < 0) {
            i += System.Enum.GetNames (typeof (DungeonRoomGenerator.EditionMode)).Length;
        }
        mode = (DungeonRoomGenerator.EditionMode) (i % System.Enum.GetNames (typeof (DungeonRoomGenerator.EditionMode)).Length);
    }

    private void OnDrawGizmos () {
        if (room != null) {
            if (room.obstaclesGrid.Length == 0) {
                room.obstaclesGrid = new int[room.gridSlicesX * room.gridSlicesY];
            }

            float tileSize = Constants.GetFloat ("tileSize");
            // Room size is cut down to a whole number of tiles: a width of 330 with tiles of 32
            // loses 330 % 32 = 10 and becomes 320.
            float roomWidth = room.roomFloorWidth - (room.roomFloorWidth % tileSize);
            float roomHeight = room.roomFloorHeight - (room.roomFloorHeight % tileSize);

            Gizmos.color = new Color (1, 1, 1, 0.5f);
            DrawGizmoGrid (new Rect (-roomWidth * 0.5f, -roomHeight * 0.5f, roomWidth, roomHeight), room.gridSlicesX, room.gridSlicesY);

            Gizmos.color = new Color (1, 0, 0, 0.5f);
            for (int i = 0; i < room.gridSlicesX; i++) {
                for (int j = 0; j < room.gridSlicesY; j++) {
                    Vector3 pos = new Vector3 (i * tileSize - roomWidth * 0.5f + tileSize * 0.5f, j * tileSize - roomHeight * 0.5f + tileSize * 0.5f);
                    int dat = room.obstaclesGrid[i + j * room.gridSlicesX];
                    // Codes 1 to 4 pick red, blue, green or yellow. Any other nonzero code is
                    // drawn in whatever color the previous cell left set.
                    if (dat != 0) {
                        if (dat == 1) {
                            Gizmos.color = new Color (1, 0, 0, 0.5f);
                        }

                        if (dat == 2) {
                            Gizmos.color = new Color (0, 0, 1, 0.5f);
                        }

                        if (dat == 3) {
                            Gizmos.color = new Color (0, 1, 0, 0.5f);
                        }

                        if (dat == 4) {
                            Gizmos.color = new Color (1, 1, 0, 0.5f);
                        }
                        Gizmos.DrawCube (pos, Vector3.right * tileSize + Vector3.up * tileSize);
                    }
                }
            }
        }
    }

    void DrawGizmoGrid (Rect area, int sliceX, int sliceY) {
        float tileSizeX = area.width / sliceX;
        float tileSizeY = area.height / sliceY;

        // Using <= draws slice count plus one lines, so both outer edges of the area appear.
        for (int i = 0; i <= sliceX; i++) {
            float posX = area.x + i * tileSizeX;
            Gizmos.DrawLine (new Vector3 (posX, area.y), new Vector3 (posX, area.y + area.height));
        }

        for (int j = 0; j <= sliceY; j++) {
            float posY = area.y + j * tileSizeY;
            Gizmos.DrawLine (new Vector3 (area.x, posY), new Vector3 (area.x + area.width, posY));
        }
    }
}
