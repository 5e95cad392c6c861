/*
 * Runs the boss's force-push: StartPush plays the continuous sparkles and glow trigger once until
 * EndPush clears the flag, and Push knocks players away; radius, mask, force and the alive check
 * all come from the linked boss.
 */
using UnityEngine;

public class GolemKingForcePushAttack : MonoBehaviour {
    public ParticleSystem forcePushParticles;
    public ParticleSystem forceSparklesParticles;
    public ParticleSystem forceSparklesParticlesContinuous;


    public GolemKingBoss boss;

    public Animator lightsAnimator;

    private bool isDoingPush = false;

    public void Push()
    {
        // The circle is swept 10 units rightward, so hits cover that strip as well as the circle
        // at this position.
        RaycastHit2D[] objects = Physics2D.CircleCastAll(transform.position, boss.pushRadius, Vector3.right, 10, boss.pushMask);
        foreach(RaycastHit2D rHit in objects)
        {
            if(rHit.collider.tag == "Player" && boss.enemy.enemyStats.isAlive)
            {
                // The normalized direction makes the impulse pushForce at any distance.
                rHit.collider.gameObject.GetComponent<Rigidbody2D>().AddForce((rHit.collider.transform.position - transform.position).normalized * boss.pushForce, ForceMode2D.Impulse);
            }
        }
    }

    public void EndPush()
    {
        this.isDoingPush = false;
    }

    [ContextMenu("GlowStuff")]
    public void StartPush()
    {
        if (!isDoingPush)
        {
            isDoingPush = true;
            forceSparklesParticlesContinuous.Play();
            lightsAnimator.SetTrigger("Glow");
        }
    }

    public void VibrateOnGolemBossAttack()
    {
        this.boss.VibrateOnGolemBossAttack();
    }
}
