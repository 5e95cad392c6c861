/*
 * Wires an enemy's stats, behaviour, navigation agent and sprite together, and handles damage,
 * champion upgrades and death for one enemy object. Awake gathers the sibling components and can
 * call Init, which loads stats by name and attaches a shared health bar. DealDamageToEnemy reduces
 * health through CalcHitDamage and drives the hit sound and floating damage numbers. When a dead
 * non-boss enemy is destroyed, OnDestroy leaves a corpse sprite and spawns its drops and any
 * kill-quest item.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class Enemy : MonoBehaviour
{
    [HideInInspector]
    public static GameObject healthBarPrefab;

    [HideInInspector]
    public EnemyStats enemyStats;

    [HideInInspector]
    public EnemyBehaviour enemyBehaviour;

    [HideInInspector]
    public PolyNavAgent navAgent;

    public List<ItemDrop> itemDrops;
    public float dropRadius = 30f;
    public float directionalDropMinRadius = 30f;
    public float directionalDropMaxRadius = 60f;

    [HideInInspector]
    public SpriteRenderer enemySprite;

    public DungeonRoom enemyRoom;

    public bool initAtStart;
    public bool showHealthBarAtStart = true;
    
    [HideInInspector]
    public bool hasBoost = false;

    public Sprite enemyDeadSprite;

    public string enemyDeathSound;

    private static Enemy enemyPlayingSound;

    public bool isDirectionalDrop;
    public Vector2 dropOffset;

    public string name;

    //attack debug variables
    private float hitStrength;
    private float otherDefense;
    private float totalDamage;
    private float beforeAttackHealth;
    private float dealedDamage;

    private PlaySoundResult res;

    private string championDropItemName = "EmporeringCrystal";

    protected void Awake()
    {
        this.enemyStats = gameObject.GetOrAddComponent<EnemyStats>();
        this.enemyBehaviour = gameObject.GetComponent<EnemyBehaviour>();
        this.navAgent = gameObject.GetComponent<PolyNavAgent>();
        this.enemySprite = gameObject.GetComponentInChildren<SpriteRenderer>();

        // Init runs only after the component references above are assigned, because it relies on
        // enemyStats and enemyBehaviour.
        if (this.initAtStart)
            this.Init(this.gameObject.name);
    }

    public void Init( string _name = "")
    {
        name = _name;
        // Init may be called before Awake has filled the references, so Awake is run first. With
        // initAtStart, Awake only calls Init after assigning them, so this check does not recurse.
        if (enemyStats == null) Awake();
        // An empty name skips stats loading and the spawn analytics event; the behaviour and
        // health bar are still set up.
        if(!string.IsNullOrEmpty(name))
        {
            this.enemyStats.Init(name);
            MoonlighterAnalytics.EnemySpawnLogEvent(this.name);
        }

        this.enemyBehaviour.Init();

        // Bosses and breakables get no floating health bar. The prefab is loaded once into the
        // static field and shared by all enemies.
        if (!(this.enemyBehaviour is BossBehaviour) && !(this.enemyBehaviour is BreakableObjectBehaviour))
        {
            if (!healthBarPrefab)
                healthBarPrefab = Resources.Load("Enemies/HealthBar") as GameObject;

            EnemyHealthBar enemyHealthBar = Instantiate(healthBarPrefab, transform).GetComponent<EnemyHealthBar>();
            enemyHealthBar.Init(this);
        }
    }

    private void OnDestroy()
    {
		if (!(enemyBehaviour is BossBehaviour))
		{
			// Drops and a corpse appear only when the enemy died. Any other destruction skips them
			// but still notifies the behaviour.
			if (!enemyStats.isAlive)
			{
                SpawnEnemyDeadSprite();
				DropItemsOnDeath();
			}
			enemyBehaviour.OnEnemyDestroyed();
		}

        if(enemyPlayingSound == this)
        {
            enemyDeathSound = null;
        }
    }

    private void SpawnEnemyDeadSprite()
    {
        // A corpse needs a sprite and a room, and it is never left in a boss room.
        if (enemyDeadSprite != null && this.enemyRoom != null && !(enemyRoom is DungeonBossRoom))
        {
            enemyRoom.SpawnEnemyDeadSprite(enemyDeadSprite, transform.position);
        }
    }

    public void TransformToChampion()
    {
        enemyStats.TransformToChampion();
        enemySprite.material.SetColor("_Color", enemyStats.tint);

        // Morning uses the day constants and any other time of day uses the night ones.
        int itemCount = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning) ? Constants.GetInt("championDroppedItems") : Constants.GetInt("championDroppedItemsAtNight");
        float probability = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning) ? Constants.GetFloat("championDroppedItemsProb") : Constants.GetFloat("championDroppedItemsProbAtNight");

        ItemDrop _item = new ItemDrop();
        _item.item = Constants.GetString("championDroppedItemName");
        _item.dropProbability = probability;
        _item.maxDropRate = itemCount;
        // Min and max are equal, so the champion drop count is fixed rather than ranged.
        _item.minDropRate = itemCount;

        itemDrops.Add(_item);

        // The health bar is re-initialised so it reflects the champion stats.
        EnemyHealthBar _enemyHealthBar = this.gameObject.GetComponentInChildren<EnemyHealthBar>() as EnemyHealthBar;
        if (_enemyHealthBar)
        {
            _enemyHealthBar.Init(this);
        }
    }

    public void DropItemsOnDeath()
    {
        foreach (ItemDrop itemDrop in itemDrops)
        {
            Transform parent = null;
            if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
            {
                parent = DungeonManager.Instance.currentDungeonRoom.transform;
			}
            // Items spawn around the position shifted by dropOffset, parented to the current
            // dungeon room when there is one. They are also registered with enemyRoom so the room
            // tracks them.
            var items = itemDrop.DropItem(transform.position + (Vector3)dropOffset, dropRadius, itemDrop.minDropRate, parent);

            if (enemyRoom != null)
                enemyRoom.AddDropItems(items);
        }

        if(HeroMerchant.Instance.activeQuests != null)
        {
            // Quests are matched by the name given to Init, so an enemy initialised with an empty
            // name matches no quest.
            var killQuest = HeroMerchant.Instance.activeQuests.Find(x => x != null && x.quest.target == this.name);
            if(killQuest != null)
            {
                var killQuestItem = ItemDatabase.GetItemByName(killQuest.quest.killQuestTarget);

                var stack = ItemStack.Create(killQuestItem, 1);

                if (DungeonManager.Instance && DungeonManager.Instance.currentDungeonRoom)
                {
                    // A directional drop lands inside a 30-degree cone pointing toward the hero,
                    // between the min and max radius.
                    if (this.isDirectionalDrop)
                        stack.Drop(transform.position, (HeroMerchant.Instance.transform.position - transform.position), maxAngle:30, parent:DungeonManager.Instance.currentDungeonRoom.transform, minRadius: this.directionalDropMinRadius, maxRadius: this.directionalDropMaxRadius);
                    else
                        stack.Drop(transform.position, radius: 30, parent: DungeonManager.Instance.currentDungeonRoom.transform);
                }
                else
                {
                    stack.Drop(transform.position, radius: 30, parent: null);
                }
            }
        }
    }

    public void DealDamageToEnemy(float attackStrength, EnemyDamageReceiver damageReceiver = null, bool effect = false)
    {
        hitStrength = attackStrength;
        otherDefense = enemyStats.defense;

        totalDamage = CalcHitDamage(hitStrength, otherDefense);

        beforeAttackHealth = enemyStats.CurrentHealth;

        // Hits on an enemy already at zero health or below are ignored entirely.
        if (beforeAttackHealth > 0)
        {
            // Both flags are read before health changes, so they describe the enemy's state before
            // this hit.
            bool _wasPlayingDamageFeedbackAnimation = this.enemyBehaviour.IsEnemyPlayingDamagedEffect();
            bool _wasInvencible = enemyStats.Invencible;

            enemyStats.CurrentHealth -= totalDamage;
            
            // For effect hits, an enemy that was not invincible before the hit is left
            // non-invincible after the health change.
            if (effect && !_wasInvencible)
            {
                this.enemyStats.Invencible = false;
            }
            
            // This is measured from stored health rather than taken from totalDamage, so it shows
            // what the CurrentHealth setter actually applied.
            dealedDamage = Mathf.Abs(enemyStats.CurrentHealth - beforeAttackHealth);

            // Only direct hits play a sound, and this enemy's previous hit sound is stopped first.
            // The static field tracks which enemy's hit sound is playing and is cleared when that
            // sound finishes.
            if(!effect && !string.IsNullOrEmpty(enemyBehaviour.soundWhenHit))
            {
                if(res != null)
                {
                    res.ActingVariation.Stop();
                }

                res = MasterAudio.PlaySound(enemyBehaviour.soundWhenHit);
                if (res != null)
                {
                    var soundVariation = res.ActingVariation;
                    if(soundVariation.IsPlaying)
                    {
                        enemyPlayingSound = this;
                        soundVariation.SoundFinished += () => { enemyPlayingSound = null; };
                    }
                }
            }

            // No new damage number is shown while the damage feedback animation is already
            // playing. The number is placed at the damage receiver, or else at the health bar, or
            // else at the enemy.
            if (!_wasPlayingDamageFeedbackAnimation)
            {
                EnemyHealthBar _healthbar = this.GetComponentInChildren<EnemyHealthBar>() as EnemyHealthBar;

                Vector3 hitPosition = (_healthbar) ? _healthbar.transform.position : transform.position;

                // The last argument is 1 below the maximum combo and 2 once comboCounter reaches
                // maxComboCounter.
                if (HeroMerchant.Instance.heroMerchantController.comboCounter < HeroMerchant.Instance.heroMerchantController.maxComboCounter)
                {
                    QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(attackStrength, (damageReceiver == null) ? hitPosition : damageReceiver.transform.position, this.enemyStats.maxHealth, this.enemyStats.CurrentHealth, this.gameObject, _wasInvencible, 1);
                }
                else
                {
                    QuantitytIndicatorManager.Instance.InstantiateFloatingDamageIndicator(attackStrength, (damageReceiver == null) ? hitPosition : damageReceiver.transform.position, this.enemyStats.maxHealth, this.enemyStats.CurrentHealth, this.gameObject, _wasInvencible, 2);
                }
            }
        }
    }

    public virtual float CalcHitDamage(float hitStrength, float targetDefense)
    {
        // The reduction is a rounded percentage of the hit. For example, strength 40 against
        // defense 25 gives 40 × 0.25 = 10, so 30 damage.
        float flatDefenseDamageReduction = Mathf.RoundToInt(hitStrength * (targetDefense / 100f));
        // Defense above 100 would make the result negative, so it is clamped to 0. For example,
        // defense 150 against 40 gives 40 − 60 = −20, which becomes 0.
        return Mathf.Clamp(hitStrength - flatDefenseDamageReduction, 0, float.PositiveInfinity);
    }

    public void PlayDeathSound()
    {
        // Enemies with no death sound of their own play the generic "enemy_death" sound.
        if (string.IsNullOrEmpty(this.enemyDeathSound))
        {
            MasterAudio.PlaySound("enemy_death");
        }
        else
        {
            MasterAudio.PlaySound(this.enemyDeathSound);
        }
    }
}
