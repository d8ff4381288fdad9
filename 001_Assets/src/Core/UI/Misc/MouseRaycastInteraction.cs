/*
 * Polls the mouse every frame against this object's GraphicRaycaster and turns the hits into
 * enter, exit, press and release events. One PointerEventData and one result list are reused
 * across frames. A flag remembers whether the pointer is over this object, so enter and exit each
 * fire once per crossing.
 */
using EVRAFEN.UIComponents;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;


[RequireComponent(typeof(GraphicRaycaster))]
public class MouseRaycastInteraction : MonoBehaviour
{
    private PointerEventData    mousePointerEventData;
    private EventSystem         eventSystemReference;
    private GraphicRaycaster    raycaster;
    private bool isMouseInside = false;
    // Stores all raycast results to extract hit position
    List<RaycastResult> pointerEventResults = new List<RaycastResult>();

    private void Awake()
    {
        eventSystemReference = EventSystem.current;
        mousePointerEventData = new PointerEventData(eventSystemReference);
        raycaster = GetComponent<GraphicRaycaster>();
    }

    private void Update()
    {
        // Raycast appends to the list, so it must be cleared first or older frames' hits would
        // pile up.
        pointerEventResults.Clear();
        mousePointerEventData.position = Input.mousePosition;
        raycaster.Raycast(mousePointerEventData, pointerEventResults);
        // Exit fires only when the raycaster reports no hits at all. Hits on other graphics alone
        // leave isMouseInside set.
        if (pointerEventResults.Count == 0)
        {
            if (isMouseInside)
            {
                isMouseInside = false;
                OnMouseExit?.Invoke();
            }
        }
        else
        {
            if (!isMouseInside)
            {
                foreach (var hit in pointerEventResults)
                {
                    // A hit counts only when it is the GameObject carrying this raycaster, not one
                    // of its children.
                    if (hit.gameObject == raycaster.gameObject)
                    {
                        isMouseInside = true;
                        OnMouseEnter?.Invoke();
                        break;
                    }
                }
            }

            // Press and release are checked apart from the enter flag, so a click fires even in
            // the frame the pointer first arrives. These calls are true only in the frame the left
            // button changes.
            if (Input.GetMouseButtonDown(0))
            {
                foreach (var hit in pointerEventResults)
                {
                    if (hit.gameObject == raycaster.gameObject)
                    {
                        OnMouseDown?.Invoke();
                        break;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                foreach (var hit in pointerEventResults)
                {
                    if (hit.gameObject == raycaster.gameObject)
                    {
                        OnMouseUp?.Invoke();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Raised from Update. The null-conditional invoke skips events with no subscribers.
    /// </summary>
    public event UnityAction OnMouseEnter;
    public event UnityAction OnMouseExit;
    public event UnityAction OnMouseDown;
    public event UnityAction OnMouseUp;
}
