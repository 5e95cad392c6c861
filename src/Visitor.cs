/*
 * A navigable agent with a VisitorMind that, when killed, removes itself from the VisitorGenerator
 * assigned through SetVisitorGenerator, if one was set.
 */
using UnityEngine;

[RequireComponent(typeof(VisitorMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class Visitor : Agent, IVisitor
{
    private VisitorGenerator _visitorGenerator;

    public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
    {
        _visitorGenerator = visitorGenerator;
    }

    protected override void OnKill()
    {
        if(_visitorGenerator) {
            _visitorGenerator.RemoveVisitor(this);
        }
    }
}
