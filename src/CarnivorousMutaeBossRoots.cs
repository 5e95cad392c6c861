/*
 * Handles one root instance. Start picks a random animation variant and horizontal flip. Attack
 * triggers Emerge and, unless disappearOnEvent is set, schedules Disappear after disappearTime.
 * AttackEnded destroys the object. With disappearOnEvent set, Start triggers Emerge itself, and a
 * call to Disappear from elsewhere (such as DisappearAfterTime) must end the root.
 */
using UnityEngine;

public class CarnivorousMutaeBossRoots : MonoBehaviour {


    public Animator animator;

    public bool disappearOnEvent;

    public float disappearTime = 1.5f;
    public float damageOnHit = 5f;
    bool isDamageEnabled = true;

	// Use this for initialization
	void Start () {
        if (Random.Range(0f, 1f) > 0.5f)
        {
            animator.SetInteger("rootType", 0);
        }
        else
        {
            animator.SetInteger("rootType", 1);
        }

        if (disappearOnEvent)
        {
            animator.SetTrigger("Emerge");
        }

        // A random sign on the X scale mirrors the root half of the time.
        transform.localScale = new Vector3((Random.Range(0f, 1f) > 0.5f ? 1 : -1), 1, 1);
    }
    #region damage

    public void DissableDamage()
    {
        isDamageEnabled = false;
    }
    #endregion
    public void Attack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAttackVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAttackVibrationDuration"));
        animator.SetTrigger("Emerge");
        if (!disappearOnEvent)
        {
            Invoke("Disappear", disappearTime);
        }
    }

    public void DisappearAfterTime()
    {
        // Random 0.5–1 second delays stagger the roots so they do not vanish together.
        Invoke("Disappear", Random.Range(0.5f, 1f));
    }

    public void Disappear()
    {
        animator.SetTrigger("Disappear");
    }


    public void AttackEnded()
    {
        Destroy(gameObject);
    }
}
