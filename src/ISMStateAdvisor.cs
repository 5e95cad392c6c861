/// <summary>
/// Receives the animator state enter and exit events that SMStateAdvisor forwards, by the state's
/// short name hash.
/// </summary>
public interface ISMStateAdvisor
{
    void InternalStateEnter(int namehash);

    void InternalStateExit(int namehash);
}
