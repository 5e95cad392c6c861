// Stand-in for UnityEngine.Video.VideoPlayer: there is no clip to decode, so a played video has no frames and
// no texture: it reports started on the next frame and reaches its end (loopPointReached) on the frame after.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        private int m_Stage; // 0 stopped, 1 to start, 2 playing

        public Camera targetCamera;
        public bool isLooping;

        public Texture texture { get { return null; } }

        public void Play() { if (m_Stage == 0) m_Stage = 1; }

        public void Stop() { m_Stage = 0; }

        private void Update()
        {
            if (m_Stage == 1)
            {
                m_Stage = 2;
                if (started != null) started(this);
            }
            else if (m_Stage == 2)
            {
                if (!isLooping) m_Stage = 0;
                if (loopPointReached != null) loopPointReached(this);
            }
        }
    }
}
