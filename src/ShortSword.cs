/*
 * Handles the short sword's secondary, shield-like attack. OnSecondaryAttackHit pushes touched
 * enemies away from the hero and counts blocked attacks and projectiles through AddShieldHit. The
 * count grows until it reaches the master's shieldHits limit, which breaks the shield, pushes the
 * hero back and resets the count. Otherwise a delayed ResetNumberOfShieldHits clears the count
 * after a quiet period.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ShortSword : MonoBehaviour {
	public WeaponEquipmentMaster weaponMaster;

	[HideInInspector]
	public float currentNumberOfShieldHits;
	private GameObject lastEnemyHit;
	private float lastShieldhitTime;
	/// <summary>
	/// Repeat hits from the same object within 0.2 seconds count only once.
	/// </summary>
	private float invulnerabilityTimeBetweenHits = 0.2f;

	public void Init(WeaponEquipmentMaster master) {
		weaponMaster = master;
		currentNumberOfShieldHits = 0;
		lastShieldhitTime = 0;
		lastEnemyHit = null;
	}

	public void OnSecondaryAttackHit(GameObject other) {
		if (other.tag == "HardEnemy" || other.tag == "SoftEnemy") {
			other.GetComponent<EnemyBehaviour>().ShieldPushEnemy(other.gameObject.transform.position - HeroMerchant.Instance.transform.position, 1f);
		}

		if (other.tag == "EnemyAttack" || other.tag == "EnemyProjectile") {
			AddShieldHit(other);

			if (other.tag == "EnemyAttack") {
				EnemyAttackCollisionDetection attack = other.GetComponent<EnemyAttackCollisionDetection>();

				// Pushes the attack's owner rather than the attack object, and slightly harder
				// than a direct enemy touch.
				if (attack && attack.gameObjectToAdvise) {
					attack.gameObjectToAdvise.GetComponent<EnemyBehaviour>().ShieldPushEnemy(other.gameObject.transform.position - HeroMerchant.Instance.transform.position, 1.2f);
				}
			}

			PlayShieldHit();
		}
	}

	public void ResetNumberOfShieldHits() {
		currentNumberOfShieldHits = 0;
		lastShieldhitTime = 0;
		lastEnemyHit = null;
	}

	public void AddShieldHit(GameObject enemy) {
		// Caso a ultima hit foi feita por mais tempo que o tempo de invulnerabilidae OU o shieldhit foi dado em outro inimigo
		if (lastShieldhitTime + invulnerabilityTimeBetweenHits < Time.time || enemy != lastEnemyHit) {
			lastShieldhitTime = Time.time;
			lastEnemyHit = enemy;

			currentNumberOfShieldHits++;

			HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("attackHitVibrationDuration"), Constants.GetFloat("shieldhitVibrationIntensity"));

			// weaponMaster must be a ShortSwordWeaponMaster or the cast throws. Cancelling the
			// pending reset keeps it from firing after the break.
			if (currentNumberOfShieldHits >= ((ShortSwordWeaponMaster)weaponMaster).shieldHits) {
				HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
				PushPlayerBackwards();

				PlayShieldBroke();

				ResetNumberOfShieldHits();
				CancelInvoke("ResetNumberOfShieldHits");
			}
			else {
				CancelInvoke("ResetNumberOfShieldHits");
				// Because the timer restarts on every counted hit, the count clears only after
				// that many seconds pass without one.
				Invoke("ResetNumberOfShieldHits", Constants.GetFloat("timeBetweenShieldHitsToReset"));
			}
		}
	}

	public void PushPlayerBackwards() {
		Vector2 dir = Vector2.zero;

		// Pushes opposite to the facing direction with force 250. Any other direction leaves dir
		// at zero, so there is no push.
		switch (HeroMerchant.Instance.heroMerchantController.heroDirection) {
		case HeroMerchantController.Direction.Back:
			dir = new Vector2(0, -1);
			break;
		case HeroMerchantController.Direction.Front:
			dir = new Vector2(0, 1);
			break;
		case HeroMerchantController.Direction.Left:
			dir = new Vector2(1, 0);
			break;
		case HeroMerchantController.Direction.Right:
			dir = new Vector2(-1, 0);
			break;
		}

		dir.Normalize();

		HeroMerchant.Instance.GetComponent<HeroMerchantController>().AddForce(dir * 250);
	}

	public void PlayShieldBroke() {
		MasterAudio.PlaySound("short_sword_secondary_attack_shieldbreak");		
	}

	public void PlayShieldHit() {
		MasterAudio.PlaySound("short_sword_secondary_attack_hit");		
	}
}
