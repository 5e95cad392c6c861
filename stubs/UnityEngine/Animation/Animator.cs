// Stand-in for UnityEngine.Animator and its state types: parameters are kept and read back, the state
// last played (Play/CrossFade) is the current state, its normalizedTime counting one per second of
// animator time; of a controller's transitions, only those the start names run (a parameter's value leading to a
// state); no clips or animation events run.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;

        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_Tag;
        internal float m_NormalizedTime;

        public int shortNameHash { get { return m_Name; } }
        public int fullPathHash { get { return m_Path; } }
        public float normalizedTime { get { return m_NormalizedTime; } }

        // There are no clips: a state without motion lasts one second.
        public float length { get { return 1f; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_Name || hash == m_Path;
        }

        // A state's tag is what the start gave it (Animator.SetStateTag); none otherwise.
        public bool IsTag(string tag) { return m_Tag != 0 && Animator.StringToHash(tag) == m_Tag; }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        // A state's hashes and tag are worked out as it is entered (the tag again if SetStateTag adds one).
        private class State
        {
            public string name;
            public float start;
            public int nameHash, pathHash, tagHash;
        }

        private static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();

        // Runtime state, not serialized: a clone starts afresh, as in the engine.
        [System.NonSerialized] private readonly List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
        [System.NonSerialized] private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        [System.NonSerialized] private readonly Dictionary<int, State> _states = new Dictionary<int, State>();
        [System.NonSerialized] private readonly List<KeyValuePair<string, StateMachineBehaviour>> _behaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // The stand-in's own (not the engine's): what the controller asset would say, set by the start: the state
        // a layer is in before anything is played, and states' tags ("State=Tag").
        public string defaultState = "";
        public List<string> stateTags = new List<string>();

        // ... and the transitions that panels rest on ("Parameter=Value>State"): setting the parameter to that value
        // enters the state, as Play does, unless the base layer is in it already.
        public List<string> transitions = new List<string>();

        public void AddTransition(string parameter, object value, string stateName)
        {
            transitions.Add(parameter + "=" + value + ">" + stateName);
        }

        public void SetStateTag(string stateName, string tag)
        {
            stateTags.Add(stateName + "=" + tag);
            foreach (var state in _states.Values) state.tagHash = TagOf(state.name);
        }

        public bool applyRootMotion;

        // The engine's string hash (CRC-32 of the name); names seen are remembered so hashes map back.
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = (int)~crc;
            HashNames[hash] = name;
            return hash;
        }

        private static string NameOf(int hash)
        {
            string name;
            return HashNames.TryGetValue(hash, out name) ? name : hash.ToString();
        }

        public int parameterCount { get { return _parameters.Count; } }
        public AnimatorControllerParameter GetParameter(int index) { return _parameters[index]; }

        private void Set(string name, AnimatorControllerParameterType type, object value)
        {
            if (!_values.ContainsKey(name))
                _parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            _values[name] = value;
            string transition = name + "=" + value + ">";
            foreach (var entry in transitions)
                if (entry.StartsWith(transition) && !GetCurrentAnimatorStateInfo(0).IsName(entry.Substring(transition.Length)))
                    Enter(entry.Substring(transition.Length), 0, 0f);
        }

        private T Get<T>(string name)
        {
            object value;
            return _values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        public void SetBool(string name, bool value) { Set(name, AnimatorControllerParameterType.Bool, value); }
        public void SetBool(int id, bool value) { SetBool(NameOf(id), value); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public bool GetBool(int id) { return GetBool(NameOf(id)); }

        public void SetFloat(string name, float value) { Set(name, AnimatorControllerParameterType.Float, value); }
        public void SetFloat(int id, float value) { SetFloat(NameOf(id), value); }
        public float GetFloat(string name) { return Get<float>(name); }
        public float GetFloat(int id) { return GetFloat(NameOf(id)); }

        public void SetInteger(string name, int value) { Set(name, AnimatorControllerParameterType.Int, value); }
        public void SetInteger(int id, int value) { SetInteger(NameOf(id), value); }
        public int GetInteger(string name) { return Get<int>(name); }
        public int GetInteger(int id) { return GetInteger(NameOf(id)); }

        // A trigger stays set until a transition would consume it; with no transitions, until reset.
        public void SetTrigger(string name) { Set(name, AnimatorControllerParameterType.Trigger, true); }
        public void ResetTrigger(string name) { Set(name, AnimatorControllerParameterType.Trigger, false); }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State state;
            if (!_states.TryGetValue(layerIndex, out state)) _states[layerIndex] = state = NewState(defaultState ?? "", Time.time);
            return Info(state);
        }

        private State NewState(string stateName, float start)
        {
            return new State
            {
                name = stateName,
                start = start,
                nameHash = StringToHash(stateName),
                pathHash = StringToHash("Base Layer." + stateName),
                tagHash = TagOf(stateName),
            };
        }

        private AnimatorStateInfo Info(State state)
        {
            return new AnimatorStateInfo
            {
                m_Name = state.nameHash,
                m_Path = state.pathHash,
                m_Tag = state.tagHash,
                m_NormalizedTime = (Time.time - state.start) * speed,
            };
        }

        private int TagOf(string stateName)
        {
            foreach (var entry in stateTags)
                if (entry.StartsWith(stateName + "=")) return StringToHash(entry.Substring(stateName.Length + 1));
            return 0;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Enter(stateName, layer, normalizedTime); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTime = 0f) { Enter(NameOf(stateHashName), layer, normalizedTime); }

        private void Enter(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            if (stateName.StartsWith("Base Layer.")) stateName = stateName.Substring("Base Layer.".Length);
            State old;
            if (_states.TryGetValue(layer, out old))
                foreach (var b in _behaviours.ToArray())
                    if (b.Key == old.name) b.Value.OnStateExit(this, Info(old), layer);
            var state = NewState(stateName, Time.time - normalizedTime / (speed != 0f ? speed : 1f));
            _states[layer] = state;
            foreach (var b in _behaviours.ToArray())
                if (b.Key == stateName) b.Value.OnStateEnter(this, Info(state), layer);
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var found = new List<T>();
            foreach (var b in _behaviours) if (b.Value is T) found.Add((T)b.Value);
            return found.ToArray();
        }

        // The stand-in's own hook (not the engine's): the start attaches a state's behaviour, which
        // the controller asset would hold; it is told when Play/CrossFade enters or leaves that state.
        public T AddStateBehaviour<T>(string stateName) where T : StateMachineBehaviour
        {
            T behaviour = ScriptableObject.CreateInstance<T>();
            _behaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(stateName, behaviour));
            return behaviour;
        }
    }
}
