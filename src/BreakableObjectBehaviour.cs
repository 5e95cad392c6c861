/*
 * Enemy behaviour for breakable props, which take no actions and ignore hit-health changes. Start
 * picks a random mirroring and skin unless one is already set, creates the break particles and
 * hooks room entry. BreakableDeath, subscribed once to enemyStats.OnDeath from either Start or
 * Init (guarded by init), shows the broken sprite, frees the nav obstacle, disables every
 * collider, may drop loot and skeleton notes, and plays particles and sound. TransformToSkeleton
 * swaps in a skeleton skin while the floor-wide skeleton count in DungeonManager stays under its
 * limit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;


public class BreakableObjectBehaviour : EnemyBehaviour
{
    [Header("Breakable")]
    public List<BreakableObjectSkin> skins;
    /// <summary>
    /// Counts successful item drops by this object; DropObjects stops dropping once it reaches the
    /// configured maximum.
    /// </summary>
    private float timesBreakableObjectHitDropped;
    private PolyNavObstacle obstacle;
    /// <summary>
    /// One visual variant: the intact sprite, the broken sprite and the particle prefab played on
    /// breaking.
    /// </summary>
    [System.Serializable]
    public class BreakableObjectSkin
    {
        public ParticleSystem breakParticles;
        public Sprite fullHealthSprite;
        public Sprite breakSprite;
    }
    private ParticleSystem _breakParticles;

    BreakableObjectSkin currentSkin;

    SpriteRenderer spriteRenderer;

    bool init;


    public bool isSkeleton;

    GameObject notesPrefab;

    public bool polynavDestroy = true;

    void Start()
    {

        // Used only when a skeleton spawns notes on death.
        notesPrefab = Resources.Load("DungeonGeneration/Obstacles/Common/SkeletonPaper") as GameObject;

        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
            spriteRenderer.transform.localScale = new Vector3(-1, 1, 1);
        }
        if (polynavDestroy)
        {
            // The obstacle is fetched only when polynavDestroy is set, and BreakableDeath reads it
            // under the same flag.
            obstacle = GetComponentInChildren<PolyNavObstacle>();
        }

        // A skin set earlier by TransformToSkeleton is kept; a random one is chosen only when none
        // is set.
        if (currentSkin == null && skins != null && skins.Count > 0)
        {
            currentSkin = skins.GetRandom();

            spriteRenderer.sprite = currentSkin.fullHealthSprite;
        }
        _breakParticles = Instantiate(currentSkin.breakParticles.gameObject, transform).GetComponent<ParticleSystem>();

        _breakParticles.transform.Reset();

        if (DungeonManager.Instance != null)
        {
            enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
            if (enemy.enemyRoom != null)
            {
                // Lets the particles be restored whenever the player re-enters this room.
                enemy.enemyRoom.OnRoomEnter += OnRoomEnter;
            }
        }
        // The init flag keeps BreakableDeath from being subscribed twice when both Start and Init
        // run.
        if (!init && enemy && enemy.enemyStats)
        {
            enemy.enemyStats.OnDeath += BreakableDeath;
            init = true;
        }
    }

    public override void Init()
    {
        base.Init();

        if (!init)
        {
            enemy.enemyStats.OnDeath += BreakableDeath;
            init = true;
        }


    }

    public void TransformToSkeleton()
    {
        // The skeleton count is shared by the whole floor and capped by maxSkeletonsInFloor, so
        // once the cap is reached this call changes nothing.
        if (DungeonManager.Instance.skeletonBreakableSkins != null && DungeonManager.Instance.skeletonBreakableSkins.Count > 0 && DungeonManager.Instance.sleketonsDeployed < Constants.GetInt("maxSkeletonsInFloor"))
        {
            DungeonManager.Instance.sleketonsDeployed++;
            currentSkin = DungeonManager.Instance.skeletonBreakableSkins.GetRandom();

            if (currentSkin != null)
            {
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }
                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = currentSkin.fullHealthSprite;
                }
            }

            // Replaces the death sound that BreakableDeath plays.
            enemy.enemyDeathSound = "dungeon_general_skeleton_break";

            isSkeleton = true;
        }
    }

    void OnEnable()
    {
    }
    public void OnRoomEnter()
    {
        // On re-entering a room where this object is already broken, the particles advance one
        // second without restarting so the debris is visible again.
        if (!enemy.enemyStats.isAlive && _breakParticles != null)
        {
            _breakParticles.Simulate(1, false, false);
        }
    }
    /// <summary>
    /// Empty: breakables choose no actions.
    /// </summary>
    public override void ChooseAndApplyAction()
    {

    }

    override protected void OnDeath()
    {
        // A lower sorting layer makes the broken remains draw beneath other objects.
        spriteRenderer.sortingLayerName = "LowerDefault";
    }

    /// <summary>
    /// Empty: hits cause no visible reaction beyond the death handling.
    /// </summary>
    public override void HealthDecreasedWhenHit(float newValue)
    {

    }
    public void BreakableDeath()
    {
        if (currentSkin != null)
            spriteRenderer.sprite = currentSkin.breakSprite;

        if (polynavDestroy)
        {
            obstacle.enabled = false;
        }

        DropObjects();

        // Turns off every child collider so the remains neither block movement nor take further
        // hits.
        Collider2D[] cols = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in cols)
        {
            c.enabled = false;
        }

        // Only skeletons can spawn notes, with probability skeletonNotesProbability.
        if (isSkeleton && UnityEngine.Random.Range(0f, 1f) < Constants.GetFloat("skeletonNotesProbability"))
        {
            GameObject notes = Instantiate(notesPrefab, transform);

            notes.transform.position = transform.position;
        }

        if (_breakParticles != null)
            _breakParticles.Play();

        if (!string.IsNullOrEmpty(enemy.enemyDeathSound))
        {
            MasterAudio.PlaySound(enemy.enemyDeathSound);
        }
    }

    private void DropObjects()
    {
        if (timesBreakableObjectHitDropped < Constants.GetFloat("maxTimesbreakableObjectHitDropped"))
        {
            // Skeletons and ordinary props roll against separate drop probabilities.
            if (UnityEngine.Random.value < (isSkeleton ? Constants.GetFloat("skeletonBreakableObjectDropItemProbability") : Constants.GetFloat("breakableObjectDropItemProbability")))
            {
                if (DungeonManager.Instance)
                {
                    string itemName = DungeonManager.Instance.GetRandomBreakableDrop(isSkeleton);

                    ItemMaster heroItem = null;

                    // A poor hero (gold below a fraction of the pendant cost) gets coins instead
                    // of the rolled item. With a pendant cost of 100 and loopNum 4, coinNum is 1 +
                    // 25 = 26, so 104 coins drop in four stacks. This branch does not add to the
                    // drop counter.
                    if (isSkeleton && HeroMerchant.Instance.heroMerchantStats.gold.Value < Constants.GetFloat("skeletonBreakableGoldPercent") * HeroMerchant.GetPendantCost())
                    {
                        itemName = "Coin";

                        heroItem = ItemDatabase.GetItemByName(itemName);

                        int loopNum = Random.Range(3, 6);
                        int coinNum = 1 + HeroMerchant.GetPendantCost() / loopNum;

                        for (int i = 0; i < loopNum; i++)
                        {
                            ItemStack itemStack = ItemStack.Create(heroItem, coinNum);

                            // Dropped stacks are parented to the current room when one exists.
                            if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                                itemStack.Drop(transform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);
                            else
                                itemStack.Drop(transform.position, 30);
                        }

                    }
                    else
                    {
                        heroItem = ItemDatabase.GetItemByName(itemName);

                        if (heroItem != null)
                        {
                            ItemStack itemStack = ItemStack.Create(heroItem, 1);

                            if (itemStack)
                            {
                                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                                    itemStack.Drop(transform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);
                                else
                                    itemStack.Drop(transform.position, 30);
                            }
                            else
                            {
                                Debug.Log("Stack not found " + itemName);
                            }

                            // Counted only when the item name resolved to a real item.
                            timesBreakableObjectHitDropped++;
                        }
                    }

                    if (heroItem != null)
                    {
                        // Potion drops add to a platform achievement stat.
                        if (heroItem.name == "HP Potion I" || heroItem.name == "HP Potion II" || heroItem.name == "HP Potion III" || heroItem.name == "HP Potion IV")
                        {
                            Debug.Log("Dropping potion from breakable");
                            EvsaLin.Platforms.Platform.Achievements.AddToStatValue("POTIONS_BREAKABLE_NUM", 1f);
                        }
                    }
                }
            }
        }
    }
}
