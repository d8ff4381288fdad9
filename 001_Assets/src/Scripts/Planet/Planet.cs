using System;
using Astro;
using EVRAFEN;
using UnityEngine;
using Zeptomoby.OrbitTools;

/// <summary>
/// Propagates a planet's heliocentric orbit from element values and their per-century rates, places
/// it in the scene and draws its orbit line.
/// </summary>
public class Planet : MonoBehaviour
{
    #region Class Properties

    public String Name;
    public float Radius;

    public double g_acceleration;

    // Physical Characteristics
    public decimal GM;      // m^3 * s^-2
    public double GM_Km;
    public decimal Mass_Kg;
    public double EquatorialRadius_Km;

    public double Radius_Km;

    public double Diameter_Km;

    public double HoursPerDay;

    public double MinPerDay;
    public double SecPerDay;

    public double J2;             // Oblateness coefficient
    public double J3;             // J3 polynomial coefficient
    public double J4;             // J4 polynomial coefficient
    public double Ck2;            // ck2
    public double Ck4;            // ck4
    public double Xj3;            // like J3 author uses
    public double Qo;             // Atmosheric contact coef
    public double S;
    public double OmegaE;         // Angular Velocity
    public double Qoms2t;

    public Texture Tex;

    // Orbital characteriscis of Planet
    // Orbital Elements
    public double a; // Semi-major axis (AU)
    public double e; // Eccentricity (--)
    public double I; // Inclination (deg)
    public double L; // Mean Longitude (deg)

    public double long_peri; // Longitude of periapsis (deg)
    public double long_node; // Longitude of ascending node (deg)

    public double a_dot; // rate of change of a (AU/cy)
    public double e_dot; // rate of change of e (--/cy)
    public double I_dot; // rate of change of I (deg/cy)
    public double L_dot; // rate of change of L (deg/cy)
    public double long_peri_dot; // rate of change of long_peri (deg/cy)
    public double long_node_dot; // rate of change of long_node (deg/cy)

    /// Ford planets four additional terms used (su ch pluto)

    public double b; // (deg/cy^2)
    public double c; // (deg)
    public double s; // (deg)
    public double f; // (deg/cy)
    public int PlanetNumber; // index in planets array
    private double a_now; // semi
    private double e_now; // eccentricity
    private double I_now; // inclination
    private double L_now; // Mean Longitude
    private double long_peri_now; // True Longitude ( use (p-n, angle from node to periapsis.  convert to wye when needed)
    private double long_node_now; // Longitude of Ascending node (big omega)
    private double omega; // argument of (above) minus lomg_node
    private double M; // mean anomaly
    private const double epsilon = 23.43928; // Earth tilt.

    // Position and velocity
    private double p; // semi-latus rectum
    private double r; // distance from focus
    private double he_on_rp;
    private double h_on_r;

    private double nu; // true anomaly  nu
    private double x; // focus position x
    private double y; // focus position y
    private double z; // focus position z
    private double x_prime; // perifocal position x
    private double y_prime; // perifocal position y
    private double x_ecl; // Ecliptic positions (icrf)
    private double y_ecl;
    private double z_ecl;

    // Propagation and Display constants, universal

    public float Tilt; // degrees
    public Vector3 Position;

    private Vector3 PlanetPosition;
    private Vector3 Velocity;
    private Vector3 Offset;

    public Vector TempPosition;
    public Vector TempVelocity;

    public Quaternion Obl;
    public float OrbitSteps; // multiplier for orbit period sampling rate

    private bool useIcrf = false; // False for Planets.  Whether to use eci and true icrf conversion.

    private JulianDate _JD;
    private Transform Model; // planet model make invisible when showing orbits.
    private GameObject OrbitLine;
    private SceneObjectMarker Marker;

    public double Xke; // rotations (in revolutions)  / solar day
    public double Flatness;
    private double MinTime; // range of previously calculated, cashed orbit points
    private double MaxTime;
    private Vector3[] OrbitPoints;
    private int[] indicies;
    private Color[] col;

    #endregion Class Properties

    public void Initialize(decimal mass_Kg, double equatorialRadius_Km, double polarRadius_Km, double siderialDayLength_Hours)
    {
        // Input
        Mass_Kg = mass_Kg;
        EquatorialRadius_Km = equatorialRadius_Km;

        // Derived Dimensions  (Assume sphere)
        Diameter_Km = (((2 * EquatorialRadius_Km) + polarRadius_Km) / 3) * 2;
        // Diameter weights the equatorial radius twice and the polar once. For example, 6378.137
        // and 6356.752 give a mean radius of about 6371.0 km.
        Radius_Km = Diameter_Km / 2;

        // Derived Period
        HoursPerDay = siderialDayLength_Hours;
        MinPerDay = HoursPerDay * 60;
        SecPerDay = MinPerDay * 60;

        // Derived Cosntants due to mostly Planetary forces.
        GM = 6.67408e-11m * mass_Kg;
        // GM is G times the mass, kept in decimal. 5.972e24 kg gives about 3.986e14 m³/s², and
        // dividing by 1e9 turns that into km³/s², about 398600.
        GM_Km = Convert.ToDouble(GM / 1000000000);
        // The radius is converted to meters, so this is in m/s². Earth-like inputs give about
        // 9.82.
        g_acceleration = Convert.ToDouble(GM) / Math.Pow(Radius_Km * 1000, 2);

        // Oblateness Coef = -J2    (denote J2 as Xj2)

        Flatness = (EquatorialRadius_Km - polarRadius_Km) / EquatorialRadius_Km;
        // Must come after Flatness and SecPerDay, which it reads.
        J2 = CalculateJ2(EquatorialRadius_Km, polarRadius_Km, Mass_Kg, SecPerDay, Flatness);
        // J3 and J4 are fixed values, the same whatever body is initialized.
        J3 = -2.53215306e-6;
        J4 = -1.61098761e-6;
        Ck2 = J2 / 2.0;
        Ck4 = -3.0 * (J4) / 8.0;
        Xj3 = J3; // Third Coef

        // Drag derived:  Q0 = Atmosphere contact altitude (km) S = drag parameter (--). used in SGP4
        Qo = 1.0 + (120.0 / Radius_Km);
        // Further down, OmegaE is a plain ratio of hours to 24, about 0.9973 for a 23.934 hour
        // day. In Xke, the 3600 inside the root multiplies the per-second rate by 60, giving about
        // 0.0744 for Earth-like inputs.
        S = 1.0 + (78.0 / Radius_Km);

        // Angular speed of planet rotation  rotaitions per solar day
        OmegaE = siderialDayLength_Hours / 24.0;

        // 0-modified mean motion in (radians/SEC)
        Xke = Math.Sqrt(3600.0 * GM_Km / Math.Pow(EquatorialRadius_Km, 3.0));

        // drag coef 3is the drag at apogee^2 / radper Xke * ER   // drag at perigee?
        Qoms2t = (Qo - S) * (Qo - S) * (Qo - S) * (Qo - S);
    }

    public static double CalculateJ2(double equatorialRadius_Km, double polarRadius_Km, decimal Mass_Kg, double SecPerDay, double Flatness)
    {
        // - j2 is same as Xj2  - j2 textbook
        double TermOneNumerator = Math.Pow(2.0 * Math.PI / SecPerDay, 2) * Math.Pow(equatorialRadius_Km * 1000, 3) * (1 - Flatness);
        // Uses the same G as GM in Initialize. A zero mass divides by zero.
        double TermOneDenomenator = Convert.ToDouble(6.67408e-11m * Mass_Kg);

        double TermOneHalf = TermOneNumerator / TermOneDenomenator;

        // Some version for calcularing J2 in is Oblateness ^^

        return (2.0 / 3.0) * (Flatness * (1.0 - Flatness / 2.0) - (TermOneHalf / 2.0) * (1.0 - (2.0 / 7.0) * Flatness + (11.0 / 49.0) * Flatness * Flatness));
    }

    /// <summary>
    /// Divides by the eccentricity squared, so a zero eccentricity gives no finite result.
    /// </summary>
    public static double CalculateJn(double eccentricity, double n, double J2)
    {

        return (3.0 * Math.Pow(eccentricity, 2 * n)) / ((2 * n + 1) * (2 * n + 3)) * (1 - n + 5 * n * (J2 / Math.Pow(eccentricity, 2)));
    }

    // Plug in mean Anomaly, you get Eccentric Anomaly.
    private double KeplerEqnSolver(double MeanAnamoly, double ecc)
    {
        double ConversionNum = 180.0 / Math.PI; // convert later
        // Eccentricity is converted to degrees so the whole Newton iteration runs in degrees,
        // matching Sin_Deg and Cos_Deg.
        double E = ConversionNum * ecc;
        double Ecc = MeanAnamoly + E * Sin_Deg(MeanAnamoly);

        // Stops after 1000 steps even without converging, and returns the last estimate without
        // signalling this.
        for (int i = 0; i < 1000; i = i + 1)
        {
            // In these degree units, the derivative of the sine term is ecc·cos(E), so the
            // denominator uses the unconverted ecc.
            double Ratio = (MeanAnamoly - (Ecc - E * Sin_Deg(Ecc))) / (1 - ecc * Cos_Deg(Ecc));  // Best practice for finding Un = xn - f(xn) / f'(xn)
            Ecc = Ecc + Ratio;

            // The tolerance is in degrees.
            if (Math.Abs(Ratio) < 0.00001)
            {
                break;
            }
        }
        return Ecc; // Eccentric anomaly
    }

    // Sine of an angle given in degrees
    private double Sin_Deg(double degrees)
    {
        return Math.Sin((Math.PI / 180) * degrees);
    }

    // Cosine of an angle given in degrees
    private double Cos_Deg(double degrees)
    {
        return Math.Cos((Math.PI / 180) * degrees);
    }

    private double Tan_Deg(double degrees)
    {
        return Math.Tan((Math.PI / 180) * degrees);
    }

    private double Atan_Deg(double ratio)
    {
        return Math.Atan(ratio) / (Math.PI / 180);
    }

    public Vector3 Propagate(double t)
    {
        // Equation to find current positions based on current -- using source book from NASA.

        double T = JulianDate.J2000Century(t);

        // Elements and rates along with corrections ((note this method).
        a_now = (a + a_dot * T); // AU * 149598073
        e_now = (e + e_dot * T);
        I_now = (I + I_dot * T); // inclination
        L_now = (L + L_dot * T); // mean longitue
        long_peri_now = (long_peri + long_peri_dot * T); // longitude something
        long_node_now = (long_node + long_node_dot * T); // Node (refernce Direction)

        // Unique to many planets, not all, as well as temporary (read above)

        omega = long_peri_now - long_node_now; // Argument of perigee
        M = (L_now - long_peri_now + (b * T * T)) + (c * Cos_Deg(f * T)) + (s * Sin_Deg(f * T));
        // Brings any M above -180 into [-180, 180); for example, 370 becomes 10. C# % keeps the
        // sign of the dividend.
        M = ((M + 180) % 360) - 180;

        // (duraition two) Motion:  Angular motion of satellite taken by mean-anomaly consideration
        // and is linerly proportional to time after the periapsis pass.

        M = KeplerEqnSolver(M, e_now);

        // Coordinate get x and y prime (perifocal), near final step.  These are normlize position vectors.

        x_prime = (a_now * (Cos_Deg(M) - e_now));
        // After the solver, M holds the eccentric anomaly rather than the mean anomaly. x_prime
        // and y_prime are perifocal coordinates in AU with x toward periapsis, and the later uses
        // of M for r and nu rely on this.
        y_prime = (a_now * Math.Sqrt(1 - e_now * e_now) * Sin_Deg(M));

        double sinArg = Sin_Deg(omega);
        double cosArg = Cos_Deg(omega); // parameter archived from the vectors from focus to satellite

        // These sines and cosines build the rotation from perifocal to ecliptic coordinates by
        // argument of periapsis, inclination and node.
        double cosNode = Cos_Deg(long_node_now);
        double sinNode = Sin_Deg(long_node_now);   // Long node is the Longitude of the ascending node: Longitude of the point when the satellite.

        // tilts relative to the Earth's annual rotation...  (inclination.
        double cosInc = Cos_Deg(I_now);
        double sinInc = Sin_Deg(I_now);

        // Apply Rotations Visual Representation

        x_ecl = (cosArg * cosNode - sinArg * sinNode * cosInc) * x_prime + (-sinArg * cosNode - cosArg * sinNode * cosInc) * y_prime;  // Treat x-prime and y-prime as the vectors to rotate,
        // and h is the column of the matrix to be multlied

        y_ecl = (cosArg * sinNode + sinArg * cosNode * cosInc) * x_prime + (-sinArg * sinNode + cosArg * cosNode * cosInc) * y_prime;
        z_ecl = (sinArg * sinInc) * x_prime + (cosArg * sinInc) * y_prime;

        if (useIcrf)
        {
            // Rotates ecliptic coordinates into equatorial ones about x by the fixed tilt epsilon.
            TempPosition.x = (x_ecl);
            TempPosition.y = (Cos_Deg(epsilon) * y_ecl - Sin_Deg(epsilon) * z_ecl);
            TempPosition.z = (Sin_Deg(epsilon) * y_ecl + Cos_Deg(epsilon) * z_ecl);

            PlanetPosition.x = (float)x_ecl;
            PlanetPosition.y = (float)TempPosition.y;
            PlanetPosition.z = (float)TempPosition.z;
        }
        else
        {
            // 149597870 km per AU, so p and r are in kilometers.
            p = a_now * 149597870 * (1 - e_now * e_now); // kilometers
            r = a_now * 149597870 * (1 - e_now * Cos_Deg(M));

            // Atan returns (-90, 90) degrees, so nu lands in (-180, 180) when M is in that range.
            nu = 2 * Atan_Deg(Math.Sqrt((1 + e_now) / (1 - e_now)) * Tan_Deg(M / 2));

            // 1.32712440018E+11 is the Sun's GM in km³/s², so the velocity terms come out in km/s.
            he_on_rp = (Math.Sqrt(1.32712440018E+11 * p) * e_now) / (r * p) * Sin_Deg(nu);
            h_on_r = Math.Sqrt(1.32712440018E+11 * p) / r;
            double nu_prime = Cos_Deg(omega + nu);
            double mu_prime = Sin_Deg(omega + nu);

            // some smarter combined trig of orbits in relation to body frame.
            x = r * (cosNode * nu_prime - sinNode * mu_prime * cosInc);
            y = r * (sinNode * nu_prime + cosNode * mu_prime * cosInc);
            z = r * (mu_prime * sinInc);

            TempVelocity.x = (x * he_on_rp) - h_on_r * (cosNode * mu_prime + sinNode * nu_prime * cosInc);
            TempVelocity.y = (y * he_on_rp) - h_on_r * (sinNode * mu_prime - cosNode * nu_prime * cosInc);
            TempVelocity.z = (z * he_on_rp) + h_on_r * (sinInc * nu_prime);

            // y and z are swapped for Unity's y-up axes. TempVelocity keeps ecliptic x, y, z
            // order.
            TempPosition.x = x_ecl;
            TempPosition.y = (z_ecl);
            TempPosition.z = (y_ecl);

            PlanetPosition.x = (float)x_ecl;
            PlanetPosition.y = (float)z_ecl;
            PlanetPosition.z = (float)y_ecl;

            // Positions are in AU up to here; this factor sets scene units per AU.
            PlanetPosition *= 7479.8936f;
        }

        return PlanetPosition;
    }

    public double OrbitalPeriod()
    {
        // A semi-major axis in km with the Sun's GM in km³/s² gives seconds; 1 AU gives about
        // 3.156e7 s, roughly 365.25 days. Needs _JD, which Start sets before the first call.
        double SemiMajor = (a + a_dot * JulianDate.J2000Century(_JD.JulianNumber())) * 149597871;
        double Tpow = SemiMajor * SemiMajor * SemiMajor;
        return 2.0 * Math.PI * Math.Sqrt(Tpow / 1.32712440018E+11);
    }

    // Reference Frame table fore Plabet orientation

    public Quaternion CalculateRefFrame(DateTime time)
    {
        return CalculateRefFrame(JulianDate.ToJulianDate(time));
    }

    /// <summary>
    /// Calculates the planet's local reference frame based on the planet's obliquity and the current time.
    /// </summary>
    /// Taking the obliquity as the representation of the planet's pitch states that the planet's reference frame is relative
    /// to the J2000 epoch.  Taking the current time as a representation of the planet's yaw, this is equivalent to finding the
    /// angle between future and past rotations, as well as keeping them constant when the timeline is stopped.
    public Quaternion CalculateRefFrame(double julianDate)
    {
        // The input is treated as radians and turned into negated degrees of yaw. Update passes
        // LiveGmst. Obl must already be set.
        return Obl * Quaternion.Euler(0, (float)(-(180 / Math.PI) * julianDate), 0);
    }

    private void Start()
    {
        Model = transform.GetChild(0);
        TempPosition = Vector.zero;
        TempVelocity = Vector.zero;

        _JD = JulianDate.Instance;
        double localJulianDate = _JD.JulianNumber();

        //Set the position  based on oblate sphere math.
        transform.position = Propagate(localJulianDate);
        // Propagate above does not read Obl, so it can run first. Obl must be set before Update,
        // because CalculateRefFrame reads it and engines use it to aim their exhaust.
        Obl.eulerAngles = Vector3.right * Tilt;
        // Overwrites any Radius value set in the Inspector with the model's x scale times 10000.
        Radius = transform.GetChild(0).localScale.x * 10000;

        // Orbit Fade
        int stepsPerDay = (int)(OrbitalPeriod() * (1.15741e-05 / OrbitSteps));

        // 1.15741e-05 is 1/86400, which turns the period in seconds into days; dividing by
        // OrbitSteps, the days per sample, gives the step count. For example, 365 days with
        // OrbitSteps 1 gives 365 steps. The arrays are sized once here, with one extra slot to
        // close the loop.
        OrbitPoints = new Vector3[stepsPerDay + 1];
        indicies = new int[stepsPerDay + 1];
        col = new Color[stepsPerDay + 1];

        DrawOrbit();

        OrbitLine = LineManager.Instance.CreatePoints(OrbitPoints, indicies,col);
        Marker = SceneObjectManager.Instance.CreateMarker(transform, SceneObjectManager.MarkerGroup.Planet)
            .GetComponent<SceneObjectMarker>();

        Marker.SetText(transform.name);
        Marker.SetTextColor(Color.green);
        Vector3 offset = new Vector3(0, (transform.GetChild(0).lossyScale.y / 1.7f),0);
        Marker.SetOffset(offset);
        Marker.SetBackgroundOpacity(.6f);
        Marker.SetTextScale(2.0f);
        Marker.ToggleIcon(false);

        Marker.LeftClickAction = () =>
        {
            MainCanvas.Instance.CameraControl.SetTarget(transform);
        };
    }

    public void SolarSystemPosition(Vector3 offset)
    {
        Offset = offset;
    }

    private void Update()
    {
        double localJulianDate = _JD.JulianNumber();
        Model.rotation = CalculateRefFrame(_JD.LiveGmst());

        // Redraws only when the clock leaves the window of half a period either side of the last
        // draw.
        if (localJulianDate > MaxTime || localJulianDate < MinTime)
        {
            DrawOrbit();
            // Only the vertices are replaced. Indices and colors from creation are reused, so the
            // point count must not change.
            OrbitLine.GetComponent<MeshFilter>().mesh.vertices = OrbitPoints;
        }

        Position = Propagate(localJulianDate);
    }

    private void LateUpdate()
    {
        // The planet and its orbit line are shifted by the same offset so the planet stays on its
        // drawn orbit.
        transform.localPosition = Position - Offset;
        OrbitLine.transform.localPosition = -Offset;
    }

    public Quaternion GetPlanetRotation()
    {
        return Model.rotation;
    }

    private void DrawOrbit()
    {
        //calculation and storage of Orbit Lines

        double time = _JD.JulianNumber();

        // Day is time lap.  one day per second.
        int stepsPerDay = Math.Min((int)(OrbitalPeriod() * (1.15741e-05 / OrbitSteps)), OrbitPoints.Length - 1);
        // stepsPerDay is clamped to the arrays sized in Start, so a longer period later never
        // overflows them. "seconds" holds days: half the period, which centers the sampled orbit
        // on now.
        double seconds = (OrbitalPeriod() * 1.15741e-05) / 2;

        // This is the max min range where orbit points are pre-correct

        MinTime = time - seconds;
        MaxTime = time + seconds;

        // Where the points are all stored with color and indicies
        for (int i = 0; i < stepsPerDay; i = i + 1)
        {
            indicies[i] = i;
            col[i] = Color.red;
            // Samples are OrbitSteps days apart, starting half a period back, so stepsPerDay
            // samples span about one period.
            OrbitPoints[i] = Propagate(time - seconds + i * OrbitSteps);
        }

        // Repeats the first point to close the loop.
        OrbitPoints[stepsPerDay] = OrbitPoints[0];
    }

    public void ToggleVisibility(bool isVisible)
    {
        gameObject.SetActive(isVisible);

        // Level of Detail fade out
        ToggleOrbitLine(isVisible);

        ToggleMarkerVisibility(isVisible);
    }

    public void ToggleOrbitLine(bool isEnabled)
    {
        OrbitLine.SetActive(isEnabled);
    }

    public void ToggleMarkerVisibility(bool isVisible)
    {
        Marker.gameObject.SetActive(isVisible);
    }
}
