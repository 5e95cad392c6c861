/*
 * Breakable object behaviour whose only addition is an empty FindParticles context-menu command.
 */
using UnityEngine;

public class BreakableBoxBehaviour : BreakableObjectBehaviour
{
    [ContextMenu("FindParticles")]
    public void FindParticles()
    {
    }
}
