/*
 * Passes collisions of the desert boss head on to the boss. Touching a level boundary, enemy
 * boundary or risen obstacle ends the boss's charge movement and plays the crash effect. Touching
 * a breakable enemy deals it the boss's strength as damage. The trigger path also vibrates and
 * checks crashEffect for null.
 */
using UnityEngine;

public class DesertBossHead : MonoBehaviour
{
    public DesertBossBehaviour desertBoss;
    public ParticleSystem crashEffect;
    private int mask;

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.layer == LayerMask.NameToLayer("LevelBoundary") || coll.gameObject.layer == LayerMask.NameToLayer("EnemyBoundary") || coll.gameObject.layer == LayerMask.NameToLayer("RisenObstacle"))
        {
            desertBoss.EndChargeMovement();
            crashEffect.Play();
        }
        else if (coll.collider.tag == "HardEnemy" || coll.collider.tag == "SoftEnemy")
        {
            Enemy otherEnemy = coll.collider.GetComponent<Enemy>();
            // Only BreakableObject enemies take damage; other hard or soft enemies are ignored.
            if (otherEnemy && otherEnemy is BreakableObject)
                otherEnemy.DealDamageToEnemy(desertBoss.enemy.enemyStats.strength, null, false);
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary") || collision.gameObject.layer == LayerMask.NameToLayer("EnemyBoundary") || collision.gameObject.layer == LayerMask.NameToLayer("RisenObstacle"))
        {
            desertBoss.EndChargeMovement();

            if (crashEffect)
                crashEffect.Play();

            desertBoss.VibrateOnNajaAttack();
        }

        // This is not an else branch, so a collider that matches both checks gets both effects.
        if (collision.tag == "HardEnemy" || collision.tag == "SoftEnemy")
        {
            Enemy otherEnemy = collision.GetComponent<Enemy>();
            if (otherEnemy && otherEnemy is BreakableObject)
                otherEnemy.DealDamageToEnemy(desertBoss.enemy.enemyStats.strength, null, false);
        }
    }
}
