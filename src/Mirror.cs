/*
 * Shows a reflection of the hero while the player stands inside the mirror's 2D trigger. Entering
 * enables the reflection renderer, each Update copies the hero's current sprite onto it and
 * positions it, and leaving hides it again.
 */
using EvsaLin.Languages;
using DG.Tweening;
using UnityEngine;

public class Mirror : MonoBehaviour
{
    private SpriteRenderer mirrorRender;
    public SpriteRenderer willReflection;
    public float offset = -16;
    private HeroMerchant heroMerchant;
    private bool isWillInside;

    // Use this for initialization
    void Start()
    {
        heroMerchant = HeroMerchant.Instance;
        // Despite its name, this holds the hero's own renderer, which is the sprite source.
        mirrorRender = heroMerchant.heroMerchantController.heroMerchantArt.GetComponentInChildren<SpriteRenderer>();
    }

    void Update()
    {
        if (isWillInside)
        {
            willReflection.sprite = mirrorRender.sprite;
            // Placed at the hero's position plus down × offset; with the default of -16 this puts
            // it 16 units above the hero.
            willReflection.transform.position = this.heroMerchant.transform.position + Vector3.down * offset;

        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {

        {
            if (collision.gameObject.tag == "Player")
            {
                willReflection.gameObject.SetActive(true);
                isWillInside = true;
            }
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        {
            if (collision.gameObject.tag == "Player")
            {
                willReflection.gameObject.SetActive(false);
                isWillInside = false;
            }
        }
    }
}
