/*
 * Works out the sun's position from the current date in JulianDate and labels the sun object in
 * the scene. Start creates a clickable marker that moves the camera target to this transform. Each
 * frame, Update recomputes the sun's mean anomaly, mean longitude and true longitude, then rotates
 * its position from ecliptic to equatorial axes. MeanAnom and MeanLongitude are public so other
 * code can read them.
 */
using System;
using Astro;
using UnityEngine;

public class Sun : MonoBehaviour
{
    private double longitudePeri;
    private double ecc;
    private double meanDistance = 1;
    private double longitude;
    private Vector3 offset = Vector3.zero;

    public double MeanAnom;
    public double MeanLongitude;

    private JulianDate julianDate;

    private const double degToRad = 0.0174532925199433;

    void Start()
    {
        julianDate = JulianDate.Instance;

        // Setup Scene Object Marker
        SceneObjectMarker marker = SceneObjectManager.Instance
            .CreateMarker(transform, SceneObjectManager.MarkerGroup.Sun).GetComponent<SceneObjectMarker>();

        marker.SetText(transform.name);
        marker.SetTextColor(Color.green);

        // Set Marker offset
        Vector3 offset = new Vector3( 0, transform.GetChild(0).lossyScale.y / 1.7f, 0 ); // Dynamically set text offset so it adjusts with sun size
        marker.SetOffset( offset);

        marker.SetBackgroundOpacity(0.6f);
        marker.SetTextScale(2.2f);
        marker.ToggleIcon(false);

        // Marker Click Functions
        marker.LeftClickAction = () => MainCanvas.Instance.CameraControl.SetTarget(transform);
    }

    private void Update()
    {
        //NOTE: https://nssdc.gsfc.nasa.gov/planetary/factsheet/sun.html
        double daysSinceEpoch = julianDate.JulianNumber() - 2451543.5;

        longitudePeri = 282.9404 + 4.70935E-5 * daysSinceEpoch;
        ecc = 0.016709 - 1.151E-9 * daysSinceEpoch;

        MeanAnom = 356.0470 + 0.9856002585 * daysSinceEpoch;
        double obliquity = 23.4393 - 3.563E-7 * daysSinceEpoch;
        
        // MeanAnom is wrapped into 0 to 360 before use, while the mean longitude is not wrapped
        // and can exceed 360.
        MeanAnom = Rev(MeanAnom);
        MeanLongitude = longitudePeri + MeanAnom;

        // Eccentricity converted from radians to degrees so it can be added to an angle in
        // degrees.
        double eccentricityDegrees = (57.2957795130823  * ecc);

        // First-order solution of Kepler's equation for the eccentric anomaly E, in degrees.
        double E = MeanAnom + eccentricityDegrees * SinDeg(MeanAnom) * (1.0 + ecc * CosDeg(MeanAnom));

        // xv and yv are the position in the orbit plane with perihelion on the x axis, in units of
        // the mean distance, and their length is the sun's distance.
        double xv = CosDeg(E) - ecc;
        double yv = SinDeg(E) * Math.Sqrt(1.0 - ecc * ecc);
        double radius = Math.Sqrt(xv * xv + yv * yv);

        double v = Math.Atan2(yv, xv) * 57.2957801818847656;  // Real longitude from true anomaly

        longitude = v + longitudePeri;
        // Brings the longitude below 360 in size, and the C# remainder keeps the sign of the sum.
        longitude %= 360;

        // Position in orbital plane
        // Assuming z 0
        double x = radius * CosDeg(longitude);
        double y = radius * SinDeg(longitude);

        // Ecliptic 
        double xEquatorial = x;
        // Rotates about the x axis by the obliquity, with the zero terms standing for the ecliptic
        // z coordinate.
        double yEquatorial = y * CosDeg(obliquity) - 0.000000000 * SinDeg(obliquity); // Assuming z and Eclipticlatitude 0
        double zEquatorial = y * SinDeg(obliquity) + 0.000000000 * CosDeg(obliquity);
        double distance = Math.Sqrt(xEquatorial * xEquatorial + yEquatorial * yEquatorial + zEquatorial * zEquatorial);
    }

    double SinDeg(double degrees)
    {
        return Math.Sin(degToRad * degrees);
    }

    double CosDeg(double degrees)
    {
        return Math.Cos(degToRad * degrees);
    }

    /// <summary>
    /// Wraps an angle into 0 to 360: 725 gives 725 − 2·360 = 5, and −30 gives −30 + 360 = 330.
    /// </summary>
    private double Rev (double value)
    {
        double rvalue = value - Math.Floor(value / 360.0) * 360.0;
        if (rvalue < 0)
            rvalue += 360;
        return rvalue;
    }
}
