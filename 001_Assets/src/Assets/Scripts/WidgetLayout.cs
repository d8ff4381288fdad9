/*
 * Manages a panel of pinned widgets: adding them centered or at a saved layout, removing them, and
 * in edit mode dragging and resizing them on a snap grid. Edits are kept inside the panel and off
 * other widgets. ToggleDragWidget and ToggleResizeWidget begin and end an edit by setting a flag
 * and the edited widget. While a flag is set, Update calls DragWidget or ResizeWidget every frame;
 * these read the mouse, snap, and apply the result only if IsValidPosition accepts it. Widgets
 * that already overlapped the edited one when the edit began are exempt from the overlap test for
 * that edit, and subscribers learn of changes through OnWidgetUpdated and OnWidgetRemoved.
 */
using System;
using System.Collections.Generic;
using EVRAFEN.Telemetry;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WidgetLayout : MonoBehaviour
{
    public static WidgetLayout Instance;
    [SerializeField] private TextMeshProUGUI timestampText;
    [SerializeField] private Toggle useScientificNotationToggle;
    [SerializeField] private Toggle roundPrecisionToggle;
    [SerializeField] private Button toggleLayoutBtn;
    [SerializeField] private TextMeshProUGUI toggleLayoutBtnLabel;
    [SerializeField] private RectTransform widgetLayout;
    [SerializeField] private Image gridBkg;
    [SerializeField] private GameObject activeEditBkg;
    [SerializeField] private Button clearAllTelemetryDetails;
    private bool isLayoutMode = false;
    /// <summary>
    /// Start divides this by widgetGridSnapPixels to set the grid background's pixels-per-unit
    /// multiplier (100 / 10 = 10), tying the drawn grid to the snap step that positions and sizes
    /// are rounded to.
    /// </summary>
    private const float widgetGridReferencePixels = 100;
    private float widgetGridSnapPixels = 10;
    private bool isDraggingWidget;
    private bool isResizingWidget;
    private Widget currentEditedWidget;
    /// <summary>
    /// Holds different things per edit. During a drag it is the widget position minus the shifted
    /// mouse point at drag start; during a resize it is the raw local mouse point at resize start.
    /// </summary>
    private Vector2 offsetDragMousePosition;
    /// <summary>
    /// Widgets in the order they were added; ResetWindow relies on this order and every overlap
    /// check walks this list.
    /// </summary>
    private List<Widget> addedWidgets = new List<Widget>();
    /// <summary>
    /// Raised after a widget is added and when a drag or resize ends, with the widget that changed.
    /// </summary>
    public Action<Widget> OnWidgetUpdated;
    /// <summary>
    /// Raised once per removed widget; the bool carries RemoveWidget's updateLayoutFile flag.
    /// </summary>
    public Action<Widget, bool> OnWidgetRemoved;
    /// <summary>
    /// Set at the start of each drag or resize. It is true when the edited widget began out of
    /// bounds or overlapping others, and makes the overlap checks skip widgetsThatCanBeOverlapped.
    /// </summary>
    private bool allowOverlappingWidgets;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        gridBkg.pixelsPerUnitMultiplier = widgetGridReferencePixels / widgetGridSnapPixels;
        // The clear button stays disabled until AddWidget puts in a widget, and RemoveWidget
        // disables it again when the list empties.
        clearAllTelemetryDetails.interactable = false;
        clearAllTelemetryDetails.onClick.AddListener(() => {
            if (addedWidgets.Count > 0) {
                // The confirmation appears only when there is something to clear; accepting calls
                // ResetWindow with its default, so each removal is passed on as a layout-file
                // update.
                MainCanvas.Instance.ShowConfirmationWindow(ConfirmationDialog.ConfirmationDialogType.CancelAccept, "Clear all pinned panels?", "Accept", ConfirmationDialog.ConfirmationWindowSizeNames.Medium, () => {
                    ResetWindow();
                });
            }
        });
        toggleLayoutBtn.GetComponent<Button>().onClick.AddListener(() => {
            ToggleLayoutMode(!isLayoutMode);
        });
        toggleLayoutBtnLabel.text = "Enable Edit Mode";
        // Starts outside edit mode, which also hides the edit background.
        ToggleLayoutMode(false);
    }

    void Update()
    {
        // Dragging and resizing run per frame only between the matching Toggle call with true and
        // the one with false.
        if (isDraggingWidget) {
            DragWidget();
        }
        if (isResizingWidget) {
            ResizeWidget();
        }
        // The clock shows UTC and is refreshed every frame.
        timestampText.text = DateTime.UtcNow.ToString("dd / MMM / yyyy   HH : mm : ss");
    }

    //
    // Remove all widgets within widgetLayout
    // updateLayoutFile - if false will NOT update the saved layout file; used to remove all widgets except for those from saved layout.txt
    //
    public void ResetWindow(bool updateLayoutFile = true)
    {
        // Remove from the end of `addedWidgets` to coincide with the order of widgets in layout.txt 
        // (which was saved from first to last)
        for (int i = addedWidgets.Count - 1; i >= 0; i--) {
            // Walking backwards also matters because RemoveWidget takes the widget out of
            // addedWidgets; a forward index would skip every other widget.
            RemoveWidget(addedWidgets[i], updateLayoutFile);
        }
    }

    public void ToggleLayoutMode(bool shouldBeLayoutMode)
    {
        isLayoutMode = shouldBeLayoutMode;
        activeEditBkg.SetActive(shouldBeLayoutMode);
        foreach (Widget widget in addedWidgets) {
            // A destroyed widget still in the list compares equal to null in Unity and is passed
            // over.
            if (widget != null) {
                widget.ToggleLayoutMode(shouldBeLayoutMode);
            }
        }
        toggleLayoutBtnLabel.text = isLayoutMode ? "Disable Edit Mode" : "Enable Edit Mode";
    }

    //
    // Add a pinned telemetry widget to the layout canvas
    //
    public Widget AddWidget(GameObject widgetPrefab, bool instantiate = true)
    {
        // Without a saved layout the widget is centered; the empty Layout is not read because
        // setPositionAndSize is false.
        return AddWidget(widgetPrefab, false, new PinnedTelemetryWidget.Layout(), instantiate);
    }

    //
    // Add a pinned telemetry widget to the layout canvas
    //
    public Widget AddWidget(GameObject widgetPrefab, bool setPositionAndSize, PinnedTelemetryWidget.Layout layout, bool instantiate = true)
    {
        GameObject widgetGO;
        // With instantiate false, the given object itself is reparented under the panel instead of
        // a copy being made.
        if (instantiate) {
            widgetGO = Instantiate(widgetPrefab, widgetLayout);
        } else {
            widgetGO = widgetPrefab;
            widgetGO.transform.parent = widgetLayout;
        }

        Widget widget = widgetGO.GetComponent<Widget>();
        // An object without a Widget component is not listed and null is returned, so callers must
        // check the result.
        if (widget == null) {
            Debug.LogError("Can't add widget since it does not contain a Widget component: " + widgetPrefab.name);
            return null;
        }
        // The widget is initialized with this layout and given the panel's current edit mode
        // before it is positioned.
        widget.Initialize(this);
        widget.ToggleLayoutMode(isLayoutMode);

        // Setup position and size
        if (setPositionAndSize) {

            // Sets widget position/size defined a layout
            widget.SetPosition(layout.Position);
            widget.SetWidth(layout.Size.x);
            widget.SetHeight(layout.Size.y);

        } else {

            // Set widget position to fit within Widget Layout Canvas Bounds
            Vector2 widgetLayoutTopLeftPosition = new Vector2(widgetLayout.rect.width / 2, -widgetLayout.rect.height / 2); // Coordinates of Top Left of Widget Layout
            Vector2 widgetSize = widget.GetSize();
            // Positions are top-left corners with y growing negative downward, so (width / 2,
            // -height / 2) is the panel's center. Subtracting half the widget width from x and
            // adding half its height to y centers it: an 800x600 panel and a 200x100 widget give
            // (300, -250).
            widget.SetPosition(new Vector2(widgetLayoutTopLeftPosition.x - widgetSize.x / 2, widgetLayoutTopLeftPosition.y + widgetSize.y / 2));

        }

        // As the last sibling it is drawn above the existing widgets.
        widgetGO.transform.SetAsLastSibling();
        addedWidgets.Add(widget);
        clearAllTelemetryDetails.interactable = true;
        OnWidgetUpdated?.Invoke(widget);
        return widget;
    }

    //
    // Remove the specified pinned telemetry widget from the layout canvas
    //
    public void RemoveWidget(Widget widget, bool updateLayoutFile = true)
    {
        // Dimensions are reset before the widget leaves the list and before subscribers are told.
        widget.ResetDimensions();
        addedWidgets.Remove(widget);
        OnWidgetRemoved?.Invoke(widget, updateLayoutFile);
        clearAllTelemetryDetails.interactable = addedWidgets.Count != 0;
    }

    public void ToggleDragWidget(Widget widget, bool isDragging)
    {
        if (isDragging) {
            // Every other widget is locked while this one moves; the end branch unlocks all of
            // them and lets each update its highlight.
            isDraggingWidget = true;
            currentEditedWidget = widget;
            foreach (Widget _widget in addedWidgets) {
                if (_widget != widget) {
                    _widget.IsMovable = false;
                    // Records which widgets overlap the edited one at its starting place, with
                    // findAllIntersections keeping the test from stopping at the first hit. The
                    // field itself is the out argument, so IsValidPosition replaces it with a
                    // fresh list and fills that.
                    allowOverlappingWidgets = !IsValidPosition(currentEditedWidget, currentEditedWidget.GetPosition(), currentEditedWidget.GetSize(), out widgetsThatCanBeOverlapped, true);
                }
            }
            // DragWidget applies the same half-panel shift, so the shifts cancel. The widget then
            // follows the mouse's movement since this moment and keeps the point where it was
            // grabbed.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(widgetLayout, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out Vector2 localPoint);
            localPoint.x += widgetLayout.rect.width / 2;
            localPoint.y += widgetLayout.rect.height / 2;
            Vector2 widgetPosition = widget.GetPosition();
            offsetDragMousePosition.x = widgetPosition.x - localPoint.x;
            offsetDragMousePosition.y = widgetPosition.y - localPoint.y;
        } else {
            foreach (Widget _widget in addedWidgets) {
                _widget.IsMovable = true;
                _widget.HighlightIfNecessary();
            }
            // Subscribers are told once, when the edit ends, not on every frame of movement.
            OnWidgetUpdated?.Invoke(currentEditedWidget);
            isDraggingWidget = false;
            currentEditedWidget = null;
        }
    }

    //
    // Drags the current widget being edited in the Widget Layout Editor to wherever the mouse is located.
    //
    private void DragWidget()
    {
        // 1. Check if position is valid
        RectTransformUtility.ScreenPointToLocalPointInRectangle(widgetLayout, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out Vector2 localPoint);
        localPoint.x += widgetLayout.rect.width / 2;
        localPoint.y += widgetLayout.rect.height / 2;
        localPoint.x += offsetDragMousePosition.x;
        localPoint.y += offsetDragMousePosition.y;
        // Snaps to the grid: with a step of 10, 123.4 becomes RoundToInt(12.34) * 10 = 120 and 127
        // becomes 130.
        localPoint.x = Mathf.RoundToInt(localPoint.x / widgetGridSnapPixels) * widgetGridSnapPixels;
        localPoint.y = Mathf.RoundToInt(localPoint.y / widgetGridSnapPixels) * widgetGridSnapPixels;
        // The snapped point is clamped and pushed off overlapped widgets, then tested again. If
        // the pushed position still fails, for example because it lands past the panel edge or on
        // another widget, the widget stays put this frame.
        Vector2 adjustedPosition = GetValidPosition(currentEditedWidget, localPoint, currentEditedWidget.GetSize());
        List<Widget> intersectingWidgets;
        if (IsValidPosition(currentEditedWidget, adjustedPosition, currentEditedWidget.GetSize(), out intersectingWidgets)) {
            currentEditedWidget.SetPosition(adjustedPosition);
        }
    }

    public void ToggleResizeWidget(Widget widget, bool isResizing)
    {
        if (isResizing) {
            isResizingWidget = true;
            currentEditedWidget = widget;
            foreach (Widget _widget in addedWidgets) {
                if (_widget != widget) {
                    _widget.IsMovable = false;
                    // Takes the same overlap snapshot as dragging, at the widget's current size.
                    allowOverlappingWidgets = !IsValidPosition(currentEditedWidget, currentEditedWidget.GetPosition(), currentEditedWidget.GetSize(), out widgetsThatCanBeOverlapped, true);
                }
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(widgetLayout, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out Vector2 localPoint);
            // Resizing needs only how far the mouse moves from here, so the raw local point is
            // stored without the half-panel shift.
            offsetDragMousePosition = localPoint;
        } else {
            foreach (Widget _widget in addedWidgets) {
                _widget.IsMovable = true;
                _widget.HighlightIfNecessary();
            }
            OnWidgetUpdated?.Invoke(currentEditedWidget);
            isResizingWidget = false;
            currentEditedWidget = null;
        }
    }

    //
    // Resizes current widget in Widget Layout editor to match the distance of the mouse relative to the left/top-left coordinates of the widget
    //
    private void ResizeWidget()
    {
        // 1. Get mouse coordinates in terms of canvas local coordinates
        RectTransformUtility.ScreenPointToLocalPointInRectangle(widgetLayout, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera, out Vector2 localPoint);
        // Local y grows upward, so moving right or down enlarges the widget from InitSize. From
        // (200, 100), moving 35 right and 22 down gives (235, 122), which snapping turns into
        // (240, 120).
        Vector2 newWidgetSize = new Vector2(localPoint.x - offsetDragMousePosition.x, offsetDragMousePosition.y - localPoint.y) + currentEditedWidget.InitSize;
        newWidgetSize.x = Mathf.RoundToInt(newWidgetSize.x / widgetGridSnapPixels) * widgetGridSnapPixels;
        newWidgetSize.y = Mathf.RoundToInt(newWidgetSize.y / widgetGridSnapPixels) * widgetGridSnapPixels;

        if (currentEditedWidget.ConstrainAspectRatio) {
            // The height is derived from the snapped width, e.g. width 240 with AspectRatio 2
            // gives 120; only the width is then passed to the widget.
            newWidgetSize.y = newWidgetSize.x / currentEditedWidget.AspectRatio;
        }

        List<Widget> intersectingWidgets;
        // The top-left stays fixed, so only the moved right and bottom edges can fail the bounds
        // or overlap check; a failing size is ignored for this frame.
        if (IsValidPosition(currentEditedWidget, currentEditedWidget.GetPosition(), newWidgetSize, out intersectingWidgets)) {
            if (currentEditedWidget.ConstrainAspectRatio) {
                currentEditedWidget.SetWidth(newWidgetSize.x);
            } else {
                // Each axis is applied only if the widget allows resizing on it, although the
                // check above tested both axes.
                if (currentEditedWidget.CanResizeHorizontal) {
                    currentEditedWidget.SetWidth(newWidgetSize.x);
                }
                if (currentEditedWidget.CanResizeVertical) {
                    currentEditedWidget.SetHeight(newWidgetSize.y);
                }
            }
        }
    }

    /// <summary>
    /// Clamps the top-left so the whole widget fits: x into [0, panel width - widget width] and y
    /// into [-(panel height - widget height), 0]. For an 800x600 panel and a 200x100 widget, (700,
    /// 50) becomes (600, 0).
    /// </summary>
    private Vector2 GetPositionWithinWindowBounds(Widget widget, Vector2 currentPos, Vector2 currentSize)
    {
        // Determine X coordinate of points within widget Layout Editor
        currentPos.x = Math.Max(0, currentPos.x);
        currentPos.x = Math.Min(widgetLayout.rect.size.x - currentSize.x, currentPos.x);
        // Determine Y coordinate of points within widget Layout Editor
        currentPos.y = Math.Min(0, currentPos.y);
        currentPos.y = Math.Max(-widgetLayout.rect.size.y + currentSize.y, currentPos.y);
        return currentPos;
    }

    /// <summary>
    /// Widgets that overlapped the edited widget when its drag or resize began; consulted only
    /// while allowOverlappingWidgets is true.
    /// </summary>
    private List<Widget> widgetsThatCanBeOverlapped = new List<Widget>();
    /// <summary>
    /// Returns a nearby position: clamped inside the panel, then moved off each overlapping widget
    /// toward the side of that widget its center is nearest. The work uses coordinates with y
    /// flipped to grow positive downward, and the result is flipped back.
    /// </summary>
    private Vector2 GetValidPosition(Widget widget, Vector2 currentPos, Vector2 currentSize)
    {
        // Ensure position is within Widget Layout Editor
        currentPos = GetPositionWithinWindowBounds(widget, currentPos, currentSize);
        Vector2 currentPosCartesian = currentPos;
        currentPosCartesian.y = -currentPos.y;
        Vector2 currentBottomRight = currentPosCartesian + currentSize;

        // Prevent overlaps
        foreach (Widget _widget in addedWidgets) {
            if (widget == _widget) {
                continue;
            }

            if (allowOverlappingWidgets && widgetsThatCanBeOverlapped.Contains(_widget)) {
                continue;
            }

            // Get coordinates of current widget being loop through in addedWidgets in cartesian coordinates
            Vector2 otherWidgetTopLeft = _widget.GetPosition();
            Vector2 otherWidgetSize = _widget.GetSize();
            Vector2 otherWidgetBottomRight = new Vector2(otherWidgetTopLeft.x + otherWidgetSize.x, otherWidgetTopLeft.y - otherWidgetSize.y);
            otherWidgetTopLeft.y = -otherWidgetTopLeft.y;
            otherWidgetBottomRight.y = -otherWidgetBottomRight.y;
            
            // Strict comparisons let widgets whose edges merely touch count as not overlapping.
            if (currentBottomRight.x > otherWidgetTopLeft.x && currentPosCartesian.x < otherWidgetBottomRight.x && currentBottomRight.y > otherWidgetTopLeft.y && currentPosCartesian.y < otherWidgetBottomRight.y) {
                float horizontalOffsetFromCenter = (otherWidgetSize.x - currentSize.x) / 2;
                // This works out to the current widget's center x: with x 150, width 60 and other
                // width 200, 150 - 70 + 100 = 180 = 150 + 30. That center goes to LinearTransform
                // with the other widget's left and right edges and the range 0 to 1; the vertical
                // lines do the same for center y.
                float currentLeftWithHorizontalOffset = currentPosCartesian.x - horizontalOffsetFromCenter + otherWidgetSize.x / 2;
                float distToLeft = EVRAFEN.Utilities.MathUtils.LinearTransform(currentLeftWithHorizontalOffset, otherWidgetTopLeft.x, otherWidgetBottomRight.x, 0, 1);
                float distToRight = 1 - distToLeft;
                float verticalOffsetFromCenter = otherWidgetSize.y / 2 - currentSize.y / 2;
                float currentTopWithVerticalOffset = currentPosCartesian.y - verticalOffsetFromCenter + otherWidgetSize.y / 2;
                float distToTop = EVRAFEN.Utilities.MathUtils.LinearTransform(currentTopWithVerticalOffset, otherWidgetTopLeft.y, otherWidgetBottomRight.y, 0, 1);
                float distToBot = 1 - distToTop;

                // The smallest value picks the side: left of the other widget, above it, right of
                // it or below it, with ties going in that order. Moves build up over the loop, so
                // a later widget can push it again and earlier ones are not rechecked.
                if (distToLeft <= distToTop && distToLeft <= distToRight && distToLeft <= distToBot) {
                    currentPosCartesian.x = otherWidgetTopLeft.x - currentSize.x;
                } else if (distToTop <= distToLeft && distToTop <= distToRight && distToTop <= distToBot) {
                    currentPosCartesian.y = otherWidgetTopLeft.y - currentSize.y;
                } else if (distToRight <= distToLeft && distToRight <= distToTop && distToRight <= distToBot) {
                    currentPosCartesian.x = otherWidgetBottomRight.x;
                } else if (distToBot <= distToLeft && distToBot <= distToTop && distToBot <= distToRight) {
                    currentPosCartesian.y = otherWidgetBottomRight.y;
                }
            }
        }

        return new Vector2(currentPosCartesian.x, -currentPosCartesian.y);
    }

    /// <summary>
    /// Returns false when the widget, at this top-left and size, would leave the panel or overlap a
    /// widget not exempted by the snapshot. By default it stops at the first failure. With
    /// findAllIntersections it runs on and lists every overlapping widget, and it also returns
    /// false when only the bounds failed.
    /// </summary>
    private bool IsValidPosition(Widget widget, Vector2 currentPos, Vector2 currentSize, out List<Widget> intersectingWidgets, bool findAllIntersections = false)
    {
        bool isValid = true;
        intersectingWidgets = new List<Widget>();
        Vector2 currentPosCartesian = currentPos;
        currentPosCartesian.y = -currentPos.y;
        Vector2 currentBottomRight = currentPosCartesian + currentSize;

        // Determines if widget would intersect the window boundary
        if (currentPosCartesian.x < 0 || currentBottomRight.x > widgetLayout.rect.size.x || currentPosCartesian.y < 0 || currentBottomRight.y > widgetLayout.rect.size.y) {
            isValid = false;
            if (!findAllIntersections) {
                return isValid;
            }
        }

        // Determines if widget would intersect other widgets.
        foreach (Widget _widget in addedWidgets) {
            if (widget == _widget) {
                continue;
            }

            if (allowOverlappingWidgets && widgetsThatCanBeOverlapped.Contains(_widget)) {
                continue;
            }

            // Get coordinates of current widget being loop through in addedWidgets in cartesian coordinates
            Vector2 otherWidgetTopLeft = _widget.GetPosition();
            Vector2 otherWidgetSize = _widget.GetSize();
            Vector2 otherWidgetBottomRight = new Vector2(otherWidgetTopLeft.x + otherWidgetSize.x, otherWidgetTopLeft.y - otherWidgetSize.y);
            otherWidgetTopLeft.y = -otherWidgetTopLeft.y;
            otherWidgetBottomRight.y = -otherWidgetBottomRight.y;

            if (currentBottomRight.x > otherWidgetTopLeft.x && currentPosCartesian.x < otherWidgetBottomRight.x && currentBottomRight.y > otherWidgetTopLeft.y && currentPosCartesian.y < otherWidgetBottomRight.y) {
                isValid = false;
                if (findAllIntersections) {
                    intersectingWidgets.Add(_widget);
                } else {
                    return false;
                }
            }
        }

        return isValid;
    }
}
