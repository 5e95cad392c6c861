/*
 * Runs one tentacle's attack loop. StartTentacleAttack enables attacks and schedules the first
 * after a random 1–10 seconds. Each Attack cancels pending calls, picks the center or side attack
 * with equal chance and schedules the next. StopTentacleAttack cancels and disables attacks.
 * StartTentacleDeath plays the death animation and deactivates the object after 4 seconds.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class CarnivorousMutaeBossTentacle : MonoBehaviour {

    public Animator animator;

    public bool isDownSide;

    public ParticleSystem centerAttack;
    public ParticleSystem sideAttack;

    bool canAttack;
    public float damageOnHit = 5f;

    /// <summary>
    /// The range in seconds for random waits between attacks.
    /// </summary>
    float maxTime = 10f;
    float minTime = 1f;

    public void Start()
    {
        animator.SetBool("IsDownSide", isDownSide);
    }
    
    public void StartTentacleDeath()
    {
        animator.SetTrigger("Death");
        Invoke("Disable", 4f);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }

    public void StartTentacleAttack()
    {
        canAttack = true;
        Invoke("Attack", Random.Range(minTime, maxTime));
    }
    public void StopTentacleAttack()
    {
        CancelInvoke("Attack");
        canAttack = false;
    }

    void Attack()
    {
        if (canAttack)
        {
            // Cancelling first stops Attack, when also scheduled by AttackEnded, from running two
            // chains at once.
            CancelInvoke("Attack");
            if (Random.Range(0f, 1f) < 0.5f)
            {
                animator.SetTrigger("CenterAttack");
                centerAttack.Play();
            }
            else
            {
                animator.SetTrigger("SideAttack");
                sideAttack.Play();
            }
            Invoke("Attack", Random.Range(minTime, maxTime));
        }
    }

    public void PlayWhipSound()
    {
        MasterAudio.PlaySound("forest_dungeon_venomoustangle_whip");
    }

    public void AttackEnded()
    {
        // Schedules without checking canAttack; Attack itself ignores the call once
        // StopTentacleAttack has run.
        Invoke("Attack", Random.Range(minTime, maxTime));
    }
}
