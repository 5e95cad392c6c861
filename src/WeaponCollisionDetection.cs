/*
 * Forwards hits from a weapon's collider to its Weapon as main or secondary attack hits, for both
 * trigger and solid contacts. It tracks one object in contact at a time. While that contact lasts,
 * Update re-sends the hit every attackTickTime seconds. Exit events for any other object are
 * ignored.
 */
using UnityEngine;

public class WeaponCollisionDetection : MonoBehaviour {
	public enum WeaponAttackType {
		MAINATTACK,
		SECONDARYATTACK
	}

	public WeaponAttackType weaponAttackType;

	bool colliding;
	float currentAttackCollidedTime;
	GameObject collidingObject;

	Weapon _weapon;

	void Start() {
		// Skips the parent lookup when SetWeapon ran first.
		if (!_weapon) {
			_weapon = this.transform.GetComponentInParent<Weapon>();
		}
	}

	public void SetWeapon(Weapon weapon) {
		_weapon = weapon;
	}

	/// <summary>
	/// Clears the contact so that re-enabling doesn't resume ticking on a stale object.
	/// </summary>
	void OnDisable() {
		colliding = false;
		collidingObject = null;
		currentAttackCollidedTime = 0f;
	}

	public void OnTriggerEnter2D(Collider2D other) {
		colliding = true;
		collidingObject = other.gameObject;

		if (weaponAttackType == WeaponAttackType.MAINATTACK) {
			_weapon.SendMainAttackHit(other.gameObject);
		}
		else if (weaponAttackType == WeaponAttackType.SECONDARYATTACK) {
			EnemyBehaviour enemy = other.GetComponent<EnemyBehaviour>();

			// A null enemy passes, so non-enemy objects still get the hit. Only bow secondary hits
			// on breakable objects are dropped.
			if (!(enemy is BreakableObjectBehaviour) || _weapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow) {
				_weapon.SendSecondaryAttackHit(other.gameObject);
			}
		}
	}

	public void OnCollisionEnter2D(Collision2D other) {
		colliding = true;
		collidingObject = other.gameObject;

		if (weaponAttackType == WeaponAttackType.MAINATTACK) {
			_weapon.SendMainAttackHit(other.gameObject);
		}
		else if (weaponAttackType == WeaponAttackType.SECONDARYATTACK) {
			_weapon.SendSecondaryAttackHit(other.gameObject);
		}
	}

	public void OnCollisionExit2D(Collision2D collision) {
		if (collision.gameObject != collidingObject) {
			return;
		}
		colliding = false;
		collidingObject = null;
		currentAttackCollidedTime = 0f;
	}

	public void OnTriggerExit2D(Collider2D collision) {
		if (collision.gameObject != collidingObject) {
			return;
		}
		colliding = false;
		collidingObject = null;
		currentAttackCollidedTime = 0f;
	}

	public void Update() {
		if (colliding && collidingObject != null) {
			currentAttackCollidedTime += Time.deltaTime;

			if (currentAttackCollidedTime >= Constants.GetFloat("attackTickTime")) {
				// Repeats go through the trigger path, so the bow filter also applies to solid
				// contacts after the first hit.
				OnTriggerEnter2D(collidingObject.GetComponent<Collider2D>());
				currentAttackCollidedTime = 0f;
			}
		}
	}
}
