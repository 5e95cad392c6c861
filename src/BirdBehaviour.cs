/*
 * Drives an ambient bird through a weighted random chain of animator states. Start assigns a
 * random controller from posibleBirds and enters Stay. Each OnAnimationEnd call then picks the
 * next state from weight, which is indexed by the state enum's order. Entering FlyBegin starts a
 * DOTween move toward a jittered path point, and that tween's completion forces FlyEnd, so the
 * airborne states repeat until the bird lands. A tree hit within 100 units forces FlyBegin through
 * a static event that Start subscribes to and OnDestroy removes.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using DG.Tweening;

public class BirdBehaviour : MonoBehaviour
{
    public enum state
    {
        Stay,
        Turn,
        Tweet,
        Special,
        Special2,
        FlyBegin,
        FlyStatic,
        FlyFlap,
        FlyEnd
    }

    public bool canMove = false;
    public bool isActive = false;
    public int[] weight = new int[9];
    public bool isFlying = false;
    public AnimatorOverrideController[] posibleBirds;
    public float timeSpeedFraction;
    public float stopDistance;
    public float areaDistance;

    public state currentState;
    int currentStateIndex = 0;

    public List<Vector2> path;
    float areaDistanceHalf = 0;

    Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        areaDistanceHalf = areaDistance / 2f;
        // Flight needs at least one path point. With the fly weights zeroed, ChangeFly sums to 0,
        // and Unity's integer Random.Range(0, 0) returns 0, which selects FlyStatic.
        canMove = canMove && path.Count > 0;
        if (!canMove)
        {
            weight[(int)state.FlyBegin] = 0;
            weight[(int)state.FlyStatic] = 0;
            weight[(int)state.FlyFlap] = 0;
        }

        weight[8] = 0;

        animator = gameObject.GetComponent<Animator>();
        animator.runtimeAnimatorController = posibleBirds[Random.Range(0, posibleBirds.Length)];
        Activate();

        TreeBehaviour.OnTreeBeingHit += TreeBeingHit;
    }

    private void OnDestroy() {
        TreeBehaviour.OnTreeBeingHit -= TreeBeingHit;
    }

    void TreeBeingHit(TreeBehaviour tree) {
        if(path.Count > 0 && Vector3.Distance(tree.transform.position, transform.position) < 100) {
            animator.ResetTrigger("change");
            GoToState((int)state.FlyBegin);
        }
    }
    void StartFlying()
    {
        isFlying = true;

        // Draws from 0..Count-2 and raises any draw at or above the current index by one, so the
        // current point is skipped: with 4 points and index 1, draws 0, 1, 2 become 0, 2, 3. A
        // single point always gives index 0.
        var nextIndex = Random.Range(0, path.Count - 1);
        currentStateIndex = path.Count > 1 ? (nextIndex >= currentStateIndex ? ++nextIndex : nextIndex) : 0;

        // Shifts the target by up to half of areaDistance on each axis, within a square around the
        // path point.
        Vector3 nextPoint = path[currentStateIndex] + new Vector2(Random.Range(0, areaDistance) - areaDistanceHalf, Random.Range(0, areaDistance) - areaDistanceHalf);
        transform.DOKill();
        // Duration is distance times timeSpeedFraction, so 50 units at 0.1 take 5 s. DOKill stops
        // an earlier flight first, so its OnComplete cannot land the bird early.
        transform.DOMove(nextPoint, Vector3.Distance(nextPoint, transform.position) * timeSpeedFraction, true).SetUpdate(false).SetEase(Ease.OutSine).OnComplete(StopFlying);

        Vector3 direction = (nextPoint - transform.position).normalized;
        // Faces the sprite along the travel direction; Mathf.Sign treats 0 as positive.
        transform.localScale = new Vector3((Mathf.Sign(direction.x)), 1, 1);
    }

    void StopFlying()
    {
        isFlying = false;
        GoToState((int)state.FlyEnd);
    }

    void ChangeFly()
    {
        int upperBoundary = 0;
        for (int i = (int)state.FlyStatic; i < (int)state.FlyEnd; i++)
        {
            upperBoundary += weight[i];
        }

        int rnd = Random.Range(0, upperBoundary);
        int choosenState = (int)state.FlyStatic;

        // Subtracts weights in order while the draw stays positive and remembers the last index. A
        // draw of 0 skips the loop and keeps FlyStatic.
        for (int i = (int)state.FlyStatic; i < (int)state.FlyEnd && rnd > 0; i++)
        {
            rnd -= weight[i];
            choosenState = i;
        }

        GoToState(choosenState);
    }

    void ChangeStatic()
    {
        int upperBoundary = 0;
        // FlyBegin ends this range only when canMove, so a bird without a path never takes off
        // from here.
        for (int i = 0; i < (canMove ? (int)state.FlyStatic : (int)state.FlyBegin); i++)
        {
            upperBoundary += weight[i];
        }

        int rnd = Random.Range(0, upperBoundary);
        int choosenState = 0;

        // With Stay 3 and Turn 2, a draw of 4 drops to 1 after Stay and to -1 after Turn, so Turn
        // is chosen.
        for (int i = 0; i < (canMove ? (int)state.FlyStatic : (int)state.FlyBegin) && rnd > 0; i++)
        {
            rnd -= weight[i];
            choosenState = i;
        }

        GoToState(choosenState);
    }

    void GoToState(int choosenState)
    {
        currentState = (state)choosenState;

        // The move tween is started before the animator is told to change.
        if (currentState == state.FlyBegin)
        {
            StartFlying();
        }

        animator.SetInteger("state", choosenState);
        animator.SetTrigger("change");
    }

    public void OnAnimationEnd()
    {
        // While isActive is false, finished animations no longer advance the state.
        if (isActive)
        {
            switch (currentState)
            {
                case state.Stay:
                    ChangeStatic();
                    break;
                case state.Turn:
                    ChangeStatic();
                    break;
                case state.Tweet:
                    ChangeStatic();
                    break;
                case state.Special:
                    ChangeStatic();
                    break;
                case state.Special2:
                    ChangeStatic();
                    break;
                case state.FlyBegin:
                    GoToState((int)state.FlyStatic);
                    break;
                case state.FlyStatic:
                    ChangeFly();
                    break;
                case state.FlyFlap:
                    ChangeFly();
                    break;
                case state.FlyEnd:
                    GoToState((int)state.Stay);
                    break;
            }
        }
    }

    void Activate()
    {
        isActive = true;
        GoToState((int)state.Stay);
    }

    void Deactivate()
    {
        isActive = false;
    }

    public void PlaySound()
    {
        // Nothing plays while isWillInShop is set. Only Tweet and the three airborne states play a
        // sound.
        if (!ShopManager.Instance.isWillInShop) {
            switch (currentState) {
                case state.Stay:
                    break;
                case state.Turn:
                    break;
                case state.Tweet:
                    MasterAudio.PlaySound("town_bird_sing_ambient");
                    break;
                case state.Special:
                    break;
                case state.Special2:
                    break;
                case state.FlyBegin:
                    MasterAudio.PlaySound("town_bird_wing_ambient");
                    break;
                case state.FlyStatic:
                    MasterAudio.PlaySound("town_bird_wing_ambient");
                    break;
                case state.FlyFlap:
                    MasterAudio.PlaySound("town_bird_wing_ambient");
                    break;
                case state.FlyEnd:
                    break;
            }
        }
    }
}
