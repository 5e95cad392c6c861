// Stand-in for UnityEngine's renderers (Renderer, SpriteRenderer, MeshRenderer, TrailRenderer,
// ParticleSystemRenderer), MeshFilter, Mesh and TextMesh: values held and read back, nothing drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_Material;
        [NonSerialized] private Material m_Instance;

        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_Instance = null; }
        }

        // As in the engine, the first read of material gives this renderer its own copy.
        public Material material
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = m_Material != null ? new Material(m_Material) : new Material((Shader)null);
                    m_Material = m_Instance;
                }
                return m_Instance;
            }
            set { m_Material = m_Instance = value; }
        }

        public Bounds bounds { get { return LocalBounds(); } }

        internal virtual Bounds LocalBounds() { return new Bounds(transform.position, Vector3.zero); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
        public Vector2 size = Vector2.one;

        internal override Bounds LocalBounds()
        {
            if (sprite == null) return base.LocalBounds();
            Bounds local = sprite.bounds;
            Vector3 scale = transform.lossyScale;
            // Rotation is left out: the sprite's box is only scaled and moved, so a rotated sprite
            // keeps its unrotated box here, unlike Unity's world-space bounds that grow to hold
            // it.
            Vector3 center = transform.position + Vector3.Scale(local.center, scale);
            Vector3 size = Vector3.Scale(local.size, scale);
            return new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        // The engine makes a mesh on first read when there is none.
        public Mesh mesh
        {
            get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// These fields hand out the mesh's own arrays, so writing into one changes the mesh;
        /// Unity's vertices, uv and triangles give copies. Setting triangles here leaves bounds
        /// alone, while Unity recomputes them on that assignment.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
            bounds = new Bounds();
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
    }
}
