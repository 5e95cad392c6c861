/*
 * Holds an enemy's live stats. They are built from named base values, scaled for floor depth, day
 * or night, champion status and difficulty, and then adjusted by keyed modifiers. Init must run
 * before stat properties or modifier calls are used, since it creates _currentStats and the
 * modifier dictionary. The CurrentHealth setter is the path to death: it ignores writes while
 * invincible or dead, raises events, clamps at zero, and on zero fires OnDeath and then Die. Die
 * records kill statistics per room culture and reports the defeat to the room. Modifiers are
 * reference counted per key, so repeated adds of one key apply its stats once.
 */
using System;
using EvsaLin.Platforms;
using EvsaLin;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class EnemyStats : MonoBehaviour
{  

  public bool isSpeedModifiedByFloor;
  public EnemyStatsContainer championStatsModifier;

  private EnemyStatModificator _baseStats;
  private EnemyStatModificator _championStats;
  /// <summary>
  /// Working copy of the base stats that every public stat property reads.
  /// </summary>
  private EnemyStatModificator _currentStats;
  public delegate void OnInvencibleUpdateDelegate(bool oldValue, bool newValue);

  public delegate void OnDeathState();
  /// <summary>
  /// Modifiers applied so far, keyed by caller-chosen names.
  /// </summary>
  private Dictionary<string, EnemyStatModificator> _modificators;

  [HideInInspector]
  public bool isChampion = false;

  public bool isModifiedByFloor = true;

  private float _currentHealth;
  public event Action<float> OnHealthChanged;
  public event Action<float> OnHealthDecreased;

  protected bool _isAlive = true;
  private bool _invincible;
  private Rigidbody2D _rigidbody2D;
  public bool isAlive {get {return _isAlive;}}
  public float size {get{return _currentStats.size;}}
  public Color tint {get{return _currentStats.tint; }}
  public float maxHealth {get{return _currentStats.maxHealth;}}
  public float strength {get{return _currentStats.strength;}}
  public float speed {get{return _currentStats.speed;}}
  public float weight {get{return _currentStats.weight;}}
  public float defense {get{return _currentStats.defense;}}
  public float CurrentHealth {get { return _currentHealth; } 
    set { if (_invincible) { return; }
          if (!_isAlive) { return; }
          if (OnHealthChanged != null) { OnHealthChanged(value);}
          // Both events receive the requested value before clamping. Example: at 10 health,
          // writing -5 passes -5 to both and stores 0.
          if (OnHealthDecreased != null && value < _currentHealth) { OnHealthDecreased(value);}
          _currentHealth = Mathf.Max(0, value);
          // The _isAlive check makes the death steps run at most once until Resurrect.
          if (_currentHealth == 0 && _isAlive) { 
            _isAlive = false;
            if (OnDeath != null) { OnDeath(); }
            Die();
          }
        }
  }

  public OnInvencibleUpdateDelegate OnInvencibleUpdate;

  public float shieldPushForce {get{return _currentStats.shieldPushForce;}}
  public OnDeathState OnDeath;

  /// <summary>
  /// Reuse this enemy by marking it back as alive and restores full health
  /// </summary>
  public void Resurrect() {
    // Writes the fields directly, so no health events fire and the invincibility check does not
    // apply.
    _isAlive = true;
    _currentHealth = maxHealth;
  }

  /// <summary>
  /// Sets the invincibility state of the enemy
  /// </summary>
  /// <value><c>true</c> if invincible; otherwise, <c>false</c>.</value>
  public bool Invencible {
    get { return _invincible; }
    set {
      bool oldValue = _invincible;
      _invincible = value;
      // Listeners get the old and new values even when they are equal.
      if (OnInvencibleUpdate != null) { OnInvencibleUpdate(oldValue, _invincible);}
    }
  }

  // Use this for initialization
  void Awake ()
  {
    _rigidbody2D = GetComponent<Rigidbody2D>();
  }

  string _name;
  public virtual void Init(string name)
  {
    _name = name;

    // Reset everything
    EnemyStatManager.Instance.GetModificator(name, out _baseStats, out _championStats);
    // Init discards earlier modifiers and rebuilds the stats from the base values.
    _modificators = new Dictionary<string, EnemyStatModificator>();
    _currentStats = new EnemyStatModificator(_baseStats);


    if (_currentStats.isModifiedByFloor) {

      // Without a DungeonManager the floor counts as 0.
      int floorLevel = !DungeonManager.Instance ? 0 : DungeonManager.Instance.level;
      // Day time 0 uses the day constant, otherwise the night one. Example: 0.1 on floor 3 gives
      // 0.3, so max health 100 becomes 130.
      float healthMod = !_currentStats.isModifiedByFloor ? 0 : ((int)TimeManagerV2.Instance.CurrrentDayTime == 0 ? Constants.GetFloat("floorLevelingValue") : Constants.GetFloat("floorLevelingValueAtNight")) * Mathf.Max(0, floorLevel);
      // Strength grows with floor^0.6 - 0.5, never below 0. Example: floor 3 gives about 1.43,
      // which times 0.1 adds about 14%.
      float strenghtMod = !_currentStats.isModifiedByFloor ? 0 : ((int)TimeManagerV2.Instance.CurrrentDayTime == 0 ? Constants.GetFloat("floorLevelingValue") : Constants.GetFloat("floorLevelingValueAtNight")) * Mathf.Max(0, Mathf.Pow(floorLevel,0.6f) - 0.5f);

    
      // The champion bonus is a percentage of the pre-floor value and is applied only inside this
      // floor branch.
      _currentStats.maxHealth += (healthMod * _currentStats.maxHealth) + (!isChampion ? 0 : Constants.GetFloat("championHealthPercent") * _currentStats.maxHealth);
      _currentStats.strength += (strenghtMod * _currentStats.strength) + (!isChampion ? 0 : Constants.GetFloat("championStrengthPercent") * _currentStats.strength);

      if (isSpeedModifiedByFloor) {
        // Speed reuses the health factor.
        _currentStats.speed += healthMod * _currentStats.speed;
      }
    }
    float[] difficultyMod = Constants.GetFloatArray("difficultyMod");
    int difficulty = OptionsManager.Get("GAME", "Difficulty", -1);
    // The default of -1, or an index past the array, leaves the stats unscaled.
    if (difficulty > -1 && difficulty < difficultyMod.Length) {
      _currentStats.maxHealth *= difficultyMod[difficulty];
      _currentStats.strength *= difficultyMod[difficulty];
    }

    if (!_rigidbody2D) { _rigidbody2D = GetComponent<Rigidbody2D>(); }
    _rigidbody2D.mass = _currentStats.weight;

    if (_currentStats.weight >= 40)
    {
      _rigidbody2D.mass = _currentStats.weight;
    }

    // Going through the setter fires the health events. A max health of zero kills at once, and
    // while invincible the write is skipped.
    CurrentHealth = _currentStats.maxHealth;
  }

  public void TransformToChampion() {
    isChampion = true;
    // Init runs again in full, so modifiers are cleared and health refills to the champion
    // maximum.
    Init(_name);
  }

  [ContextMenu("Die")]
  public virtual void Die()
  {
    Enemy enemy = this.gameObject.GetComponent<Enemy>();

    // Breakable objects are kept out of the kill statistics. The room notification below checks
    // the behaviour type instead.
    if (!(enemy is BreakableObject))
    {
      Platform.Achievements.AddToStatValue("ENEMIES_KILLED", 1);

      if (enemy.enemyRoom != null)
      {
        switch (enemy.enemyRoom.roomInfo.culture)
        {
          case ItemMaster.Culture.Golem:
            Platform.Achievements.AddToStatValue("GOLEM_ENEMIES_KILLED_NUM", 1);
            break;
          case ItemMaster.Culture.Forest:
            Platform.Achievements.AddToStatValue("FOREST_ENEMIES_KILLED_NUM", 1);
            break;
          case ItemMaster.Culture.Desert:
            Platform.Achievements.AddToStatValue("DESERT_ENEMIES_KILLED_NUM", 1);
            break;
          case ItemMaster.Culture.Tech:
            Platform.Achievements.AddToStatValue("TECH_ENEMIES_KILLED_NUM", 1);
            break;
          default:
            break;
        }
      }
    }

    if (enemy != null && enemy.enemyRoom != null && !(enemy.enemyBehaviour is BreakableObjectBehaviour))
      enemy.enemyRoom.EnemyDefeated(enemy);
  }


  [ContextMenu("Die1000Times")]
  public void KillEnemy1000Times() {
    int timesKilled = 0;
    // Calls Die directly, bypassing health and OnDeath, so statistics and room notifications
    // repeat 1000 times.
    while (timesKilled < 1000) {
      Die();
      timesKilled++;
    }
  }


  public void AddModificator(string key, EnemyStatModificator mod) {
    EnemyStatModificator statMod;
    // Only the first add of a key applies its stats. Example: adding "slow" twice applies it once
    // with count 2, and one removal keeps it at count 1.
    if (!_modificators.TryGetValue(key, out statMod)) {
      InternalAddModificator(mod);
      _modificators.Add(key, mod);
      statMod = mod;
    }
      
    statMod.Increment();
  }

  public void RemoveModificator(string key) {    
    EnemyStatModificator statMod;
    if (_modificators.TryGetValue(key, out statMod)) {
      // Stats are reverted only when the last holder of the key removes it. The entry is then
      // dropped from the dictionary, so a later add with the same key reapplies stats.
      if (statMod.Decrement() == 0) {
        InternalRemoveModificator(statMod);
        _modificators.Remove(key);
      }
    }
  }

  private void InternalRemoveModificator(EnemyStatModificator mod) {
      _currentStats.size -= mod.size;
      _currentStats.speed -= mod.speed;
      _currentStats.strength -= mod.strength;
      _currentStats.weight -= mod.weight;
      _currentStats.maxHealth -= mod.maxHealth;
      _rigidbody2D.mass = _currentStats.weight;
      // The size change is tweened over one second.
      transform.DOScale(_currentStats.size, 1);
  }

  private void InternalAddModificator(EnemyStatModificator mod) {
    float oldMaxHealth = this.maxHealth;

    _currentStats.size += mod.size;
    _currentStats.speed += mod.speed;
    _currentStats.strength += mod.strength;
    _currentStats.weight += mod.weight;
    _currentStats.maxHealth += mod.maxHealth;

    // Recalculate health based on ratios
    if (oldMaxHealth != maxHealth) {
      // A lower max health scales current health down by the same fraction, e.g. max 100 to 50
      // halves it; a higher max leaves it unchanged.
      float healthMod = Mathf.Min(1, maxHealth/oldMaxHealth);
      _currentHealth *= healthMod;
    }
    // Mass follows the new weight.
    _rigidbody2D.mass = _currentStats.weight;
    transform.DOScale(_currentStats.size, 1);
  }

  

}

[Serializable]
public class EnemyStatModificator
{
  public float size;
  public Color tint;
  public float maxHealth;
  public float speed;
  public float strength;
  public float defense;
  public float weight;
  public float shieldPushForce;
  public bool isModifiedByFloor = true;

  /// <summary>
  /// Holders of the key count on the instance first stored in the dictionary.
  /// </summary>
  int _timesAdded = 0;
  /// <summary>
  /// Creates an empty modificator
  /// </summary>
  public EnemyStatModificator()
  {
    size = 0;
    tint = Color.white;
    maxHealth = 0;
    speed = 0;
    strength = 0;
    defense = 0;
    weight = 0;
  }

  /// <summary>
  /// Copies the effects of the provided modificator
  /// </summary>
  public EnemyStatModificator(EnemyStatModificator other) {
    // A null source leaves every field at its default: numbers 0, tint all zeros,
    // isModifiedByFloor true.
    if (other != null)
    {
      this.size = other.size;
      this.tint = other.tint;
      this.isModifiedByFloor = other.isModifiedByFloor;
      this.maxHealth = other.maxHealth;
      this.speed = other.speed;
      this.strength = other.strength;
      this.defense = other.defense;
      this.weight = other.weight;
      this.shieldPushForce = other.shieldPushForce;
    }
  }

  /// <summary>
  /// Returns the count after the change. Decrement reaching 0 triggers removal.
  /// </summary>
  public int Increment() { return _timesAdded += 1;}
  public int Decrement() { return _timesAdded -= 1;}
}
