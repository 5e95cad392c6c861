// Stand-in for UnityEngine.Audio's AudioMixer and AudioMixerGroup: a mixer keeps its exposed parameters'
// values; no sound is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return m_Parameters.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
    }
}
