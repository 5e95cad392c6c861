/*
 * Arrow projectile fired by Bow that deals damage once, uses plain or multiplied strength
 * depending on its attack type, and stops on impact. Main-attack arrows collide physically and
 * halt on enemies as well as on walls, chests, rocks and untagged objects. SetArrowAttackType
 * turns a secondary arrow's colliders into triggers, so it passes through enemies and only trigger
 * contacts with level boundaries or untagged objects stop it. Stopping always goes through
 * DestroyAfterTime, which disables hitting, freezes the arrow and destroys it after a delay.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;

public class BowArrow : HeroMerchantProjectile {
	private WeaponCollisionDetection.WeaponAttackType bowArrowAttackType;
	[HideInInspector]public Bow userBow;
	/// <summary>
	/// Set on the first enemy or damage receiver touched, so each arrow damages at most one target.
	/// </summary>
	private bool alreadyHit;

	public void SetArrowAttackType(WeaponCollisionDetection.WeaponAttackType newBowArrowAttackType) {
		bowArrowAttackType = newBowArrowAttackType;

		if(newBowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK) {
			Collider2D[] colliders = GetComponents<Collider2D>();

			foreach(Collider2D collider in colliders) {
				collider.isTrigger = true;
			}
		}
	}

	protected override void DealDamage (GameObject other) {
		if(!alreadyHit) {
			if(other.gameObject.tag == "SoftEnemy" || other.gameObject.tag == "HardEnemy") {
				alreadyHit = true;
				if(bowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.MAINATTACK) {
					other.GetComponent<Enemy>().DealDamageToEnemy(projectileOwner.heroMerchantStats.strength.Value);
				} else {
					// Secondary damage reads the multiplier through userBow, which Bow assigns
					// right after launching the arrow.
					other.GetComponent<Enemy>().DealDamageToEnemy(projectileOwner.heroMerchantStats.strength.Value * userBow.bowMaster.secondaryAttackDamageMultiplier);
				}
			} else if(other.tag == "EnemyDamageReceiver") {
				alreadyHit = true;
				if(bowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.MAINATTACK) {
					other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(projectileOwner.heroMerchantStats.strength.Value);
				} else {
					other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(projectileOwner.heroMerchantStats.strength.Value * userBow.bowMaster.secondaryAttackDamageMultiplier);
				}
			}
		}
	}
		
	public override void OnCollisionEnter2D(Collision2D other) {
		if(other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Chest" || other.gameObject.tag == "Untagged" || other.gameObject.tag == "Rock" || (bowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.MAINATTACK && (other.gameObject.tag == "SoftEnemy" || other.gameObject.tag == "HardEnemy"))) {
			MasterAudio.PlaySound("bow_arrow_hits_wall");
			DestroyAfterTime(timeToDestroyAfterCrash);
		}

	}

	public void OnTriggerEnter2D(Collider2D other) {
		// This trigger path leaves out chests and rocks and plays no impact sound.
		if(other.gameObject.tag == "LevelBoundary" || other.gameObject.tag == "Untagged" || (bowArrowAttackType == WeaponCollisionDetection.WeaponAttackType.MAINATTACK && (other.gameObject.tag == "SoftEnemy" || other.gameObject.tag == "HardEnemy"))) {
			DestroyAfterTime(timeToDestroyAfterCrash);
		}
	}

	public void DestroyAfterTime(float timeToDestroy) {
		// Only BoxCollider2D components are disabled, together with the detector, so no further
		// hits land while the crash animation plays before destruction.
		BoxCollider2D[] attackColliders = this.gameObject.GetComponents<BoxCollider2D>();
		this.gameObject.GetComponent<WeaponCollisionDetection>().enabled = false;

		for(int i = 0; i < attackColliders.Length; i++) {
			attackColliders[i].enabled = false;
		}

		projectileAnimator.SetTrigger("ProjectileCrashed");
		flyingMove.Pause();
		body.velocity = Vector2.zero;
		Destroy(this.gameObject, timeToDestroy);
	}
}
