// Stand-in for UnityEngine.Camera, Screen, Resolution, QualitySettings, SystemInfo and the command buffers of
// UnityEngine.Rendering: an orthographic camera that maps world, viewport and screen points; the screen's
// size and settings are held; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private readonly List<KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>> m_Buffers = new List<KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>>();

        public float orthographicSize = 5f;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        // Only handed to GL, which draws nothing.
        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.identity; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float height = orthographicSize * 2f, width = height * aspect;
            return new Vector3(local.x / width + 0.5f, local.y / height + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float height = orthographicSize * 2f, width = height * aspect;
            return transform.TransformPoint(new Vector3((position.x - 0.5f) * width, (position.y - 0.5f) * height, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer)
        {
            m_Buffers.Add(new KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>(evt, buffer));
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are three fixed 60 Hz modes, where Unity lists the modes the display reports.
        /// </summary>
        private static readonly Resolution[] Modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        private static Resolution s_Current = Modes[2];

        public static bool fullScreen = true;

        static Screen() { EngineLoop.Resetting += () => { s_Current = Modes[2]; fullScreen = true; }; }

        public static int width { get { return s_Current.width; } }
        public static int height { get { return s_Current.height; } }
        public static Resolution currentResolution { get { return s_Current; } }
        public static Resolution[] resolutions { get { return (Resolution[])Modes.Clone(); } }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            // The new size shows in Screen.width and Screen.height at once, whereas Unity switches
            // resolution only when the current frame has finished.
            s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60 };
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;

        static QualitySettings() { EngineLoop.Resetting += () => vSyncCount = 1; }
    }

    public static class SystemInfo
    {
        // As on any current graphics device.
        public static bool supportsImageEffects { get { return true; } }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeDepthTexture = 0, AfterEverything = 20 }

    public class CommandBuffer
    {
        private readonly List<Renderer> m_Renderers = new List<Renderer>();

        public void Clear() { m_Renderers.Clear(); }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { m_Renderers.Add(renderer); }
    }
}
