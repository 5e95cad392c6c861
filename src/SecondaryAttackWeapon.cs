/*
 * Applies secondary-attack damage for a weapon. Hits on damage receivers are passed on to the
 * enemy they forward to, and hero strength is scaled by the weapon's
 * secondaryAttackDamageMultiplier. Init must supply the weapon master first.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using EvsaLin;

public class SecondaryAttackWeapon : MonoBehaviour {

	// General weapon data
	public WeaponEquipmentMaster weaponMaster;

	public void Init(WeaponEquipmentMaster master) {
		weaponMaster = master;
	}

	public void OnSecondaryAttackHit(GameObject other) {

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
        // Targets without an Enemy component are skipped.
        Enemy enemy = other.GetComponent<Enemy>();
        if(enemy)
            enemy.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value * weaponMaster.secondaryAttackDamageMultiplier);
	}
}
