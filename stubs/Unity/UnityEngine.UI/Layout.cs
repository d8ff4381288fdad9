// Stand-in for Unity's UI layout components: they hold their settings; nothing is laid out, as nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;

    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }

        public int horizontal => left + right;

        public int vertical => top + bottom;
    }

    /// <summary>Base of layout groups; rectChildren lists the active child rectangles that take part in the layout.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();
        [NonSerialized] readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        readonly Vector2[] totals = new Vector2[3];

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment { get; set; }

        protected RectTransform rectTransform => (RectTransform)transform;

        protected List<RectTransform> rectChildren => m_RectChildren;

        public float preferredWidth => totals[1].x;

        public float minHeight => totals[0].y;

        public float preferredHeight => totals[1].y;

        /// <summary>Collects the active children that no LayoutElement takes out of the layout.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform child in transform)
            {
                var element = child.GetComponent<LayoutElement>();
                if (child.gameObject.activeInHierarchy && child is RectTransform rect && (element == null || !element.ignoreLayout))
                {
                    m_RectChildren.Add(rect);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totals[0][axis] = totalMin;
            totals[1][axis] = totalPreferred;
            totals[2][axis] = totalFlexible;
        }

        /// <summary>Places a child at a distance from the top-left corner along an axis (0 horizontal, 1 vertical) with a size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            Vector2 anchor = axis == 0 ? new Vector2(0f, rect.anchorMin.y) : new Vector2(rect.anchorMin.x, 1f);
            rect.anchorMin = anchor;
            rect.anchorMax = axis == 0 ? new Vector2(0f, rect.anchorMax.y) : new Vector2(rect.anchorMax.x, 1f);
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 position = rect.anchoredPosition;
            position[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = position;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        /// <summary>
        /// This method is empty, as are the two below: these groups compute no sizes and place no
        /// children, so their preferredWidth, minHeight and preferredHeight stay 0, unlike Unity,
        /// which sums the children's sizes with spacing and positions them.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight
        }

        /// <summary>
        /// This only holds its settings, unlike Unity, where the fitter resizes its RectTransform
        /// to keep the aspect ratio.
        /// </summary>
        public AspectMode aspectMode { get; set; }

        public float aspectRatio { get; set; } = 1f;
    }
}
