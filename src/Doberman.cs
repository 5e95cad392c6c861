/*
 * Moves a dog in random hops while bit 2 of the game slot's culturesDefeated is set, and destroys
 * it otherwise. Each hop box-casts in a random direction and stops short of anything on the
 * boundary, ground-enemy or water layers. It then either tweens there and schedules the next hop
 * in 10 s, or retries in 0.2 s. Interacting makes it bark and pauses wandering for 10 s.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;

public class Doberman : MonoBehaviour, IActionable {

    private Animator animator;

    private Vector3 direction;

    // Start is called before the first frame update
    void Start()
    {
        // Mathf.Pow(2, 2) is 4, so this tests bit 2 alone.
        if((GameManager.Instance.currentGameSlot.culturesDefeated & (int)Mathf.Pow(2, 2)) > 0) {
            animator = GetComponent<Animator>();
            Invoke("TakeAMovement", 0.5f);
        }
        else {
            Destroy(this.gameObject);
        }
    }

    private void TakeAMovement() {
        transform.DOKill();
        // Killing the tween and pending invokes first keeps a single movement chain alive.
        CancelInvoke("TakeAMovement");

        float movementSpeed = 20f;
        float obstacleRange = 32f;
        // insideUnitCircle is not normalized, so the unobstructed target lies at most 100 units
        // away and can be much closer.
        Vector3 smallDirection = Random.insideUnitCircle;
        LayerMask mask = (LayerMask) ((1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("GroundEnemy")) | (1 << LayerMask.NameToLayer("Water")));
        // Sweeps a 16 by 16 box up to 100 units along the direction.
        RaycastHit2D hit = Physics2D.BoxCast(transform.position, Vector2.one * obstacleRange / 2f, 0f, smallDirection, 100, mask);
        Vector2 nextPosition = (Vector2) (transform.position + smallDirection * 100f);

        if (hit.collider != null) {
            // Puts the target on the line to the hit, 32 units short of it: a hit 80 units away
            // gives a 48-unit hop.
            nextPosition = (Vector2) ((Vector3) hit.point - transform.position).normalized * (Vector3.Distance(hit.point, transform.position) - obstacleRange) + (Vector2) transform.position;
        }

        float distance = Vector3.Distance(nextPosition, transform.position);
        // Hops of 64 units or less are retried in 0.2 s. With a hit, that covers any obstacle
        // within 96 units.
        if(distance > obstacleRange * 2) {
            animator.SetBool("isMoving", true);
            // At 20 units per second, a 100-unit hop takes 5 s.
            transform.DOMove(nextPosition, distance / movementSpeed).SetUpdate(false).OnComplete(() => {
                animator.SetBool("isMoving", false);
            }).SetEase(Ease.Linear);

            this.direction = smallDirection;
            LookToDirection();
            Invoke("TakeAMovement", 10f);
        }else {
            Invoke("TakeAMovement", 0.2f);
        }
    }

    public void OnWillInteract() {
        animator.SetTrigger("Bark");
        // DOKill does not run OnComplete, so isMoving is cleared here.
        animator.SetBool("isMoving", false);
        transform.DOKill();
        CancelInvoke("TakeAMovement");
        Invoke("TakeAMovement", 10f);
    }

    public void PlayBarkSound() {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("town_dog_barking");
    }

    private void LookToDirection() {
        // True when the horizontal component is larger. Exact ties fall to up or down, and y equal
        // to 0 there goes down.
        bool isYAxis = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);

        if (isYAxis) {
            if (direction.x >= 0) {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", true);
                animator.SetBool("directionLeft", false);
            } else {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", true);
            }
        } else {
            if (direction.y > 0) {
                animator.SetBool("directionUp", true);
                animator.SetBool("directionDown", false);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", false);
            } else {
                animator.SetBool("directionUp", false);
                animator.SetBool("directionDown", true);
                animator.SetBool("directionRight", false);
                animator.SetBool("directionLeft", false);
            }
        }
    }

    public bool IsInstantActionBlocked() {
        return false;
    }

    public string GetInstantActionText() {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText() {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked() {
        return true;
    }
}
