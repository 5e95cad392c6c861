/*
 * Manages a spot where the player places a decoration and keeps the shop-wide stats in step with
 * the decoration it holds. An ActionTrigger drives a selector sprite: selecting shows it and
 * starts a punch animation plus a repeating "notice me" pulse, and deselecting hides it and stops
 * the pulse. Interacting opens the decorative panel for this slot. SetDecorativeItem swaps the
 * held decoration, its spawned prefab and its stat bonuses.
 */
using EvsaLin.Languages.I2;
using DG.Tweening;
using UnityEngine;

public class DecorativeSlot : MonoBehaviour, IActionable
{

    public ActionTrigger trigger;
    public DecorativeItemMaster decorativeMaster;
    public DecorativeItemMaster.DecorationPlace place;
    public SpriteDepthOrderRender depthOrderer;
    public SpriteRenderer spriteRenderer;
    public SpriteDepthOrderRender spriteDepthOrder;

    /// <summary>
    /// Prefab instance of the current decoration; destroyed when the decoration is replaced.
    /// </summary>
    private GameObject _decorativeInstance;
    /// <summary>
    /// Selector size captured in Awake; both animations reset the sprite back to it.
    /// </summary>
    private Vector2 _initialSelectorSize;
    Tween _tweenSelected;
    Tween _tweenNoticeMe;

    void Awake()
    {
        _initialSelectorSize = spriteRenderer.size;
        trigger.OnTriggerSelected += Trigger_OnTriggerSelected;
        trigger.OnTriggerDeselected += Trigger_OnTriggerDeselected;
        // A zero-duration fade hides the selector at once.
        spriteRenderer.DOFade(0, 0);
    }

    void Trigger_OnTriggerSelected()
    {
        spriteRenderer.DOFade(1, 0);
        // Restores the base size in case a tween was cut short.
        spriteRenderer.size = _initialSelectorSize;
        PlaySelectedAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
        PlayNoticeMeAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
    }

    void Trigger_OnTriggerDeselected()
    {
        spriteRenderer.DOFade(0, 0);
        _tweenNoticeMe.Kill();
    }

    public void OnWillInteract()
    {
        GUIManager.Instance.GoToDecorativePanel(this);
    }

    /// <summary>
    /// Removes the old bonuses before adding the new ones, so each stat holds exactly the sum of
    /// what is placed; passing null clears the slot. Stats must change only through this method so
    /// each subtraction matches an earlier addition.
    /// </summary>
    public void SetDecorativeItem(DecorativeItemMaster dm)
    {
        if (_decorativeInstance)
        {
            Destroy(_decorativeInstance);
        }

        if (decorativeMaster != null)
        {
            /** substract stats from previous decorative item placed tag */
            ShopManager.Instance.shopStats["fasterWalkers"] -= decorativeMaster.shopStats.fasterWalkers;
            ShopManager.Instance.shopStats["generousCustomers"] -= decorativeMaster.shopStats.generousCustomers;
            ShopManager.Instance.shopStats["repelThieves"] -= decorativeMaster.shopStats.repelThieves;
            ShopManager.Instance.shopStats["luxury"] -= decorativeMaster.shopStats.luxury;
            ShopManager.Instance.shopStats["longerDays"] -= decorativeMaster.shopStats.longerDays;
            ShopManager.Instance.shopStats["patientCustomers"] -= decorativeMaster.shopStats.patientCustomers;
            ShopManager.Instance.shopStats["overcapacity"] -= decorativeMaster.shopStats.overcapacity;
            ShopManager.Instance.shopStats["delay"] -= decorativeMaster.shopStats.delay;

            // With no decoration, the selector is layered directly over the slot's base renderer.
            spriteDepthOrder.SetOver(depthOrderer);
        }

        decorativeMaster = dm;
        if (decorativeMaster != null)
        {
            /** add stats from new decorative item to add new stats bonus */
            ShopManager.Instance.shopStats["fasterWalkers"] += dm.shopStats.fasterWalkers;
            ShopManager.Instance.shopStats["generousCustomers"] += dm.shopStats.generousCustomers;
            ShopManager.Instance.shopStats["repelThieves"] += dm.shopStats.repelThieves;
            ShopManager.Instance.shopStats["luxury"] += dm.shopStats.luxury;
            ShopManager.Instance.shopStats["longerDays"] += dm.shopStats.longerDays;
            ShopManager.Instance.shopStats["patientCustomers"] += dm.shopStats.patientCustomers;
            ShopManager.Instance.shopStats["overcapacity"] += dm.shopStats.overcapacity;
            ShopManager.Instance.shopStats["delay"] += dm.shopStats.delay;

            string prefabName = decorativeMaster.decorativePrefabName;
            // An empty prefab name or an unknown prefab leaves the stats applied but nothing
            // drawn.
            if (!string.IsNullOrEmpty(prefabName))
            {
                GameObject prefab = ItemDatabase.GetPrefab(prefabName);
                if (prefab)
                {
                    _decorativeInstance = gameObject.AddChild(prefab, true);
                    SpriteDepthOrderRender renderOrder = _decorativeInstance.GetComponentInChildren<SpriteDepthOrderRender>();
                    // Layering goes base, then decoration, then the selector on top.
                    renderOrder.SetOver(depthOrderer);
                    spriteDepthOrder.SetOver(renderOrder);
                }
            }
        }
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_PLACE");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
    {
        // Placing is only allowed while the shop is closed.
        return !ShopManager.Instance.IsShopClosed;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    public void PlaySelectedAnimation(float punchValue)
    {
        Vector2 initialSize = spriteRenderer.size;
        // The ratio reduces to width over height because the 34s cancel; e.g. a size of 68x34 with
        // punch 1.2 gives a ratio of 2 and a start size of 163.2x81.6.
        float ratio = (initialSize.x / 34) / (initialSize.y / 34);
        // From() makes the tween start at the enlarged size and shrink back to the current size.
        _tweenSelected = spriteRenderer.DOSize(initialSize * punchValue * ratio, 0.1f).From().OnComplete(() =>
        {
            spriteRenderer.size = initialSize;
        });
    }

    public void PlayNoticeMeAnimation(float punchValue)
    {
        // Killing the previous pulse keeps only one running.
        if (_tweenNoticeMe != null)
        {
            _tweenNoticeMe.Kill();
        }
        float ratio = (_initialSelectorSize.x / 34) / (_initialSelectorSize.y / 34);
        // After a 2 s delay the sprite grows and shrinks back once (two yoyo loops), then the
        // method restarts itself, so the pulse repeats until it is killed on deselection.
        _tweenNoticeMe = spriteRenderer.DOSize(_initialSelectorSize * punchValue * ratio, 0.1f).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
        {
            spriteRenderer.size = _initialSelectorSize;
            PlayNoticeMeAnimation(Constants.GetFloat("inventorySlotSelectPunchValue"));
        }).SetDelay(2f);
    }

}
