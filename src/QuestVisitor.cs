/*
 * Quest-giving visitor agent that tells its VisitorGenerator to drop it when killed.
 */
using UnityEngine;

[RequireComponent(typeof(QuestVisitorMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class QuestVisitor : Agent, IVisitor {

    #region VARIABLES

    public bool isMale = true; //to determine which random visits to generate
    private VisitorGenerator _visitorGenerator;

    #endregion VARIABLES

    #region METHODS

    public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
    {
        _visitorGenerator = visitorGenerator;
    }

    /// <summary>
    /// SetVisitorGenerator must have been called first, since the generator is dereferenced without
    /// a check.
    /// </summary>
    protected override void OnKill()
    {
        _visitorGenerator.RemoveVisitor(this);
    }

    #endregion METHODS
}
