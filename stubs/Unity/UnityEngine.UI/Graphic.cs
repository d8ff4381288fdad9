// Stand-in for Unity's UI graphics: Graphic, Image, RawImage and Text hold what they show and draw nothing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform => (RectTransform)transform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>Sets the colour at once: there is no tweening renderer.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // This sets the alpha of color at once, ignoring duration, unlike Unity, which fades
            // the canvas renderer's alpha over the duration and leaves color unchanged.
            Color c = color;
            c.a = alpha;
            color = c;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public enum Type
        {
            Simple
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillCenter { get; set; } = true;

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }

    /// <summary>Legacy UI text: holds its string; preferred sizes are estimated from the font size.</summary>
    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public float preferredWidth => TextMetrics.Width(m_Text, fontSize);

        public float preferredHeight => TextMetrics.Height(m_Text, fontSize);
    }

    /// <summary>Rough text extents for layout: half an em a character, 1.2 em a line.</summary>
    internal static class TextMetrics
    {
        internal static float Width(string text, float fontSize)
        {
            int longest = 0;
            foreach (string line in (text ?? "").Split('\n'))
            {
                longest = Math.Max(longest, line.Length);
            }
            return longest * fontSize * 0.5f;
        }

        internal static float Height(string text, float fontSize)
        {
            return (text ?? "").Split('\n').Length * fontSize * 1.2f;
        }
    }
}

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperRight
    }

    /// <summary>A font handle: glyph advances are estimated from the size.</summary>
    public class Font : Object
    {
        public int fontSize { get; set; } = 14;

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            // This always succeeds and ignores the font: the advance is half of size, and a size
            // of 0 is not taken as the font's own size as in Unity, which also returns false for a
            // character not yet in the font texture.
            info = new CharacterInfo { index = ch, advance = Mathf.RoundToInt(Math.Max(size, 1) * 0.5f) };
            return true;
        }
    }

    public struct CharacterInfo
    {
        public int index;

        public int advance { get; set; }
    }
}
