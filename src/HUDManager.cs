using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game HUD: gold, bag info, equipped potion, weapon sets, minimap, boss bar, pendant
/// shortcut and the wanderer warning, plus the items flying between GUI slots.
/// Panels hide it (HideAll, or HideAllHUDSExceptMoney for the shop panels) and ShowAll brings it
/// back. The bag info, the attack part and the minimap also have their own switches, which ShowAll
/// keeps: a part shows only when the HUD is shown and its own switch is on.
/// </summary>
public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    [Header("Parts")]
    public CanvasGroup moneyGroup;
    public CanvasGroup BagInfo;
    public CanvasGroup consumableGroup;
    public CanvasGroup attackGroup;
    public CanvasGroup bossGroup;
    public MinimapPanel minimap;
    public PendantShortcutHUD pendantShortcutHUD;
    public WandererFeedback wandererFeedback;

    [Header("Money")]
    public Text textGold;

    [Header("Bag")]
    public Image imageBackgroundBag;
    public Image imageButtonBag;
    [HideInInspector]
    public RectTransform transformBagInfo;
    /// <summary>
    /// While set, the bag cannot be opened (the hero shows the forbidden bag info instead).
    /// </summary>
    public bool isBagBlocked;

    [Header("Consumable")]
    public Image imageConsumable;
    public Text textConsumableQuantity;
    public Sprite spriteEmptyConsumable;

    [Header("Attack")]
    public Image imageWeaponSet;

    [Header("Boss")]
    public Image imageBossHealth;
    public Text textBossName;

    [Header("Item animations")]
    public RectTransform itemAnimationsParent;

    /// <summary>
    /// The whole HUD is hidden (HideAll).
    /// </summary>
    public bool isHidden;

    private const float FADE_TIME = 0.2f;

    private bool _hiddenExceptMoney;
    private bool _attackHidden;
    private bool _bagHidden;
    private bool _minimapEnabled = true;
    private bool _bossActive;
    private float _maxBossHealth = 1f;
    private float _shownGold;
    private Tween _goldTween;
    private readonly List<Tween> _itemAnimations = new List<Tween>();

    private void Awake()
    {
        Instance = this;
        transformBagInfo = BagInfo.GetRectTransform();
    }

    private void Start()
    {
        Init();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Back to the starting state: everything shown, no boss, no flying items, the potion icon
    /// taken from the hero's equipment.
    /// </summary>
    public void Init()
    {
        isHidden = false;
        _hiddenExceptMoney = false;
        _attackHidden = false;
        _bagHidden = false;
        _minimapEnabled = true;
        DisableBossHealthBarAndName();
        KillAllItemAnimations();
        SetPotionConsumableIcon();
        Refresh(true);
    }

    #region Show and hide

    public void ShowAll()
    {
        isHidden = false;
        _hiddenExceptMoney = false;
        Refresh(false);
    }

    public void HideAll()
    {
        isHidden = true;
        Refresh(false);
    }

    public void HideAllHUDSExceptMoney()
    {
        isHidden = false;
        _hiddenExceptMoney = true;
        Refresh(false);
    }

    public bool IsHUDHidden()
    {
        return isHidden;
    }

    public bool IsHUDHiddenExceptMoney()
    {
        return _hiddenExceptMoney;
    }

    public void HideAttack(bool hide = true)
    {
        _attackHidden = hide;
        Refresh(false);
    }

    public bool IsAttackHUDHidden()
    {
        return _attackHidden;
    }

    public void ShowBagInfo()
    {
        _bagHidden = false;
        Refresh(false);
    }

    public void HideBagInfo()
    {
        _bagHidden = true;
        Refresh(false);
    }

    /// <summary>
    /// Shown while a panel is closed; only inside a dungeon.
    /// </summary>
    public void EnableMinimap()
    {
        _minimapEnabled = true;
        Refresh(false);
    }

    public void DisableMinimap()
    {
        _minimapEnabled = false;
        Refresh(false);
    }

    /// <summary>
    /// Fades each part to what the switches say. The fades run on unscaled time, as panels pause
    /// the game.
    /// </summary>
    private void Refresh(bool instant)
    {
        bool shown = !isHidden;
        bool shownBesidesMoney = shown && !_hiddenExceptMoney;

        Fade(moneyGroup, shown, instant);
        Fade(BagInfo, shownBesidesMoney && !_bagHidden, instant);
        Fade(consumableGroup, shownBesidesMoney, instant);
        Fade(attackGroup, shownBesidesMoney && !_attackHidden, instant);
        Fade(bossGroup, shownBesidesMoney && _bossActive, instant);

        if (minimap)
        {
            bool showMinimap = shownBesidesMoney && _minimapEnabled && DungeonManager.Instance != null;
            if (showMinimap && !minimap.IsActive())
            {
                minimap.Enable();
            }
            else if (!showMinimap && minimap.IsActive())
            {
                minimap.Disable();
            }
        }
    }

    private static void Fade(CanvasGroup group, bool visible, bool instant)
    {
        if (!group)
        {
            return;
        }

        float alpha = visible ? 1f : 0f;
        group.DOKill();
        group.interactable = visible;
        if (instant)
        {
            group.alpha = alpha;
        }
        else
        {
            group.DOFade(alpha, FADE_TIME).SetUpdate(true);
        }
    }

    #endregion

    #region Money

    /// <summary>
    /// Counts the gold label up or down to gold; a change (amount other than zero) also punches it.
    /// </summary>
    public void UpdateGoldQuantity(float amount, float gold, bool instant = false)
    {
        _goldTween.Kill();
        if (instant)
        {
            _shownGold = gold;
            textGold.text = ((int)gold).ToString();
            return;
        }

        _goldTween = DOTween.To(() => _shownGold, x =>
        {
            _shownGold = x;
            textGold.text = Mathf.RoundToInt(x).ToString();
        }, gold, 0.5f).SetUpdate(true);

        if (amount != 0)
        {
            textGold.transform.DOKill(true);
            textGold.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f).SetUpdate(true);
        }
    }

    #endregion

    #region Bag

    /// <summary>
    /// The bag cannot be opened now: its button flashes red and the bag shakes.
    /// </summary>
    public void ShowForbiddenBagInfo()
    {
        MasterAudio.PlaySound("gui_selector_error");
        imageButtonBag.DOKill(true);
        imageButtonBag.color = Color.red;
        imageButtonBag.DOColor(Color.white, 0.4f).SetUpdate(true);
        transformBagInfo.DOKill(true);
        transformBagInfo.DOPunchPosition(Vector3.right * 4f, 0.4f).SetUpdate(true);
    }

    public void PlayBagRumble()
    {
        transformBagInfo.DOKill(true);
        transformBagInfo.DOPunchScale(Vector3.one * 0.2f, 0.5f).SetUpdate(true);
    }

    #endregion

    #region Consumable

    /// <summary>
    /// Shows the potion equipped on the hero with its quantity, or the empty icon when none is.
    /// </summary>
    public void SetPotionConsumableIcon()
    {
        ItemStack potion = HeroMerchant.Instance
            ? HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Potion)
            : null;
        if (potion == null)
        {
            SetEmptyConsumableIcon();
            return;
        }

        imageConsumable.sprite = ItemDatabase.GetSprite(potion.master);
        SetPotionQuantity(potion.Quantity);
    }

    public void SetPotionQuantity(int quantity)
    {
        textConsumableQuantity.text = quantity.ToString();
    }

    public void SetEmptyConsumableIcon()
    {
        imageConsumable.sprite = spriteEmptyConsumable;
        textConsumableQuantity.text = string.Empty;
    }

    #endregion

    #region Attack

    /// <summary>
    /// The weapon set cannot be swapped now: its icon shakes.
    /// </summary>
    public void PlayCannotSwapWeaponSet()
    {
        MasterAudio.PlaySound("gui_selector_error");
        imageWeaponSet.rectTransform.DOKill(true);
        imageWeaponSet.rectTransform.DOPunchPosition(Vector3.right * 4f, 0.4f).SetUpdate(true);
    }

    #endregion

    #region Boss

    public void OnBossBattleStart(BossBehaviour boss)
    {
        _bossActive = true;
        textBossName.text = boss.name.Replace("(Clone)", string.Empty);
        imageBossHealth.fillAmount = 1f;
        Refresh(false);
    }

    /// <summary>
    /// Setting the boss's full health starts the fight on the HUD: the bar shows.
    /// </summary>
    public void SetMaxBossHealth(float maxHealth)
    {
        _maxBossHealth = Mathf.Max(maxHealth, 1f);
        if (!_bossActive)
        {
            _bossActive = true;
            Refresh(false);
        }
    }

    public void SetBossHealth(float health)
    {
        imageBossHealth.DOKill();
        imageBossHealth.DOFillAmount(Mathf.Clamp01(health / _maxBossHealth), 0.2f);
    }

    public void DisableBossHealthBarAndName()
    {
        _bossActive = false;
        textBossName.text = string.Empty;
        Refresh(false);
    }

    #endregion

    #region Item animations

    /// <summary>
    /// Flies the item's sprite over the GUI from one position to another; with fadeOnArrival it
    /// fades out where it lands, else it vanishes there. The caller may chain its own OnComplete.
    /// </summary>
    public Tween PlayItemAnimation(Sprite sprite, Vector3 from, Vector3 to, float duration = 0.4f, bool fadeOnArrival = true)
    {
        GameObject go = itemAnimationsParent.gameObject.AddChild("ItemAnimation", true, typeof(RectTransform), typeof(Image));
        Image image = go.GetComponent<Image>();
        image.sprite = sprite;
        image.SetNativeSize();
        go.transform.position = from;

        Tween tween = null;
        tween = go.transform.DOMove(to, duration).SetEase(Ease.OutQuad).SetUpdate(true).OnKill(() =>
        {
            _itemAnimations.Remove(tween);
            if (!go)
            {
                return;
            }
            if (fadeOnArrival)
            {
                image.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(() => Destroy(go));
            }
            else
            {
                Destroy(go);
            }
        });
        _itemAnimations.Add(tween);
        return tween;
    }

    /// <summary>
    /// Ends every flying item at once, running its completion; returns how many there were.
    /// </summary>
    public int KillAllItemAnimations()
    {
        List<Tween> running = new List<Tween>(_itemAnimations);
        _itemAnimations.Clear();
        int count = 0;
        foreach (Tween tween in running)
        {
            if (tween.IsActive())
            {
                tween.Kill(true);
                count++;
            }
        }
        return count;
    }

    #endregion
}
