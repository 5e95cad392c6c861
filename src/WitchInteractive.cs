/*
 * Drives the witch shopkeeper: its two dialog options open the potions and enchantment panels, and
 * a warning signal lights up when there is something unseen to look at. The check reads
 * RecipeManager for unlocked, unseen witch recipes and for level-0 enchantments matching equipment
 * sold in the shop, and it reruns on every day-time change. The class also keeps an optional pet
 * inside a rectangle each frame, draws that rectangle in the editor, and supplies talk-action text
 * and blocking for IActionable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLin.Languages.I2;
using UnityEngine;

public class WitchInteractive : ShopkeeperInteractive, IActionable
{
    [Space]
    public GameObject witchPet;
    public Rect petAllowedArea;

    public override void RefreshHasToSeeSomething()
    {
        // True when any witch collection holds a recipe that is unlocked and not yet seen.
        bool hasUnlockedRecipesToSee = RecipeManager.Instance.witchRecipes.Find(x => x.recipes.Find(y => y.IsUnlocked() && !y.IsSeen()) != null) != null;
        List<ItemStack> allItems = ShopManager.Instance.GetAllItemsOfType((HeroMerchantInventory.EquipmentSlot.Head), HeroMerchantInventory.EquipmentSlot.Body, HeroMerchantInventory.EquipmentSlot.Boots, HeroMerchantInventory.EquipmentSlot.Weapon1, HeroMerchantInventory.EquipmentSlot.Weapon2);
        // Looks up level-0 enchantments by the names of shop items in the five equipment slots.
        // Items without enchantments are dropped, and any unseen ones left after RemoveAll light
        // the signal.
        List<EnchantmentRecipe> allEnchantments = RecipeManager.Instance.GetEnchantments(allItems.ConvertAll(stack => stack.master.name), 0);
        allEnchantments.RemoveAll(x => x.IsSeen());
        bool hasUnlockedEnchantmentsToSee = allEnchantments.Count > 0;

        bool hasToSeeSomething = hasUnlockedEnchantmentsToSee || hasUnlockedRecipesToSee;
        gameObjectWarningSignal.SetActive(hasToSeeSomething);
    }

    protected override void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        RefreshHasToSeeSomething();
    }

    protected override void OnOption1Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToWitchPotionsPanel();
    }

    protected override void OnOption2Selected()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.GoToWitchEnchantmentPanel();
    }


    protected override bool HasToPlayUnlockText()
    {
        // The unlock text plays once per save: the base check must pass, and the slot flag set by
        // MarkUnlockTextAsPlayed must still be false.
        return base.HasToPlayUnlockText() && !GameManager.Instance.currentGameSlot.townboardSaveInfo.witchPlayedUnlockedText;
    }

    protected override void MarkUnlockTextAsPlayed()
    {
        GameManager.Instance.currentGameSlot.townboardSaveInfo.witchPlayedUnlockedText = true;
    }

    protected override KeyValuePair<string, string>[] GetDialogParams()
    {
        return new KeyValuePair<string, string>[]{ new KeyValuePair<string, string>("WITCH_TITLE", Localization.Get("GUI/WITCH_TITLE")) };
    }

	public void ActivateWitchPet()
	{
		// Sets up the pet as a Slime enemy, marks it invincible and sets it chasing the player.
		witchPet.GetComponent<Enemy>().Init("Slime");
        witchPet.GetComponent<Enemy>().enemyStats.Invencible = true;
		witchPet.GetComponent<EnemyBehaviour>().StartTargetingPlayer();
	}

    public bool IsWitchPetActive()
    {
        return witchPet && witchPet.activeInHierarchy;
    }
    
    private void OnDrawGizmosSelected()
    {
            // The rectangle is drawn in the XY plane at z 0, matching the XY check in LateUpdate.
            Vector3 bottomLeft = new Vector3(petAllowedArea.xMin, petAllowedArea.yMin);
            Vector3 bottomRight = new Vector3(petAllowedArea.xMax, petAllowedArea.yMin);
            Vector3 TopLeft = new Vector3(petAllowedArea.xMin, petAllowedArea.yMax);
            Vector3 TopRight = new Vector3(petAllowedArea.xMax, petAllowedArea.yMax);

            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomLeft, TopLeft);               
            Gizmos.DrawLine(TopRight, TopLeft);                 
            Gizmos.DrawLine(TopRight, bottomRight);             
    }

    private void LateUpdate()
    {
        if (!witchPet)
        {
            return;
        }

        // Rect.Contains tests only x and y. A pet outside is moved to the nearest point of the
        // rectangle: x 12 against an xMax of 10 becomes 10, while z is left unchanged.
        if (!petAllowedArea.Contains(witchPet.transform.position))
        {
            Vector3 pos = witchPet.transform.position;
            pos.x = Mathf.Clamp(pos.x, petAllowedArea.xMin, petAllowedArea.xMax);
            pos.y = Mathf.Clamp(pos.y, petAllowedArea.yMin, petAllowedArea.yMax);
            witchPet.transform.position = pos;
        }
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }
    
    public bool IsInstantActionBlocked()
    {
        // Talking is blocked while the dialog is still animating text or waiting for input.
        return _optionsDialog.IsAnimatingText() || _optionsDialog.IsWaitingForInput();
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        // There is no long-press action, so it is always blocked and its text is empty.
        return true;
    }
}
