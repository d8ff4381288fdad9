// Stand-in for Unity's ScrollRect: holds its content, viewport and scrollbar; scrolling keeps a position and fires onValueChanged; nothing is drawn.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_VerticalScrollbar;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public UnityEvent<Vector2> onValueChanged { get; } = new UnityEvent<Vector2>();

        float m_VerticalNormalizedPosition = 1;

        /// <summary>1 at the top, 0 at the bottom; setting it fires onValueChanged.</summary>
        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set
            {
                m_VerticalNormalizedPosition = Mathf.Clamp01(value);
                onValueChanged.Invoke(new Vector2(0, m_VerticalNormalizedPosition));
            }
        }

        /// <summary>
        /// The drag handlers are empty in this stub, so dragging never moves the content or changes
        /// the position; Unity's ScrollRect moves its content while dragged.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
