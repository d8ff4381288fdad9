/*
 * Runs a measuring mode in which the user picks two scene objects and a measurement line is drawn
 * between them. Awake registers the singleton, wires the mode toggle and subscribes to satellite
 * and ground station deletion. While the mode is on, Update turns clicks over the viewport into
 * picks. The first pick becomes target A and spawns a targeting line that follows the mouse or
 * snaps to a hovered object. The second pick promotes that same line into the stored list, which
 * is refreshed each frame with the camera scale and reported through the static created and
 * deleted events.
 */
using System;
using System.Collections.Generic;
using EVRAFEN.EntityContext;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MeasureModeManager : MonoBehaviour
{
    public static event Action<MeasurementLine, bool> OnMeasurementLineCreated;
    public static event Action<MeasurementLine, bool> OnMeasurementLineDeleted;

    public Toggle MeasureModeToggle;
    /// <summary>
    /// Orange palette swapped onto the toggle while the mode is on; the default block captured in
    /// Awake is put back when it turns off.
    /// </summary>
    readonly ColorBlock MeasureModeToggleEnabledColors = new ColorBlock
    {
        colorMultiplier = 1,
        fadeDuration = 0.1f,
        normalColor = new Color(204f / 255, 102f / 255, 0),
        selectedColor = new Color(204f / 255, 102f / 255, 0),
        pressedColor = new Color(0.6f, 0.3f, 0),
        highlightedColor = new Color(1f, 0.63f, 0.31f),
        disabledColor = new Color(0.24f, 0.12f, 0)
    };
    ColorBlock MeasureModeToggleDefaultColors;

    [SerializeField] private Camera mainCamera;
    [SerializeField] private CameraControl cameraControl;
    [SerializeField] private ContextMenuHandler ContextMenuHandler;
    [SerializeField] private Texture2D measureModeCursor;
    [SerializeField] private GameObject measurementLine;
    [SerializeField] private Canvas measureModeCanvas;
    [SerializeField] private LayerMask objectSelectLayers;
    /// <summary>
    /// targetA is the pending first pick; targetB is only set for the moment inside SetTarget
    /// before ClearTargets resets it; hoverTarget is what the targeting line snaps to.
    /// </summary>
    Transform targetA, targetB, hoverTarget;
    /// <summary>
    /// The line drawn from targetA while a second pick is pending; null when no selection is in
    /// progress.
    /// </summary>
    MeasurementLine targetingLine;
    List<MeasurementLine> measurementLines;

    public bool MeasureModeEnabled { get; private set; }
    public bool HasSelectedTarget { get; private set; }
    public bool IsSelectingTarget { get; private set; }

    private static MeasureModeManager _instance;
    public static MeasureModeManager Instance { get { return _instance; } }
    private void Awake()
    {
        HasSelectedTarget = false;
        measurementLines = new();
        // Read before the listener below is added, so it holds the toggle's own colors and not the
        // enabled palette.
        MeasureModeToggleDefaultColors = MeasureModeToggle.colors;

        MeasureModeToggle.onValueChanged.AddListener(delegate (bool value) { ToggleMeasureMode(value); });

        // A second instance destroys its own GameObject and leaves the first in _instance.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        // Lines ending at a satellite or ground station are removed before that object is deleted,
        // so no line keeps its transform.
        SatelliteManager.BeforeSatelliteDeleted += (satellite, shouldRefresh) => DeleteLinesWithTarget(satellite.transform);
        GroundStationManager.BeforeGroundStationDeleted += (groundStation, shouldRefresh) => DeleteLinesWithTarget(groundStation.transform);
    }

    private void Update()
    {
        if (MeasureModeEnabled)
        {
            RefreshCursor();

            if (UIViewportDetection.Instance.IsOverViewport)
            {
                // Middle click always picks; left click picks only while the create-measurement
                // hotkey is held. Clicks landing on a marker are skipped here.
                if (Input.GetMouseButtonDown(2) || IsSelectingTarget && Input.GetMouseButtonDown(0))
                {
                    if (!IsMouseTargetingMarker())
                    {
                        SetTarget(GetSelectedTarget());
                    }
                }
            }

            foreach (var measurementLine in measurementLines)
            {
                // Lines whose targets are inactive are hidden, and only visible lines are
                // refreshed with the current camera scale.
                measurementLine.ToggleVisibility(measurementLine.HasActiveTargets());
                if (measurementLine.gameObject.activeSelf)
                {
                    measurementLine.Refresh(CameraControl.Scale);
                }
            }

            if (targetingLine != null)
            {
                // While the cursor is over a marker the raycast is skipped, so a hoverTarget set
                // through SetHoverTarget is kept.
                if (!IsMouseTargetingMarker()) hoverTarget = GetSelectedTarget();
                // With nothing hovered, or target A itself, the free end follows the mouse: screen
                // position with z = 1 becomes a world point one unit in front of the camera.
                if (hoverTarget == null || hoverTarget == targetA)
                {
                    targetingLine.ClearTargetB();
                    Vector3 mousePosition = Input.mousePosition;
                    mousePosition.z = 1;
                    Vector3 convertedMousePos = mainCamera.ScreenToWorldPoint(mousePosition);
                    targetingLine.SetMousePosition(convertedMousePos);
                    targetingLine.Refresh(CameraControl.Scale);
                }
                else if (hoverTarget != targetingLine.TargetB.Target && !MeasurementLineExists(targetA, hoverTarget))
                {
                    targetingLine.SetTargetB(hoverTarget, CameraControl.Scale);
                }

                targetingLine.Refresh(CameraControl.Scale);
            }
        }
    }

    private void RefreshCursor()
    {
        // Cursor based on measure mode input
        if (HotkeyManager.Instance.KeyDown(HotkeyManager.KeyNames.CreateMeasurement, false))
        {
            IsSelectingTarget = true;
            Cursor.SetCursor(measureModeCursor, Vector2.zero, CursorMode.Auto);
            Cursor.visible = false;
            Cursor.visible = true;
        }
        else if (HotkeyManager.Instance.KeyUp(HotkeyManager.KeyNames.CreateMeasurement))
        {
            IsSelectingTarget = false;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.visible = false;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Reached from the toggle listener and from direct calls; SetIsOnWithoutNotify syncs the UI
    /// without calling back in, and ClearTargets(true) drops any half-drawn line whichever way the
    /// mode switches.
    /// </summary>
    public void ToggleMeasureMode(bool isEnabled)
    {
        MeasureModeEnabled = isEnabled;
        MeasureModeToggle.SetIsOnWithoutNotify(MeasureModeEnabled);

        MeasureModeToggle.colors = MeasureModeEnabled ? MeasureModeToggleEnabledColors : MeasureModeToggleDefaultColors;

        ToggleLineVisibility(MeasureModeEnabled);
        measureModeCanvas.gameObject.SetActive(MeasureModeEnabled);
        
        ClearTargets(true);
    }

    // Determine if the mouse is currently hovering over a marker. Used for determining if marker event is detailed enough to be selectable target
    private bool IsMouseTargetingMarker()
    {
        // https://docs.unity3d.com/ScriptReference/EventSystems.GraphicRaycaster.html
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, results);
        if (results.Count > 0)
        {
            // Only the topmost UI hit is tested; it counts as a marker when it sits on layer 14,
            // and an empty result returns false.
            return results[0].gameObject.layer == 14;
        }
        else
        {
            return false;
        }
        
    }

    // Gets target from selected object in the scene under the cursor. This does not include markers
    private Transform GetSelectedTarget()
    {
        RaycastHit hit;
        // Casts from the camera through the cursor with unlimited range, limited to
        // objectSelectLayers; null when nothing is hit.
        if (Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, objectSelectLayers))
        {
            return hit.transform;
        }
        return null;
    }

    // Sets target A or B depending on current state. If target B is set, a line will be created
    public void SetTarget(Transform target)
    {
        // Try to set Target A
        if (target == null)
        {
            // A null pick changes nothing, so clicking empty space keeps any pending selection.
            return;
        }
        else if (targetA == null)
        {
            HasSelectedTarget = true;
            targetA = target;
            CreateTargetingLine();
        }
        // Try to set Target B
        else if (targetB == null)
        {
            // Picking target A again, or a pair that already has a line, cancels the whole
            // selection and deletes the targeting line.
            if (target == targetA || MeasurementLineExists(targetA, target))
            {
                ClearTargets(true);
            }
            else
            {
                // The targeting line becomes the stored line, then ClearTargets(false) forgets it
                // without deleting it, since it now lives in measurementLines.
                targetB = target;
                CreateLine();
                ClearTargets(false);
            }
        }
    }

    public void SetHoverTarget(Transform target)
    {
        hoverTarget = target;
    }

    public void ClearTargets(bool shouldDeleteTargetingLine)
    {
        targetA = null;
        targetB = null;
        hoverTarget = null;
        IsSelectingTarget = false;
        HasSelectedTarget = false;
        // The targeting line was never added to measurementLines, so the Remove inside DeleteLine
        // finds nothing, but the deleted event still fires for it.
        if (shouldDeleteTargetingLine && targetingLine != null) DeleteLine(targetingLine, false);
        targetingLine = null;
    }

    private void CreateTargetingLine()
    {
        // Spawned from the prefab as a child of this manager.
        GameObject newMeasurementLineObject = Instantiate(measurementLine, transform);
        targetingLine = newMeasurementLineObject.GetComponent<MeasurementLine>();
        targetingLine.Initialize(targetA);
    }

    private void CreateLine()
    {
        // No new object is made; the right-click callback captures this line so the context menu
        // opens for it.
        MeasurementLine newLine = targetingLine;
        newLine.SetTargetB(targetB, CameraControl.Scale, onMarkerRightClick: () => SecondaryClickMeasurementLine(newLine));
        measurementLines.Add(newLine);
        OnMeasurementLineCreated?.Invoke(newLine, true);
    }

    private void SecondaryClickMeasurementLine(MeasurementLine line)
    {
        ContextMenuHandler.CloseContextMenu();
        ContextMenuHandler.ConfigureMeasurementLineContextMenu(line);
    }

    public void DeleteAllLines()
    {
        // Each deletion shrinks the list, so i always equals Count - 1 and every call passes true:
        // with 3 lines, 2 == 2, then 1 == 1, then 0 == 0.
        for (int i = measurementLines.Count - 1; i >= 0; i--)
        {
            DeleteLine(measurementLines[i], i == measurementLines.Count - 1);
        }
    }

    public void DeleteLine(MeasurementLine line, bool shouldRefresh)
    {
        // Raised before removal and Delete, so listeners still see a live line.
        OnMeasurementLineDeleted?.Invoke(line, shouldRefresh);
        measurementLines.Remove(line);
        line.Delete();
    }

    public void ToggleLineVisibility(bool isVisible)
    {
        foreach (var line in measurementLines)
        {
            line.ToggleVisibility(isVisible);
        }
    }

    public void DeleteLinesWithTarget(Transform target)
    {
        // A pending selection that starts at the deleted object is cancelled first.
        if (targetA != null && targetA == target) ClearTargets(true);
        List<MeasurementLine> linesToDelete = new();
        for (int i = measurementLines.Count - 1; i >= 0; i--)
        {
            if (measurementLines[i].HasTarget(target))
            {
                linesToDelete.Add(measurementLines[i]);
            }
        }
        // Matches are collected first because DeleteLine edits the list; only the last deletion
        // passes true, so listeners refresh once per batch.
        for (int i = 0; i <  linesToDelete.Count; i++)
        {
            DeleteLine(linesToDelete[i],  i == linesToDelete.Count - 1);
        }
    }

    // Check if a measurement line has been created for the passed targets
    // Note: This is relatively slow to do every time a target is selected... but it is fine for now for performance reasons
    private bool MeasurementLineExists(Transform targetA, Transform targetB)
    {
        // Linear scan over every stored line, run on each second pick and each hover change.
        foreach (var line in measurementLines)
        {
            if (line.HasTargets(targetA, targetB))
            {
                return true;
            }
        }
        return false;
    }
}
