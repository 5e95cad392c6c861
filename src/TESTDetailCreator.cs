/*
 * Builds a single sprite at Start. It places a random detail sprite inside each room rectangle and
 * paints them all onto a transparent texture. Positions and the texture share one scale: one pixel
 * per world unit, with world (0,0) at the texture's center. OnDrawGizmos outlines each room in the
 * Scene view.
 */
using System.Collections.Generic;
using UnityEngine;

public class TESTDetailCreator : MonoBehaviour
{
    public List<Sprite> details;

    public List<Rect> roomPositions;
    /// <summary>
    /// Keyed by the chosen center, so two details at exactly the same position keep only the later
    /// one.
    /// </summary>
    public Dictionary<Vector2, Sprite> detailPositions;

    public int roomHeight;
    public int roomWidth;

    Vector2 _initialPos;

    // Use this for initialization
    void Start()
    {
        detailPositions = new Dictionary<Vector2, Sprite>();
        FillRoomPositionsWithObjects();
    }

    [ContextMenu("Item")]
    void menu()
    {
    }

    void UpdateGizmos()
    {

        Debug.Log("fsdafdsgdfghfgjh " + Input.mousePosition);
        if (Input.GetKeyDown("mouse 0"))
        {
            Debug.Log("DOWN");
        }
        if (Input.GetKeyUp("mouse 0"))
        {
            Debug.Log("UP");
        }

    }

    void FillRoomPositionsWithObjects()
    {
        foreach (var pos in roomPositions)
        {
            Sprite detail = details.GetRandom();
            // Insets the room by half the texture on each side so the whole detail fits. Example:
            // room x 0, width 40 and a 10-pixel-wide texture allow centers from 5 to 35.
            Rect margins = new Rect(pos.x + detail.texture.width / 2f, pos.y + detail.texture.height / 2f, pos.width - detail.texture.width, pos.height - detail.texture.height);
            Vector2 randPos = new Vector2(Random.Range(margins.x, margins.x + margins.width), Random.Range(margins.y, margins.y + margins.height));

            detailPositions[randPos] = detail;
        }

        //tex finale
        Texture2D fin = new Texture2D(roomWidth, roomHeight);

        for (int y = 0; y < fin.height; y++)
        {
            for (int x = 0; x < fin.width; x++)
            {
                fin.SetPixel(x, y, (new Color(0, 0, 0, 0)));
            }
        }
        foreach (var item in detailPositions)
        {
            // Converts the center to the detail's lower-left pixel, shifted by half the room.
            // Example: roomWidth 100 and a 10-wide detail at x 5 give round(5 - 5 + 50) = 50,
            // covering columns 50 to 59.
            int indexX = (int)Mathf.Round(item.Key.x - item.Value.texture.width / 2f + roomWidth / 2f);
            int indexY = (int)Mathf.Round(item.Key.y - item.Value.texture.height / 2f + roomHeight / 2f);


            for (int y = 0; y < item.Value.texture.height; y++)
            {
                for (int x = 0; x < item.Value.texture.width; x++)
                {
                    int globalX = indexX + x;
                    int globalY = indexY + y;

                    // Drops pixels that fall outside the room texture.
                    if (globalX < fin.width && globalX >= 0 && globalY < fin.height && globalY >= 0)
                    {
                        // GetPixel requires the detail textures to be readable.
                        fin.SetPixel(globalX, globalY, (item.Value.texture.GetPixel(x, y)));
                    }
                }
            }

        }

        // Apply uploads the SetPixel changes. Sprite.Create at 1 pixel per unit keeps texture
        // pixels equal to world units.
        fin.Apply();
        fin.filterMode = FilterMode.Point;

        gameObject.AddComponent<SpriteRenderer>().sprite =
            Sprite.Create(fin,
                new Rect(0, 0, fin.width, fin.height),
                new Vector2(0.5f, 0.5f)
                , 1f);
    }

    public void OnDrawGizmos()
    {
        foreach (var pos in roomPositions)
        {
            Gizmos.DrawLine(new Vector3(pos.x, pos.y), new Vector3(pos.x, pos.y + pos.height));
            Gizmos.DrawLine(new Vector3(pos.x, pos.y + pos.height), new Vector3(pos.x + pos.width, pos.y + pos.height));
            Gizmos.DrawLine(new Vector3(pos.x + pos.width, pos.y + pos.height), new Vector3(pos.x + pos.width, pos.y));
            Gizmos.DrawLine(new Vector3(pos.x, pos.y), new Vector3(pos.x + pos.width, pos.y));
        }
    }




}
