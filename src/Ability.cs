/*
 * Lets a hero ability be equipped, fired on a cooldown and tracked while in use. Init fills the
 * sprite and cooldown from an item master and adds a Dash component. UseAbility locks the ability,
 * reopens it after coolDownTime seconds and queues a controller vibration. SendAbilityUseStart and
 * SendAbilityUseEnd set isInUse and notify the other components and subscribers.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Ability : MonoBehaviour
{
	public static event Action<Ability> OnAbilityUsed;
	public event Action OnAbilityUsedStart;
	public event Action OnAbilityUsedEnd;
	
	[Header("Ability")]
	public Sprite guiSprite;
	public float coolDownTime;
	public static float abilityRechargeParts = 100f;
	public float PercentageRecharged => percentageRecharged;
	
	private float percentageRecharged = 1f;

	private bool abilityAvailable;
	public bool isInUse;

	public void Init(AbilityItemMaster master) {
		guiSprite = ItemDatabase.LoadFromBundle<Sprite>(master.guiSpriteName);
		coolDownTime = master.cooldown;

		gameObject.AddComponent<Dash>();
	}

	public void Awake () {
		MakeAbilityAvailable ();
	}

	public bool CanUseAbility()
	{
		return abilityAvailable && GUIManager.Instance.CheckAbility();
	}

	/// <summary>
	/// Broadcast ability use to the dash or any other ability script
	/// </summary>
	public void SendUseAbility(){
		// SendMessage calls UseAbility on every component of this object, this Ability included,
		// so one broadcast starts the cooldown here and reaches any other component that defines
		// UseAbility.
		gameObject.SendMessage("UseAbility", SendMessageOptions.DontRequireReceiver);
	}
	
	public void UseAbility() {

		OnAbilityUsed?.Invoke(this);
		
		// Avoid use this ability twice before receive notification that ability finished
		MakeAbilityUnavailable ();
		 
		// Setup ability cooldown time to recharge
		Invoke ("MakeAbilityAvailable", coolDownTime); 
		
		// Vibrate controller
		const float VibrationWaitTime = 0.2f;
		DOVirtual.DelayedCall(VibrationWaitTime, () => {
			HeroMerchant.Instance.heroMerchantController.VibrateForTime(
				Constants.GetFloat("abilityUsedVibrationIntensity"),
				Constants.GetFloat("abilityUsedVibrationDuration")
			);
		});
	}

	public void MakeAbilityAvailable() {
		abilityAvailable = true;
	}

	public void MakeAbilityUnavailable() {
		abilityAvailable = false;
	}

	public void SendAbilityUseStart()
	{
		// This direct call and the SendMessage broadcast both reach this component's
		// AbilityUseStart, so it runs twice per start. Subscribers are notified last, after
		// isInUse is already true.
		AbilityUseStart();
		gameObject.SendMessage("AbilityUseStart", SendMessageOptions.DontRequireReceiver);
		OnAbilityUsedStart?.Invoke();
	}

	public void SendAbilityUseEnd()
	{
		AbilityUseEnd();
		gameObject.SendMessage("AbilityUseEnd", SendMessageOptions.DontRequireReceiver);
		OnAbilityUsedEnd?.Invoke();
	}

	public void AbilityUseEnd()
	{
		isInUse = false;
	}

	public void AbilityUseStart()
	{
		isInUse = true;
	}

	public void OnUnequipped() {
		HeroMerchant.Instance.heroMerchantController.currentEquipedAbility = null;
	}

	public void OnEquipped() {
		HeroMerchant.Instance.heroMerchantController.currentEquipedAbility = this;
	}
}
