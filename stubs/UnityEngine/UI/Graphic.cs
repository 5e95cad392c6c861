// Stands in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image, Text, RawImage.
// They hold their values (color, sprite, fill, text, font size...) and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // Without a material of its own a graphic reads back the shared default UI material.
        private static Material s_DefaultMaterial;
        private Material m_Material;

        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                    return m_Material;
                if (s_DefaultMaterial == null)
                    s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultMaterial;
            }
            set { m_Material = value; }
        }

        // Fades the CanvasRenderer's alpha, which nothing here draws or reads: the color stays as it is.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        // The override wins while set; reading it back falls to the sprite, as in the engine.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        // Sizes the rect to the sprite's pixel size.
        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        // A Text starts with the placeholder of the engine's built-in font, as the editor gives it.
        private static Font s_DefaultFont;
        private Font m_Font = s_DefaultFont ?? (s_DefaultFont = new Font { name = "Arial" });
        [System.NonSerialized] private TextGenerator m_Generator;

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;

        public TextGenerator cachedTextGenerator { get { return m_Generator ?? (m_Generator = new TextGenerator()); } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                font = font, fontSize = fontSize, lineSpacing = lineSpacing, richText = true,
                scaleFactor = 1f, generationExtents = extents
            };
        }

        // The width of the widest line unwrapped; the height of the text wrapped at the rect's width.
        public float preferredWidth
        {
            get { return cachedTextGenerator.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); }
        }

        public float preferredHeight
        {
            get
            {
                var width = rectTransform != null ? rectTransform.rect.width : 0f;
                return cachedTextGenerator.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(width, 0f)));
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
