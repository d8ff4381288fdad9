// Stand-in for the project's copy of DynamicPanels: panels in a canvas that dock and whose layout is saved and restored in memory.
using System.Collections.Generic;
using UnityEngine;

namespace DynamicPanels
{
    public enum Direction
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>The canvas that holds the panels; SaveLayout remembers where each panel is and LoadLayout puts them back.</summary>
    public class DynamicPanelsCanvas : MonoBehaviour
    {
        struct Placement
        {
            public Vector2 AnchorMin, AnchorMax, AnchoredPosition, SizeDelta;
        }

        internal readonly List<Panel> panels = new List<Panel>();
        readonly Dictionary<Panel, Placement> saved = new Dictionary<Panel, Placement>();

        public void SaveLayout()
        {
            saved.Clear();
            foreach (Panel panel in panels)
            {
                RectTransform rt = panel.Content;
                saved[panel] = new Placement
                {
                    AnchorMin = rt.anchorMin, AnchorMax = rt.anchorMax, AnchoredPosition = rt.anchoredPosition, SizeDelta = rt.sizeDelta,
                };
            }
        }

        public void LoadLayout()
        {
            foreach (KeyValuePair<Panel, Placement> pair in saved)
            {
                if (pair.Key != null)
                {
                    RectTransform rt = pair.Key.Content;
                    rt.anchorMin = pair.Value.AnchorMin;
                    rt.anchorMax = pair.Value.AnchorMax;
                    rt.anchoredPosition = pair.Value.AnchoredPosition;
                    rt.sizeDelta = pair.Value.SizeDelta;
                }
            }
        }
    }

    /// <summary>A panel around a content rectangle.</summary>
    public class Panel : MonoBehaviour
    {
        public RectTransform Content { get; internal set; }

        /// <summary>Whether the zones where other panels can be dropped are shown.</summary>
        public bool AnchorZonesShown { get; private set; } = true;

        public void ToggleAnchorZones(bool value)
        {
            AnchorZonesShown = value;
        }

        /// <summary>Docks the panel to a side of the canvas; being the canvas's only docked panel, it fills the canvas.</summary>
        public void DockToRoot(Direction direction)
        {
            Content.anchorMin = Vector2.zero;
            Content.anchorMax = Vector2.one;
            Content.anchoredPosition = Vector2.zero;
            Content.sizeDelta = Vector2.zero;
        }
    }

    /// <summary>Shows resize cursors at the panels' edges (none here).</summary>
    public class PanelCursorHandler : MonoBehaviour
    {
    }

    public static class PanelUtils
    {
        /// <summary>Makes <paramref name="content"/> a panel of <paramref name="canvas"/> (the Panel component goes on the content's own object).</summary>
        public static Panel CreatePanelFor(RectTransform content, DynamicPanelsCanvas canvas, bool locked = false,
            bool hideCloseButton = false, bool hideMaximizeButton = false)
        {
            Panel panel = content.GetComponent<Panel>();
            if (panel == null)
            {
                panel = content.gameObject.AddComponent<Panel>();
            }
            panel.Content = content;
            canvas.panels.Add(panel);
            return panel;
        }
    }
}
