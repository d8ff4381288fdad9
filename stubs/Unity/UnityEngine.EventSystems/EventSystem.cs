// Stand-in for Unity's EventSystems: UIBehaviour, the EventSystem (selection; UI raycasts find only what the player points at), pointer data, handler interfaces and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the lifecycle messages are virtual so that subclasses can extend them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem current_;

        /// <summary>The enabled EventSystem; one is made when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                if (current_ == null || !current_.isActiveAndEnabled)
                {
                    // With no enabled EventSystem, this stub finds or creates one, unlike Unity,
                    // where current stays null until one is enabled.
                    current_ = FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return current_;
            }
            set { current_ = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>Selects an object and sends it OnSelect.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => SetSelectedGameObject(selected);

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
            {
                return;
            }
            // The previous selection is sent no OnDeselect here, unlike Unity, which deselects it
            // before selecting the new object.
            var data = new BaseEventData(this);
            currentSelectedGameObject = selected;
            if (selected != null)
            {
                // Every ISelectHandler component is called, even a disabled one, whereas Unity
                // sends events only to components that are active and enabled.
                foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>())
                {
                    handler.OnSelect(data);
                }
            }
        }

        /// <summary>The player's hook: the object the pointer is over (the player's hover command).</summary>
        public static GameObject PointerOver { get; set; }

        /// <summary>Nothing is drawn: a UI raycast finds only the active object the player put the pointer over.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (PointerOver != null && PointerOver.activeInHierarchy)
            {
                raycastResults.Add(new RaycastResult { gameObject = PointerOver, screenPosition = eventData.position });
            }
        }

        /// <summary>
        /// Always false in this stub, unlike Unity, which reports whether the pointer is over a UI
        /// object hit by a raycaster.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }

    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public GameObject pointerEnter { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public bool fullyExited { get; set; } = true;

        public override string ToString() => "button: " + button + ", position: " + position + ", pointerEnter: " + pointerEnter;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public float distance;
        public Vector2 screenPosition;
        public int sortingOrder;

        public bool isValid => gameObject != null;

        public override string ToString() => "Name: " + gameObject + ", screenPosition: " + screenPosition;
    }

    /// <summary>Base of UI raycasters; nothing is drawn, so a raycast finds nothing.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>
        /// This empty body appends nothing, whereas Unity's method is abstract and each raycaster
        /// adds its hits.
        /// </summary>
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        Drag,
        Drop,
        Scroll,
        UpdateSelected,
        Select,
        Deselect,
        Move,
        BeginDrag,
        EndDrag,
        Cancel
    }

    /// <summary>Passes each pointer event it receives to the entries registered for that event type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectHandler
    {
        [SerializeField] List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers
        {
            get { return m_Delegates; }
            set { m_Delegates = value; }
        }

        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        /// <summary>
        /// Entries of type Drop, Scroll, UpdateSelected, Deselect, Move or Cancel never run in this
        /// stub, which has no handlers for those events, unlike Unity's EventTrigger.
        /// </summary>
        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in m_Delegates.ToArray())
            {
                if (entry.eventID == id)
                {
                    entry.callback?.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
    }
}
