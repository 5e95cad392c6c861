/*
 * Toggles an animator between ToOff and ToOn triggers forever, waiting a random time of 2 seconds
 * up to maxTimeOn or maxTimeOff.
 */
using UnityEngine;

public class LightsRandomAnimationBehaviour : MonoBehaviour {
    public Animator animator;
    public float maxTimeOn = 5f;
    public float maxTimeOff = 5f;
    private bool isOn = true;
    // Use this for initialization
    void Start () {
        if (isOn) {
            Invoke("ToOff", Random.Range(2f, maxTimeOn));
        }
    }

    void ToOff() {
        // The next switch is scheduled before the trigger, so the cycle keeps running while the
        // animator's object is inactive.
        Invoke("ToOn", Random.Range(2f, maxTimeOff));
        if (animator.gameObject.activeInHierarchy) {
            animator.SetTrigger("ToOff");
        }
    }

    void ToOn() {
        Invoke("ToOff", Random.Range(2f, maxTimeOn));
        if (animator.gameObject.activeInHierarchy) {
            animator.SetTrigger("ToOn");
        }
    }
}
