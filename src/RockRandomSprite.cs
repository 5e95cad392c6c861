/*
 * At Start, picks a sprite from the list for the dungeon level: level 0, level 1, or any other
 * level, which uses the level-2 list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RockRandomSprite : MonoBehaviour {

    public List<Sprite> rockSprites;
    public List<Sprite> rockSpritesLvl1;
    public List<Sprite> rockSpritesLvl2;
    public SpriteRenderer render;
    public bool flip;

    void Start () {
        render.sprite = DungeonManager.Instance.level == 0 ? rockSprites.GetRandom() 
            : DungeonManager.Instance.level == 1 ? rockSpritesLvl1.GetRandom() : rockSpritesLvl2.GetRandom();
        if (flip) {
            // When flip is set, the x scale becomes 1 or -1, so roughly half the rocks are
            // mirrored horizontally.
            transform.localScale = new Vector3(UnityEngine.Random.Range(0f, 1f) > 0.5 ? 1 : -1, 1, 1);
        }
    }
}
