/*
 * Base digging agent: a grid position, the generator set by Init, and the isDead flag
 * IterateMinners checks.
 */
using UnityEngine;

public class Miner
{
    public bool isDead;
    public Vector2 currentPosition;
    public CaveGenerator generator;

    public virtual void ConsumeMovement()
    {
    }

    public virtual void Die()
    {
        isDead = true;
    }

    public virtual void Init(CaveGenerator generator)
    {
        this.generator = generator;
    }
}
