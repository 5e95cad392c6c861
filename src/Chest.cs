/*
 * Keeps a fixed number of item slots for a world chest, fills them from configured fixed drops and
 * from weighted random tables, and drives the lock, open and close animations, sounds and the
 * handoff to the chest panel. Slots live in a list sized to capacity where null means empty, and a
 * dictionary maps each item master to the slots holding it. SetItem and TryAddItem keep that
 * dictionary current, and code that writes the list directly calls RefreshIndex afterwards. Random
 * content reads static per-type, per-culture two-level weighted lists, which RefreshWeightLists
 * must build before GenerateChestContent runs. Opening runs OpenChest, which locks input and saves
 * the panel state, then OpenChestGUI, which restores input and shows a panel, then CloseChest,
 * which puts the saved panel state back.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using UnityEngine;

public class Chest : MonoBehaviour, IActionable
{
    /// <summary>
    /// The numeric values index the per-type constant arrays read in GenerateChestContent, and
    /// RefreshWeightLists builds tables only for WOOD through PURPLE.
    /// </summary>
    public enum chestType
    {
        WOOD = 0,
        IRON = 1,
        GOLD = 2,
        BLUE = 3,
        PURPLE = 4,
        PIRATE = 5,
        PEDESTAL = 6,
        SHOP = 7
    }

    [Serializable]
    public class ChestDrop
    {
        public ChestDrop() { }

        public string itemName = string.Empty;

        public int minQuantity = 1;

        public int maxQuantity = 1;

        public float prob = 1f;
    }

    public chestType type;

    public bool chestOpenAtStart = false;

    public bool canContainEffects = true;

    public bool allwaysUnlocked = false;

    public ParticleSystem particleEffect;

    public ParticleSystem unlockParticles;

    /// <summary>
    /// Number of slots; Awake passes it to SetCapacity, which pads or trims the content list to
    /// this length.
    /// </summary>
    public int capacity = 28;

    public bool disableAtStart = false;

    /// <summary>
    /// Uses the dungeon's current culture, so it needs DungeonManager and the static weight lists
    /// to exist when Awake runs.
    /// </summary>
    public bool generateRandomContentOnInit = false;

    public List<ChestDrop> fixedDrop;

    private bool _isLocked = true;

    [HideInInspector]
    public SpriteRenderer[] chestRenderers;

    /// <summary>
    /// Stored stacks are reparented under this child and hidden while they sit in the chest.
    /// </summary>
    private Transform container;

    private bool chestOpen = false;

    /// <summary>
    /// Gates the statistics and item discovery in OpenChest so they happen once; a chest that
    /// starts open never runs them.
    /// </summary>
    private bool _firstTimeOpened = true;

    protected Animator _chestAnimator;

    /// <summary>
    /// One entry per slot, null when empty; the indices here are the ones passed to the add, change
    /// and remove events.
    /// </summary>
    private List<ItemStack> _chestContent = new List<ItemStack>();

    /// <summary>
    /// Readers such as GetItemCount and RemoveItem prune indices whose slot is now null before
    /// using them.
    /// </summary>
    private Dictionary<ItemMaster, HashSet<int>> _itemIndexByItemName;

    private SpriteDepthOrderRender _depthOrderer;

    /// <summary>
    /// Items already picked during the current GenerateChestContent run, so each item master is
    /// rolled at most once per chest.
    /// </summary>
    private List<ItemMaster> _selected;

    private ActionTrigger _trigger;

    public bool hasBeenOpened;

    /// <summary>
    /// Saved by OpenChest and read by CloseChest to restore whether panels could be changed before
    /// opening.
    /// </summary>
    private bool _previousCanOpenPanel;

    public Chest(int cap, chestType typ)
    {
        type = typ;
        capacity = cap;
        isLocked = true;
    }

    /// <summary>
    /// OnItemAdded fires after SetItem fills a slot, OnItemChanged when a stack's quantity changes
    /// in place, and OnItemRemoved before SetItem clears a slot.
    /// </summary>
    public event Action<ItemStack, int> OnItemAdded;
    public event Action<int> OnItemChanged;
    public event Action<ItemStack, int> OnItemRemoved;
    public event Action OnChestClosed;

    public bool isChestOpened
    {
        get { return chestOpen; }
    }

    public List<ItemStack> ChestContent
    {
        get { return _chestContent; }
        set { _chestContent = value; }
    }

    public bool isLocked
    {
        get { return _isLocked; }
        // Acts only on a real change; unlocking fires the UnlockChest trigger and reports to
        // analytics, and the action trigger is blocked exactly while locked. Awake assigns
        // _chestAnimator before it first sets this property.
        set
        {
            if (_isLocked != value)
            {
                _isLocked = value;

                if (!_isLocked)
                {
                    _chestAnimator.SetTrigger("UnlockChest");

                    GameManager.Instance.IsTownSceneLoaded();

                    MoonlighterAnalytics.UnlockChest();
                }

                if (_trigger)
                {
                    _trigger.SetBlocked(_isLocked);
                }
            }
        }
    }

    public SpriteDepthOrderRender depthOrderer
    {
        // Looks up the orderer once, including inactive children, and caches it.
        get
        {
            if (!_depthOrderer)
            {
                _depthOrderer = GetComponentInChildren<SpriteDepthOrderRender>(true);
            }

            return _depthOrderer;
        }
    }

    public int Size
    {
        get { return capacity; }
    }

    /// <summary>
    /// Order matters here: the trigger and animator must be found before isLocked is set, since the
    /// setter uses both, and the slots and the index dictionary must exist before GenerateFixedDrop
    /// adds items through TryAddItem and SetItem.
    /// </summary>
    private void Awake()
    {
        chestRenderers = GetComponentsInChildren<SpriteRenderer>();

        if (container == null)
        {
            container = new GameObject("Container").transform;
            container.parent = transform;

            container.transform.localPosition = Vector3.zero;
            container.transform.localRotation = Quaternion.identity;
            container.transform.localScale = Vector3.one;
        }

        _trigger = GetComponentInChildren<ActionTrigger>();

        _chestAnimator = GetComponent<Animator>();

        _chestContent = new List<ItemStack>();

        // For a chest that starts open this changes _isLocked from true to false, so the setter
        // fires the unlock trigger.
        isLocked = !chestOpenAtStart;

        _firstTimeOpened = !chestOpenAtStart;

        SetCapacity(capacity);

        _itemIndexByItemName = new Dictionary<ItemMaster, HashSet<int>>();

        GenerateFixedDrop();

        if (generateRandomContentOnInit)
        {
            GenerateChestContent(DungeonManager.Instance.culture);
        }

        if (allwaysUnlocked)
        {
            _chestAnimator.SetBool("IsAlreadyUnlocked", true);
        }

        if (disableAtStart)
        {
            _chestAnimator.SetTrigger("DeSpawn");
        }
    }

    /// <summary>
    /// Pads with nulls or removes entries from the end until the list length equals capacity; for
    /// example, 28 with an empty list appends 28 empty slots.
    /// </summary>
    public void SetCapacity(int capacity)
    {
        this.capacity = capacity;

        while (capacity != ChestContent.Count)
        {
            if (capacity > ChestContent.Count)
                _chestContent.Add(null);
            else
                _chestContent.RemoveAt(_chestContent.Count - 1);
        }

        for (var i = ChestContent.Count; i < capacity; i++)
        {
            _chestContent.Add(null);
        }
    }

    /// <summary>
    /// Static and shared by all chests: chest type maps to culture, which maps to a weighted list
    /// of tiers, each of which is a weighted list of items.
    /// </summary>
    private static Dictionary<chestType, Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>>
        _weightItemLists;

    /// <summary>
    /// For each chest type, position i in its probability array is the weight of tier i; tiers with
    /// weight 0 or less are skipped. For example, weights of 0.7, 0.3 and 0 give each culture a
    /// list with tier 0 at 0.7 and tier 1 at 0.3, and the Developer list gets ten entries, one per
    /// tier for each of the five cultures.
    /// </summary>
    public static void RefreshWeightLists()
    {
        _weightItemLists =
            new Dictionary<chestType, Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>>();

        // Types after PURPLE get no entry, so GenerateChestContent must only run for WOOD through
        // PURPLE, because its dictionary lookup has no key for the others.
        for (chestType ct = chestType.WOOD; ct <= chestType.PURPLE; ct++)
        {
            List<float> probabilities;

            switch (ct)
            {
                case chestType.WOOD:
                    probabilities = new List<float>(Constants.GetFloatArray("woodChestTierProbabilities"));
                    break;

                case chestType.IRON:
                    probabilities = new List<float>(Constants.GetFloatArray("ironChestTierProbabilities"));
                    break;

                case chestType.GOLD:
                    probabilities = new List<float>(Constants.GetFloatArray("goldChestTierProbabilities"));
                    break;

                case chestType.BLUE:
                    // BLUE and PURPLE chests share the same tier probabilities.
                    probabilities = new List<float>(Constants.GetFloatArray("magicChestTierProbabilities"));
                    break;

                case chestType.PURPLE:
                    probabilities = new List<float>(Constants.GetFloatArray("magicChestTierProbabilities"));
                    break;

                default:
                    probabilities = new List<float>();
                    break;
            }

            var chestWeights = new Dictionary<ItemMaster.Culture, WeightedList<WeightedList<ItemMaster>>>();

            var developerList =
                new WeightedList<WeightedList<ItemMaster>>();

            // Cultures are matched by their integer values 1 to 5; the Developer list accumulates
            // the tiers of all five.
            for (int c = 1; c <= 5; c++)
            {
                var list = new WeightedList<WeightedList<ItemMaster>>();

                for (int i = 0; i < probabilities.Count; i++)
                {
                    float p = probabilities[i];

                    if (p <= 0)
                        continue;

                    var tier = (ItemMaster.Tier) i;

                    var possibilities = ItemDatabase.GetItems(x => x.tier == tier && x.canAppearInChest &&
                                                                   (int) x.culture == c);

                    var weights = new List<float>();

                    for (int j = 0; j < possibilities.Count; j++)
                    {
                        // Each item's chestWeight sets its relative chance within its tier.
                        weights.Add(possibilities[j].chestWeight);
                    }

                    var tieredList = new WeightedList<ItemMaster>();

                    tieredList.SetItems(possibilities, weights);

                    list.AddItem(tieredList, p);

                    // The same tier list object is shared by the culture's list and the Developer
                    // list.
                    developerList.AddItem(tieredList, p);
                }

                chestWeights.Add((ItemMaster.Culture) c, list);
            }

            chestWeights.Add(ItemMaster.Culture.Developer, developerList);
            _weightItemLists.Add(ct, chestWeights);
        }
    }

    [ContextMenu("Empty")]
    public void Empty()
    {
        for (var i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i])
            {
                var stack = _chestContent[i];
                SetItem(null, i);
                Destroy(stack.gameObject);
            }
        }
    }

    [ContextMenu("Fill")]
    public void Fill()
    {
        if (_weightItemLists == null)
            RefreshWeightLists();

        // Uses Unity's object truth test, so destroyed stacks count as empty slots as well as
        // nulls.
        while (!_chestContent.TrueForAll((x) => x))
        {
            var property = ItemDatabase.GetItems(x => !(x is DecorativeItemMaster)).GetRandom();

            if (property != null)
            {
                var stack = ItemStack.Create(property);

                stack.GenerateEffect(ItemEffectManager.Instance.GetRandomEffect(type));
                stack.Quantity = 1;

                // A stack that fits nowhere is destroyed, and one whose whole quantity merged into
                // an existing stack is left at 0 and destroyed.
                if (!TryAddItem(stack))
                {
                    Destroy(stack.gameObject);
                    continue;
                }

                if (stack.Quantity <= 0)
                    Destroy(stack.gameObject);
            }
        }
    }

    public void GenerateFixedDrop()
    {
        for (var i = 0; i < fixedDrop.Count; i++)
        {
            var rand = UnityEngine.Random.value;

            var drop = fixedDrop[i];

            if (rand < drop.prob)
            {
                var master = ItemDatabase.GetItemByName(drop.itemName);

                // The integer Random.Range excludes its upper bound, hence the +1; for example,
                // min 0 and max 3 give 1, 2 or 3.
                TryAddItem(ItemStack.Create(master,
                    UnityEngine.Random.Range(Mathf.Max(1, drop.minQuantity), drop.maxQuantity + 1)));
            }
        }

        // After the list is reordered, the index is rebuilt, because the slot numbers that SetItem
        // recorded no longer match.
        _chestContent.Shuffle();
        RefreshIndex();
    }

    public void GenerateChestContent(ItemMaster.Culture culture)
    {
        WeightedList<WeightedList<ItemMaster>> dropList = _weightItemLists[type][culture];

        WeightedList<ItemMaster> droppedClass = null;


        _selected = new List<ItemMaster>();

        var maxDrop = Constants.GetIntArray("maxNumberOfDifferentItemsPerChest")[(int) type];

        while (maxDrop > 0)
        {
            droppedClass = dropList.GetRandom();

            if (droppedClass == null)
                break;

            // Skips items already chosen for this chest; a null result means the tier has nothing
            // left to give.
            var selected = droppedClass.GetRandom(x => !_selected.Contains(x.item));

            if (selected == null)
            {
                maxDrop--;
                continue;
            }

            _selected.Add(selected);

            var item = ItemStack.Create(selected);

            if (!item.effect)
            {
                item.GenerateEffect(ItemEffectManager.Instance.GetRandomEffect(type));
            }

            // The cast yields null when the effect's action is not an InventorySlotAction, which
            // sends the item to the random quantity branch.
            var action = !item.effect ? null : item.effect.GetAction() as InventorySlotAction;

            if (!action || action.fixedStack == 0)
            {
                // For example, a per-type maximum of 3 gives a quantity of 1 to 3.
                item.Quantity =
                    UnityEngine.Random.Range(1, Constants.GetIntArray("maxItemStackPerChest")[(int) type] + 1);
            }
            else if (action)
            {
                // A fixed stack size is capped by the item's own maximum; fixedStack 5 with
                // maxStack 3 gives 3.
                item.Quantity = Mathf.Min(action.fixedStack, selected.maxStack);
            }

            if (!TryAddItem(item))
            {
                Destroy(item.gameObject);
                maxDrop--;
                continue;
            }

            // A quantity of 0 means all of it merged into an existing slot, so this stack object
            // is no longer needed.
            if (item.Quantity <= 0)
                Destroy(item.gameObject);

            maxDrop--;
        }

        // Moves every occupied slot to a random empty slot; destinations are recorded so the outer
        // loop skips a stack that has already been moved when it reaches that slot.
        List<int> shuffled = new List<int>();

        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (shuffled.Contains(i))
                continue;

            if (_chestContent[i])
            {
                int to = _chestContent.GetRandomIndex(null);

                // The source slot is still occupied while the loop retries, so the stack is never
                // moved onto itself.
                while (_chestContent[to])
                {
                    to = _chestContent.GetRandomIndex();
                }

                _chestContent[to] = _chestContent[i];
                _chestContent[i] = null;

                shuffled.Add(to);
            }
        }

        // Slots were written directly above, so the index must be rebuilt.
        RefreshIndex();
    }

    public List<int> GetItemIndexes(ItemMaster master = null)
    {
        if (master != null)
        {
            if (!_itemIndexByItemName.ContainsKey(master))
            {
                return new List<int>();
            }

            List<int> result = new List<int>();
            result.AddRange(_itemIndexByItemName[master]);

            result.RemoveAll(x => !_chestContent[x]);

            result.RemoveAll(x => !(_chestContent[x].master == master));

            return result;
        }
        else
        {
            List<int> result = new List<int>();

            foreach (KeyValuePair<ItemMaster, HashSet<int>> values in _itemIndexByItemName)
            {
                result.AddRange(values.Value);

                result.RemoveAll(x => _chestContent[x] == null);
            }

            return result;
        }
    }

    public void RefreshIndex()
    {
        _itemIndexByItemName.Clear();

        for (var i = 0; i < _chestContent.Count; i++)
        {
            var content = _chestContent[i];

            if (content != null)
            {
                var master = content.master;

                if (!_itemIndexByItemName.ContainsKey(master))
                    _itemIndexByItemName.Add(master, new HashSet<int>());

                _itemIndexByItemName[master].Add(i);
            }
        }
    }

    public void RefreshSlotAt(int index)
    {
        if (OnItemChanged != null)
            OnItemChanged(index);
    }

    void OnEnable()
    {
        if (!isLocked || allwaysUnlocked)
        {
            isLocked = false;

            if (unlockParticles)
            {
                unlockParticles.Simulate(1.5f);
            }

            // FindIndex returns -1 when no slot holds a live stack.
            var emptyChest = ChestContent.FindIndex(x => x) == -1;

            if (emptyChest)
            {
                _chestAnimator.SetBool("CloseChestEmpty", emptyChest);
            }
            else
            {
                _chestAnimator.SetBool("IsAlreadyUnlocked", true);
            }
        }

        if (disableAtStart)
        {
            _chestAnimator.SetTrigger("DeSpawn");
        }
    }

    public void RemoveItemEffects()
    {
        for (int i = 0; i < _chestContent.Count; i++)
        {
            if (_chestContent[i])
            {
                var item = _chestContent[i];

                if (item.effect != null)
                {
                    Destroy(item.effect);
                    item.effect = null;
                }
            }
        }
    }

    public int GetFreeSlotIndex()
    {
        return _chestContent.FindIndex(x => x == null);
    }

    public int GetItemCount(ItemMaster item)
    {
        if (!_itemIndexByItemName.ContainsKey(item))
        {
            return 0;
        }

        _itemIndexByItemName[item].RemoveWhere(x => _chestContent[x] == null);

        int result = 0;

        foreach (var i in _itemIndexByItemName[item])
        {
            result += _chestContent[i].Quantity;
        }

        return result;
    }

    public int GetItemsNonAlloc(ItemMaster item, List<ItemStack> result)
    {
        if (!_itemIndexByItemName.ContainsKey(item))
        {
            return -1;
        }

        _itemIndexByItemName[item].RemoveWhere(x => _chestContent[x] == null);

        int result2 = 0;

        foreach (int i in _itemIndexByItemName[item])
        {
            ItemStack component = _chestContent[i].GetComponent<ItemStack>();
            result2 += component.Quantity;
            result.Add(component);
        }

        return result2;
    }

    public int RemoveItem(ItemMaster item, int quantity = 1)
    {
        HashSet<int> hashSet;
        if (!_itemIndexByItemName.TryGetValue(item, out hashSet))
        {
            return 0;
        }

        _itemIndexByItemName[item].RemoveWhere(x => _chestContent[x] == null);

        int num = 0;
        if (hashSet.Count > 0)
        {
            // Iterates over a copy because SetItem edits or removes this set while slots are being
            // cleared.
            var list = new List<int>(hashSet);

            for (var i = 0; i < list.Count; i++)
            {
                var i2 = list[i];

                var stack = _chestContent[i2].GetComponent<ItemStack>();

                var remove = Mathf.Min(stack.Quantity, quantity - num);
                stack.Quantity -= remove;
                num += remove;

                if (stack.Quantity > 0)
                {
                    return num;
                }

                Destroy(stack.gameObject);
                SetItem(null, i2);
            }
        }

        hashSet.RemoveWhere(x => _chestContent[x] == null);

        return num;
    }

    public bool SetItem(ItemStack item, int index)
    {
        if (index < 0 || index >= capacity)
            return false;

        var t = _chestContent[index];

        if (t != null && item == null)
        {
            t.SendRemovedFromContainerEvent();
            if (OnItemRemoved != null)
                OnItemRemoved(t, index);

            if (_itemIndexByItemName.ContainsKey(t.master))
            {
                // When this was the master's only slot, the whole key is removed rather than
                // leaving an empty set.
                if (_itemIndexByItemName[t.master].Count == 1)
                {
                    _itemIndexByItemName.Remove(t.master);
                }
                else
                {
                    _itemIndexByItemName[t.master].Remove(index);
                }
            }
        }

        _chestContent[index] = item;
        t = _chestContent[index];

        if (t != null)
        {
            t.SendAddedToContainerEvent();
            t.transform.SetParent(container);
            t.Hide();

            if (!_itemIndexByItemName.ContainsKey(t.master))
                _itemIndexByItemName.Add(t.master, new HashSet<int>());

            _itemIndexByItemName[t.master].Add(index);

            if (OnItemAdded != null)
                OnItemAdded(t, index);
        }

        return true;
    }

    public bool CanPlaceItemAt(ItemStack item, int index)
    {
        if (item == null)
            return false;

        if (index < 0 || index >= capacity)
            return false;

        var itemAtIndex = _chestContent[index];

        if (itemAtIndex != null)
        {
            if (itemAtIndex.master != item.master)
                return false;

            if (itemAtIndex.FreeStack <= 0)
                return false;

            if ((item.effect && !itemAtIndex.effect) || (!item.effect && itemAtIndex.effect))
                return false;

            if (item.effect && itemAtIndex.effect && !itemAtIndex.effect.IsEqualTo(item.effect))
                return false;
        }

        return true;
    }

    public bool TryAddItem(ItemStack item, int start = 0)
    {
        for (var i = start; i < capacity; i++)
        {
            if (CanPlaceItemAt(item, i))
            {
                var t = _chestContent[i];

                if (t == null)
                {
                    SetItem(item, i);
                }
                else
                {
                    var free = t.FreeStack;
                    // Clamping keeps the transfer between 0 and the incoming quantity.
                    var fill = Mathf.Clamp(free, 0, item.Quantity);
                    item.Quantity -= fill;
                    t.Quantity += fill;

                    if (OnItemChanged != null)
                        OnItemChanged(i);

                    if (item.Quantity > 0 && !TryAddItem(item, i))
                    {
                        item.Drop(transform.position);
                    }
                }

                return true;
            }
        }

        return false;
    }

    public void OpenChest()
    {
        if (!GUIManager.Instance.Fading)
        {
            if (particleEffect != null)
            {
                particleEffect.Stop();
            }

            if (!isLocked || HeroMerchant.Instance.currentMode == HeroMerchant.HeroMerchantMode.ShopMode)
            {
                var currentAnimState = _chestAnimator.GetCurrentAnimatorStateInfo(0);

                // Refuses to open unless the animator is in one of the closed states, so a chest
                // already mid-animation is not reopened; always-unlocked chests skip this check.
                if (!currentAnimState.IsName("Closed") &&
                    !currentAnimState.IsName("FirstClosed") &&
                    !_chestAnimator.GetCurrentAnimatorStateInfo(0).IsName("ClosedEmpty") &&
                    !allwaysUnlocked)
                {
                    return;
                }

                if (GUIManager.Instance.currentInventory == null)
                {
                    hasBeenOpened = true;
                    chestOpen = true;

                    _previousCanOpenPanel = GUIManager.Instance.canOpenPanels;
                    GUIManager.Instance.PreventPanelChange();
                    GUIManager.Instance.canOpenPause = false;

                    _chestAnimator.SetTrigger("OpenChest");
                    PlayOpenChestSound();

                    HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
                    HeroMerchant.Instance.heroMerchantController.ForbidMovement();

                    if (_firstTimeOpened)
                    {
                        _firstTimeOpened = false;

                        // PIRATE, PEDESTAL and SHOP chests register no statistic.
                        switch (type)
                        {
                            case chestType.WOOD:
                                HeroStatistics.Instance.RegisterWoodenChestOpened();
                                break;

                            case chestType.IRON:
                                HeroStatistics.Instance.RegisterIronChestOpened();
                                break;

                            case chestType.GOLD:
                                HeroStatistics.Instance.RegisterGoldChestOpened();
                                break;

                            case chestType.BLUE:
                                HeroStatistics.Instance.RegisterBossChestOpened();
                                break;

                            case chestType.PURPLE:
                                HeroStatistics.Instance.RegisterPurpleChestOpened();
                                break;
                        }

                        // Marks every item in the chest as discovered the first time it is opened.
                        for (int i = 0; i < ChestContent.Count; i++)
                        {
                            ItemStack st = ChestContent[i];

                            if (st != null && st.master != null)
                            {
                                CultureManager.Instance.DiscoverItem(st.master);
                            }
                        }
                    }
                }
            }
        }
    }

    public void OpenChestGUI()
    {
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();

        GUIManager.Instance.AllowPanelChange();
        GUIManager.Instance.canOpenPause = true;

        if (GUIManager.Instance.CurrentPanel == null && !GUIManager.Instance.Fading)
        {
            if (ShopManager.Instance && ShopManager.Instance.references.salesBox == this)
            {
                GUIManager.Instance.GoToSalesBox(this);
            }
            else
            {
                GUIManager.Instance.GoToChestPanel(this);
            }
        }
        else
        {
            CloseChest();
        }
    }

    public void CloseChest()
    {
        if (isChestOpened)
        {
            PlayCloseChestSound();

            if (particleEffect != null)
            {
                particleEffect.Play();
            }

            if (OnChestClosed != null)
                OnChestClosed();

            chestOpen = false;

            var allEmpty = true;

            foreach (var item in _chestContent)
            {
                if (item != null && item.Quantity > 0)
                    allEmpty = false;
            }

            if (allEmpty)
            {
                _chestAnimator.SetBool("CloseChestEmpty", true);
            }
            else
            {
                _chestAnimator.SetBool("CloseChestEmpty", false);
                _chestAnimator.SetTrigger("CloseChest");
            }

            // OpenChestGUI allowed panel changes, so panels are blocked again if they were blocked
            // before the chest opened.
            if (!_previousCanOpenPanel)
            {
                GUIManager.Instance.PreventPanelChange();
            }
        }
    }

    public bool IsInstantActionBlocked()
    {
        bool isInDungeon = GameManager.Instance.IsWillInDungeon();

        return (!isInDungeon && !ShopManager.Instance.IsShopClosed &&
                (ShopManager.Instance.IsShopWaitingForResult || ShopManager.Instance.IsWaitingToCloseShop)) ||
               isChestOpened && !HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse ||
               HeroMerchant.Instance.IsInCombat;
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_OPEN");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public void PlayOpenChestSound()
    {
        switch (type)
        {
            case chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;

            case chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_chest_opening");
                break;
        }
    }

    public void PlayCloseChestSound()
    {
        switch (type)
        {
            case chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;

            case chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_chest_closing");
                break;
        }
    }


    public void PlayUnlockChestSound()
    {
        switch (type)
        {
            case chestType.WOOD:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case chestType.IRON:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case chestType.GOLD:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case chestType.BLUE:
                MasterAudio.PlaySound("dungeon_chest_unlock");
                break;

            case chestType.PURPLE:
                MasterAudio.PlaySound("dungeon_general_magical_chest_unlock ");
                break;

            case chestType.PIRATE:
                MasterAudio.PlaySound("dungeon_general_pirate_chest_unlock ");
                break;
        }
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }

    public void ChestWeakUnlockVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("chestWeakUnlockVibrationIntensity"),
            Constants.GetFloat("chestWeakUnlockVibrationVibration"));
    }

    public void ChestStrongUnlockVibration()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("chestStrongUnlockVibrationIntensity"),
            Constants.GetFloat("chestStrongUnlockVibrationVibration"));
    }

    public void PlayUnlockPartticles()
    {
        if (unlockParticles != null)
        {
            unlockParticles.Play();
        }
    }

    internal void LoadFromSave(ChestSaveInfo savedChest)
    {
        for (int i = 0; i < savedChest.items.Count; ++i)
        {
            var itemSaveInfo = savedChest.items[i];

            if (itemSaveInfo != null)
            {
                var itemPrefabName = itemSaveInfo.prefabName;

                if (!string.IsNullOrEmpty(itemPrefabName))
                {
                    GameObject itemPrefab = PrefabRegister.Instance.GetPrefabByName(itemPrefabName);

                    if (itemPrefab != null)
                    {
                        if (!string.IsNullOrEmpty(savedChest.items[i].name))
                        {
                            var newItem = ItemDatabase.GetItemByName(savedChest.items[i].name);

                            var stack = ItemStack.Create(newItem, savedChest.items[i].quantity);

                            stack.GenerateEffect(ItemEffectManager.Instance.GetRandomEffect(type));

                            if (i < ChestContent.Count && ChestContent[i])
                            {
                                var previous = ChestContent[i];
                                SetItem(null, i);
                                Destroy(previous.gameObject);
                            }

                            SetItem(stack, i);

                            CultureManager.Instance.DiscoverItem(stack.master);
                        }
                        else
                        {
                            if (i < ChestContent.Count && ChestContent[i])
                            {
                                var temp = ChestContent[i];
                                SetItem(null, i);
                                Destroy(temp.gameObject);
                            }
                        }
                    }
                }
                else
                {
                    if (i < ChestContent.Count && ChestContent[i])
                    {
                        var temp = ChestContent[i];
                        SetItem(null, i);
                        Destroy(temp.gameObject);
                    }
                }
            }
        }
    }

    public List<ItemStack> GetAllItemsOfType(params HeroMerchantInventory.EquipmentSlot[] types)
    {
        var typesList = new List<HeroMerchantInventory.EquipmentSlot>(types);
        List<ItemStack> itemsOfType = new List<ItemStack>();

        for (int j = 0; j < _chestContent.Count; ++j)
        {
            if (_chestContent[j] && GetEquipmentSlotsByItem(_chestContent[j].master)
                    .FindIndex(x => typesList.Contains(x)) != -1)
            {
                itemsOfType.Add(_chestContent[j]);
            }
        }

        return itemsOfType;
    }

    public List<HeroMerchantInventory.EquipmentSlot> GetEquipmentSlotsByItem(ItemMaster item)
    {
        List<HeroMerchantInventory.EquipmentSlot> equipmentSlot = new List<HeroMerchantInventory.EquipmentSlot>();

        if (item is EquipmentItemMaster)
        {
            switch ((item as EquipmentItemMaster).equipmentSlot)
            {
                case global::EquipmentItemMaster.EquipmentSlot.Head:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Head);
                    break;
                case global::EquipmentItemMaster.EquipmentSlot.Body:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Body);
                    break;
                case global::EquipmentItemMaster.EquipmentSlot.Boots:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Boots);
                    break;
                case global::EquipmentItemMaster.EquipmentSlot.Weapon:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Weapon1);
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Weapon2);
                    break;
                case global::EquipmentItemMaster.EquipmentSlot.Ability:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Ability1);
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Ability2);
                    break;
                case global::EquipmentItemMaster.EquipmentSlot.Potion:
                    equipmentSlot.Add(HeroMerchantInventory.EquipmentSlot.Potion);
                    break;
            }
        }

        return equipmentSlot;
    }
}
