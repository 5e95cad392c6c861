// Stand-in for UnityEngine.Events' UnityAction delegates of two to four arguments (the scene events use them).
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
