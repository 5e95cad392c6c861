using UnityEngine;

/// <summary>
/// Agent of a scripted character (cinematics and tutorials). No AI manager registers it: the scene
/// that uses it calls Init with its AgentSystem, then drives it with messages.
/// </summary>
public class DummyAgent : Agent
{

}
