using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using UnityEngine;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;
using Zeptomoby.OrbitTools.Pro;
using static EVRAFEN.Utilities.TLEExtensions;

public class EditSatElements : MonoBehaviour
{
    [SerializeField] private InputField Name;
    [SerializeField] private InputField SemiMajor;
    [SerializeField] private InputField Ecc;
    [SerializeField] private InputField Inc;
    [SerializeField] private InputField RAAN;
    [SerializeField] private InputField ArgP;
    [SerializeField] private InputField TrueAnom;
    [SerializeField] private Dropdown CategoryDropdown;
    [SerializeField] private Text ErrorText;

    [SerializeField] private Button CloseButton;
    [SerializeField] private Button saveButton;

    /// <summary>
    /// The last values parsed from the fields: semi-major axis in km, angles in degrees. SaveValues
    /// overwrites them before SetTLE reads them.
    /// </summary>
    private double semiMajorAxis;
    private double eccentricity;
    private double inclination;
    private double rightAscension;
    private double argumentOfPerigee;
    private double trueAnomaly;
    private Orbit orbit;
    private Satellite satellite;
    private readonly Color orange = new(1f, 0.3f, 0f);

    /// <summary>
    /// 180/π, used to show the orbit's radian angles in degrees.
    /// </summary>
    private const double DegreesPerRadian = 57.29577951308232;

    /// <summary>
    /// Raised from OnDisable, so it fires after both Save and Close.
    /// </summary>
    public event System.Action OnClose;

    private void Awake()
    {
        // All the fields will trigger validation
        SemiMajor.onValueChanged.AddListener(_ => Validate());
        // The name field and category dropdown have no listener, so only the six numeric fields
        // trigger validation.
        Ecc.onValueChanged.AddListener(_ => Validate());
        Inc.onValueChanged.AddListener(_ => Validate());
        RAAN.onValueChanged.AddListener(_ => Validate());
        TrueAnom.onValueChanged.AddListener(_ => Validate());
        ArgP.onValueChanged.AddListener(_ => Validate());

        // When the user is done, we save the values
        saveButton.onClick.AddListener(() => {
            // Saving runs before deactivation, so OnClose subscribers see the updated satellite.
            SaveValues();
            gameObject.SetActive(false);
        });

        CloseButton.onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
    }

    private void OnEnable() {
        // Fields are reloaded on every enable, so edits left unsaved from an earlier opening are
        // discarded.
        LoadValues();
    }

    private void OnDisable() {
        OnClose?.Invoke();
    }

    private void LoadValues() {
        // The target is assigned before any text is set, because each text change fires Validate,
        // which reads satellite.Planet.
        satellite = CameraControl.SatTarget;
        Name.text = satellite.Name;
        // Mean motion in revolutions per day times 360/86400 gives degrees per second. For
        // example, 15.5 rev/day gives about 0.0646 °/s. The semi-major axis in km is then derived
        // with the gravitational parameter 398600.4418 km³/s².
        SemiMajor.text = Astro.OrbitUtils.GetSemiMajorAxis(Angle.FromDegrees(satellite.Orbit.Tle.GetField(Zeptomoby.OrbitTools.Tle.Field.MeanMotion) * 360.0 / (24.0 * 60.0 * 60.0)), 398600.4418).ToString();
        Ecc.text = satellite.Orbit.Eccentricity.ToString();
        Inc.text = (satellite.Orbit.Inclination * DegreesPerRadian).ToString();
        RAAN.text = (satellite.Orbit.RAAN * DegreesPerRadian).ToString();
        ArgP.text = (satellite.Orbit.ArgPerigee * DegreesPerRadian).ToString();
        // The orbit stores mean anomaly, so the field shows the true anomaly solved from it and
        // the eccentricity.
        TrueAnom.text = Astro.OrbitUtils.GetTrueAnomaly(satellite.Orbit.Eccentricity, Angle.FromRadians(satellite.Orbit.MeanAnomaly)).Degrees.ToString();
        CategoryDropdown.value = satellite.Category;
    }

    private void SaveValues() {
        satellite.name = Name.text;
        semiMajorAxis = double.Parse(SemiMajor.text);
        eccentricity = double.Parse(Ecc.text);
        inclination = double.Parse(Inc.text);
        rightAscension = double.Parse(RAAN.text);
        argumentOfPerigee = double.Parse(ArgP.text);
        trueAnomaly = double.Parse(TrueAnom.text);
        satellite.Category = CategoryDropdown.value;
        // SetTLE reads the fields parsed just above, so this order matters.
        SetTLE(satellite);
        HudManager.Instance.SetInfoName(satellite.name);
        HudManager.Instance.SetSatelliteInfo(satellite);
        OverPassController.Instance.ModifySatellite(satellite);
    }

    public void SetTLE(Satellite satellite) {
        Name.text = Name.text.TrimEnd();
        if (Name.text.Length == 0) {
            Name.text = "No Name";
        }
        satellite.Name = Name.text;

        string tleLine1 = satellite.TLELine1;

        string satelliteNumber = satellite.Orbit.TleLine2.Substring(2, 5);

        // The TLE needs mean anomaly and mean motion, so the true anomaly and semi-major axis are
        // converted back.
        string tleLine2 = CreateTLELine2(
             satelliteNumber,
             inclination,
             rightAscension,
             eccentricity,
             argumentOfPerigee,
             Astro.OrbitUtils.GetMeanAnomalyFromTrue(eccentricity, Angle.FromDegrees(trueAnomaly)).Degrees,
             Astro.OrbitUtils.GetMeanMotionRevDay(semiMajorAxis, 398600.4418), 56353, 7
            );

        satellite.SetTLESafelyAndUpdateOrbit(tleLine1, tleLine2);
    }

    /// <summary>
    /// Returns true when an error is shown and false when every check passes; the field listeners
    /// ignore the result.
    /// </summary>
    private bool Validate() {
        // TryParse yields 0 on failure, so blank or malformed text is checked as zero.
        double.TryParse(SemiMajor.text, out semiMajorAxis);
        double.TryParse(Ecc.text, out eccentricity);
        double.TryParse(Inc.text, out inclination);
        double.TryParse(RAAN.text, out rightAscension);
        double.TryParse(ArgP.text, out argumentOfPerigee);
        double.TryParse(TrueAnom.text, out trueAnomaly);
        ErrorText.enabled = false;

        Planet planet = satellite.Planet;
        // The minimum is the planet radius plus 200 km. For a radius of 6371 km, that is 6571 km.
        if (semiMajorAxis < planet.Radius_Km + 200 || semiMajorAxis > 100000) {
            return DisplayError("Semi-major axis must be between {{minSMA}} Km ({{planet}}'s radius + 200 Km) and 100,000 Km"
                .Replace("{{planet}}", planet.name)
                .Replace("{{minSMA}}", (planet.Radius_Km + 200).ToString()), SemiMajor);
        } else {
            SemiMajor.textComponent.color = Color.black;
        }

        // The upper bound stays below 1 so the orbit remains elliptical.
        if (eccentricity < 0 || eccentricity > 0.9999999) {
            return DisplayError("Eccentricity must be between 0 and 1.0", Ecc);
        } else {
            Ecc.textComponent.color = Color.black;
        }

        if (inclination < 0 || inclination > 180) {
            return DisplayError("Inclination must be between 0 and 180 degrees", Inc);
        } else {
            Inc.textComponent.color = Color.black;
        }
        if (rightAscension < 0 || rightAscension > 360) {
            return DisplayError("Right Ascension must be between 0 and 360 degrees", RAAN);
        } else {
            RAAN.textComponent.color = Color.black;
        }
        if (argumentOfPerigee < 0 || argumentOfPerigee > 360) {
            return DisplayError("Argument of Perigee must be between 0 and 360 degrees", ArgP);
        } else {
            ArgP.textComponent.color = Color.black;
        }
        if (trueAnomaly < 0 || trueAnomaly > 360) {
            return DisplayError("True Anomaly must be between 0 and 360 degrees", TrueAnom);
        } else {
            TrueAnom.textComponent.color = Color.black;
        }
        // Save is re-enabled only here, after every range check and the perigee check pass.
        if (CheckEccentricityAndSMA()) {
            ErrorText.enabled = false;
            saveButton.interactable = true;
            return false;
        }
        return true;
    }

    private bool DisplayError(string msg, object theControl) {
        // Only an InputField is colored red; any other control gets just the message.
        var theType = theControl.GetType();

        if (theType == typeof(InputField)) {
            ((InputField)theControl).textComponent.color = Color.red;
        }

        ErrorText.text = msg;
        ErrorText.enabled = true;
        saveButton.interactable = false;
        return true;
    }

    private bool CheckEccentricityAndSMA() {
        Planet planet = satellite.Planet;
        // a(1−e) is the perigee radius. For example, a = 7000 km and e = 0.1 give 6300 km, below
        // 6571 km for a 6371 km planet, so the pair is rejected.
        if (semiMajorAxis * (1 - eccentricity) < planet.Radius_Km + 200) {
            SemiMajor.textComponent.color = orange;
            Ecc.textComponent.color = orange;
            ErrorText.text = "This combination of semi-major axis and eccentricity would cause the satellite to re-enter {{planet}}'s atmosphere."
                .Replace("{{planet}}", planet.name);
            ErrorText.enabled = true;
            saveButton.interactable = false;
            return false;
        } else {
            SemiMajor.textComponent.color = Color.black;
            Ecc.textComponent.color = Color.black;
            ErrorText.enabled = false;
            return true;
        }
    }
}
