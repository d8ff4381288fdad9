using UnityEngine;
using Newtonsoft.Json;

public class Sensor
{
    public static class Defaults
    {
        public static int GroundComms = 0;
        public static int SpaceComms = 1;
    }

    public string Name;

    private double _fov;

    public double FOV
    {
        get { return _fov; }
        set
        {
            _fov = value;
            FOVRadiansFromHorizon = (180d - _fov) / 2d * (System.Math.PI / 180d);
        }
    }

    public double FOVRadiansFromHorizon; // This determines since comms FOVs are angles of a cone of coverage (which is revolved in 3D space around an axis) where the angle of the cone is calculated from the horizon.
    public double transmission_power_KW;
    public bool Occlusion;
    public FOVCone sensorCone;
    public Transform sensorConeTransform;

    public Sensor(int theId, string theName, double theFOVDegrees, double thePowerKW, Transform theConeTransform)
    {
        this.Name = theName;
        this.FOV = theFOVDegrees;
        this.transmission_power_KW = thePowerKW;
        this.sensorConeTransform = theConeTransform;
    }

    public bool IsOn()
    {
        return sensorConeTransform.gameObject.activeSelf;
    }

    public void SetOn(bool newVal)
    {
        sensorConeTransform.gameObject.SetActive(newVal);
    }

    public void UpdateTransmissionPower(double newVal)
    {
        transmission_power_KW = newVal;
        sensorConeTransform.localScale = Vector3.one * Mathf.Lerp(1f, 50f, (float)(transmission_power_KW / 1000d));
    }
}
