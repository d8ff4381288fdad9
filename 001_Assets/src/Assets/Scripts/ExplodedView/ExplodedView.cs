/*
 * Shows a copy of the current satellite's model under this object, moves its mesh parts out from
 * their places and back, and lists the selected part's telemetry in the info box.
 * SetCurrentSatellite must be called before ToggleView(true), which clones the model and records
 * each part's start position. While an animation runs, Update moves the shared explosion fraction
 * toward 0 or 1 and places every part from it. Parts are selected through the camera's event or by
 * name, and the info box's live values are refreshed whenever telemetry finishes loading.
 */
using System;
using System.Collections.Generic;
using EVRAFEN.Telemetry;
using UnityEngine;

/// <summary>
/// The exploded view of the selected satellite: a copy of its model at the scene's origin (seen by the ExplodedViewCamera),
/// whose parts move apart and back, and whose selected part shows its telemetry in the part info box.
/// </summary>
public class ExplodedView : MonoBehaviour
{
    [SerializeField] private ExplodedViewCamera explodedViewCamera;
    [SerializeField] private SatellitePartInfoBox partInfoBox;
    [Tooltip("How far the parts move out, as a multiple of their distance from their parent.")]
    [SerializeField] private float explodeDistanceMultiplier = 2f;
    [Tooltip("Seconds to explode or collapse.")]
    [SerializeField] private float animationDuration = 1f;

    private Satellite currentSatellite;
    private Transform model;
    /// <summary>
    /// Keyed by the clone's part transforms; exploding scales each start position, so a part
    /// sitting at its parent's origin never moves.
    /// </summary>
    private readonly Dictionary<Transform, Vector3> partStartPositions = new Dictionary<Transform, Vector3>();
    private float explosion; // 0 collapsed, 1 exploded
    private Action onAnimationFinished;

    private string SatelliteID => currentSatellite.PrivedexID ?? string.Empty;

    public Transform SelectedPart { get; private set; }
    public bool IsAnimating { get; private set; }
    public bool IsAnimatingOutwards { get; private set; }

    private void Awake()
    {
        explodedViewCamera.OnPartSelected += SelectPart;
        partInfoBox.OnCloseButtonClick += () => SelectedPart = null;
        // This event is static, so the handler is removed in OnDestroy; otherwise the event would
        // keep calling a destroyed view.
        TelemetryDataManager.OnDataLoadComplete += UpdatePartTelemetry;
    }

    private void OnDestroy()
    {
        TelemetryDataManager.OnDataLoadComplete -= UpdatePartTelemetry;
    }

    private void Update()
    {
        if (!IsAnimating)
        {
            return;
        }

        // Example: with a duration of 1 s at 60 fps, explosion moves by about 0.0167 a frame and
        // reaches 1 after about 60 frames; Clamp01 lands it exactly on 0 or 1, which the end check
        // below needs.
        explosion = Mathf.Clamp01(explosion + (IsAnimatingOutwards ? 1 : -1) * Time.deltaTime / animationDuration);
        float t = Mathf.SmoothStep(0, 1, explosion);
        foreach (KeyValuePair<Transform, Vector3> part in partStartPositions)
        {
            // With a multiplier of 2, a part starting at (1,0,0) ends at (2,0,0) and is at
            // (1.5,0,0) when t is 0.5.
            part.Key.localPosition = Vector3.Lerp(part.Value, part.Value * explodeDistanceMultiplier, t);
        }

        if (explosion == (IsAnimatingOutwards ? 1 : 0))
        {
            IsAnimating = false;
            // The callback is cleared before it runs, so a callback that starts another animation
            // keeps that animation's own callback.
            Action finished = onAnimationFinished;
            onAnimationFinished = null;
            finished?.Invoke();
        }
    }

    public void SetCurrentSatellite(Satellite satellite)
    {
        currentSatellite = satellite;
    }

    /// <summary>
    /// Creates the collapsed copy of the current satellite's model, or removes it
    /// </summary>
    public void ToggleView(bool isVisible)
    {
        // An existing copy is always removed first, so true rebuilds the copy from the current
        // satellite and false only removes it.
        if (model != null)
        {
            HidePartInfoBox();
            SelectedPart = null;
            IsAnimating = false;
            onAnimationFinished = null;
            partStartPositions.Clear();
            Destroy(model.gameObject);
            model = null;
        }
        if (!isVisible)
        {
            return;
        }

        model = Instantiate(currentSatellite.SatModel.gameObject, transform).transform;
        model.localPosition = Vector3.zero;
        model.gameObject.SetActive(true);
        explosion = 0;
        // Inactive children are included; the root is left out so the whole model is not moved,
        // and children without a MeshRenderer stay in place.
        foreach (MeshRenderer part in model.GetComponentsInChildren<MeshRenderer>(true))
        {
            if (part.transform != model)
            {
                partStartPositions[part.transform] = part.transform.localPosition;
            }
        }
    }

    public void StartExplode()
    {
        Animate(true, null);
    }

    /// <param name="onCollapsed">Called once the parts are back in place</param>
    public void StartCollapse(Action onCollapsed)
    {
        Animate(false, onCollapsed);
    }

    /// <summary>
    /// Turns the running animation back
    /// </summary>
    /// <param name="onFinished">Called when the turned animation ends</param>
    public void SwitchExplodeDirection(Action onFinished)
    {
        // Animate does not reset explosion, so a reversal retraces from the current point: outward
        // at 0.4 reversed returns to 0 in 0.4 of the duration. The previous callback is replaced
        // without being called.
        Animate(!IsAnimatingOutwards, onFinished);
    }

    /// <summary>
    /// Where the part appears in the main camera's world, which the exploded view is drawn over
    /// </summary>
    public Vector3 CalculatePartVisualPosition(Transform part)
    {
        // Example: with Scale 2 and VisualScale 0.5, a part at (3,0,0) appears at the target's
        // position plus (3,0,0).
        return CameraControl.CurrentTarget.position + part.position * (CameraControl.Scale * ExplodedViewCamera.VisualScale);
    }

    public void SelectPartByName(string partName)
    {
        // Searches every transform of the copy, not only the mesh parts, and takes the first match
        // by name.
        Transform part = FindPart(partName);
        if (part != null)
        {
            SelectPart(part);
        }
    }

    public void ClearSelectionPartByName(string partName)
    {
        if (SelectedPart != null && SelectedPart.name == partName)
        {
            SelectPart(null);
        }
    }

    public void HidePartInfoBox()
    {
        partInfoBox.Close();
    }

    private void Animate(bool outwards, Action onFinished)
    {
        IsAnimatingOutwards = outwards;
        IsAnimating = true;
        onAnimationFinished = onFinished;
    }

    private Transform FindPart(string partName)
    {
        if (model == null)
        {
            return null;
        }
        return Array.Find(model.GetComponentsInChildren<Transform>(true), part => part.name == partName);
    }

    /// <summary>
    /// Selects a part and lists its telemetry, or clears the selection (null)
    /// </summary>
    private void SelectPart(Transform part)
    {
        SelectedPart = part;
        if (part == null)
        {
            HidePartInfoBox();
            return;
        }
        // The metadata may be null; GetPartTelemetry then gives an empty dictionary.
        List<TelemetryMetadata> partMetadata = TelemetryDataManager.GetAllMetadataForCADPart(SatelliteID, part.name);
        partInfoBox.ListTelemetryItems(currentSatellite, part, GetPartTelemetry(partMetadata), partMetadata);
    }

    private void UpdatePartTelemetry()
    {
        if (SelectedPart != null)
        {
            // Only the live values are refreshed here; the listed items are left as they are.
            partInfoBox.UpdateLiveTelemetry(GetPartTelemetry(TelemetryDataManager.GetAllMetadataForCADPart(SatelliteID, SelectedPart.name)));
        }
    }

    private Dictionary<string, TelemetryData> GetPartTelemetry(List<TelemetryMetadata> partMetadata)
    {
        return partMetadata == null
            ? new Dictionary<string, TelemetryData>()
            : TelemetryDataManager.GetTelemetryForCADPart(SatelliteID, partMetadata);
    }
}
