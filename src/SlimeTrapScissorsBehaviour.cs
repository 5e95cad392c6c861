/*
 * Scissors half of a slime trap pair. Each frame, when it is paired and the hero is within 60
 * units while the paired trap is not attacking, it fires its own Attacking trigger, makes the trap
 * attack and plays the blades sound. Its public setters let its animation states drive the paired
 * trap's state.
 */
using UnityEngine;

public class SlimeTrapScissorsBehaviour : MonoBehaviour {
	/////////////////////////////////////////////////////////////////////
	/*VARIABLES*/
	/////////////////////////////////////////////////////////////////////
	
	public SlimeTrapBehaviour pairedSlimeTrapSlime;
    /// <summary>
    /// The hero's distance, in world units, at which the blades fire.
    /// </summary>
    private float attackDistance = 60;

    /////////////////////////////////////////////////////////////////////
	/*METHODS*/
	/////////////////////////////////////////////////////////////////////
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Until the trap's state becomes Attacking, this fires again on each frame that the hero
        // stays in range.
        if (pairedSlimeTrapSlime != null && Vector2.Distance(transform.position, HeroMerchant.Instance.transform.position) <= attackDistance && pairedSlimeTrapSlime.enemyState != EnemyBehaviour.EnemyState.Attacking) {
            GetComponent<Animator>().SetTrigger("Attacking");
            pairedSlimeTrapSlime.AttackPlayer();
            DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_slimetrap_blades");
        }
    }

    // Invoked by animation do not delete it!
    public void OnEnemydead() {
    }

    // Invoked by animation do not delete it!
    public void SetSlimeAttackingState() {
        // Does nothing when the trap has been unpaired or destroyed.
        if (pairedSlimeTrapSlime != null) {
            pairedSlimeTrapSlime.enemyState = EnemyBehaviour.EnemyState.Attacking;
        }
    }

    public void SetSlimeIdleState() {
        if (pairedSlimeTrapSlime != null) {
            pairedSlimeTrapSlime.enemyState = EnemyBehaviour.EnemyState.Idle;
        }
    }
}
