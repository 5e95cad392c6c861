using UnityEngine;

/// <summary>
/// Marks a field so the inspector shows a button that calls the named method of the component.
/// </summary>
public class TestButtonAttribute : PropertyAttribute
{
    public readonly string methodName;

    public TestButtonAttribute(string methodName)
    {
        this.methodName = methodName;
    }
}
