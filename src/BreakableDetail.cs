/*
 * Decorative prop that breaks once: it swaps to a broken sprite, moves to a lower sorting layer,
 * plays its particles and a sound, and disables its trigger. It breaks when touched by anything
 * with one of the listed tags, or at Start with probability destroyAtStartProb.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class BreakableDetail : MonoBehaviour
{
    public Sprite breakSprite;
    public SpriteRenderer render;
    public List<ParticleSystem> particles;
    public BoxCollider2D trigger;
    public string breakableSound;
    private bool isBroken = false;
    public float destroyAtStartProb;
    void Start()
    {
        render.flipX = Random.Range(0f, 1f) > 0.5f ? true : false;
        // A value of 0 never pre-breaks the prop and 1 always does.
        if (Random.Range(0f, 1f) < destroyAtStartProb)
        {
            PlayBreakAnimation();
        }
    }

    void OnEnable()
    {
        if (isBroken)
        {
            foreach (ParticleSystem p in particles)
            {
                if (p != null)
                {
                    // When a broken prop is re-enabled, its particles restart and advance one
                    // second so they show a settled state rather than replaying the burst.
                    p.Simulate(1, false, true);
                }
            }
        }
    }

    private void PlayBreakAnimation()
    {
        PlayBreakSound();

        isBroken = true;
        // flipX is saved and restored around the sprite swap so the broken sprite keeps the random
        // mirroring.
        bool f = render.flipX;
        render.sprite = breakSprite;
        render.sortingLayerName = "LowerDefault";
        render.flipX = f;
        foreach (ParticleSystem p in particles)
        {
            if (p != null)
            {
                p.Play();
            }
        }
        // With the trigger off, no further contact can call PlayBreakAnimation again.
        trigger.enabled = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player" || collision.tag == "SoftEnemy" || collision.tag == "HardEnemy" || collision.tag == "EnemyProjectile" || collision.tag == "Item" || collision.tag == "Shield" || collision.tag == "ShortSword" || collision.tag == "BigSword" || collision.tag == "Spear" || collision.tag == "Gloves" || collision.tag == "PlayerProjectile")
        {
            PlayBreakAnimation();
        }
    }

    void PlayBreakSound()
    {
        MasterAudio.PlaySound(breakableSound);
    }
}
