// Part of the engine stand-in: calls a script's methods by name, as the engine does for its messages,
// SendMessage, Invoke and StartCoroutine(string). An exception in a callback is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        static readonly Dictionary<MethodInfo, ParameterInfo[]> parameters = new Dictionary<MethodInfo, ParameterInfo[]>();

        // The methods of that name, most derived first, each type's own overloads together.
        static MethodInfo[] Find(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                byName[name] = found = list.ToArray();
            }
            return found;
        }

        // The method's parameters, asked of reflection once (GetParameters makes a new array each time).
        static ParameterInfo[] Parameters(MethodInfo m)
        {
            ParameterInfo[] ps;
            if (!parameters.TryGetValue(m, out ps)) parameters[m] = ps = m.GetParameters();
            return ps;
        }

        // Calls the method with no parameter, or with the value as its one parameter; false where there is none.
        public static bool TryCall(object target, string name, object value, out object result)
        {
            result = null;
            foreach (var m in Find(target.GetType(), name))
            {
                var ps = Parameters(m);
                object[] args;
                if (ps.Length == 0) args = null;
                else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) args = new[] { value };
                else if (ps.Length == 1 && value == null && ps[0].HasDefaultValue) args = new[] { ps[0].DefaultValue };
                else continue;
                if (value != null && args == null && FindWithParameter(target, name, value)) continue;
                try { result = m.Invoke(target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                return true;
            }
            return false;
        }

        static bool FindWithParameter(object target, string name, object value)
        {
            foreach (var m in Find(target.GetType(), name))
            {
                var ps = Parameters(m);
                if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return true;
            }
            return false;
        }

        public static object Call(object target, string name, object value, bool logMissing)
        {
            object result;
            if (!TryCall(target, name, value, out result) && logMissing)
                Debug.LogError("Trying to call " + name + " on " + target + ": the method does not exist");
            return result;
        }

        // An engine message: runs it, and starts it as a coroutine where it returns an enumerator.
        public static void Send(Behaviour target, string name)
        {
            if (Find(target.GetType(), name).Length == 0) return;
            object result;
            TryCall(target, name, null, out result);
            var routine = result as IEnumerator;
            var mb = target as MonoBehaviour;
            if (routine != null && mb != null && !mb.destroyed && mb.gameObject.activeInHierarchy) Scheduler.Start(mb, routine, null);
        }
    }
}
