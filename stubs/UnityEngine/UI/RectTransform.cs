// Stands in for Unity's RectTransform (a Transform with a rectangle laid out in its parent's rectangle),
// RectTransformUtility, Canvas and CanvasGroup. The rectangle is computed from anchors, pivot and sizeDelta,
// and anchoredPosition is kept in step with localPosition, as in the engine; nothing is drawn.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        // Changing anchors or pivot keeps the anchored position, as in the engine (the rect moves with them).
        public Vector2 anchorMin { get { return m_AnchorMin; } set { var a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { var a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return m_Pivot; } set { var a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        // The parent's rectangle, in the parent's local space; a parent without one counts as a point.
        private Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // The point of the anchor rectangle at the pivot's fraction: where anchoredPosition is measured from.
        private Vector2 AnchorReference
        {
            get
            {
                var r = ParentRect;
                return new Vector2(
                    r.x + r.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                    r.y + r.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var a = AnchorReference;
                var p = localPosition;
                return new Vector2(p.x - a.x, p.y - a.y);
            }
            set
            {
                var a = AnchorReference;
                localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z);
            }
        }

        // Size = the parent's size times the anchors' spread, plus sizeDelta; placed around the pivot.
        public Rect rect
        {
            get
            {
                var r = ParentRect;
                var w = r.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                var h = r.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
    }

    public static class RectTransformUtility
    {
        // Mirrors the rect on axis 0 (x) or 1 (y). keepPositioning: only the pivot flips (around the pivot);
        // otherwise the anchors and the anchored position flip within the parent too. recursive: the
        // RectTransform children flip first, within their parents.
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null)
                return;
            if (recursive)
                for (var i = 0; i < rect.childCount; i++)
                {
                    var child = rect.GetChild(i) as RectTransform;
                    if (child != null)
                        FlipLayoutOnAxis(child, axis, false, true);
                }
            var pivot = rect.pivot;
            if (axis == 0) pivot.x = 1f - pivot.x; else pivot.y = 1f - pivot.y;
            rect.pivot = pivot;
            if (keepPositioning)
                return;
            var pos = rect.anchoredPosition;
            var min = rect.anchorMin;
            var max = rect.anchorMax;
            if (axis == 0)
            {
                pos.x = -pos.x;
                var t = min.x; min.x = 1f - max.x; max.x = 1f - t;
            }
            else
            {
                pos.y = -pos.y;
                var t = min.y; min.y = 1f - max.y; max.y = 1f - t;
            }
            rect.anchorMin = min;
            rect.anchorMax = max;
            rect.anchoredPosition = pos;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}
