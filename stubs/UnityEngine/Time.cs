// Stand-in for UnityEngine.Time: the loop's clock. Every frame is a fixed 1/60 s of real time,
// scaled by timeScale for the scaled values.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        static float scale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Here this only steps by 1/60 s per frame and stays the same within a frame, while
        /// Unity's reads the real clock at each call.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        static Time() { Reset(); }

        internal static void Reset()
        {
            scale = 1f; time = 0f; deltaTime = 0f; unscaledTime = 0f; unscaledDeltaTime = 0f;
            maximumDeltaTime = 1f / 3f; frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            unscaledTime += FrameLength;
            deltaTime = FrameLength * scale;
            time += deltaTime;
        }
    }
}
