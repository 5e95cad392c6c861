/*
 * Drives the player character each frame: reads stick and button input, moves the transform by
 * hand while box casts stop it at walls and nudge it around corners, and turns attack, ability,
 * pendant, mirror, interaction, potion and weapon-swap input into Animator parameters. The body
 * Animator is mirrored onto the three armor Animators and a separate weapon Animator, so parameter
 * changes go through the SetArmorAnimator helpers to keep those layers in step. Animator state
 * enter and exit callbacks registered in Start call back into the attack, secondary and ability
 * methods, which lock and unlock movement and attack input. Init must run before Update does
 * anything, because it wires the stats, child objects and bare-hands weapon that most methods rely
 * on. Hole falls, damage flashes, invincibility blinking and scripted moves are timed with DOTween
 * delayed calls kept in fields so later calls can cancel them.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class HeroMerchantController : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of PlayFallAnimation when the current room's OnPlayerFallsOnHole returned
    /// false or there was no dungeon room, in place of the respawn and fall damage; being static,
    /// subscribers hear this from any instance.
    /// </summary>
    public static event Action OnSpecialHoleFall;

    /// <summary>
    /// Gameplay input actions; Init overwrites whatever is assigned here with
    /// InputActionsManager.Instance.actions, so an Inspector value does not survive Init.
    /// </summary>
    public HeroMerchantActions inputDevice;
    private string lastGameControllerTypeName;
    private HeroMerchant heroMerchant;
    /// <summary>
    /// Cached in Init and again lazily in AllowMovement; used for impulses and for clearing physics
    /// velocity on teleport, while regular walking moves the transform directly in Update.
    /// </summary>
    private Rigidbody2D characterRigidbody;

    /// <summary>
    /// Raised from the currentEquippedWeapon setter on each assignment when subscribed, including
    /// when null is replaced by bare hands; direct writes to the backing field, as in Init, skip
    /// it.
    /// </summary>
    public event Action OnChangedWeapon;

    [HideInInspector]
    public BoxCollider2D characterCollider;
    public GameObject heroMerchantArt;
    /// <summary>
    /// Set once a long press has fired, or while Action1 is held with nothing in front, so the same
    /// hold cannot also count as a tap or a second long press; cleared when Action1 is released in
    /// front of an actionable object.
    /// </summary>
    private bool _isAction1Blocked;
    public bool isTrapped;
    public Animator bubble;
    /// <summary>
    /// True while a MoveAutomaticallyToPoint tween runs; UpdateMoveAnimations then leaves the Walk
    /// bool and trail alone so an idle stick does not switch the scripted walk animation off.
    /// </summary>
    private bool ismovedExternally;
    /// <summary>
    /// Raw speed stat copied in Init and refreshed by PlayerMoveSpeedUpdated; Update multiplies it
    /// by speedFactor and Time.deltaTime to get each frame's translation.
    /// </summary>
    private float currentPlayerMoveSpeed;
    /// <summary>
    /// The world-space step Update computed most recently; it keeps its old value on frames where
    /// no movement is applied.
    /// </summary>
    public Vector3 move;
    private Vector3 lastTeleportedPosition;
    /// <summary>
    /// True from PlayDamagedEffect until the delayed SetPlayingDamagedEffectToFalse; while set,
    /// UpdateMoveAnimations keeps normal wall collision even if the hero is intangible, and
    /// UseAbility cuts the flash short.
    /// </summary>
    private bool playingDamagedEffect;
    /// <summary>
    /// Latches the pendant/mirror hold so Update keeps counting down on frames where
    /// Action2.WasPressed is false; cleared on release, when the pendant fires, and by
    /// ResetPendantShortcut on damage.
    /// </summary>
    private bool _isChargingPendant;
    /// <summary>
    /// Seconds left before the hold acts: it starts at quickConsumeFirstDelay, and after each item
    /// thrown into the mirror it restarts at quickConsumeItemDelay, which paces repeated throws
    /// while the button stays down.
    /// </summary>
    private float _quickConsumeItemDelay;
    /// <summary>
    /// Pendant charge countdown; it is always reset to exactly the quickConsumeUsePendantDelay
    /// constant, which lets Update spot the first charging frame with an equality test and start
    /// the HUD charge once.
    /// </summary>
    private float _quickConsumeUsePendantDelay;
    public Material fallMaterial;
    public bool _canMove;
    private bool _attackInputEnabled;
    private bool _isMoveInputEnabled;
    private bool _isHorizontalMoveInputEnabled;
    private bool _isVerticalMoveInputEnabled;
    public GameObject potionGameObjectEffect;
    private float velX;
    private float velY;
    /// <summary>
    /// Multiplier on currentPlayerMoveSpeed for both the Update translation and the
    /// PlayerTotalMoveSpeed animator parameter; Init sets it from willDungeonModeSpeedFactor, and
    /// AddSpeedFactorMultiplier scales it in place, so two calls with 0.5 leave a quarter.
    /// </summary>
    public float speedFactor;
    /// <summary>
    /// The timer-less slow-down made by ApplyShieldSpeedFactor; kept so later calls restart it
    /// instead of adding another, and destroyed by UnapplyShieldSpeedFactor.
    /// </summary>
    public SpeedEffect shieldedSpeedEffect;
    private bool _canAttack;
    private int _comboCounter;
    /// <summary>
    /// Public backing field; writing it directly skips the weapon Animator update that the
    /// secondaryAttackReady property performs.
    /// </summary>
    public bool _secondaryAttackReady;
    /// <summary>
    /// Stick direction parsed each Update; decides whether attack lunges go ahead and which way the
    /// hero faces once attacks and abilities end.
    /// </summary>
    public Direction inputDirection;
    /// <summary>
    /// Delayed call that ends the current lunge, knockback or nudge; kept so the next such move can
    /// finish it first rather than have two timers stop movement at different moments.
    /// </summary>
    private Tween moveWillWhileAttackingTween;
    [HideInInspector]
    public GameObject weapon;
    public Animator weaponAnimator;
    /// <summary>
    /// Hidden, non-pickable Bare Hands weapon built in Init; the weapon setter and the weapon-set
    /// change fall back to it and its Animator when no weapon is equipped.
    /// </summary>
    private Weapon _bareHandsWeapon;
    private Weapon _currentEquippedWeapon;
    private Ability _currentEquipedAbility;
    /// <summary>
    /// Index of the active weapon set, 0 or 1 in the handlers here; equip and unequip events for
    /// the other set's slots are ignored.
    /// </summary>
    private int _currentWeaponSet;
    [HideInInspector]
    public Animator characterAnimator;
    private GhostEffect abilityTrail;
    /// <summary>
    /// Normalized-time thresholds read from constants in Init: past its weapon's threshold a main
    /// attack may be chained or swapped, and past mainAttackToSecondaryAttack it may turn into the
    /// secondary attack.
    /// </summary>
    private float shortSwordAttackToAttackNormalizedTimeWindow;
    private float bigSwordAttackToAttackNormalizedTimeWindow;
    private float spearAttackToAttackNormalizedTimeWindow;
    private float glovesAttackToAttackNormalizedTimeWindow;
    private float bowAttackToAttackNormalizedTimeWindow;
    private float mainAttackToSecondaryAttackNormalizedTimeWindow;
    [HideInInspector]
    public GameObject helmetArmor;
    [HideInInspector]
    public Equipment equipedHelmetArmor;
    [HideInInspector]
    public Animator helmetArmorAnimator;
    [HideInInspector]
    public GameObject chestArmor;
    [HideInInspector]
    public Equipment equipedChestArmor;
    [HideInInspector]
    public Animator chestArmorAnimator;
    [HideInInspector]
    public GameObject bootsArmor;
    [HideInInspector]
    public Equipment equipedBootsArmor;
    [HideInInspector]
    public Animator bootsArmorAnimator;
    public GameObject leftActionArea;
    public GameObject rightActionArea;
    public GameObject frontActionArea;
    public GameObject backActionArea;
    /// <summary>
    /// Trigger currently sent Activate; CheckActionableObject swaps it as the facing area changes,
    /// and Update clears it when the hero leaves it or nothing is actionable.
    /// </summary>
    public ActionTrigger _activatedTrigger;
    /// <summary>
    /// Set at the start of Init; Update returns early until then, since nearly everything it
    /// touches is wired by Init.
    /// </summary>
    private bool _init;
    /// <summary>
    /// Dead zone cached in Start; UpdateAnimationHeroDirection compares stick axes with it, while
    /// the other checks read the constant afresh.
    /// </summary>
    private float _lowerDeadZone;
    /// <summary>
    /// Accumulates Time.deltaTime so CheckForHoles runs roughly every checkForHolesTimerStep
    /// seconds rather than each frame.
    /// </summary>
    private float checkForHolesTimer;
    /// <summary>
    /// Bit mask for the SunkenObstacle layer, built in Start; CheckForHoles overlaps against it.
    /// </summary>
    private LayerMask holesMask;
    /// <summary>
    /// Last position where CheckForHoles found at least one probe off the hole layer; used as the
    /// respawn point after a fall.
    /// </summary>
    private Vector3 lastHolesFreePosition;
    /// <summary>
    /// Mask for the Item layer, used by Update to find pickups to pull toward the hero.
    /// </summary>
    private LayerMask items;
    /// <summary>
    /// Callback stored by UsePendant and run when the UsePendant animator state exits; a later
    /// UsePendant call replaces it.
    /// </summary>
    private Action OnUsedPendantCallback;
    /// <summary>
    /// True from ApplyMissedAttack or ApplyRollBack until the MissAttack state exits; while set,
    /// Update starts no main or secondary attack.
    /// </summary>
    public bool isMissed;
    private RaycastHit2D moveCollisionInfo;
    /// <summary>
    /// Layers box-cast against in UpdateMoveAnimations: this set while tangible, the god-mode set
    /// while flying or intangible, and the slide set for the corner-slide probes.
    /// </summary>
    public LayerMask collisionDetectionLayers;
    public LayerMask godModeCollisionDetectionLayers;
    public LayerMask slideCollisionDetectionLayers;
    /// <summary>
    /// Seconds spent pushing into a Hole or NextLevelPortal collider; reset on a frame without that
    /// contact, and a fall starts once it exceeds maxTimePushingHoles.
    /// </summary>
    private float timePushingHoles;
    /// <summary>
    /// Seconds spent pushing into a DungeonLevelDoor, compared with maxTimePushingDoors before the
    /// door is entered.
    /// </summary>
    private float timePushingDoors;
    /// <summary>
    /// True from the start of PlayFallAnimation until its spin tween completes; blocks attacks,
    /// abilities and CheckForHoles from starting another fall.
    /// </summary>
    private bool isFalling;
    /// <summary>
    /// Seconds Action1 has been held with an actionable object ahead; compared with 1 s for
    /// long-press actions and 0.2 s for a tap.
    /// </summary>
    private float timeAction1IsPressed;
    /// <summary>
    /// Health seen at the last change; OnHealthChanged plays the damaged animation only when the
    /// new value is lower.
    /// </summary>
    private float previousHealth;
    /// <summary>
    /// Pending delayed calls of the damage flash and the invincibility blink, kept so a new flash,
    /// an ability or an art toggle can kill them before they fire.
    /// </summary>
    private Tween _tweenColorWhite;
    private Tween _tweenColorRed;
    private Tween _tweenColorDefault;
    private Tween _tweenDelayedHide;
    private Tween _tweenHidePlayerFromInvincible;
    private Tween _tweenShowPlayerFromInvincible;
    private Tween _tweenSetPlayerDamagedEffectToFalse;
    private bool previousHealthVariability;
    /// <summary>
    /// Set by SetIntangibleMode and cleared by SetDefaultMode; while true, and unless
    /// holes-intangible or flashing, movement uses the god-mode collision layers and CheckForHoles
    /// starts no fall unless holes-intangible.
    /// </summary>
    private bool isIntangible;
    /// <summary>
    /// When true, the intangible hero still collides with SunkenObstacle and falls at once when
    /// pushing into a hole.
    /// </summary>
    private bool isHolesIntangible;
    [Header("Trail")]
    public ParticleSystem MerchantHeroMerchantTrail;
    public ParticleSystem foresHeroMerchantTrail;
    /// <summary>
    /// Trail particle system chosen by UpdateTrailByCulture; UpdateMoveAnimations and
    /// MoveAutomaticallyToPoint play it while walking, and UpdateMoveAnimations stops it when idle.
    /// </summary>
    private ParticleSystem currentHeroMerchantTrail;
    private ActionArea lastActionArea;
    public ParticleSystem abilityEffect;
    private int currentAbilityEffect;
    /// <summary>
    /// Ability that was equipped on first entering grass; non-null means the grass setup has run,
    /// and its OnAbilityUsedEnd event re-runs OnEnterGrass until OnExitGrass unsubscribes.
    /// </summary>
    private Ability OnGrassEnteredAbility;
    public bool isInGrass;
    [HideInInspector]
    public string grassTag;
    public bool canUseMirrorShortcut;
    /// <summary>
    /// Half-angle in degrees of the cone used by IsEnemyInFieldOfVisionWhileBlocking.
    /// </summary>
    private float defensiveFieldOfVisionAngle = 60f;
    /// <summary>
    /// Slot of the last item thrown into the mirror; -1 makes the first decrement wrap to the last
    /// slot, so the scan starts from the end of the inventory.
    /// </summary>
    private int _quickConsumeLastIndex = -1;
    public Direction heroDirection = Direction.Front;
    [HideInInspector]
    public int maxComboCounter = 3;
    [HideInInspector]
    public float lastComboHitDamageMultiplier = 2f;
    public string stepSound = "will_step_town_wood";
    /// <summary>
    /// Overrides stepSound in PlayStepSound while non-empty; ResetSpeedFactor sets it to null.
    /// </summary>
    public string stepTemporalSound = string.Empty;
    private float checkForHolesTimerStep = 0.2f;
    /// <summary>
    /// Radius searched for items to pull in; the pull speed in Update also falls to zero at this
    /// distance.
    /// </summary>
    private float itemAttrackRadius = 30f;
    private float maxTimePushingHoles = 0.6f;
    private float maxTimePushingDoors = 0.15f;
    private float holesCheckOffset = 10f;
    /// <summary>
    /// Cleared while Action3 is held during a secondary attack so the bumpers cannot swap weapon
    /// sets mid-attack; set again once Action3 is released.
    /// </summary>
    private bool _canToggleWeapon = true;

    /// <summary>
    /// Subscribed to the speed stat in Init. Stores the raw speed for Update and sends the
    /// animators its ratio to the base speed: speed 60 with speedFactor 1 and kBaseSpeed 40 gives
    /// PlayerTotalMoveSpeed 1.5.
    /// </summary>
    public void PlayerMoveSpeedUpdated(float newValue)
    {
        currentPlayerMoveSpeed = newValue;
        newValue = currentPlayerMoveSpeed * speedFactor / Constants.GetFloat("kBaseSpeed");
        characterAnimator.SetFloat("PlayerTotalMoveSpeed", newValue);
        SetArmorAnimatorFloat("PlayerTotalMoveSpeed", newValue);
    }

    /// <summary>
    /// Setting canMove also sets canAttack to the same value, except in shop mode or before Init
    /// has found the HeroMerchant, where attacking is switched off whatever value is given.
    /// </summary>
    public bool canMove
    {
        get
        {
            return _canMove;
        }
        set
        {
            _canMove = value;
            if (heroMerchant == null || heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
            {
                _canAttack = false;
            }
            else
            {
                _canAttack = _canMove;
            }
        }
    }

    /// <summary>
    /// The HUD attack icon is told only when the value changes, so repeated enables or disables do
    /// not re-trigger it.
    /// </summary>
    public bool attackInputEnabled
    {
        get
        {
            return _attackInputEnabled;
        }
        set
        {
            if (_attackInputEnabled != value)
            {
                HUDManager.Instance.HideAttack(!value);
            }
            _attackInputEnabled = value;
        }
    }

    /// <summary>
    /// Zeroes velocity as well, so a held stick stops the hero at once; UpdateMoveAnimations does
    /// not refill velX/velY from the stick until EnableMoveInput.
    /// </summary>
    public void DisableMoveInput()
    {
        _isMoveInputEnabled = false;
        velX = 0f;
        velY = 0f;
    }

    /// <summary>
    /// Keeps velX/velY, so a lunge or knockback already under way carries on while the stick is
    /// ignored.
    /// </summary>
    public void DisableMoveInputWithoutResettingSpeed()
    {
        _isMoveInputEnabled = false;
    }

    /// <summary>
    /// Also re-enables both axes, undoing DisableHorizontalMoveInput and DisableVerticalMoveInput.
    /// </summary>
    public void EnableMoveInput()
    {
        _isMoveInputEnabled = true;
        _isHorizontalMoveInputEnabled = true;
        _isVerticalMoveInputEnabled = true;
    }

    public bool IsMoveInputEnabled()
    {
        return _isMoveInputEnabled;
    }

    public void EnableAttackInput()
    {
        attackInputEnabled = true;
    }

    public void DisableAttackInput()
    {
        attackInputEnabled = false;
    }

    /// <summary>
    /// Per-axis lock read by UpdateMoveAnimations: a locked axis keeps its last velocity instead of
    /// following the stick.
    /// </summary>
    public void DisableHorizontalMoveInput()
    {
        _isHorizontalMoveInputEnabled = false;
    }

    public void EnableHorizontalMoveInput()
    {
        _isHorizontalMoveInputEnabled = true;
    }

    public void DisableVerticalMoveInput()
    {
        _isVerticalMoveInputEnabled = false;
    }

    public void EnableVerticalMoveInput()
    {
        _isVerticalMoveInputEnabled = true;
    }

    public float _velX
    {
        get { return velX; }
    }

    public float _velY
    {
        get { return velY; }
    }

    /// <summary>
    /// Multiplies in place, so effects compound; dividing by the same multiplier undoes it if
    /// nothing else set speedFactor in between.
    /// </summary>
    public void AddSpeedFactorMultiplier(float multiplier)
    {
        speedFactor *= multiplier;
    }

    /// <summary>
    /// Shorthand for a 20 second speed effect.
    /// </summary>
    public void AddSpeedEffectModifier(float multiplier)
    {
        AddSpeedEffectModifier(multiplier, 20f);
    }

    /// <summary>
    /// Clears the player's existing speed effects through ResetSpeedFactor first, so the new one
    /// replaces rather than stacks on them; the effect object is parented to the hero and
    /// configured before its Init runs.
    /// </summary>
    public SpeedEffect AddSpeedEffectModifier(float multiplier, float time = 1f)
    {
        ResetSpeedFactor();
        GameObject effectObject = new GameObject("speedEffect");
        effectObject.transform.SetParent(transform);
        SpeedEffect speedEffect = effectObject.AddComponent<SpeedEffect>();
        speedEffect.multiplier = multiplier;
        speedEffect.time = time;
        speedEffect.Init();
        return speedEffect;
    }

    /// <summary>
    /// Destroys each SpeedEffect the registry holds for the player, skipping destroyed ones through
    /// Unity's bool check, and clears the temporary step sound so PlayStepSound goes back to
    /// stepSound.
    /// </summary>
    public void ResetSpeedFactor()
    {
        List<MoonlighterEffect> effects = MoonlighterEffectRegistry.GetEffects<SpeedEffect>(MoonlighterEffect.EffectDamageTarget.Player);
        effects.ForEach(effect =>
        {
            if (effect)
            {
                effect.Destroy();
            }
        });
        SetStepTemporalSound(null);
    }

    /// <summary>
    /// Expects an ability to be equipped and does nothing while it is in use. Restarts the existing
    /// shield slow-down; once that was destroyed, Unity's null comparison reports null and a fresh
    /// 0.4x effect with no timer is built.
    /// </summary>
    public void ApplyShieldSpeedFactor()
    {
        if (!currentEquipedAbility.isInUse)
        {
            if (shieldedSpeedEffect != null)
            {
                shieldedSpeedEffect.Restart();
            }
            else
            {
                GameObject effectObject = new GameObject("shieldSpeedEffect");
                shieldedSpeedEffect = effectObject.AddComponent<SpeedEffect>();
                shieldedSpeedEffect.hasTimer = false;
                shieldedSpeedEffect.multiplier = 0.4f;
                shieldedSpeedEffect.transform.SetParent(transform);
                shieldedSpeedEffect.Init();
            }
        }
    }

    /// <summary>
    /// After the object is destroyed the field compares equal to null, so the next
    /// ApplyShieldSpeedFactor builds a new effect.
    /// </summary>
    public void UnapplyShieldSpeedFactor()
    {
        if (shieldedSpeedEffect != null)
        {
            Destroy(shieldedSpeedEffect.gameObject);
        }
    }

    /// <summary>
    /// Re-fetches the Rigidbody2D if missing, then goes through canMove so canAttack follows.
    /// </summary>
    public void AllowMovement()
    {
        if (characterRigidbody == null)
        {
            characterRigidbody = GetComponent<Rigidbody2D>();
        }
        canMove = true;
    }

    public void ForbidMovement()
    {
        canMove = false;
    }

    /// <summary>
    /// Unlike ForbidMovement it also zeroes velocity, so the hero does not keep sliding on the last
    /// input.
    /// </summary>
    public void StopMovement()
    {
        velX = 0f;
        velY = 0f;
        canMove = false;
    }

    public void AllowAttack()
    {
        canAttack = true;
    }

    public void ForbidAttack()
    {
        canAttack = false;
    }

    public bool canAttack
    {
        get { return _canAttack; }
        set { _canAttack = value; }
    }

    /// <summary>
    /// Writes are capped at maxComboCounter: with the default 3, setting 5 stores 3; nothing caps
    /// the lower end.
    /// </summary>
    public int comboCounter
    {
        get { return _comboCounter; }
        set { _comboCounter = Mathf.Min(value, maxComboCounter); }
    }

    public void IncreaseComboCounter()
    {
        comboCounter += 1;
    }

    public void ResetComboCounter()
    {
        comboCounter = 0;
    }

    /// <summary>
    /// Mirrors the flag into the weapon Animator's SecondaryAttackReady bool when there is a weapon
    /// Animator.
    /// </summary>
    public bool secondaryAttackReady
    {
        get
        {
            return _secondaryAttackReady;
        }
        set
        {
            _secondaryAttackReady = value;
            if (weaponAnimator != null)
            {
                weaponAnimator.SetBool("SecondaryAttackReady", _secondaryAttackReady);
            }
        }
    }

    public void StartMovingLeft()
    {
        velX = -1f;
    }

    public void StartMovingRight()
    {
        velX = 1f;
    }

    /// <summary>
    /// Skipped during a roll (an Ability-tagged state), so delayed stop calls scheduled by attacks
    /// cannot cut the roll short.
    /// </summary>
    public void StopMovingHorizontaly()
    {
        if (!IsPlayingRollAnimation())
        {
            velX = 0f;
        }
    }

    public void StartMovingUp()
    {
        velY = 1f;
    }

    public void StartMovingDown()
    {
        velY = -1f;
    }

    public void StopMovingVerticaly()
    {
        if (!IsPlayingRollAnimation())
        {
            velY = 0f;
        }
    }

    /// <summary>
    /// True when either stick axis is not approximately zero; unlike the dead-zone checks
    /// elsewhere, slight drift counts.
    /// </summary>
    private bool IsStickMoved()
    {
        return !Mathf.Approximately(inputDevice.LeftStick.X, 0f) || !Mathf.Approximately(inputDevice.LeftStick.Y, 0f);
    }

    /// <summary>
    /// Lunges only when the stick points the way the attack faces, then stops the axis after 0.1 s
    /// of unscaled time; this inner delayed call is not stored in moveWillWhileAttackingTween.
    /// </summary>
    public void StartMovingLeftIfInputDirection()
    {
        if (inputDirection == Direction.Left && IsStickMoved())
        {
            velX = -1f;
            DOVirtual.DelayedCall(0.1f, StopMovingHorizontaly, true);
        }
    }

    public void StartMovingRightIfInputDirection()
    {
        if (inputDirection == Direction.Right && IsStickMoved())
        {
            velX = 1f;
            DOVirtual.DelayedCall(0.1f, StopMovingHorizontaly, true);
        }
    }

    public void StartMovingUpIfInputDirection()
    {
        if (inputDirection == Direction.Back && IsStickMoved())
        {
            velY = 1f;
            DOVirtual.DelayedCall(0.1f, StopMovingVerticaly, true);
        }
    }

    public void StartMovingDownIfInputDirection()
    {
        if (inputDirection == Direction.Front && IsStickMoved())
        {
            velY = -1f;
            DOVirtual.DelayedCall(0.1f, StopMovingVerticaly, true);
        }
    }

    /// <summary>
    /// Completing rather than killing lets the pending stop callback run immediately, so the
    /// previous move ends before the next one starts.
    /// </summary>
    private void CompleteMoveWhileAttackingTween()
    {
        if (moveWillWhileAttackingTween != null && moveWillWhileAttackingTween.IsPlaying())
        {
            moveWillWhileAttackingTween.Complete();
        }
    }

    /// <summary>
    /// Ends any pending move, lunges if the stick agrees with the facing, and schedules a vertical
    /// stop after time seconds (0.33 by default) of unscaled time; the stop is scheduled even when
    /// no lunge started.
    /// </summary>
    public void MoveUpWithAttackIfInputDirection(float time = 0.33f)
    {
        CompleteMoveWhileAttackingTween();
        StartMovingUpIfInputDirection();
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, StopMovingVerticaly, true);
    }

    public void MoveDownWithAttackIfInputDirection(float time = 0.33f)
    {
        CompleteMoveWhileAttackingTween();
        StartMovingDownIfInputDirection();
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, StopMovingVerticaly, true);
    }

    public void MoveRightWithAttackIfInputDirection(float time = 0.33f)
    {
        CompleteMoveWhileAttackingTween();
        StartMovingRightIfInputDirection();
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, StopMovingHorizontaly, true);
    }

    public void MoveLeftWithAttackIfInputDirection(float time = 0.33f)
    {
        CompleteMoveWhileAttackingTween();
        StartMovingLeftIfInputDirection();
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(time, StopMovingHorizontaly, true);
    }

    /// <summary>
    /// Unconditional nudge: full velocity on one axis for 0.1 s, tracked so the next move can end
    /// it early.
    /// </summary>
    public void MoveRightABit()
    {
        CompleteMoveWhileAttackingTween();
        velX = 1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, StopMovingHorizontaly, true);
    }

    public void MoveLeftABit()
    {
        CompleteMoveWhileAttackingTween();
        velX = -1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, StopMovingHorizontaly, true);
    }

    public void MoveUpABit()
    {
        CompleteMoveWhileAttackingTween();
        velY = 1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, StopMovingVerticaly, true);
    }

    public void MoveDownABit()
    {
        CompleteMoveWhileAttackingTween();
        velY = -1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(0.1f, StopMovingVerticaly, true);
    }

    /// <summary>
    /// Bow recoil along the axis the caller picks, lasting knockbackTimeWithBow seconds; facing is
    /// not consulted.
    /// </summary>
    public void BowKnockbackRight()
    {
        CompleteMoveWhileAttackingTween();
        velX = 1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), StopMovingHorizontaly, true);
    }

    public void BowKnockbackLeft()
    {
        CompleteMoveWhileAttackingTween();
        velX = -1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), StopMovingHorizontaly, true);
    }

    public void BowKnockbackUp()
    {
        CompleteMoveWhileAttackingTween();
        velY = 1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), StopMovingVerticaly, true);
    }

    public void BowKnockbackDown()
    {
        CompleteMoveWhileAttackingTween();
        velY = -1f;
        moveWillWhileAttackingTween = DOVirtual.DelayedCall(Constants.GetFloat("knockbackTimeWithBow"), StopMovingVerticaly, true);
    }

    public void StopMovingVerticalyAndHorizontaly()
    {
        velX = 0f;
        velY = 0f;
    }

    /// <summary>
    /// Impulse mode, so force is a one-off change in momentum divided by the body's mass rather
    /// than a push each physics step.
    /// </summary>
    public void AddForce(Vector2 force)
    {
        characterRigidbody.AddForce(force, ForceMode2D.Impulse);
    }

    /// <summary>
    /// Pushes opposite to facing: facing Left gives +x, facing Front (down) gives +y; force is
    /// passed straight through as the impulse size.
    /// </summary>
    public void AddKnockbackForce(float force)
    {
        switch (heroDirection)
        {
            case Direction.Back:
                AddForce(new Vector2(0f, -1f) * force);
                break;
            case Direction.Left:
                AddForce(new Vector2(1f, 0f) * force);
                break;
            case Direction.Right:
                AddForce(new Vector2(-1f, 0f) * force);
                break;
            case Direction.Front:
                AddForce(new Vector2(0f, 1f) * force);
                break;
            default:
                Debug.LogError("Not supported direction for hero merchant");
                break;
        }
    }

    /// <summary>
    /// Clears rigidbody velocity and sleeps then wakes the body so no leftover physics motion
    /// carries across the jump, and zeroes input velocity; TeleportToKeepingMomentum does none of
    /// this.
    /// </summary>
    public void TeleportTo(Vector3 newPosition)
    {
        characterRigidbody.velocity = Vector3.zero;
        characterRigidbody.Sleep();
        characterRigidbody.WakeUp();
        velX = 0f;
        velY = 0f;
        transform.position = newPosition;
        lastTeleportedPosition = newPosition;
    }

    public void TeleportToKeepingMomentum(Vector3 newPosition)
    {
        transform.position = newPosition;
        lastTeleportedPosition = newPosition;
    }

    /// <summary>
    /// A null or destroyed weapon falls back to bare hands and its Animator; for a real weapon the
    /// caller sets weaponAnimator afterwards, as the equip handlers do right after this setter.
    /// </summary>
    public Weapon currentEquippedWeapon
    {
        get
        {
            return _currentEquippedWeapon;
        }
        set
        {
            _currentEquippedWeapon = value;
            if (!_currentEquippedWeapon)
            {
                _currentEquippedWeapon = _bareHandsWeapon;
                weaponAnimator = _bareHandsWeapon.Animator;
            }
            if (OnChangedWeapon != null)
            {
                OnChangedWeapon();
            }
        }
    }

    public Ability currentEquipedAbility
    {
        get { return _currentEquipedAbility; }
        set { _currentEquipedAbility = value; }
    }

    /// <summary>
    /// Must run before Update does anything. Sets _init, hooks the speed and health stats and the
    /// equip event, finds the HeroMerchantArt, Weapon, Head, Body, Boots and AbilityGhostEffect
    /// children by name (a missing child throws NullReferenceException), and reads tuning from
    /// Constants. SetDirection runs after characterAnimator is cached because it writes animator
    /// bools.
    /// </summary>
    public void Init()
    {
        _init = true;
        heroMerchant = gameObject.GetComponent<HeroMerchant>();
        currentPlayerMoveSpeed = (float)heroMerchant.heroMerchantStats.speed.Value;
        heroMerchant.heroMerchantStats.speed.OnStateUpdated += PlayerMoveSpeedUpdated;
        _canMove = true;
        _canAttack = true;
        _isMoveInputEnabled = true;
        _attackInputEnabled = true;
        _isChargingPendant = false;
        _quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
        _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
        comboCounter = 0;
        lastTeleportedPosition = transform.position;
        speedFactor = Constants.GetFloat("willDungeonModeSpeedFactor");
        heroDirection = Direction.Front;
        heroMerchantArt = transform.Find("HeroMerchantArt").gameObject;
        weapon = transform.Find("Weapon").gameObject;
        HeroMerchantInventory.OnItemEquipped += HeroMerchantInventory_OnItemEquipped;
        characterAnimator = gameObject.GetComponent<Animator>();
        helmetArmor = transform.Find("Head").gameObject;
        chestArmor = transform.Find("Body").gameObject;
        bootsArmor = transform.Find("Boots").gameObject;
        shortSwordAttackToAttackNormalizedTimeWindow = Constants.GetFloat("shortSwordAttackToAttackNormalizedTimeWindow");
        bigSwordAttackToAttackNormalizedTimeWindow = Constants.GetFloat("bigSwordAttackToAttackNormalizedTimeWindow");
        spearAttackToAttackNormalizedTimeWindow = Constants.GetFloat("spearAttackToAttackNormalizedTimeWindow");
        glovesAttackToAttackNormalizedTimeWindow = Constants.GetFloat("glovesAttackToAttackNormalizedTimeWindow");
        bowAttackToAttackNormalizedTimeWindow = Constants.GetFloat("bowAttackToAttackNormalizedTimeWindow");
        mainAttackToSecondaryAttackNormalizedTimeWindow = Constants.GetFloat("mainAttackToSecondaryAttackNormalizedTimeWindow");
        characterRigidbody = gameObject.GetComponent<Rigidbody2D>();
        characterCollider = gameObject.GetComponent<BoxCollider2D>();
        abilityTrail = transform.Find("AbilityGhostEffect").gameObject.GetComponent<GhostEffect>();
        DisableAbilityTrail();
        heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += OnHealthChanged;
        previousHealth = (float)heroMerchant.heroMerchantStats.currentHealth.Value;
        SetDirection(Direction.Front);
        inputDevice = InputActionsManager.Instance.actions;
        // Builds a hidden Bare Hands item that walking over cannot pick up and parents it under
        // the weapon holder, keeping its world position; it is the fallback weapon for empty sets.
        ItemStack bareHands = ItemStack.Create(ItemDatabase.GetItemByName("Bare Hands"), 1);
        bareHands.Hide();
        bareHands.pickOnWalk.CanPick = false;
        _bareHandsWeapon = bareHands.Weapon;
        bareHands.SetParent(heroMerchant.heroMerchantInventory.weaponParent.transform, true);
        // Writes the backing field directly, so OnChangedWeapon is not raised for this initial
        // fallback.
        if (!heroMerchant.heroMerchantInventory.GetWeaponSetWeapon(heroMerchant.heroMerchantInventory.GetEquippedWeaponSet()))
        {
            _currentEquippedWeapon = _bareHandsWeapon;
            weaponAnimator = _bareHandsWeapon.Animator;
        }
        ShowHeroMerchantArmor();
    }

    /// <summary>
    /// Only slots of the active set matter: set 0 uses Weapon1 and Ability1, set 1 uses Weapon2 and
    /// Ability2. Clearing the weapon goes through the setter, which swaps in bare hands and its
    /// Animator.
    /// </summary>
    private void HeroMerchantInventory_OnItemUnequipped(GameObject itemGO, HeroMerchantInventory.EquipmentSlot slot)
    {
        if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Weapon1)
        {
            weaponAnimator = null;
            currentEquippedWeapon = null;
        }
        else if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Ability1)
        {
            currentEquipedAbility = null;
        }
        else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Weapon2)
        {
            weaponAnimator = null;
            currentEquippedWeapon = null;
        }
        else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Ability2)
        {
            currentEquipedAbility = null;
        }
    }

    /// <summary>
    /// Same slot-to-set mapping as the unequip handler; the weapon Animator is the first one found
    /// among the weapon's children, assigned after the setter has run.
    /// </summary>
    private void HeroMerchantInventory_OnItemEquipped(ItemStack itemGO, HeroMerchantInventory.EquipmentSlot slot)
    {
        if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Weapon1)
        {
            currentEquippedWeapon = itemGO.GetComponent<Weapon>();
            weaponAnimator = currentEquippedWeapon.GetComponentInChildren<Animator>();
        }
        else if (_currentWeaponSet == 0 && slot == HeroMerchantInventory.EquipmentSlot.Ability1)
        {
            currentEquipedAbility = itemGO.GetComponent<Ability>();
        }
        else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Weapon2)
        {
            currentEquippedWeapon = itemGO.GetComponent<Weapon>();
            weaponAnimator = currentEquippedWeapon.GetComponentInChildren<Animator>();
        }
        else if (_currentWeaponSet == 1 && slot == HeroMerchantInventory.EquipmentSlot.Ability2)
        {
            currentEquipedAbility = itemGO.GetComponent<Ability>();
        }
    }

    /// <summary>
    /// Stores the set index first so later equip events compare against it, then loads that set's
    /// weapon and ability; a set with no weapon ends up on bare hands through the setter and the
    /// else branch.
    /// </summary>
    private void HeroMerchantInventory_OnEquippedWeaponSetChange(int weaponSet)
    {
        _currentWeaponSet = weaponSet;
        currentEquippedWeapon = heroMerchant.heroMerchantInventory.GetWeaponSetWeapon(weaponSet);
        if (currentEquippedWeapon != null)
        {
            weaponAnimator = currentEquippedWeapon.Animator;
        }
        else
        {
            weaponAnimator = _bareHandsWeapon.Animator;
        }
        currentEquipedAbility = heroMerchant.heroMerchantInventory.GetWeaponSetAbility(weaponSet);
    }

    /// <summary>
    /// The bow helpers act only when the equipped weapon is a bow, and they dereference
    /// currentEquippedWeapon, which the setter keeps non-null.
    /// </summary>
    public void ShootBow()
    {
        if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
        {
            currentEquippedWeapon.GetComponent<Bow>().ShootMainAttackArrow();
        }
    }

    public void CreateAndShootMainAttackArrow()
    {
        if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
        {
            currentEquippedWeapon.GetComponent<Bow>().ShootMainAttackArrow();
        }
    }

    public void CreateAndShootSecondaryAttackArrow()
    {
        if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
        {
            currentEquippedWeapon.GetComponent<Bow>().ShootSecondarydAttackArrow();
        }
    }

    public void StoreWillDirectionAndPositionToShootBow()
    {
        if (currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
        {
            currentEquippedWeapon.GetComponent<Bow>().StoreCurrentHeroDirectionAndPositionToShoot();
        }
    }

    /// <summary>
    /// Caches the dead zone and layer masks, picks the merchant trail and registers animator state
    /// callbacks by state name; those callbacks drive most of the attack, ability and pendant
    /// lifecycle. The art ends up hidden until EnableHeroMerchantArt is called.
    /// </summary>
    private void Start()
    {
        _lowerDeadZone = Constants.GetFloat("lowerDeadZone");
        _quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
        // Layer index to mask bit: a layer at index 9 becomes 1 << 9 = 512.
        holesMask = 1 << LayerMask.NameToLayer("SunkenObstacle");
        items = 1 << LayerMask.NameToLayer("Item");
        UpdateTrailByCulture(ItemMaster.Culture.Merchant);

        SMAnimatorHandler handler = GetComponent<SMAnimatorHandler>();
        handler.RegisterOnExit("UsePendant", OnUsedPendant);

        // Entering and leaving each main-attack state of every weapon and direction locks and
        // unlocks movement around the swing.
        string[] mainAttackStates =
        {
            "ShortSwordMainFirstDown", "ShortSwordMainSecondDown", "ShortSwordMainThirdDown",
            "ShortSwordMainFirstRight", "ShortSwordMainSecondRight", "ShortSwordMainThirdRight",
            "ShortSwordMainFirstLeft", "ShortSwordMainSecondLeft", "ShortSwordMainThirdLeft",
            "ShortSwordMainFirstUp", "ShortSwordMainSecondUp", "ShortSwordMainThirdUp",
            "BigSwordMainFirstDown", "BigSwordMainSecondDown", "BigSwordMainThirdDown",
            "BigSwordMainFirstRight", "BigSwordMainSecondRight", "BigSwordMainThirdRight",
            "BigSwordMainFirstLeft", "BigSwordMainSecondLeft", "BigSwordMainThirdLeft",
            "BigSwordMainFirstUp", "BigSwordMainSecondUp", "BigSwordMainThirdUp",
            "SpearMainFirstDown", "SpearMainSecondDown", "SpearMainThirdDown",
            "SpearMainFirstRight", "SpearMainSecondRight", "SpearMainThirdRight",
            "SpearMainFirstLeft", "SpearMainSecondLeft", "SpearMainThirdLeft",
            "SpearMainFirstUp", "SpearMainSecondUp", "SpearMainThirdUp",
            "GlovesMainFirstPunchDown", "GlovesMainSecondPunchDown", "GlovesMainThirdPunchDown",
            "GlovesMainFirstPunchRight", "GlovesMainSecondPunchRight", "GlovesMainThirdPunchRight",
            "GlovesMainFirstPunchLeft", "GlovesMainSecondPunchLeft", "GlovesMainThirdPunchLeft",
            "GlovesMainFirstPunchUp", "GlovesMainSecondPunchUp", "GlovesMainThirdPunchUp",
            "BowAttackAnimationDown", "BowAttackAnimationLeft", "BowAttackAnimationRight", "BowAttackAnimationUp"
        };
        foreach (string state in mainAttackStates)
        {
            handler.RegisterOnEnter(state, MainAttackUseStart);
            handler.RegisterOnExit(state, MainAttackUseEnd);
        }

        // Entering idle or walk resets the combo, so a chain breaks once the hero falls back to
        // these states between hits.
        handler.RegisterOnEnter("IdleDown", IdleStateStart);
        handler.RegisterOnEnter("IdleUp", IdleStateStart);
        handler.RegisterOnEnter("IdleRight", IdleStateStart);
        handler.RegisterOnEnter("IdleLeft", IdleStateStart);
        handler.RegisterOnEnter("WalkDown", WalkStateStart);
        handler.RegisterOnEnter("WalkUp", WalkStateStart);
        handler.RegisterOnEnter("WalkLeft", WalkStateStart);
        handler.RegisterOnEnter("WalkRight", WalkStateStart);
        // Secondary attacks run through start, charge ready, release and end callbacks mapped onto
        // per-weapon states; the StopBlocking states call SecondaryAttackUseEnd on both enter and
        // exit.
        handler.RegisterOnEnter("BlockPunchRight", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BlockPunchDown", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BlockPunchLeft", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BlockPunchUp", SecondaryAttackUseStart);
        handler.RegisterOnEnter("StopBlockingRight", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("StopBlockingDown", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("StopBlockingLeft", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("StopBlockingUp", SecondaryAttackUseEnd);
        handler.RegisterOnExit("StopBlockingRight", SecondaryAttackUseEnd);
        handler.RegisterOnExit("StopBlockingDown", SecondaryAttackUseEnd);
        handler.RegisterOnExit("StopBlockingLeft", SecondaryAttackUseEnd);
        handler.RegisterOnExit("StopBlockingUp", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("PrepareBigSwordSpin", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BigSwordSpinPrepared", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("BigSwordSpinAttackDown", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("EndBigSwordSpin", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("PrepareChargeRight", SecondaryAttackUseStart);
        handler.RegisterOnEnter("PrepareChargeLeft", SecondaryAttackUseStart);
        handler.RegisterOnEnter("PrepareChargeUp", SecondaryAttackUseStart);
        handler.RegisterOnEnter("PrepareChargeDown", SecondaryAttackUseStart);
        handler.RegisterOnEnter("ChargeReadyRight", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("ChargeReadyLeft", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("ChargeReadyUp", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("ChargeReadyDown", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("ChargingCycleRight", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("ChargingCycleLeft", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("ChargingCycleUp", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("ChargingCycleDown", SecondaryAttackChargeRelease);
        // Leaving a charging cycle or the big sword spin undoes the health and layer changes made
        // by SecondaryAttackChargeRelease.
        handler.RegisterOnExit("ChargingCycleRight", OnChargingCycleExit);
        handler.RegisterOnExit("ChargingCycleLeft", OnChargingCycleExit);
        handler.RegisterOnExit("ChargingCycleUp", OnChargingCycleExit);
        handler.RegisterOnExit("ChargingCycleDown", OnChargingCycleExit);
        handler.RegisterOnExit("EndBigSwordSpin", OnChargingCycleExit);
        handler.RegisterOnEnter("SpearFinishSecondaryAttackRight", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("SpearFinishSecondaryAttackLeft", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("SpearFinishSecondaryAttackUp", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("SpearFinishSecondaryAttackDown", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeRight", SecondaryAttackUseStart);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeLeft", SecondaryAttackUseStart);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeUp", SecondaryAttackUseStart);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeDown", SecondaryAttackUseStart);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyRight", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyLeft", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyUp", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("GlovesSecondaryAttackChargeReadyDown", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("GlovesSecondaryAttackPunchRight", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("GlovesSecondaryAttackPunchLeft", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("GlovesSecondaryAttackPunchUp", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("GlovesSecondaryAttackPunchDown", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("GlovesSecondaryAttackEndRight", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("GlovesSecondaryAttackEndLeft", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("GlovesSecondaryAttackEndUp", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("GlovesSecondaryAttackEndDown", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("BowSecondaryAttackChargeRight", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BowSecondaryAttackChargeLeft", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BowSecondaryAttackChargeUp", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BowSecondaryAttackChargeDown", SecondaryAttackUseStart);
        handler.RegisterOnEnter("BowSecondaryAttackChargeReadyRight", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("BowSecondaryAttackChargeReadyLeft", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("BowSecondaryAttackChargeReadyUp", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("BowSecondaryAttackChargeReadyDown", SecondaryAttackChargeReady);
        handler.RegisterOnEnter("BowSecondaryAttackShootRight", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("BowSecondaryAttackShootLeft", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("BowSecondaryAttackShootUp", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("BowSecondaryAttackShootDown", SecondaryAttackChargeRelease);
        handler.RegisterOnEnter("BowSecondaryAttackEndRight", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("BowSecondaryAttackEndLeft", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("BowSecondaryAttackEndUp", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("BowSecondaryAttackEndDown", SecondaryAttackUseEnd);
        handler.RegisterOnEnter("AbilityRight", AbilityUseStarted);
        handler.RegisterOnExit("AbilityRight", AbilityUseEnded);
        handler.RegisterOnEnter("AbilityLeft", AbilityUseStarted);
        handler.RegisterOnExit("AbilityLeft", AbilityUseEnded);
        handler.RegisterOnEnter("AbilityUp", AbilityUseStarted);
        handler.RegisterOnExit("AbilityUp", AbilityUseEnded);
        handler.RegisterOnEnter("AbilityDown", AbilityUseStarted);
        handler.RegisterOnExit("AbilityDown", AbilityUseEnded);
        // Ends the lock placed by ApplyMissedAttack or ApplyRollBack.
        handler.RegisterOnExit("MissAttackRight", OnFinishedMissedAttack);
        handler.RegisterOnExit("MissAttackLeft", OnFinishedMissedAttack);
        handler.RegisterOnExit("MissAttackUp", OnFinishedMissedAttack);
        handler.RegisterOnExit("MissAttackDown", OnFinishedMissedAttack);
        DisableHeroMerchantArt();
    }

    /// <summary>
    /// Writes the one-hot stick direction to the body and armor Animators; the weapon Animator is
    /// not told.
    /// </summary>
    private void SetInputDirectionBools(bool up, bool down, bool left, bool right)
    {
        characterAnimator.SetBool("UpInput", up);
        characterAnimator.SetBool("DownInput", down);
        characterAnimator.SetBool("LeftInput", left);
        characterAnimator.SetBool("RightInput", right);
        SetArmorAnimatorBool("UpInput", up);
        SetArmorAnimatorBool("DownInput", down);
        SetArmorAnimatorBool("LeftInput", left);
        SetArmorAnimatorBool("RightInput", right);
    }

    /// <summary>
    /// Fires the main-attack trigger matching the weapon type on body and armor; an unknown type
    /// only logs an error.
    /// </summary>
    private void TriggerMainAttackForCurrentWeapon()
    {
        switch (currentEquippedWeapon.weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                characterAnimator.SetTrigger("ShortSwordMainAttack");
                SetArmorAnimatorTrigger("ShortSwordMainAttack");
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                characterAnimator.SetTrigger("BigSwordMainAttack");
                SetArmorAnimatorTrigger("BigSwordMainAttack");
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                characterAnimator.SetTrigger("GlovesMainAttack");
                SetArmorAnimatorTrigger("GlovesMainAttack");
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                characterAnimator.SetTrigger("SpearMainAttack");
                SetArmorAnimatorTrigger("SpearMainAttack");
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                characterAnimator.SetTrigger("BowMainAttack");
                SetArmorAnimatorTrigger("BowMainAttack");
                break;
            default:
                Debug.LogError("No weapon type supported in animations");
                break;
        }
    }

    /// <summary>
    /// Per-frame pipeline in fixed order: interaction prompt, item pull, stick direction,
    /// translation, hole check, move and collision update, then attack, secondary, ability, bag,
    /// pendant or mirror, interaction, potion, weapon swap and pause input. Nothing runs while
    /// paused or before Init.
    /// </summary>
    private void Update()
    {
        if (GameManager.Instance.isGamePaused)
        {
            return;
        }
        if (!_init)
        {
            return;
        }

        // Computed once per frame and reused by the attack and interaction checks, so pressing
        // Action1 in front of an interactable interacts instead of attacking.
        bool hasActionableObject = CheckActionableObject();
        if (_activatedTrigger)
        {
            // Drops the active trigger once the hero has left it or nothing actionable is in
            // front.
            if (!_activatedTrigger.IsInside || !hasActionableObject)
            {
                _activatedTrigger.SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
                _activatedTrigger = null;
            }
        }

        if (!heroMerchant.heroMerchantStats.isDead)
        {
            // Pulls items the inventory can take that are more than 20 units away; velocity is
            // itemMoveToWillForce times (30 minus distance), so an item at 29 units moves at 1x
            // the force and one at 21 units at 9x. Within 20 units this code no longer drives it.
            foreach (Collider2D itemCollider in Physics2D.OverlapCircleAll(transform.position, itemAttrackRadius, items))
            {
                if (heroMerchant.heroMerchantInventory.CanPlaceItem(itemCollider.transform.GetComponent<ItemStack>())
                    && Vector3.Distance(transform.position, itemCollider.transform.position) > 20f
                    && itemCollider.transform.GetComponent<Rigidbody2D>())
                {
                    Rigidbody2D itemBody = itemCollider.transform.GetComponent<Rigidbody2D>();
                    Vector3 toHero = transform.position - itemCollider.transform.position;
                    itemBody.velocity = toHero.normalized * Constants.GetFloat("itemMoveToWillForce") * Mathf.Max(0f, itemAttrackRadius - Vector2.Distance(itemCollider.transform.position, transform.position));
                }
            }
        }

        // The input bools follow the stick; in the dead zone or on an exact diagonal the current
        // facing is reported instead.
        inputDirection = ParseInputToDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
        switch (inputDirection)
        {
            case Direction.Back:
                SetInputDirectionBools(true, false, false, false);
                break;
            case Direction.Front:
                SetInputDirectionBools(false, true, false, false);
                break;
            case Direction.Left:
                SetInputDirectionBools(false, false, true, false);
                break;
            case Direction.Right:
                SetInputDirectionBools(false, false, false, true);
                break;
        }

        // Moves the transform, not the rigidbody, using velX/velY as last trimmed by
        // UpdateMoveAnimations, so wall checks take effect on the next frame. Velocity is clamped
        // to length 0.75: full right (1,0) and full diagonal (1,1) both move 0.75, which at speed
        // 100, speedFactor 1 and a 0.016 s frame is 1.2 units. Lunges and rolls move even with the
        // stick idle.
        if (Mathf.Abs(velX) >= Constants.GetFloat("lowerDeadZone") || Mathf.Abs(velY) >= Constants.GetFloat("lowerDeadZone")
            || IsPlayingDirectionableSecondaryAttackAnimation() || IsPlayingMovingMainAttackAnimation() || IsPlayingRollAnimation())
        {
            Vector3 velocity = new Vector3(velX, velY, 0f);
            move = Vector3.ClampMagnitude(velocity, 0.75f) * currentPlayerMoveSpeed * speedFactor * Time.deltaTime;
            transform.Translate(move, Space.World);
        }

        // With the 0.2 s step the four-box hole probe runs about five times a second.
        checkForHolesTimer += Time.deltaTime;
        if (checkForHolesTimer > checkForHolesTimerStep)
        {
            CheckForHoles();
            checkForHolesTimer = 0f;
        }

        // Only idle, walk, secondary-attack, ability and grass states let the stick drive velocity
        // and facing; during main attacks the lunge code sets velocity. Nothing updates during an
        // animator transition.
        AnimatorStateInfo movementState = characterAnimator.GetCurrentAnimatorStateInfo(0);
        bool updatesMovement = movementState.IsTag("IdleShop") || movementState.IsTag("WalkShop")
            || movementState.IsTag("Idle") || movementState.IsTag("Walk")
            || movementState.IsTag("SwordAndShieldSecondaryAttack") || movementState.IsTag("GlovesSecondaryAttack")
            || movementState.IsTag("SpearSecondaryAttack") || movementState.IsTag("BowSecondaryAttack")
            || movementState.IsTag("Ability") || movementState.IsTag("WalkGrass")
            || (isInGrass && !_currentEquipedAbility.isInUse);
        if (updatesMovement && !characterAnimator.IsInTransition(0) && !GameManager.Instance.isGamePaused)
        {
            UpdateMoveAnimations();
        }

        // Debug shortcuts: Y walks the hero 100 units right over 2 s, Ctrl with an arrow locks
        // that axis, 0 unlocks input.
        if (GameManager.IsDebugEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Y))
            {
                MoveAutomaticallyToPoint(transform.position + Vector3.right * 100f, 2f, true, false);
            }
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                {
                    DisableVerticalMoveInput();
                }
            }
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                {
                    DisableHorizontalMoveInput();
                }
            }
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                EnableMoveInput();
            }
        }

        // A main attack starts on a fresh press only with no interactable ahead, movement and
        // attacks allowed, and the hero not falling, staggered or in grass; an empty weapon slot
        // plays the gloves swing.
        if (inputDevice.Action1.WasPressed && !hasActionableObject && canMove && canAttack && attackInputEnabled && !isFalling && !isMissed && !isInGrass)
        {
            if (currentEquippedWeapon == null)
            {
                characterAnimator.SetTrigger("GlovesMainAttack");
                SetArmorAnimatorTrigger("GlovesMainAttack");
                DisableMoveInput();
            }
            else
            {
                AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
                // A new swing is refused while the current one is before its chain window: with a
                // window of 0.6, a press at normalizedTime 0.5 is ignored and one at 0.7 starts
                // the next combo step. Secondary attacks, bow main attacks and rolls block it
                // outright.
                bool isBusy = (state.IsTag("SwordAndShieldMainAttack") && state.normalizedTime <= shortSwordAttackToAttackNormalizedTimeWindow)
                    || state.IsTag("SwordAndShieldSecondaryAttack")
                    || (state.IsTag("BigSwordMainAttack") && state.normalizedTime <= bigSwordAttackToAttackNormalizedTimeWindow)
                    || state.IsTag("BigSwordSecondaryAttack")
                    || (state.IsTag("SpearMainAttack") && state.normalizedTime <= spearAttackToAttackNormalizedTimeWindow)
                    || state.IsTag("SpearSecondaryAttack")
                    || (state.IsTag("GlovesMainAttack") && state.normalizedTime <= glovesAttackToAttackNormalizedTimeWindow)
                    || state.IsTag("GlovesSecondaryAttack")
                    || state.IsTag("BowMainAttack") || IsPlayingRollAnimation()
                    || state.IsTag("BowSecondaryAttack") || IsPlayingRollAnimation();
                if (!isBusy)
                {
                    TriggerMainAttackForCurrentWeapon();
                }
            }
        }

        // Secondary input is read when attacks are allowed, or while an aimable secondary (spear,
        // gloves, bow) keeps running after movement was locked.
        if (!heroMerchant.heroMerchantStats.isDead)
        {
            if ((canMove && canAttack && attackInputEnabled) || IsPlayingDirectionableSecondaryAttackAnimation())
            {
                if (!IsPlayingRollAnimation() && !isFalling && !isMissed && !isInGrass)
                {
                    if (currentEquippedWeapon)
                    {
                        // Outside a main attack, or once one has passed the secondary window,
                        // holding Action3 calls UseSecondaryAttack on each held frame and blocks
                        // weapon swapping.
                        if ((IsPlayingMainAttackAnimation() && IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow()) || !IsPlayingMainAttackAnimation())
                        {
                            if (inputDevice.Action3.IsPressed)
                            {
                                currentEquippedWeapon.UseSecondaryAttack();
                                _canToggleWeapon = false;
                            }
                            // Tells the weapon Animator to cut from the main swing into the
                            // secondary.
                            if (IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow())
                            {
                                weaponAnimator.SetTrigger("mainAttackToSecondaryAttack");
                            }
                            // A ConfusedEffect child keeps the secondary bool on even with Action3
                            // up.
                            bool isConfused = GetComponentInChildren<ConfusedEffect>() != null;
                            bool secondaryAttackHeld = inputDevice.Action3.IsPressed || isConfused;
                            switch (currentEquippedWeapon.weaponMaster.weaponType)
                            {
                                case WeaponEquipmentMaster.WeaponType.ShortSword:
                                    characterAnimator.SetBool("ShortSwordSecondaryAttack", secondaryAttackHeld);
                                    SetArmorAnimatorBool("ShortSwordSecondaryAttack", secondaryAttackHeld);
                                    break;
                                case WeaponEquipmentMaster.WeaponType.BigSword:
                                    characterAnimator.SetBool("BigSwordSecondaryAttack", secondaryAttackHeld);
                                    SetArmorAnimatorBool("BigSwordSecondaryAttack", secondaryAttackHeld);
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Gloves:
                                    characterAnimator.SetBool("GlovesSecondaryAttack", secondaryAttackHeld);
                                    SetArmorAnimatorBool("GlovesSecondaryAttack", secondaryAttackHeld);
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Spear:
                                    characterAnimator.SetBool("SpearSecondaryAttack", secondaryAttackHeld);
                                    SetArmorAnimatorBool("SpearSecondaryAttack", secondaryAttackHeld);
                                    break;
                                case WeaponEquipmentMaster.WeaponType.Bow:
                                    characterAnimator.SetBool("BowSecondaryAttack", secondaryAttackHeld);
                                    SetArmorAnimatorBool("BowSecondaryAttack", secondaryAttackHeld);
                                    break;
                                default:
                                    Debug.LogError("No weapon type supported in animations");
                                    break;
                            }
                        }
                    }
                    // Weapon swapping is allowed again as soon as Action3 is up.
                    if (!inputDevice.Action3.IsPressed)
                    {
                        _canToggleWeapon = true;
                    }
                }
            }
        }

        // canMove turns canAttack off in shop mode, so shop mode is let through explicitly to
        // allow the ability there.
        if (canMove && (canAttack || heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode))
        {
            if (inputDevice.LeftTrigger.WasPressed && !isFalling)
            {
                float attackToRollWindow = Constants.GetFloat("attackToRollNormalizedTimeWindow");
                if (currentEquipedAbility != null && currentEquipedAbility.CanUseAbility())
                {
                    AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
                    // Same kind of window as the attack chain but with one shared
                    // attackToRollNormalizedTimeWindow; secondary attacks and a running ability
                    // block it outright.
                    bool isBusy = (state.IsTag("SwordAndShieldMainAttack") && state.normalizedTime < attackToRollWindow)
                        || state.IsTag("SwordAndShieldSecondaryMainAttack")
                        || (state.IsTag("BigSwordMainAttack") && state.normalizedTime < attackToRollWindow)
                        || state.IsTag("BigSwordSecondaryAttack")
                        || (state.IsTag("SpearMainAttack") && state.normalizedTime < attackToRollWindow)
                        || state.IsTag("SpearSecondaryAttack")
                        || (state.IsTag("GlovesMainUp") && state.normalizedTime < attackToRollWindow)
                        || state.IsTag("GlovesSecondaryAttack")
                        || (state.IsTag("BowMainAttack") && state.normalizedTime < attackToRollWindow)
                        || state.IsTag("BowSecondaryAttack")
                        || state.IsTag("Ability");
                    if (!isBusy)
                    {
                        UseAbility();
                    }
                }
            }
        }

        // In town the bag opens at once; elsewhere it is refused in combat or when blocked. Both
        // opening paths clear the combo and attack parameters so no queued attack plays on return.
        if (inputDevice.Action4.WasPressed)
        {
            if (GameManager.Instance.IsTownSceneLoaded())
            {
                GUIManager.Instance.GoToHeroInventoryPanel();
                ResetComboCounter();
                ResetCurrentWeaponAnimator();
                ResetCharacterMainAttacks();
                ResetCharacterSecondaryAttacks();
            }
            else if (heroMerchant.IsInCombat || HUDManager.Instance.isBagBlocked)
            {
                HUDManager.Instance.ShowForbiddenBagInfo();
            }
            else
            {
                GUIManager.Instance.panelChangedDuringInput = true;
                GUIManager.Instance.GoToHeroInventoryPanel();
                ResetComboCounter();
                ResetCurrentWeaponAnimator();
                ResetCharacterMainAttacks();
                ResetCharacterSecondaryAttacks();
            }
        }

        // Holding Action2 in a dungeon with no panel open charges the pendant: with a first delay
        // of 0.5 and a pendant delay of 1, nothing happens for 0.5 s, then the HUD charge starts
        // and the pendant fires 1 s later.
        if (!heroMerchant.heroMerchantStats.isDead && (inputDevice.Action2.WasPressed || _isChargingPendant))
        {
            if (GUIManager.Instance.CurrentInventory == null && canUseMirrorShortcut && GameManager.Instance.IsWillInDungeon() && GameManager.Instance.NotLoadingScene)
            {
                _isChargingPendant = true;
                if (_quickConsumeItemDelay > 0f)
                {
                    _quickConsumeItemDelay -= Time.deltaTime;
                }
                if (_quickConsumeItemDelay <= 0f)
                {
                    if (heroMerchant.CanUsePendant)
                    {
                        if (_quickConsumeUsePendantDelay > 0f)
                        {
                            // True only on the first charging frame, because the countdown was
                            // reset to exactly this constant.
                            if (_quickConsumeUsePendantDelay == Constants.GetFloat("quickConsumeUsePendantDelay"))
                            {
                                HUDManager.Instance.pendantShortcutHUD.StartChargingPendant();
                            }
                            _quickConsumeUsePendantDelay -= Time.deltaTime;
                        }
                        if (_quickConsumeUsePendantDelay <= 0f)
                        {
                            heroMerchant.UseMerchantPendant();
                            _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
                            _isChargingPendant = false;
                        }
                    }
                    else
                    {
                        // When the pendant is unusable but the mirror is unlocked and usable and
                        // gold is below the pendant cost, the hold feeds items into the mirror one
                        // at a time from the end of the inventory.
                        int pendantCost = HeroMerchant.GetPendantCost();
                        if (GameManager.Instance.IsWillInDungeon() && heroMerchant.UnlockedMirror && heroMerchant.canUseMirror && (float)heroMerchant.heroMerchantStats.gold.Value < pendantCost)
                        {
                            if (!HUDManager.Instance.pendantShortcutHUD.IsMirrorPrepared)
                            {
                                HUDManager.Instance.pendantShortcutHUD.ActiveMirror();
                            }
                            HeroMerchantInventory inventory = heroMerchant.heroMerchantInventory;
                            // Scans slots backward, skipping empties: with 5 slots holding items
                            // in 4 and 1, the first throw takes slot 4 and the next, after
                            // quickConsumeItemDelay, slot 1; when the scan passes 0 nothing is
                            // thrown and the following frame wraps to slot 4.
                            _quickConsumeLastIndex--;
                            if (_quickConsumeLastIndex < 0)
                            {
                                _quickConsumeLastIndex = inventory.slots.Length - 1;
                            }
                            while (_quickConsumeLastIndex >= 0 && !inventory.slots[_quickConsumeLastIndex].item)
                            {
                                _quickConsumeLastIndex--;
                            }
                            if (_quickConsumeLastIndex >= 0)
                            {
                                ItemStack item = inventory.slots[_quickConsumeLastIndex].item;
                                // A pending effect on the item is destroyed before the throw; the
                                // item object lingers 1 s after its slot is cleared.
                                if (item.effect)
                                {
                                    item.effect.Destroy();
                                }
                                heroMerchant.UseMerchantMirror(item);
                                HUDManager.Instance.pendantShortcutHUD.ThrowItemIntoMirror(item);
                                inventory.SetItem(null, _quickConsumeLastIndex);
                                Destroy(item.gameObject, 1f);
                                _quickConsumeItemDelay = Constants.GetFloat("quickConsumeItemDelay");
                                _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
                            }
                        }
                    }
                }
            }
        }

        // Releasing Action2 cancels the charge or mirror feed and rewinds all three counters, so
        // the next hold starts from the first delay and the last slot.
        if (_isChargingPendant && inputDevice.Action2.WasReleased)
        {
            _isChargingPendant = false;
            _quickConsumeLastIndex = -1;
            _quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
            _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
            if (HUDManager.Instance.pendantShortcutHUD.IsChargingPendant)
            {
                HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();
            }
            if (HUDManager.Instance.pendantShortcutHUD.IsMirrorPrepared)
            {
                HUDManager.Instance.pendantShortcutHUD.DeactiveMirror();
            }
        }

        GUIActions guiInput = GUIManager.Instance.input;
        // Interaction is suspended while a citizen conversation is open.
        if (!CitizenDialog.conversationOpened)
        {
            if (hasActionableObject)
            {
                // Long press: the trigger's charge starts on the first held frame and the action
                // runs once 1 s is reached, after which Action1 stays blocked until release.
                if (guiInput.Action1.IsPressed && !_isAction1Blocked)
                {
                    ActionTrigger longPressTrigger = GetCurrentActionArea().GetComponent<ActionArea>().GetFirstLongPressActionTrigger();
                    if (longPressTrigger)
                    {
                        if (timeAction1IsPressed == 0f)
                        {
                            longPressTrigger.StartChargedAction(1f);
                        }
                        timeAction1IsPressed += Time.deltaTime;
                        if (timeAction1IsPressed >= 1f)
                        {
                            InteractWithLongPressActionableObject();
                            timeAction1IsPressed = 0f;
                            _isAction1Blocked = true;
                        }
                    }
                }
                // A release under 0.2 s that did not fire a long press counts as a tap and runs
                // the instant trigger; a charge that had started is told to stop.
                if (guiInput.Action1.WasReleased)
                {
                    if (!_isAction1Blocked && timeAction1IsPressed < 0.2f)
                    {
                        InteractWithInstantActionableObject();
                    }
                    if (timeAction1IsPressed > 0f && _activatedTrigger)
                    {
                        _activatedTrigger.SendMessage("StopChargedAction", SendMessageOptions.DontRequireReceiver);
                    }
                    timeAction1IsPressed = 0f;
                    _isAction1Blocked = false;
                }
            }
            else
            {
                // Holding Action1 with nothing ahead marks it blocked, so walking into an
                // interactable while still holding starts neither a long press nor a tap.
                _isAction1Blocked = guiInput.Action1.IsPressed;
                timeAction1IsPressed = 0f;
            }
        }

        // The potion hotkey works only while health is above zero and no inventory panel is open.
        if (inputDevice.RightTrigger.WasPressed && (float)heroMerchant.heroMerchantStats.currentHealth.Value > 0f && GUIManager.Instance.currentInventory == null)
        {
            ConsumeHotkeyItem();
        }

        if (GUIManager.Instance.currentInventory == null)
        {
            // Bumpers swap weapon sets when attack input is on, a held secondary has not blocked
            // swapping, the tutorial allows weapons, no secondary is playing, and any main attack
            // is past its chain window; in that last case the new weapon's main attack is fired so
            // the combo carries on.
            if (inputDevice.LeftBumper.WasPressed || inputDevice.RightBumper.WasPressed)
            {
                if (attackInputEnabled && _canToggleWeapon && TutorialScene1.isWeaponActive && !IsPlayingSecondaryAttackAnimation())
                {
                    if ((IsPlayingMainAttackAnimation() && IsPlayingMainAttackAnimationWithAttackTimeWindow()) || !IsPlayingMainAttackAnimation())
                    {
                        heroMerchant.heroMerchantInventory.ToggleWeaponSet();
                        PlayWeaponSetChangeSound();
                        if (IsPlayingMainAttackAnimationWithAttackTimeWindow())
                        {
                            TriggerMainAttackForCurrentWeapon();
                        }
                    }
                }
            }
        }

        if (GUIManager.Instance.input.ButtonStart.WasPressed)
        {
            GUIManager.Instance.GoToPausePanel();
        }
    }

    /// <summary>
    /// Expects an equipped ability. Cancels a running damage flash so the ability starts from
    /// normal visuals, resets the weapon Animator, turns to the stick direction and fires the
    /// ability and its animator triggers.
    /// </summary>
    public void UseAbility()
    {
        if (playingDamagedEffect)
        {
            if (_tweenColorWhite != null)
            {
                _tweenColorWhite.Kill(false);
            }
            if (_tweenColorRed != null)
            {
                _tweenColorRed.Kill(false);
            }
            if (_tweenColorDefault != null)
            {
                _tweenColorDefault.Kill(false);
            }
            if (_tweenHidePlayerFromInvincible != null)
            {
                _tweenHidePlayerFromInvincible.Kill(false);
            }
            if (_tweenSetPlayerDamagedEffectToFalse != null)
            {
                _tweenSetPlayerDamagedEffectToFalse.Kill(false);
            }
            _tweenColorWhite = null;
            _tweenColorRed = null;
            _tweenColorDefault = null;
            _tweenHidePlayerFromInvincible = null;
            _tweenSetPlayerDamagedEffectToFalse = null;
            SetPlayingDamagedEffectToFalse();
            SetPlayerShaderToDefault();
            EnableHeroMerchantArt(true);
        }
        if (weaponAnimator != null)
        {
            weaponAnimator.SetTrigger("ResetWeapon");
        }
        SetDirection(inputDirection);
        currentEquipedAbility.SendUseAbility();
        characterAnimator.SetTrigger("Ability");
        SetArmorAnimatorTrigger("Ability");
    }

    /// <summary>
    /// Locks the hero and clears effects; the callback runs when the UsePendant state exits, as
    /// registered in Start.
    /// </summary>
    public void UsePendant(Action callback)
    {
        OnUsedPendantCallback = callback;
        characterAnimator.SetTrigger("UsePendant");
        SetArmorAnimatorTrigger("UsePendant");
        heroMerchant.DestroyEffects();
        DisableMoveInput();
        ForbidMovement();
        PlayPendantAbsorbSound();
    }

    private void OnUsedPendant()
    {
        if (OnUsedPendantCallback != null)
        {
            OnUsedPendantCallback();
        }
    }

    /// <summary>
    /// Runs on entering each main-attack state. Clears speed effects, freezes stick input, lunges
    /// in the facing direction if the stick agrees (bows do not lunge), and points the weapon
    /// Animator at the facing direction after clearing stale direction triggers.
    /// </summary>
    public void MainAttackUseStart()
    {
        ResetSpeedFactor();
        DisableMoveInput();
        PlayMainWeaponAttackSound();
        if (currentEquippedWeapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
        {
            switch (heroDirection)
            {
                case Direction.Back:
                    MoveUpWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Front:
                    MoveDownWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Left:
                    MoveLeftWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
                case Direction.Right:
                    MoveRightWithAttackIfInputDirection(Constants.GetFloat("moveTimeWhileAttacking"));
                    break;
            }
        }
        if (weaponAnimator)
        {
            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.ResetTrigger("MainAttackRight");
        }
        characterAnimator.speed = 1f;
        if (currentEquippedWeapon)
        {
            currentEquippedWeapon.UseMainAttack();
            if (weaponAnimator)
            {
                switch (heroDirection)
                {
                    case Direction.Back:
                        weaponAnimator.SetTrigger("MainAttackUp");
                        break;
                    case Direction.Front:
                        weaponAnimator.SetTrigger("MainAttackDown");
                        break;
                    case Direction.Left:
                        weaponAnimator.SetTrigger("MainAttackLeft");
                        break;
                    case Direction.Right:
                        weaponAnimator.SetTrigger("MainAttackRight");
                        break;
                }
            }
        }
        // The weapon gets the count before the increment and body and armor after it: first swing
        // weapon 0 and body 1, third swing weapon 2 and body 3, and later swings 3 for both.
        weaponAnimator.SetInteger("ComboCounter", comboCounter);
        IncreaseComboCounter();
        characterAnimator.SetInteger("ComboCounter", comboCounter);
        SetArmorAnimatorInteger("ComboCounter", comboCounter);
        ResetCharacterSecondaryAttacks();
    }

    /// <summary>
    /// Returns stick control unless a roll or secondary took over, faces the stick direction, and
    /// clears leftover main-attack triggers on body, armor and weapon.
    /// </summary>
    public void MainAttackUseEnd()
    {
        if (!IsPlayingRollAnimation() && !IsPlayingSecondaryAttackAnimation())
        {
            EnableMoveInput();
        }
        SetDirection(inputDirection);
        characterAnimator.ResetTrigger("ShortSwordMainAttack");
        characterAnimator.ResetTrigger("BigSwordMainAttack");
        characterAnimator.ResetTrigger("SpearMainAttack");
        characterAnimator.ResetTrigger("GlovesMainAttack");
        characterAnimator.ResetTrigger("BowMainAttack");
        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        ResetArmorAnimatorTrigger("SpearMainAttack");
        ResetArmorAnimatorTrigger("GlovesMainAttack");
        ResetArmorAnimatorTrigger("BowMainAttack");
        if (weaponAnimator)
        {
            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.ResetTrigger("MainAttackRight");
        }
    }

    /// <summary>
    /// One-hot secondary direction from facing, written to the weapon and armor Animators; the body
    /// Animator is not set here.
    /// </summary>
    private void SetSecondaryAttackDirectionBools()
    {
        switch (heroDirection)
        {
            case Direction.Back:
                weaponAnimator.SetBool("SecondaryAttackUp", true);
                weaponAnimator.SetBool("SecondaryAttackDown", false);
                weaponAnimator.SetBool("SecondaryAttackLeft", false);
                weaponAnimator.SetBool("SecondaryAttackRight", false);
                SetArmorAnimatorBool("SecondaryAttackUp", true);
                SetArmorAnimatorBool("SecondaryAttackDown", false);
                SetArmorAnimatorBool("SecondaryAttackLeft", false);
                SetArmorAnimatorBool("SecondaryAttackRight", false);
                break;
            case Direction.Front:
                weaponAnimator.SetBool("SecondaryAttackDown", true);
                weaponAnimator.SetBool("SecondaryAttackUp", false);
                weaponAnimator.SetBool("SecondaryAttackLeft", false);
                weaponAnimator.SetBool("SecondaryAttackRight", false);
                SetArmorAnimatorBool("SecondaryAttackUp", false);
                SetArmorAnimatorBool("SecondaryAttackDown", true);
                SetArmorAnimatorBool("SecondaryAttackLeft", false);
                SetArmorAnimatorBool("SecondaryAttackRight", false);
                break;
            case Direction.Left:
                weaponAnimator.SetBool("SecondaryAttackLeft", true);
                weaponAnimator.SetBool("SecondaryAttackUp", false);
                weaponAnimator.SetBool("SecondaryAttackRight", false);
                weaponAnimator.SetBool("SecondaryAttackDown", false);
                SetArmorAnimatorBool("SecondaryAttackUp", false);
                SetArmorAnimatorBool("SecondaryAttackDown", false);
                SetArmorAnimatorBool("SecondaryAttackLeft", true);
                SetArmorAnimatorBool("SecondaryAttackRight", false);
                break;
            case Direction.Right:
                weaponAnimator.SetBool("SecondaryAttackRight", true);
                weaponAnimator.SetBool("SecondaryAttackUp", false);
                weaponAnimator.SetBool("SecondaryAttackLeft", false);
                weaponAnimator.SetBool("SecondaryAttackDown", false);
                SetArmorAnimatorBool("SecondaryAttackUp", false);
                SetArmorAnimatorBool("SecondaryAttackDown", false);
                SetArmorAnimatorBool("SecondaryAttackLeft", false);
                SetArmorAnimatorBool("SecondaryAttackRight", true);
                break;
        }
    }

    /// <summary>
    /// Runs on entering a secondary start state. The short sword lets the hero walk while blocking;
    /// the charging weapons play a charging sound. The combo resets so the next main attack starts
    /// from the first step.
    /// </summary>
    public void SecondaryAttackUseStart()
    {
        secondaryAttackReady = false;
        switch (currentEquippedWeapon.weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.None:
                break;
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                EnableMoveInput();
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                PlaySecondaryAttackChargingSound();
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                PlaySecondaryAttackChargingSound();
                break;
        }
        ResetComboCounter();
        characterAnimator.SetInteger("ComboCounter", comboCounter);
        SetArmorAnimatorInteger("ComboCounter", comboCounter);
        if (currentEquippedWeapon && weaponAnimator)
        {
            SetSecondaryAttackDirectionBools();
        }
    }

    /// <summary>
    /// Sets the property, which writes the weapon Animator's SecondaryAttackReady bool, and also a
    /// separate lowercase secondaryAttackReady bool.
    /// </summary>
    public void SecondaryAttackChargeReady()
    {
        secondaryAttackReady = true;
        StopSecondaryAttackChargingSound();
        if (currentEquippedWeapon && weaponAnimator)
        {
            weaponAnimator.SetBool("secondaryAttackReady", true);
            SetSecondaryAttackDirectionBools();
        }
    }

    /// <summary>
    /// On release, non-bow weapons clear the health stat's variableStat flag and switch to
    /// intangible mode until OnChargingCycleExit undoes both; bows stay tangible.
    /// </summary>
    public void SecondaryAttackChargeRelease()
    {
        secondaryAttackReady = false;
        StopSecondaryAttackChargingSound();
        StopSecondaryAttackReadySound();
        if (currentEquippedWeapon && currentEquippedWeapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
        {
            heroMerchant.heroMerchantStats.currentHealth.variableStat = false;
            SetIntangibleMode(0);
        }
        if (currentEquippedWeapon && weaponAnimator)
        {
            weaponAnimator.SetBool("secondaryAttackReady", false);
        }
    }

    /// <summary>
    /// Flashes white, then returns to normal after enemyDamagedWhiteTime of unscaled time; the
    /// tween is stored so a damage flash or ability can cancel it.
    /// </summary>
    public void PlaySecondaryAttackReadyEffect()
    {
        SetPlayerShaderFlashAmount(1f);
        SetPlayerShaderColorToWhite();
        PlaySecondaryAttackReadySound();
        _tweenColorDefault = DOVirtual.DelayedCall(Constants.GetFloat("enemyDamagedWhiteTime"), SetPlayerShaderToDefault, true);
    }

    private void OnChargingCycleExit()
    {
        heroMerchant.heroMerchantStats.currentHealth.variableStat = true;
        SetDefaultLayer();
    }

    /// <summary>
    /// Runs on the end states. Restores movement and speed unless rolling, faces the stick, and
    /// clears the weapon's direction bools and leftover main-attack triggers.
    /// </summary>
    public void SecondaryAttackUseEnd()
    {
        StopSecondaryAttackChargingSound();
        StopSecondaryAttackReadySound();
        if (!IsPlayingRollAnimation())
        {
            EnableMoveInput();
            ResetSpeedFactor();
        }
        SetDirection(inputDirection);
        Debug.Log("Enabling move input after secondary attack");
        weaponAnimator.SetBool("SecondaryAttackUp", false);
        weaponAnimator.SetBool("SecondaryAttackDown", false);
        weaponAnimator.SetBool("SecondaryAttackLeft", false);
        weaponAnimator.SetBool("SecondaryAttackRight", false);
        ResetCurrentWeaponAnimator();
        ResetCharacterMainAttacks();
    }

    /// <summary>
    /// Plays the ability state 25% faster on body and visible armor; AbilityUseEnded sets the speed
    /// back to 1.
    /// </summary>
    public void AbilityUseStarted()
    {
        characterAnimator.speed = 1.25f;
        Extensions.DoFloat(characterAnimator.speed, 1f, characterAnimator.GetCurrentAnimatorStateInfo(0).length, Ease.Linear);
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = 1.25f;
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = 1.25f;
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = 1.25f;
        }
        ResetCharacterSecondaryAttacks();
    }

    /// <summary>
    /// Also stops velocity and leaves intangible mode; SetDefaultMode may start a fall if the roll
    /// ended over a hole. In shop mode the shop's speed factor is applied again.
    /// </summary>
    public void AbilityUseEnded()
    {
        characterAnimator.speed = 1f;
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = 1f;
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = 1f;
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = 1f;
        }
        ResetCharacterSecondaryAttacks();
        SetDirection(inputDirection);
        EnableMoveInput();
        StopMovingVerticalyAndHorizontaly();
        SetDefaultMode(0);
        if (heroMerchant.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
        {
            ShopManager.Instance.ApplySpeedFactor();
        }
    }

    /// <summary>
    /// Resets the combo on the body, weapon and armor Animators; the body and weapon Animators are
    /// null-checked first.
    /// </summary>
    public void IdleStateStart()
    {
        ResetComboCounter();
        if (characterAnimator != null)
        {
            characterAnimator.SetInteger("ComboCounter", comboCounter);
        }
        if (weaponAnimator != null)
        {
            weaponAnimator.SetInteger("ComboCounter", comboCounter);
        }
        SetArmorAnimatorInteger("ComboCounter", comboCounter);
    }

    public void WalkStateStart()
    {
        IdleStateStart();
    }

    /// <summary>
    /// Staggers the hero after a missed hit; attacks and movement stay locked until the MissAttack
    /// state exits and calls OnFinishedMissedAttack.
    /// </summary>
    public void ApplyMissedAttack()
    {
        isMissed = true;
        DisableAttackInput();
        DisableMoveInput();
        ResetSpeedFactor();
        characterAnimator.SetTrigger("MissHit");
        SetArmorAnimatorTrigger("MissHit");
        ResetCurrentWeaponAnimator();
        ResetCharacterSecondaryAttacks();
    }

    public void OnFinishedMissedAttack()
    {
        isMissed = false;
        EnableMoveInput();
        EnableAttackInput();
    }

    /// <summary>
    /// Same lock as ApplyMissedAttack plus a backward impulse of 150; the secondary-attack bools
    /// are left as they are.
    /// </summary>
    public void ApplyRollBack()
    {
        isMissed = true;
        DisableAttackInput();
        DisableMoveInput();
        ResetSpeedFactor();
        PushPlayerBackwards();
        characterAnimator.SetTrigger("MissHit");
        SetArmorAnimatorTrigger("MissHit");
        ResetCurrentWeaponAnimator();
    }

    /// <summary>
    /// Reads facing from the singleton's controller; an unmatched direction leaves the vector zero,
    /// so no force is applied. Normalizing these unit vectors changes nothing.
    /// </summary>
    public void PushPlayerBackwards()
    {
        Vector2 pushDirection = Vector2.zero;
        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case Direction.Back:
                pushDirection = new Vector2(0f, -1f);
                break;
            case Direction.Front:
                pushDirection = new Vector2(0f, 1f);
                break;
            case Direction.Left:
                pushDirection = new Vector2(1f, 0f);
                break;
            case Direction.Right:
                pushDirection = new Vector2(-1f, 0f);
                break;
        }
        pushDirection.Normalize();
        AddForce(pushDirection * 150f);
    }

    /// <summary>
    /// Only the short sword blocks, and only when the body is in a block state facing the enemy
    /// within the cone.
    /// </summary>
    public bool CheckIfPlayerIsShieldProtected(GameObject enemy)
    {
        bool isProtected = false;
        if (currentEquippedWeapon && currentEquippedWeapon.weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.ShortSword && IsEnemyInFieldOfVisionWhileBlocking(enemy))
        {
            isProtected = true;
        }
        else
        {
            isProtected = false;
        }
        return isProtected;
    }

    /// <summary>
    /// The block direction comes from the current state name, and a later match overwrites an
    /// earlier one.
    /// </summary>
    private bool IsEnemyInFieldOfVisionWhileBlocking(GameObject enemy)
    {
        Vector3 blockDirection = Vector3.zero;
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        if (state.IsName("BlockPunchUp") || state.IsName("BlockingUpMove") || state.IsName("BlockingUp"))
        {
            blockDirection = Vector3.up;
        }
        if (state.IsName("BlockPunchDown") || state.IsName("BlockingDownMove") || state.IsName("BlockingDown"))
        {
            blockDirection = -1f * Vector3.up;
        }
        if (state.IsName("BlockPunchRight") || state.IsName("BlockingRightMove") || state.IsName("BlockingRight"))
        {
            blockDirection = Vector3.right;
        }
        if (state.IsName("BlockPunchLeft") || state.IsName("BlockingLeftMove") || state.IsName("BlockingLeft"))
        {
            blockDirection = -1f * Vector3.right;
        }
        // The enemy must be within 60° of the block direction to be blocked; with no block playing there is none.
        return blockDirection != Vector3.zero && Vector3.Angle(blockDirection, enemy.transform.position - transform.position) < defensiveFieldOfVisionAngle;
    }

    /// <summary>
    /// Half-plane test: anything under 90° from the facing direction is in view, so an object
    /// exactly to the side (90°) is not.
    /// </summary>
    public bool IsObjectInFieldOfVision(GameObject otherObject)
    {
        Vector3 viewDirection = Vector3.zero;
        if (characterAnimator.GetBool("UpDirection"))
        {
            viewDirection = Vector3.up;
        }
        if (characterAnimator.GetBool("DownDirection"))
        {
            viewDirection = -1f * Vector3.up;
        }
        if (characterAnimator.GetBool("RightDirection"))
        {
            viewDirection = Vector3.right;
        }
        if (characterAnimator.GetBool("LeftDirection"))
        {
            viewDirection = -1f * Vector3.right;
        }
        return Vector3.Angle(viewDirection, otherObject.transform.position - transform.position) < 90f;
    }

    /// <summary>
    /// When two distinct probe hits are at least 2.5 tiles apart (40 units with 16-unit tiles), the
    /// one farther from the hero is dropped, so a distant wall does not stop a slide past a near
    /// corner.
    /// </summary>
    private void DiscardFartherSlideCollider(ref Collider2D first, ref Collider2D second)
    {
        if (first && second && first != second && Vector3.Distance(first.transform.position, second.transform.position) >= Constants.GetFloat("tileSize") * 2.5f)
        {
            if (Vector3.Distance(transform.position, first.transform.position) < Vector3.Distance(transform.position, second.transform.position))
            {
                second = null;
            }
            else
            {
                first = null;
            }
        }
    }

    /// <summary>
    /// Probe box with the collider's full width and half its height, pushed 14 units per unit of
    /// velX ahead and shifted up or down by yOffset, to see whether space beside the blocked path
    /// is free.
    /// </summary>
    private Collider2D OverlapHorizontalSlideBox(float yOffset)
    {
        Vector2 center = (Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + velX * 14f, Constants.GetFloat("merchantColliderYOffset") + yOffset);
        return Physics2D.OverlapBox(center, new Vector2(characterCollider.size.x, characterCollider.size.y / 2f), 0f, slideCollisionDetectionLayers);
    }

    /// <summary>
    /// Vertical counterpart: half width, full height, pushed ahead by velY and shifted sideways by
    /// xOffset.
    /// </summary>
    private Collider2D OverlapVerticalSlideBox(float xOffset)
    {
        Vector2 center = (Vector2)transform.position + new Vector2(Constants.GetFloat("merchantColliderXOffset") + xOffset, Constants.GetFloat("merchantColliderYOffset") + velY * 14f);
        return Physics2D.OverlapBox(center, new Vector2(characterCollider.size.x / 2f, characterCollider.size.y), 0f, slideCollisionDetectionLayers);
    }

    /// <summary>
    /// Copies stick input into velX/velY, trims it against walls with separate box casts 4 units
    /// ahead on each axis, times pushes into holes and doors, then updates walk animation and
    /// facing. Update applies the trimmed velocity on its next translation.
    /// </summary>
    public void UpdateMoveAnimations()
    {
        // While aiming an aimable secondary with movement locked, the hero stands still but still
        // turns with the stick.
        if (IsPlayingDirectionableSecondaryAttackAnimation() && !canMove)
        {
            velX = 0f;
            velY = 0f;
            UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
            return;
        }

        if (canMove)
        {
            if (_isMoveInputEnabled)
            {
                if (_isHorizontalMoveInputEnabled)
                {
                    velX = inputDevice.LeftStick.X;
                }
                if (_isVerticalMoveInputEnabled)
                {
                    velY = inputDevice.LeftStick.Y;
                }
            }

            bool isPushingHole = false;
            bool isPushingDoor = false;
            GameObject pushedDoor = null;
            float halfTile = Constants.GetFloat("tileSize") / 2f;

            // Normal collision applies unless flying or intangible; damage flashing or
            // holes-intangibility keeps it on.
            if (!heroMerchant.IsFlying() && (!isIntangible || isHolesIntangible || playingDamagedEffect))
            {
                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0f, new Vector2(velX, 0f), 4f, collisionDetectionLayers);
                if (moveCollisionInfo.transform != null)
                {
                    Vector2 toHit = moveCollisionInfo.point - (Vector2)transform.position;
                    // A hit blocks the axis only if it lies on the side the hero is moving toward.
                    if (Mathf.Sign(toHit.x) == Mathf.Sign(velX))
                    {
                        Debug.DrawRay(transform.position, new Vector2(velX, 0f) * 28f, Color.red);
                        // Corner slide: when pushing straight sideways into a wall that is not a
                        // door, the probes test the space below and above; a free side adds ±0.5
                        // vertical velocity so the hero slides past the corner instead of
                        // sticking.
                        if (velY == 0f && Mathf.Abs(velX) > 0.5f && moveCollisionInfo.collider.tag != "DungeonLevelDoor")
                        {
                            Collider2D lowerHit = OverlapHorizontalSlideBox(-Constants.GetFloat("tileSize") / 2f);
                            Collider2D upperHit = OverlapHorizontalSlideBox(halfTile);
                            DiscardFartherSlideCollider(ref lowerHit, ref upperHit);
                            Collider2D leftHit = OverlapVerticalSlideBox(-Constants.GetFloat("tileSize") / 2f);
                            Collider2D rightHit = OverlapVerticalSlideBox(halfTile);
                            DiscardFartherSlideCollider(ref leftHit, ref rightHit);
                            if (!lowerHit && (!leftHit | !rightHit))
                            {
                                velY += -0.5f;
                            }
                            if (!upperHit && (!leftHit | !rightHit))
                            {
                                velY += 0.5f;
                            }
                        }
                        // The blocked axis is zeroed after the slide check, because the probes are
                        // placed using the original push velocity.
                        velX = 0f;
                        // Contact with a hole or portal counts toward the timed fall, contact with
                        // a door toward the timed entry.
                        if (moveCollisionInfo.collider.tag == "Hole" || moveCollisionInfo.collider.tag == "NextLevelPortal")
                        {
                            isPushingHole = true;
                        }
                        if (moveCollisionInfo.collider.tag == "DungeonLevelDoor")
                        {
                            isPushingDoor = true;
                            pushedDoor = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }

                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0f, new Vector2(0f, velY), 4f, collisionDetectionLayers);
                if (moveCollisionInfo.transform != null)
                {
                    Vector2 toHit = moveCollisionInfo.point - (Vector2)transform.position;
                    if (Mathf.Sign(toHit.y) == Mathf.Sign(velY))
                    {
                        Debug.DrawRay(transform.position, new Vector2(0f, velY) * 28f, Color.red);
                        // Vertical mirror of the corner slide: pushing straight up or down adds
                        // ±0.5 horizontal velocity toward a free side.
                        if (velX == 0f && Mathf.Abs(velY) > 0.5f && moveCollisionInfo.collider.tag != "DungeonLevelDoor")
                        {
                            Collider2D leftHit = OverlapVerticalSlideBox(-Constants.GetFloat("tileSize") / 2f);
                            Collider2D rightHit = OverlapVerticalSlideBox(halfTile);
                            DiscardFartherSlideCollider(ref leftHit, ref rightHit);
                            Collider2D lowerHit = OverlapHorizontalSlideBox(-Constants.GetFloat("tileSize") / 2f);
                            Collider2D upperHit = OverlapHorizontalSlideBox(halfTile);
                            DiscardFartherSlideCollider(ref lowerHit, ref upperHit);
                            if (!rightHit && (!lowerHit | !upperHit))
                            {
                                velX += 0.5f;
                            }
                            if (!leftHit && (!lowerHit | !upperHit))
                            {
                                velX += -0.5f;
                            }
                        }
                        velY = 0f;
                        if (moveCollisionInfo.collider.tag == "Hole" || moveCollisionInfo.collider.tag == "NextLevelPortal")
                        {
                            isPushingHole = true;
                        }
                        if (moveCollisionInfo.collider.tag == "DungeonLevelDoor")
                        {
                            isPushingDoor = true;
                            pushedDoor = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }
            }
            else
            {
                // Flying or intangible movement stops only at the god-mode layers, without corner
                // sliding, and clears speed effects on contact.
                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0f, new Vector2(velX, 0f), 4f, godModeCollisionDetectionLayers);
                if (moveCollisionInfo.transform != null)
                {
                    Vector2 toHit = moveCollisionInfo.point - (Vector2)transform.position;
                    if (Mathf.Sign(toHit.x) == Mathf.Sign(velX))
                    {
                        ResetSpeedFactor();
                        velX = 0f;
                        if (moveCollisionInfo.collider.tag == "Hole" || moveCollisionInfo.collider.tag == "NextLevelPortal")
                        {
                            isPushingHole = true;
                        }
                        if (moveCollisionInfo.collider.tag == "DungeonLevelDoor")
                        {
                            isPushingDoor = true;
                            pushedDoor = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }

                moveCollisionInfo = Physics2D.BoxCast(characterCollider.offset + (Vector2)transform.position, characterCollider.size, 0f, new Vector2(0f, velY), 4f, godModeCollisionDetectionLayers);
                if (moveCollisionInfo.transform != null)
                {
                    if (Mathf.Sign((moveCollisionInfo.point - (Vector2)transform.position).y) == Mathf.Sign(velY))
                    {
                        ResetSpeedFactor();
                        velY = 0f;
                        if (moveCollisionInfo.collider.tag == "Hole" || moveCollisionInfo.collider.tag == "NextLevelPortal")
                        {
                            isPushingHole = true;
                        }
                        if (moveCollisionInfo.collider.tag == "DungeonLevelDoor")
                        {
                            isPushingDoor = true;
                            pushedDoor = moveCollisionInfo.collider.gameObject;
                        }
                    }
                }
            }

            if (canMove && isPushingHole)
            {
                timePushingHoles += Time.deltaTime;
            }
            else
            {
                timePushingHoles = 0f;
            }
            // A fall starts after more than 0.6 s of pushing into a hole, or at once when
            // holes-intangible, in which case the weapon and ability trail are reset first; the
            // last cast's hit point becomes the fall target.
            if (timePushingHoles > maxTimePushingHoles || (isHolesIntangible && isPushingHole))
            {
                if (isHolesIntangible)
                {
                    ResetCurrentWeaponAnimator();
                    DisableAbilityTrail();
                }
                PlayFallAnimation(moveCollisionInfo.point);
            }

            if (canMove && isPushingDoor)
            {
                timePushingDoors += Time.deltaTime;
            }
            else
            {
                timePushingDoors = 0f;
            }
            // An opened DungeonDoor is entered after more than 0.15 s of pushing, and the timer
            // restarts afterwards.
            if (timePushingDoors > maxTimePushingDoors && pushedDoor != null)
            {
                DungeonDoor door = pushedDoor.GetComponent<DungeonDoor>();
                if (door && door.isOpened)
                {
                    door.OnPlayerEnter(gameObject);
                    timePushingDoors = 0f;
                }
            }
        }

        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        // Walk state and facing are left alone during abilities, main attacks, big sword
        // secondaries and transitions.
        if (!state.IsTag("Ability") && !state.IsTag("SwordAndShieldMainAttack") && !state.IsTag("BigSwordMainAttack")
            && !state.IsTag("BigSwordSecondaryAttack") && !state.IsTag("SpearMainAttack") && !state.IsTag("GlovesMainAttack")
            && !state.IsTag("BowMainAttack") && !characterAnimator.IsInTransition(0))
        {
            if (!ismovedExternally)
            {
                // Walking needs the stick past the dead zone on either axis; the trail particles
                // follow the same switch.
                if (canMove && (bool)inputDevice.LeftStick
                    && (Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone") || Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone")))
                {
                    characterAnimator.SetBool("Walk", true);
                    SetArmorAnimatorBool("Walk", true);
                    if (!currentHeroMerchantTrail.isPlaying)
                    {
                        currentHeroMerchantTrail.Play();
                    }
                    if (weaponAnimator != null)
                    {
                        weaponAnimator.SetBool("Walk", true);
                    }
                }
                else
                {
                    SetArmorAnimatorBool("Walk", false);
                    characterAnimator.SetBool("Walk", false);
                    if (currentHeroMerchantTrail.isPlaying)
                    {
                        currentHeroMerchantTrail.Stop();
                    }
                    if (weaponAnimator != null)
                    {
                        weaponAnimator.SetBool("Walk", false);
                    }
                }
            }
            // The shield keeps its facing while blocking, so the hero can move without turning
            // away from what he blocks.
            if (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("SwordAndShieldSecondaryAttack"))
            {
                UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
            }
        }
    }

    /// <summary>
    /// Editor view of the slide probes: red and magenta for the right and left boxes, green and
    /// blue for the upper and lower ones.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (HeroMerchant.Instance != null && characterCollider != null && transform != null)
        {
            Vector2 position = transform.position;
            float xOffset = Constants.GetFloat("merchantColliderXOffset");
            float yOffset = Constants.GetFloat("merchantColliderYOffset");
            float tileSize = Constants.GetFloat("tileSize");

            Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
            Gizmos.DrawCube(position + new Vector2(xOffset + tileSize / 2f, yOffset + velY * 14f), new Vector2(characterCollider.size.x / 2f, characterCollider.size.y));
            Gizmos.color = new Color(1f, 0f, 1f, 0.5f);
            Gizmos.DrawCube(position + new Vector2(xOffset + -tileSize / 2f, yOffset + velY * 14f), new Vector2(characterCollider.size.x / 2f, characterCollider.size.y));
            Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
            Gizmos.DrawCube(position + new Vector2(xOffset + velX * 14f, yOffset + tileSize / 2f), new Vector2(characterCollider.size.x, characterCollider.size.y / 2f));
            Gizmos.color = new Color(0f, 0f, 1f, 0.5f);
            Gizmos.DrawCube(position + new Vector2(xOffset + velX * 14f, yOffset + -tileSize / 2f), new Vector2(characterCollider.size.x, characterCollider.size.y / 2f));
        }
    }

    /// <summary>
    /// Falls only when all four 1x1 probes, placed 2.5 units diagonally around the collider centre,
    /// touch the hole layer, so standing on a hole's edge does not count; otherwise the position is
    /// saved for respawning. Returns true only when it calls PlayFallAnimation.
    /// </summary>
    private bool CheckForHoles()
    {
        Vector2 center = transform.position + Constants.GetFloat("merchantColliderYOffset") * Vector3.up;
        Vector2 boxSize = Vector2.one;
        float offset = 2.5f;
        Collider2D upperRight = Physics2D.OverlapBox(center + Vector2.one * offset, boxSize, 0f, holesMask);
        Collider2D lowerLeft = Physics2D.OverlapBox(center - Vector2.one * offset, boxSize, 0f, holesMask);
        Collider2D upperLeft = Physics2D.OverlapBox(center + (-Vector2.right + Vector2.up) * offset, boxSize, 0f, holesMask);
        Collider2D lowerRight = Physics2D.OverlapBox(center + (Vector2.right - Vector2.up) * offset, boxSize, 0f, holesMask);
        if (upperRight != null && lowerLeft != null && upperLeft != null && lowerRight != null)
        {
            // A hero already falling, intangible without the holes flag, or in god mode does not
            // fall here, and the respawn position is not updated either.
            if (!isFalling && (!isIntangible || isHolesIntangible) && !heroMerchant.isGodModeEnabled)
            {
                PlayFallAnimation(default(Vector3));
                return true;
            }
        }
        else
        {
            lastHolesFreePosition = transform.position;
        }
        return false;
    }

    /// <summary>
    /// The canMove guard means a fall already in progress, which forbids movement first, ignores
    /// repeat calls. Freezes the hero, disables panels, makes him intangible and invincible,
    /// animates the art away, and on completion either respawns with fall damage or raises
    /// OnSpecialHoleFall.
    /// </summary>
    public void PlayFallAnimation(Vector3 point = default(Vector3))
    {
        if (!canMove)
        {
            return;
        }

        ForbidMovement();
        DisableMoveInput();
        HideHeroMerchantArmor();
        ResetSpeedFactor();
        // The room decides whether this fall takes the normal respawn path; false, or no room,
        // sends the end of the fall to OnSpecialHoleFall instead.
        bool notASpecialRoom = DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom && DungeonManager.Instance.currentDungeonRoom.OnPlayerFallsOnHole();
        GUIManager.Instance.DisableCurrentPanel();
        // The current panel permission is captured before blocking so the end of the fall restores
        // it only if it was allowed before.
        bool canChangePanels = GUIManager.Instance.canOpenPanels;
        GUIManager.Instance.PreventPanelChange();
        characterAnimator.SetTrigger("BeginFall");
        SetArmorAnimatorTrigger("BeginFall");
        isFalling = true;
        DisableMoveInput();
        SetIntangibleMode(0);
        heroMerchant.heroMerchantStats.SetInvencible(0f);
        ResetCurrentWeaponAnimator();
        ResetCharacterSecondaryAttacks();

        // With 0.6: at 0.06 s the hero starts sliding to a tile over 0.54 s, the sprite fades from
        // 0.2 s to 0.6 s and shrinks over 0.6 s, and the spin runs from 0.2 s to 0.8 s, its
        // completion ending the fall.
        float time = 0.6f;
        SpriteRenderer willRender = heroMerchantArt.GetComponentInChildren<SpriteRenderer>();
        Color lastWillColor = willRender.color;
        Material originalMaterial = willRender.material;
        willRender.material = fallMaterial;
        int x = 0;
        int y = 0;

        if (DungeonManager.Instance != null && DungeonManager.Instance.currentDungeonRoom != null)
        {
            DOVirtual.DelayedCall(time * 0.1f, () =>
            {
                // A zero point stands for no hit, so the current position is used; it is then
                // clamped inside the room floor less an 8-unit margin, so a 320-wide room centred
                // at x 0 keeps x within -152 to 152.
                Vector2 fallPosition = point != Vector3.zero ? point : transform.position;
                DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
                fallPosition.x = Mathf.Clamp(fallPosition.x, room.transform.position.x - (room.roomFloorWidth * 0.5f - 8f), room.transform.position.x + (room.roomFloorWidth * 0.5f - 8f));
                fallPosition.y = Mathf.Clamp(fallPosition.y, room.transform.position.y - (room.roomFloorHeight * 0.5f - 8f), room.transform.position.y + (room.roomFloorHeight * 0.5f - 8f));
                room.TranslatePositionToTile(fallPosition, ref x, ref y);
                // For tiles whose grid value is not 2, the target moves one tile further in the
                // facing direction, bounded by 0 below and the grid size above.
                if (room.obstaclesGrid[x + y * room.gridSlicesX] != 2)
                {
                    if (heroDirection == Direction.Left)
                    {
                        x = Mathf.Max(x - 1, 0);
                    }
                    if (heroDirection == Direction.Front)
                    {
                        y = Mathf.Max(y - 1, 0);
                    }
                    if (heroDirection == Direction.Back)
                    {
                        y = Mathf.Min(y + 1, room.gridSlicesY);
                    }
                    if (heroDirection == Direction.Right)
                    {
                        x = Mathf.Min(x + 1, room.gridSlicesX);
                    }
                }
                // With an Unknown dungeon culture the hero is not moved toward the tile.
                if (DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
                {
                    transform.DOMove(room.TranslateTileToPosition(x + y * room.gridSlicesX) + (Vector2)room.transform.position, time * 0.9f, false);
                }
            }, true);
        }

        if (HUDManager.Instance.pendantShortcutHUD.IsChargingPendant)
        {
            HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();
        }

        // These tweens run on scaled time, so pausing the game halts the fall mid-way.
        willRender.DOFade(0f, time - 0.2f).SetDelay(0.2f).SetEase(Ease.Linear).SetUpdate(false);
        heroMerchantArt.transform.DOKill(false);
        heroMerchantArt.transform.DOScale(0f, time).SetEase(Ease.InCirc).SetUpdate(false);
        // Spin direction follows the last horizontal velocity: moving left spins to -500°,
        // otherwise to 500°.
        heroMerchantArt.transform.DORotate(new Vector3(0f, 0f, velX < 0f ? -500f : 500f), time, RotateMode.FastBeyond360)
            .SetDelay(0.2f)
            .SetEase(Ease.InCubic)
            .OnComplete(() =>
            {
                // Completion restores vulnerability, panel permission, armor, animation, colour,
                // scale, rotation, material and input before deciding where to respawn.
                heroMerchant.heroMerchantStats.SetVencible();
                if (canChangePanels)
                {
                    GUIManager.Instance.AllowPanelChange();
                }
                ShowHeroMerchantArmor();
                characterAnimator.SetTrigger("EndFall");
                SetArmorAnimatorTrigger("EndFall");
                willRender.color = lastWillColor;
                heroMerchantArt.transform.localScale = Vector3.one;
                heroMerchantArt.transform.eulerAngles = Vector3.zero;
                isFalling = false;
                EnableMoveInput();
                willRender.material = originalMaterial;
                // Respawn: a room not yet initialised with a known last door sends the hero to the
                // boss room centre or back to that door, otherwise to the last hole-free position.
                // Fall damage is a share of max health, at least 1: max 100 with willFallDamage
                // 0.15 gives 15, max 5 gives 1.
                if (notASpecialRoom)
                {
                    AllowMovement();
                    if (DungeonManager.Instance != null && !DungeonManager.Instance.currentDungeonRoom.isInit && DungeonManager.Instance.HasLastDoorUsed())
                    {
                        if (DungeonManager.Instance.currentDungeonRoom is DungeonBossRoom)
                        {
                            TeleportTo(DungeonManager.Instance.currentDungeonRoom.transform.position);
                        }
                        else
                        {
                            DungeonManager.Instance.TeleportHeroToLastDoorUsed();
                        }
                    }
                    else
                    {
                        TeleportTo(lastHolesFreePosition);
                    }
                    int fallDamage = (int)Mathf.Max(1f, (float)heroMerchant.heroMerchantStats.currentHealth.maxValue * Constants.GetFloat("willFallDamage"));
                    heroMerchant.DealDamageToPlayer(fallDamage, "Fall", HeroMerchant.DamageType.Normal);
                }
                else if (OnSpecialHoleFall != null)
                {
                    OnSpecialHoleFall();
                }
                SetDefaultMode(0);
            })
            .SetUpdate(false);
    }

    /// <summary>
    /// Tweens the transform straight to endPosition with linear ease, keeping z; while it runs,
    /// UpdateMoveAnimations leaves the walk animation alone, and the flag clears on completion or
    /// kill. timeIndependent makes the tween ignore time scale, and the returned tweener lets
    /// callers chain or kill it.
    /// </summary>
    public Tweener MoveAutomaticallyToPoint(Vector2 endPosition, float time, bool useAnimation = true, bool timeIndependent = false)
    {
        ismovedExternally = true;
        if (useAnimation)
        {
            characterAnimator.SetBool("Walk", true);
            SetArmorAnimatorBool("Walk", true);
            if (!currentHeroMerchantTrail.isPlaying)
            {
                currentHeroMerchantTrail.Play();
            }
            if (weaponAnimator != null)
            {
                weaponAnimator.SetBool("Walk", true);
            }
        }
        Tweener tween = transform.DOMove(new Vector3(endPosition.x, endPosition.y, transform.position.z), time, false)
            .SetUpdate(timeIndependent)
            .OnComplete(() => { ismovedExternally = false; })
            .OnKill(() => { ismovedExternally = false; });
        tween.SetEase(Ease.Linear);
        return tween;
    }

    /// <summary>
    /// Sends Hide to the first trigger of the current area when facing changes, then Show, and sets
    /// the one-hot direction bools on body and armor; receivers without those methods ignore the
    /// messages.
    /// </summary>
    public void SetDirection(Direction direction)
    {
        lastActionArea = GetCurrentActionArea().GetComponent<ActionArea>();
        ActionTrigger trigger;
        if (heroDirection != direction && lastActionArea != null)
        {
            trigger = lastActionArea.GetFirstActionTrigger();
            if (trigger)
            {
                trigger.SendMessage("Hide", SendMessageOptions.DontRequireReceiver);
            }
        }
        heroDirection = direction;
        trigger = lastActionArea.GetFirstActionTrigger();
        if (trigger)
        {
            trigger.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
        }
        switch (heroDirection)
        {
            case Direction.Back:
                SetDirectionBools(true, false, false, false);
                break;
            case Direction.Front:
                SetDirectionBools(false, true, false, false);
                break;
            case Direction.Left:
                SetDirectionBools(false, false, true, false);
                break;
            case Direction.Right:
                SetDirectionBools(false, false, false, true);
                break;
        }
    }

    private void SetDirectionBools(bool up, bool down, bool left, bool right)
    {
        characterAnimator.SetBool("UpDirection", up);
        characterAnimator.SetBool("DownDirection", down);
        characterAnimator.SetBool("LeftDirection", left);
        characterAnimator.SetBool("RightDirection", right);
        SetArmorAnimatorBool("UpDirection", up);
        SetArmorAnimatorBool("DownDirection", down);
        SetArmorAnimatorBool("LeftDirection", left);
        SetArmorAnimatorBool("RightDirection", right);
    }

    public Vector2 GetColliderOffsset()
    {
        return characterCollider.offset;
    }

    /// <summary>
    /// Facing follows the stick only past the dead zone while movement is allowed, except during
    /// aimable secondaries, which turn even when locked. Ties resolve vertically, so (0.5, -0.5)
    /// faces Front, whereas ParseInputToDirection keeps the current facing on exact diagonals.
    /// </summary>
    public Direction UpdateAnimationHeroDirection(float X, float Y)
    {
        bool stickIdle = !(Mathf.Abs(inputDevice.LeftStick.X) >= _lowerDeadZone) && !(Mathf.Abs(inputDevice.LeftStick.Y) >= _lowerDeadZone);
        if (stickIdle || !canMove || !_isMoveInputEnabled)
        {
            if (!IsPlayingDirectionableSecondaryAttackAnimation())
            {
                return heroDirection;
            }
        }
        if (X == 0f && Y == 0f)
        {
            return heroDirection;
        }

        Direction direction;
        bool horizontal = Mathf.Abs(X) > Mathf.Abs(Y);
        if (X < 0f)
        {
            if (Y < 0f)
            {
                direction = horizontal ? Direction.Left : Direction.Front;
            }
            else
            {
                direction = horizontal ? Direction.Left : Direction.Back;
            }
        }
        else if (Y < 0f)
        {
            direction = horizontal ? Direction.Right : Direction.Front;
        }
        else
        {
            direction = horizontal ? Direction.Right : Direction.Back;
        }
        SetDirection(direction);
        return direction;
    }

    /// <summary>
    /// Maps stick values to a facing by the dominant axis: (-0.8, 0.3) gives Left and (0.2, -0.9)
    /// gives Front. Below the dead zone, at zero, or on an exact diagonal the current heroDirection
    /// comes back; the dead-zone test reads the live stick rather than the arguments.
    /// </summary>
    public Direction ParseInputToDirection(float input_X, float input_Y)
    {
        if (!(Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone")) && !(Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone")))
        {
            return heroDirection;
        }
        if (input_X == 0f && input_Y == 0f)
        {
            return heroDirection;
        }
        if (Mathf.Abs(input_X) == Mathf.Abs(input_Y))
        {
            return heroDirection;
        }
        bool horizontal = Mathf.Abs(input_X) > Mathf.Abs(input_Y);
        if (input_X < 0f)
        {
            if (input_Y < 0f)
            {
                return horizontal ? Direction.Left : Direction.Front;
            }
            return horizontal ? Direction.Left : Direction.Back;
        }
        if (input_Y < 0f)
        {
            return horizontal ? Direction.Right : Direction.Front;
        }
        return horizontal ? Direction.Right : Direction.Back;
    }

    /// <summary>
    /// Eight-way version: when the axis magnitudes differ by less than 0.5 the diagonal is
    /// returned, so (0.9, 0.5) gives RightUp but (0.9, 0.3) gives Right. The fallback casts
    /// heroDirection, which works because both enums share their first four values.
    /// </summary>
    public EightDirection ParseInputToEightDirection(float input_X, float input_Y)
    {
        if (!(Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone")) && !(Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone")))
        {
            return (EightDirection)heroDirection;
        }
        if (input_X == 0f && input_Y == 0f)
        {
            return (EightDirection)heroDirection;
        }
        bool diagonal = Mathf.Abs(Mathf.Abs(input_X) - Mathf.Abs(input_Y)) < 0.5f;
        bool horizontal = Mathf.Abs(input_X) > Mathf.Abs(input_Y);
        if (input_X < 0f)
        {
            if (input_Y < 0f)
            {
                if (diagonal)
                {
                    return EightDirection.LeftDown;
                }
                return horizontal ? EightDirection.Left : EightDirection.Front;
            }
            if (diagonal)
            {
                return EightDirection.LeftUp;
            }
            return horizontal ? EightDirection.Left : EightDirection.Back;
        }
        if (input_Y < 0f)
        {
            if (diagonal)
            {
                return EightDirection.RightDown;
            }
            return horizontal ? EightDirection.Right : EightDirection.Front;
        }
        if (diagonal)
        {
            return EightDirection.RightUp;
        }
        return horizontal ? EightDirection.Right : EightDirection.Back;
    }

    /// <summary>
    /// Activates the trigger in the facing area, deactivating the previous one, and reports whether
    /// it can be used; a trigger under a locked Chest counts as not actionable although it was
    /// activated.
    /// </summary>
    private bool CheckActionableObject()
    {
        GameObject actionArea = GetCurrentActionArea();
        ActionTrigger trigger = actionArea.GetComponent<ActionArea>().GetFirstActionTrigger();
        if (trigger != null && !CitizenDialog.conversationOpened)
        {
            if (_activatedTrigger != trigger)
            {
                if (_activatedTrigger != null)
                {
                    _activatedTrigger.SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
                }
                _activatedTrigger = trigger;
                _activatedTrigger.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
            }
            Transform parent = trigger.transform.parent;
            if (parent != null && parent.GetComponent<Chest>() != null)
            {
                return !parent.GetComponent<Chest>().isLocked;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Facing selects one of the four action areas; an unexpected value falls back to the front
    /// area.
    /// </summary>
    private GameObject GetCurrentActionArea()
    {
        switch (heroDirection)
        {
            case Direction.Left:
                return leftActionArea;
            case Direction.Right:
                return rightActionArea;
            case Direction.Front:
                return frontActionArea;
            case Direction.Back:
                return backActionArea;
            default:
                return frontActionArea;
        }
    }

    private void InteractWithActionableObject()
    {
        ActionTrigger trigger = GetCurrentActionArea().GetComponent<ActionArea>().GetFirstActionTrigger();
        if (trigger != null)
        {
            Chest chest = trigger.gameObject.GetComponent<Chest>();
            if (chest != null)
            {
                if (!chest.isLocked)
                {
                    trigger.executeAction();
                }
            }
            else
            {
                trigger.executeAction();
            }
        }
    }

    private void InteractWithInstantActionableObject()
    {
        ActionTrigger trigger = GetCurrentActionArea().GetComponent<ActionArea>().GetFirstInstantActionTrigger();
        if (trigger != null)
        {
            trigger.executeAction();
        }
    }

    private void InteractWithLongPressActionableObject()
    {
        ActionTrigger trigger = GetCurrentActionArea().GetComponent<ActionArea>().GetFirstLongPressActionTrigger();
        if (trigger != null)
        {
            trigger.executeAction();
        }
    }

    /// <summary>
    /// Rounds x and y to whole units and drops z: (10.4, -3.6, 5) becomes (10, -4, 0).
    /// </summary>
    public Vector3 RoundPositionToPixels(Vector3 pos)
    {
        return new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), 0f);
    }

    /// <summary>
    /// Subscribed in Init. A drop in health plays the damaged animation and cancels a pendant
    /// charge; a rise only updates the stored value.
    /// </summary>
    public void OnHealthChanged(float newHealth)
    {
        if (previousHealth > newHealth)
        {
            characterAnimator.SetTrigger("Damaged");
            SetArmorAnimatorTrigger("Damaged");
            ResetPendantShortcut();
        }
        previousHealth = newHealth;
    }

    /// <summary>
    /// Acts only while the HUD shows a charge; the counters then restart from the first delay.
    /// </summary>
    public void ResetPendantShortcut()
    {
        if (HUDManager.Instance.pendantShortcutHUD.IsChargingPendant)
        {
            HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();
            _isChargingPendant = false;
            _quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
            _quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
        }
    }

    /// <summary>
    /// Cancels a running flash, then schedules colour changes on unscaled time: with redTime r and
    /// whiteTime w, white at r, the hit colour again at r+w, normal at 2r+w and the damaged flag
    /// cleared at 12r+w, so r 0.1 and w 0.05 give 0.1, 0.15, 0.25 and 1.25 s.
    /// </summary>
    public void PlayDamagedEffect(Color color)
    {
        SetPlayingDamagedEffectToTrue();
        if (_tweenColorWhite != null)
        {
            _tweenColorWhite.Kill(false);
        }
        if (_tweenColorRed != null)
        {
            _tweenColorRed.Kill(false);
        }
        if (_tweenColorDefault != null)
        {
            _tweenColorDefault.Kill(false);
        }
        if (_tweenHidePlayerFromInvincible != null)
        {
            _tweenHidePlayerFromInvincible.Kill(false);
        }
        if (_tweenSetPlayerDamagedEffectToFalse != null)
        {
            _tweenSetPlayerDamagedEffectToFalse.Kill(false);
        }
        _tweenColorWhite = null;
        _tweenColorRed = null;
        _tweenColorDefault = null;
        _tweenHidePlayerFromInvincible = null;
        _tweenSetPlayerDamagedEffectToFalse = null;
        SetPlayerShaderFlashAmount(1f);
        SetPlayerShaderColor(color);
        float redTime = Constants.GetFloat("willDamagedRedTime");
        float whiteTime = Constants.GetFloat("willDamagedWhiteTime");
        float delay = redTime;
        _tweenColorWhite = DOVirtual.DelayedCall(delay, SetPlayerShaderColorToWhite, true);
        delay += whiteTime;
        _tweenColorRed = DOVirtual.DelayedCall(delay, () => SetPlayerShaderColor(color), true);
        delay += redTime;
        _tweenColorDefault = DOVirtual.DelayedCall(delay, SetPlayerShaderToDefault, true);
        delay += 10f * redTime;
        _tweenSetPlayerDamagedEffectToFalse = DOVirtual.DelayedCall(delay, SetPlayingDamagedEffectToFalse, true);
    }

    public void SetPlayingDamagedEffectToTrue()
    {
        playingDamagedEffect = true;
        Debug.Log("INTANGIBLE_DAMAGE_TO_TRUE");
    }

    /// <summary>
    /// Leaves intangible mode when the flash ends, unless an ability is running (AbilityUseEnded
    /// calls SetDefaultMode itself) or health is zero.
    /// </summary>
    public void SetPlayingDamagedEffectToFalse()
    {
        playingDamagedEffect = false;
        if (!_currentEquipedAbility.isInUse && (float)heroMerchant.heroMerchantStats.currentHealth.Value > 0f)
        {
            Debug.Log("INTANGIBLE_DAMAGE_TO_FALSE");
            SetDefaultMode(0);
        }
    }

    /// <summary>
    /// Starts blinking after delay and stops after time, both on scaled time so pausing freezes
    /// them; time counts from this call, not from the end of delay.
    /// </summary>
    public void StartPlayingInvencibilityEffect(float time, float delay)
    {
        _tweenDelayedHide = DOVirtual.DelayedCall(delay, HidePlayerArtFromInvincibleEffect, false);
        DOVirtual.DelayedCall(time, StopPlayingInvencibilityEffect, false);
    }

    /// <summary>
    /// Called by EnableHeroMerchantArt and DisableHeroMerchantArt, so a direct art toggle stops the
    /// blink loop.
    /// </summary>
    public void KillInvencibleEffectTweens()
    {
        if (_tweenDelayedHide != null)
        {
            _tweenDelayedHide.Kill(false);
        }
        if (_tweenHidePlayerFromInvincible != null)
        {
            _tweenHidePlayerFromInvincible.Kill(false);
        }
        if (_tweenShowPlayerFromInvincible != null)
        {
            _tweenShowPlayerFromInvincible.Kill(false);
        }
        _tweenDelayedHide = null;
        _tweenHidePlayerFromInvincible = null;
        _tweenShowPlayerFromInvincible = null;
    }

    /// <summary>
    /// Ends blinking by showing the art, which also kills the pending blink tweens, and clears the
    /// flash; a dead hero is left as he is.
    /// </summary>
    public void StopPlayingInvencibilityEffect()
    {
        if (!heroMerchant.heroMerchantStats.isDead)
        {
            EnableHeroMerchantArt(true);
            SetPlayerShaderColorToWhite();
            SetPlayerShaderFlashAmount(0f);
        }
    }

    /// <summary>
    /// Sets the flash amount on the hero sprite and on each equipped armor piece that has a
    /// renderer, so the flash covers the whole figure; reading .material gives each renderer its
    /// own material instance.
    /// </summary>
    public void SetPlayerShaderFlashAmount(float newValue)
    {
        heroMerchantArt.GetComponentInChildren<SpriteRenderer>().material.SetFloat("_FlashAmount", newValue);
        if (equipedHelmetArmor != null && equipedHelmetArmor.equipmentRenderer)
        {
            equipedHelmetArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
        }
        if (equipedChestArmor != null && equipedChestArmor.equipmentRenderer)
        {
            equipedChestArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
        }
        if (equipedBootsArmor != null && equipedBootsArmor.equipmentRenderer)
        {
            equipedBootsArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
        }
    }

    private void SetPlayerShaderColorToRed()
    {
        SetPlayerShaderColor(Color.red);
    }

    private void SetPlayerShaderColorToWhite()
    {
        SetPlayerShaderColor(Color.white);
    }

    private void SetPlayerShaderToDefault()
    {
        SetPlayerShaderFlashAmount(0f);
        SetPlayerShaderColorToWhite();
    }

    public void SetPlayerShaderColor(Color newColor)
    {
        heroMerchantArt.GetComponentInChildren<SpriteRenderer>().material.SetColor("_Color", newColor);
        if (equipedHelmetArmor != null && equipedHelmetArmor.equipmentRenderer)
        {
            equipedHelmetArmor.equipmentRenderer.material.SetColor("_Color", newColor);
        }
        if (equipedChestArmor != null && equipedChestArmor.equipmentRenderer)
        {
            equipedChestArmor.equipmentRenderer.material.SetColor("_Color", newColor);
        }
        if (equipedBootsArmor != null && equipedBootsArmor.equipmentRenderer)
        {
            equipedBootsArmor.equipmentRenderer.material.SetColor("_Color", newColor);
        }
    }

    /// <summary>
    /// Half of the blink loop: hide, then show after willInvincibleBlinkDuration.
    /// DisableHeroMerchantArt kills the old tweens before the new one is stored, so the loop
    /// survives its own toggles.
    /// </summary>
    public void HidePlayerArtFromInvincibleEffect()
    {
        if (!heroMerchant.heroMerchantStats.isDead)
        {
            DisableHeroMerchantArt();
            _tweenHidePlayerFromInvincible = DOVirtual.DelayedCall(Constants.GetFloat("willInvincibleBlinkDuration"), ShowPlayerArtFromInvincibleEffect, false);
        }
    }

    /// <summary>
    /// Other half of the loop: show, then hide again after the same duration.
    /// </summary>
    public void ShowPlayerArtFromInvincibleEffect()
    {
        if (!heroMerchant.heroMerchantStats.isDead)
        {
            EnableHeroMerchantArt(true);
            _tweenShowPlayerFromInvincible = DOVirtual.DelayedCall(Constants.GetFloat("willInvincibleBlinkDuration"), HidePlayerArtFromInvincibleEffect, false);
        }
    }

    public int GetActualLayer()
    {
        return gameObject.layer;
    }

    public void SetDefaultLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("Default");
    }

    public void SetFlyingLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("Flying");
    }

    public bool GetIntangibleMode()
    {
        return isIntangible;
    }

    /// <summary>
    /// Moves the hero to the IntangibleHero layer. With the default 0 that layer ignores
    /// SunkenObstacle collisions; a positive argument keeps them, so holes can still catch the
    /// hero.
    /// </summary>
    public void SetIntangibleMode(int isHolesEnabled = 0)
    {
        isHolesIntangible = isHolesEnabled > 0;
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("IntangibleHero"), LayerMask.NameToLayer("SunkenObstacle"), !isHolesIntangible);
        gameObject.layer = LayerMask.NameToLayer("IntangibleHero");
        if (!heroMerchant.isGodModeEnabled)
        {
            previousHealthVariability = heroMerchant.heroMerchantStats.currentHealth.variableStat;
        }
        isIntangible = true;
    }

    /// <summary>
    /// The argument is not read. Outside god mode it clears holes-intangibility and checks for
    /// holes first: over a hole a fall starts and the layer and health flag stay as they are,
    /// otherwise the default layer and variable health return. God mode switches to the Flying
    /// layer.
    /// </summary>
    public void SetDefaultMode(int isHolesEnabled = 0)
    {
        // Cleared before the hole check so CheckForHoles is not held back by intangibility.
        isIntangible = false;
        if (!heroMerchant.isGodModeEnabled)
        {
            isHolesIntangible = false;
            if (!CheckForHoles())
            {
                gameObject.layer = LayerMask.NameToLayer("Default");
                heroMerchant.heroMerchantStats.currentHealth.variableStat = true;
            }
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("Flying");
        }
    }

    public void SetNonDamageFromEnemiesLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("EnemyProjectile");
    }

    public void EnableAbilityTrail()
    {
        abilityTrail.enabled = true;
    }

    public void DisableAbilityTrail()
    {
        abilityTrail.enabled = false;
    }

    /// <summary>
    /// Resets the weapon Animator, plays the ability particles and notifies the equipped ability.
    /// </summary>
    public void AbilityUseStart()
    {
        ResetCurrentWeaponAnimator();
        AbilityPlayEffect();
        currentEquipedAbility.SendAbilityUseStart();
    }

    public void AbilityPlayEffect()
    {
        abilityEffect.Play();
    }

    /// <summary>
    /// Notifies the ability and turns the hero to the stick direction.
    /// </summary>
    public void AbilityUseEnd()
    {
        currentEquipedAbility.SendAbilityUseEnd();
        UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
    }

    public bool CheckIfPlayerIsInASunkenObstacle()
    {
        return gameObject.GetComponent<BoxCollider2D>().IsTouchingLayers(LayerMask.GetMask("SunkenObstacle"));
    }

    /// <summary>
    /// When the equipped potion is consumed, the effect plays and the HUD shows the remaining
    /// count, or the slot is cleared at zero; stored health is then resynced so the next
    /// OnHealthChanged compares with post-potion health.
    /// </summary>
    public void ConsumeHotkeyItem()
    {
        ItemStack potion = heroMerchant.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion);
        if (potion != null)
        {
            Consumable consumable = potion.GetComponent<Consumable>();
            if (consumable.SendConsumeEvent())
            {
                InstantiatePotionVisualEffect();
                if (potion.Quantity > 0)
                {
                    HUDManager.Instance.SetPotionQuantity(potion.Quantity);
                }
                else
                {
                    HUDManager.Instance.SetEmptyConsumableIcon();
                    heroMerchant.heroMerchantInventory.SetEquippedItemByType(null, HeroMerchantInventory.EquipmentSlot.Potion);
                }
            }
            previousHealth = (float)heroMerchant.heroMerchantStats.currentHealth.Value;
        }
    }

    public void PlayDamagedSound()
    {
    }

    public void PlayDeathSound()
    {
        MasterAudio.PlaySound("will_death");
    }

    public void PlayPotionSound()
    {
        if (!HUDManager.Instance.IsHUDHidden() && !HUDManager.Instance.IsHUDHiddenExceptMoney())
        {
            MasterAudio.PlaySound("will_potion_used");
        }
    }

    public void PlayPendantAbsorbSound()
    {
        MasterAudio.PlaySound("will_pendant_absorb");
    }

    public void SetStepSound(string sound)
    {
        stepSound = sound;
    }

    public void SetStepTemporalSound(string sound)
    {
        stepTemporalSound = sound;
    }

    /// <summary>
    /// Plays the temporary step sound if set, otherwise the base one, and stays silent while the
    /// art is hidden.
    /// </summary>
    public void PlayStepSound()
    {
        if (heroMerchantArt.activeInHierarchy)
        {
            if (string.IsNullOrEmpty(stepTemporalSound))
            {
                MasterAudio.PlaySound(stepSound);
            }
            else
            {
                MasterAudio.PlaySound(stepTemporalSound);
            }
        }
    }

    /// <summary>
    /// Water and tall-grass sounds play only while the Walk bool is on.
    /// </summary>
    public void PlaySwimmingSound()
    {
        if (characterAnimator.GetBool("Walk"))
        {
            MasterAudio.PlaySound("will_swimming");
        }
    }

    public void PlayTallGrassSound()
    {
        if (characterAnimator.GetBool("Walk"))
        {
            MasterAudio.PlaySound("will_step_town_highgrass");
        }
    }

    /// <summary>
    /// StopAllOfSound ends every playing instance of the group, so overlapping charge sounds stop
    /// together.
    /// </summary>
    private void PlaySecondaryAttackReadySound()
    {
        MasterAudio.PlaySound("will_attack_charged");
    }

    private void StopSecondaryAttackReadySound()
    {
        MasterAudio.StopAllOfSound("will_attack_charged");
    }

    private void PlaySecondaryAttackChargingSound()
    {
        MasterAudio.PlaySound("will_attack_charging");
    }

    private void StopSecondaryAttackChargingSound()
    {
        MasterAudio.StopAllOfSound("will_attack_charging");
    }

    public void PlayMainWeaponAttackSound()
    {
        if (currentEquippedWeapon)
        {
            currentEquippedWeapon.PlayMainAttackSound();
        }
    }

    public void StartSpearRunningSoundFromAnimation()
    {
    }

    public void StopSpearRunningSoundFromAnimation()
    {
    }

    public void StartSpearSecondaryFinishSoundFromAnimation()
    {
    }

    public void StartBigSwordSecondarySoundFromAnimation()
    {
        MasterAudio.PlaySound("big_sword_secondary_attack_swing");
    }

    public void StopBigSwordSecondarySoundFromAnimation()
    {
        MasterAudio.StopAllOfSound("big_sword_secondary_attack_swing");
    }

    public void StartGlovesSecondaryAttackSoundFromAnimation()
    {
        MasterAudio.PlaySound("gloves_secondary_attack_swing");
    }

    public void PlayBowChargingSecondaryAttackSoundFromAnimation()
    {
        MasterAudio.PlaySound("bow_secondary_attack_charge");
    }

    public void PlayShieldShown()
    {
        MasterAudio.PlaySound("short_sword_secondary_attack_shield");
    }

    /// <summary>
    /// Skipped while the HUD or the attack HUD is hidden.
    /// </summary>
    public void PlayWeaponSetChangeSound()
    {
        if (!HUDManager.Instance.IsHUDHidden() && !HUDManager.Instance.IsHUDHiddenExceptMoney() && !HUDManager.Instance.IsAttackHUDHidden())
        {
            MasterAudio.PlaySound("will_weapon_change");
        }
    }

    /// <summary>
    /// Leaves grass first so armor is restored, then shows the art, pauses the game, locks panels,
    /// fades the music and fires Death.
    /// </summary>
    public void PlayDeathAnimation()
    {
        if (isInGrass)
        {
            OnExitGrass();
            SetArmorAnimatorBool("IsInGrass", false);
        }
        EnableHeroMerchantArt(true);
        GameManager.Instance.PauseGame(0f);
        GUIManager.Instance.PreventPanelChange();
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        characterAnimator.SetTrigger("Death");
        SetArmorAnimatorTrigger("Death");
    }

    /// <summary>
    /// Forwards to each of the three armor Animators whose object is active and whose Animator is
    /// set; hidden armor is skipped, and what it missed is not replayed when it shows again.
    /// </summary>
    public void SetArmorAnimatorTrigger(string parameter)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetTrigger(parameter);
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetTrigger(parameter);
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetTrigger(parameter);
        }
    }

    public void ResetArmorAnimatorTrigger(string parameter)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.ResetTrigger(parameter);
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.ResetTrigger(parameter);
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.ResetTrigger(parameter);
        }
    }

    public void SetArmorAnimatorBool(string parameter, bool value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetBool(parameter, value);
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetBool(parameter, value);
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetBool(parameter, value);
        }
    }

    public void SetArmorAnimatorInteger(string parameter, int value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetInteger(parameter, value);
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetInteger(parameter, value);
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetInteger(parameter, value);
        }
    }

    public void SetArmorAnimatorFloat(string parameter, float value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.SetFloat(parameter, value);
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.SetFloat(parameter, value);
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.SetFloat(parameter, value);
        }
    }

    public void SetArmorAnimatorSpeed(float value)
    {
        if (helmetArmor.activeInHierarchy && helmetArmorAnimator != null)
        {
            helmetArmorAnimator.speed = value;
        }
        if (chestArmor.activeInHierarchy && chestArmorAnimator != null)
        {
            chestArmorAnimator.speed = value;
        }
        if (bootsArmor.activeInHierarchy && bootsArmorAnimator != null)
        {
            bootsArmorAnimator.speed = value;
        }
    }

    public void SetWeaponAnimatorSpeed(float value)
    {
        weaponAnimator.speed = value;
    }

    /// <summary>
    /// Clears direction triggers and bools, then fires ResetWeaponAnimationToDefault to send the
    /// weapon back to its default state.
    /// </summary>
    public void ResetCurrentWeaponAnimator()
    {
        if (weaponAnimator != null)
        {
            weaponAnimator.ResetTrigger("MainAttackDown");
            weaponAnimator.SetBool("SecondaryAttackDown", false);
            weaponAnimator.ResetTrigger("MainAttackLeft");
            weaponAnimator.SetBool("SecondaryAttackLeft", false);
            weaponAnimator.ResetTrigger("MainAttackUp");
            weaponAnimator.SetBool("SecondaryAttackUp", false);
            weaponAnimator.ResetTrigger("MainAttackRight");
            weaponAnimator.SetBool("SecondaryAttackRight", false);
            weaponAnimator.SetTrigger("ResetWeaponAnimationToDefault");
        }
    }

    /// <summary>
    /// Clears queued main-attack triggers on body and armor.
    /// </summary>
    public void ResetCharacterMainAttacks()
    {
        characterAnimator.ResetTrigger("ShortSwordMainAttack");
        characterAnimator.ResetTrigger("BigSwordMainAttack");
        characterAnimator.ResetTrigger("GlovesMainAttack");
        characterAnimator.ResetTrigger("BowMainAttack");
        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        ResetArmorAnimatorTrigger("GlovesMainAttack");
        ResetArmorAnimatorTrigger("BowMainAttack");
    }

    /// <summary>
    /// Releases each weapon type's secondary-hold bool on body and armor.
    /// </summary>
    public void ResetCharacterSecondaryAttacks()
    {
        characterAnimator.SetBool("ShortSwordSecondaryAttack", false);
        characterAnimator.SetBool("BigSwordSecondaryAttack", false);
        characterAnimator.SetBool("SpearSecondaryAttack", false);
        characterAnimator.SetBool("GlovesSecondaryAttack", false);
        characterAnimator.SetBool("BowSecondaryAttack", false);
        SetArmorAnimatorBool("ShortSwordSecondaryAttack", false);
        SetArmorAnimatorBool("BigSwordSecondaryAttack", false);
        SetArmorAnimatorBool("SpearSecondaryAttack", false);
        SetArmorAnimatorBool("GlovesSecondaryAttack", false);
        SetArmorAnimatorBool("BowSecondaryAttack", false);
    }

    /// <summary>
    /// Armor-only reset that also clears the Ability trigger and Walk.
    /// </summary>
    public void ResetCurrentArmorAnimator()
    {
        ResetArmorAnimatorTrigger("ShortSwordMainAttack");
        SetArmorAnimatorBool("ShortSwordSecondaryAttack", false);
        ResetArmorAnimatorTrigger("BigSwordMainAttack");
        SetArmorAnimatorBool("BigSwordSecondaryAttack", false);
        ResetArmorAnimatorTrigger("SpearMainAttack");
        SetArmorAnimatorBool("SpearSecondaryAttack", false);
        ResetArmorAnimatorTrigger("GlovesMainAttack");
        SetArmorAnimatorBool("GlovesSecondaryAttack", false);
        ResetArmorAnimatorTrigger("BowMainAttack");
        SetArmorAnimatorBool("BowSecondaryAttack", false);
        ResetArmorAnimatorTrigger("Ability");
        SetArmorAnimatorBool("Walk", false);
    }

    /// <summary>
    /// True once the current main attack is past its weapon's chain window; Update uses it to allow
    /// the next swing and a weapon swap mid-combo.
    /// </summary>
    public bool IsPlayingMainAttackAnimationWithAttackTimeWindow()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return (state.IsTag("SwordAndShieldMainAttack") && state.normalizedTime >= shortSwordAttackToAttackNormalizedTimeWindow)
            || (state.IsTag("BigSwordMainAttack") && state.normalizedTime >= bigSwordAttackToAttackNormalizedTimeWindow)
            || (state.IsTag("SpearMainAttack") && state.normalizedTime >= spearAttackToAttackNormalizedTimeWindow)
            || (state.IsTag("GlovesMainAttack") && state.normalizedTime >= glovesAttackToAttackNormalizedTimeWindow)
            || (state.IsTag("BowMainAttack") && state.normalizedTime >= bowAttackToAttackNormalizedTimeWindow);
    }

    public bool IsPlayingMainAttackAnimation()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return state.IsTag("SwordAndShieldMainAttack") || state.IsTag("BigSwordMainAttack") || state.IsTag("SpearMainAttack")
            || state.IsTag("GlovesMainAttack") || state.IsTag("BowMainAttack");
    }

    /// <summary>
    /// One shared window for all weapon types, unlike the per-weapon chain windows.
    /// </summary>
    public bool IsPlayingMainAttackAnimationToSecondaryAttackTimeWindow()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return (state.IsTag("SwordAndShieldMainAttack") || state.IsTag("BigSwordMainAttack") || state.IsTag("SpearMainAttack")
                || state.IsTag("GlovesMainAttack") || state.IsTag("BowMainAttack"))
            && state.normalizedTime >= mainAttackToSecondaryAttackNormalizedTimeWindow;
    }

    public bool IsPlayingSecondaryAttackAnimation()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return state.IsTag("SwordAndShieldSecondaryAttack") || state.IsTag("BigSwordSecondaryAttack") || state.IsTag("SpearSecondaryAttack")
            || state.IsTag("GlovesSecondaryAttack") || state.IsTag("BowSecondaryAttack");
    }

    /// <summary>
    /// Spear, gloves and bow secondaries can be aimed while they run; the shield and big sword ones
    /// cannot.
    /// </summary>
    public bool IsPlayingDirectionableSecondaryAttackAnimation()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return state.IsTag("SpearSecondaryAttack") || state.IsTag("GlovesSecondaryAttack") || state.IsTag("BowSecondaryAttack");
    }

    /// <summary>
    /// Main attacks that lunge; the bow is left out, matching MainAttackUseStart skipping the lunge
    /// for bows.
    /// </summary>
    public bool IsPlayingMovingMainAttackAnimation()
    {
        AnimatorStateInfo state = characterAnimator.GetCurrentAnimatorStateInfo(0);
        return state.IsTag("SwordAndShieldMainAttack") || state.IsTag("BigSwordMainAttack") || state.IsTag("SpearMainAttack")
            || state.IsTag("GlovesMainAttack");
    }

    /// <summary>
    /// An Ability-tagged state is what this class treats as rolling.
    /// </summary>
    public bool IsPlayingRollAnimation()
    {
        return characterAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Ability");
    }

    /// <summary>
    /// Forest uses the forest trail and every other culture the merchant trail; the previous trail
    /// is stopped and deactivated first.
    /// </summary>
    public void UpdateTrailByCulture(ItemMaster.Culture type)
    {
        if (currentHeroMerchantTrail != null)
        {
            currentHeroMerchantTrail.Stop();
            currentHeroMerchantTrail.gameObject.SetActive(false);
        }
        if (type == ItemMaster.Culture.Forest)
        {
            currentHeroMerchantTrail = foresHeroMerchantTrail;
        }
        else
        {
            currentHeroMerchantTrail = MerchantHeroMerchantTrail;
        }
        currentHeroMerchantTrail.gameObject.SetActive(true);
        currentHeroMerchantTrail.Play();
    }

    /// <summary>
    /// The delay runs on unscaled time.
    /// </summary>
    public void PlayWarningAnimationAfterTime(float time)
    {
        DOVirtual.DelayedCall(time, PlayWarningAnimation, true);
    }

    public void PlayWarningAnimation()
    {
        if (bubble != null)
        {
            bubble.SetTrigger("Warning");
        }
    }

    /// <summary>
    /// Parented to the hero so the effect follows him.
    /// </summary>
    public void InstantiatePotionVisualEffect()
    {
        Vector3 position = transform.position;
        GameObject effect = Instantiate(potionGameObjectEffect, position, Quaternion.identity);
        effect.GetComponent<ParticleSystem>().Play();
        effect.transform.parent = transform;
    }

    /// <summary>
    /// Can also show armor, and in both cases kills the invincibility blink tweens.
    /// </summary>
    public void EnableHeroMerchantArt(bool showArmor = true)
    {
        if (heroMerchantArt)
        {
            heroMerchantArt.SetActive(true);
            if (showArmor)
            {
                ShowHeroMerchantArmor();
            }
        }
        KillInvencibleEffectTweens();
    }

    public void DisableHeroMerchantArt()
    {
        if (heroMerchantArt)
        {
            heroMerchantArt.SetActive(false);
            HideHeroMerchantArmor();
        }
        KillInvencibleEffectTweens();
    }

    public void ShowHeroMerchantArmor()
    {
        if (heroMerchant && heroMerchant.heroMerchantInventory)
        {
            heroMerchant.heroMerchantInventory.ShowArmor();
        }
    }

    public void HideHeroMerchantArmor()
    {
        if (heroMerchant && heroMerchant.heroMerchantInventory)
        {
            heroMerchant.heroMerchantInventory.HideArmor();
        }
    }

    /// <summary>
    /// Rumble is scaled by the GAME Rumble option and stopped after time seconds of unscaled time;
    /// nothing happens when vibration is disallowed or no device is active.
    /// </summary>
    public void VibrateForTime(float intensity, float time)
    {
        if (Constants.GetBool("isVibrationAllowed") && inputDevice.ActiveDevice != null)
        {
            inputDevice.ActiveDevice.Vibrate(intensity * OptionsManager.Get("GAME", "Rumble", 1));
            DOVirtual.DelayedCall(time, StopVibration, true);
        }
    }

    public void VibrateForTime(float intensityLeftMotor, float intensityRightMotor, float time)
    {
        if (Constants.GetBool("isVibrationAllowed") && inputDevice.ActiveDevice != null)
        {
            inputDevice.ActiveDevice.Vibrate(intensityLeftMotor * OptionsManager.Get("GAME", "Rumble", 1), intensityRightMotor * OptionsManager.Get("GAME", "Rumble", 1));
            DOVirtual.DelayedCall(time, StopVibration, true);
        }
    }

    public void VibrateDirectionallyForTime(float directionalIntensity, float time)
    {
    }

    /// <summary>
    /// Keeps vibrating until StopVibration is called.
    /// </summary>
    public void StartVibration(float intensityLeftMotor, float intensityRightMotor)
    {
        if (Constants.GetBool("isVibrationAllowed") && inputDevice.Device != null)
        {
            InControl.InputManager.ActiveDevice.Vibrate(intensityLeftMotor * OptionsManager.Get("GAME", "Rumble", 1), intensityRightMotor * OptionsManager.Get("GAME", "Rumble", 1));
        }
    }

    /// <summary>
    /// Sets the active device's rumble to zero.
    /// </summary>
    public void StopVibration()
    {
        if (InControl.InputManager.ActiveDevice != null)
        {
            InControl.InputManager.ActiveDevice.Vibrate(0f);
        }
    }

    public void StartVibrationFromSecondaryAttackNotReady()
    {
        if (Constants.GetBool("isVibrationAllowed"))
        {
            StartVibration(Constants.GetFloat("secondaryAttackChargeWeakVibrationIntensity"), Constants.GetFloat("secondaryAttackChargeWeakVibrationIntensity"));
        }
    }

    public void StartVibrationFromSecondaryAttackReady()
    {
        if (Constants.GetBool("isVibrationAllowed"))
        {
            StartVibration(Constants.GetFloat("secondaryAttackChargeStrongVibrationIntensity"), Constants.GetFloat("secondaryAttackChargeStrongVibrationIntensity"));
        }
    }

    public void StartVibrationFromAbilityAnimation()
    {
        StartVibration(Constants.GetFloat("abilityUsedVibrationIntensity"), Constants.GetFloat("abilityUsedVibrationIntensity"));
    }

    public void DoDeathVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("willDeathVibrationIntensity"), Constants.GetFloat("willDeathVibrationDuration"));
    }

    /// <summary>
    /// First entry stores the equipped ability and subscribes to its OnAbilityUsedEnd, so finishing
    /// a roll inside grass re-runs this and returns the hero to grass mode. The animator switch
    /// waits while the ability runs, and mirror, emblem and pendant shortcuts are turned off.
    /// </summary>
    public void OnEnterGrass()
    {
        if (OnGrassEnteredAbility == null)
        {
            isInGrass = true;
            ResetCurrentWeaponAnimator();
            DisableAbilityTrail();
            EnableMoveInput();
            ResetSpeedFactor();
            HideHeroMerchantArmor();
            OnGrassEnteredAbility = currentEquipedAbility;
            OnGrassEnteredAbility.OnAbilityUsedEnd += OnEnterGrass;
        }
        if (!_currentEquipedAbility.isInUse)
        {
            characterAnimator.ResetTrigger("ChangeToDungeonMode");
            // IsInGrass is true only for the "Grass" tag; other grass tags switch to grass mode
            // with the bool off.
            characterAnimator.SetBool("IsInGrass", grassTag == "Grass");
            characterAnimator.SetTrigger("ChangeToGrassMode");
            ResetArmorAnimatorTrigger("ChangeToDungeonMode");
            SetArmorAnimatorBool("IsInGrass", grassTag == "Grass");
            SetArmorAnimatorTrigger("ChangeToGrassMode");
            heroMerchantArt.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "UpperDefault";
        }
        canUseMirrorShortcut = false;
        heroMerchant.canUseEmblem = false;
        heroMerchant.canUsePendant = false;
        heroMerchant.canUseMirror = false;
    }

    /// <summary>
    /// Undoes OnEnterGrass: unsubscribes from the stored ability, switches the animators back
    /// unless an ability runs or the hero is dead, and restores the shortcuts.
    /// </summary>
    public void OnExitGrass()
    {
        if (OnGrassEnteredAbility != null)
        {
            isInGrass = false;
            ShowHeroMerchantArmor();
            OnGrassEnteredAbility.OnAbilityUsedEnd -= OnEnterGrass;
            OnGrassEnteredAbility = null;
        }
        characterAnimator.ResetTrigger("ChangeToGrassMode");
        ResetArmorAnimatorTrigger("ChangeToGrassMode");
        if (!_currentEquipedAbility.isInUse && !heroMerchant.heroMerchantStats.isDead)
        {
            characterAnimator.SetTrigger("ChangeToDungeonMode");
            SetArmorAnimatorTrigger("ChangeToDungeonMode");
        }
        heroMerchantArt.GetComponentInChildren<SpriteRenderer>().sortingLayerName = "Default";
        canUseMirrorShortcut = true;
        heroMerchant.canUseEmblem = true;
        heroMerchant.canUsePendant = true;
        heroMerchant.canUseMirror = true;
    }

    /// <summary>
    /// These numeric values match the first four of EightDirection, which
    /// ParseInputToEightDirection relies on when it casts.
    /// </summary>
    public enum Direction
    {
        Left = 0,
        Right = 1,
        Back = 2,
        Front = 3,
    }

    public enum EightDirection
    {
        Left = 0,
        Right = 1,
        Back = 2,
        Front = 3,
        LeftUp = 4,
        LeftDown = 5,
        RightUp = 6,
        RightDown = 7,
    }
}
