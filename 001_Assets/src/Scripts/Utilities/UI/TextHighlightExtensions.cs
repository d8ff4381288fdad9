using System;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace EVRAFEN.Utilities
{
    /// <summary>
    /// Marks characters of a TextMesh Pro text, such as those a search matched, with rich-text highlight tags.
    /// </summary>
    public static class TextHighlightExtensions
    {
        /// <summary>
        /// Tint of the highlighted characters when the caller gives none.
        /// </summary>
        public static readonly Color DefaultHighlightColor = new Color(1f, 0.8f, 0f, 0.4f);

        // The tags that HighlightCharacters writes, so that a new highlight replaces the last one.
        private static readonly Regex HighlightTags = new Regex("<mark=#[0-9A-F]{8}>(<b>)?|(</b>)?</mark>");

        /// <summary>
        /// Highlights the characters whose index is true with the default tint; null indices clear the highlight.
        /// </summary>
        public static void HighlightCharacters(this TMP_Text text, bool[] indices, bool bold = true)
        {
            HighlightCharacters(text, indices, DefaultHighlightColor, bold);
        }

        /// <summary>
        /// Highlights the characters whose index is true with the given tint, in bold if asked; null indices
        /// clear the highlight.
        /// </summary>
        public static void HighlightCharacters(this TMP_Text text, bool[] indices, Color color, bool bold = true)
        {
            string plain = HighlightTags.Replace(text.text, string.Empty);
            if (indices == null)
            {
                text.text = plain;
                return;
            }

            string open = "<mark=#" + Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a) + ">" + (bold ? "<b>" : "");
            string close = (bold ? "</b>" : "") + "</mark>";
            var builder = new StringBuilder(plain.Length);
            bool isOpen = false;
            for (int i = 0; i < plain.Length; i++)
            {
                bool isHighlighted = i < indices.Length && indices[i];
                if (isHighlighted != isOpen)
                {
                    builder.Append(isHighlighted ? open : close);
                    isOpen = isHighlighted;
                }

                builder.Append(plain[i]);
            }

            if (isOpen)
            {
                builder.Append(close);
            }

            text.text = builder.ToString();
        }

        private static string Hex(float channel)
        {
            return ((int)Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
        }
    }
}
