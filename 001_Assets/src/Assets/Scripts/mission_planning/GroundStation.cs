/*
 * A ground station on a planet that converts its latitude, longitude and altitude into a scene
 * position, an orbit-tools Site and reference vectors for overpass calculations. Initialize must
 * come after Lat, Long, FOV, the azimuth and elevation limits and PlanetTransform are set: it
 * builds the map marker, fills Jsondata, calls SetPos, sets up the range cone and registers with
 * OverPassController. SetPos caches the latitude and longitude trig that the position, topocentric
 * and surface-property methods read. Each frame, Update either aims the current cone at a tracked
 * satellite and reads its look angles, or slews the cone by hotkeys within the azimuth and
 * elevation limits. InitLocationLists must size the per-time arrays before
 * CalculatePositionAndVelocity fills them.
 */
using System;
using Astro;
using EVRAFEN.Core.Data.Overpass;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zeptomoby.OrbitTools;

public class GroundStation : MonoBehaviour
{
    private const double Deg2Rad = 0.0174532925199433;
    /// <summary>
    /// Adding this to a DateTime's OLE Automation date gives the Julian date passed to
    /// JulianDate.ToGmst.
    /// </summary>
    private const double OADateToJulianDate = 2415018.5;

    [NonSerialized]
    public SceneObjectMarker Marker;
    private GameObject OverPassObj;
    public GameObject OverPassBar { get; set; }
    public bool Favourite;
    public GroundStationStatusResult StatusData;

    /// <summary>
    /// Azimuth and elevation limits in degrees; with the 0 to 360 azimuth range, manual slewing
    /// wraps around instead of stopping at the ends.
    /// </summary>
    public double MaxAzimuth = 360, MaxElevation = 90;
    public double CurrentElevation = 90;

    public enum Status
    {
        SIMULATED,
        UNKNOWN,
        OFFLINE,
        ONLINE,
        TRACKING,
        SEARCHING,
        ERROR_GS,
        ERROR_COM,
        RECEIVING,
        SENDING,
        TALKING
    }

    public Status CurrentStatus;
    public virtual GroundStationResult ApiData { get; set; }
    public virtual string ID { get; set; }
    public virtual GSData Jsondata
    {
        get => _jsondata;
        set => _jsondata = value;
    }
    public string Name { get; set; }
    public double FOV
    {
        get => _fov;
        set
        {
            _fov = value;
            // Keeps the angle from the horizon to the cone's edge in step with the FOV: half of
            // (180 − FOV) in radians, so a FOV of 90 gives 45 degrees, about 0.785.
            FOVRadiansFromHorizon = (180 - _fov) / 2 * Deg2Rad;
        }
    }
    public virtual Planet Planet { get; set; }
    public bool IsNotOnSamePlanet => CameraControl.CurrentPlanet != Planet;
    /// <summary>
    /// Marker is only set by Initialize, so this needs Initialize to have run.
    /// </summary>
    public bool IsMarkerVisible => Marker.gameObject.activeInHierarchy;
    public bool IsSetByAPI;
    private GSData _jsondata;
    public bool IsValidForApi => ApiData != null;
    public double Altitude;
    public double MinAzimuth;
    public double MinElevation;
    public double CurrentAzimuth;
    public double Lat;
    /// <summary>
    /// latRad, longRad and the trig values below are cached by SetLatLongValues and read by every
    /// position and time calculation.
    /// </summary>
    double latRad;
    public double Long;
    double longRad;
    double cosLat, sinLat, cosLong;
    public double MinEli;
    public event Action OnFetchingStatus;
    public event Action OnStatusFetchCompleted;
    public Transform PlanetTransform;
    private Vector3 Pos;
    public GameObject FOVConeObj;
    [SerializeField] private GameObject fovConeCurrent;
    private Quaternion fovConeCurrentResetRotation;
    [SerializeField] private GameObject fovConeProposed;
    private Site GSpos;
    public TopoTime Track;
    public Satellite TrackedSat { get; private set; }
    private GroundStationFOVCone setFov;
    private Wgs72 Model72 = new Wgs72();

    /// <summary>
    /// Reference normal and surface vectors from latitude only, set in SetPos; longitude and
    /// sidereal time are applied when surface properties are calculated.
    /// </summary>
    private Zeptomoby.OrbitTools.Vector normalPos = Zeptomoby.OrbitTools.Vector.zero, surfacePos = Zeptomoby.OrbitTools.Vector.zero;
    /// <summary>
    /// Per-time results, empty until InitLocationLists gives them a size.
    /// </summary>
    private Zeptomoby.OrbitTools.Vector[] normalPosArray = new Zeptomoby.OrbitTools.Vector[0], surfacePosArray = new Zeptomoby.OrbitTools.Vector[0], surfaceVelArray = new Zeptomoby.OrbitTools.Vector[0];

    private void Awake()
    {
        // Keeps the elevation child's starting rotation so StartTracking can put it back before
        // aiming the whole cone.
        fovConeCurrentResetRotation = fovConeCurrent.transform.GetChild(0).localRotation;
    }

    public void Initialize(bool updateOverpasses = true)
    {
        Name = name;
        Jsondata = new GSData();
        // The Planet component must sit on the parent of PlanetTransform.
        Planet = PlanetTransform.parent.GetComponent<Planet>();
        setFov = FOVConeObj.GetComponent<GroundStationFOVCone>();
        Marker = SceneObjectManager.Instance.CreateMarker(transform, SceneObjectManager.MarkerGroup.GroundStation).GetComponent<SceneObjectMarker>();
        Marker.SetText(transform.name);
        Marker.SetTextColor(Color.yellow);
        Marker.ToggleIcon(false);
        Marker.ToggleOcclusionFading(true);
        Marker.LeftClickAction = new UnityAction(() => MainCanvas.Instance.CameraControl.SetTarget(transform));
        Marker.RightClickAction = new UnityAction(() => MainCanvas.Instance.CameraControl.SecondaryClick(this, true));
        name.Trim();
        // FOV in radians; 90 gives about 1.571.
        MinEli = FOV * Deg2Rad;

        // Make the json data
        Jsondata.name = name;
        Jsondata.id = ID;
        Jsondata.latitude = Lat;
        Jsondata.longitude = Long;
        Jsondata.fov = FOV;
        Jsondata.altitude = Altitude;
        Jsondata.minElevation = MinElevation;
        Jsondata.maxElevation = MaxElevation;
        Jsondata.minAzimuth = MinAzimuth;
        Jsondata.maxAzimuth = MaxAzimuth;
        Jsondata.planet = Planet.PlanetNumber;

        // Init the position
        SetPos();
        // Init the cone positions
        setFov.Initialize(MinAzimuth, MaxAzimuth, MinElevation, MaxElevation, 1);
        // position the marker 

        float offset = transform.lossyScale.y;
        // The marker is pushed out along the direction from the world origin to the station, by
        // 1.1 times the station's y scale.
        Vector3 offsetDir = Vector3.Normalize(transform.position);
        Marker.SetOffset((offset * 1.1f) * offsetDir);
        Marker.TogglePinnedToPoint(true);

        // Add to overpasses
        OverPassObj = OverPassController.Instance.AddGroundStation(this, true, updateOverpasses);
    }

    public virtual double FOVRadiansFromHorizon { get; set; } = (180d - 90d) / 2d * Deg2Rad;
    private double _fov = 90;

    /// <summary>
    /// Calculate the GS's world position and look rotation
    /// </summary>
    public void SetPos()
    {
        // Must run first, since CalculateUnityPosition and the Site and reference vectors read the
        // cached trig.
        SetLatLongValues(Lat, Long);
        transform.position = CalculateUnityPosition(Planet, PlanetTransform.position, PlanetTransform.rotation, PlanetTransform.lossyScale.x);
        transform.LookAt(PlanetTransform.position);
        // LookAt faces the planet centre; zeroing z removes any roll.
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);

        // The WGS-72 site is what TrackSatellite uses to get look angles, so tracking needs SetPos
        // to have run.
        GSpos = new Site(Lat, Long, Altitude, (WgsModel)Model72, "");

        normalPos = OverpassCalculations.CalculateReferenceNormalBasedOnLatitude(cosLat, sinLat);
        surfacePos = OverpassCalculations.CalculateReferenceSurfacePositionBasedOnLatitude(Planet.Flatness, Planet.EquatorialRadius_Km, sinLat, cosLat, Altitude);
    }

    public void SetLatLongValues(double latitude, double longitude)
    {
        latRad = latitude * Deg2Rad;
        longRad = longitude * Deg2Rad;
        cosLat = System.Math.Cos(latRad);
        sinLat = System.Math.Sin(latRad);
        cosLong = System.Math.Cos(longRad);
    }

    public Vector3 CalculateUnityPosition(Planet planet, Vector3 planetPosition, Quaternion planetRotation, float planetScale)
    {
        double flatness = planet.Flatness;
        double radius = planetScale / 2;

        // Ellipsoid factors for flatness f: with f = 0, n and c are both 1, giving a sphere; at
        // the equator n = 1 so the point is at the full radius, and at a pole n = 1/(1 − f) and c
        // = 1 − f, so y is radius × (1 − f).
        double n = 1 / System.Math.Sqrt((cosLat * cosLat) + (1 - flatness) * (1 - flatness) * sinLat * sinLat);
        double c = (1 - flatness) * (1 - flatness) * n;
        // The height term is fixed at zero, so the scene position lies on the surface whatever
        // Altitude holds.
        double altitude = 0;

        //Maths!
        Pos.x = (float)((radius * n + altitude) * cosLat * cosLong);
        Pos.z = (float)((radius * n + altitude) * cosLat * System.Math.Sin(longRad));
        Pos.y = (float)((radius * c + altitude) * sinLat);

        return planetRotation * Pos + planetPosition; //3rd column of this matrix is position
    }

    public virtual Vector CalculateTopS(System.DateTime time)
    {
        // Converts the time to a Julian date, then to GMST, and passes it with the station's
        // cached latitude trig and longitude.
        return OverpassCalculations.CalculateTopS(JulianDate.ToGmst(time.ToOADate() + OADateToJulianDate, 24), sinLat, cosLat, longRad);
    }

    public virtual Vector CalculateTopE(System.DateTime time)
    {
        return OverpassCalculations.CalculateTopE(JulianDate.ToGmst(time.ToOADate() + OADateToJulianDate, 24), longRad);
    }

    // Access the normal position after it has been calculated
    public virtual Vector GetNormalPositionLmst(int index)
    {
        // Valid only for indexes that CalculatePositionAndVelocity has filled after
        // InitLocationLists; with the empty arrays any index is out of range.
        return normalPosArray[index];
    }

    public int GetPositionArrayLength()
    {
        return surfacePosArray.Length;
    }

    public virtual Vector GetSurfacePositionLmst(int index)
    {
        return surfacePosArray[index];
    }

    public virtual Vector GetSurfaceVelocityLmst(int index)
    {
        return surfaceVelArray[index];
    }

    // Calculate and store the surface properties to use in a time index
    public void CalculatePositionAndVelocity(System.DateTime time, int index)
    {
        double gmsTime = JulianDate.ToGmst(time.ToOADate() + OADateToJulianDate, 24);
        // GMST is found both at the given time and one second later, and both are passed on with
        // the reference vectors.
        double gmsTimeNextSec = JulianDate.ToGmst(time.AddSeconds(1).ToOADate() + OADateToJulianDate, 24);

        OverpassCalculations.CalculateSurfaceProperties(cosLat, longRad, surfacePos, normalPos, gmsTime, gmsTimeNextSec, out Zeptomoby.OrbitTools.Vector normal, out Zeptomoby.OrbitTools.Vector surface, out Zeptomoby.OrbitTools.Vector velocity);
        // The results are stored as new Vector instances in slot index.
        normalPosArray[index] = new Zeptomoby.OrbitTools.Vector(normal.x, normal.y, normal.z);
        surfacePosArray[index] = new Zeptomoby.OrbitTools.Vector(surface.x, surface.y, surface.z);
        surfaceVelArray[index] = new Zeptomoby.OrbitTools.Vector(velocity.x, velocity.y, velocity.z);
    }

    // Get the surface position at the current time only
    public Zeptomoby.OrbitTools.Vector GetCurrentPosition()
    {
        // Uses the live GMST rather than a given time, so this follows the current simulation
        // clock.
        double lmst = OverpassCalculations.GetLocalMeanSiderealTime(JulianDate.Instance.LiveGmst(), longRad);
        return OverpassCalculations.CalculateSurfacePositionAtTime(surfacePos, lmst);
    }

    // Calculate surface properties for a single time
    public virtual void CalculateSurfaceProperties(System.DateTime time, out Zeptomoby.OrbitTools.Vector normalPositionLmst, out Zeptomoby.OrbitTools.Vector surfacePositionLmst, out Zeptomoby.OrbitTools.Vector surfaceVelocityLmst)
    {
        double gmsTime = JulianDate.ToGmst(time.ToOADate() + OADateToJulianDate, 24);
        double gmsTimeNextSec = JulianDate.ToGmst(time.AddSeconds(1).ToOADate() + OADateToJulianDate, 24);
        OverpassCalculations.CalculateSurfaceProperties(cosLat, longRad, surfacePos, normalPos, gmsTime, gmsTimeNextSec, out normalPositionLmst, out surfacePositionLmst, out surfaceVelocityLmst);
    }

    /// <remarks>
    /// Must be called before calling CalculatePositionAndVelocity
    /// </remarks>
    public void InitLocationLists(int count)
    {
        // Replaces all three arrays and drops earlier results; valid indexes are then 0 to count −
        // 1.
        normalPosArray = new Vector[count];
        surfacePosArray = new Vector[count];
        surfaceVelArray = new Vector[count];
    }

    /// <summary>
    /// Manual slew rate in degrees per second of frame time.
    /// </summary>
    private float fovManualSlewSpeed = 40f;
    private void Update()
    {
        // Stations driven by the API skip both tracking and manual control here.
        if (IsSetByAPI) 
            return;
        
        // While tracking, the look angles come straight from the satellite and the method returns
        // before the limit checks, so they are not clamped.
        if (TrackedSat != null)
        {
            SetFOVConeLookAt(fovConeCurrent, TrackedSat.transform);
            Track = TrackSatellite(TrackedSat);
            CurrentAzimuth = Track.AzimuthDeg;
            CurrentElevation = Track.ElevationDeg;
            return;
        }

        // Change the values
        if (HotkeyManager.Instance.Key(HotkeyManager.KeyNames.GroundstationDecreaseAzimuth))
            CurrentAzimuth -= Time.deltaTime * fovManualSlewSpeed;

        if (HotkeyManager.Instance.Key(HotkeyManager.KeyNames.GroundstationIncreaseAzimuth))
            CurrentAzimuth += Time.deltaTime * fovManualSlewSpeed;

        if (HotkeyManager.Instance.Key(HotkeyManager.KeyNames.GroundstationIncreaseElevation))
            CurrentElevation += Time.deltaTime * fovManualSlewSpeed;

        if (HotkeyManager.Instance.Key(HotkeyManager.KeyNames.GroundstationDecreaseElevation))
            CurrentElevation -= Time.deltaTime * fovManualSlewSpeed;

        // If full 360' select az range then loop around
        bool isFull360 = MinAzimuth == 0 && MaxAzimuth == 360;
        if (CurrentAzimuth > MaxAzimuth)
            CurrentAzimuth = isFull360 ? 0 : MaxAzimuth;
        if (CurrentAzimuth < MinAzimuth)
            CurrentAzimuth = isFull360 ? 360 : MinAzimuth;

        // Clamp the bottom and top
        if (CurrentElevation > MaxElevation)
            CurrentElevation = MaxElevation;
        if (CurrentElevation < MinElevation)
            CurrentElevation = MinElevation;

        // Azimuth turns the cone about its local z axis, and elevation tilts the child about x;
        // both are negated for the cone's axes.
        fovConeCurrent.transform.localRotation = Quaternion.Euler(0, 0, (float)-CurrentAzimuth);
        fovConeCurrent.transform.GetChild(0).localRotation = Quaternion.Euler((float)-CurrentElevation, 0, 180);
    }

    private void SetFOVConeLookAt(GameObject cone, Transform target = null)
    {
        // Up direction at the station, from the planet centre through the station.
        Vector3 stationNormal = (transform.position - PlanetTransform.position).normalized;

        // No target: point straight up from the surface
        if (target == null)
        {
            cone.transform.LookAt(transform.position + stationNormal);
        }
        else
        {

            // Create the vector from where the GS is to where the thing is you want to look at
            Vector3 toTargetNormal = (target.position - transform.position).normalized;
            // Cross the GS normal and the target normal to get a perpendicular direction
            Vector3 crossRight = Vector3.Cross(stationNormal, toTargetNormal);
            // Flip the perpendicular to face "Up" along the surface towards the target
            Vector3 targetUp = Vector3.Cross(crossRight.normalized, stationNormal).normalized;
            // A target more than 90 degrees from local up is below the horizon, so the cone points
            // along the surface toward it instead of into the planet.
            if (Vector3.Angle(stationNormal, toTargetNormal) > 90.0f)
            {
                cone.transform.LookAt(transform.position + targetUp);
            }
            else
            {
                cone.transform.LookAt(target);
            }
        }
    }

    public void SetProposedConeRotation(Transform target)
    {
        // Aims the separate proposed cone, leaving the current cone alone.
        SetFOVConeLookAt(fovConeProposed, target);
    }

    /// <summary>
    /// Refreshes the name, marker, Jsondata and range cone after the station's fields are edited,
    /// so it needs Initialize to have run first.
    /// </summary>
    public void Modify()
    {
        Name = name;
        OverPassObj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = gameObject.name;
        Marker.SetText(name);

        // Make the json data
        Jsondata.name = name;
        Jsondata.id = ID;
        Jsondata.latitude = Lat;
        Jsondata.longitude = Long;
        Jsondata.altitude = Altitude;
        Jsondata.minElevation = MinElevation;
        Jsondata.maxElevation = MaxElevation;
        Jsondata.minAzimuth = MinAzimuth;
        Jsondata.maxAzimuth = MaxAzimuth;
        setFov.Initialize(MinAzimuth, MaxAzimuth, MinElevation, MaxElevation, 1);
        // Overpasses are recomputed only when the FOV differs from the one last stored in
        // Jsondata.
        if (Jsondata.fov != FOV)
            UpdateFOV();
    }

    public void UpdateFOV(bool updateOverpasses = true)
    {
        Jsondata.fov = FOV;

        if (updateOverpasses)
        {
            OverPassController.Instance.UpdateGroundStationFOV(this);
        }
    }

    /// <summary>
    /// Destroys the overpass UI objects before the station itself.
    /// </summary>
    public void Delete()
    {
        Destroy(OverPassObj);
        Destroy(OverPassBar);
        Destroy(gameObject);
    }

    public void ShowFOVRangeAndCone(bool isVisible)
    {
        FOVConeObj.SetActive(isVisible);
        // The current cone is shown only for stations not set by the API, and only when visible is
        // requested.
        fovConeCurrent.SetActive(!IsSetByAPI & isVisible);
    }

    public bool IsFOVConeEnabled => FOVConeObj.activeSelf;

    public void ShowProposedFOVCone(bool isVisible)
    {
        fovConeProposed.SetActive(isVisible);
    }

    public void ScaleFOV(float amount)
    {
        // Mathf.Lerp clamps amount to 0 to 1, so 0 gives scale 1, 0.5 gives 25.5 and anything at
        // or above 1 gives 50.
        FOVConeObj.transform.localScale = Vector3.one * Mathf.Lerp(1, 50, amount);
        fovConeCurrent.transform.localScale = Vector3.one * Mathf.Lerp(1, 50, amount);
        fovConeProposed.transform.localScale = Vector3.one * Mathf.Lerp(1, 50, amount);
    }

    public void StartTracking(Satellite sat)
    {
        TrackedSat = sat;
        // Resets the elevation tilt left by manual slewing, since Update now aims the whole cone
        // at the satellite.
        fovConeCurrent.transform.GetChild(0).localRotation = fovConeCurrentResetRotation;
    }

    public void StopTracking()
    {
        TrackedSat = null;
        Track = null;
        // Applies the current range-cone visibility again, which may bring the current cone back
        // for stations not set by the API.
        ShowFOVRangeAndCone(IsFOVConeEnabled);
    }

    public TopoTime TrackSatellite(Satellite sat)
    {
        // GSpos is only set by SetPos; the look angle is worked out from the satellite's ECI
        // coordinates.
        return GSpos.GetLookAngle(sat.EciCoords);
    }
}
