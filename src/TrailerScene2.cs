/*
 * Scripts a town trailer shot with two scripted agents. Start parks the camera, locks the hero,
 * removes some town objects and one citizen near the second agent, and initializes both agents.
 * After 6 seconds it walks the first agent to willPoint1, then hides both agents and starts the
 * animator. OnSwordReceived brings both back with sword animator controllers and walks them away
 * while Update keeps the camera on their midpoint. It destroys the object 23 seconds later, and
 * OnDestroy restores the hero and debug panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrailerScene2 : MonoBehaviour
{
    public Transform willPoint1;
    public Transform willPoint2;

    public Transform tomoPoint2;

    public Transform cameraPoint;
    public Transform cameraPoint2;

    public RuntimeAnimatorController willSword;
    public RuntimeAnimatorController tomoSword;

    public DummyMind willMind;
    public DummyMind tomoMind;
    Agent willAgent;
    Agent tomoAgent;

    public Animator anim;

    bool isFollow;

    HeroMerchantController will;

    private void Start()
    {
        float timeForHeroMerchantAppears = 6;
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);

        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();

        TimeManagerV2.Instance.ChangeToMorning();
        CameraManager.Instance.SetTownArea();
        CameraManager.Instance.StopFollowingTarget();
        // Besides the short MoveTo, the camera position is set directly so it is at cameraPoint at
        // once.
        CameraManager.Instance.MoveTo(cameraPoint.position, 0.1f, false);
        CameraManager.Instance.transform.position = cameraPoint.position;

        var system = FindObjectOfType<AgentSystem>();

        Destroy(GameObject.Find("VillageOutdoors"));
        Destroy(GameObject.Find("Grandpa - Zenon"));

        willAgent = willMind.GetComponent<Agent>();
        // Each agent is registered with the scene's AgentSystem before its mind is initialized
        // with it.
        willAgent.Init(system, null, null);
        willMind.Init(willAgent);

        // Searches a 50 by 50 box around the second agent on the Citizen layer only; OverlapBox
        // returns a single collider, so at most one object is removed.
        var characterToRemove = Physics2D.OverlapBox(tomoMind.transform.position, Vector2.one * 50, 0f, 1 << LayerMask.NameToLayer("Citizen"));
        if (characterToRemove) Destroy(characterToRemove.gameObject);

        tomoAgent = tomoMind.GetComponent<Agent>();
        tomoAgent.Init(system, null, null);
        tomoMind.Init(tomoAgent);

        willAgent.GetComponent<DummyBody>().speed = 60;
        tomoAgent.GetComponent<DummyBody>().speed = 60;

        // After the delay the first agent walks to willPoint1, and only on arrival are both agents
        // hidden and the "start" trigger set.
        DOVirtual.DelayedCall(timeForHeroMerchantAppears, delegate
        {
            TutorialUtils.MoveAgentToNoPathfinding(willPoint1.position, willMind, delegate
            {
                tomoMind.gameObject.SetActive(false);
                willMind.gameObject.SetActive(false);
                anim.SetTrigger("start");
            });
        });

    }

    void Update()
    {
        // Once isFollow is set, the camera eases toward the midpoint of the two agents every frame
        // until this object is destroyed.
        if (isFollow)
        {
            CameraManager.Instance.MoveTo((tomoMind.transform.position + willMind.transform.position) * 0.5f, 3, false);
            return;
        }
    }

    public void OnSwordReceived()
    {
        // The sword controllers must be in place before the agents are reactivated, so they appear
        // with the new animations.
        tomoMind.GetComponent<Animator>().runtimeAnimatorController = tomoSword;
        willMind.GetComponent<Animator>().runtimeAnimatorController = willSword;

        tomoMind.gameObject.SetActive(true);
        willMind.gameObject.SetActive(true);

        isFollow = true;
        TutorialUtils.MoveAgentToNoPathfinding(willPoint2.position, willMind);
        // When the second agent reaches tomoPoint2, both are sent 1000 units to the right of their
        // second points.
        TutorialUtils.MoveAgentToNoPathfinding(tomoPoint2.position, tomoMind, delegate
        {
            TutorialUtils.MoveAgentToNoPathfinding(tomoPoint2.position + Vector3.right * 1000, tomoMind, delegate { });
            TutorialUtils.MoveAgentToNoPathfinding(willPoint2.position + Vector3.right * 1000, willMind, delegate { });
        });

        // Destruction comes 3 + 20 = 23 seconds after the sword is received.
        DOVirtual.DelayedCall(3, delegate
        {

            DOVirtual.DelayedCall(20, delegate
            {
                Destroy(gameObject);
            });

        });
    }

    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt();
        will.EnableMoveInput();
        // The hero reappears at the camera's opening point rather than where it was locked.
        will.TeleportTo(cameraPoint.position);
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Enable();
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(willPoint1.position, willPoint2.position);
        Gizmos.DrawLine(tomoMind.transform.position, tomoPoint2.transform.position);
    }
}
