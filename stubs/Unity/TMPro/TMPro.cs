// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI, TMP_InputField and TMP_Dropdown hold their text and values and fire their events.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    /// <summary>Text that holds its string; sizes are estimated from the font size, as nothing is rendered.</summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public void SetText(string sourceText) => text = sourceText;

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; }

        public float preferredWidth => TextMetrics.Width(m_text, fontSize);

        public float preferredHeight => TextMetrics.Height(m_text, fontSize);

        /// <summary>True when the estimated text is wider than its rectangle allows over its lines.</summary>
        public bool isTextTruncated
        {
            get
            {
                Rect r = rectTransform.rect;
                int lines = Mathf.Max(1, Mathf.FloorToInt(r.height / (fontSize * 1.2f)));
                return preferredWidth > r.width * lines;
            }
        }

        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        public Vector2 GetRenderedValues() => GetPreferredValues();

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : InputFieldBase<TMP_Text>
    {
        protected override void Show(string shown) => m_TextComponent.text = shown;
    }

    public class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override void Show(string caption) => m_CaptionText.text = caption;
    }
}
