// Stand-in for UnityEngine.ScriptableObject: a data object; Awake and OnEnable are called as it is made.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            FieldDefaults.FillNulls(so);
            Made(so);
            return so;
        }

        // A data object made while the program runs (here or by Instantiate): kept with the others, then Awake and OnEnable.
        internal static void Made(ScriptableObject so)
        {
            World.madeAssets.Add(so);
            Messages.Call(so, "Awake", null, false);
            Messages.Call(so, "OnEnable", null, false);
        }

    }
}
