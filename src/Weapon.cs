/*
 * Drives a hero weapon's combat feedback. Init resolves the effect prefabs named in a
 * WeaponEquipmentMaster, and the equip and unequip hooks register the weapon and its animator on
 * the hero's controller singleton. Attacks raise static events, while hits arrive as SendMessage
 * calls that route by the collider's tag into damage, knockback, screen shake, vibration,
 * game-speed slowdowns and rotated particle effects. Main-attack damage and effects depend on the
 * controller's comboCounter, and a timer that Update advances throttles secondary-attack shake and
 * slowdown. Init must run before any hit, shake or sound method, because all of them read
 * weaponMaster.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class Weapon : MonoBehaviour
{
	/// <summary>
	/// Raised for both attack kinds, before the attack-specific event; the events are static, so
	/// subscribers hear every Weapon instance.
	/// </summary>
	public static event Action<Weapon> OnWeaponUsed;

	public static event Action<Weapon> OnMainAttackUsed;

	public static event Action<Weapon> OnSecondaryAttackUsed;

	/// <summary>
	/// Effect template loaded in Init; null when the master names none.
	/// </summary>
	public MoonlighterEffect CombatEffect
	{
		get
		{
			return this._combatEffect;
		}
	}

	public Animator Animator
	{
		get
		{
			// Fetched lazily from the Equipment component on the same GameObject and cached;
			// Unity's overloaded bool test also refetches if the cached Animator was destroyed.
			if (!this._animator)
			{
				this._animator = base.GetComponent<Equipment>().Animator;
			}
			return this._animator;
		}
	}

	/// <summary>
	/// Each prefab is looked up only for a non-empty name, so blank entries leave the field null
	/// and the spawn methods skip it.
	/// </summary>
	public void Init(WeaponEquipmentMaster master)
	{
		this.weaponMaster = master;
		if (!string.IsNullOrEmpty(master.mainAttackEffectCombo1))
		{
			this._mainHit1EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo1);
		}
		if (!string.IsNullOrEmpty(master.mainAttackEffectCombo2))
		{
			this._mainHit2EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo2);
		}
		if (!string.IsNullOrEmpty(master.mainAttackEffectCombo3))
		{
			this._mainHit3EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo3);
		}
		if (!string.IsNullOrEmpty(master.secondaryAttackEffect))
		{
			this._secondaryHitEffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.secondaryAttackEffect);
		}
		if (!string.IsNullOrEmpty(master.secondaryAttackChargedEffect))
		{
			this._secondaryAttackChargedEffect = PrefabRegister.Instance.GetPrefabByName(master.secondaryAttackChargedEffect);
		}
		if (!string.IsNullOrEmpty(master.missAttackEffect))
		{
			this._missAttackEffect = PrefabRegister.Instance.GetPrefabByName(master.missAttackEffect);
		}
		if (!string.IsNullOrEmpty(master.combatEffect))
		{
			// The combat effect prefab must carry a MoonlighterEffect component, since only that
			// component is stored.
			this._combatEffect = PrefabRegister.Instance.GetPrefabByName(master.combatEffect).GetComponent<MoonlighterEffect>();
		}
		// Starting the timer at the tick length lets the first secondary hit shake and slow the
		// game immediately instead of waiting one tick.
		this.currentSecondaryAttackCollidedTime = Constants.GetFloat("attackTickTime");
	}

	public void OnEquipped()
	{
		// Without an animator the weapon is not registered as equipped on the controller at all.
		if (this.Animator != null)
		{
			HeroMerchant.Instance.heroMerchantController.weaponAnimator = this.Animator;
			HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon = this;
			// Root motion is off while the weapon is held, so animation cannot move it; OnDropped
			// turns it back on.
			this.Animator.applyRootMotion = false;
		}
	}

	public void OnUnequipped()
	{
		HeroMerchant.Instance.heroMerchantController.weaponAnimator = null;
		HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon = null;
	}

	public void OnDropped()
	{
		// Dropping hands the weapon back to physics: the body becomes non-kinematic and responds
		// to forces, and its local rotation is reset to zero.
		base.gameObject.GetComponent<Animator>().applyRootMotion = true;
		base.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
		base.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
	}

	public void OnAddedToContainer()
	{
	}

	public void OnRemovedFromContainer()
	{
	}

	public bool CanUseMainAttack()
	{
		// True only after ResetMainAttackCooldown has run; the secondary flag follows the same
		// pattern.
		return this._isMainAttackActive;
	}

	private void ResetMainAttackCooldown()
	{
		this._isMainAttackActive = true;
	}

	public bool CanUseSecondaryAttack()
	{
		return this._isSecondaryAttackActive;
	}

	public void UseMainAttack()
	{
		// The null checks skip raising an event that has no subscribers.
		if (Weapon.OnWeaponUsed != null)
		{
			Weapon.OnWeaponUsed(this);
		}
		if (Weapon.OnMainAttackUsed != null)
		{
			Weapon.OnMainAttackUsed(this);
		}
	}

	public void UseSecondaryAttack()
	{
		if (Weapon.OnWeaponUsed != null)
		{
			Weapon.OnWeaponUsed(this);
		}
		if (Weapon.OnSecondaryAttackUsed != null)
		{
			Weapon.OnSecondaryAttackUsed(this);
		}
	}

	private void ResetSecondaryAttackCooldown()
	{
		this._isSecondaryAttackActive = true;
	}

	public void SendMainAttackHit(GameObject other)
	{
		// SendMessage reaches every component on this GameObject that has the method, including
		// OnMainAttackHit below; DontRequireReceiver avoids an error when none has it.
		base.gameObject.SendMessage("OnMainAttackHit", other, SendMessageOptions.DontRequireReceiver);
	}

	public void SendSecondaryAttackHit(GameObject other)
	{
		base.gameObject.SendMessage("OnSecondaryAttackHit", other, SendMessageOptions.DontRequireReceiver);
	}

	public void OnMainAttackHit(GameObject other)
	{
		// Both enemy tags take the full path; a tag outside the three checked ones does nothing.
		if (other.tag == "HardEnemy" || other.tag == "SoftEnemy")
		{
			Vector2 vector = other.transform.position - base.transform.position;
			vector.Normalize();
			// Combo hits 1 and 2 get the normal shake; hits 3 and above get the stronger last-hit
			// shake.
			if (HeroMerchant.Instance.heroMerchantController.comboCounter < 3)
			{
				this.DoWeaponMainAttackScreenShake();
			}
			else
			{
				this.DoWeaponMainAttackLastHitScreenShake();
			}
			HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("shortSwordMainAttackVibrationIntensity"), Constants.GetFloat("attackHitVibrationDuration"));
			this.PushEnemyBackwards(other, this.weaponMaster.mainAttackPushBackwardsForce);
			Enemy component = other.GetComponent<Enemy>();
			if (component)
			{
				// The hit particle is skipped while the enemy is already playing its damaged
				// effect.
				if (!component.enemyBehaviour.IsEnemyPlayingDamagedEffect())
				{
					this.InstantiateMainAttackVisualEffect(other);
				}
				if (this._combatEffect)
				{
					MoonlighterEffect.Create(this._combatEffect, other, HeroMerchant.Instance.heroMerchantStats);
				}
				// The final combo hit of a non-bow weapon scales strength by
				// lastComboHitDamageMultiplier: strength 10 with a multiplier of 1.5 deals 15.
				// Every other hit deals plain strength.
				if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter && this.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
				{
					component.DealDamageToEnemy((float)HeroMerchant.Instance.heroMerchantStats.strength.Value * HeroMerchant.Instance.heroMerchantController.lastComboHitDamageMultiplier, null, false);
				}
				else
				{
					component.DealDamageToEnemy((float)HeroMerchant.Instance.heroMerchantStats.strength.Value, null, false);
				}
			}
			// Briefly changes game speed to the configured hit time scale for the configured
			// duration, on every enemy-tagged main hit.
			GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("hitToEnemyEffectTimeScale"), Constants.GetFloat("hitToEnemyEffectDuration"), false);
			return;
		}
		if (other.tag == "EnemyDamageReceiver")
		{
			// Damage receivers get the same damage rule but no knockback, vibration, particle or
			// combat effect.
			EnemyDamageReceiver component2 = other.GetComponent<EnemyDamageReceiver>();
			if (component2)
			{
				if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter && this.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
				{
					component2.DealDamageToEnemy((float)HeroMerchant.Instance.heroMerchantStats.strength.Value * HeroMerchant.Instance.heroMerchantController.lastComboHitDamageMultiplier);
				}
				else
				{
					component2.DealDamageToEnemy((float)HeroMerchant.Instance.heroMerchantStats.strength.Value);
				}
			}
			// Here a bow always gets the normal shake, whatever the combo count.
			if (HeroMerchant.Instance.heroMerchantController.comboCounter < 3 || this.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
			{
				this.DoWeaponMainAttackScreenShake();
			}
			else
			{
				this.DoWeaponMainAttackLastHitScreenShake();
			}
			GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("hitToEnemyEffectTimeScale"), Constants.GetFloat("hitToEnemyEffectDuration"), false);
			return;
		}
		if (other.tag == "LevelBoundary")
		{
		}
	}

	protected void MissedAttack()
	{
		// Ignored while the controller already reports a miss. The miss particle spawns at once,
		// while the controller applies the miss 0.12 s later; Invoke finds ApplyMissedAttack by
		// its name string, so the two must match.
		if (!HeroMerchant.Instance.heroMerchantController.isMissed)
		{
			this.InstantiateMissAttackVisualEffect();
			base.Invoke("ApplyMissedAttack", 0.12f);
		}
	}

	private void ApplyMissedAttack()
	{
		HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
	}

	public void Update()
	{
		// Uses scaled deltaTime, so the tick timer runs slower during the slowdowns it triggers.
		this.currentSecondaryAttackCollidedTime += Time.deltaTime;
	}

	public void OnSecondaryAttackHit(GameObject other)
	{
		if (other.tag == "HardEnemy" || other.tag == "SoftEnemy")
		{
			// Shake and slowdown fire at most once per attackTickTime and reset the timer. With a
			// tick of 0.25 s and a hit every frame at 60 fps, they fire about every 15 frames.
			// Knockback and particles below are not throttled.
			if (this.currentSecondaryAttackCollidedTime >= Constants.GetFloat("attackTickTime"))
			{
				this.DoWeaponSecondaryAttackScreenShake();
				// The slowdown starts only from normal speed, so a slowdown already running is not
				// restarted or replaced.
				if (Mathf.Approximately(GameManager.Instance.GetCurrentGameSpeed(), Constants.GetFloat("defaultGameTimeScale")))
				{
					GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("secondaryAttackHitToEnemyEffectTimeScale"), Constants.GetFloat("secondaryAttackHitToEnemyEffectDuration"), false);
				}
				this.currentSecondaryAttackCollidedTime = 0f;
			}
			this.PushEnemyBackwards(other, this.weaponMaster.secondaryAttackPushBackwardsForce);
			this.InstantiateSecondaryAttackVisualEffect(other);
			return;
		}
		if (other.tag == "EnemyDamageReceiver")
		{
			EnemyDamageReceiver component = other.GetComponent<EnemyDamageReceiver>();
			if (component)
			{
				if (this.currentSecondaryAttackCollidedTime >= Constants.GetFloat("attackTickTime"))
				{
					this.DoWeaponSecondaryAttackScreenShake();
					if (Mathf.Approximately(GameManager.Instance.GetCurrentGameSpeed(), Constants.GetFloat("defaultGameTimeScale")))
					{
						GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("secondaryAttackHitToEnemyEffectTimeScale"), Constants.GetFloat("secondaryAttackHitToEnemyEffectDuration"), false);
					}
					this.currentSecondaryAttackCollidedTime = 0f;
				}
				// Knockback and the particle go to the object the receiver names in
				// gameObjectToAdvise, not to the receiver itself. Neither secondary path deals
				// damage here.
				this.PushEnemyBackwards(component.gameObjectToAdvise.gameObject, this.weaponMaster.secondaryAttackPushBackwardsForce);
				this.InstantiateSecondaryAttackVisualEffect(component.gameObjectToAdvise.gameObject);
			}
		}
	}

	public void PushEnemyBackwards(GameObject enemy, float attackPushForce)
	{
		EnemyBehaviour component = enemy.GetComponent<EnemyBehaviour>();
		// Bosses, enemies without stats and enemies of weight 48 or more are never pushed; the
		// target must also have a Rigidbody2D.
		if (component != null && !(component is BossBehaviour) && component.enemy != null && component.enemy.enemyStats != null && component.enemy.enemyStats.weight < 48f)
		{
			// The direction runs from the hero, not the weapon, to the enemy. A hero at (0,0) and
			// an enemy at (3,4) give (0.6,0.8), and a force of 10 adds an impulse of (6,8).
			Vector2 vector = enemy.transform.position - HeroMerchant.Instance.transform.position;
			vector.Normalize();
			enemy.GetComponent<Rigidbody2D>().AddForce(vector * attackPushForce, ForceMode2D.Impulse);
		}
	}

	public void PlayMainAttackSound()
	{
		switch (this.weaponMaster.weaponType)
		{
		case WeaponEquipmentMaster.WeaponType.ShortSword:
		case WeaponEquipmentMaster.WeaponType.BigSword:
		case WeaponEquipmentMaster.WeaponType.Spear:
		case WeaponEquipmentMaster.WeaponType.Gloves:
		case WeaponEquipmentMaster.WeaponType.Bow:
			break;
		default:
			return;
		}
	}

	public void PlaySecondaryAttackSound()
	{
		// The sound is picked by weapon type; None and unknown types play nothing.
		switch (this.weaponMaster.weaponType)
		{
		case WeaponEquipmentMaster.WeaponType.ShortSword:
			MasterAudio.PlaySound("short_sword_main_attack_swing", 1f, null, 0f, null, false, false);
			return;
		case WeaponEquipmentMaster.WeaponType.BigSword:
			MasterAudio.PlaySound("big_sword_main_attack_swing", 1f, null, 0f, null, false, false);
			return;
		case WeaponEquipmentMaster.WeaponType.Spear:
			MasterAudio.PlaySound("spear_main_attack_swing", 1f, null, 0f, null, false, false);
			return;
		case WeaponEquipmentMaster.WeaponType.Gloves:
			MasterAudio.PlaySound("gloves_main_attack_swing", 1f, null, 0f, null, false, false);
			return;
		case WeaponEquipmentMaster.WeaponType.Bow:
			MasterAudio.PlaySound("bow_main_attack_shoot", 1f, null, 0f, null, false, false);
			return;
		default:
			return;
		}
	}

	public void DoWeaponMainAttackScreenShake()
	{
		// num is the shake duration and num2 its strength; None and unlisted types shake with zero
		// values.
		float num;
		float num2;
		switch (this.weaponMaster.weaponType)
		{
		case WeaponEquipmentMaster.WeaponType.None:
			num = 0f;
			num2 = 0f;
			break;
		case WeaponEquipmentMaster.WeaponType.ShortSword:
			num = Constants.GetFloat("screenShakeMainAttackShortSwordDuration");
			num2 = Constants.GetFloat("screenShakeShortSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.BigSword:
			num = Constants.GetFloat("screenShakeMainAttackBigSwordDuration");
			num2 = Constants.GetFloat("screenShakeBigSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Spear:
			num = Constants.GetFloat("screenShakeMainAttackSpearDuration");
			num2 = Constants.GetFloat("screenShakeSpearStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Gloves:
			num = Constants.GetFloat("screenShakeMainAttackGlovesDuration");
			num2 = Constants.GetFloat("screenShakeGlovesStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Bow:
			num = Constants.GetFloat("screenShakeMainAttackBowDuration");
			num2 = Constants.GetFloat("screenShakeBowStrength");
			break;
		default:
			num = 0f;
			num2 = 0f;
			break;
		}
		// The shake direction follows the hero's facing: Back shakes up, Front down, and Right and
		// Left along x. Any other facing uses a random unit direction, which can also have a z
		// part.
		switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
		{
		case HeroMerchantController.Direction.Back:
			CameraManager.Instance.Rumble(num, num2, Vector3.up, 0);
			return;
		case HeroMerchantController.Direction.Front:
			CameraManager.Instance.Rumble(num, num2, Vector3.up * -1f, 0);
			return;
		case HeroMerchantController.Direction.Right:
			CameraManager.Instance.Rumble(num, num2, Vector3.right, 0);
			return;
		case HeroMerchantController.Direction.Left:
			CameraManager.Instance.Rumble(num, num2, Vector3.right * -1f, 0);
			return;
		default:
			CameraManager.Instance.Rumble(num, num2, UnityEngine.Random.insideUnitSphere.normalized, 0);
			return;
		}
	}

	/// <summary>
	/// Same as the normal main-attack shake, with the same durations but the last-hit strength
	/// constants.
	/// </summary>
	public void DoWeaponMainAttackLastHitScreenShake()
	{
		float num;
		float num2;
		switch (this.weaponMaster.weaponType)
		{
		case WeaponEquipmentMaster.WeaponType.None:
			num = 0f;
			num2 = 0f;
			break;
		case WeaponEquipmentMaster.WeaponType.ShortSword:
			num = Constants.GetFloat("screenShakeMainAttackShortSwordDuration");
			num2 = Constants.GetFloat("screenShakeLastHitShortSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.BigSword:
			num = Constants.GetFloat("screenShakeMainAttackBigSwordDuration");
			num2 = Constants.GetFloat("screenShakeLastHitBigSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Spear:
			num = Constants.GetFloat("screenShakeMainAttackSpearDuration");
			num2 = Constants.GetFloat("screenShakeLastHitSpearStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Gloves:
			num = Constants.GetFloat("screenShakeMainAttackGlovesDuration");
			num2 = Constants.GetFloat("screenShakeLastHitGlovesStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Bow:
			num = Constants.GetFloat("screenShakeMainAttackBowDuration");
			num2 = Constants.GetFloat("screenShakeLastHitBowStrength");
			break;
		default:
			num = 0f;
			num2 = 0f;
			break;
		}
		switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
		{
		case HeroMerchantController.Direction.Back:
			CameraManager.Instance.Rumble(num, num2, Vector3.up, 0);
			return;
		case HeroMerchantController.Direction.Front:
			CameraManager.Instance.Rumble(num, num2, Vector3.up * -1f, 0);
			return;
		case HeroMerchantController.Direction.Right:
			CameraManager.Instance.Rumble(num, num2, Vector3.right, 0);
			return;
		case HeroMerchantController.Direction.Left:
			CameraManager.Instance.Rumble(num, num2, Vector3.right * -1f, 0);
			return;
		default:
			CameraManager.Instance.Rumble(num, num2, UnityEngine.Random.insideUnitSphere.normalized, 0);
			return;
		}
	}

	/// <summary>
	/// Uses the secondary-attack durations with the normal strength constants, and the same
	/// facing-to-direction mapping.
	/// </summary>
	public void DoWeaponSecondaryAttackScreenShake()
	{
		float num;
		float num2;
		switch (this.weaponMaster.weaponType)
		{
		case WeaponEquipmentMaster.WeaponType.None:
			num = 0f;
			num2 = 0f;
			break;
		case WeaponEquipmentMaster.WeaponType.ShortSword:
			num = Constants.GetFloat("screenShakeSecondaryAttackShortSwordDuration");
			num2 = Constants.GetFloat("screenShakeShortSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.BigSword:
			num = Constants.GetFloat("screenShakeSecondaryAttackBigSwordDuration");
			num2 = Constants.GetFloat("screenShakeBigSwordStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Spear:
			num = Constants.GetFloat("screenShakeSecondaryAttackSpearDuration");
			num2 = Constants.GetFloat("screenShakeSpearStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Gloves:
			num = Constants.GetFloat("screenShakeSecondaryAttackGlovesDuration");
			num2 = Constants.GetFloat("screenShakeGlovesStrength");
			break;
		case WeaponEquipmentMaster.WeaponType.Bow:
			num = Constants.GetFloat("screenShakeSecondaryAttackBowDuration");
			num2 = Constants.GetFloat("screenShakeBowStrength");
			break;
		default:
			num = 0f;
			num2 = 0f;
			break;
		}
		switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
		{
		case HeroMerchantController.Direction.Back:
			CameraManager.Instance.Rumble(num, num2, Vector3.up, 0);
			return;
		case HeroMerchantController.Direction.Front:
			CameraManager.Instance.Rumble(num, num2, Vector3.up * -1f, 0);
			return;
		case HeroMerchantController.Direction.Right:
			CameraManager.Instance.Rumble(num, num2, Vector3.right, 0);
			return;
		case HeroMerchantController.Direction.Left:
			CameraManager.Instance.Rumble(num, num2, Vector3.right * -1f, 0);
			return;
		default:
			CameraManager.Instance.Rumble(num, num2, UnityEngine.Random.insideUnitSphere.normalized, 0);
			return;
		}
	}

	public void InstantiateMainAttackVisualEffect(GameObject other)
	{
		// Combo counts 1, 2 and 3 pick the matching prefab if it was loaded; any other count or a
		// missing prefab spawns nothing.
		int comboCounter = HeroMerchant.Instance.heroMerchantController.comboCounter;
		GameObject original;
		if (comboCounter != 1 || !(this._mainHit1EffectPrefab != null))
		{
			if (comboCounter != 2 || !(this._mainHit2EffectPrefab != null))
			{
				if (comboCounter != 3 || !(this._mainHit3EffectPrefab != null))
				{
					original = null;
				}
				else
				{
					original = this._mainHit3EffectPrefab;
				}
			}
			else
			{
				original = this._mainHit2EffectPrefab;
			}
		}
		else
		{
			original = this._mainHit1EffectPrefab;
		}
		if (original == null)
		{
			return;
		}
		Vector3 position = other.transform.position;
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original, position, Quaternion.identity);
		// The spawned prefab must have a ParticleSystem on itself or a child.
		ParticleSystem.MainModule main = gameObject.GetComponentInChildren<ParticleSystem>().main;
		float num = 0f;
		// The dominant axis of the weapon-to-target offset picks an angle, and ties go to the
		// vertical case: target left gives 180, right 0, below 270 and above 90. Subtracting from
		// 360 mirrors it, so below becomes 90 and above 270.
		if (Mathf.Abs((other.transform.position - base.transform.position).x) > Mathf.Abs((other.transform.position - base.transform.position).y))
		{
			if (other.transform.position.x < base.transform.position.x)
			{
				num = 180f;
			}
			else
			{
				num = 0f;
			}
		}
		else if (other.transform.position.y < base.transform.position.y)
		{
			num = 270f;
		}
		else
		{
			num = 90f;
		}
		num = 360f - num;
		ParticleSystem.MinMaxCurve startRotationZ = main.startRotationZ;
		// 0.017453292 is pi/180 and converts degrees to radians. MinMaxCurve is a struct, so the
		// edited copy must be written back to the module.
		startRotationZ.constant = num * 0.017453292f;
		main.startRotationZ = startRotationZ;
	}

	public void InstantiateSecondaryAttackVisualEffect(GameObject other)
	{
		// Uses the same placement and rotation as the main-hit effect, with the single secondary
		// prefab.
		if (this._secondaryHitEffectPrefab == null)
		{
			return;
		}
		Vector3 position = other.transform.position;
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this._secondaryHitEffectPrefab, position, Quaternion.identity);
		ParticleSystem.MainModule main = gameObject.GetComponentInChildren<ParticleSystem>().main;
		float num = 0f;
		if (Mathf.Abs((other.transform.position - base.transform.position).x) > Mathf.Abs((other.transform.position - base.transform.position).y))
		{
			if (other.transform.position.x < base.transform.position.x)
			{
				num = 180f;
			}
			else
			{
				num = 0f;
			}
		}
		else if (other.transform.position.y < base.transform.position.y)
		{
			num = 270f;
		}
		else
		{
			num = 90f;
		}
		num = 360f - num;
		ParticleSystem.MinMaxCurve startRotationZ = main.startRotationZ;
		startRotationZ.constant = num * 0.017453292f;
		main.startRotationZ = startRotationZ;
	}

	public void InstantiateSecondaryAttackChargedVisualEffect()
	{
		Vector3 position = base.transform.position;
		if (this._secondaryAttackChargedEffect != null)
		{
			// Spawned at the weapon with the ParticleSystem expected on the prefab root, and
			// started explicitly.
			UnityEngine.Object.Instantiate<GameObject>(this._secondaryAttackChargedEffect, position, Quaternion.identity).GetComponent<ParticleSystem>().Play();
		}
	}

	public void InstantiateMissAttackVisualEffect()
	{
		// A facing outside the four cases leaves a zero offset, so the effect spawns at the weapon
		// itself.
		Vector3 vector = Vector2.zero;
		HeroMerchantController.Direction heroDirection = HeroMerchant.Instance.heroMerchantController.heroDirection;
		switch (heroDirection)
		{
		case HeroMerchantController.Direction.Back:
			vector.y = 1f;
			break;
		case HeroMerchantController.Direction.Front:
			vector.y = -1f;
			break;
		case HeroMerchantController.Direction.Right:
			vector.x = 1f;
			break;
		case HeroMerchantController.Direction.Left:
			vector.x = -1f;
			break;
		}
		// The effect sits 32 units ahead in the facing direction.
		Vector3 position = base.transform.position + vector * 32f;
		// This spawns the miss prefab loaded in Init.
		if (this._missAttackEffect != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this._missAttackEffect, position, Quaternion.identity);
			// Horizontal facings turn the effect about the up axis and vertical ones about the
			// left axis. A zero offset takes the vertical branch, and since Mathf.Sign(0) is 1 it
			// gets the -90 rotation.
			if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
			{
				if (Mathf.Sign(vector.x) < 0f)
				{
					gameObject.transform.Rotate(Vector3.up, 90f);
				}
				else
				{
					gameObject.transform.Rotate(Vector3.up, -90f);
				}
			}
			else if (Mathf.Sign(vector.y) < 0f)
			{
				gameObject.transform.Rotate(Vector3.left, 90f);
			}
			else
			{
				gameObject.transform.Rotate(Vector3.left, -90f);
			}
			gameObject.GetComponent<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// Configuration set by Init and read by every hit, shake and sound method.
	/// </summary>
	public WeaponEquipmentMaster weaponMaster;

	private bool _isMainAttackActive;

	private bool _isSecondaryAttackActive;

	private GameObject _mainHit1EffectPrefab;

	private GameObject _mainHit2EffectPrefab;

	private GameObject _mainHit3EffectPrefab;

	private GameObject _secondaryHitEffectPrefab;

	private GameObject _secondaryAttackChargedEffect;

	private GameObject _missAttackEffect;

	private MoonlighterEffect _combatEffect;

	private Animator _animator;

	/// <summary>
	/// Seconds since the last throttled secondary hit, advanced in Update and compared with
	/// attackTickTime.
	/// </summary>
	private float currentSecondaryAttackCollidedTime;
}
