/*
 * Spawns and launches arrow projectiles for the hero's bow and deals its secondary-attack damage.
 * Each shot first snapshots the hero's facing and position. CreateAndLaunchProjectile then
 * instantiates the arrow prefab cached by Init at an offset chosen from that snapshot, starts its
 * movement, and links it back to this bow and its Weapon. Secondary shots also mark the arrow and
 * its collision detector as SECONDARYATTACK, which BowArrow uses to pick the damage formula and to
 * pass through enemies. Init must run before any shot, because the prefab and bowMaster it stores
 * are read at launch and on hit.
 */
using UnityEngine;
using EvsaLin;

public class Bow : MonoBehaviour {

	public BowWeaponMaster bowMaster;
	private HeroMerchantController.Direction originalHeroDirection; // The direction to which the hero is looking when shooting, this direction will be used during the projectile launch no matter if the hero is changing directions
	private Vector3 originalHeroPosition;
	/// <summary>
	/// Looked up once in Init from bowMaster.arrowPrefabName, so it is null until Init runs.
	/// </summary>
	private GameObject _attackArrowPrefab;

	public void Init(BowWeaponMaster master) {
		bowMaster = master;
		_attackArrowPrefab = ItemDatabase.GetPrefab(master.arrowPrefabName);
	}
		
	public void ShootMainAttackArrow() {
		StoreCurrentHeroDirectionAndPositionToShoot();
		CreateAndLaunchMainAttackProjectile().GetComponent<WeaponCollisionDetection>().SetWeapon(this.GetComponent<Weapon>());
	}

	public void ShootSecondarydAttackArrow() {
		StoreCurrentHeroDirectionAndPositionToShoot();
		WeaponCollisionDetection collisionDetector = CreateAndLaunchSecondaryAttackProjectile().GetComponent<WeaponCollisionDetection>();
		collisionDetector.SetWeapon(this.GetComponent<Weapon>());
		// The detector gets the secondary type here, while the arrow's own type is set in
		// CreateAndLaunchSecondaryAttackProjectile.
		collisionDetector.weaponAttackType = WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK;
	}

	// Stores the current hero direction, before instantiating the projectile, in order to avoid using the new hero direction during projectile launch
	public void StoreCurrentHeroDirectionAndPositionToShoot() {
		originalHeroDirection = HeroMerchant.Instance.heroMerchantController.heroDirection;
		originalHeroPosition = HeroMerchant.Instance.transform.position;
	}

	public GameObject CreateAndLaunchProjectile(GameObject arrowAttackPrefab, float timeToReachDestiny = 1f, bool isMainAttack = true) {
		GameObject newProjectile;

		// Integer Random.Range excludes its upper bound, so the jitter runs from -6 to 5 units and
		// is applied across the flight axis.
		int randomOffset = Random.Range(-6, 6);

		// Right and Left start 10 units to that side, Front starts 10 below and Back 25 above. For
		// example, facing Right with a jitter of 3 spawns at hero + (10, 3). Any other direction
		// spawns at the hero's position.
		switch(originalHeroDirection) {
			case HeroMerchantController.Direction.Right:
			newProjectile = (GameObject)Instantiate (arrowAttackPrefab, originalHeroPosition + new Vector3(10, randomOffset), Quaternion.identity);
			break;
			case HeroMerchantController.Direction.Left:
			newProjectile = (GameObject)Instantiate (arrowAttackPrefab, originalHeroPosition + new Vector3(-10, randomOffset), Quaternion.identity);
			break;
			case HeroMerchantController.Direction.Front:
			newProjectile = (GameObject)Instantiate (arrowAttackPrefab, originalHeroPosition + new Vector3(randomOffset, -10), Quaternion.identity);
			break;
			case HeroMerchantController.Direction.Back:
			newProjectile = (GameObject)Instantiate (arrowAttackPrefab, originalHeroPosition + new Vector3(randomOffset, 25), Quaternion.identity);
			break;
			default:
			newProjectile = (GameObject)Instantiate (arrowAttackPrefab, originalHeroPosition, Quaternion.identity);
			break;
		}

		
		BowArrow bowArrow = newProjectile.GetComponent<BowArrow>();
		bowArrow.InitializeProjectile(HeroMerchant.Instance, originalHeroDirection, !isMainAttack);

		// Main-attack arrows emit their trail at a tenth of the prefab's per-distance rate, so 20
		// becomes 2. The curve is a struct copy, so it has to be assigned back.
		if(isMainAttack) {
			ParticleSystem particleSystem = bowArrow.GetComponentInChildren<ParticleSystem>();

			if(particleSystem) {
				ParticleSystem.EmissionModule particleEmission = particleSystem.emission;
				ParticleSystem.MinMaxCurve rate = particleEmission.rateOverDistance;
				rate.constant = rate.constant * 0.1f;
				particleEmission.rateOverDistance = rate;
			}
		}

		newProjectile.transform.localScale = this.transform.localScale;
		newProjectile.GetComponent<HeroMerchantProjectile>().StartMove(timeToReachDestiny);


        // BowArrow reads bowMaster through this reference when it computes secondary damage.
        bowArrow.userBow = this;
        return newProjectile;
	}

	public GameObject CreateAndLaunchMainAttackProjectile() {

		return CreateAndLaunchProjectile(_attackArrowPrefab, 1, true);
	}

	public GameObject CreateAndLaunchSecondaryAttackProjectile() {

		GameObject arrow = CreateAndLaunchProjectile(_attackArrowPrefab, 1, false);
		arrow.GetComponent<BowArrow>().SetArrowAttackType(WeaponCollisionDetection.WeaponAttackType.SECONDARYATTACK);

		return arrow;
	}

	public void OnSecondaryAttackHit(GameObject other) {

		// Enemies take damage directly, while a damage receiver passes the hit on to its
		// gameObjectToAdvise.
		if(other.tag == "HardEnemy" || other.tag == "SoftEnemy") {
			DealSecondaryAttackDamage(other);
		} else if(other.tag == "EnemyDamageReceiver") {
			EnemyDamageReceiver damageReceiver = other.GetComponent<EnemyDamageReceiver>();
			if(damageReceiver) {
				DealSecondaryAttackDamage(damageReceiver.gameObjectToAdvise.gameObject);
			}
		}
	}

	protected void DealSecondaryAttackDamage(GameObject other) {
		// Damage is hero strength times secondaryAttackDamageMultiplier, for example 10 × 1.5 =
		// 15.
		other.GetComponent<Enemy>().DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value * bowMaster.secondaryAttackDamageMultiplier);
	}
}
