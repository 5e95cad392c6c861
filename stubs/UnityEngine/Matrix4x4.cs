// Stand-in for UnityEngine.Matrix4x4: the transform matrices that the drawing calls take.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        readonly float[] m; // row-major, 16 values; null is the identity

        Matrix4x4(float[] values) { m = values; }

        public static Matrix4x4 identity { get { return new Matrix4x4(null); } }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0, 0), y = q * new Vector3(0, s.y, 0), z = q * new Vector3(0, 0, s.z);
            return new Matrix4x4(new[] { x.x, y.x, z.x, pos.x, x.y, y.y, z.y, pos.y, x.z, y.z, z.z, pos.z, 0, 0, 0, 1f });
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { this = TRS(pos, q, s); }
    }
}
