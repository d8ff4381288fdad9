/*
 * Tracks through Unity's pointer enter and exit events whether the pointer is over this UI
 * element. It also flags when the pointer has left onto an object tagged ObjectLabel, and exposes
 * both through the static Instance set in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIViewportDetection : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static UIViewportDetection Instance;
    private bool isOverViewport;
    public bool IsOverViewport { get { return isOverViewport; } }
    public bool IsRaycastBlocked { get; private set; }
    private const string ObjectLabelTag = "ObjectLabel";

    void Awake()
    {
        Instance = this;
        IsRaycastBlocked = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Used to detect when mouse is over 2d canvas
        isOverViewport = true;
        IsRaycastBlocked = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Used to detect when mouse is over 2d canvas
        if (eventData.pointerCurrentRaycast.gameObject == null) {
            isOverViewport = false;
            return;
        } else if (eventData.pointerCurrentRaycast.gameObject.CompareTag(ObjectLabelTag)) {
            IsRaycastBlocked = true;
            return;
        } else {
            IsRaycastBlocked = false;
            isOverViewport = false;
        }
    }
}
