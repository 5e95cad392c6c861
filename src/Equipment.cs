/*
 * Wraps one wearable item instance. Init loads the master's stats into an EquipmentStats component
 * and spawns hidden art under the "Logic" child. OnEquipped adds those stats to the hero's stats
 * and shows the art; for head, body and boots it also registers itself and its animator on the
 * hero's controller. OnUnequipped reverses these steps. EnchantWith stacks recipe stats into the
 * same EquipmentStats, which pushes the difference to the hero at once while the item is worn. The
 * art's animator is kept in step with the hero's by copying its state and parameters.
 */
using UnityEngine;
using UnityEngine.UI;
public class Equipment : MonoBehaviour
{
	public EquipmentItemMaster equipmentMaster;
	/// <summary>
	/// Counts applied enchantments; Init resets it to zero and EnchantWith compares it with the
	/// configured cap.
	/// </summary>
	public int enchantmentLevel = 0;
	private EquipmentStats _equipmentStats;
	private GameObject _inGameArt;
	public GameObject InGameArt 
	{
		get 
		{
			return _inGameArt;
		}
	}
	private Animator _animator;
	public Animator Animator 
	{
		get 
		{
			return _animator;
		}
	}
	public SpriteRenderer equipmentRenderer;
	
	public void Init(EquipmentItemMaster master)
	{
		equipmentMaster = master;
		enchantmentLevel = 0;
		// GetOrAddComponent reuses an existing EquipmentStats instead of adding a second one; its
		// modificator is created in Awake, which must have run before AddModificator.
		_equipmentStats = gameObject.GetOrAddComponent<EquipmentStats>();
		_equipmentStats.AddModificator(equipmentMaster.stats);
		// With no prefab, the art fields stay unset, and HideInGameArt and ShowInGameArt return
		// early.
		GameObject equipmentPrefab = ItemDatabase.GetPrefab(master.inGameArtPrefabName);
		if(equipmentPrefab)
		{
			_inGameArt = GameObject.Instantiate(equipmentPrefab) as GameObject;
			_inGameArt.transform.parent = transform.Find("Logic");
			_inGameArt.transform.Reset();
			_animator = _inGameArt.GetComponent<Animator>();
			equipmentRenderer = _inGameArt.GetComponentInChildren<SpriteRenderer>();
			// Art starts hidden until the item is equipped.
			HideInGameArt();
		}
	}
	public void OnEquipped()
	{
		// Stats go to the hero before the art is shown; OnUnequipped subtracts them again.
		AddEquipmentStatIncrementsToCarrier();
		ShowInGameArt();
		//Refresh animator on hero 
		HeroMerchant heroMerchant = HeroMerchant.Instance;
		HeroMerchantController heroMerchantController = heroMerchant.heroMerchantController;
		Animator actualHeroAnimator = heroMerchantController.GetComponent<Animator>();
		// Only the three armor slots register with the controller; weapon, ability and potion
		// slots get stats and art but no controller link.
		switch(equipmentMaster.equipmentSlot)
		{
		case EquipmentItemMaster.EquipmentSlot.Head:
			heroMerchantController.equipedHelmetArmor = this;
			heroMerchantController.helmetArmorAnimator = _animator;
			CopyAnimatorParameters(actualHeroAnimator,_animator);
			// The worn piece's material is set to white with zero _FlashAmount when equipped.
			var helmetSprite = _animator.GetComponentInChildren<SpriteRenderer>();
			if (helmetSprite != null)
			{
			    helmetSprite.material.SetColor("_Color", Color.white);
			    helmetSprite.material.SetFloat("_FlashAmount",0f);
			}
			
			break;
		case EquipmentItemMaster.EquipmentSlot.Body:
			heroMerchantController.equipedChestArmor = this;
			heroMerchantController.chestArmorAnimator = _animator;
			CopyAnimatorParameters(actualHeroAnimator,_animator);
			var chestSprite = _animator.GetComponentInChildren<SpriteRenderer>();
			if (chestSprite != null)
			{
			    chestSprite.material.SetColor("_Color", Color.white);
			    chestSprite.material.SetFloat("_FlashAmount", 0f);
			}
			break;

		case EquipmentItemMaster.EquipmentSlot.Boots:
			heroMerchantController.equipedBootsArmor = this;
			heroMerchantController.bootsArmorAnimator = _animator;
			CopyAnimatorParameters(actualHeroAnimator,_animator);
			var bootsSprite = _animator.GetComponentInChildren<SpriteRenderer>();
			if (bootsSprite != null)
			{
			    bootsSprite.material.SetColor("_Color", Color.white);
			    bootsSprite.material.SetFloat("_FlashAmount", 0f);
			}
            break;
		case EquipmentItemMaster.EquipmentSlot.Weapon:
			break;

		case EquipmentItemMaster.EquipmentSlot.Ability:
			break;

		case EquipmentItemMaster.EquipmentSlot.Potion:
			break;
    }
		
	}
	public void OnUnequipped()
	{
		// Clears only the controller fields that OnEquipped set; the art is hidden, not destroyed.
		SubstractEquipmentStatIncrementsToCarrier();
		HideInGameArt();
		HeroMerchantController heroMerchantController = HeroMerchant.Instance.heroMerchantController;
		switch(equipmentMaster.equipmentSlot)
		{
		case EquipmentItemMaster.EquipmentSlot.Head:
			heroMerchantController.equipedHelmetArmor = null;
			heroMerchantController.helmetArmorAnimator = null;
			break;
			
		case EquipmentItemMaster.EquipmentSlot.Body:
			heroMerchantController.equipedChestArmor = null;
			heroMerchantController.chestArmorAnimator = null;
			break;
			
		case EquipmentItemMaster.EquipmentSlot.Boots:
			heroMerchantController.equipedBootsArmor = null;
			heroMerchantController.bootsArmorAnimator = null;
			break;
		case EquipmentItemMaster.EquipmentSlot.Weapon:
			break;
			
		case EquipmentItemMaster.EquipmentSlot.Ability:
			break;
			
		case EquipmentItemMaster.EquipmentSlot.Potion:
			break;
		}
	}
	
	public void OnAddedToContainer()
	{
		// Stored items keep their art hidden.
		HideInGameArt();
	}
	
	public void OnRemovedFromContainer()
	{
	}
	
	public void HideInGameArt()
	{
		if(_inGameArt == null)
		{
			return;
		}
		// Only the children are toggled; the art root stays active, so components on it, such as
		// its Animator, stay active.
		foreach(Transform child in _inGameArt.transform)
		{
			child.gameObject.SetActive(false);
		}
	}
	
	public void ShowInGameArt()
	{
		if(_inGameArt == null)
		{
			return;
		}
		foreach(Transform child in _inGameArt.transform)
		{
			child.gameObject.SetActive(true);
		}


		// Each sprite under the art is ordered over the hero's depthOrderer, so every such
		// renderer is expected to carry a SpriteDepthOrderRender.
		foreach(SpriteRenderer spriteRend in _inGameArt.GetComponentsInChildren<SpriteRenderer>())
		{
			spriteRend.GetComponent<SpriteDepthOrderRender>().SetOver(HeroMerchant.Instance.depthOrderer);
		}
		HeroMerchant heroMerchant = HeroMerchant.Instance;
		HeroMerchantController heroMerchantController = heroMerchant.heroMerchantController;
		Animator actualHeroAnimator = heroMerchantController.GetComponent<Animator>();
		// Shown art jumps to the hero's current animation state, so the two play in step.
		CopyAnimatorParameters(actualHeroAnimator, _animator);
	}
	private void AddEquipmentStatIncrementsToCarrier()
	{
		_equipmentStats.AddToHeroMerchant(HeroMerchant.Instance.heroMerchantStats);
	}
	private void SubstractEquipmentStatIncrementsToCarrier()
	{
		_equipmentStats.SubtractToHeroMerchant(HeroMerchant.Instance.heroMerchantStats);
	}
	public bool EnchantWith(EnchantmentRecipe recipe)
	{
		if(recipe != null) {
			// Weapons are capped by maxWeaponEnchantmentLevel and all other items by
			// maxEnchantmentLevel. Example: with a cap of 3 and enchantmentLevel 3, the recipe is
			// ignored and the level stays 3.
			bool maxEnchantmentLevelReached = ((equipmentMaster is WeaponEquipmentMaster && enchantmentLevel >= Constants.GetInt("maxWeaponEnchantmentLevel")) || (!(equipmentMaster is WeaponEquipmentMaster) && enchantmentLevel >= Constants.GetInt("maxEnchantmentLevel")));
			if (!maxEnchantmentLevelReached) {
				_equipmentStats.AddModificator(recipe.stats);
				enchantmentLevel++;
			}
			// Returns true for any non-null recipe, whether or not the cap stopped the
			// enchantment; it returns false only for null.
			return true;
		} else
		{
			return false;
		}
	}

	void CopyAnimatorParameters(Animator from, Animator to)
	{
		// Plays the hero's layer-0 state on the target at the same normalized time with zero fade,
		// so the switch is instant.
		to.CrossFade(from.GetCurrentAnimatorStateInfo(0).fullPathHash, 0.0f, 0, from.GetCurrentAnimatorStateInfo(0).normalizedTime);

		for (int i = 0; i < from.parameterCount; i++)
		{
			AnimatorControllerParameter param = from.GetParameter(i);
			switch (param.type)
			{
				case AnimatorControllerParameterType.Float:
					// Parameters are matched by name hash, so only target parameters with the same
					// names take the values.
					to.SetFloat(param.nameHash, from.GetFloat(param.nameHash));
					break;
				case AnimatorControllerParameterType.Int:
					to.SetInteger(param.nameHash, from.GetInteger(param.nameHash));
					break;
				case AnimatorControllerParameterType.Bool:
				// Trigger parameters are copied through the bool accessors as well.
				case AnimatorControllerParameterType.Trigger:
					to.SetBool(param.nameHash, from.GetBool(param.nameHash));
					break;
			}
		}
	}
}
