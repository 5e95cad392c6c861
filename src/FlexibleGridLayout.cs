using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays its active children out in a grid that fills its rect: as many columns as rows (rounded
/// up), with cells sized to share the rect after the spacing.
/// Recalculate relays it after children are added or removed.
/// </summary>
public class FlexibleGridLayout : LayoutGroup
{
    public Vector2 spacing;

    public void Recalculate()
    {
        RectTransform rectTransform = this.GetRectTransform();
        int count = 0;
        foreach (Transform child in rectTransform)
        {
            if (child.gameObject.activeSelf) count++;
        }
        if (count == 0) return;

        int columns = Mathf.CeilToInt(Mathf.Sqrt(count));
        int rows = Mathf.CeilToInt(count / (float)columns);

        Rect rect = rectTransform.rect;
        Vector2 cell = new Vector2(
            (rect.width - spacing.x * (columns - 1)) / columns,
            (rect.height - spacing.y * (rows - 1)) / rows);

        int index = 0;
        foreach (Transform child in rectTransform)
        {
            if (!child.gameObject.activeSelf) continue;
            RectTransform childRect = child as RectTransform;
            if (childRect != null)
            {
                int column = index % columns;
                int row = index / columns;
                // Cells run left to right, then top to bottom, anchored at the top-left corner.
                childRect.anchorMin = new Vector2(0f, 1f);
                childRect.anchorMax = new Vector2(0f, 1f);
                childRect.pivot = new Vector2(0.5f, 0.5f);
                childRect.sizeDelta = cell;
                childRect.anchoredPosition = new Vector2(
                    column * (cell.x + spacing.x) + cell.x * 0.5f,
                    -(row * (cell.y + spacing.y) + cell.y * 0.5f));
            }
            index++;
        }
    }
}
