/*
 * Runs one falling rock of the boss's rock attack. Show resets it to its start position,
 * PlayFallAnimation drops it to local Y 0 and opens a brief damage window at landing, and
 * PlayRecoverRockAnimation lifts it back up. DestroyRock plays the break animation and, if
 * EnableEnemy flagged the rock, spawns at most one random enemy there; Hide clears that flag.
 * Depth offset and shadow scale are tweened alongside to suggest height.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class RockMovement
{
    public int rowsToIgnore = 0;
    public bool aimAtWill = false;
    public bool random = false;
    public int numOfRocksPerLine = 5;
    public int numOfLineRocks = 21;
    public float spreadRadius = 180; 
    public int radius = 500;
}

public class GolemKingRockBehaviour : MonoBehaviour
{

    public CircleCollider2D spaceCollider;
    public SpriteRenderer rock, RockShadow;
    public Enemy GolemKing;
    public List<Enemy> RandomEnemyPrefabs;
    public List<Sprite> RandomRockSprites;
    public GolemKingSlimeTrap slimeTrapPrefab;
    public bool isEnemyRock = true;
    public float slimeInRockProb;

    public bool isActive;

    /// <summary>
    /// Gates player damage: set by Enable, cleared after a hit, at the end of a fall, or by
    /// Disable.
    /// </summary>
    private bool isSpaceColliderDamageEnabled;
    private Animator rockDestructionAnimator;
    /// <summary>
    /// Local position recorded in Start; Show and PlayFallAnimation return the rock here before
    /// moving it.
    /// </summary>
    private Vector3 StartPosition;
    private bool hasEnemy;
    private GameObject enemySpawn;
    private SpriteDepthOrderRender orderer;

    void Start()
    {
        RockShadow.transform.localScale = Vector3.one * 0.5f;
        StartPosition = this.transform.localPosition;
        rockDestructionAnimator = GetComponent<Animator>();
        orderer = GetComponentInChildren<SpriteDepthOrderRender>();
        // The sprite is chosen once, in Start, not on each Show.
        rock.sprite = RandomRockSprites.GetRandom();

    }

    public void SpawnSlime()
    {
        if (Random.Range(0f, 1f) < slimeInRockProb) {
            
        }
    }

    public void PlayRockAnimationAfterTime(float time)
    {
        Invoke("PLayRockAnimationWithFixedDuration", time);
    }

    public void PLayRockAnimationWithFixedDuration()
    {
        isActive = true;
        rockDestructionAnimator.SetTrigger("Fall");
        float shadowSizeDuration = 0.4f;

        if (orderer)
        {
            orderer.offset = -824;
        }

        if(rock)
        {
            rock.sortingLayerName = "Default";
        }

        if (orderer)
        {
            // Depth offset climbs from -824 to -24 over 0.4 s while the shadow, delayed by the
            // same 0.4 s, grows to full size between 0.4 and 0.8 s.
            DOTween.To(() => orderer.offset, 
                       x => orderer.offset = x, -24, shadowSizeDuration)
                       .SetUpdate(false)
                       .OnComplete(() => {
                       });
        }

        Tweener shadowSizeAnim = RockShadow.transform.DOScale(Vector3.one, shadowSizeDuration).SetUpdate(false).SetDelay(shadowSizeDuration);
        shadowSizeAnim.SetEase(Ease.InExpo);
    }
 

    public Tweener PlayFallAnimation(float fallduration)
    {
        this.transform.localPosition = StartPosition;
        Tweener fallTween = this.gameObject.transform
                                .DOLocalMoveY(0, fallduration, false).SetUpdate(false);
        fallTween.SetEase(Ease.InExpo);
        // With fallduration 1, Enable runs at 0.999 s and DisableRockDamage at 1 s, so damage is
        // live only around the landing instant; a rock carrying an enemy is destroyed at 0.995 s,
        // before Enable.
        Invoke("Enable", fallduration * 0.999f);
        Invoke("DisableRockDamage", fallduration);
        if (hasEnemy)
        {
            Invoke("DestroyRock", fallduration * 0.995f);
        }
        return fallTween;
    }

    [ContextMenu("PlayRecoverAnimation")]
    public void PLayRecoverAnimationWithFixedTime()
    {
    }

    public Tweener PlayRecoverRockAnimation(float recoverDuration)
    {
        CancelInvoke("EnableRockDamage");
        CancelInvoke("EnableSpaceCollider");

        // Rises to local Y 200 with InBack easing, which dips slightly before lifting; the shadow
        // shrinks to half over a third longer, e.g. a 0.6 s rise with a 0.8 s shrink.
        Tweener rockUpAnim = this.gameObject.transform
                                    .DOLocalMoveY(200, recoverDuration, false).SetUpdate(false);
        rockUpAnim.SetEase(Ease.InBack);

        Tweener shadowSizeAnim = RockShadow.transform.DOScale(Vector3.one * 0.5f, recoverDuration + recoverDuration / 3).SetUpdate(false);
        shadowSizeAnim.SetEase(Ease.InExpo);

        return rockUpAnim;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // Damage is switched off after the first player contact, even when the boss is dead, so
        // one fall hurts at most once.
        if (other.gameObject.tag == "Player" && isSpaceColliderDamageEnabled)
        {
            if (GolemKing.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(GolemKing.enemyStats.strength, GolemKing.name);
            }
            DisableRockDamage();
        }

        if((other.gameObject.tag == "HardEnemy" || other.gameObject.tag == "SoftEnemy"))
        {

        }
    }

    public void Show()
    {
        transform.localPosition = StartPosition;

        rock.enabled = true;
        RockShadow.enabled = true;
        // Clearing leftover Destroy and Fall triggers keeps a stale one from firing right after
        // Enable.
        rockDestructionAnimator.ResetTrigger("Destroy");
        rockDestructionAnimator.ResetTrigger("Fall");
        rockDestructionAnimator.SetTrigger("Enable");
    }

    public void Hide()
    {
        isActive = false;
        // Fetches the Animator when Hide runs before Start has cached it.
        if (rockDestructionAnimator != (Animator)null) 
        {
            rockDestructionAnimator.ResetTrigger("Enable");
        }
        else {
            rockDestructionAnimator = GetComponent<Animator>();
            rockDestructionAnimator.ResetTrigger("Enable");
        }
        rock.enabled = false;
        RockShadow.enabled = false;
        DisableEnemy();
    }

    public void Enable()
    {
        spaceCollider.enabled = true;
        isSpaceColliderDamageEnabled = true;
    }

    public void Disable()
    {
        spaceCollider.enabled = false;
        isSpaceColliderDamageEnabled = false;
    }

    public void DisableRockDamage() {
        isSpaceColliderDamageEnabled = false;
    }

    public void EnableEnemy()
    {
        this.hasEnemy = true;
    }

    public void SpawnEnemy()
    {
        // At most one live spawn per rock at a time.
        if (enemySpawn == null)
        {
            var prefab = RandomEnemyPrefabs.GetRandom().gameObject;
            this.enemySpawn = Instantiate(prefab, this.transform.parent.position, Quaternion.identity);
            
            Enemy spawnedEnemy = this.enemySpawn.GetComponent<Enemy>();
            spawnedEnemy.Init(prefab.name);
            spawnedEnemy.enemyBehaviour.StartTargetingPlayer();
            // spawnedEnemy sits on the same object as enemySpawn, so the SetParent below replaces
            // this room parent with the rock's grandparent, and the position is then moved onto
            // the rock.
            spawnedEnemy.transform.parent = this.GolemKing.enemyRoom.transform;
            enemySpawn.transform.SetParent(transform.parent.parent);
            enemySpawn.transform.position = this.transform.position;
        }
    }

    public void DisableEnemy()
    {
        this.hasEnemy = false;
    }

    [ContextMenu("DestroyRock")]
    public void DestroyRock()
    {
        isActive = false;
        rockDestructionAnimator.SetTrigger("Destroy");
       
        // Depth offset drops back to -824 and the shadow returns to half size over 0.2 s.
        DOTween.To(() => orderer.offset, 
                   x => orderer.offset = x, -824, 0.2f)
                   .SetUpdate(false);

        Tweener shadowSizeAnim = RockShadow.transform.DOScale(Vector3.one * 0.5f, 0.2f).SetUpdate(false);
        shadowSizeAnim.SetEase(Ease.InExpo);

        if (hasEnemy)
        {
            SpawnEnemy();
        }
    }

    public void DestroyRockOnBossDead()
    {
        // Unlike DestroyRock, removes any spawned enemy and leaves depth and shadow untweened.
        if(enemySpawn != null)
        {
            Destroy(enemySpawn);
        }
        isActive = false;
        rockDestructionAnimator.SetTrigger("Destroy");
    }

    public void DestroyRock(float timeToDestroy)
    {
        // Delays the parameterless DestroyRock by timeToDestroy seconds.
        Invoke("DestroyRock", timeToDestroy);
    }
}
