// Stands in for Unity's Sprite (a blank placeholder asset: an empty rect, and a blank texture of that size,
// unless made from a texture by Sprite.Create), Font, TextAnchor and the text measuring of TextGenerator and
// TextGenerationSettings. The stand-in's placeholder font metric: each character advances half the font
// size, and a line is as tall as the font size times the line spacing.
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;

        public Rect rect { get; private set; }

        // The sprite's extent in world units around its pivot.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / m_PixelsPerUnit, rect.height / m_PixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                    m_Texture = new Texture2D((int)rect.width, (int)rect.height);
                return m_Texture;
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                m_Texture = texture, rect = rect, m_PixelsPerUnit = pixelsPerUnit,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }
    }

    public class Font : Object
    {
        public int fontSize { get; } = 16;
        public int lineHeight { get { return fontSize; } }
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public Vector2 generationExtents;
    }

    public sealed class TextGenerator
    {
        public int lineCount { get; private set; }

        // Lays the text out in lines, wrapped by words at the settings' width (no wrap when it is 0).
        public bool Populate(string str, TextGenerationSettings settings)
        {
            lineCount = Lines(str, settings).Length;
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            var widest = 0f;
            foreach (var line in Visible(str, settings.richText).Split('\n'))
                widest = Mathf.Max(widest, Advance(settings) * line.Length);
            return widest;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            return Lines(str, settings).Length * Size(settings) * settings.lineSpacing;
        }

        private static int Size(TextGenerationSettings settings)
        {
            return settings.fontSize > 0 ? settings.fontSize : settings.font != null ? settings.font.fontSize : 14;
        }

        private static float Advance(TextGenerationSettings settings)
        {
            return Size(settings) * 0.5f * (settings.scaleFactor > 0 ? settings.scaleFactor : 1f);
        }

        private static string Visible(string str, bool richText)
        {
            str = str ?? "";
            return richText ? Regex.Replace(str, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : str;
        }

        private static string[] Lines(string str, TextGenerationSettings settings)
        {
            var advance = Advance(settings);
            var perLine = settings.generationExtents.x > 0 && advance > 0 ? Mathf.Max(1, (int)(settings.generationExtents.x / advance)) : int.MaxValue;
            var lines = new System.Collections.Generic.List<string>();
            foreach (var para in Visible(str, settings.richText).Split('\n'))
            {
                var line = "";
                foreach (var word in para.Split(' '))
                {
                    var next = line.Length == 0 ? word : line + " " + word;
                    if (next.Length <= perLine || line.Length == 0)
                        line = next;
                    else
                    {
                        lines.Add(line);
                        line = word;
                    }
                }
                lines.Add(line);
            }
            return lines.ToArray();
        }
    }
}
