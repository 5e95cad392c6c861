// Stand-in for UnityEngine's 2D colliders, Collision2D and ContactPoint2D: shapes held and read back,
// bounds worked out from the shape and the transform; nothing collides.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        // Half the shape's extent in local space, before scale; each shape gives its own.
        internal virtual Rect LocalRect { get { return new Rect(offset, Vector2.zero); } }

        public Bounds bounds
        {
            get
            {
                // Bounds here ignore the transform's rotation, so a rotated shape keeps its
                // unrotated box, unlike Unity, whose collider bounds enclose the rotated shape.
                Rect r = LocalRect;
                Vector3 scale = transform.lossyScale;
                Vector3 size = new Vector3(Mathf.Abs(r.width * scale.x), Mathf.Abs(r.height * scale.y), 0f);
                Vector3 center = transform.position + new Vector3(r.center.x * scale.x, r.center.y * scale.y, 0f);
                return new Bounds(center, size);
            }
        }

        // No contacts are ever made, so no collider touches a layer.
        public bool IsTouchingLayers(int layerMask = -1) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Rect LocalRect { get { return new Rect(offset - size * 0.5f, size); } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>
        /// Unity scales a circle's radius by the larger of the x and y scale, so the circle stays
        /// round; here the box is scaled on each axis on its own, so a non-uniform scale gives the
        /// bounds of an ellipse.
        /// </summary>
        internal override Rect LocalRect { get { return new Rect(offset - Vector2.one * radius, Vector2.one * radius * 2f); } }
    }

    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> _paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get { return _paths.Count; }
            set
            {
                while (_paths.Count < value) _paths.Add(new Vector2[0]);
                if (_paths.Count > value) _paths.RemoveRange(value, _paths.Count - value);
            }
        }

        // Path 0; null clears it.
        public Vector2[] points
        {
            get { return _paths.Count > 0 ? (Vector2[])_paths[0].Clone() : new Vector2[0]; }
            set { if (_paths.Count == 0) _paths.Add(null); _paths[0] = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])_paths[index].Clone(); }

        public void SetPath(int index, Vector2[] points)
        {
            if (index >= _paths.Count) pathCount = index + 1;
            _paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
        }

        internal override Rect LocalRect
        {
            get
            {
                bool any = false;
                Vector2 min = Vector2.zero, max = Vector2.zero;
                foreach (Vector2[] path in _paths)
                    foreach (Vector2 p in path)
                    {
                        if (!any) { min = max = p; any = true; }
                        min = Vector2.Min(min, p);
                        max = Vector2.Max(max, p);
                    }
                return new Rect(min + offset, max - min);
            }
        }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts = new ContactPoint2D[0];

        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
        public float friction = 0.4f;

        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }
}
