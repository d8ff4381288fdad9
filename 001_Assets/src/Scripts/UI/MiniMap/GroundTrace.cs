using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the selected satellite's ground trace and the point below it on the mini map.
/// Points are (longitude, latitude) in degrees; the map spans -180..180 by -90..90 over this object's rectangle.
/// </summary>
public class GroundTrace : MonoBehaviour
{
    public static GroundTrace Instance;

    [Tooltip("Holds the trace as line segments, in this map's local space.")]
    [SerializeField] private MeshFilter traceLine;
    [Tooltip("Marks the point below the satellite.")]
    [SerializeField] private RectTransform satelliteIcon;

    private RectTransform map;
    private readonly List<Vector3> vertices = new List<Vector3>();
    private readonly List<int> segments = new List<int>();

    private void Awake()
    {
        Instance = this;
        map = GetComponent<RectTransform>();
        traceLine.mesh = new Mesh();
    }

    public void UpdateGroundTrace(List<Vector2> lonLatPoints)
    {
        vertices.Clear();
        segments.Clear();
        for (int i = 0; i < lonLatPoints.Count; i++)
        {
            vertices.Add(ToMap(lonLatPoints[i]));

            // Join each point to the one before, except where the trace wraps round the map's edge
            if (i > 0 && Mathf.Abs(lonLatPoints[i].x - lonLatPoints[i - 1].x) < 180)
            {
                segments.Add(i - 1);
                segments.Add(i);
            }
        }

        Mesh mesh = traceLine.mesh;
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetIndices(segments, MeshTopology.Lines, 0);
        traceLine.gameObject.SetActive(true);
    }

    public void SatellitePoint(Vector2 lonLat)
    {
        satelliteIcon.localPosition = ToMap(lonLat);
        satelliteIcon.gameObject.SetActive(true);
    }

    public void HideTracePoints()
    {
        traceLine.gameObject.SetActive(false);
        satelliteIcon.gameObject.SetActive(false);
    }

    private Vector3 ToMap(Vector2 lonLat)
    {
        Rect rect = map.rect;
        return new Vector3(rect.x + (lonLat.x + 180) / 360 * rect.width, rect.y + (lonLat.y + 90) / 180 * rect.height, 0);
    }
}
