/*
 * Represents one item stack as a world object. Init reads an item master, sets the world sprite
 * and attaches the behaviour components that match the master's subtypes, while Quantity keeps the
 * count label in step. Stacks are built through Create, split through CreateFrom or Clone, and
 * combined through CanStackWith and MergeWith. Drop tweens the object to a landing spot, and when
 * the arc lands, CheckIfInSunkenObstacle either enables pickup or starts the falling effect that
 * destroys the object. The Show and Hide variants toggle the sprites, shadow, label and a looping
 * hover tween, and the Send methods broadcast inventory events through SendMessage.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ItemStack : MonoBehaviour {
   

    /// <summary>
    /// Shared by every stack and loaded once, on the first Create call.
    /// </summary>
    private static GameObject _itemStackPrefab;

    [Header("Item")]
    public ItemMaster master;
    private int _quantity;
    /// <summary>
    /// Hits left before ApplyDamage destroys the object; ApplyFallDamageEffect sets it straight to
    /// zero.
    /// </summary>
    private int _lives = 3;

    [Header("Shop")]
    public int unitSellingPrice;

    [Header("References")]
    public GameObject itemArt;
    public Text itemQuantityLabel;
    public SpriteRenderer itemImage;
    public SpriteRenderer itemShadow;
    public SpriteDepthOrderRender depthOrderer;
    public PickOnWalk pickOnWalk;

    [Header("Effect")]
    public Effect effect;

    /// <summary>
    /// Found by the "ItemCanvas" tag on first need and cached; it is the parent used whenever no
    /// explicit parent is given.
    /// </summary>
    private Transform _itemCanvas;
    private Tween _tweenHover;
    /// <summary>
    /// Set by each Drop and read later by ApplyFallDamageEffect to choose the spin direction.
    /// </summary>
    private bool _isFallingRight;

    private Equipment _equipment;
    private Ability _ability;
    private Weapon _weapon;
    private Consumable _consumable;
    private AutoConsumable _autoConsumable;
    private DecorativeItem _decorative;
    private Bow _bow;

    public int Quantity {
        get => _quantity;
        set {
            _quantity = value;
            // A count of 0 or 1 shows no text; larger counts use the current culture's group
            // separators, so 1234 becomes "1,234" under an English culture.
            itemQuantityLabel.text = (_quantity <= 1) ? string.Empty : _quantity.ToString("N0");
        }
    }

    public DecorativeItem Decorative => _decorative;
    public Equipment Equipment => _equipment;
    public Ability Ability => _ability;
    public Weapon Weapon => _weapon;
    public Consumable Consumable => _consumable;
    public AutoConsumable AutoConsumable => _autoConsumable;
    public Bow Bow => _bow;

    /// <summary>
    /// Only equipment gets the enchantment suffix; every other item returns the master's name
    /// unchanged.
    /// </summary>
    public string DisplayName {
        get {
            var s = master.displayName;

            if (_equipment) {
                s = GetEnchantedName(s, _equipment);
            }

            return s;
        }
    }

    /// <summary>
    /// Adds a space and one "+" per enchantment level. If "&lt;/size&gt;" appears after position 0,
    /// the suffix goes inside the size tag; otherwise it goes at the end. For example, level 2
    /// turns "&lt;size=10&gt;Sword&lt;/size&gt;" into "&lt;size=10&gt;Sword ++&lt;/size&gt;".
    /// </summary>
    public static string GetEnchantedName(string name, Equipment equipment) {
        if (equipment != null && equipment.enchantmentLevel > 0) {
            var s = " ";
            for (int i = 0; i < equipment.enchantmentLevel; i++) s += "+";
            var index = name.IndexOf("</size>");
            if (index > 0) {
                name = name.Insert(index, s);
            } else {
                name += s;
            }
        }
        return name;
    }

    /// <summary>
    /// For example, MaxStack 10 with Quantity 7 leaves 3.
    /// </summary>
    public int FreeStack => MaxStack - Quantity;
    

    /// <summary>
    /// A positive fixedStack on the effect's InventorySlotAction overrides the master's maxStack;
    /// zero or no such action falls back to the master.
    /// </summary>
    public int MaxStack {
        get {
            if (effect) {
                var action = effect.GetAction() as InventorySlotAction;
                if (action && action.fixedStack > 0) {
                    return action.fixedStack;
                }
            }
            return master.maxStack;
        }
    }

    /// <summary>
    /// Returns null when the prefab can't be found or master is null, so callers must check the
    /// result.
    /// </summary>
    public static ItemStack Create(ItemMaster master, int quantity = 1) {
        if (!_itemStackPrefab) {
            _itemStackPrefab = PrefabRegister.Instance.GetPrefabByName("ItemStack");
        }
        if (_itemStackPrefab && master != null) {
            var gO = Instantiate(_itemStackPrefab);
            var stack = gO.GetComponent<ItemStack>();
            stack.Init(master, quantity);
            return stack;
        }
        return null;
    }

    /// <summary>
    /// Takes quantity out of stack and returns it as a new stack with a copy of the effect.
    /// Over-requests are logged and clamped: taking 8 from 5 leaves the source at 0 and returns 5.
    /// The emptied source is not destroyed here.
    /// </summary>
    public static ItemStack CreateFrom(ItemStack stack, int quantity) {
        if (quantity > stack.Quantity) {
            Debug.Log("ItemStack.CreateFrom Removed more quantity than the stack has");
        }
        quantity = Mathf.Min(quantity, stack.Quantity);
        stack.Quantity -= quantity;
        return stack.Clone(null, quantity, withEffect: true);
    }

    /// <summary>
    /// The effect is instantiated as a child. If its action is an InventorySlotAction, the action
    /// is given this stack so it can refer back to it.
    /// </summary>
    public void GenerateEffect(GameObject effectPrefab) {
        if (effectPrefab == null) { return; }
        effect = gameObject.AddChild(effectPrefab, true).GetComponent<Effect>();
        effect.Init();

        if (effect.GetAction() is InventorySlotAction)
            (effect.GetAction() as InventorySlotAction).SetItem(this);
    }

    /// <summary>
    /// Each master subtype check runs on its own, so a master that is several subtypes at once gets
    /// every matching component.
    /// </summary>
    public void Init(ItemMaster itemMaster, int howMany = 1) {
        master = itemMaster;
        Quantity = howMany;
        name = "ItemStack(" + itemMaster.name + ")";

        // Pixelation is switched off here because ApplyFallDamageEffect switches it on for the
        // sunk animation.
        itemImage.sprite = ItemDatabase.GetSpriteByItemName(master.worldSpriteName);
        itemImage.material.SetInt("_ActivatePixelation", 0);

        // Equipment
        var equipmentMaster = master as EquipmentItemMaster;
        if (equipmentMaster != null) {
            _equipment = gameObject.GetOrAddComponent<Equipment>();
            _equipment.Init(equipmentMaster);
        }

        // Ability
        var abilityMaster = master as AbilityItemMaster;
        if (abilityMaster != null) {
            _ability = gameObject.GetOrAddComponent<Ability>();
            _ability.Init(abilityMaster);
        }

        // Weapon
        var weaponMaster = master as WeaponEquipmentMaster;
        // A bow, gloves, big sword, spear or short sword master is also a weapon master, so it
        // gets Weapon plus its specialised component.
        if (weaponMaster != null) {
            _weapon = gameObject.AddComponent<Weapon>();
            _weapon.Init(weaponMaster);
            var bowMaster = weaponMaster as BowWeaponMaster;
            if (bowMaster != null) {
                _bow = gameObject.GetOrAddComponent<Bow>();
                _bow.Init(bowMaster);
            }

            var gloves = weaponMaster as GlovesWeaponMaster;
            var bigSword = weaponMaster as BigSwordWeaponMaster;
            var spear = weaponMaster as SpearWeaponMaster;
            if (gloves != null) { gameObject.AddComponent<SecondaryAttackWeapon>().Init(gloves); }
            if (bigSword != null) { gameObject.AddComponent<SecondaryAttackWeapon>().Init(bigSword); }
            if (spear != null) { gameObject.AddComponent<SecondaryAttackWeapon>().Init(spear); }

            var shortSword = weaponMaster as ShortSwordWeaponMaster;
            if (shortSword != null) { gameObject.AddComponent<ShortSword>().Init(shortSword); }
        }

        // Decorative
        var decorativeMaster = master as DecorativeItemMaster;
        if (decorativeMaster != null) {
            _decorative = gameObject.GetOrAddComponent<DecorativeItem>();
            _decorative.Init(decorativeMaster);
        }

        // AutoConsumable
        var autoConsumableMaster = master as AutoConsumableItemMaster;
        // Unlike the other components, AutoConsumable gets no Init call here.
        if (autoConsumableMaster != null) {
            _autoConsumable = gameObject.GetOrAddComponent<AutoConsumable>();
        }

        // Consumable - AFTER AutoConsumable have been added so the consumable doesn't stash automatically
        var consumableMaster = master as ConsumableItemMaster;
        if (consumableMaster != null) {
            _consumable = gameObject.GetOrAddComponent<Consumable>();
            _consumable.Init(consumableMaster);
        }
    }

    /// <summary>
    /// Hide also turns off pickup, but HideArt does not, because of the onlyArt flag.
    /// </summary>
    public void Hide() {
        InternalShow(false);
    }

    public void Show() {
        InternalShow(true);
    }

    public void ShowArt() {
        InternalShow(true, true);
    }

    public void HideArt() {
        InternalShow(false, true);
    }

    /// <summary>
    /// Stacks match only when they share the same master reference and either both lack an effect
    /// or both have effects that IsEqualTo reports as equal.
    /// </summary>
    public bool CanStackWith(ItemStack other) {
        if (other == null)
            return false;
        if (other.master != master)
            return false;
        if ((!other.effect && effect) || (other.effect && !effect))
            return false;
        if (other.effect && effect && !other.effect.IsEqualTo(effect))
            return false;
        return true;
    }
    /// <summary>
    /// Free space comes from master.maxStack, not MaxStack, so an effect's fixedStack is not
    /// applied here. For example, maxStack 10, this 7, other 5: 3 move, leaving this at 10 and
    /// other at 2.
    /// </summary>
    public void MergeWith(ItemStack other) {
        if (CanStackWith(other)) {
            var freeSpace = master.maxStack - Quantity;
            var maxTransferable = Mathf.Min(other.Quantity, freeSpace);
            other.Quantity -= maxTransferable;
            Quantity += maxTransferable;
        }
    }
    public void ApplyDamage(int damage = 1) {
        _lives -= damage;
        // Destruction waits for the punch tween to finish. Hits that land during it still lower
        // _lives, so three single hits destroy the object after the last punch.
        itemImage.transform.DOPunchRotation(Vector3.forward * 6f, 0.7f, 10, 0.5f).OnComplete(() => {
            if (_lives <= 0) { Destroy(gameObject); }
        }).SetUpdate(false);
    }

    public bool IsFalling { get; private set; }

    /// <summary>
    /// Destroys the item after a sink animation lasting 1.5 s, scaled by the game's time scale.
    /// Pickup stays open for a short window first. The scale tween starts at once, while fade and
    /// spin start after 0.2 s.
    /// </summary>
    public void ApplyFallDamageEffect() {
        pickOnWalk.CanPick = true;
        _lives = 0;
        var t = 1.5f;
        IsFalling = true;
        itemImage.material.SetInt("_ActivatePixelation", 1);
        // The window closes after 0.2 s plus 1.5 times the configured fraction, for example 0.95 s
        // when the fraction is 0.5.
        DOVirtual.DelayedCall(t * Constants.GetFloat("grabItemsOnFallPercent"), () => pickOnWalk.CanPick = false).SetDelay(0.2f);
        itemImage.DOFade(0f, t).SetDelay(0.2f).SetEase(Ease.Linear).SetUpdate(false);
        itemImage.transform.DOScale(0, t).SetEase(Ease.InCirc).SetUpdate(false);
        // FastBeyond360 lets the ±500 degrees spin beyond one full turn. The sign follows the
        // direction of the last Drop.
        itemImage.transform.DORotate(new Vector3(0, 0, _isFallingRight ? -500 : 500), t, RotateMode.FastBeyond360)
                           .SetDelay(0.2f).SetEase(Ease.InCubic).OnComplete(() => {
                               itemImage.material.SetInt("_ActivatePixelation", 0);
                               Destroy(gameObject);
                           }).OnKill(() => itemImage.material.SetInt("_ActivatePixelation", 0)).SetUpdate(false);
    }

    /// <summary>
    /// Throws the item a whole-degree random direction. A LevelBoundary hit within radius stops it
    /// at the hit point; otherwise it lands radius units away. Pickup stays off until the landing
    /// check.
    /// </summary>
    public void Drop(Vector2 position, float radius = 30f, Transform parent = null) {
        if (parent != null) {
            transform.SetParent(parent);
        } else {
            if (!_itemCanvas) { _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform; }
            transform.SetParent(_itemCanvas);
        }

        transform.position = position;

        InternalShow(true);

        pickOnWalk.CanPick = false;

        var _degrees = Random.Range(0, 360);
        var _vec = Vector2.right.Rotate(_degrees);

        // Fall to wall
        var _raycast = Physics2D.Raycast(position, _vec, radius, LayerMask.GetMask("LevelBoundary"));

        Vector2 _endPos;
        if (_raycast.collider) { _endPos = _raycast.point; } else { _endPos = _vec * radius + position; }

        // The shadow's world Y is tweened straight to the landing height, so it stays on the
        // ground line while the item arcs. Afterwards it is snapped back to its local offset.
        var shadowY = itemShadow.transform.localPosition.y;
        _isFallingRight = _endPos.x > transform.position.x;

        itemShadow.transform.DOMoveY(_endPos.y + shadowY, 1f, true).SetEase(Ease.InOutQuad)
                  .OnComplete(() => itemShadow.transform.localPosition = new Vector3(0, shadowY)).SetUpdate(true);


        var _delayBase = 0.7f;
        var _increment = 0.3f;
        // These tweens ignore the time scale and snap to whole units. X moves linearly for 1 s. Y
        // rises to 32 above the midpoint over 0.35 s and falls to the landing point by 0.7 s, then
        // bounces up 2 units and back until 1 s. For example, y 0 to 20 peaks at 42.
        transform.DOMoveX(_endPos.x, 1f, true).SetEase(Ease.Linear).SetUpdate(true);
        transform.DOMoveY(_endPos.y + 2, _increment * 0.5f, true).SetEase(Ease.OutQuad).SetDelay(_delayBase).SetUpdate(true);
        transform.DOMoveY(_endPos.y, _increment * 0.5f, true).SetEase(Ease.InQuad).SetDelay(_delayBase + _increment * 0.5f).SetUpdate(true);
        transform.DOMoveY((_endPos.y + (float)position.y) * 0.5f + 32, _delayBase * 0.5f, true).SetEase(Ease.OutQuad).SetUpdate(true);
        // OnEndDrop fires here, at 0.7 s, before the small bounce, so the sunken check uses the
        // landing point.
        transform.DOMoveY(_endPos.y, _delayBase * 0.5f, true).OnComplete(OnEndDrop).SetEase(Ease.InQuad).SetDelay(_delayBase * 0.5f).SetUpdate(true);
    }

    /// <summary>
    /// Throws the item roughly along dir, inside a cone of width maxAngle, with pickup off until
    /// landing. When parent is null, the item is reparented to the item canvas.
    /// </summary>
    public void Drop(Vector2 position, Vector2 dir, float maxAngle, Transform parent = null, float minRadius = 30f, float maxRadius = 50f) {
        if (parent != null) {
            transform.SetParent(parent);
        } else {
            if (!_itemCanvas) { _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform; }
            transform.SetParent(_itemCanvas);
        }

        transform.position = position;

        InternalShow(true, parent: parent != null);

        pickOnWalk.CanPick = false;

        // set angle of fall
        var _FallVec = (position - (position + dir)).normalized;
        var _RestraintLeft = _FallVec.Rotate(-maxAngle * 0.5f);
        var _RestraintRight = _FallVec.Rotate(maxAngle * 0.5f);
        Vector2 _RandomVec = -Vector3.RotateTowards(_RestraintLeft, _RestraintRight, maxAngle, Random.value);
        // Each component is scaled by minRadius and pushed out by maxRadius in its own sign.
        // Mathf.Sign(0) is 1, so a zero component still moves +maxRadius. For example, (0.6, -0.8)
        // with 30/50 gives (68, -74), and the 0.75 factor then lands it at (51, -55.5) from
        // position.
        _RandomVec.x = _RandomVec.x * minRadius + maxRadius * Mathf.Sign(_RandomVec.x);
        _RandomVec.y = _RandomVec.y * minRadius + maxRadius * Mathf.Sign(_RandomVec.y);

        // Fall shadow
        var _endPos = _RandomVec * 0.75f + position;

        var shadowY = itemShadow.transform.localPosition.y;
        _isFallingRight = _endPos.x > transform.position.x;

        itemShadow.transform.DOMoveY(_endPos.y + shadowY, 1f, true).SetEase(Ease.InOutQuad)
                  .OnComplete(() => itemShadow.transform.localPosition = new Vector3(0, shadowY)).SetUpdate(true);

        var _delayBase = 0.7f;
        var _increment = 0.3f;
        transform.DOMoveX(_endPos.x, 1f, true).SetEase(Ease.Linear).SetUpdate(true);
        transform.DOMoveY(_endPos.y + 2, _increment * 0.5f, true).SetEase(Ease.OutQuad).SetDelay(_delayBase).SetUpdate(true);
        transform.DOMoveY(_endPos.y, _increment * 0.5f, true).SetEase(Ease.InQuad).SetDelay(_delayBase + _increment * 0.5f).SetUpdate(true);
        transform.DOMoveY((_endPos.y + (float)position.y) * 0.5f + 32, _delayBase * 0.5f, true).SetEase(Ease.OutQuad).SetUpdate(true);
        transform.DOMoveY(_endPos.y, _delayBase * 0.5f, true).OnComplete(OnEndDrop).SetEase(Ease.InQuad)
                 .SetDelay(_delayBase * 0.5f).SetUpdate(true);
    }

    public void EnableCollision() {
    }

    public void DisableCollision() {
        pickOnWalk.CanPick = false;
    }
    #region Events
    public void OnAddedToContainer() {
        pickOnWalk.CanPick = false;
        InternalShow(false);
    }
    public void OnAddedToHeroInventory() {
        pickOnWalk.CanPick = false;
        InternalShow(false);
    }
    public void OnRemovedFromContainer() {
    }
    public void OnRemovedFromHeroInventory() {
    }
    #endregion

    #region Send Events
    /// <summary>
    /// SendMessage reaches every component on this object, including this class's own handlers
    /// below. DontRequireReceiver keeps it silent when nobody handles the message.
    /// </summary>
    public void SendAddedToContainerEvent() { gameObject.SendMessage("OnAddedToContainer", SendMessageOptions.DontRequireReceiver); }
    public void SendRemovedFromContainerEvent() { gameObject.SendMessage("OnRemovedFromContainer", SendMessageOptions.DontRequireReceiver); }
    public void SendAddedToHeroInventoryEvent() { gameObject.SendMessage("OnAddedToHeroInventory", SendMessageOptions.DontRequireReceiver); }
    public void SendRemovedFromHeroInventoryEvent() { gameObject.SendMessage("OnRemovedFromHeroInventory", SendMessageOptions.DontRequireReceiver); }

    public void SendEquippedEvent() { gameObject.SendMessage("OnEquipped", SendMessageOptions.DontRequireReceiver); }
    public void SendUnequippedEvent() { gameObject.SendMessage("OnUnequipped", SendMessageOptions.DontRequireReceiver); }
    public void SendDroppedEvent() { gameObject.SendMessage("OnDropped", SendMessageOptions.DontRequireReceiver); }
    #endregion

    /// <summary>
    /// When parent is false, the object is moved under the item canvas. Sprite choice is redone on
    /// every call, so an effect with an UknownAction always shows the unknown-item sprite. The
    /// shadow stays hidden for art-only shows.
    /// </summary>
    private void InternalShow(bool show, bool onlyArt = false, bool parent = true) {
        if (show) {
            if (!_itemCanvas) { _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform; }
            if (!parent) transform.SetParent(_itemCanvas);
            StartHover();
        } else {
            StopHover();
            if (!onlyArt) DisableCollision();
        }
        // The label only shows when the stack is visible and holds more than one item, which
        // matches the empty text Quantity sets for 1.
        itemQuantityLabel.enabled = show && _quantity > 1;

        if (effect && effect.GetAction() is UknownAction) {
            itemImage.sprite = ItemDatabase.LoadFromBundle<Sprite>("UknownItem");
        } else {
            itemImage.sprite = ItemDatabase.GetSprite(master);
        }

        itemImage.enabled = show;
        itemShadow.enabled = show && !onlyArt;
    }

    /// <summary>
    /// The copy is built fresh from master through Create, so it can be null like Create's result.
    /// The effect is copied only when withEffect is set.
    /// </summary>
    public ItemStack Clone(Transform parent = null, int howMany = 1, bool withEffect = false) {
        var stack = Create(master, howMany);
        stack.transform.parent = parent;

        if (withEffect && effect) {
            stack.effect = effect.Clone(stack);       
        }
        return stack;
    }

    /// <summary>
    /// A null parent means the item canvas.
    /// </summary>
    public void SetParent(Transform p, bool reset = false) {
        if (p == null) {
            if (!_itemCanvas) { _itemCanvas = GameObject.FindGameObjectWithTag("ItemCanvas").transform; }
            transform.SetParent(_itemCanvas);
        } else {
            transform.SetParent(p);
        }
        if (reset) transform.Reset();
    }
    #region Tweening
    /// <summary>
    /// The looping +2 local Y yoyo is created once and resumed afterwards. StopHover rewinds it to
    /// its start and pauses it, so the sprite returns to its rest height.
    /// </summary>
    private void StartHover() {
        if (_tweenHover == null) {
            _tweenHover = itemImage.transform.DOLocalMoveY(2f, 1f).SetRelative().SetLoops(-1, LoopType.Yoyo);
        } else {
            _tweenHover.Play();
        }
    }
    private void StopHover() {
        if (_tweenHover != null) {
            _tweenHover.Rewind();
        }
    }
    #endregion

    private void OnEndDrop() {
        CheckIfInSunkenObstacle();
    }

    /// <summary>
    /// The four corners, 5 units out, are tested with zero-length raycasts that act as point
    /// checks. Three or four corners over a SunkenObstacle start the fall effect and return true.
    /// Otherwise pickup is enabled.
    /// </summary>
    public bool CheckIfInSunkenObstacle() {
        var mask = LayerMask.GetMask("SunkenObstacle");
        var size = 5f;

        RaycastHit2D topLeft = Physics2D.Raycast(transform.position - Vector3.right * size + Vector3.up * size, Vector3.one, 0, mask);
        RaycastHit2D topRigth = Physics2D.Raycast(transform.position + Vector3.right * size + Vector3.up * size, Vector3.one, 0, mask);
        RaycastHit2D botLeft = Physics2D.Raycast(transform.position - Vector3.right * size - Vector3.up * size, Vector3.one, 0, mask);
        RaycastHit2D botRigth = Physics2D.Raycast(transform.position + Vector3.right * size - Vector3.up * size, Vector3.one, 0, mask);

        int amount = 0;
        if (topLeft.collider != null) amount++;
        if (topRigth.collider != null) amount++;
        if (botLeft.collider != null) amount++;
        if (botRigth.collider != null) amount++;

        if (amount > 2) {
            ApplyFallDamageEffect();
            return true;
        } else {
            pickOnWalk.CanPick = true;
            return false;
        }
    }

    /// <summary>
    /// Tweens on both transforms are killed without completing, so callbacks such as OnEndDrop and
    /// the damage destroy do not run after destruction.
    /// </summary>
    private void OnDestroy() {
        DOTween.Kill(itemImage.transform, false);
        DOTween.Kill(transform, false);
    }


    [ContextMenu("Test Drop")]
    void TestDrop() {
        Drop(transform.position);
    }

}
