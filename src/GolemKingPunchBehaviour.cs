/*
 * Drives one rocket punch: PlayPunchAnimationAfterTime makes the rock reference chase the hero
 * while the shadow grows, then PlaySpriteCrashAnimation freezes it and triggers the crash. The
 * other public methods handle the collider, camera shake, crack, sound and recovery, with
 * PlayRecoverPunchAnimation shrinking the shadow again. The child orderer's depth offset is
 * tweened between -824 and -24 to follow the fall and the rise.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class GolemKingPunchBehaviour : MonoBehaviour
{
    public BoxCollider2D spaceCollider;

    public SpriteRenderer punchShadow;
    public ParticleSystem dustExplosion;

    public GolemKingBoss GolemKing;

    public GameObject punchCrack;
    public GameObject rockPunchReference;

    private SpriteDepthOrderRender orderer;

    public float speed = 500;

    private Animator golemPunchAnimator;

    private Transform heroMerchanTransform;
    /// <summary>
    /// While true, Update restarts the chase tween every frame.
    /// </summary>
    private bool seekPlayer = false;

    Tweener shadowSizeAnim, shadowPositionAnim;

    void Awake()
    {
        golemPunchAnimator = gameObject.GetComponent<Animator>();
        heroMerchanTransform = HeroMerchant.Instance.transform;
        orderer = GetComponentInChildren<SpriteDepthOrderRender>();
        DisableSpaceCollider();
    }

    void Update()
    {
        if(seekPlayer)
        {
            shadowPositionAnim.Pause();
            // The old tween is paused before each new DOMove so only one chase runs; speed-based
            // means speed is units per second, and snapping rounds positions to whole units.
            shadowPositionAnim = rockPunchReference.transform.DOMove(heroMerchanTransform.position, speed, true).SetSpeedBased(true).SetUpdate(false);
        }
    }

    public void SpawnParticleEffect()
    {
        if (dustExplosion)
        {
            dustExplosion.Play();
        }
    }

    public void RumbleCamera()
    {
        this.GolemKing.RumbleCamera();

        //Vibrate
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemKingAttackVibrationIntensity"),
                                                                    Constants.GetFloat("golemKingAttackVibrationDuration"));
    }

    [ContextMenu("PlayPunchAnimation")]
    public void PlayPunchAnimationAfterTime(float time = 1.6f)
    {
        rockPunchReference.SetActive(true);
        seekPlayer = true;
        // The crash fires after time while the shadow scales over 1.2 times as long; with the
        // default 1.6 the crash comes at 1.6 s and full shadow size at 1.92 s.
        Invoke("PlaySpriteCrashAnimation", time);

        shadowSizeAnim.Pause();
        punchShadow.transform.localScale = new Vector3(0.1f, 0.1f, 1);
        orderer.offset = -824;
        shadowSizeAnim = punchShadow.transform.DOScale(new Vector3(1, 1), time * 1.2f).SetUpdate(false);
        DOTween.To(() => orderer.offset, x => orderer.offset = x, -24, time).SetUpdate(false);
        orderer.offset = -824;
        shadowSizeAnim.SetEase(Ease.InExpo);
    }

    public void PlaySpriteCrashAnimation()
    {
        // Clearing seekPlayer and pausing the move tween freezes the rock reference where it
        // stands when the crash triggers.
        seekPlayer = false;
        shadowPositionAnim.Pause();
        golemPunchAnimator.SetTrigger("Crash");
    }

    public void SpawnCrack()
    {
        GameObject crack = Instantiate(punchCrack, this.transform.position, Quaternion.identity) as GameObject;
        // A roll above 0.5 mirrors the crack, giving about even odds of either facing.
        crack.transform.localScale = new Vector3(Random.Range(0f, 1f) > 0.5f ? 1 : -1, 1, 1);
        crack.transform.parent = GolemKing.transform;
    }

    [ContextMenu("PlayRecoverAnimation")]
    public void PLayRecoverPunchAnimationWithFixedTime()
    {
        PlayRecoverPunchAnimation(0.5f);
    }

    private Tweener PlayRecoverPunchAnimation(float recoverDuration)
    {
        shadowSizeAnim.Pause();

        // Shrinks the shadow to zero and sends the depth offset back to -824 over the same
        // duration; the tween returned is the size one.
        shadowSizeAnim = punchShadow.transform.DOScale(new Vector3(0f, 0f), recoverDuration).SetUpdate(false);
        DOTween.To(() => orderer.offset, x => orderer.offset = x, -824, recoverDuration).SetUpdate(false);
        shadowSizeAnim.SetEase(Ease.InExpo);

        return shadowSizeAnim;
    }

    public void RecoverAnimationFinished()
    {
        this.GolemKing.OnRecoverRocketPunch();
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // Contact damages the player only while the boss lives, using the boss's strength.
        if (other.gameObject.tag == "Player" && GolemKing.enemy.enemyStats.isAlive) 
        {
            HeroMerchant.Instance.DealDamageToPlayer(this.GolemKing.enemy.enemyStats.strength, this.GolemKing.enemy.name);
        }
    }

    public void EnableSpaceCollider()
    {
        spaceCollider.enabled = true;
        // The shake direction is a random unit vector, so each impact shakes differently.
        CameraManager.Instance.Rumble(Constants.GetFloat("golemKingPunchShakeTime"),
                                      Constants.GetFloat("golemKingRockShakeForce"),
                                      Random.insideUnitSphere.normalized,
                                      Constants.GetInt("golemKingAttacksShakeVibration"));
       
    }

    public void DisableSpaceCollider()
    {
        spaceCollider.enabled = false;
    }

    public void DestroyPunch()
    {
        // Destroys the parent object, which also removes this punch and every other child under
        // it.
        Destroy(transform.parent.gameObject);
    }
    public void PlayPunchCrashSound()
    {
        MasterAudio.PlaySound("golem_dungeon_king_golem_handcrash");
    }

}
