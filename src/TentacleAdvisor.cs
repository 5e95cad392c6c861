/*
 * Passes its own Animator to ActivateSpawn, so the boss knows which tentacle is ready.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class TentacleAdvisor : MonoBehaviour {
    public GizmoPhase2Boss boss;
    Animator anim;

    // Use this for initialization
    void Start () {
        anim = GetComponent<Animator>();
    }

    public void ActivateSpawner()
    {
        boss.ActivateSpawn(anim);
    }
}
