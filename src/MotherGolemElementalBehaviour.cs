/*
 * A summoned elemental that alternates between steering toward the hero and dashing at it. Init
 * turns movement off and jumps it to a random point near its spawn, then plays Born, and
 * EnableMovemment turns movement on after a random delay. Each action either starts a charge,
 * whose dash runs in MakeChargeAttack, or steers toward the hero while isCharging stays true. A
 * crash ends the elemental: it reports to the parent golem and destroys itself a second later.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;


public class MotherGolemElementalBehaviour : EnemyBehaviour
{
    [Header("Mother Golem Elemental")]
    public HeroMerchantController.Direction enemyDirection;

    public PixelArtRotation.PixelRotation enemyRotation;

    private bool isCharging = false;
    private float chargeDistance = 200;
    private Vector3 chargePosition;
    private MotherGolemBehaviour parent;

    private Rect bounds;

    private Rigidbody2D body;
    private Collider2D enemyCollider;


    /// <summary>
    /// Takes the parent's room, registers in that room's enemy list and moves under its transform;
    /// it must run before any charge, because damage and charge bounds both read the parent.
    /// </summary>
    public void SetParent(MotherGolemBehaviour _parent)
    {
        parent = _parent;
        enemy.enemyRoom = parent.enemy.enemyRoom;
        enemy.enemyRoom.roomEnemies.Add(enemy);
        transform.parent = enemy.enemyRoom.transform;
    }
    public override void Init()
    {
        body = GetComponent<Rigidbody2D>();
        enemyCollider = gameObject.GetComponent<Collider2D>();
        base.Init();
        isCharging = false;
        canMove = false;
        // The landing point lies up to 60 units from the spawn point, and OnWakeUpFinished runs
        // when the jump completes.
        MakeJump(Random.insideUnitCircle * 60f + (Vector2)transform.position, 50f, 1, OnWakeUpFinished, Ease.Linear);
    }

    private void OnWakeUpFinished()
    {
        enemyAnimator.SetTrigger("Born");
    }

    public void EnableMovemment()
    {
        // A random 0 to 1.5 second delay staggers elementals that were spawned together.
        Invoke("InternalEnablemovemment", Random.Range(0f, 1.5f));
    }

    private void InternalEnablemovemment()
    {
        canMove = true;
        isCharging = false;
        StartTargetingPlayer();
        enemyCollider.enabled = true;
    }

    public override void ChooseAndApplyAction()
    {
        if(canMove)
        {
            if(isCharging == false)
            {
                StartChargeAttack();
            }
            else
            {
                MoveEnemy();
            }
        }
    }

    public override void MoveEnemy()
    {
        // Each call sets the velocity to the hero direction times speed plus half the old
        // velocity, so it settles at twice the speed: with speed 10 from rest it goes 10, 15, 17.5
        // and on toward 20.
        body.velocity = (heroMerchantTransform.position - transform.position).normalized * enemy.enemyStats.speed * 2f * 0.5f + 0.5f * (Vector3)body.velocity;
    }

    public void BornAnimation()
    {
        enemyCollider.enabled = false;
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);
        // Touching the player counts whether or not the elemental is charging, while boundary,
        // shield and rock contact counts only during a charge.
        if (isCharging && (other.tag == "LevelBoundary" || other.tag == "Shield" || other.tag == "Rock") || other.tag == "Player")
        {
            // Damage uses the parent golem's strength and needs this enemy to be alive; the
            // pushback applies on any hit the shield does not block.
            if (other.tag == "Player" && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(this.gameObject))
            {
                if (enemy.enemyStats.isAlive)
                {
                    HeroMerchant.Instance.DealDamageToPlayer(parent.enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal);
                }
                PushPlayerBackwards(attackPushBackwardsForce);
            }
            // Removed from the parent's list at once, so the parent may spawn replacements before
            // the delayed Die runs.
            parent.OnSpawnedElementalDeath(this);
            enemyAnimator.SetTrigger("Crash");
            canMove = false;
            body.velocity = Vector2.zero;
            Invoke("Die", 1);
        }
    }

    public void Die()
    {
        if(enemy != null && enemy.enemyRoom != null)
        {
            enemy.enemyRoom.roomEnemies.Remove(enemy);
            enemy.enemyStats.Die();
            Destroy(gameObject);
        }
    }

    private void StartChargeAttack()
    {
        isCharging = true;
        // Charge bounds are the parent's full room floor, computed on the first charge and kept.
        if (bounds.height == 0)
        {
            Vector3 roomPosition = parent.enemy.enemyRoom.transform.position;
            bounds = new Rect(roomPosition.x - parent.enemy.enemyRoom.roomFloorWidth / 2f, roomPosition.y - parent.enemy.enemyRoom.roomFloorHeight / 2f, parent.enemy.enemyRoom.roomFloorWidth, parent.enemy.enemyRoom.roomFloorHeight);
        }
        enemyAnimator.SetTrigger("Attack");
    }

    public void MakeChargeAttack()
    {
        enemyCollider.enabled = false;
        body.velocity = Vector3.zero;
        int angleDeviation = 20;
        chargePosition = transform.position;
        Vector3 direction = (heroMerchantTransform.position - transform.position).normalized;
        // Gives integer degrees from -20 to 20 inclusive, because the int overload of Random.Range
        // excludes its maximum; the lines below rotate the direction by this angle.
        float angle = Random.Range(-angleDeviation, angleDeviation + 1) * Mathf.Deg2Rad;
        float originalX = direction.x;
        direction.x = originalX * Mathf.Cos(angle) - direction.y * Mathf.Sin(angle);
        direction.y = originalX * Mathf.Sin(angle) + direction.y * Mathf.Cos(angle);
        chargePosition += direction * chargeDistance;
        chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));
        enemyRotation.Angle = (int)((Vector2)Vector3.right).GetAngleFromVector(chargePosition - transform.position);
        // The dash takes 0.005 seconds per unit, so an unclamped 200-unit dash lasts 1 second;
        // EndCharge runs when it completes.
        transform.DOMove(chargePosition, (chargePosition - transform.position).magnitude * 0.005f, true).SetEase(Ease.InOutQuad).SetUpdate(false).OnComplete(EndCharge);

        MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
    }

    private void EndCharge()
    {
        enemyCollider.enabled = true;
        enemyRotation.Angle = 0;
        // isCharging stays true until EnableCharge runs, so during this 1 to 5 second window
        // actions steer through MoveEnemy instead of starting a new charge.
        Invoke("EnableCharge", Random.Range(1f, 5f));
        enemyAnimator.SetTrigger("EndAttack");
    }

    private void EnableCharge()
    {
        isCharging = false;
    }
}
