/*
 * Draws a labelled XYZ gizmo: one line object with eight vertices and six text markers reading +X
 * through -Z. Start builds both, so every other method depends on Start having run first. The
 * Set*, Follow* and GroundStationAxis methods align this object to a planet, ground station,
 * satellite or arbitrary transform. Markers are positioned as offsets computed from this object's
 * rotation and scale combined with the line scale. For that reason UpdateMarkerPositions must be
 * called again after either changes, and SetAxesSize and GroundStationAxis do not call it. Initial
 * visibility follows EVRAFENSettings.ShowAxis.
 */
using UnityEngine;

public class AxisControl : MonoBehaviour
{
    private GameObject AxisLine;

    /// <summary>
    /// Filled in Start, with one marker per entry of axisPoints.
    /// </summary>
    private SceneObjectMarker[] axisMarkers = new SceneObjectMarker[6];
    /// <summary>
    /// Order matches the names in SetAxisNames: +X, -X, +Y, -Y, +Z, -Z.
    /// </summary>
    private readonly Vector3[] axisPoints = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
    /// <summary>
    /// The two ends of each axis, with the origin between the X and Y pairs and between the Y and Z
    /// pairs. The eight indices and eight colours used in Start and SetColour must match this
    /// count.
    /// </summary>
    private readonly Vector3[] axisVertices = { Vector3.right, Vector3.left, Vector3.zero, Vector3.up, Vector3.down, Vector3.zero, Vector3.forward, Vector3.back };

    private Color color = new Color(1f, 1f, 1f, 0.8f);

    private const float lineLengthDefault = 0.7f;
    /// <summary>
    /// Labels sit 5% beyond the end of each line.
    /// </summary>
    private const float markerOffset = 1.05f;

    private void Start()
    {
        int[] indices = { 0, 1, 2, 3, 4, 5, 6, 7 };
        Color[] colours = { color, color, color, color, color, color, color, color };
        AxisLine = LineManager.Instance.CreatePoints(axisVertices, indices, colours);
        AxisLine.transform.parent = gameObject.transform;
        AxisLine.transform.position = Vector3.zero;
        // Lines end at 0.7 of this object's unit scale by default.
        AxisLine.transform.localScale = Vector3.one * lineLengthDefault;

        for (int i = 0; i < axisMarkers.Length; i++)
        {
            axisMarkers[i] = CreateMarker();
        }

        SetAxisNames("+X", "-X", "+Y", "-Y", "+Z", "-Z");

        // Runs last, so a hidden gizmo still has its line and markers built.
        gameObject.SetActive(EVRAFENSettings.ShowAxis);
    }

    private SceneObjectMarker CreateMarker()
    {
        SceneObjectMarker axisMarker = SceneObjectManager.Instance.CreateMarker(transform, SceneObjectManager.MarkerGroup.Misc).GetComponent<SceneObjectMarker>();
        axisMarker.SetTextColor(color);
        axisMarker.SetTextScale(1.5f);
        axisMarker.ToggleMouseInteraction(false);
        axisMarker.ToggleIcon(false);
        axisMarker.ToggleBackground(false);
        axisMarker.TogglePinnedToPoint(true);

        return axisMarker;
    }

    public void SetAxesSize(float lineLength = lineLengthDefault)
    {
        AxisLine.transform.localScale = Vector3.one * lineLength;
    }

    public void SetColour(Color color)
    {
        this.color = color;
        // The whole colour array is replaced, and its length of eight must equal the vertex count.
        AxisLine.GetComponent<MeshFilter>().mesh.colors = new Color[8] { color, color, color, color, color, color, color, color };
        foreach (var m in axisMarkers)
        {
            m.SetTextColor(color);
        }
    }

    public void SetAxisNames(string xPosName = "+X", string xNegName = "-X",
        string yPosName = "+Y", string yNegName = "-Y",
        string zPosName = "+Z", string zNegName = "-Z")
    {
        string[] names = { xPosName, xNegName, yPosName, yNegName, zPosName, zNegName };

        for (int i = 0; i < axisMarkers.Length; i++)
        {
            axisMarkers[i].SetText(names[i]);
        }
    }

    public void SetTarget(Transform target, bool updateMarkers = true)
    {
        transform.position = target.position;
        transform.localScale = target.lossyScale;
        transform.rotation = target.rotation;
        if (updateMarkers)
            UpdateMarkerPositions();
    }

    public void GroundStationAxis(Transform Target)
    {
        transform.localScale = Target.localScale;
        // Turns the gizmo 180 degrees about Y relative to the target, leaving position and markers
        // unchanged.
        transform.rotation = Target.rotation * Quaternion.Euler(0, -180, 0);
    }

    public void SetTargetPlanet(Transform target)
    {
        transform.position = Vector3.zero;
        // Scale is taken from the target's first child, while rotation comes from the target
        // itself.
        transform.localScale = target.GetChild(0).lossyScale;
        transform.rotation = target.rotation;
        UpdateMarkerPositions();
    }

    public void FollowGroundStation(Transform Target)
    {
        transform.position = Target.position;
        transform.rotation = Target.rotation;
        UpdateMarkerPositions();
    }

    public void FollowSatellite(Satellite satellite)
    {
        transform.position = satellite.transform.position;
        // Orientation comes from the satellite's nadir-velocity attitude, not its transform.
        transform.rotation = satellite.CalculateNadirVelocityAttitude();
        UpdateMarkerPositions();
    }

    private void ToggleMarkers(bool enabled)
    {
        foreach (var marker in axisMarkers)
        {
            marker.ToggleVisibility(enabled);
        }
    }

    public void UpdateMarkerPositions()
    {
        // Uses only the x components. For example, scale 2 with the line at 0.7 gives 1.4, so with
        // identity rotation +X lands at (1.47, 0, 0).
        var totalScale = transform.localScale.x * AxisLine.transform.localScale.x;
        for (int i = 0; i < axisMarkers.Length; i++)
        {
            // The unit direction is rotated by this object's rotation before being scaled.
            var mPoint = transform.rotation * axisPoints[i] * markerOffset;
            axisMarkers[i].SetOffset(mPoint * totalScale);
        }
    }

    public void ToggleLinesAndMarkers(bool enabled)
    {
        ToggleMarkers(enabled);
        // Hides the line and labels without deactivating this object.
        AxisLine.gameObject.SetActive(enabled);
    }
}
