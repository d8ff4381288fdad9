/*
 * Places and sizes a projected decal on a planet's surface under a satellite to show its ground
 * field of view. Each Update turns the satellite's latitude and longitude into a surface point on
 * a sphere of diameter Planet.lossyScale.x and works out a cone size from its altitude and first
 * sensor's FOV. LateUpdate then applies that size, turns the point with the planet's rotation and
 * aims the decal at the planet's centre. The renderer is turned off at Start, and it is shown only
 * while ShowGroundFOV is set and the satellite has not crashed.
 */
using System;
using LlockhamIndustries.Decals;
using UnityEngine;

public class FOV : MonoBehaviour
{
    /// <summary>
    /// Degrees-to-radians factor (π/180), used for latitude, longitude and FOV angles.
    /// </summary>
    private const double Deg2Rad = 0.0174532925199433;

    private readonly float scalingFactor = 10000.0f;

    private double clampedFOV;
    private double coneSize;
    private ProjectionRenderer fovRender;
    private double lat;
    private double lon;
    private Vector3 pos;
    public Transform Planet;
    private double radius;
    public Satellite Satellite;
    private double centralAngle;
    private double nadirAngle;
    private double supplimentaryAngle;
    private double swathWidth;

    private void Start()
    {
        fovRender = GetComponent<ProjectionRenderer>();
        fovRender.enabled = false;
    }

    private void Update()
    {
        if (Satellite != null && Planet != null)
        {
            // Disable if the sat has crashed
            if (Satellite.Crashed)
            {
                fovRender.enabled = false;
                return;
            }

            fovRender.enabled = Satellite.ShowGroundFOV;

            // Angle Calcs
            lat = Satellite.Latitude * Deg2Rad;
            lon = Satellite.Longitude * Deg2Rad;
            // The planet's world x scale is taken as its diameter, so half of it is the sphere
            // radius used for the surface point.
            radius = Planet.lossyScale.x / 2.0f;

            // Convert from Polar to World Co-Ordinate For Transform
            pos.x = (float)(radius * Math.Cos(lat) * Math.Cos(lon));
            pos.z = (float)(radius * Math.Cos(lat) * Math.Sin(lon));
            // Unity is y-up, so latitude maps to y and longitude sweeps around the x–z plane; lat
            // 0 and lon 0 gives (radius, 0, 0).
            pos.y = (float)(radius * Math.Sin(lat));

            // Limit the width of the FOV cone so it doesn't fill to more than the entire hemisphere
            if (Satellite.Sensors[0].FOV > 155)
            {
                // 155 degrees is the largest cone width allowed; wider sensors are cut down to
                // this.
                clampedFOV = 155;
            }
            else
            {
                clampedFOV = Satellite.Sensors[0].FOV;
            }

            // Maths
            coneSize = (Satellite.Altitude / radius) * Math.Tan(clampedFOV / 2 * Deg2Rad) * (radius / scalingFactor);
        }

        // Only when both references are null is the renderer turned off; if just one is null it
        // keeps its last state.
        if (Planet == null && Satellite == null)
        {
            fovRender.enabled = false;
        }
    }

    private void LateUpdate()
    {
        if (Satellite != null && Planet != null)
        {
            // Scale and Position
            transform.localScale = Vector3.one * (float)coneSize * Planet.root.lossyScale.x;
            // pos is in the planet's own frame, so rotating it by the planet's rotation keeps the
            // spot under the satellite as the planet spins.
            transform.position = Planet.rotation * pos;

            // Rotation
            transform.LookAt(Planet.position);
        }
    }

    // Gets new cone data during playback
    public void GetNewConeData(Satellite Sat, Transform Planet)
    {
        // The radius comes from the passed transform's local scale, the central angle from the
        // Satellite field's altitude, and the FOV from Sat's GroundComms sensor; (1 − cos x) / 2
        // keeps the scale between 0 and 1, with x = 0 giving 0.
        radius = Planet.localScale.x / 2;
        double centralAngle = Math.Asin(radius / (radius + Satellite.Altitude));
        double UnityCircumfrance = Math.Sin((Sat.Sensors[Sensor.Defaults.GroundComms].FOV * Deg2Rad / 2) / 2) / Math.Sin(centralAngle);
        double temp = Math.Cos(UnityCircumfrance);
        double overlapFactor = 1.0f - ((temp + 1) / 2.0f);
        transform.localScale = Vector3.one * (float)overlapFactor;
    }

    /// <summary>
    /// Finds the nadir angle from half the FOV, the supplementary angle by the law of sines, and
    /// returns the arc length 2 × central angle × radius; it also overwrites the shared radius and
    /// angle fields, and Update resets radius each frame.
    /// </summary>
    private double CalcSwathWidth()
    {
        radius = Planet.localScale.x * scalingFactor;
        nadirAngle = (Satellite.Sensors[0].FOV / 2) * Deg2Rad;
        supplimentaryAngle = Math.Asin((radius + Satellite.Altitude) * Math.Sin(nadirAngle) / radius);
        centralAngle = supplimentaryAngle - nadirAngle;
        swathWidth = 2 * centralAngle * radius;
        return swathWidth;
    }
}
