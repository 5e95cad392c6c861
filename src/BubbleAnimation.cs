/// <summary>
/// The speech-bubble animations a visitor can play over its head (VisitorAnimations.PlayBubbleAnimation).
/// </summary>
public enum BubbleAnimation
{
    Idle,
    Thinking,
    StopThinking,
    TalkTooCheap,
    TalkCheap,
    TalkExpensive,
    TalkTooExpensive,
    TalkAngry,
    Warning,
    Waiting,
    StopWaiting,
    Disable
}
