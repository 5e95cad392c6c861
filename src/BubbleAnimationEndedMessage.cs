/*
 * Carries which bubble animation finished; VisitorAnimations sends it to its own agent.
 */
using UnityEngine;

public class BubbleAnimationEndedMessage : AgentSystemMessage
{
    public BubbleAnimation animation;

    public BubbleAnimationEndedMessage(BubbleAnimation anim)
    {
        animation = anim;
    }
}
