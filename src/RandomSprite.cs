/*
 * In Awake, gives the SpriteRenderer the sprite that GetRandom returns from the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomSprite : MonoBehaviour {
    public List<Sprite> sprites;
    SpriteRenderer render;
    
    void Awake () {
        render = GetComponent<SpriteRenderer>();
        render.sprite = sprites.GetRandom();
	}
}
