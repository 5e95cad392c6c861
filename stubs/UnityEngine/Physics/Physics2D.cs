// Stand-in for UnityEngine.Physics2D and RaycastHit2D: there is no collision world, so every query
// finds nothing; the layer collision settings are held.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Collider2D collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }

    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// Every pair of layers starts out not ignored, whereas Unity starts from the layer
        /// collision matrix in the project's 2D physics settings.
        /// </summary>
        private static readonly bool[,] IgnoredLayers = new bool[32, 32];

        static Physics2D() { EngineLoop.Resetting += () => System.Array.Clear(IgnoredLayers, 0, IgnoredLayers.Length); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return new RaycastHit2D();
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return new RaycastHit2D();
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return new RaycastHit2D[0];
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            return null;
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            return new Collider2D[0];
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return new Collider2D[0];
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            IgnoredLayers[layer1, layer2] = ignore;
            IgnoredLayers[layer2, layer1] = ignore;
        }

    }
}
