// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with the project's layer names in a fixed table.
namespace UnityEngine
{
    public struct LayerMask
    {
        // The engine's built-in layers and the project's own layers (8 and up).
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "LevelBoundary", "RisenObstacle", "SunkenObstacle", "EnemyBoundary", "GroundEnemy", "FlyingEnemy", "Flying",
            "WeaponCollider", "IntangibleHero", "Intangible", "EnemyProjectile", "Item", "ItemNoCollision", "Citizen",
        };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return System.Array.IndexOf(Names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
