/*
 * Controls an enemy that drifts toward the hero with a sideways wobble and, when closer than
 * attackDistance, plays an attack animation that fires a brief lightning bolt.
 * ChooseAndApplyAction starts the attack or defers to the base behaviour, and picks nothing new
 * while enemyState is Attacking. SpawnLightningAttack fires the bolt and OnAttackFinished returns
 * the state to Idle. LateUpdate adds the wobble to the navigation agent's velocity each frame the
 * enemy targets the player.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TeslaTangleBehaviour : EnemyBehaviour
{
    [Header("Tesla Tangle")]
    public LightningMesh lightningAttack;
    private float index;
    private float attackDistance = 40;
    private float originalAmplitudeX = 50;
    private float originalAmplitudeY = 50;
    private float amplitudeX = 50;
    private float amplitudeY = 50;
    private float omegaX = 2;
    private float omegaY = 2;
    public override void PlayDeathSound(){

    }
    public override void Init()
    {
        base.Init();
        // Moves the bolt up one level in the hierarchy so it no longer follows its current parent;
        // OnDestroy therefore destroys it separately.
        lightningAttack.transform.SetParent(lightningAttack.transform.parent.parent);
        // Integer Random.Range(-1, 2) yields -1, 0 or 1, so each amplitude stays positive two
        // times in three and flips negative otherwise.
        this.originalAmplitudeX *= UnityEngine.Random.Range(-1, 2) >= 0 ? 1 : -1;
        this.originalAmplitudeY *= UnityEngine.Random.Range(-1, 2) >= 0 ? 1 : -1;
    }
    private void OnDestroy()
    {
        UnityEngine.Object.Destroy((UnityEngine.Object)this.lightningAttack.gameObject);
    }
    public override void ChooseAndApplyAction()
    {
        if (enemyState != EnemyState.Attacking)
        {
            if (Vector2.Distance(this.transform.position, heroMerchantTransform.position) < attackDistance)
            {
                this.Attack();
            }
            else
            {
                base.ChooseAndApplyAction();
            }
        }
    }
    private void Attack()
    {
        enemyState = EnemyState.Attacking;
        this.enemyAnimator.SetTrigger("Attack");
    }

    public void SpawnLightningAttack()
    {
        this.ForbidEnemyMovement();
        this.lightningAttack.Begin.position = this.transform.position;
        Vector3 a = heroMerchantTransform.position - this.transform.position;
        // The bolt always spans attackDistance toward the hero, whatever the actual distance.
        this.lightningAttack.End.position = this.transform.position + a.normalized * this.attackDistance;
        this.lightningAttack.isEnabled = true;
        // Movement stays frozen and the bolt stays visible for 0.2 s.
        this.Invoke("DisableLightningAttack", 0.2f);
    }
    public void DisableLightningAttack()
    {
        this.AllowEnemyMovement();
        this.lightningAttack.isEnabled = false;
    }
    public void OnAttackFinished()
    {
        this.enemyState = EnemyState.Idle;
    }
    public void LateUpdate()
    {
        if (this.targetPlayer)
        {
            Vector2 a = (Vector2)(this.heroMerchantTransform.position - this.transform.position);
            // The wobble runs across the dominant axis toward the hero: a mostly horizontal gap
            // gives a vertical swing, otherwise a horizontal one.
            if (Mathf.Abs(a.x) > Mathf.Abs(a.y))
            {
                this.amplitudeY = this.originalAmplitudeY;
                this.amplitudeX = 0f;
            }
            else
            {
                this.amplitudeY = 0f;
                this.amplitudeX = this.originalAmplitudeX;
            }
            this.index += Time.deltaTime;
            // With omega 2, a full swing takes pi seconds; at index 0 the offset is the full
            // amplitude of 50.
            float x = this.amplitudeX * Mathf.Cos(this.omegaX * this.index);
            float y = this.amplitudeY * Mathf.Cos(this.omegaY * this.index);
            LayerMask a2 = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle");
            RaycastHit2D raycastHit2D = Physics2D.Raycast(this.transform.position, new Vector2(x, y), 24f, a2);
            // The offset is added only when no boundary or risen obstacle lies within 24 units in
            // its direction, and it accumulates onto the agent's velocity each frame.
            if (raycastHit2D.collider == null)
            {
                enemy.navAgent.velocity += new Vector2(x, y);
            }
        }
    }
    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterTelsaTanglesDeath();
        base.OnDeath();
    }
}
