/*
 * Switches a town board between a staff panel and a shop panel. The animator bool EnchantmentOpen
 * records which of the two is open, and every input handler reads it. Enable and Disable also hide
 * and restore the HUD and turn input on or off. Most handlers hide the tooltip of the open panel
 * before passing the input to the base class.
 */
using UnityEngine;

/// <summary>
/// Controls the entire town board menu, which includes staff and shop
/// </summary>
public class TownBoardPanel : InventoryPanel
{
    /// <summary>
    /// Static, so every instance shares one material; each Awake replaces it using that instance's
    /// colorLocked.
    /// </summary>
    public static Material materialLocked;

    [Header("Town Board")]
    public Color colorLocked;

    [Header("References")]
    public TownBoardStaffPanel staffPanel;
    public TownBoardShopPanel shopPanel;

    protected override void Awake()
    {
        base.Awake();
        // Shader.Find looks the shader up by name, and _FlashAmount 1 applies the full flash
        // colour.
        materialLocked = new Material(Shader.Find("Sprites/Diffuse Flash"));
        materialLocked.SetColor("_Color", colorLocked);
        materialLocked.SetFloat("_FlashAmount", 1);
    }

    public override void Enable()
    {
        base.Enable();

        receiveInput = true;
        HUDManager.Instance.HideAllHUDSExceptMoney();
    }

    public override void Disable()
    {
        base.Disable();

        receiveInput = false;
        HUDManager.Instance.ShowAll();

        // Both panels close and the bool resets, so the board always reopens with EnchantmentOpen
        // false.
        staffPanel.Disable();
        shopPanel.Disable();

        animator.SetBool("EnchantmentOpen", false);
    }

    public void EnableShop()
    {
        animator.SetBool("EnchantmentOpen", true);
        shopPanel.Enable();
    }

    public void EnableStaff()
    {
        animator.SetBool("EnchantmentOpen", false);
        staffPanel.Enable();
    }

    #region Input

    /// <summary>
    /// This is overrided to avoid many actions happening at once due to the fast clicks on the right and left side bumpers
    /// </summary>
    public override bool OnRightTriggerChange(float lastValue)
    {
        // Acts only when the base accepts the change and the previous trigger value was 0, so
        // holding the trigger cannot switch again. It moves from staff to shop only while the
        // staff panel is active.
        if (base.OnRightTriggerChange(lastValue) && lastValue == 0)
        {
            if (staffPanel.gameObject.activeInHierarchy)
            {
                staffPanel.Disable();
                shopPanel.Enable();
                animator.SetBool("EnchantmentOpen", true);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// This is overrided to avoid many actions happening at once due to the fast clicks on the right and left side bumpers
    /// </summary>
    public override bool OnLeftTriggerChange(float lastValue)
    {
        // Mirrors the right trigger: it moves from shop back to staff only on a fresh press while
        // the shop panel is active.
        if (base.OnLeftTriggerChange(lastValue) && lastValue == 0)
        {
            if (shopPanel.gameObject.activeInHierarchy)
            {
                staffPanel.Enable();
                shopPanel.Disable();
                animator.SetBool("EnchantmentOpen", false);
            }

            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public override bool OnBButtonPressed()
    {
        // On the staff side, base handling runs only when the staff panel's OnBPressed returns
        // true. On the shop side, B returns to staff when the shop panel reports true and is still
        // active. Any other case returns false.
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (!isShopOpen)
        {
            if (staffPanel.OnBPressed())
            {
                return base.OnBButtonPressed();
            }
        }
        else if (isShopOpen)
        {
            if (shopPanel.OnBPressed() && shopPanel.gameObject.activeInHierarchy)
            {
                staffPanel.Enable();
                shopPanel.Disable();

                animator.SetBool("EnchantmentOpen", false);
                return true;
            }
        }

        return false;
    }

    /// <inheritdoc />
    public override bool OnXButtonPressed()
    {
        // This tooltip pattern repeats in every handler below: whichever panel the bool marks as
        // open has its tooltip hidden before the base class acts.
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnXButtonPressed();
    }

    /// <inheritdoc />
    public override bool OnLeftBumperButtonPressed()
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnLeftBumperButtonPressed();
    }

    /// <inheritdoc />
    public override bool OnRightBumperButtonPressed()
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnRightBumperButtonPressed();
    }

    /// <inheritdoc />
    public override bool OnStartButtonPressed()
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnStartButtonPressed();
    }

    /// <inheritdoc />
    protected override void OnInventorySlotDeselected(InventorySlotGUI obj)
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        base.OnInventorySlotDeselected(obj);
    }

    /// <inheritdoc />
    public override bool OnRightStickPressed(Vector2 lastValue)
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnRightStickPressed(lastValue);
    }

    /// <inheritdoc />
    public override bool OnYButtonPressed()
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnYButtonPressed();
    }

    /// <inheritdoc />
    public override bool OnLeftStickMove(Vector2 direction)
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnLeftStickMove(direction);
    }

    /// <inheritdoc />
    public override bool OnDPadChange(Vector2 lastValue)
    {
        bool isShopOpen = animator.GetBool("EnchantmentOpen");

        if (isShopOpen)
            shopPanel.DisableTooltip();
        else
        if (!isShopOpen)
            staffPanel.DisableTooltip();

        return base.OnDPadChange(lastValue);
    }

    #endregion
}
