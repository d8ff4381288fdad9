/*
 * Draws a fixed grey ring of points on a circle tilted 23.45 degrees about the x axis, built once
 * through LineManager, then moves the ring to Earth's position every frame.
 */
using UnityEngine;

public class GeoOrbitLine : MonoBehaviour
{
    public Transform Earth;

    GameObject geoLine;
    
    private void Awake()
    {
        float tilt = 23.45f;
        Quaternion rot = Quaternion.identity;
        rot.eulerAngles = Vector3.right * tilt;

        double circ = 2.0 * System.Math.PI;
        float increment = (float)(circ / 200);
        Vector3[] points = new Vector3[201];
        int[] pointsToDraw = new int[201];
        Color[] colors = new Color[201];

        int i = 0;
        // The ring radius is geoAltitude / 20000, so 42164 gives about 2.108 scene units; t steps
        // by 2π/200, which fills up to 201 array slots.
        float geoAltitude = 42164;
        for (float t = 0; t <= circ; t += increment)
        {
            points[i] = rot * (new Vector3(Mathf.Cos(t), 0, Mathf.Sin(t)) * geoAltitude / 20000);
            colors[i] = Color.grey;
            pointsToDraw[i] = i++;            
        }

        geoLine = LineManager.Instance.CreatePoints(points, pointsToDraw, colors);       
    }

    /// <summary>
    /// Runs after Update, so the ring follows Earth's position for the current frame.
    /// </summary>
    private void LateUpdate()
    {
        geoLine.transform.position = Earth.position;
    }
}
