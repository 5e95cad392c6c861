// Stands in for Unity's UI layout and scrolling (UnityEngine.UI): layout groups, ContentSizeFitter and
// RectMask2D hold their settings; LayoutRebuilder lays nothing out (sizes stay as set); LayoutUtility reads
// a Text's preferred height, else the rect's height; ScrollRect's normalized position moves its content
// within its viewport, as in the engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text != null && text.enabled ? text.preferredHeight : rect.rect.height;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }

        private RectTransform ViewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        // 0 when the content's bottom (left) edge meets the view's, 1 when its top (right) edge does.
        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        // The content's lower edge and size, and the view's, in the view's space.
        private void Measure(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            var view = ViewRect.rect;
            var c = content.rect;
            var p = ViewRect.InverseTransformPoint(content.position);
            contentMin = axis == 0 ? p.x + c.xMin : p.y + c.yMin;
            contentSize = axis == 0 ? c.width : c.height;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            viewSize = axis == 0 ? view.width : view.height;
        }

        private float GetNormalized(int axis)
        {
            if (content == null)
                return 0f;
            float contentMin, contentSize, viewMin, viewSize;
            Measure(axis, out contentMin, out contentSize, out viewMin, out viewSize);
            var hidden = contentSize - viewSize;
            if (hidden <= 0f)
                return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null)
                return;
            float contentMin, contentSize, viewMin, viewSize;
            Measure(axis, out contentMin, out contentSize, out viewMin, out viewSize);
            var hidden = contentSize - viewSize;
            var offset = viewMin - value * hidden - contentMin;
            var pos = content.anchoredPosition;
            if (axis == 0) pos.x += offset; else pos.y += offset;
            content.anchoredPosition = pos;
        }
    }
}
