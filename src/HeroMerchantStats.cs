/*
 * Holds the hero's bounded stats, each a Stat built in Init from three constants read by key, and
 * reacts to changes in them. Gold changes unlock tiered achievements, and current-health changes
 * call Die once health reaches the minimum. Invincibility works by switching
 * currentHealth.variableStat off. It can be lifted after a delay through a DOTween delayed call,
 * and each switch is announced through the static OnBecameInvincible event. Init must run before
 * the other methods, because every Stat field is null until then and OnDestroy reads gold.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using EvsaLin;
using EvsaLin.Platforms;

public class HeroMerchantStats : MonoBehaviour
{
    public Stat gold;
    public Stat fullHealth;
    public Stat currentHealth;
    public Stat speed;
    public Stat intelligence;
    public Stat strength;
    public Stat defense;
    public Stat absorption;
    public Stat shield;

    public ObscuredBool isDead;

    public static event Action<bool> OnBecameInvincible;

    private Tween _tweenInvincible;

    public void Init()
    {
        gold = new Stat(Constants.GetFloat("kMaxGold"), Constants.GetFloat("kMinGold"), Constants.GetFloat("kInitGold"));
        fullHealth = new Stat(Constants.GetFloat("kMaxHealth"), Constants.GetFloat("kMinHealth"), Constants.GetFloat("kBaseHealth"));
        currentHealth = new Stat(Constants.GetFloat("kMaxHealth"), Constants.GetFloat("kMinHealth"), Constants.GetFloat("kBaseHealth"));
        speed = new Stat(Constants.GetFloat("kMaxSpeed"), Constants.GetFloat("kMinSpeed"), Constants.GetFloat("kBaseSpeed"));
        intelligence = new Stat(Constants.GetFloat("kMaxIntelligence"), Constants.GetFloat("kMinIntelligence"), Constants.GetFloat("kBaseIntelligence"));
        strength = new Stat(Constants.GetFloat("kMaxStrength"), Constants.GetFloat("kMinStrength"), Constants.GetFloat("kBaseStrength"));
        defense = new Stat(Constants.GetFloat("kMaxDefense"), Constants.GetFloat("kMinDefense"), Constants.GetFloat("kBaseDefense"));
        absorption = new Stat(Constants.GetFloat("kMaxAbsorption"), Constants.GetFloat("kMinAbsorption"), Constants.GetFloat("kBaseAbsorption"));
        shield = new Stat(Constants.GetFloat("kMaxShield"), Constants.GetFloat("kMinShield"), Constants.GetFloat("kBaseShield"));
        // From here on every current-health change reaches HealthValueChanged, which is the only
        // shown path to Die.
        currentHealth.OnStateUpdated += HealthValueChanged;

        isDead = false;
        // Replaces the initial gold constant with the amount stored in the active game slot.
        gold.Value = GameManager.Instance.currentGameSlot.willGold;
        GUIManager.Instance.HUDSPanel.GetComponent<HUDManager>().UpdateGoldQuantity(0, gold.Value, true);
        // Subscribing after loading the saved gold keeps that assignment from reaching the
        // achievement check here.
        gold.OnStateUpdated += OnGoldStateUpdated;
    }

    private void OnGoldStateUpdated(float gold)
    {
        if (gold >= 5000)
        {
            Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_I");
            if (gold >= 50000)
            {
                Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_II");
                if (gold >= 100000)
                {
                    Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_III");
                    if (gold >= 1000000)
                    {
                        Platform.Achievements.UnlockAchievement("GOLD_QUANTITY_IV");
                    }
                }
            }
        }
    }

    public void SetInvencible(float time = 0)
    {
        // Killing the pending timer first stops an earlier delayed call from ending this new
        // invincibility too soon.
        if (_tweenInvincible != null)
        {
            _tweenInvincible.Kill();
            _tweenInvincible = null;
        }
        currentHealth.variableStat = false;
        // With time 0 no timer is made, so invincibility lasts until SetVencible is called.
        if (time > 0)
        {
            _tweenInvincible = DOVirtual.DelayedCall(time, SetVencible);
        }
        if (OnBecameInvincible != null)
            OnBecameInvincible(true);
    }

    public void SetVencible()
    {
        // Killing the tween here means a manual call also cancels any pending delayed call.
        if (_tweenInvincible != null)
        {
            _tweenInvincible.Kill();
            _tweenInvincible = null;
        }
        currentHealth.variableStat = true;
        if (OnBecameInvincible != null)
            OnBecameInvincible(false);
    }

    public void RecoverAllHealth()
    {
        isDead = false;
        // Keeps the current variableStat and turns it on, so the assignment takes effect even
        // while invincible. The old state is then restored.
        bool invencible = currentHealth.variableStat;
        currentHealth.variableStat = true;
        currentHealth.Value = currentHealth.maxValue;
        currentHealth.variableStat = invencible;
    }

    public void HealthValueChanged(float newtHealthValue)
    {
        // The isDead guard stops Die from running again while health keeps falling after death.
        // For example, with a minimum of 0, a value of -5 calls Die once.
        if (!isDead)
        {
            if (newtHealthValue <= Constants.GetFloat("kMinHealth"))
            {
                Die();
            }
        }
    }

    public void MaxHealthValueChanged(float newMaxHealthValue)
    {
        // Applies the same death rule to changes in maximum health.
        if (!isDead)
        {
            if (newMaxHealthValue <= Constants.GetFloat("kMinHealth"))
            {
                Die();
            }
        }
    }

    public void Die()
    {
        isDead = true;
        HeroMerchant.Instance.heroMerchantController.StopMovement();
        HeroMerchant.Instance.heroMerchantController.ResetCurrentWeaponAnimator();
        HeroMerchant.Instance.heroMerchantController.ResetCharacterSecondaryAttacks();
        HeroMerchant.Instance.heroMerchantController.SetArmorAnimatorTrigger("Death");
        HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();

        HeroMerchant.Instance.heroMerchantController.secondaryAttackReady = false;
        HeroMerchant.Instance.heroMerchantController.PlayDeathAnimation();

        // With no time given, invincibility has no timer, so later damage cannot change health
        // after death.
        SetInvencible();
        HeroMerchant.Instance.heroMerchantController.ResetSpeedFactor();
        HeroMerchant.Instance.heroMerchantController.StopVibration();
        HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
        HeroMerchant.Instance.heroMerchantController.isTrapped = false;

        HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
    }

    /// <summary>
    /// Hides the armor before loading the town scene from the dungeon.
    /// </summary>
    public void ReturnToShop() {
        HeroMerchant.Instance.heroMerchantController.HideHeroMerchantArmor();
        GameManager.Instance.LoadTownSceneFromDungeon(false);
    }

    private void OnDestroy()
    {
        gold.OnStateUpdated -= OnGoldStateUpdated;
    }
}
