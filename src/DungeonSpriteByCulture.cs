/*
 * At start, swaps this object's sprite for the one matching the current room's culture.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonSpriteByCulture : MonoBehaviour
{
    public List<Sprite> sprites;

    void Start()
    {
        if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
        {
            // The culture value is capped at the last index, so value 5 with 3 sprites picks index
            // 2. An empty list gives -1, which the count check skips.
            int index = Mathf.Min(sprites.Count - 1, (int)DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);

            if (sprites.Count > 0)
            {
                GetComponent<SpriteRenderer>().sprite = sprites[index];
            }
        }
    }
}
