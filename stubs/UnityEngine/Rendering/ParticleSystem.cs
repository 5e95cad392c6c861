// Stand-in for UnityEngine.ParticleSystem: playing state, time and the module settings that callers touch
// are held (modules are views onto their system, as in the engine); no particles are made.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Starts false and nothing sets it when the system is made, so a system reports not
        /// playing until Play is called; in Unity playOnAwake is on by default, so such a system
        /// plays from the start.
        /// </summary>
        private bool m_Playing;
        private float m_Duration = 5f;
        private MinMaxCurve m_StartRotationZ;
        private MinMaxCurve m_RateOverTime = 10f;
        private MinMaxCurve m_RateOverDistance;
        private float m_Arc = 360f;
        private float m_Radius = 1f;
        private Vector3 m_Scale = Vector3.one;

        public float time;
        public Color startColor = Color.white;

        public bool isPlaying { get { return m_Playing; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { ForEach(withChildren, ps => ps.m_Playing = true); }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { ForEach(withChildren, ps => ps.m_Playing = false); }

        // Fast-forwards and leaves the system paused there.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            ForEach(withChildren, ps => { ps.time = restart ? t : ps.time + t; ps.m_Playing = false; });
        }

        private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        /// <summary>
        /// Holds only a constant, so curve and random-between modes can't be set or read here;
        /// Unity's MinMaxCurve also carries a mode, min and max constants and curves.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public MinMaxCurve startRotationZ { get { return m_System.m_StartRotationZ; } set { m_System.m_StartRotationZ = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            // For a constant rate the multiplier is the constant itself.
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime.constant; } set { m_System.m_RateOverTime.constant = value; } }
            public MinMaxCurve rateOverDistance { get { return m_System.m_RateOverDistance; } set { m_System.m_RateOverDistance = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float arc { get { return m_System.m_Arc; } set { m_System.m_Arc = value; } }
            public float radius { get { return m_System.m_Radius; } set { m_System.m_Radius = value; } }
            public Vector3 scale { get { return m_System.m_Scale; } set { m_System.m_Scale = value; } }
        }
    }
}
