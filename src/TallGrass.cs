/*
 * Plays a grass particle effect at the player while they stand in this trigger, and tells the
 * hero's controller when they enter and leave.
 */
using DG.Tweening;
using UnityEngine;

public class TallGrass : MonoBehaviour
{
    public ParticleSystem grassEffectPrefab;
    public Vector3 offset = Vector2.up * 8;

    private ParticleSystem grassEffect;
    private Transform target;
    private HeroMerchant hero;

    private void Awake()
    {
        // Each grass object makes its own effect from the prefab, parented to itself.
        grassEffect = Instantiate(grassEffectPrefab.gameObject, transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
        grassEffect.transform.SetParent(this.transform);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The hero null check handles only the first Player entry until an exit clears it.
        if (collision.tag == "Player" && hero == null)
        {
            this.target = collision.transform;
            hero = collision.GetComponent<HeroMerchant>();
            // The grass tag reaches the controller before OnEnterGrass runs.
            hero.heroMerchantController.grassTag = this.gameObject.tag;
            hero.heroMerchantController.OnEnterGrass();
            grassEffect.transform.position = target.position + offset;
            grassEffect.Play();
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            // Keeps the effect on the target plus offset, 8 units up by default.
            grassEffect.transform.position = target.position + offset;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player" && hero != null)
        {
            grassEffect.Stop();
            hero.heroMerchantController.OnExitGrass();
            hero = null;
        }
    }
}
