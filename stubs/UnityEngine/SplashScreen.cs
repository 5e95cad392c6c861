// Stand-in for UnityEngine.Rendering.SplashScreen: there is no splash to draw, so it has finished.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished { get { return true; } }

    }
}
