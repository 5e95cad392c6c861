// Stand-in for UnityEngine.Random: a seedable generator shared by the whole game.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        public static float value { get { return (float)generator.NextDouble(); } }

        // Inclusive of both ends, as the engine's float Range is.
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }

        // Exclusive of max; returns min when max <= min.
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }

        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }

        public static Vector3 onUnitSphere
        {
            get { float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z); return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z); }
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }
    }
}
