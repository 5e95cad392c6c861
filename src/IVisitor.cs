/// <summary>
/// A shop visitor agent spawned by a VisitorGenerator, which it tells when it leaves.
/// </summary>
public interface IVisitor
{
    void SetVisitorGenerator(VisitorGenerator visitorGenerator);
}
