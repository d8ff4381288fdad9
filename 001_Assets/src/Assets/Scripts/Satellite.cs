/*
 * Drives one orbiting object in the scene. Each time step it is placed either by propagating a
 * TLE-based Orbit or by interpolating ephemeris state vectors, and its orbit line, ground trace
 * and sensor cones are drawn to match. Initialize must run first: it wires singletons, searches
 * for a past crash, builds the one-point-per-minute orbit mesh and registers with the overpass
 * controller. UpdatePos then advances the object to the simulation time, while OnSelect,
 * UpdateSelected and Deselect handle the extra visuals of the camera's target. Planned Hohmann
 * transfers are kept as timestamped TLE states in TransferStates and a TransferStateManager, and
 * OnTransferStateChange applies each state's TLE and drives the maneuver panel. Most scalar
 * settings read and write straight through to the SatData object in Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Astro.DataTypes;
using LlockhamIndustries.Decals;
using MathNet.Spatial.Euclidean;
using Newtonsoft.Json;
using EVRAFEN;
using EVRAFEN.Telemetry;
using EVRAFEN.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class Satellite : MonoBehaviour
{
  private const float iconPixelWidthMin = 15f;
  private const float iconPixelWidthMax = 35f;

  /// <summary>
  /// Chooses how UpdatePos and the orbit drawing work: TLE propagates Orbit, while Ephemeris
  /// interpolates EphemerisTrajectory.
  /// </summary>
  public enum Propagation
  {
    TLE,
    Ephemeris
  }
  [Header("Scene Object Marker")]
  public SceneObjectMarker Marker;

  [Header("Scene Objects")]
  private Camera cam;
  /// <summary>
  /// The orbit line's index, colour and point arrays share one length. In TLE mode that is one
  /// entry per whole minute of the period; in ephemeris mode it is one per trajectory sample.
  /// </summary>
  private int[] MeshIndicies;
  private bool IsSelected;
  /// <summary>
  /// Toggled by ChangeOrbit; when set, UpdateOrbitLine rotates each point by -GMST about Z so the
  /// line is drawn in the planet-fixed frame instead of the inertial one.
  /// </summary>
  private bool EcefEnabled;
  public bool initialised;
  public bool RanSatUpdate;
  [HideInInspector] public bool targettingEnabled;
  /// <summary>
  /// Tank level captured on the first Maneuver frame of a transfer; burn amounts are later
  /// subtracted from this value rather than from the live one.
  /// </summary>
  private double startPropellant;
  /// <summary>
  /// Filled by UpdateElements from the current ECI state; angles are stored in degrees.
  /// </summary>
  public double SemiMajor;
  public double Inclination;
  public double RAAN;
  public double ArgPerigee;
  public double TrueAnomaly;
  public double MeanAnomaly;
  public double MeanMotion;
  public double Eccentricity;
  [HideInInspector] public double Latitude;
  [HideInInspector] public double Longitude;
  [HideInInspector] public double Altitude;
  private Transform _transform;
  public Transform PlanetTransform;
  private Vector3[] OrbitPoints;
  private List<Ephemeris> ephemerides;
  /// <summary>
  /// Time span covered by EphemerisTrajectory; outside it, UpdatePos holds the first or last state.
  /// </summary>
  private DateTime MaxEphemerisTime;
  private DateTime MinEphemerisTime;
  public Hohmann hohmannCalcs;
  private Mesh OrbitLineMesh;
  private GameObject orbitLine;
  private Material orbitMaterial;
  /// <summary>
  /// Window of the drawn TLE orbit line, half a period either side of the time it was last rebuilt;
  /// once SatTime leaves it, callers rebuild the line.
  /// </summary>
  private DateTime MaxTrackTime;
  private DateTime MinTrackTime;
  /// <summary>
  /// Wall-clock time of the last propellant deduction; its default value makes the first deduction
  /// happen at once.
  /// </summary>
  private DateTime lastCalc;
  public DateTime SatTime;
  private Color[] MeshColorArray;
  public Gradient OrbitGradient;
  private FOVCone GroundFovCone;
  private FOVCone SpaceFovCone;
  private JulianDate m_JulianDate;
  [HideInInspector] public Transform SolarSystem;
  [SerializeField] private GameObject VectorPrefab;
  [Header("Vector Lines")]
  [SerializeField] private VectorLine3dObject velocityVector;
  [SerializeField] private VectorLine3dObject longitudeDriftVector;
  private const float vectorLabelOffset = 40f;
  private const float vectorLength = 5f;
  private const float vectorThickness = 500f;
  /// <summary>
  /// Upper bound on ground trace points; UpdateGroundTraceOrbitLines widens its minute step so a
  /// trace stays at or under it.
  /// </summary>
  private const int MaxVectorLinePoints = 16383;
  /// <summary>
  /// Scratch coordinates shared by the crash search, line and trace sampling and mean-anomaly
  /// cloning, so EciCoords keeps the displayed state.
  /// </summary>
  private Zeptomoby.OrbitTools.EciTime tempCoords = new Zeptomoby.OrbitTools.EciTime();

  [HideInInspector] public int InstanceID;
 
  private Zeptomoby.OrbitTools.Vector transferOrbitPosition;
  private GroundTrace m_GroundTrace;
  private OverPassController overpassController;
  private SatelliteManager satelliteManager;
  public bool IsSetByApi { get; private set; }
  public Dictionary<string, TelemetryMetadata> TelemetryMetadata { get; set; }

  public Dictionary<string, TelemetryMetadata> MetadataWithAlerts { get; set; } = new();
 

  public virtual bool Crashed { get; set; }
  public double OrbitPeriod => Orbit.Period.TotalMinutes;
  public Regime OrbitRegime { get; private set; }
  public bool IsOnSelectedPlanet => Planet == CameraControl.CurrentPlanet;
  public virtual Planet Planet { get; set; }
  public bool IsOrbitDisplayAlwaysUpdated { get; set; }
  public Propagation PropagationType { get; set; }
  /// <summary>
  /// Setting the list also rebuilds EphemerisTrajectory as one consolidated sequence of state
  /// vectors; assigning null clears both.
  /// </summary>
  public List<Ephemeris> Ephemerides
  {
    get => ephemerides;
    set
    {
      ephemerides = value;
      EphemerisTrajectory = ephemerides == null
        ? null
        : Ephemeris.Consolidate(ephemerides.ToArray()).Ephemerides;
    }
  }
  public IReadOnlyList<StateVector> EphemerisTrajectory { get; private set; }
  public virtual Zeptomoby.OrbitTools.Pro.Orbit Orbit { get; set; }

  public virtual SatData Data { get; set; }

  [HideInInspector] public Transform SatModel;

  [NonSerialized] public Transform RootModel;
  [NonSerialized] public SatelliteModelDeployment ModelDeployment;

  public string Name
  {
    get => Data.name;
    set => Data.name = value;
  }

  public virtual string PrivedexID
  {
    get => Data.privedexID;
    set => Data.privedexID = value;
  }
  public string NoradID
  {
    get => Data.noradID;
    set => Data.noradID = value;
  }
  /// <summary>
  /// The setter is private: lines are written only by SetTLESafely after validation and by
  /// GetDataForSerialization from Orbit.
  /// </summary>
  public string TLELine1 { get => Data.line1;
    private set => Data.line1 = value;
  }

  public string TLELine2 { get => Data.line2;
    private set => Data.line2 = value;
  }
  public string ObjectType
  {
    get => Data.objectType;
    set => Data.objectType = value;
  }
  public int Category
  {
    get => Data.category;
    set => Data.category = value;
  }
  public int ModelIndex
  {
    get => Data.model;
    set => Data.model = value;
  }
  public string CustomModelName
  {
    get => Data.customModelName;
    set => Data.customModelName = value;
  }
  public virtual int PlanetIndex
  {
    get => Data.planet;
    set => Data.planet = value;
  }
  public bool IsFavourite
  {
    get => Data.favourite;
    set => Data.favourite = value;
  }
  public double GroundFOV
  {
    get => Data.groundFOV;
    set => Data.groundFOV = value;
  }

  public double SpaceFOV
  {
    get => Data.spaceFOV;
    set => Data.spaceFOV = value;
  }

  public bool ShowGroundFOV
  {
    get => Data.showGroundFOV;
    set => Data.showGroundFOV = value;
  }

  public bool ShowSpaceFOV
  {
    get => Data.showSpaceFOV;
    set => Data.showSpaceFOV = value;
  }

  /// <summary>
  /// Data stores "hide" flags, so these properties invert them: ShowOrbit = true writes
  /// hideOrbitLine = false.
  /// </summary>
  public bool ShowOrbit
  {
    get => !Data.hideOrbitLine;
    set => Data.hideOrbitLine = !value;
  }

  public bool ShowMarker
  {
    get => !Data.hideName;
    set => Data.hideName = !value;
  }

  /// <summary>
  /// Indexed through Sensor.Defaults; Initialize expects both the ground and the space comms slots
  /// to hold sensors with cone transforms.
  /// </summary>
  public virtual Sensor[] Sensors { get; set; } = new Sensor[2];
  public Dictionary<int, Engine> engines = new Dictionary<int, Engine>();
  /// <summary>
  /// With the defaults of 3 orbits and an offset of 0.5, the ground trace runs from 1.5 periods
  /// behind SatTime to 1.5 periods ahead.
  /// </summary>
  public int OrbitCountToView = 3;
  public double OrbitDisplayOffsetInTime = 0.5;
  
  private List<Vector2> GroundTracePoints = new List<Vector2>();
  public Vector2 LatLong = Vector2.zero;

  // Live attitude
  public bool HasLiveAttitude { get; private set; }
  public DateTime LiveAttitudeTimestamp { get; private set; }
  public Quaternion RelativeLiveAttitudeUnity { get; private set; }
  public Vector3 LiveAttitudeAngularRates { get; private set; }
  private Quaternion j2000ToUnity = Quaternion.identity;
  private Quaternion liveAttitudeJ2000 = Quaternion.identity;
  private Vector3 liveAttitudeUnityPosition = Vector3.zero;
  private Vector3 liveAttitudeUnityVelocity = Vector3.zero;

  [HideInInspector] public List<int> listOfBogieIds = new List<int>();
  [HideInInspector] public List<CommLink> commLinks = new List<CommLink>();
  // Orbit info
  public Color ColLegend { get; set; }
  public Zeptomoby.OrbitTools.Vector EciPosition => EciCoords.Position;
  public Zeptomoby.OrbitTools.Vector EciVelocity => EciCoords.Velocity;

  /// <summary>
  /// Derived from EciCoords relative to Planet on every access; callers multiply the result by the
  /// planet's lossyScale to place the transform.
  /// </summary>
  public Vector3 UnityPosition => ReferenceFrameUtils.RealToUnityWRTPlanet(EciPosition, Planet);
  public Vector3 UnityVelocity => ReferenceFrameUtils.RealToUnityWRTPlanet(EciVelocity, Planet);
  /// <summary>
  /// Far-future default, so no crash happens until Initialize finds one; UpdatePos compares the
  /// current time against it on every step.
  /// </summary>
  private DateTime CrashTime = new DateTime(3000, 01, 01);
  public Zeptomoby.OrbitTools.EciTime EciCoords { get; set; } = new Zeptomoby.OrbitTools.EciTime();

  [Header("Collision Selection")]
  [SerializeField] private float colliderScale = 0.03f;
  /// <summary>
  /// One position and one velocity per second of the overpass window; sized by InitLocationLists
  /// and filled by AddOverpassPos.
  /// </summary>
  public Zeptomoby.OrbitTools.Vector[] OverpassPosArray = new Zeptomoby.OrbitTools.Vector[0];
  public Zeptomoby.OrbitTools.Vector[] OverpassVelArray = new Zeptomoby.OrbitTools.Vector[0];

  private Color markerIconColour = Color.white;
  private Color markerTextColour = Color.cyan;

  private Color velocityVectorColor = Color.cyan;
  private Color longitudeDriftVectorColor = Color.yellow;

  //For telemetry visualizer
  public Dictionary<ApiSatellite.ApiErrorType, ApiSatellite.ApiError> ApiErrors = new();

  public static readonly int OverpassRangePadding = 120; //in seconds
  /// <summary>
  /// True until Maneuver has captured startPropellant for the current transfer; ManeuverComplete
  /// sets it back for the next transfer.
  /// </summary>
  private bool firstRun = true;
  /// <summary>
  /// Keyed by each maneuver's key time (its arrival, or its departure plus one second when a final
  /// TLE is given). Each list holds that maneuver's states in order. Because the dictionary is
  /// sorted, its last value belongs to the latest maneuver.
  /// </summary>
  [HideInInspector] public SortedDictionary<DateTime, List<TransferStateManager.TransferState>> TransferStates =
    new SortedDictionary<DateTime, List<TransferStateManager.TransferState>>();
  
  /// <summary>
  /// Each getter overwrites and returns the same array instance, so a caller must copy any values
  /// it keeps across calls.
  /// </summary>
  private readonly string[] SituationalDetails = new string[5];
  private readonly string[] KeplerianElements = new string[6];
  private readonly string[] EphemerisDetails = new string[6];
  public double dry_mass_kg = 100;

  /// <summary>
  /// Data, PlanetTransform, Orbit, Sensors and, for ephemeris propagation, Ephemerides must all be
  /// set before this call, because it reads each of them. Clicking the marker either targets the
  /// camera on this object or opens its secondary click handler.
  /// </summary>
  public void Initialize(SatData data, bool updateOverpasses = true)
  {
    cam = MainCanvas.Instance.CameraControl.GetComponent<Camera>();
    Data = data;
    gameObject.name = Name;
    InstanceID = GetInstanceID();
    Marker = SceneObjectManager.Instance.CreateMarker(transform, SceneObjectManager.MarkerGroup.Satellite).GetComponent<SceneObjectMarker>();
    Marker.SetText(Name);
    Marker.SetTextColor(markerTextColour);
    Marker.ToggleOcclusionFading(true);
    Marker.LeftClickAction = () => { MainCanvas.Instance.CameraControl.SetTarget(transform); };
    Marker.RightClickAction = () => { MainCanvas.Instance.CameraControl.SecondaryClick(this, true); };

    Planet = PlanetTransform.GetComponent<Planet>();

    velocityVector.gameObject.SetActive(false);
    velocityVector.Init(vectorLength, vectorThickness, velocityVectorColor, vectorLabelOffset, cam);
    longitudeDriftVector.gameObject.SetActive(false);
    longitudeDriftVector.Init(vectorLength, vectorThickness, longitudeDriftVectorColor, vectorLabelOffset, cam);

    TransferStateManager = new TransferStateManager(this);
    // Seeds the manager with the current TLE at DateTime.MinValue, so a baseline state always
    // precedes any maneuver.
    TransferStateManager.InsertState(new TransferStateManager.TransferState(Orbit.Tle, DateTime.MinValue, null), false);

    m_GroundTrace = GroundTrace.Instance;
    satelliteManager = Singletons.Instance.SatelliteManager;
    overpassController = Singletons.Instance.OverPassController;

    m_JulianDate = JulianDate.Instance;
    _transform = GetComponent<Transform>();

    // Planet frame at Julian date 2451545.0, turned 180 degrees about Y.
    j2000ToUnity = Planet.CalculateRefFrame(2451545.0) * Quaternion.Euler(0f, 180f, 0f);

    DateTime checkEpoch = Orbit.EpochTime;
    // Starts EciCoords at the TLE epoch, before the crash search runs.
    CalculateEciCoords(checkEpoch, EciCoords);
    
    // Both API error slots start cleared, so a lookup by either type always finds an entry.
    ApiErrors[ApiSatellite.ApiErrorType.Command] = new ApiSatellite.ApiError(false, 0, "");
    ApiErrors[ApiSatellite.ApiErrorType.Telemetry] = new ApiSatellite.ApiError(false, 0, "");
    

    //Check for crashing in orbit
    for (int i = 0; checkEpoch.AddDays(i) < JulianDate.Instance.TimeNow(); i++)
    {
      // Coarse-to-fine crash search. It samples once per day from the epoch until now. The first
      // day that falls below the planet radius is rescanned hourly from the day before, and the
      // first low hour is then bisected against the hour before it. Example: if the first low day
      // is 5, hours are scanned from day 4; if hour 7 is the first low one, bisection runs between
      // hours 6 and 7.
      CalculateEciCoords(checkEpoch.AddDays(i), tempCoords);

      if (tempCoords.AltitudeKm < Planet.Radius)
      {
        // Stepping back one day makes the hourly scan start from a time that was still above the
        // surface; when i is 0 the scan starts a day before the epoch.
        var crashInterval = checkEpoch.AddDays(i - 1);
        var endTime = checkEpoch.AddDays(i);

        for (int j = 0; crashInterval.AddHours(j) < endTime; j++)
        {
          CalculateEciCoords(crashInterval.AddHours(j), tempCoords);

          if (tempCoords.AltitudeKm < Planet.Radius)
          {
            var startTime = crashInterval.AddHours(j - 1);
            var crashTime = crashInterval.AddHours(j);
            CrashTime = FindExactCrashTime(startTime, crashTime);
            Crashed = true;
            CalculateEciCoords(CrashTime, tempCoords);

            Debug.Log("Hit " + CrashTime);
            break;
          }
        }
      }
      // Stops the daily scan once a crash has been found; otherwise later days would still be
      // sampled.
      if (Crashed) break;
    }
    
    // OrbitPeriod is in minutes, so dividing by 60 passes hours, which matches the TotalHours used
    // by UpdateRegime.
    OrbitRegime = AssignRegime(Orbit.Eccentricity, OrbitPeriod / 60);
    
    // A 95.6-minute orbit gives 95 points, because the cast drops the fraction.
    int indicesCount = PropagationType == Propagation.Ephemeris
      ? EphemerisTrajectory.Count
      : (int)OrbitPeriod;

    MeshIndicies = new int[indicesCount];
    MeshColorArray = new Color[indicesCount];
    OrbitPoints = new Vector3[indicesCount];
    
    // Centres the window on the current time, half a period either side.
    MinTrackTime = m_JulianDate.TimeNow().AddMinutes(-OrbitPeriod / 2);
    MaxTrackTime = m_JulianDate.TimeNow().AddMinutes(OrbitPeriod / 2);
    SatTime = m_JulianDate.TimeNow();

    //Main orbit info
    double orbitLengthA = (SatTime - MinTrackTime).TotalMinutes;
    double orbitLengthB = (MaxTrackTime - MinTrackTime).TotalMinutes;
    // Fraction of the window already elapsed; it is 0.5 here because the current time is the
    // centre.
    var orbitLengthPercent = (float)orbitLengthA / (float)orbitLengthB;

    // Create the initial orbit path line
    for (int i = 0; i < indicesCount; ++i)
    {
      // Gradient position for point i, wrapped into [0,1). In a 90-minute window with the
      // satellite at i = 45, point 45 gets 0.999, point 89 gets about 0.510, point 0 gets 0.499
      // and point 44 gets about 0.010. The value therefore falls steadily going forward round the
      // line, and the gradient's two ends meet at the satellite.
      float colorPercent = 0.999f - (((float)i / (float)orbitLengthB) - orbitLengthPercent);
      colorPercent %= 1f;

      CalculateEciCoords(MinTrackTime.AddMinutes(i), tempCoords);
      MeshColorArray[i] = OrbitGradient.Evaluate(colorPercent);
      MeshIndicies[i] = i;
      // Initial points, scaled by the root's lossyScale. Unless the object has crashed,
      // UpdateOrbitLine or DrawEphemerisOrbit replaces them just below.
      OrbitPoints[i] = ReferenceFrameUtils.RealToUnityWRTPlanet(tempCoords.Position, Planet) * transform.root.lossyScale.x;
    }

    orbitLine = LineManager.Instance.CreatePoints(OrbitPoints, MeshIndicies, MeshColorArray);
    OrbitLineMesh = orbitLine.GetComponent<MeshFilter>().mesh;
    orbitMaterial = orbitLine.GetComponent<Renderer>().material;
    orbitLine.name = Name + "Orbit";
    // Parented to the planet with zero offset and unit scale, so the line moves with the planet.
    orbitLine.transform.parent = PlanetTransform;
    orbitLine.transform.localPosition = Vector3.zero;
    orbitLine.transform.localScale = Vector3.one;
    orbitLine.SetActive(ShowOrbit);

    if (Crashed) Crash();
    else if (PropagationType == Propagation.TLE) UpdateOrbitLine();
    else
    {
      MinEphemerisTime = EphemerisTrajectory[0].EpochUtc;
      MaxEphemerisTime = EphemerisTrajectory[EphemerisTrajectory.Count - 1].EpochUtc;
      DrawEphemerisOrbit();
    }

    // Maneuver and ManeuverComplete look the main engine up by the MainPropulsion key, so it must
    // be registered before any transfer runs.
    engines.Add(Engine.DefaultEngines.MainPropulsion, new Engine(this, "MainEngine", 26.7, 316, 10, new Vector3(0f, 0f, 0f)));
    Marker.ToggleText(ShowMarker);

    // Each FOV cone is the first child of its sensor's cone transform and is widened to that
    // sensor's FOV.
    GroundFovCone = Sensors[Sensor.Defaults.GroundComms].sensorConeTransform.GetChild(0).GetComponent<FOVCone>();
    SpaceFovCone = Sensors[Sensor.Defaults.SpaceComms].sensorConeTransform.GetChild(0).GetComponent<FOVCone>();
    GroundFovCone.WidthAdjust(Sensors[Sensor.Defaults.GroundComms].FOV);
    SpaceFovCone.WidthAdjust(Sensors[Sensor.Defaults.SpaceComms].FOV);

    Sensors[Sensor.Defaults.GroundComms].sensorConeTransform.gameObject.SetActive(ShowGroundFOV);
    Sensors[Sensor.Defaults.SpaceComms].sensorConeTransform.gameObject.SetActive(ShowSpaceFOV);

    // Writes the resolved planet number and sensor FOVs back into Data, so serialization reflects
    // them.
    PlanetIndex = Planet.PlanetNumber;
    GroundFOV = Sensors[Sensor.Defaults.GroundComms].FOV;
    SpaceFOV = Sensors[Sensor.Defaults.SpaceComms].FOV;

    // Must be set before PostLoad, which does nothing while it is false.
    initialised = true;

    PostLoad();
    overpassController.AddSatellite(this, async: true, updateOverpasses);
    
  }


  private void Awake()
  {
    if (OrbitLineMesh != null)
    {
      OrbitLineMesh.RecalculateBounds();
    }
  }

  /// <summary>
  /// Destroys the orbit line and clears the engines and transfer bookkeeping before destroying the
  /// object. hohmannCalcs must be present; the range fan and planner components are optional.
  /// </summary>
  public void Delete()
  {
    Destroy(orbitLine);
    engines.Clear();
    TransferStateManager = null;
    hohmannCalcs.Cleanup();
    GetComponent<OrbitalRangeFan>()?.Cleanup();
    GetComponent<OrbitPlanner>()?.Cleanup();
    Destroy(gameObject);
  }



  /// <summary>
  /// Bisects GetOrbitElevation between a time above the surface and a time below it, and returns
  /// the root as the crash moment.
  /// </summary>
  public DateTime FindExactCrashTime(DateTime startTime, DateTime endTime)
  {
    return MathUtils.FindDateTimeBisection(startTime, endTime, GetOrbitElevation);
  }

  /// <summary>
  /// Signed height over the planet: positive above the surface, negative below. It overwrites
  /// tempCoords as a side effect.
  /// </summary>
  private double GetOrbitElevation(DateTime time)
  {
    CalculateEciCoords(time, tempCoords);

    return tempCoords.AltitudeKm - Planet.Radius_Km;
  }

  /// <summary>
  /// Refreshes Data's TLE lines and FOVs from the live orbit and sensors, then returns the same
  /// Data instance.
  /// </summary>
  public SatData GetDataForSerialization()
  {
    TLELine1 = Orbit.TleLine1;
    TLELine2 = Orbit.TleLine2;
    GroundFOV = Sensors[Sensor.Defaults.GroundComms].FOV;
    SpaceFOV = Sensors[Sensor.Defaults.SpaceComms].FOV;
    return Data;
  }

  /// <summary>
  /// Acts only on a changed value. It updates the sensor, resizes the cone and stores the value in
  /// Data, then has the overpass controller recompute for the new ground FOV.
  /// </summary>
  public void SetGroundFOV(double value)
  {
    if (GroundFOV != value)
    {
      Sensors[Sensor.Defaults.GroundComms].FOV = value;
      GroundFovCone.WidthAdjust(Sensors[Sensor.Defaults.GroundComms].FOV);
      GroundFOV = value;
      
      overpassController.UpdateSatelliteFOV(this);
    }
  }
  /// <summary>
  /// Same as SetGroundFOV, except the overpass controller is not notified.
  /// </summary>
  public void SetSpaceFOV(double value)
  {
    if (SpaceFOV != value)
    {
      Sensors[Sensor.Defaults.SpaceComms].FOV = value;
      SpaceFovCone.WidthAdjust(Sensors[Sensor.Defaults.SpaceComms].FOV);
      SpaceFOV = value;
    }
  }

  /// <summary>
  /// On rejection the message lists the refused lines and then TLELine1 and TLELine2, which still
  /// hold the previous lines because SetTLESafely stores only valid input.
  /// </summary>
  private void SetTLESafelyAndNotify(string line1, string line2)
  {
    bool isValid = SetTLESafelyAndUpdateOrbit(line1, line2);
    if (!isValid)
    {
      string body = "TLE cannot be interpreted. Check log for details\n"
        + line1 + "\n"
        + line2 + "\n"
        + "Reverting to TLE:\n"
        + TLELine1 + "\n"
        + TLELine2;

      NotificationWindow.Instance.AddItem($"Invalid TLE on {Name}", NotificationItem.NotificationType.Satellite, 
        NotificationItem.NotificationSeverity.Critical, body, false, () => MainCanvas.Instance.CameraControl.SetTarget(transform));
      
    }
  }

  /// <summary>
  /// The order matters. UpdateArrays resizes the mesh arrays to the new period before
  /// UpdateOrbitLine fills them, and UpdateRegime also reads the new period.
  /// </summary>
  public bool SetTLESafelyAndUpdateOrbit(string line1, string line2)
  {
    if (SetTLESafely(line1, line2))
    {
      UpdateArrays();
      UpdateRegime();
      UpdateOrbitLine();
      UpdateGroundTraceOrbitLines();
      UpdateElements();
      return true;
    }

    return false;
  }

  /// <summary>
  /// IsValidTLE takes the lines by ref, so whatever it leaves in them is what gets stored. Orbit is
  /// then updated in place. Invalid input leaves everything unchanged.
  /// </summary>
  public bool SetTLESafely(string line1, string line2)
  {
    if (TLEExtensions.IsValidTLE(ref line1, ref line2, out string errorMsg))
    {
      TLELine1 = line1;
      TLELine2 = line2;
      Orbit.Tle.TleUpdate(Name, TLELine1, TLELine2);
      Orbit.UpdateOrbit();
      return true;
    }

    return false;
  }

  private Hohmann.TransferData currentTransfer = null;

  public TransferStateManager TransferStateManager;

  /// <summary>
  /// Records a Hohmann transfer as three timestamped states under one TransferStates key:
  /// AFTER_EXECUTE just after the latest stored state, PERIGEE_TRANSITION at departure, and
  /// MANEUVER_COMPLETED carrying the final TLE. Passing setCurrent = false keeps an existing
  /// current transfer; passing prune = true first drops every maneuver keyed later than SatTime.
  /// </summary>
  public void AssignManeuver(Hohmann.TransferData data, Zeptomoby.OrbitTools.Tle finalTle = null, bool setCurrent = true, bool prune = true)
  {
    if (currentTransfer == null || setCurrent)
    {
      currentTransfer = data;
    }

    if (prune)
    {
      PruneFutureTransferStates();
    }

    // By default AFTER_EXECUTE sits 30 seconds after DateTime.MinValue, before any real time. If
    // states already exist, it goes 0.1 s after the last state of the latest maneuver, which keeps
    // the states in order.
    var undoTransferBuffer = new DateTime().AddSeconds(30);
    if (TransferStates.Count > 0)
    {
      var lastKey = TransferStates.Values.Last();
      if (lastKey.Count > 0)
      {
        undoTransferBuffer = lastKey[lastKey.Count - 1].timestamp.AddSeconds(0.1);
      }
    }
    if (finalTle == null)
    {
      // With no final TLE given, the end orbit is the target satellite's TLE with its mean anomaly
      // shifted by the transfer's offset, and the maneuver is keyed at arrival.
      Zeptomoby.OrbitTools.Tle newOrbit = CloneWithMeanAnomalyOffset(hohmannCalcs.endSat.Orbit.Tle, data.offset);

      data.key = data.arrival;

      TransferStates[data.key] = new List<TransferStateManager.TransferState>
      {
        SetState(undoTransferBuffer, null, "AFTER_EXECUTE", data),
        SetState(data.departure, null, "PERIGEE_TRANSITION", data),
        SetState(data.arrival, newOrbit, "MANEUVER_COMPLETED", data),
      };
    }
    else
    {
      // With a final TLE given, the maneuver completes one second after departure, and that time
      // is also its key.
      data.key = data.departure.AddSeconds(1);

      TransferStates[data.key] = new List<TransferStateManager.TransferState>
      {
        SetState(undoTransferBuffer, null, "AFTER_EXECUTE", data),
        SetState(data.departure, null, "PERIGEE_TRANSITION", data),
        SetState(data.key, finalTle, "MANEUVER_COMPLETED", data),
      };
    }

    // Lets the manager apply any of the new states that are already due at the current time.
    TransferStateManager.CheckStateChange();
  }

  /// <summary>
  /// Applies the state's TLE first, so the orbit is right even for states that carry no transfer;
  /// those return immediately afterwards. If the new transfer has a different arrival than the
  /// current one, the old one is completed when its departure has passed, and otherwise its target
  /// is unhighlighted.
  /// </summary>
  public void OnTransferStateChange(TransferStateManager.TransferState newState)
  {
    SetTLESafelyAndUpdateOrbit(newState.tle_line1, newState.tle_line2);

    var newTransfer = newState.transfer;
    if (newTransfer == null)
    {
      return;
    }

    if (newTransfer.state == "MANEUVER_CANCELLED")
    {
      HandleManeuverCancelState();
    }
    else
    {
      if (currentTransfer != null && !currentTransfer.arrival.Equals(newTransfer.arrival))
      {
        if (SatTime >= currentTransfer.departure)
        {
          ManeuverComplete();
        }
        else
        {
          hohmannCalcs.DehighlightTarget();
        }
      }
      currentTransfer = newTransfer;
      hohmannCalcs.currentTransfer = newTransfer;
      hohmannCalcs.enabled = true;
      hohmannCalcs.ClearMarkers();

      // Load target satellite
      if (currentTransfer.targetSat == null
        && !string.IsNullOrEmpty(currentTransfer.targetSatName))
      {
        print("FindObjectOfType command should never be used, need alternative");
      }

      // Compared before the reassignment, so the old target can be unhighlighted and
      // HandleManeuverPlannedState knows to refresh the panel.
      bool changedTarget = hohmannCalcs.endSat != currentTransfer.targetSat;
      if (changedTarget)
      {
        hohmannCalcs.DehighlightTarget();
      }

      hohmannCalcs.endSat = currentTransfer.targetSat;
      switch (newTransfer.state)
      {
        case "PERIGEE_TRANSITION":
          HandlePostPerigeeBurnState();
          break;
        case "AFTER_EXECUTE":
          HandleManeuverPlannedState(changedTarget);
          break;
        // Any other state, such as MANEUVER_COMPLETED, finishes the maneuver.
        default:
          ManeuverComplete();
          break;
      }
    }

    // A firing main engine is stopped on every state change.
    if (engines[Engine.DefaultEngines.MainPropulsion].isFiring())
    {
      engines[Engine.DefaultEngines.MainPropulsion].endManuever();
    }
  }

  /// <summary>
  /// Shows the orbit line again and clears both current-transfer references. The panel texts and
  /// controls are reset only when this object is the camera target.
  /// </summary>
  private void HandleManeuverCancelState()
  {
    orbitLine.SetActive(true);
    currentTransfer = null;
    hohmannCalcs.currentTransfer = null;
    hohmannCalcs.Cleanup();
    if (Selected())
    {
      hohmannCalcs.Heading.text = "Maneuver Cancelled";
      hohmannCalcs.OffsetSlider.gameObject.SetActive(false);
      hohmannCalcs.CustomizeSlider.gameObject.SetActive(false);
      hohmannCalcs.FrequencySlider.gameObject.SetActive(false);
      hohmannCalcs.SelectTargetBtn.transform.GetChild(0).GetComponent<Text>().text = "Select Target";
      hohmannCalcs.DockingManeuverBtn.enabled = true;
    }
  }

  /// <summary>
  /// The regular orbit line is hidden during the ballistic leg, because Maneuver draws the transfer
  /// arc instead. A range fan, if present, is stopped.
  /// </summary>
  private void HandlePostPerigeeBurnState()
  {
    hohmannCalcs.state = Hohmann.STATES.BALLISTIC_TRAJECTORY;
    if (Selected())
    {
      hohmannCalcs.Heading.text = "On ballistic trajectory";
      hohmannCalcs.ResumeTransfer(true);
    }
    else
    {
      hohmannCalcs.DrawTransferringMarker(currentTransfer, Color.grey, 30);
    }

    orbitLine.SetActive(false);

    // Check if the satellite has an orbital range fan and, if so, stop it.
    OrbitalRangeFan rangeFan = GetComponent<OrbitalRangeFan>();
    if (rangeFan != null)
    {
      rangeFan.Stop(true);
    }
  }

  /// <summary>
  /// Departure markers are magenta for the camera target and green otherwise. For the target the
  /// panel resumes; for other objects the transfer marker and arc are drawn in grey.
  /// </summary>
  private void HandleManeuverPlannedState(bool changedTarget)
  {
    bool isSelected = Selected();

    hohmannCalcs.state = Hohmann.STATES.WAITING_FOR_DEPARTURE;
    hohmannCalcs.DrawDepartureMarkers(currentTransfer, isSelected ? Color.magenta : Color.green, 100);

    if (isSelected)
    {
      hohmannCalcs.ResumeTransfer(changedTarget);
    }
    else
    {
      hohmannCalcs.DrawTransferringMarker(currentTransfer, Color.grey, 30);
      hohmannCalcs.DrawManeuverOrbit(currentTransfer.departure, currentTransfer.arrival,
        currentTransfer.departurePosition, currentTransfer.departureVelocity, Color.grey);
    }

    orbitLine.SetActive(true);
  }

  /// <summary>
  /// A null tle makes the state keep the current Orbit.Tle. The transfer is cloned with the state
  /// name as metadata, and the state is inserted into the manager as well as returned.
  /// </summary>
  private TransferStateManager.TransferState SetState(DateTime timestamp, Zeptomoby.OrbitTools.Tle tle, string metadata, Hohmann.TransferData transfer)
  {
    var state = new TransferStateManager.TransferState(tle ?? Orbit.Tle, timestamp, transfer.CloneWithMetadata(metadata));
    TransferStateManager.InsertState(state, false);
    return state;
  }

  public void PruneFutureTransferStates()
  {
    PruneTransferStatesAfter(SatTime);
  }
  /// <summary>
  /// Removes every maneuver keyed strictly after date and deletes each of its states from the
  /// manager. Keys are copied to a list first, because the dictionary cannot change while it is
  /// being enumerated.
  /// </summary>
  public void PruneTransferStatesAfter(DateTime date)
  {
    foreach (var key in TransferStates.Where(entry => entry.Key > date).Select(entry => entry.Key).ToList())
    {
      foreach (var transferState in TransferStates[key])
      {
        TransferStateManager.DeleteState(transferState, false);
      }

      TransferStates.Remove(key);
    }
  }
  
  /// <summary>
  /// Two cases. Once the Hohmann state has reached the value just before BALLISTIC_TRAJECTORY or
  /// later, the maneuver is cut short: its later states are replaced by a MANEUVER_CANCELLED state
  /// that holds the orbit reached so far. Before that point, future states are simply pruned and
  /// the transfer is dropped.
  /// </summary>
  public void CancelManeuver()
  {
    if (currentTransfer == null)
    {
      return;
    }

    if (hohmannCalcs.state >= Hohmann.STATES.BALLISTIC_TRAJECTORY - 1)
    {
      PruneTransferStatesAfter(currentTransfer.arrival);

      var posInfo = currentTransfer.departurePosition;
      var velInfo = currentTransfer.departureVelocity;

      // Propagates the departure state vector along the transfer arc to SatTime, giving the orbit
      // the object is on at the moment of cancelling.
      Zeptomoby.OrbitTools.OrbitUpdate.UVPropagate(ref posInfo, ref velInfo, 
        currentTransfer.departure, SatTime, Planet.GM_Km);
      
      var newTLE = CreateTLE(posInfo, velInfo, out double period, out double semimajor);
      currentTransfer.cancelledOrbitPeriod = period;
      
      if (TransferStates.ContainsKey(currentTransfer.arrival))
      {
        List<TransferStateManager.TransferState> list = TransferStates[currentTransfer.arrival];
        // Keeps list[0] (AFTER_EXECUTE) and swaps the other two states for one cancelled state at
        // the old departure time, re-keyed under that time. For example, a maneuver keyed at
        // arrival A with departure D ends up keyed at D.
        if (list.Count >= 3)
        {
          TransferStateManager.DeleteState(list[1], false);
          TransferStateManager.DeleteState(list[2], false);
          TransferStates.Remove(currentTransfer.arrival);
          DateTime time = list[1].timestamp;
          list[0].transfer.cancelledOrbitPeriod = period;
          currentTransfer.key = time;
          list[0].transfer.key = time;
          var mtd = SetState(list[1].timestamp, newTLE, "MANEUVER_CANCELLED", currentTransfer);
          var newStates = new List<TransferStateManager.TransferState>
            {list[0], mtd};
          TransferStates[time] = newStates;

          TransferStateManager.InsertState(mtd, true);
        }
      }
    }
    else
    {
      PruneFutureTransferStates();
      currentTransfer = null;
    }
  }

  /// <summary>
  /// Builds a TLE from an ECI position and velocity. rv2coe returns the classical elements in
  /// radians, which are converted to degrees. The epoch is SatTime unless a non-negative OLE
  /// Automation date is passed. The period output follows Kepler's third law, 2π√(a³/GM).
  /// </summary>
  public Zeptomoby.OrbitTools.Tle CreateTLE(Zeptomoby.OrbitTools.Vector pos, Zeptomoby.OrbitTools.Vector vel, out double tempperiod, out double semimajor, double OADate = -1)
  {
    var time = OADate < 0 ? SatTime : DateTime.FromOADate(OADate);
    Zeptomoby.OrbitTools.OrbitUpdate.rv2coe(pos, vel, Planet.GM_Km,
      out double eccentricity, out double perigeeDist, out double semiDist, out double inclination, out double RAAN, 
      out double argPerigee, out double TrueAnomaly, out double MeanAnomaly, out double argLat, out double lonPerigee, out double trueLon);

    inclination = inclination * 57.2957795130823;
    RAAN = RAAN * 57.2957795130823;
    argPerigee = argPerigee * 57.2957795130823;
    MeanAnomaly = MeanAnomaly * 57.2957795130823;
    
    // The satellite number field is always "0000".
    var satelliteNumber = "0000";

    var line1 = TLEExtensions.CreateTLELine1(time);
    if (double.IsNaN(MeanAnomaly)) MeanAnomaly = 0;
    var line2 = TLEExtensions.CreateTLELine2(satelliteNumber, 
      inclination, RAAN, 
      eccentricity, argPerigee, 
      MeanAnomaly, Astro.OrbitUtils.GetMeanMotionRevDay(semiDist, 398600.4418), 
      56353, 7);

    tempperiod = 2 * Math.PI * Math.Sqrt(Math.Pow(semiDist, 3) / Planet.GM_Km);
    semimajor = semiDist;
    return new Zeptomoby.OrbitTools.Tle(Orbit.Tle.Name, line1, line2);
  }

  /// <summary>
  /// True only between departure and arrival, both ends inclusive.
  /// </summary>
  public bool InTransfer()
  {
    return currentTransfer != null && SatTime >= currentTransfer.departure && SatTime <= currentTransfer.arrival;
  }

  /// <summary>
  /// Checks run in order: decayed first, then eccentricity of at least 0.5 as HEO, then period
  /// bands in hours. A 1.5 h period is LEO, and exactly 4 h is also LEO because that band is tested
  /// first. 22.5 h falls between the MEO and GEO bands, and anything under 1 h matches no band, so
  /// both are Uncategorized.
  /// </summary>
  private Regime AssignRegime(double eccentricity, double orbitPeriodHours)
  {
    if (Crashed)
    {
      return Regime.Decayed;
    }

    // Groups based on https://www.satview.org/?page_id=32
    if (eccentricity >= 0.5)
    {
      return Regime.HEO;
    }

    if (orbitPeriodHours >= 1 && orbitPeriodHours <= 4)
    {
      return Regime.LEO;
    }

    if (orbitPeriodHours >= 4 && orbitPeriodHours <= 22)
    {
      return Regime.MEO;
    }

    if (orbitPeriodHours >= 23 && orbitPeriodHours <= 27)
    {
      return Regime.GEO;
    }

    return Regime.Uncategorized;
  }

  public void UpdateRegime()
  {
    OrbitRegime = AssignRegime(Orbit.Eccentricity, Orbit.Period.TotalHours);
  }

  public bool IsLEO()
  {
    return OrbitRegime == Regime.LEO;
  }

  public bool IsMEO()
  {
    return OrbitRegime == Regime.MEO;
  }

  public bool IsGEO()
  {
    return OrbitRegime == Regime.GEO;
  }

  public bool Selected()
  {
    return CameraControl.SatTarget == this;
  }

  /// <summary>
  /// Replays the stored TransferStates into the manager, for example after loading. It runs only
  /// once initialised is set and the Hohmann component is ready, and does nothing when no states
  /// are stored.
  /// </summary>
  public void PostLoad()
  {
    if (initialised && hohmannCalcs != null && hohmannCalcs.Ready && TransferStates.Count > 0)
    {
      foreach (List<TransferStateManager.TransferState> list in TransferStates.Values)
      {
        TransferStateManager.InsertStates(list, false);
      }

      TransferStateManager.CheckStateChange();
    }
  }

  /// <summary>
  /// Hides the orbit line and ground trace points; UpdatePos reverses this if time moves back
  /// before CrashTime.
  /// </summary>
  private void Crash()
  {
    Crashed = true;
    UpdateIconColor(Color.red);
    orbitLine.SetActive(false);
    m_GroundTrace.HideTracePoints();
  }

  /// <summary>
  /// Entry point for each time step. Ephemeris mode interpolates and returns early. TLE mode
  /// applies due transfer states, propagates, handles crashes and maneuvers, and recolours the
  /// orbit line.
  /// </summary>
  public void UpdatePos(DateTime julianTime)
  {
    SatTime = julianTime;

    if (PropagationType == Propagation.Ephemeris)
    {
      Vector3D Position, Velocity;

      // Inside the ephemeris span the line is full cyan and the state is interpolated. Outside it,
      // the line is dimmed to 30% and the state is held at the first or last sample.
      if (SatTime >= MinEphemerisTime && SatTime <= MaxEphemerisTime)
      {
        orbitMaterial.color = Color.cyan;

        StateVector stateA = EphemerisTrajectory[0];
        StateVector stateB = EphemerisTrajectory[0];
        // Finds the ephemeris segment that covers SatTime and the two samples bracketing it. If no
        // segment covers it, both samples stay at the first trajectory point.
        for (int i = 0; i < Ephemerides.Count; i++)
        {
          var eph = Ephemerides[i].Ephemerides;
          if (eph[0].EpochUtc <= SatTime && eph[eph.Count - 1].EpochUtc >= SatTime)
          {
            stateA = Ephemerides[i].FindLast(sv => sv.EpochUtc <= SatTime);
            stateB = Ephemerides[i].Find(sv => sv.EpochUtc >= SatTime);

            break;
          }
        }

        // We can do this - if we didn't, last frame would be rendered instead.
        if (stateA.EpochUtc == stateB.EpochUtc)
        {
          Position = stateA.Position;
          Velocity = stateA.Velocity;
        }
        else
        {
          // Linear interpolation: with samples 60 s apart and SatTime 15 s after the first,
          // progress is 0.25, so position and velocity lie a quarter of the way from A to B. Equal
          // epochs are handled above, which avoids dividing by zero.
          var tA = stateA.EpochUtc;
          var tB = stateB.EpochUtc;

          var tDeltaTotal = tB.Subtract(tA).TotalSeconds;
          var tDeltaCurrent = SatTime.Subtract(tA).TotalSeconds;

          var progress = tDeltaCurrent / tDeltaTotal;

          var stateDelta = stateB.Position - stateA.Position;
          Position = stateA.Position + stateDelta.ScaleBy(progress);

          stateDelta = stateB.Velocity - stateA.Velocity;
          Velocity = stateA.Velocity + stateDelta.ScaleBy(progress);
        }

        // Latitude, longitude and the ground point are refreshed only while inside the span.
        SubPoint();
      }
      else
      {
        orbitMaterial.color = Color.cyan * 0.3f;
        StateVector endState = EphemerisTrajectory[SatTime > MaxEphemerisTime ? (EphemerisTrajectory.Count - 1) : 0];
        Position = endState.Position;
        Velocity = endState.Velocity;
      }

      EciCoords.Position = Position.AsVector(); 
      EciCoords.Velocity = Velocity.AsVector();

      _transform.position = UnityPosition * PlanetTransform.lossyScale.x;

      return;
    }

    // Due transfer states are applied before propagating, so a TLE change at this time takes
    // effect in this same step.
    TransferStateManager.CheckStateChange();
    CalculateEciCoords(SatTime, EciCoords);
    
    // Moving forward past CrashTime marks the crash; once crashed, the object is held at the crash
    // position.
    if (julianTime > CrashTime && !Crashed)
    {
      Crash();
    }
    if (Crashed)
    {
      CalculateEciCoords(CrashTime, EciCoords);
      _transform.position = UnityPosition * PlanetTransform.lossyScale.x;
    }
    
    if (!Crashed)
    {
      // Once the Hohmann state is past WAITING_FOR_DEPARTURE, Maneuver moves the object along the
      // transfer; otherwise the normal orbit is used.
      hohmannCalcs.UpdateHohmann();
      if (hohmannCalcs != null && hohmannCalcs.state > Hohmann.STATES.WAITING_FOR_DEPARTURE)
      {
        Maneuver();
      }
      else
      {
        Propagate();
        OrientFovCones();
        if (ShowOrbit && !IsSelected) //selected ones are taken care of in updateOrbitLine()
        {
          //Main orbit info
          double orbitLengthA = (SatTime - MinTrackTime).TotalMinutes;
          double orbitLengthB = (MaxTrackTime - MinTrackTime).TotalMinutes;
          var orbitLengthPercent = (float)orbitLengthA / (float)orbitLengthB;
          // Re-runs the Initialize gradient so the meeting point of the colour ends follows the
          // satellite as it moves within the window.
          for (int i = 0; i < MeshColorArray.Count(); ++i)
          {
            float colorPercent = 0.999f - (((float)i / (float)orbitLengthB) - orbitLengthPercent);
            colorPercent %= 1f;
            MeshColorArray[i] = OrbitGradient.Evaluate(colorPercent);
          }

          // Unity rejects a colour array whose length differs from the mesh's vertex count, so
          // colours are applied only when the two match.
          if (OrbitLineMesh.vertexCount == MeshColorArray.Length)
          {
            OrbitLineMesh.colors = MeshColorArray;
          }

          // Leaving the half-period window rebuilds the line centred on SatTime.
          if (SatTime > MaxTrackTime || SatTime < MinTrackTime)
          {
            UpdateOrbitLine();
          }
        }
      }
    }

    // Moving time back before CrashTime, with the altitude above the radius, reverses Crash.
    if (julianTime < CrashTime && Crashed && EciCoords.AltitudeKm > Planet.Radius)
    {
      UpdateIconColor(Color.white);
      orbitLine.SetActive(true);
      Crashed = false;
    }
  }

  /// <summary>
  /// Runs after the frame's updates, so the arrows use this frame's final position.
  /// </summary>
  private void LateUpdate()
  {
    if (IsVelocityLineVisible || IsLongDriftLineVisible)
    {
      UpdateVisualVectors();
    }
  }

  public void SetVelocityVectorVisible(bool visible)
  {
    IsVelocityLineVisible = visible;
    velocityVector.gameObject.SetActive(visible);
  }
  
  public void SetLongDriftVectorVisible(bool visible)
  {
    IsLongDriftLineVisible = visible;
    longitudeDriftVector.gameObject.SetActive(visible);
  }

  /// <summary>
  /// Builds the orbital frame from the ECI state: radial points outward, normal = position ×
  /// velocity, and in-track = normal × radial. The longitude drift arrow is updated only for GEO
  /// objects.
  /// </summary>
  private void UpdateVisualVectors()
  {
    var radialAxis = EciPosition.normalized;

    var normalAxis = EciPosition.Cross(EciPosition, EciVelocity).normalized;
    var intrackAxis = normalAxis.Cross(normalAxis, radialAxis).normalized;

    if (IsVelocityLineVisible)
    {
      UpdateVelocityVector(intrackAxis);
    }

    if (IsGEO() && IsLongDriftLineVisible)
    {
      UpdateLongitudeDriftVector(intrackAxis);
    }
  }

  public bool IsVelocityLineVisible { get; private set; }
  public bool IsLongDriftLineVisible { get; private set; }

  /// <summary>
  /// Points the arrow along the Unity-frame velocity at the object and labels it with the ECI
  /// speed.
  /// </summary>
  private void UpdateVelocityVector(Zeptomoby.OrbitTools.Vector intrackAxis)
  {
    velocityVector.SetOrientation(transform.position, UnityVelocity);
    var scale = SolarSystem.localScale.x;
    velocityVector.SetSize(transform.position, scale);

    //Velocity calculations
    var velocity = EciVelocity.magnitude;
    velocityVector.UpdateLabel(FormatUtils.VelocityMagnitude(velocity));
  }

  private void UpdateLongitudeDriftVector(Zeptomoby.OrbitTools.Vector intrackAxis)
  {
    double latitude = 0;
    longitudeDriftVector.SetOrientation(UnityPosition, UnityVelocity);
    var scale = SolarSystem.localScale.x;
    longitudeDriftVector.SetSize(UnityPosition, scale);
    longitudeDriftVector.UpdateLabel(FormatUtils.LongitudeDrift(latitude));
  }

  /// <summary>
  /// While the first sensor is on, the ground cone gets the current height above the planet radius,
  /// is aimed at the planet and is then tipped -90 degrees about its local X. The object is then
  /// placed at its Unity position times the planet's lossyScale.
  /// </summary>
  private void Propagate()
  {
    if (Sensors[0].IsOn())
    {
      GroundFovCone.Altitude = (float)EciCoords.AltitudeKm - Planet.Radius;
      var groundSensor = Sensors[Sensor.Defaults.GroundComms];
      groundSensor.sensorConeTransform.LookAt(PlanetTransform, transform.up);
      groundSensor.sensorConeTransform.Rotate(-90, 0, 0, Space.Self);
    }

    _transform.position = UnityPosition * PlanetTransform.lossyScale.x;
  }

  /// <summary>
  /// Updates both the sensor's on state and the flag persisted in Data.
  /// </summary>
  public void ToggleGroundFOV(bool showFOV)
  {
    Sensors[Sensor.Defaults.GroundComms].SetOn(showFOV);
    ShowGroundFOV = showFOV;
  }

  public void ToggleSpaceFOV(bool showFOV)
  {
    Sensors[Sensor.Defaults.SpaceComms].SetOn(showFOV);
    ShowSpaceFOV = showFOV;
  }

  /// <summary>
  /// Only active cones are oriented. The space cone looks opposite the velocity; the ground cone
  /// looks toward the planet centre with the same -90 degree tip.
  /// </summary>
  private void OrientFovCones()
  {
    var spaceSensor = Sensors[Sensor.Defaults.SpaceComms];
    if (spaceSensor.sensorConeTransform.gameObject.activeSelf)
    {
      spaceSensor.sensorConeTransform.rotation = Quaternion.LookRotation(-UnityVelocity);
    }

    var groundSensor = Sensors[Sensor.Defaults.GroundComms];
    if (groundSensor.sensorConeTransform.gameObject.activeSelf)
    {
      groundSensor.sensorConeTransform.LookAt(PlanetTransform, transform.up);
      groundSensor.sensorConeTransform.Rotate(-90, 0, 0, Space.Self);
    }
  }

  /// <summary>
  /// Mathf.Lerp clamps howMuch to [0,1], giving a scale from 1 to 50; for example, 0.5 gives 25.5.
  /// </summary>
  public void ScaleSensorCone(float howMuch)
  {
    Sensors[0].sensorConeTransform.localScale = Vector3.one * Mathf.Lerp(1, 50, howMuch);
  }

  /// <summary>
  /// Chooses what to do from SatTime relative to the transfer. In the last minute before departure
  /// the perigee burn runs. Between departure and arrival the object follows the propagated
  /// transfer arc, with the apogee burn in its last minute. After arrival the maneuver completes.
  /// At any other time the normal orbit is used.
  /// </summary>
  private void Maneuver()
  {
    OrientFovCones();

    // Hides the orbit line while in transfer and shows it otherwise, changing it only when the
    // current state differs.
    if (InTransfer() && orbitLine.activeSelf)
    {
      orbitLine.SetActive(false);
    }
    else if (!InTransfer() && !orbitLine.activeSelf)
    {
      orbitLine.SetActive(true);
    }

    // Captures the tank level on the first maneuver frame, before any burn deduction.
    if (firstRun)
    {
      startPropellant = engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg;
      firstRun = false;
    }
    if (currentTransfer != null)
    {
      // beforeManeuver stays true until one minute before departure, which is where the perigee
      // burn window starts.
      bool beforeManeuver = SatTime < currentTransfer.departure.AddMinutes(-1);
      bool afterManeuver = SatTime > currentTransfer.arrival;
      // Outside the burn and transfer period, a still-firing engine is stopped.
      if (beforeManeuver || afterManeuver)
      {
        if (engines[Engine.DefaultEngines.MainPropulsion].isFiring())
        {
          engines[Engine.DefaultEngines.MainPropulsion].endManuever();
        }
      }

      if (!beforeManeuver && SatTime < currentTransfer.departure)
      {
        hohmannCalcs.UpdateState(Hohmann.STATES.PERIGEE_BURN);
        if (Selected()) hohmannCalcs.Heading.text = "Initiating transfer perigee burn";
        orbitLine.SetActive(false);

        engines[Engine.DefaultEngines.MainPropulsion].performManuever(currentTransfer.deltaVStartMag, currentTransfer.firstBurnPropellant, (Vector3)currentTransfer.deltaVStart);

        //deduct propellant slowly
        if (DateTime.Now - lastCalc >= TimeSpan.FromSeconds(1))
        {
          // Uses wall-clock time, so one seventh of the burn's propellant is removed per real
          // second whatever the simulation speed.
          engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg = engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg - ((currentTransfer.firstBurnPropellant) / 7);
          lastCalc = DateTime.Now;
        }

        Propagate();
      }
      else if (SatTime >= currentTransfer.departure && SatTime <= currentTransfer.arrival)
      {
        if (SatTime >= currentTransfer.arrival.AddMinutes(-1))
        {
          hohmannCalcs.UpdateState(Hohmann.STATES.APOGEE_BURN);
          if (Selected()) hohmannCalcs.Heading.text = "Initiating transfer apogee burn";
          engines[Engine.DefaultEngines.MainPropulsion].performManuever(currentTransfer.deltaVEndMag, currentTransfer.secondBurnPropellant, (Vector3)currentTransfer.deltaVEnd);

          //deduct propellant slowly
          if (DateTime.Now - lastCalc >= TimeSpan.FromSeconds(1))
          {
            engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg = engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg - ((currentTransfer.secondBurnPropellant) / 7);
            lastCalc = DateTime.Now;
          }
        }
        else
        {
          engines[Engine.DefaultEngines.MainPropulsion].endManuever();
          hohmannCalcs.UpdateState(Hohmann.STATES.BALLISTIC_TRAJECTORY);
          if (Selected()) hohmannCalcs.Heading.text = "On ballistic trajectory";
        }

        // On every frame between departure and arrival the tank is set to the start level minus
        // the first burn.
        engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg = startPropellant - currentTransfer.firstBurnPropellant;
        transferOrbitPosition = currentTransfer.departurePosition;
        var velocityOrbitVector = currentTransfer.departureVelocity;
        // The position comes from propagating the departure state vector to SatTime, not from
        // Orbit.
        Zeptomoby.OrbitTools.OrbitUpdate.UVPropagate(ref transferOrbitPosition, ref velocityOrbitVector, currentTransfer.departure, SatTime, Planet.GM_Km);
        
        _transform.position = ReferenceFrameUtils.RealToUnityWRTPlanet(transferOrbitPosition, Planet) * PlanetTransform.lossyScale.x;
        // Redraws the transfer arc from the current point to arrival: yellow for the camera
        // target, light grey otherwise.
        hohmannCalcs.DrawManeuverOrbit(SatTime, currentTransfer.arrival,
          transferOrbitPosition, velocityOrbitVector, Selected() ? Color.yellow : new Color(0.7f,0.7f,0.7f));
      }
      else if (SatTime > currentTransfer.arrival)
      {
        // Applies the MANEUVER_COMPLETED state's TLE before finishing.
        TransferStateManager.CheckStateChange();
        ManeuverComplete();
      }
      else
      {
        Propagate();
      }
    }
    else
    {
      Propagate();
    }
  }

  /// <summary>
  /// Acts only while Hohmann is not DISABLED. It stops the engine, sets the tank to the start level
  /// minus both burns, resets the panel for the camera target, disables Hohmann and shows the orbit
  /// line again. currentTransfer is cleared in every case.
  /// </summary>
  private void ManeuverComplete()
  {
    if (hohmannCalcs.state != Hohmann.STATES.DISABLED)
    {
      // The states went from awaiting the departure to completed between two frames: the tank is still full
      if (firstRun)
      {
        startPropellant = engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg;
      }
      // Set back to true so the next maneuver captures its own starting tank level.
      firstRun = true;
      engines[Engine.DefaultEngines.MainPropulsion].endManuever();
      engines[Engine.DefaultEngines.MainPropulsion].Propellant_Kg = startPropellant - currentTransfer.firstBurnPropellant - currentTransfer.secondBurnPropellant;
      if (Selected())
      {
        hohmannCalcs.ClearTable();
        hohmannCalcs.Heading.text = "Maneuever Completed";
        hohmannCalcs.SelectTargetBtn.transform.GetChild(0).GetComponent<Text>().text = "Select Target";
      }

      hohmannCalcs.UpdateState(Hohmann.STATES.DISABLED);
      hohmannCalcs.ClearOrbitLine();
      UpdateRegime();

      orbitLine.SetActive(true);
      hohmannCalcs.ManeuverComplete();
    }
    currentTransfer = null;
  }

  private Zeptomoby.OrbitTools.Tle CloneWithMeanAnomalyOffset(Zeptomoby.OrbitTools.Tle tle, double offset)
  {
    hohmannCalcs.endSat.CalculateEciCoords(tle.EpochJulian.ToTime().AddSeconds(offset), tempCoords);
    var posOrbitVectorThree = tempCoords.Position;
    var velocityOrbitVectorThree = tempCoords.Velocity;

    double newMeanAnomaly;
    // For a circular orbit, the angle between the positions at the epoch and at epoch plus offset
    // is added to the existing mean anomaly, signed like the offset. Acos limits that angle to 0
    // to 180 degrees.
    if (Math.Abs(hohmannCalcs.endSat.Orbit.Eccentricity) < double.Epsilon)
    {
      hohmannCalcs.endSat.CalculateEciCoords(tle.EpochJulian.ToTime(), tempCoords);
      var actualPoint = tempCoords.Position;

      var angle = Math.Acos(posOrbitVectorThree.Dot(actualPoint) / (posOrbitVectorThree.magnitude * actualPoint.magnitude));
      angle *= Math.Sign(offset) * 57.29577951308232;

      newMeanAnomaly = tle.GetField(Zeptomoby.OrbitTools.Tle.Field.MeanAnomaly, Zeptomoby.OrbitTools.Tle.Unit.Degrees) + angle;
    }
    else
    {
      double eccentricity, perigeeDist, semiDist, inclination, RAAN, argPerigee, TrueAnomaly, argLat, lonPerigee, trueLon;
      Zeptomoby.OrbitTools.OrbitUpdate.rv2coe(posOrbitVectorThree, velocityOrbitVectorThree, Planet.GM_Km,
        out eccentricity, out perigeeDist, out semiDist, out inclination, out RAAN, out argPerigee, out TrueAnomaly, out newMeanAnomaly, out argLat, out lonPerigee, out trueLon);

      // For other orbits, the mean anomaly comes from rv2coe and is converted from radians to
      // degrees.
      newMeanAnomaly = newMeanAnomaly * 57.29577951308232;
    }

    if (double.IsNaN(newMeanAnomaly))
    {
      newMeanAnomaly = 0;
    }

    string lastLine = tle.Line2;
    var fieldWidth = 8;
    var fieldStart = 43;
    // Formats in invariant culture with three integer digits and four decimals, so 12.5 becomes
    // "012.5000". A negative value such as -12.5 gives 9 characters and is cut to "-012.500".
    var formattedNumber = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000.0000}", newMeanAnomaly);
    if (formattedNumber.Length < fieldWidth)
    {
      var amount = fieldWidth - formattedNumber.Length;
      for (var i = 0; i < amount; i++)
      {
        formattedNumber = " " + formattedNumber;
      }
    }
    else if (formattedNumber.Length > fieldWidth)
    {
      formattedNumber = formattedNumber.Substring(0, fieldWidth);

    }
    lastLine = lastLine.Substring(0, fieldStart) + formattedNumber + lastLine.Substring(fieldStart + fieldWidth);
    lastLine = lastLine.Substring(0, 68) + TLEExtensions.Checksum(lastLine);

    return new Zeptomoby.OrbitTools.Tle(tle.Name, tle.Line1, lastLine);
  }

  /// <summary>
  /// Every Orbit.Propagate call in this class goes through this virtual method, writing into the
  /// given object, so a subclass can supply positions differently.
  /// </summary>
  public virtual void CalculateEciCoords(DateTime time, Zeptomoby.OrbitTools.EciTime coordsToModify)
  {
    Orbit.Propagate(time, coordsToModify);
  }

  public string[] GetSituationalDetails()
  {
    // Latitude, Longitude and Altitude come from the last SubPoint call; the hemisphere letter
    // follows the sign, and the number shown is the absolute value.
    SituationalDetails[0] = $"{Altitude:f2} km";
    SituationalDetails[1] = $"{OrbitPeriod:f2} min";
    SituationalDetails[2] = GetTLEAge();
    SituationalDetails[3] = Math.Abs(Latitude).ToString("0.00") + "\u00B0 " + (Latitude >= 0.0 ? "N" : "S");
    SituationalDetails[4] = Math.Abs(Longitude).ToString("0.00") + "\u00B0 " + (Longitude >= 0.0 ? "E" : "W");
    return SituationalDetails;
  }

  public string[] GetEphemerisDetails()
  {
    // Reads the first and last ephemeris segments, so Ephemerides must not be empty.
    EphemerisDetails[0] = Ephemerides[0].CentralBody.ToString();
    EphemerisDetails[1] = Ephemerides[0].Frame.ToString();
    EphemerisDetails[2] = Ephemerides[0].StartTime.ToIso8601();
    EphemerisDetails[3] = Ephemerides[Ephemerides.Count - 1].StopTime.ToIso8601();
    EphemerisDetails[4] = Math.Abs(Latitude).ToString("0.00") + "\u00B0 " + (Latitude >= 0.0 ? "N" : "S");
    EphemerisDetails[5] = Math.Abs(Longitude).ToString("0.00") + "\u00B0 " + (Longitude >= 0.0 ? "E" : "W");
    return EphemerisDetails;
  }


  public string[] GetKeplerianElements()
  {
    KeplerianElements[0] = $"{SemiMajor:f2} km";
    KeplerianElements[1] = $"{Eccentricity:f8}";
    KeplerianElements[2] = $"{Inclination:f4}\u00B0";
    // A RAAN equal to 999999.1, which UpdateElements leaves unconverted, shows both RAAN and
    // argument of perigee as N/A.
    KeplerianElements[3] = RAAN == 999999.1 ? "N/A" : $"{RAAN:f2}\u00B0";
    KeplerianElements[4] = RAAN == 999999.1 ? "N/A" : $"{ArgPerigee:f4}\u00B0";
    KeplerianElements[5] = $"{TrueAnomaly:f2}\u00B0";
    return KeplerianElements;
  }

  string GetTLEAge()
  {
    // Age in days since the TLE epoch, or since the last ephemeris sample. Colour bands are white
    // below 3 days, yellow from 3, orange above 6 and red above 10, so 7.2 days shows orange. The
    // result is wrapped in rich-text colour tags.
    var tleAge = PropagationType switch
    {
      Propagation.TLE => (DateTime.UtcNow - Orbit.EpochTime).TotalDays,
      Propagation.Ephemeris => (DateTime.UtcNow - MaxEphemerisTime).TotalDays,
      _ => (DateTime.UtcNow - Orbit.EpochTime).TotalDays,
    };

    var color = "#ffffffff";
    if (tleAge > 10)
    {
      color = "#c02f1dff"; //Red statusChip
    }
    else if (tleAge > 6)
    {
      color = "#ffa500ff"; //Orange statusChip
    }
    else if (tleAge >= 3)
    {
      color = "#ffff00ff"; //Yellow statusChip
    }

    return "<color=" + color + ">" + m_JulianDate.DaysToDayHourMin(tleAge) + " old</color>";
  }

  public void ToggleMarkerText(bool isVisible)
  {
    Marker.ToggleText(isVisible);
  }

  public void ToggleMarkerIcon(bool isVisible)
  {
    Marker.ToggleIcon(isVisible);
  }

  /// <summary>
  /// Gives the camera target a full refresh. TLE mode rebuilds the orbit line and the multi-orbit
  /// ground trace; ephemeris mode updates the sub-point and redraws the trajectory. The name and
  /// the line are shown whatever the hide flags say. A crashed object only gets the selected flag.
  /// </summary>
  public void OnSelect()
  {
    IsSelected = true;

    if (!Crashed)
    {
      if (PropagationType == Propagation.TLE)
      {
        UpdateOrbitLine();
        UpdateGroundTraceOrbitLines();
      }
      else
      {
        SubPoint();
        DrawEphemerisOrbit();
      }

      Marker.ToggleText(true);
      orbitLine.SetActive(true);
    }
  }

  /// <summary>
  /// Restores the persisted marker and line visibility, and recolours the line that UpdateElements
  /// painted one pulsing colour: gradient for TLE mode, cyan for ephemeris mode.
  /// </summary>
  public void Deselect()
  {
    IsSelected = false;
    Marker.ToggleText(ShowMarker);
    orbitLine.SetActive(ShowOrbit);

    int length = MeshColorArray.Length;
    //Main orbit info
    double orbitLengthA = (SatTime - MinTrackTime).TotalMinutes;
    double orbitLengthB = (MaxTrackTime - MinTrackTime).TotalMinutes;
    var orbitLengthPercent = (float)orbitLengthA / (float)orbitLengthB;
    for (int i = 0; i < length; ++i)
    {
      if (PropagationType == Propagation.TLE)
      {
        float colorPercent = 0.999f - (((float)i / (float)orbitLengthB) - orbitLengthPercent);
        colorPercent %= 1f;
        MeshColorArray[i] = OrbitGradient.Evaluate(colorPercent);
      }
      else
      {
        MeshColorArray[i] = Color.cyan;
      }
    }

    OrbitLineMesh.colors = MeshColorArray;
  }

  /// <summary>
  /// Per-frame refresh for the camera target. It updates the elements and line colour, then in TLE
  /// mode the sub-point. The line and trace are rebuilt when SatTime leaves the window, or just the
  /// trace on every call when IsOrbitDisplayAlwaysUpdated is set.
  /// </summary>
  public void UpdateSelected()
  {
    if (!Crashed)
    {
      UpdateElements();

      if (PropagationType == Propagation.TLE)
      {
        SubPoint();

        if (SatTime > MaxTrackTime || SatTime < MinTrackTime)
        {
          UpdateOrbitLine();
          UpdateGroundTraceOrbitLines();
        }
        else if (IsOrbitDisplayAlwaysUpdated)
        {
          UpdateGroundTraceOrbitLines();
        }
      }
    }
  }

  /// <summary>
  /// Clears the mesh and resizes the arrays to the new whole-minute period. It must run before
  /// UpdateOrbitLine whenever the period changes, or that loop would index past the old arrays.
  /// </summary>
  public void UpdateArrays()
  {
    if (Crashed)
    {
      return;
    }

    var numberOfPoints = (int)OrbitPeriod;
    OrbitLineMesh.Clear();
    MeshIndicies = new int[numberOfPoints];
    MeshColorArray = new Color[numberOfPoints];
    OrbitPoints = new Vector3[numberOfPoints];
  }

  /// <summary>
  /// Recentres the window on SatTime and samples one point per minute. Each point swaps y and z
  /// into Unity's y-up axes, is rotated by the planet's Obl and is divided by 20000. The mesh is
  /// then drawn as a line strip.
  /// </summary>
  private void UpdateOrbitLine()
  {
    if (Crashed)
    {
      return;
    }

    MinTrackTime = SatTime.AddMinutes(-OrbitPeriod / 2);
    MaxTrackTime = SatTime.AddMinutes(OrbitPeriod / 2);

    Vector3 rVec = Vector3.zero;

    double orbitLengthA = (SatTime - MinTrackTime).TotalMinutes;
    double orbitLengthB = (MaxTrackTime - MinTrackTime).TotalMinutes;
    var orbitLengthPercent = (float)orbitLengthA / (float)orbitLengthB;

    // Create the initial orbit path line
    for (int i = 0; i < (int)OrbitPeriod; ++i)
    {
      var dateTime = MinTrackTime.AddMinutes(i);
      // An OLE Automation date plus 2415018.5 gives the Julian date that ToGmst takes.
      double gmst = JulianDate.ToGmst(dateTime.ToOADate() + 2415018.5);
      CalculateEciCoords(dateTime, tempCoords);

      if (EcefEnabled)
      {
        // In ECEF mode each point is rotated by -GMST at its own sample time, which fixes it to
        // the planet-fixed frame.
        tempCoords.Position.RotateZ(-gmst);
      }

      var convertedCoordinates = (Vector3)(tempCoords.Position);
      rVec.x = convertedCoordinates.x;
      rVec.y = convertedCoordinates.z;
      rVec.z = convertedCoordinates.y;

      float colorPercent = 0.999f - (((float)i / (float)orbitLengthB) - orbitLengthPercent);
      colorPercent %= 1f;
      MeshColorArray[i] = OrbitGradient.Evaluate(colorPercent);
      MeshIndicies[i] = i;
      OrbitPoints[i] = Planet.Obl * rVec / 20000;
    }

    // Apply mesh updates
    OrbitLineMesh.vertices = OrbitPoints;
    OrbitLineMesh.SetIndices(MeshIndicies, MeshTopology.LineStrip, 0, false);
    OrbitLineMesh.colors = MeshColorArray;
  }

  /// <summary>
  /// Draws every consolidated ephemeris sample in cyan and builds the ground trace from the same
  /// samples. It uses the same y/z swap and scaling as UpdateOrbitLine.
  /// </summary>
  private void DrawEphemerisOrbit()
  {
    Vector3 rVec = Vector3.zero;
    Vector2 latLong = Vector2.zero;
    GroundTracePoints.Clear();
    // Create the initial orbit path line
    for (int i = 0; i < EphemerisTrajectory.Count; ++i)
    {
      var vec = EphemerisTrajectory[i];
      var epoch = vec.EpochUtc;
      double gmst = JulianDate.ToGmst(epoch.ToOADate() + 2415018.5);

      rVec.x = (float)vec.Position.X;
      rVec.y = (float)vec.Position.Z;
      rVec.z = (float)vec.Position.Y;

      MeshColorArray[i] = Color.cyan;
      MeshIndicies[i] = i;
      OrbitPoints[i] = Planet.Obl * rVec / 20000;

      // Because rVec has y and z swapped, atan2(rVec.z, rVec.x) is the equatorial angle;
      // subtracting GMST gives longitude in radians, wrapped into [-π, π] below.
      double azimuth = Mathf.Atan2(rVec.z, rVec.x) - gmst;
      double elevation = Mathf.Atan2(rVec.y, Mathf.Sqrt(rVec.x * rVec.x + rVec.z * rVec.z)) * 57.29577951308232;

      if (azimuth < -Math.PI)
      {
        azimuth += 2 * Math.PI;
      }

      if (azimuth > Math.PI)
      {
        azimuth -= 2 * Math.PI;
      }

      azimuth *= 57.29577951308232;

      latLong.x = (float)azimuth;
      latLong.y = (float)elevation;
      GroundTracePoints.Add(latLong);
    }

    // Apply mesh updates
    OrbitLineMesh.vertices = OrbitPoints;
    OrbitLineMesh.SetIndices(MeshIndicies, MeshTopology.LineStrip, 0, false);
    OrbitLineMesh.colors = MeshColorArray;

    m_GroundTrace.UpdateGroundTrace(GroundTracePoints);
  }

  /// <summary>
  /// Samples OrbitCountToView periods, starting OrbitDisplayOffsetInTime of that span before
  /// SatTime. A 95-minute orbit viewed for 3 orbits gives 285 minutes starting 142.5 minutes back,
  /// one point per minute.
  /// </summary>
  public void UpdateGroundTraceOrbitLines()
  {
    double longArc = OrbitPeriod * OrbitCountToView;
    DateTime startTime = SatTime.AddMinutes(-OrbitDisplayOffsetInTime * longArc);

    Vector3 threeVec = Vector3.zero;
    GroundTracePoints.Clear();

    Vector2 latLong = Vector2.zero;

    // Maximum of 16383 points per orbit because Unity... 
    var smoothness = (int)Math.Max(Math.Ceiling(longArc / MaxVectorLinePoints), 1);

    for (int i = 0; i < (int)longArc; i += smoothness)
    {
      var dateTime = startTime.AddMinutes(i);
      double gmst = JulianDate.ToGmst(dateTime.ToOADate() + 2415018.5);
      
      CalculateEciCoords(dateTime, tempCoords);

      threeVec = (Vector3)tempCoords.Position;

      // Longitude is the equatorial angle minus GMST, and elevation is the geocentric latitude in
      // degrees; x holds longitude and y holds latitude.
      double azimuth = Mathf.Atan2(threeVec.y, threeVec.x) - gmst;
      double elevation = Mathf.Atan2(threeVec.z, Mathf.Sqrt(threeVec.x * threeVec.x + threeVec.y * threeVec.y)) * 57.29577951308232;

      if (azimuth < -Math.PI)
      {
        azimuth += 2 * Math.PI;
      }

      if (azimuth > Math.PI)
      {
        azimuth -= 2 * Math.PI;
      }

      azimuth *= 57.29577951308232;

      latLong.x = (float)azimuth;
      latLong.y = (float)elevation;
      GroundTracePoints.Add(latLong);
    }

    m_GroundTrace.UpdateGroundTrace(GroundTracePoints);
  }

  /// <summary>
  /// Stores the flag in Data, toggles the line, and rebuilds it if SatTime has left the window.
  /// </summary>
  public void ActivateOrbitLine(bool value)
  {
    ShowOrbit = value;
    orbitLine.SetActive(value);

    if (SatTime > MaxTrackTime || SatTime < MinTrackTime)
    {
      UpdateOrbitLine();
    }
  }

  /// <summary>
  /// Toggles ECEF drawing. In ECEF mode the line goes under the planet's first child with local
  /// rotation Inverse(Obl), cancelling the Obl applied to each point. Otherwise it returns under
  /// LineManager with identity rotation. The line is rebuilt either way.
  /// </summary>
  public void ChangeOrbit()
  {
    EcefEnabled = !EcefEnabled;
    if (EcefEnabled)
    {
      orbitLine.transform.SetParent(Planet.transform.GetChild(0));
      orbitLine.transform.localRotation = Quaternion.Inverse(Planet.Obl);
    }
    else
    {
      orbitLine.transform.SetParent(LineManager.Instance.transform);
      orbitLine.transform.localRotation = Quaternion.identity;
    }

    UpdateOrbitLine();
  }

  public void UpdateIconColor(Color theColor)
  {
  }

  /// <summary>
  /// Computes latitude, longitude and altitude from EciPosition, stores them in degrees and km, and
  /// sends the point to the ground trace. Latitude starts as the geocentric angle and is refined
  /// with the ellipsoid correction up to 100 times, stopping once a step changes it by less than
  /// 1e-7 radians.
  /// </summary>
  public void SubPoint()
  {
    double eccentricitySquared = 0.0066943799901413165;
    double r = Math.Sqrt(EciPosition.x * EciPosition.x + EciPosition.y * EciPosition.y);

    Latitude = Math.Atan2(EciPosition.z, r);
    double phi = 0;
    double C = 0;
    double planetSemiMajorAxisKm = Planet.Radius;

    for (int i = 0; i < 100; i++)
    {
      phi = Latitude;
      var sinPhi = Math.Sin(phi);
      C = 1 / Math.Sqrt(1 - eccentricitySquared * (sinPhi * sinPhi)); // This is the ellipsoidal parameter for the oblate earth.

      Latitude = Math.Atan2(EciPosition.z + planetSemiMajorAxisKm * C * eccentricitySquared * sinPhi, r);

      if (Math.Abs(Latitude - phi) < 1E-7)
      {
        break;
      }
    }

    // Longitude uses the live GMST rather than one computed for SatTime. A single wrap brings it
    // into [-π, π]; for example, -2.5 - 1.5 = -4.0 becomes about 2.283.
    Longitude = Math.Atan2(EciPosition.y, EciPosition.x) - m_JulianDate.LiveGmst();

    if (Longitude < -Math.PI)
    {
      Longitude += 2 * Math.PI;
    }

    if (Longitude > Math.PI)
    {
      Longitude -= 2 * Math.PI;
    }

    // Height above the ellipsoid, from the horizontal distance and the curvature term, with
    // Planet.Radius used as the semi-major axis.
    Altitude = r / Math.Cos(Latitude) - (planetSemiMajorAxisKm * C);

    Latitude = Latitude * 57.2957795130823;
    Longitude = Longitude * 57.2957795130823;

    LatLong.x = (float)Longitude;
    LatLong.y = (float)Latitude;
    m_GroundTrace.SatellitePoint(LatLong);
  }

  /// <summary>
  /// Recomputes the classical elements from the current ECI state and converts the angles to
  /// degrees. RAAN and argument of perigee stay unconverted when rv2coe returns 999999.1. The whole
  /// orbit line is then set to one colour that ping-pongs between green and blue.
  /// </summary>
  public void UpdateElements()
  {
    if (Crashed) { return; }

    RanSatUpdate = true;

    Color orbitColor = OrbitColor();
    Zeptomoby.OrbitTools.OrbitUpdate.rv2coe(EciPosition, EciVelocity, 398601.2, out Eccentricity, out _, out SemiMajor, out Inclination, out RAAN, out ArgPerigee, out TrueAnomaly, out MeanAnomaly, out _, out _, out _);

    if (RAAN != 999999.1)
    {
      ArgPerigee = ArgPerigee * 57.2957795130823;
      RAAN = RAAN * 57.2957795130823;
    }
    Inclination = Inclination * 57.2957795130823;
    TrueAnomaly = TrueAnomaly * 57.2957795130823;
    MeanAnomaly = MeanAnomaly * 57.2957795130823;
    int count = MeshColorArray.Length;
    for (int i = 0; i < count; i++)
    {
      MeshColorArray[i] = orbitColor;
    }

    if (OrbitLineMesh.vertexCount != MeshColorArray.Length)
    {
      return;
    }

    OrbitLineMesh.colors = MeshColorArray;
  }

  Color OrbitColor()
  {
    // PingPong of Time.time * 2 over length 1 completes one green-blue-green cycle every second.
    return Color.Lerp(Color.green,Color.blue, Mathf.PingPong(Time.time*2,1));
  }

  /// <summary>
  /// The marker text and icon follow value only when the name is not hidden. When value is true the
  /// cones follow their persisted flags; when it is false both are hidden.
  /// </summary>
  public void ActiveToggle(bool value)
  {
    if (ShowMarker)
    {
      Marker.ToggleText(value);
      Marker.ToggleIcon(value);
    }

    if (value)
    {
      Sensors[Sensor.Defaults.GroundComms].sensorConeTransform.gameObject.SetActive(ShowGroundFOV);
      Sensors[Sensor.Defaults.SpaceComms].sensorConeTransform.gameObject.SetActive(ShowSpaceFOV);
    }
    else
    {
      Sensors[Sensor.Defaults.GroundComms].sensorConeTransform.gameObject.SetActive(false);
      Sensors[Sensor.Defaults.SpaceComms].sensorConeTransform.gameObject.SetActive(false);
    }
  }


  [NonSerialized] public bool IsDemoDataStillLoading = false;

  /// <summary>
  /// Starts two independent requests: telemetry metadata, stored in TelemetryDataManager and on
  /// this object, and a fixed one-hour telemetry window processed in a coroutine.
  /// IsDemoDataStillLoading clears when processing finishes or when the fetch fails, and the
  /// telemetry error slot records the outcome either way.
  /// </summary>
  public void UpdateDemoData()
  {
    IsDemoDataStillLoading = true;
    SatelliteManager.Instance.ApiACE.FetchTelemetryMetadata((metadata) =>
    {
      TelemetryDataManager.ACETelemetryMetadata = TelemetryDataManager.ProcessMetadataResult(metadata, PrivedexID);
      TelemetryMetadata = TelemetryDataManager.ACETelemetryMetadata;
    });

    DateTime start = new DateTime(2011, 1, 1, 0, 0, 0);
    DateTime end = new DateTime(2011, 1, 1, 1, 0, 0);
    SatelliteManager.Instance.ApiACE.FetchTelemetry(start, end, (data) =>
    {
      StartCoroutine(ACEDataUtility.ProcessACETelemetry(data, (mapTelemetryDataPerItem) =>
      {
        TelemetryDataManager.StoreTelemetryData("ace", mapTelemetryDataPerItem);
        TelemetryDataManager.CheckSatelliteForAlerts("ace");
        TelemetryDataManager.OnLoadComplete();

        IsDemoDataStillLoading = false;
      }));

      // The error slot is cleared as soon as data arrives, before the coroutine has finished
      // processing it.
      ApiErrors[ApiSatellite.ApiErrorType.Telemetry] = new ApiSatellite.ApiError(false, 0, "");
      SystemsAndCommandsWindow.Instance.UpdateSatelliteError(this);

    }, (request) =>
    {
      Debug.Log("Failed to fetch telemetry for satellite ACE");
      IsDemoDataStillLoading = false;

      ApiErrors[ApiSatellite.ApiErrorType.Telemetry] = new ApiSatellite.ApiError(true, request.responseCode, request.error);
      SystemsAndCommandsWindow.Instance.UpdateSatelliteError(this);
    });
  }

  public void InitLocationLists(int numSeconds)
  {
    // One slot per second of the overpass window; any previous arrays are replaced.
    OverpassPosArray = new Zeptomoby.OrbitTools.Vector[numSeconds];
    OverpassVelArray = new Zeptomoby.OrbitTools.Vector[numSeconds];
  }

  public void AddOverpassPos(DateTime time, int timeIndex, Zeptomoby.OrbitTools.EciTime coordsToModify)
  {
    CalculateEciCoords(time, coordsToModify);
    // Copies into new vector instances, because the caller reuses coordsToModify for every second.
    OverpassPosArray[timeIndex] = new Zeptomoby.OrbitTools.Vector(coordsToModify.Position);
    OverpassVelArray[timeIndex] = new Zeptomoby.OrbitTools.Vector(coordsToModify.Velocity);
  }

  public Vector3 CalculateUnityNadir()
  {
    // Unit vector from the object toward the planet centre, in Unity space.
    return -UnityPosition.normalized;
  }

  public Vector3 CalculateUnityNormal()
  {
    return Vector3.Cross(CalculateUnityNadir(), UnityVelocity);
  }

  public Quaternion CalculateNadirVelocityAttitude()
  {
    // Forward along velocity, up toward nadir; CalculateLiveAttitude applies the relative live
    // attitude on top of this frame.
    return Quaternion.LookRotation(UnityVelocity, CalculateUnityNadir());
  }

  public Quaternion CalculateLiveAttitude()
  {
    return CalculateNadirVelocityAttitude() * RelativeLiveAttitudeUnity;
  }

  public virtual Zeptomoby.OrbitTools.Vector GetOverpassPos(int index)
  {
    // An index at or beyond the array length returns a zero vector instead of throwing.
    if(OverpassPosArray.Length > index)
    {
      return OverpassPosArray[index];
    }
    else
    {
      return Zeptomoby.OrbitTools.Vector.zero;
    }
  }

  public int GetPositionArrayLength()
  {
    return OverpassPosArray.Length;
  }

  public virtual Zeptomoby.OrbitTools.Vector GetOverpassVel(int index)
  {
    if (OverpassVelArray.Length > index)
    {
      return OverpassVelArray[index];
    }
    else
    {
      return Zeptomoby.OrbitTools.Vector.zero;
    }
  }

  public void SetModelDeploymentStage(int deploymentStageIndex)
  {
    // The stage is saved to settings only when the deployment accepts it; without a deployment
    // component nothing happens.
    if (ModelDeployment != null && ModelDeployment.TrySetDeploymentStage(deploymentStageIndex))
    {
      EVRAFENSettings.SaveModelDeployment(Data.customModelName, this.PrivedexID, deploymentStageIndex);
      EVRAFENSettings.Save();
    }
  }
}
