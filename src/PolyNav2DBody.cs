/*
 * Adapts a PolyNavAgent to the Body interface. MoveTo and Jump raise IsMoving and their completion
 * callbacks lower it, while each navigation start or waypoint reached raises the objective-change
 * notification with the agent's next point.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent))]
public class PolyNav2DBody : Body
{
    [SerializeField]
    private PolyNavAgent m_PolynavAgent;

    public override Vector3 Direction { get { return m_PolynavAgent.movingDirection; } }
    /// <summary>
    /// Reading gives the agent's current speed, but writing sets its maximum speed.
    /// </summary>
    public override float Speed { get { return m_PolynavAgent.currentSpeed; } set { m_PolynavAgent.maxSpeed = value; } }
    public override Vector3 Objective { get { return m_PolynavAgent.nextPoint;  }  }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, filling the serialized
    /// reference.
    /// </summary>
    private void Reset()
    {
        m_PolynavAgent = GetComponent<PolyNavAgent>();
    }

    private void Start()
    {
        m_PolynavAgent.OnNavigationStarted   += PolyNavAgent_OnNavigationStarted;
        m_PolynavAgent.OnNavigationPointReached += PolyNavAgent_OnNavigationPointReached;
    }

    private void PolyNavAgent_OnNavigationPointReached(Vector2 obj)
    {
        ThrowOnObjectiveChange(m_PolynavAgent.nextPoint);
    }

    private void PolyNavAgent_OnNavigationStarted()
    {
        ThrowOnObjectiveChange(m_PolynavAgent.nextPoint);
    }

    public override void MoveTo(Vector3 pos)
    {
        IsMoving = true;
        // IsMoving is raised before the request and lowered only when the agent's completion
        // callback runs, whatever its result flag.
        m_PolynavAgent.SetDestination(pos, (b)=> { IsMoving = false; });
    }

    public override void Stop()
    {
        m_PolynavAgent.Stop();
        IsMoving = false;
    }

    public override void Jump(float v)
    {
        IsMoving = true;
        // One jump in place of height v over 0.25 s, with IsMoving true for that span.
        transform.DOJump(transform.position, v, 1, .25f).OnComplete(()=> IsMoving = false );
    }




}
