/*
 * Drives a visitor's body animator and speech-bubble animator from its Body each frame. LateUpdate
 * sets the Moving flag, swaps between an idle and a walk material, and reduces the body's
 * direction to its dominant axis to set four facing flags. Facing can be pinned with LookTo(point,
 * true) or the OverrideFacing methods until StopOverridingFacing releases it. PlayBubbleAnimation
 * sets bubble animator parameters and records what was requested. Exit callbacks registered in
 * Start then send a BubbleAnimationEndedMessage to the visitor's own agent when the exiting state
 * matches that request.
 */
using UnityEngine;

public class VisitorAnimations : MonoBehaviour
{
    //Force not Dynamic Material
    Material idleMaterial;
    /// <summary>
    /// Both materials are built per component in Start and assigned through sharedMaterial, so
    /// switching between them each frame does not make the renderer instance a new material.
    /// </summary>
    Material walkMaterial;
    SpriteRenderer visitorRenderer;

    [SerializeField] Agent m_VisitorAgent;
    [SerializeField] Body m_VisitorBody;

    [SerializeField] Animator m_Animator;
    [SerializeField] Animator m_BubbleAnimator;
    [SerializeField] SMAnimatorHandler m_StateAdvisor;
    [SerializeField] SpriteRenderer m_BubbleSpriteRenderer;
    public SpriteDepthOrderRender depthOrderer;

    /// <summary>
    /// After LookTo or an override at most one flag is true; all four are false when LookTo gets
    /// the visitor's own position.
    /// </summary>
    bool _faceUp;
    bool _faceDown;
    bool _faceRight;
    bool _faceLeft;
    /// <summary>
    /// While true, neither LateUpdate nor objective changes recompute facing.
    /// </summary>
    bool _overrideFacing;
    /// <summary>
    /// Keeps the last non-zero snapped direction so a stopped visitor keeps facing the same way; it
    /// starts at zero, so facing flags stay all false until the first movement.
    /// </summary>
    Vector2 _lastDirection;
    /// <summary>
    /// Last animation asked of PlayBubbleAnimation; exit callbacks only send a message when their
    /// state matches it.
    /// </summary>
    BubbleAnimation _waitingFor;

    public SoundsVisitors m_Sounds;

    public bool IsOverrideingFacing { get { return _overrideFacing; } }

    /// <summary>
    /// Editor reset fills references from a fixed child layout: child 0 holds the depth orderer at
    /// child 0 and the bubble animator at child 2, whose child 0's child 1 has the bubble sprite; a
    /// different hierarchy throws here.
    /// </summary>
    void Reset()
    {
        m_VisitorAgent = GetComponent<Agent>();
        m_VisitorBody = GetComponent<Body>();
        m_Animator = GetComponent<Animator>();
        m_BubbleAnimator = transform.GetChild(0).GetChild(2).GetComponent<Animator>();
        m_StateAdvisor = m_BubbleAnimator.gameObject.GetOrAddComponent<SMAnimatorHandler>();
        m_BubbleSpriteRenderer = m_BubbleAnimator.transform.GetChild(0).GetChild(1).GetComponent<SpriteRenderer>();
        depthOrderer = transform.GetChild(0).GetChild(0).GetComponent<SpriteDepthOrderRender>();
        m_Sounds = gameObject.GetOrAddComponent<SoundsVisitors>();
    }

    public Vector2 Direction;
    public bool isFakeIdle = true;

    void Start()
    {
        m_VisitorBody.OnObjectiveChange += Body_OnObjectiveChange;

        // State names must match the bubble animator's states or the callbacks never fire.
        m_StateAdvisor.RegisterOnExit("TalkThinking", TalkThinking_OnExit);
        m_StateAdvisor.RegisterOnEnter("TalkThinking", TalkThinking_OnEnter);

        m_StateAdvisor.RegisterOnExit("TalkTooCheap", TalkTooCheap_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkCheap", TalkCheap_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkExpensive", TalkExpensive_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkTooExpensive", TalkTooExpensive_OnExit);
        m_StateAdvisor.RegisterOnExit("TalkAngry", TalkAngry_OnExit);

        m_StateAdvisor.RegisterOnExit("Warning", TalkWarning_OnExit);
        m_StateAdvisor.RegisterOnEnter("Warning", TalkWarning_OnEnter);

        m_StateAdvisor.RegisterOnExit("Waiting", TalkWaiting_OnExit);
        m_StateAdvisor.RegisterOnEnter("Waiting", TalkWaiting_OnEnter);

        if (!m_Sounds) { m_Sounds = gameObject.GetOrAddComponent<SoundsVisitors>(); }

        // The renderer comes from depthOrderer's object, so depthOrderer must be assigned before
        // Start runs.
        visitorRenderer = depthOrderer.GetComponent<SpriteRenderer>();
        idleMaterial = new Material(Shader.Find("Custom/FakeIdle"));
        walkMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
    }

    void Body_OnObjectiveChange(Vector3 obj)
    {
        // Turns the visitor toward a new objective unless facing is pinned.
        if(!_overrideFacing)LookTo(obj);
    }

    void LateUpdate()
    {
        SetVisitorValues();
    }

    void SetVisitorValues()
    {
        // Speeds of 0.1 or less count as standing still, here and in the material choice below.
        m_Animator.SetBool("Moving", (m_VisitorBody.Speed > 0.1f));

        if (isFakeIdle)
        {
            // With fake idle on, a standing visitor gets the FakeIdle shader material; otherwise
            // the walk material is kept regardless of speed.
            visitorRenderer.sharedMaterial = (m_VisitorBody.Speed > 0.1f) ? walkMaterial : idleMaterial;
        }
        else
        {
            visitorRenderer.sharedMaterial = walkMaterial;
        }
        


        // Linear search of the offset table by the current controller on every frame; with no
        // entry the material keeps whatever offsets it had.
        var Anims = FakeIdleOffsetDatabase.instance.data.Find(x => x.controller == m_Animator.runtimeAnimatorController);
        if (Anims != null)
        {
            visitorRenderer.sharedMaterial.SetFloat("_YoffsetPercent", Anims.offset1);
            visitorRenderer.sharedMaterial.SetFloat("_Yoffset2Percent", Anims.offset2);
        }



        Direction = m_VisitorBody.Direction;

        if (!_overrideFacing)
        {
            if (Direction != Vector2.zero)
            {
                // Keeps only the larger axis: (0.6, -0.8) becomes (0, -0.8) and faces down; on a
                // tie such as (0.5, 0.5) x is dropped and the visitor faces up.
                if (Mathf.Abs(Direction.x) > Mathf.Abs(Direction.y))
                {
                    Direction.y = 0;
                }
                else
                {
                    Direction.x = 0;
                }
                if (Direction.x != 0 || Direction.y != 0) _lastDirection = Direction;
            }
            // A one-unit point along the snapped direction feeds LookTo, whose default argument
            // keeps the override off.
            LookTo(transform.position + new Vector3(_lastDirection.x, _lastDirection.y));
        }

        // Pushed every frame, so pinned flags from the override methods also reach the animator
        // here.
        m_Animator.SetBool("FaceUp", _faceUp);
        m_Animator.SetBool("FaceDown", _faceDown);
        m_Animator.SetBool("FaceRight", _faceRight);
        m_Animator.SetBool("FaceLeft", _faceLeft);
    }

    public void PlayBubbleAnimationWithSprite(Sprite sprite)
    {
        // Unlike PlayBubbleAnimation, this neither clears a pending Disable nor updates
        // _waitingFor.
        m_BubbleAnimator.SetTrigger("ShowBubble");
        m_BubbleSpriteRenderer.sprite = sprite;
    }
    public void PlayBubbleAnimation(BubbleAnimation animation)
    {
        // Animator triggers stay set until consumed, so clearing Disable first stops a leftover
        // trigger from hiding the bubble being shown.
        m_BubbleAnimator.ResetTrigger("Disable");
        switch (animation)
        {
            case BubbleAnimation.Idle:
                m_BubbleAnimator.SetTrigger("Idle");
                break;
            case BubbleAnimation.Thinking:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Thinking", true);
                // Clears the verdict flag so a verdict from a previous round does not show during
                // thinking.
                m_BubbleAnimator.SetBool("HasValoration", false);
                break;
            case BubbleAnimation.StopThinking:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("Waiting", false);
                m_BubbleAnimator.SetTrigger("Disable");
                break;
            case BubbleAnimation.TalkTooCheap:
                // The four verdict cases end thinking, raise HasValoration and fire their own
                // trigger; they fire no ShowBubble.
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsTooCheap");
                break;
            case BubbleAnimation.TalkCheap:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsCheaper");
                break;
            case BubbleAnimation.TalkExpensive:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsExpensive");
                break;
            case BubbleAnimation.TalkTooExpensive:
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("HasValoration", true);
                m_BubbleAnimator.SetTrigger("IsTooExpensive");
                break;
            case BubbleAnimation.TalkAngry:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetTrigger("Angry");
                break;
            case BubbleAnimation.Warning:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetTrigger("Warning");
                m_BubbleAnimator.SetBool("Waiting", false);
                m_BubbleAnimator.SetBool("Thinking", false);
                break;
            case BubbleAnimation.Waiting:
                m_BubbleAnimator.SetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Waiting", true);
                break;
            case BubbleAnimation.StopWaiting:
                m_BubbleAnimator.SetBool("Waiting", false);
                break;
            case BubbleAnimation.Disable:
                m_BubbleAnimator.SetTrigger("Disable");
                m_BubbleAnimator.ResetTrigger("ShowBubble");
                m_BubbleAnimator.SetBool("Thinking", false);
                m_BubbleAnimator.SetBool("Waiting", false);
                break;
        }
        // Recorded for every case, including ones with no exit callback: after StopThinking, a
        // later exit of the thinking state sends no message.
        _waitingFor = animation;
    }
    public void LookTo(Vector3 point, bool overrideFacing = false)
    {
        // Compares axes of the offset to the point: a point 2 right and 1 up sets only _faceRight;
        // a tie goes to the vertical branch; a zero offset leaves all four flags false.
        Vector3 towards = point - transform.position;

        if (Mathf.Abs(towards.x) > Mathf.Abs(towards.y))
        {
            _faceUp = false;
            _faceDown = false;
            _faceLeft = towards.x < -0.0f;
            _faceRight = towards.x > 0.0f;
        }
        else
        {
            _faceUp = towards.y > 0.0f;
            _faceDown = towards.y < -0.0f;
            _faceRight = false;
            _faceLeft = false;
        }
        // Assigned on every call, so a plain LookTo also releases an earlier pin.
        _overrideFacing = overrideFacing;
    }
    /// <summary>
    /// Reads animator parameters, so it reflects the flags pushed in the last LateUpdate, not ones
    /// changed since; with none set it reports down.
    /// </summary>
    public Vector2 GetFacing()
    {
        if (m_Animator.GetBool("FaceUp")) return Vector2.up;
        if (m_Animator.GetBool("FaceDown")) return Vector2.down;
        if (m_Animator.GetBool("FaceRight")) return Vector2.right;
        if (m_Animator.GetBool("FaceLeft")) return Vector2.left;

        return Vector2.down;
    }
    /// <summary>
    /// Each override method pins facing and sets exactly one flag; the flags reach the animator on
    /// the next LateUpdate.
    /// </summary>
    public void OverrideFacingUp()
    {
        _overrideFacing = true;
        _faceUp = true;
        _faceLeft = false;
        _faceDown = false;
        _faceRight = false;
    }
    public void OverrideFacingDown()
    {
        _overrideFacing = true;
        _faceDown = true;
        _faceUp = false;
        _faceLeft = false;
        _faceRight = false;
    }
    public void OverrideFacingRight()
    {
        _overrideFacing = true;
        _faceRight = true;
        _faceUp = false;
        _faceDown = false;
        _faceLeft = false;
    }
    public void OverrideFacingLeft()
    {
        _overrideFacing = true;
        _faceLeft = true;
        _faceUp = false;
        _faceDown = false;
        _faceRight = false;
    }
    public void StopOverridingFacing(float time = 0)
    {
        // A positive time releases the pin after that many seconds through Invoke by method name;
        // zero or negative releases it now. A pending delayed release still runs if facing is
        // pinned again meanwhile.
        if (time > 0)
        {
            Invoke("SetOverrideFacingToFalse", time);
        }
        else
        {
            SetOverrideFacingToFalse();
        }
    }

    void SetOverrideFacingToFalse()
    {
        _overrideFacing = false;
    }

    ///*** State Machine calls ***///
    void TalkThinking_OnExit()
    {
        // Each exit callback reports only when its state is the one last requested, so exits
        // caused by switching to another animation stay silent.
        if (_waitingFor == BubbleAnimation.Thinking)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Thinking));
        }
    }
    void TalkTooCheap_OnExit()
    {
        if (_waitingFor == BubbleAnimation.TalkTooCheap)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkTooCheap));
        }
    }
    void TalkWaiting_OnExit()
    {
        if (_waitingFor == BubbleAnimation.Waiting)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Waiting));
        }
    }
    void TalkWarning_OnExit()
    {
        if (_waitingFor == BubbleAnimation.Warning)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.Warning));
        }
    }
    void TalkAngry_OnExit()
    {
        if (_waitingFor == BubbleAnimation.TalkAngry)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkAngry));
        }
    }
    void TalkTooExpensive_OnExit()
    {
        if (_waitingFor == BubbleAnimation.TalkTooExpensive)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkTooExpensive));
        }
    }
    void TalkExpensive_OnExit()
    {
        if (_waitingFor == BubbleAnimation.TalkExpensive)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkExpensive));
        }
    }
    void TalkCheap_OnExit()
    {
        if (_waitingFor == BubbleAnimation.TalkCheap)
        {
            m_VisitorAgent.AgentSystem().SendAgentMessage(m_VisitorAgent, new BubbleAnimationEndedMessage(BubbleAnimation.TalkCheap));
        }
    }

    void TalkThinking_OnEnter()
    {
        // Entering thinking, warning or waiting makes the bubble sprite fully transparent, hiding
        // a sprite set by PlayBubbleAnimationWithSprite.
        m_BubbleSpriteRenderer.color = new Color(0, 0, 0, 0);
    }
    void TalkWarning_OnEnter()
    {
        m_BubbleSpriteRenderer.color = new Color(0, 0, 0, 0);
    }
    void TalkWaiting_OnEnter()
    {
        m_BubbleSpriteRenderer.color = new Color(0, 0, 0, 0);
    }

    public void PlayStepSounds()
    {

    }

    public void SetTrigger(string trigger)
    {
        // Goes to the body animator, not the bubble animator.
        m_Animator.SetTrigger(trigger);
    }
}
