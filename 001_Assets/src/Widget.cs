using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This script is responsible for having multiple, draggable and resizable UI
/// GameObjects within the Widget Layout
/// </summary>
public class Widget : MonoBehaviour
{
    private RectTransform rectTransform;
    private Rect rect;
    private Vector2 size;

    private Image highlight;

    private bool isDragging;

    private WidgetLayout widgetLayout;

    private Image resizeImg;

    /// <summary>
    /// Whether or not this gameObject is resizable in the Unity editor
    /// </summary>
    public bool IsResizable = false;
    private bool isResizing;
    private Vector2 minSize;

    private Color highlightColor = new Color(1, 0, 0, 1);

    /// <summary>
    /// Resize icon that appears on the bottom right of the GameObject
    /// </summary>
    [SerializeField] private Sprite resizeIcon = null;

    private bool isLayoutMode;

    private bool pointerOverObject;
    private bool pointerOverResize;

    /// <summary>
    /// This callback is called anytime this specific Widget is resized
    /// </summary>
    public Action<Widget, Vector2> OnWidgetResize;

    /// <summary>
    /// Whether or not you can move the Widget around the Widget layout
    /// </summary>
    public bool IsMovable { get; set; }

    /// <summary>
    /// The starting size of this Widget
    /// </summary>
    public Vector2 InitSize { get; private set; }


    /// <summary>
    /// This should be used to cache the aspect ratio of a widget.  This is currently
    /// static, meaning the widget's aspect ratio will never change.
    /// </summary>
    public float AspectRatio { get; private set; } = 1f;

    /// <summary>
    /// Whether this widget's horizontal dimensions can be resized.  This cannot currently be altered in the editor.
    /// </summary>
    public bool CanResizeHorizontal = true;

    /// <summary>
    /// Whether this widget's vertical dimensions can be resized.  This cannot currently be altered in the editor.
    /// </summary>
    public bool CanResizeVertical = true;

    /// <summary>
    /// A boolean to keep the aspect ratio of this Widget.  Requires the gameObject to have an Aspect Ratio Fitter if this is true.
    /// </summary>
    public bool ConstrainAspectRatio = false;

    /// <summary>
    /// Called when the Widget layout is initialized and any time a new Widget is added to the layout
    /// </summary>
    /// <param name="layout"></param>
    public void Initialize(WidgetLayout layout)
    {
        rectTransform = GetComponent<RectTransform>();
        rect = rectTransform.rect;
        size = new Vector2(rect.width, rect.height);
        minSize = size;
        widgetLayout = layout;

        // Setup the highlight to appear/disappear at the appropriate times 
        highlight = new GameObject().AddComponent<Image>();
        highlight.gameObject.name = "Highlight";
        EventTrigger trigger = highlight.gameObject.AddComponent<EventTrigger>();
        AddEventTriggerListener(trigger, EventTriggerType.PointerEnter, OnHighlightPointerEnter);
        AddEventTriggerListener(trigger, EventTriggerType.PointerExit, OnHighlightPointerExit);
        AddEventTriggerListener(trigger, EventTriggerType.PointerDown, OnHighlightPointerDown);
        AddEventTriggerListener(trigger, EventTriggerType.PointerUp, OnHighlightPointerUp);

        highlight.transform.parent = transform;
        highlight.transform.localScale = Vector3.one;
        highlight.transform.SetAsLastSibling();

        RectTransform highlightRectTransform = highlight.GetComponent<RectTransform>();
        highlightRectTransform.anchorMin = new Vector2(0, 0);
        highlightRectTransform.anchorMax = new Vector2(1, 1);
        highlightRectTransform.pivot = new Vector2(0.5f, 0.5f);
        highlightRectTransform.offsetMin = new Vector2(0, 0);
        highlightRectTransform.offsetMax = new Vector2(1, 1);
        highlight.color = new Color(1, 0, 0, 0.5f);

        if (IsResizable)
        {
            GameObject resize = new GameObject();

            EventTrigger resizeTrigger = resize.AddComponent<EventTrigger>();
            AddEventTriggerListener(resizeTrigger, EventTriggerType.PointerEnter, OnResizePointerEnter);
            AddEventTriggerListener(resizeTrigger, EventTriggerType.PointerExit, OnResizePointerExit);
            AddEventTriggerListener(resizeTrigger, EventTriggerType.PointerDown, OnResizePointerDown);
            AddEventTriggerListener(resizeTrigger, EventTriggerType.PointerUp, OnResizePointerUp);

            resizeImg = resize.AddComponent<Image>();
            RectTransform resizeImgRectTransform = resizeImg.GetComponent<RectTransform>();
            resizeImg.gameObject.name = "Resize";
            resizeImg.transform.parent = transform;
            resizeImg.transform.SetAsLastSibling();
            resizeImg.transform.localScale = Vector3.one;

            // set the resize image is the lower right corner of the black panel
            resizeImgRectTransform.sizeDelta = new Vector2(20, 20);
            resizeImgRectTransform.anchoredPosition = new Vector2(0, 0);
            resizeImgRectTransform.anchorMin = new Vector2(1, 0);
            resizeImgRectTransform.anchorMax = new Vector2(1, 0);
            resizeImgRectTransform.pivot = new Vector2(1, 0);

            resizeImg.color = new Color(1, 1, 1);
            resizeImg.sprite = resizeIcon;

            // We want to keep track of the starting size (with dragging the resize icon)
            InitSize = GetSize();

            if (ConstrainAspectRatio)
            {
                AspectRatioFitter aspectRatioFitter = gameObject.GetComponent<AspectRatioFitter>();
                if (aspectRatioFitter == null)
                {
                    aspectRatioFitter = gameObject.AddComponent<AspectRatioFitter>();
                }
                AspectRatio = aspectRatioFitter.aspectRatio = size.x / size.y;
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            }
        }

        ToggleHighlight(false);

        IsMovable = true;
    }

    /// <summary>
    /// Triggered by the WidgetLayout in order to show the highlight/resize icon
    /// </summary>
    /// <param name="shouldBeLayoutMode"></param>
    public void ToggleLayoutMode(bool shouldBeLayoutMode)
    {
        isLayoutMode = shouldBeLayoutMode;

        highlight.gameObject.SetActive(isLayoutMode);

        if (IsResizable)
        {
            resizeImg.gameObject.SetActive(shouldBeLayoutMode);
        }

        // stop any resizing or dragging of the individual widget when layout mode is switched on
        if (isLayoutMode)
        {
            if (isResizing)
            {
                isResizing = false;
                widgetLayout.ToggleResizeWidget(this, false);
            }

            if (isDragging)
            {
                isDragging = false;
                widgetLayout.ToggleDragWidget(this, false);
            }

            ToggleHighlight(false);
        }
    }

    /// <summary>
    /// Get the current Widget's position
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPosition()
    {
        return rectTransform.anchoredPosition;
    }

    /// <summary>
    /// Set the Widget's position relative to the Widget's anchors
    /// </summary>
    /// <param name="pos"></param>
    public void SetPosition(Vector2 pos)
    {
        rectTransform.anchoredPosition = pos;
    }

    /// <summary>
    /// Triggered upon double-clicking the widget layout.  Simply resets this widget to its original size in Unity editor.
    /// </summary>
    public void ResetDimensions()
    {
        size.x = minSize.x;
        size.y = minSize.y;
        rectTransform.sizeDelta = size;
        OnWidgetResize?.Invoke(this, size);
    }

    /// <summary>
    /// Set the width of this specific Widget
    /// </summary>
    /// <param name="width"></param>
    public void SetWidth(float width)
    {
        width = Mathf.Max(width, minSize.x);
        size.x = width;
        rectTransform.sizeDelta = size;
        if (ConstrainAspectRatio)
        {
            size.y = size.x / AspectRatio;
        }

        OnWidgetResize?.Invoke(this, size);
    }

    /// <summary>
    /// Set the height of this specific Widget
    /// </summary>
    /// <param name="height"></param>
    public void SetHeight(float height)
    {
        height = Mathf.Max(height, minSize.y);
        size.y = height;
        rectTransform.sizeDelta = size;
        if (ConstrainAspectRatio)
        {
            size.y = size.x / AspectRatio;
        }

        OnWidgetResize?.Invoke(this, size);
    }

    /// <summary>
    /// Get the current Widget's size
    /// </summary>
    /// <returns></returns>
    public Vector2 GetSize()
    {
        return rectTransform.sizeDelta;
    }

    private void ToggleHighlight(bool isHighlighted)
    {
        float alpha = isHighlighted ? 0.5f : 0f;
        highlight.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, alpha);
    }

    public void AddEventTriggerListener(EventTrigger trigger, EventTriggerType eventType, Action<BaseEventData> callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(callback.Invoke);
        trigger.triggers.Add(entry);
    }

    private void OnHighlightPointerEnter(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverObject = true;
        if (!isResizing && IsMovable && !isDragging)
        {
            ToggleHighlight(true);
        }
    }

    private void OnHighlightPointerExit(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverObject = false;
        if (!isResizing && IsMovable && !isDragging)
        {
            ToggleHighlight(false);
        }
    }

    private void OnHighlightPointerDown(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverObject = true;
        if (!isResizing && IsMovable)
        {
            isDragging = true;
            ToggleHighlight(true);

            widgetLayout.ToggleDragWidget(this, true);
        }
    }

    private void OnHighlightPointerUp(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        // if we are dragging and stop, tell the layout the drag has ended
        if (!isResizing)
        {
            if (isDragging)
            {
                isDragging = false;
                widgetLayout.ToggleDragWidget(this, false);
            }
        }
    }


    private void OnResizePointerEnter(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverResize = true;
        if (!isResizing && IsMovable && !isDragging)
        {
            ToggleHighlight(true);
        }
    }

    private void OnResizePointerExit(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverResize = false;
        if (!isResizing && !isDragging)
        {
            ToggleHighlight(pointerOverObject);
        }
    }

    private void OnResizePointerDown(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        pointerOverResize = true;
        if (IsResizable)
        {
            isResizing = true;
            InitSize = GetSize();
            widgetLayout.ToggleResizeWidget(this, true);
        }
    }

    private void OnResizePointerUp(BaseEventData eventData)
    {
        if (!isLayoutMode)
            return;

        if (isResizing)
        {
            isResizing = false;
            widgetLayout.ToggleResizeWidget(this, false);
        }

        ToggleHighlight(pointerOverObject || pointerOverResize);
    }

    /// <summary>
    /// This is called specifically when toggling the widget layout mode off.
    /// Widgets will stop dragging or resizing once the Widget Layout Editor is closed. This method resets the 
    /// view of the widgets back to how they were
    /// </summary>
    public void HighlightIfNecessary()
    {
        ToggleHighlight(pointerOverObject || pointerOverResize);
    }
}
