/*
 * Shakes the tree when a tagged player weapon or projectile enters its trigger, at most once per
 * attack tick. Each accepted hit adds screen rumble, controller vibration and falling leaves. It
 * can also drop coins, up to a cap that resets whenever the time of day changes. Each accepted hit
 * is announced through a static event.
 */
using EvsaLin;
using UnityEngine;

public class TreeBehaviour : MonoBehaviour {

    public static System.Action<TreeBehaviour> OnTreeBeingHit;

    private Animator treeAnimator;
    public GameObject fallingLeaves;
    private float timesTreeHitDropped;
    private float radius = 32;
    private float lastTimeHit;

    // Use this for initialization
    void Start ()
    {
        treeAnimator = GetComponent<Animator>();
        ResetTree();
        TimeManagerV2.Instance.OnDayTimeChange += OnDayTimeChange;
    }

    void OnDayTimeChange(DayTime time)
    {
        ResetTree();
    }

    void ResetTree()
    {
        timesTreeHitDropped = 0;
        // Setting lastTimeHit to now means hits are ignored for one attack tick after start and
        // after each day-time change.
        lastTimeHit = Time.time;
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (lastTimeHit + Constants.GetFloat("attackTickTime") <= Time.time)
        {
            if (other.gameObject.tag.Equals("BigSword") || other.gameObject.tag.Equals("ShortSword") || other.gameObject.tag.Equals("PlayerProjectile") || other.gameObject.tag.Equals("Spear") || other.gameObject.tag.Equals("Gloves"))
            {
                treeAnimator.SetTrigger("Shake");
                CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultAttackScreenShakeValue"), (transform.position - other.transform.position).normalized);
                HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
                var leaves = Instantiate(fallingLeaves, transform.position, Quaternion.identity);
                leaves.transform.SetParent(transform);

                if (UnityEngine.Random.value > 0.5f)
                    leaves.GetComponent<SpriteRenderer>().flipX = true;

                leaves.transform.Reset();
                // The cap is checked only before a drop, and one drop adds 1 to 5 coins, so the
                // count can pass the cap: with a cap of 3 and 2 already dropped, a 5-coin drop
                // makes 7.
                if (timesTreeHitDropped < Constants.GetFloat("maxTimesTreeHitDropped") && UnityEngine.Random.value < Constants.GetFloat("treeDropItemProbability"))
                {
                    // The integer Random.Range excludes its upper bound, so this gives 1 to 5.
                    var t = UnityEngine.Random.Range(1, 6);
                    for (int i = 0; i < t; i++)
                    {
                        var coin = ItemDatabase.GetItemByName("Coin");
                        var item = ItemStack.Create(coin, 1);
                        // Each coin lands at a random point within radius 32 of the tree.
                        item.Drop(transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * radius, 30f);
                        timesTreeHitDropped++;
                    }
                    EvsaLin.Platforms.Platform.Achievements.AddToStatValue("MONEY_TREE_NUM", 1);
                }

                OnTreeBeingHit?.Invoke(this);
                lastTimeHit = Time.time;
            }
        }
    }

    void StartFollowingPlayerAgain()
    {
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.SetFollowTarget(null);
    }
}
