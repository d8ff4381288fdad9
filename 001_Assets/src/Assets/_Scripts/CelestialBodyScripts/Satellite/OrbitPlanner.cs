/*
 * Lets the player plan one impulsive burn for the Satellite on the same GameObject, preview the
 * resulting path and commit it as a maneuver. Start caches the planner window's widgets and wires
 * them up; each slider handler stores its value in a field and calls DrawOrbit. DrawOrbit
 * propagates the orbit to the departure time, rotates the velocity direction by theta and phi to
 * build the burn vector, stores it in selectedBurnVel, rebuilds the line mesh and refreshes the
 * info text. The Planning coroutine keeps the preview current while planning is true. Execute
 * commits the burn vector from the last DrawOrbit call rather than re-reading the sliders.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;
using Zeptomoby.OrbitTools.Pro;
using Newtonsoft.Json;

/// <summary>
/// Start fetches the Satellite with GetComponent, so this component must share a GameObject with
/// one.
/// </summary>
public class OrbitPlanner : MonoBehaviour
{
    /// <summary>
    /// Public so it can be assigned from outside; Start adds the listener that opens the planner.
    /// </summary>
    public Button OrbitPlannerButton;

    //Windows-------------
    OrbitPlannerWindow orbitPlannerWindow;

    //Inside Windows-------------
    Satellite Sat;
    Slider DVSlider;
    Slider thetaSlider;
    Slider phiSlider;
    Slider timeSlider;
    Slider graphicsSlider;

    Button closeWindowButton;
    Button resetButton;
    Button executeButton;

    Text infoLabel;



    /// <summary>
    /// Runs once to cache the window's widgets and register every listener. All handlers are gated
    /// on Sat.Selected(); the close button goes through Stop, which does its own check.
    /// </summary>
    private void Start()
    {

        //Windows-------------
        orbitPlannerWindow = MainCanvas.Instance.OrbitPlannerWindow;

        //Inside Windows-------------
        DVSlider = orbitPlannerWindow.DVSlider;
        thetaSlider = orbitPlannerWindow.ThetaSlider;
        phiSlider = orbitPlannerWindow.PhiSlider;
        timeSlider = orbitPlannerWindow.TimeSlider;
        graphicsSlider = orbitPlannerWindow.GraphicsSlider;

        closeWindowButton = orbitPlannerWindow.CloseWindowButton;
        resetButton = orbitPlannerWindow.ResetButton;
        executeButton = orbitPlannerWindow.ExecuteButton;

        infoLabel = orbitPlannerWindow.InfoLabel;

        m_JulianDate = JulianDate.Instance;
        Sat = gameObject.GetComponent<Satellite>();

        closeWindowButton.onClick.AddListener(delegate ()
        {
            Stop();
        });

        resetButton.onClick.AddListener(delegate ()
        {
            if (Sat.Selected()) {
                ResetValues();
            }
        });

        // The planning flag stops a second click from starting another coroutine. StartCoroutine
        // runs Planning up to its first yield at once, and lastDrawn starts far in the past, so
        // that first pass draws and creates OrbitLine before SetActive is called on it here.
        OrbitPlannerButton.onClick.AddListener(delegate ()
        {
            if (Sat.Selected() && !planning) {
                planning = true;
                StartCoroutine(Planning());

                orbitPlannerWindow.gameObject.SetActive(true);

                // Remaining delta-v is capped at 5 km/s and floored at 0.00001 so the divisions
                // never hit zero. With 2 km/s left and burnDV 1, the slider becomes 0.5; with 8
                // km/s left, maxDV is 5 and the slider becomes 0.2.
                maxDV = Math.Max(Math.Min(Sat.engines[0].GetRemainingDeltaV(), 5), 0.00001);
                DVSlider.value = (float)(burnDV / maxDV);

                OrbitLine.SetActive(true);
            }
        });

        AddListener(DVSlider, UpdateDVSlider);
        AddListener(phiSlider, UpdatePhiSlider);
        AddListener(thetaSlider, UpdateThetaSlider);
        AddListener(timeSlider, UpdateTimeSlider);
        // Moving lastDrawn to now makes the coroutine wait another 5 simulated seconds before its
        // next redraw.
        AddListener(graphicsSlider, delegate ()
        {
            graphicsSize = graphicsSlider.value;
            lastDrawn = m_JulianDate.TimeNow();
            lastDrawnRT = DateTime.Now;
            DrawOrbit();
        });

        AddListener(executeButton, Execute);
    }
    /// <summary>
    /// The float argument is discarded; each handler reads its slider directly.
    /// </summary>
    private void AddListener(Slider slider, Action listener)
    {
        slider.onValueChanged.AddListener(delegate (float f) {
            if (Sat.Selected()) {
                listener();
            }
        });
    }
    private void AddListener(Button button, Action listener)
    {
        button.onClick.AddListener(delegate () {
            if (Sat.Selected()) {
                listener();
            }
        });
    }

    /// <summary>
    /// burnDV is the slider fraction times the current cap. The label truncates to two decimals, so
    /// 1.237 km/s shows as 1.23.
    /// </summary>
    private void UpdateDVSlider()
    {
        maxDV = Math.Max(Math.Min(Sat.engines[0].GetRemainingDeltaV(), 5), 0.00001);
        burnDV = DVSlider.value * maxDV;
        // Relies on the slider's fourth child holding a Text component; the other slider handlers
        // use the same layout.
        DVSlider.transform.GetChild(3).GetComponent<Text>().text = "Burn dV: " + ((int)(burnDV * 100)) / 100.0 + " km/s";

        lastDrawn = m_JulianDate.TimeNow();
        lastDrawnRT = DateTime.Now;
        DrawOrbit();
    }
    private void UpdateThetaSlider()
    {
        theta = thetaSlider.value;

        thetaSlider.transform.GetChild(3).GetComponent<Text>().text = "Horizontal Burn Angle: " + (int)thetaSlider.value + "°";

        lastDrawn = m_JulianDate.TimeNow();
        lastDrawnRT = DateTime.Now;
        DrawOrbit();
    }
    private void UpdatePhiSlider()
    {
        phi = phiSlider.value;

        phiSlider.transform.GetChild(3).GetComponent<Text>().text = "Vertical Burn Angle: " + (int)phiSlider.value + "°";

        lastDrawn = m_JulianDate.TimeNow();
        lastDrawnRT = DateTime.Now;
        DrawOrbit();
    }
    private void UpdateTimeSlider()
    {
        // Scales the slider value by the current orbit period, so 0.5 on a 5400 s orbit gives a
        // departure 2700 s ahead.
        departureSeconds = timeSlider.value * Sat.Orbit.Period.TotalSeconds;
        
        timeSlider.transform.GetChild(3).GetComponent<Text>().text = "Departure: T + " + FormatSeconds( departureSeconds );

        lastDrawn = m_JulianDate.TimeNow();
        lastDrawnRT = DateTime.Now;
        DrawOrbit();


        // Re-derives maxDV and burnDV and draws again with the new departure.
        UpdateDVSlider();
    }

    /// <summary>
    /// Truncates to whole minutes and omits zero parts. For 93784 s there are 1563 minutes, 26
    /// hours and 1 day; after the modulo steps this gives "1d 2h 3m". Anything under 60 s gives
    /// "0m".
    /// </summary>
    private string FormatSeconds(double sec)
    {
        string final = "";
        int minutes = (int)sec / 60;
        int hours = minutes / 60;
        int days = hours / 24;


        if (days > 0)
        {
            final += days + "d ";
        }
        hours %= 24;
        if (hours > 0)
        {
            final += hours + "h ";
        }
        minutes %= 60;
        if (minutes > 0)
        {
            final += minutes + "m";
        }
        if (final.Length == 0)
        {
            return "0m";
        }

        return final;
    }

    /// <summary>
    /// force lets the coroutine close the window after deselection, when Selected() is already
    /// false.
    /// </summary>
    public void Stop(bool force = false)
    {
        if (Sat.Selected() || force)
        {
            planning = false;
            orbitPlannerWindow.gameObject.SetActive(false);
            ClearOrbitLine();
            ResetValues();
        }
    }

    /// <summary>
    /// Setting slider values fires their onValueChanged listeners when the value actually changes,
    /// so a selected satellite is redrawn through the normal handlers. departureSeconds and the
    /// time slider are left as they are.
    /// </summary>
    public void ResetValues()
    {
        burnDV = 1;
        theta = 0;
        phi = 0;

        DVSlider.value = (float)(burnDV / maxDV);
        thetaSlider.value = (float)theta;
        phiSlider.value = (float)phi;
    }

    /// <summary>
    /// Destroys the preview line outright, unlike ClearOrbitLine, which only hides it.
    /// </summary>
    public void Cleanup()
    {
        if (OrbitLine != null) {
            Destroy(OrbitLine);
        }
        planning = false;
        if (orbitPlannerWindow != null) {
            orbitPlannerWindow.gameObject.SetActive(false);
        }
        Destroy(positionMarker);
    }

    /// <summary>
    /// The line is hidden rather than destroyed so DrawOrbit can reuse its mesh, while the marker
    /// is recreated on the next draw.
    /// </summary>
    public void ClearOrbitLine()
    {
        OrbitLine.SetActive(false);
        Destroy(positionMarker);
    }

    /// <summary>
    /// Redraws when simulated time has moved at least 5 s in either direction and at least 0.01
    /// real seconds have passed since the last draw.
    /// </summary>
    IEnumerator Planning()
    {
        while (planning)
        {
            if (Math.Abs((m_JulianDate.TimeNow() - lastDrawn).TotalSeconds) >= 5) {
                if ((DateTime.Now - lastDrawnRT).TotalSeconds >= 0.01) {
                    lastDrawn = m_JulianDate.TimeNow();
                    lastDrawnRT = DateTime.Now;
                    DrawOrbit();
                }
            }

            bool isSelected = Sat.Selected();
            // WasSelected holds the previous frame's state, so Stop runs only on the transition
            // from selected to not selected.
            if (WasSelected && !isSelected) {
                Stop(true);
            }
            WasSelected = isSelected;

            // Line points are relative to the planet, so both objects are moved to the planet each
            // frame to follow it.
            if (OrbitLine != null) {
                OrbitLine.transform.position = Sat.PlanetTransform.position;
            }
            if (positionMarker != null) {
                positionMarker.transform.position = Sat.PlanetTransform.position;
            }

            yield return null;
        }
    }


    /// <summary>
    /// Recomputed from the engine before each use; the initial 10 only matters if ResetValues runs
    /// before any recompute.
    /// </summary>
    private double maxDV = 10;
    private double burnDV = 1;

    private double theta;
    private double phi;
    private double departureSeconds;

    private bool planning = false;
    private bool WasSelected = false;
    private GameObject OrbitLine = null;
    private GameObject positionMarker = null;

    private DateTime lastDrawn = DateTime.MinValue;
    private DateTime lastDrawnRT = DateTime.MinValue;

    private double graphicsSize = 500;

    /// <summary>
    /// Shared scratch state written by Propagate in both DrawOrbit and Execute; each overwrites
    /// what the other left.
    /// </summary>
    private EciTime tempCoords = new EciTime();

    /// <summary>
    /// Written by DrawOrbit and consumed by Execute, so Execute applies whatever was last
    /// previewed.
    /// </summary>
    private Vector selectedBurnVel;


    protected void DrawOrbit()
    {

        DateTime departure = m_JulianDate.TimeNow().AddSeconds(departureSeconds);

        Orbit orbitAtDeparture = GetOrbitAtDeparture();

        orbitAtDeparture.Propagate(departure, tempCoords);
        //Propagates to the point in time when we turn on our thrusters

        Vector unit1 = tempCoords.Position.Cross(tempCoords.Position, tempCoords.Velocity);
        //The cross product of the position and velocity vectors will return a unit vector normal to the orbit
        Vector unit2 = tempCoords.Velocity.Cross(tempCoords.Velocity, unit1);
        //The cross product of the velocity and this returned vector will give us one tangent to the orbit

        Quaternion q1 = Quaternion.AngleAxis((float)-theta, V(unit1));
        //A quaternion to yaw the burn angle by the amount specified by the side-to-side angle
        Quaternion q2 = Quaternion.AngleAxis((float)phi, V(unit2));
        //A quaternion to yaw the burn angle by the amount specified by the up-and-down angle
        Vector thrust = new Vector(q1 * q2 * V(tempCoords.Velocity.normalized)) * burnDV;
        //This applies those two quaternions onto the velocity vector, making the burn vector a deviation from the normal tangent unit vector

        selectedBurnVel = thrust;

        // Passes the pre-burn state and the thrust separately; the overload adds them itself.
        DrawOrbit(tempCoords.Position, tempCoords.Velocity, thrust, departure);

        // An existing marker is moved instead of rebuilt.
        if (positionMarker != null)
        {
            positionMarker = Hohmann.UpdatePositionMarker(positionMarker, tempCoords.Position, Color.yellow, 100, Sat.Planet);
        }
        else
        {
            positionMarker = Hohmann.DrawPositionMarker(tempCoords.Position, Color.yellow, 100, Sat.Planet);
        }
        positionMarker.transform.localScale = Vector3.one;

        double sma, ecc, incr, tempdouble;
        // Uses the post-burn velocity; all unwanted outputs go into tempdouble.
        OrbitUpdate.rv2coe(tempCoords.Position, 
            tempCoords.Velocity + thrust, 
            Sat.Planet.GM_Km,
            out ecc, out tempdouble, out sma, out incr, out tempdouble, out tempdouble, out tempdouble, out tempdouble, out tempdouble, out tempdouble, out tempdouble);
        //Convert position and velocity vectors to semi-major axis, eccentricity, and inclination

        if (DateTime.Now > DontRefreshInfoTextTil) {
            // Skipped while an Execute error message is still within its 2-second display window.
            // Inclination comes back in radians and is shown as truncated degrees.
            infoLabel.text = "Fuel used: " + (int)(Sat.engines[0].GetFuelForDeltaV(burnDV) * 100) / 100.0 + " kg / " + (int)(Sat.engines[0].Propellant_Kg * 100) / 100.0 + " kg\n" +
                "Inclination: " + (int)(incr * (180.0 / Math.PI)) + "°\nSemi-Major Axis: " + string.Format("{0:n0}", sma) + " km\nEccentricity: " + string.Format("{0:0.00}", ecc);
        }
    }
    private DateTime DontRefreshInfoTextTil = DateTime.MinValue;


    /// <summary>
    /// Uses the transfer state the satellite's manager returns for the departure time; when there
    /// is none, the current orbit is used.
    /// </summary>
    private Orbit GetOrbitAtDeparture()
    {
        DateTime departure = m_JulianDate.TimeNow().AddSeconds(departureSeconds);
        TransferStateManager.TransferState state = Sat.TransferStateManager.GetState( departure );

        if (state == null) {
            return Sat.Orbit;
        }

        return new Orbit(new Tle(Sat.name, state.tle_line1, state.tle_line2), Sat.Orbit.WgsModel);
    }


    private void Execute()
    {
        DateTime departure = m_JulianDate.TimeNow().AddSeconds(departureSeconds);
        Orbit orbitAtDeparture = GetOrbitAtDeparture();

        double inc_lim = 0.0001;
        if (orbitAtDeparture.Inclination * (180.0 / Math.PI) < inc_lim) {
            string line = orbitAtDeparture.TleLine2;
            StringBuilder sb = new StringBuilder(line);
            sb.Remove(8, 8);
            line = sb.Insert(8, $"{inc_lim:000.0000}").ToString();

            orbitAtDeparture = new Orbit(new Tle(Sat.name, orbitAtDeparture.TleLine1, line), Sat.Orbit.WgsModel);
        }

        orbitAtDeparture.Propagate(departure, tempCoords);
        // Applies the burn vector from the last preview, not one rebuilt from the sliders.
        Vector finalVel = tempCoords.Velocity + selectedBurnVel;

        Tle initialTLE = Sat.CreateTLE(tempCoords.Position, finalVel, out double period, out double semiMajorAxis, departure.ToOADate());

        // CreateTLE reports an unbound trajectory as a NaN period. The message is held for 2
        // seconds by DontRefreshInfoTextTil so DrawOrbit does not overwrite it at once.
        if (double.IsNaN(period)) {
            infoLabel.text = "Hyperbolic trajectories are currently not supported.";
            DontRefreshInfoTextTil = DateTime.Now.AddSeconds(2);
            return;
        }
        if (semiMajorAxis >= 100_000) {
            infoLabel.text = "Final semi-major axis cannot be greater than 100,000 km.";
            DontRefreshInfoTextTil = DateTime.Now.AddSeconds(2);
            return;
        }

        // Arrival is set one post-burn period after departure, and the second-burn fields are all
        // zero.
        Hohmann.TransferData newManeuver = new Hohmann.TransferData(
            departure,
            departure.AddSeconds(period),
            selectedBurnVel, selectedBurnVel.magnitude, new Vector(0, 0, 0),
            0, tempCoords.Position, finalVel, 0);
        newManeuver.firstBurnPropellant = Sat.engines[Engine.DefaultEngines.MainPropulsion].GetFuelForDeltaV(selectedBurnVel.magnitude);

        // States after departure are pruned before the new maneuver is assigned.
        Sat.PruneTransferStatesAfter(departure);
        Sat.AssignManeuver(newManeuver, initialTLE, false, false);

        // Only when no transfer is running does this maneuver become the current one, waiting for
        // its departure.
        if (Sat.hohmannCalcs.currentTransfer == null) {
            Sat.hohmannCalcs.currentTransfer = newManeuver;

            Sat.hohmannCalcs.state = Hohmann.STATES.WAITING_FOR_DEPARTURE;
            Sat.hohmannCalcs.ResumeTransfer(true);
        }


        Stop();
    }


    /// <summary>
    /// Vis-viva solved for a: a = -mu r / (r v² - 2 mu). For r = 7000 km, v = 7.546 km/s and mu =
    /// 398600, a is about 7000 km and the period about 5829 s. A negative a marks a hyperbola, and
    /// its cube is made positive so the square root stays real.
    /// </summary>
    private double Period(Vector posI, Vector velI, out bool hyperbolic)
    {
        double rmag = posI.magnitude;
        double vmag = velI.magnitude;
        double mu = Sat.Planet.GM_Km;

        double semiMajorAxis = (-mu * rmag) / ((rmag * vmag * vmag) - 2 * mu);
        double semiMajorAxisCubed = semiMajorAxis*semiMajorAxis*semiMajorAxis;
        if (semiMajorAxisCubed < 0) {
            semiMajorAxisCubed *= -1;
        }

        double meanMotion = Math.Sqrt(mu / semiMajorAxisCubed);
        hyperbolic = semiMajorAxis < 0;
        return (2 * Math.PI) / meanMotion;
    }

    /// <summary>
    /// Adds two vertices with consecutive indices, which the Lines topology draws as one segment.
    /// </summary>
    private void AppendVector(List<Vector3> linePoints, List<int> indicies, List<Color> colors, ref int index, Color color, Vector StartPos, Vector Vector)
    {
        colors.Add(color);
        indicies.Add(index++);
        linePoints.Add(PlanetFrameToWorldFrameWRTPlanet(StartPos));

        colors.Add(color);
        indicies.Add(index++);
        linePoints.Add(PlanetFrameToWorldFrameWRTPlanet(StartPos + Vector));
    }

    /// <summary>
    /// Hyperbolic paths have no period, so they are drawn for a fixed 36000 s.
    /// </summary>
    public void DrawOrbit(Vector StartPos, Vector VelBeforeBurn, Vector Thrust, DateTime departure)
    {        
        Vector VelAfterBurn = VelBeforeBurn + Thrust;
        double seconds = Period(StartPos, VelAfterBurn, out bool hyperbolicTrajectory);
        double max_prediction_time = 36_000;
        if (hyperbolicTrajectory) {
            seconds = max_prediction_time;
        }

        List<Vector3> linePoints = new List<Vector3>();
        List<int> indicies = new List<int>();
        List<Color> colors = new List<Color>();

        int index = 0;

        //Draws a series of lines for our prospective position and velocities.
        //These need to be Lines, not rays, because the burn angle affects
        //the trajectory in a non-linear way.

        AppendVector(linePoints, indicies, colors, ref index, Color.red, StartPos, Thrust * graphicsSize);
        // Vectors are scaled by graphicsSize, so 1 km/s at the default 500 reaches 500 km, or
        // 0.025 world units after the 1/20000 scaling. Red is the thrust, yellow the pre-burn
        // velocity and orange the post-burn velocity.
        AppendVector(linePoints, indicies, colors, ref index, Color.yellow, StartPos, VelBeforeBurn * graphicsSize);
        
        AppendVector(linePoints, indicies, colors, ref index, new Color(1, 0.46f, 0.008f, 1), StartPos, VelAfterBurn * graphicsSize);

        //Draws the rest of the predicted orbit path after the burn

        double Visibility = seconds / 400;
        // The step starts at 30 s and grows by VisibilityPeriod until it passes Visibility. For a
        // 5829 s orbit Visibility is about 14.6, so the step stays 30 s. For a 36000 s path the
        // step goes 30, 52.5, 75, 97.5 and then stays.
        double VisibilityPeriod = Visibility / (seconds > max_prediction_time ? 100 : 4);

        double seconds_between_points = 30;
        Vector3 pr = Vector3.zero;

        // Each point is propagated fresh from the burn state, so errors do not build up from point
        // to point. Consecutive cyan points are paired into segments, which draws the path as
        // alternating dashes.
        for (double i = 0; i < seconds; i += seconds_between_points)
        {
            if (seconds_between_points < Visibility) {
                seconds_between_points += VisibilityPeriod;
            }

            DateTime dt = departure.AddSeconds(i);

            Vector pos = StartPos;
            Vector vel = VelAfterBurn;
            OrbitUpdate.UVPropagate(ref pos, ref vel, departure, dt, Sat.Planet.GM_Km);
            pr = PlanetFrameToWorldFrameWRTPlanet(pos);

            colors.Add(Color.cyan);
            indicies.Add(index++);
            linePoints.Add(pr);
        }
        // The Lines topology needs an even index count, so an odd count gets the last point
        // repeated as a zero-length segment.
        if (index % 2 == 1 && pr != Vector3.zero) {
            colors.Add(Color.cyan);
            indicies.Add(index++);
            linePoints.Add(pr);
        }

        // Created only on the first draw; later draws rewrite the same mesh in place.
        if (OrbitLine == null) {
            OrbitLine = LineManager.Instance.CreatePoints(linePoints.ToArray(), indicies.ToArray(), colors.ToArray());
            OrbitLine.name = Sat.name + " PROJECTED ORBIT";

            OrbitLine.SetActive(true);
        }

        Mesh mesh = OrbitLine.GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        mesh.vertices = linePoints.ToArray();
        mesh.SetIndices(indicies.ToArray(), MeshTopology.Lines, 0 ,false);
        mesh.colors = colors.ToArray();
        OrbitLine.transform.localScale = Vector3.one;
        OrbitLine.GetComponent<MeshFilter>().mesh = mesh;
    }
    /// <summary>
    /// Swaps y and z to go from the orbit frame to Unity's y-up frame, rotates by Sat.Planet.Obl
    /// and scales 1/20000, so 7000 km becomes 0.35 units.
    /// </summary>
    private Vector3 PlanetFrameToWorldFrameWRTPlanet(Vector pos)
    {
        return (Sat.Planet.Obl * new Vector3((float)pos.x, (float)pos.z, (float)pos.y)) / 20_000f;
    }

    /// <summary>
    /// Plain component copy with no axis swap, used for the quaternion math in the orbit frame.
    /// </summary>
    private Vector3 V(Vector v)
    {
        return new Vector3((float)v.x, (float)v.y, (float)v.z);
    }










    /// <summary>
    /// Set in Start, so it is null until Start has run.
    /// </summary>
    private JulianDate m_JulianDate;
    //If the JulianDate is in scope, always use this instance and not JulianDate.Instance to save a tiny amount of time on type lookups and checks
}
