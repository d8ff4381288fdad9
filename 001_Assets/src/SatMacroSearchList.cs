/*
 * Shows a scrollable, searchable list of satellite macro icons. It tracks whether its vertical
 * scrollbar is being dragged and tells listeners when a drag ends.
 */
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SatMacroSearchList : UISearchableListBox<SatMacroIconInfoUI.SatMacroIconInfo>
{
    [SerializeField] private EventTrigger scrollbarEventTrigger;

    public bool IsDragging { get; private set; }

    public event System.Action OnDragEndCallback;

    /// <summary>
    /// Attaches begin-drag and end-drag entries to the scrollbar's EventTrigger. IsDragging and
    /// OnDragEndCallback only respond after Start has run.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        //EventTrigger.Entry for detecting current dragging state of the scrollbar
        EventTrigger.Entry onBeginDragEvent = new EventTrigger.Entry();
        onBeginDragEvent.eventID = EventTriggerType.BeginDrag;
        onBeginDragEvent.callback.AddListener((eventData) => { IsDragging = true; });

        EventTrigger.Entry onEndDragEvent = new EventTrigger.Entry();
        onEndDragEvent.eventID = EventTriggerType.EndDrag;
        onEndDragEvent.callback.AddListener((eventData) => {
            IsDragging = false;
            // Keeps the scrollbar value within 0 to 1 before listeners are notified.
            verticalScrollbar.value = Mathf.Clamp(verticalScrollbar.value, 0.0f, 1.0f);
            OnDragEndCallback?.Invoke();
        });

        scrollbarEventTrigger.triggers.Add(onBeginDragEvent);
        scrollbarEventTrigger.triggers.Add(onEndDragEvent);
    }

    /// <summary>
    /// These empty overrides replace the base drag handling on the list itself, so only the
    /// scrollbar triggers change IsDragging.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData) { }

    public override void OnDrag(PointerEventData eventData) { }

    public override void OnEndDrag(PointerEventData eventData) { }

    protected override RectTransform InstantiateNextItem(int itemIndex)
    {
        return base.InstantiateNextItem(itemIndex);
    }
}
