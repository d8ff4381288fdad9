/*
 * Draws a satellite's range fan: two surface meshes showing where it could travel within a chosen
 * delta-V budget. A button starts the Planning coroutine, which redraws whenever the simulated
 * clock moves and shows or hides the window as the satellite's selection changes; Stop and Cleanup
 * end it. Sliders split the budget maxDV into an inclination share defInc and a semi-major-axis
 * share defSMA. The rest of the budget is applied in both signs along the velocity direction or
 * along the orbit normal. DrawRangeFan turns each boundary velocity into a position predictor over
 * true anomaly and passes the sampled points to DrawMesh, which builds a two-sided triangle strip.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;
using Object = UnityEngine.Object;

#endregion

public class OrbitalRangeFan : MonoBehaviour
{
    #region Unity Inspector Items
    
    private RangeFanWindow rangeFanWindow;
    private Slider DVSlider;
    private Slider incSlider;
    private Slider SMASlider;
    private Slider timeSlider;
    private Text fuelLabel;
    private Text incLabel;
    private Text SMALabel;
    [SerializeField] private Button rangeFanButton;
    private Button closeWindowButton;
    private Button resetButton;

    #endregion

    #region Time Information
    
    /// <summary>
    /// Index 0 holds the fan built from velocity-direction burns and index 1 the fan built from
    /// orbit-normal burns; DrawMesh creates each object the first time it is needed.
    /// </summary>
    private GameObject[] meshes = new GameObject[2];
    /// <summary>
    /// Simulated time of the last redraw. Planning compares the clock against it, and the slider
    /// updaters set it so the coroutine does not redraw again right after them.
    /// </summary>
    private DateTime LastDrawn = DateTime.MinValue;
    private JulianDate m_JulianDate;
    
    #endregion
    
    #region Delta-V Information

    /// <summary>
    /// maxDV is the chosen budget in km/s and literalMaxDV is the engine's remaining delta-V; the
    /// DV slider shows their ratio.
    /// </summary>
    private double maxDV = 1;
    private double literalMaxDV = 10;

    #endregion

    /// <summary>
    /// In radians, this is the span of true anomaly the fan covers, set by the time slider as a
    /// fraction of a full turn.
    /// </summary>
    private double selectedTrueAnomaly = 0.7853981633974485; // default: 45 degrees
    
    private Satellite Sat;

    public Material[] Mat = new Material[2];

    // MonoBehaviour Lifecycle Events

    private void Start()
    {
        SetupComponents();
    }

    // Component methods

    private void SetupComponents()
    {
        rangeFanWindow = MainCanvas.Instance.RangeFanWindow;

        DVSlider = rangeFanWindow.DVSlider;
        incSlider = rangeFanWindow.IncSlider;
        SMASlider = rangeFanWindow.SMASlider;
        timeSlider = rangeFanWindow.TimeSlider;

        fuelLabel = rangeFanWindow.FuelLabel;
        incLabel = rangeFanWindow.IncLabel;
        SMALabel = rangeFanWindow.SMALabel;

        closeWindowButton = rangeFanWindow.CloseWindowButton;
        resetButton = rangeFanWindow.ResetButton;

        Sat = gameObject.GetComponent<Satellite>();
        m_JulianDate = JulianDate.Instance;

        closeWindowButton.onClick.AddListener(() => Stop());
        resetButton.gameObject.GetComponent<Button>().onClick.AddListener(()=> {   
            if(Sat.Selected()){
                // Reset restores a 1 km/s budget, zero inclination and SMA shares, and a 45° span,
                // which puts the time slider at 0.125.
                maxDV = 1;
                defInc = 0;
                defSMA = 0;
                DVSlider.value = (float) (maxDV / literalMaxDV);
                incSlider.value = 0;
                SMASlider.value = 0;
                selectedTrueAnomaly = 0.7853981633974485;
                timeSlider.value = (float) (selectedTrueAnomaly / (Math.PI * 2));
            }
        });
        rangeFanButton.onClick.AddListener(() =>
        {
            if (!Sat.Selected()) return;
            // The first press starts planning; later presses show a hidden window, or stop
            // entirely if the window is already visible.
            if (!drawingRangeFan)
            {
                // Can't do on orbital targeting if orbit is too complicated
                if (Sat.hohmannCalcs.state >= Hohmann.STATES.PERIGEE_BURN)
                    return;
                drawingRangeFan = true;
                StartCoroutine(Planning());
                rangeFanWindow.gameObject.SetActive(true);
                // Floored at 0.00001 so the slider ratio below never divides by zero when no
                // delta-V remains.
                literalMaxDV = Math.Max(Sat.engines[0].GetRemainingDeltaV(), 0.00001);
                DVSlider.value = (float) (maxDV / literalMaxDV);
                timeSlider.value = (float) (selectedTrueAnomaly / (Math.PI * 2));
            }
            else
            {
                if (rangeFanWindow.gameObject.activeSelf)
                    Stop();
                else
                    rangeFanWindow.gameObject.SetActive(true);
            }
        });

        AddListener(DVSlider, UpdateDVSlider);
        AddListener(incSlider, UpdateIncSlider);
        AddListener(SMASlider, UpdateSMASlider);
        AddListener(timeSlider, UpdateTimeSlider);
    }

    /// <summary>
    /// Slider changes are ignored unless this satellite is selected, and each listener reads its
    /// slider's value itself rather than receiving it.
    /// </summary>
    private void AddListener(Slider slider, Action listener)
    {
        slider.onValueChanged.AddListener(_ =>
        {
            if (Sat.Selected())
                listener();
        });
    }

    /// <summary>
    /// force lets callers stop the fan of a satellite that is not selected.
    /// </summary>
    public void Stop(bool force = false)
    {
        if (Sat.Selected() || force)
        {
            drawingRangeFan = false;
            rangeFanWindow.gameObject.SetActive(false);
            ClearRangeFan();
        }
    }

    /// <summary>
    /// Unlike Stop, this ignores selection and destroys the mesh objects, so the next DrawMesh
    /// builds them again.
    /// </summary>
    public void Cleanup()
    {
        drawingRangeFan = false;
        if (rangeFanWindow != null)
            rangeFanWindow.gameObject.SetActive(false);
        for (int i = 0; i < meshes.Length; i++)
        {
            GameObject meshObj = meshes[i];
            if (meshObj != null)
                Destroy(meshObj);
        }
        meshes = new GameObject[2];
    }

    private bool drawingRangeFan = false;

    /// <summary>
    /// Breaks the loop between the inclination and SMA updaters. Each writes the other slider's
    /// value, whose change callback runs the other updater; that updater sees this flag, clears it
    /// and does not write back.
    /// </summary>
    private bool ignoreSliderUpdate = false;

    /// <summary>
    /// These are the two shares of maxDV in km/s; DrawRangeFan sweeps maxDV minus their magnitudes.
    /// </summary>
    private double defInc = 0, defSMA = 0;
    
    #region Slider Updaters

    private void UpdateDVSlider()
    {
        literalMaxDV = Math.Max(Sat.engines[0].GetRemainingDeltaV(), 0.00001);
        maxDV = DVSlider.value * literalMaxDV;
        // Values are truncated to two decimals, so 1.239 becomes 123 and then 1.23.
        DVSlider.transform.GetChild(3).GetComponent<Text>().text = "Maximum dV: " + ((int) (maxDV * 100) / 100.0) + " km/s";
        fuelLabel.text = "Fuel used: " + ((int) (Sat.engines[0].GetFuelForDeltaV(maxDV) * 100) / 100.0) + " kg / "
                       + ((int) (Sat.engines[0].Propellant_Kg * 100) / 100.0) + " kg";
        // Changing the budget rescales both shares, so both are recomputed and redrawn.
        UpdateIncSlider();
        UpdateSMASlider();
    }

    private void UpdateIncSlider()
    {
        // Some funny linear algebra
        defInc = incSlider.value * (maxDV - Math.Abs(defSMA));
        incSlider.transform.GetChild(3).GetComponent<Text>().text = "Inclination dV: " + ((int) (defInc * 100) / 100.0) + " km/s";
        LastDrawn = m_JulianDate.TimeNow();
        DrawRangeFan();
        // Example: maxDV 2, defSMA 0.5 and slider 0.4 give defInc = 0.4 × 1.5 = 0.6. The SMA
        // slider is then set to 0.5 / 1.4 ≈ 0.357, which still yields 0.5 against the smaller
        // room.
        if (!ignoreSliderUpdate)
        {
            ignoreSliderUpdate = true;
            double smaShare = maxDV - Math.Abs(defInc);
            // A zero share leaves no room, so the slider is set to 0 instead of dividing by zero.
            SMASlider.value = smaShare != 0 ? (float) (defSMA / smaShare) : 0f;
        }
        else
        {
            ignoreSliderUpdate = false;
        }
    }

    private void UpdateSMASlider()
    {
        // Some funny linear algebra
        defSMA = SMASlider.value * (maxDV - Math.Abs(defInc));
        SMASlider.transform.GetChild(3).GetComponent<Text>().text = "Semi-Major Axis dV: " + ((int) (defSMA * 100) / 100.0) + " km/s";
        LastDrawn = m_JulianDate.TimeNow();
        DrawRangeFan();
        if (!ignoreSliderUpdate)
        {
            ignoreSliderUpdate = true;
            double incShare = maxDV - Math.Abs(defSMA);
            incSlider.value = incShare != 0 ? (float) (defInc / incShare) : 0f;
        }
        else
        {
            ignoreSliderUpdate = false;
        }
    }

    private void UpdateTimeSlider()
    {
        // The slider fraction becomes radians, so 0.25 gives π/2, shown as 90°.
        selectedTrueAnomaly = timeSlider.value * (Math.PI * 2);
        timeSlider.transform.GetChild(3).GetComponent<Text>().text =
            "True Anomaly: " + ((int) (timeSlider.value * 360)) + "°";
        LastDrawn = m_JulianDate.TimeNow();
        DrawRangeFan();
    }

    #endregion

    private bool WasSelected = false;

    private IEnumerator Planning()
    {

        while (drawingRangeFan)
        {
            // Redraws when the simulated clock has moved, forward or back, by at least the real
            // frame duration in seconds since the last draw.
            if (Math.Abs((m_JulianDate.TimeNow() - LastDrawn).TotalSeconds) >= Time.deltaTime)
            {
                LastDrawn = m_JulianDate.TimeNow();
                DrawRangeFan();
            }
            bool selected = Sat.Selected();
            // While planning continues, the window follows changes in selection.
            if (!WasSelected && selected && drawingRangeFan)
            {
                rangeFanWindow.gameObject.SetActive(true);
            }
            if (WasSelected && !selected && drawingRangeFan)
            {
                rangeFanWindow.gameObject.SetActive(false);
            }
            WasSelected = selected;
            // The loop ends once Stop or Cleanup clears drawingRangeFan.
            yield return null;
        }
    }

    /// <summary>
    /// Reused on every draw as the output buffer for the satellite's ECI state.
    /// </summary>
    private EciTime tempCoords = new EciTime();

    public void DrawRangeFan()
    {
        DateTime now = m_JulianDate.TimeNow();
        Sat.CalculateEciCoords(now, tempCoords);
        Vector posV = tempCoords.Position;
        Vector velV = tempCoords.Velocity;
        // This is the budget left after the inclination and SMA shares; the fan sweeps it in both
        // signs.
        double remainingDv = maxDV - Math.Abs(defInc) - Math.Abs(defSMA);
        // normalV is the unit velocity direction, and perpToOrbitV is the unit orbit normal
        // (position × velocity).
        Vector normalV = velV.normalized;
        Vector perpToOrbitV = posV.Cross(posV, velV).normalized;

        // The first two spend the remainder against or along velocity for mesh 0, and the last two
        // spend it along minus or plus the orbit normal for mesh 1; all four keep the SMA share on
        // velocity and the inclination share on the normal.
        Vector retronormalV = velV + normalV * (-remainingDv + defSMA) + perpToOrbitV * defInc;
        Vector antinormalV = velV + normalV * (remainingDv + defSMA) + perpToOrbitV * defInc;
        Vector retroperpToOrbitV = velV + perpToOrbitV * (-remainingDv + defInc) + normalV * defSMA;
        Vector antiperpToOrbitV = velV + perpToOrbitV * (remainingDv + defInc) + normalV * defSMA;

        List<Vector3> retropoints = new List<Vector3>();
        List<Vector3> antipoints = new List<Vector3>();
        // Both strips start at the current position, so each mesh fans out from the satellite.
        retropoints.Add(PlanetFrameToWorldFrame(posV));
        antipoints.Add(PlanetFrameToWorldFrame(posV));

        // This gives about 100 samples whatever the span. A zero span skips the loop and leaves
        // each mesh with only its start vertex and no triangles.
        double resolution = (selectedTrueAnomaly / 100);

        // Stay just below escape velocity
        double escapeVelocity = Math.Sqrt(2 * Sat.Planet.GM_Km / posV.magnitude) - 0.01;

        double maxInc, minInc, maxSMA, minSMA, unused;
        // Only one element is kept from each pair: the velocity-direction burns bound the
        // semi-major axis and the orbit-normal burns bound the inclination.
        Func<double, Vector3> predictRetronormal = GetPositionPredictor(posV, Limit(retronormalV, escapeVelocity), out minSMA, out unused);
        Func<double, Vector3> predictAntinormal = GetPositionPredictor(posV, Limit(antinormalV, escapeVelocity), out maxSMA, out unused);
        Func<double, Vector3> predictRetroperp = GetPositionPredictor(posV, Limit(retroperpToOrbitV, escapeVelocity), out unused, out minInc);
        Func<double, Vector3> predictAntiperp = GetPositionPredictor(posV, Limit(antiperpToOrbitV, escapeVelocity), out unused, out maxInc);

        incLabel.text = "Inclination range: " + FormatInclination(minInc) + " to " + FormatInclination(maxInc);
        SMALabel.text = "Semi-major axis range: " + FormatSMA(minSMA) + " to " + FormatSMA(maxSMA);

        float anomaly = 0;
        // Each step appends one pair of points per mesh, the two alternatives at the same anomaly
        // offset, which GetTrianglesAndUpdateVerts joins into a strip.
        while (anomaly < selectedTrueAnomaly)
        {
            retropoints.Add(predictRetronormal(anomaly));
            retropoints.Add(predictAntinormal(anomaly));
            antipoints.Add(predictRetroperp(anomaly));
            antipoints.Add(predictAntiperp(anomaly));
            anomaly += (float) resolution;
        }

        DrawMesh(0, retropoints);
        DrawMesh(1, antipoints);
    }

    private string FormatInclination(double inc)
    {
        // Converts radians to whole degrees by truncation: 0.5 rad is 28.6°, shown as 28°.
        return ((int) (inc * (180 / Math.PI))) + "°";
    }

    private string FormatSMA(double sma)
    {
        // n0 groups thousands and drops decimals using the current culture, so 7000.4 becomes
        // "7,000" under en-US.
        return string.Format("{0:n0}", sma) + " km";
    }

    /// <summary>
    /// Clamps the magnitude while keeping the direction; here it keeps each boundary speed below
    /// the escape limit.
    /// </summary>
    private Vector Limit(Vector vector, double limit)
    {
        if (vector.magnitude > limit)
            return vector.normalized * limit;
        return vector;
    }

    // Method purpose: Returns a function Predictor(double deltaTrueAnom) (which returns a Vector3) given certain parameters
    // We do not use Sat.PredictPosition because we do not want the DV to carried outside the graph
    private Func<double, Vector3> GetPositionPredictor(Vector posI, Vector velI, out double semimajor,
        out double inclination)
    {
        // Converts the boundary state to classical elements, of which only eccentricity,
        // semi-major axis, inclination, true anomaly and mean anomaly are used.
        OrbitUpdate.rv2coe(posI, velI, Sat.Planet.GM_Km, out double eccentricity, out var _, out semimajor, out inclination,
            out var _, out var _, out double trueAnom, out double meanAnomStart, out var _, out var _, out var _);
        // For a hyperbolic result whose returned mean anomaly is at or above this threshold, the
        // mean anomaly is recomputed from the hyperbolic anomaly.
        if (eccentricity > 1 && meanAnomStart >= 999999)
        {
            // Calculate hyperbolic anomalies
            double F = Math.Sqrt(eccentricity * eccentricity - 1) * Math.Sin(trueAnom) /
                       (1 + eccentricity * Math.Cos(trueAnom));
            // asinh(F) in its log form gives the hyperbolic anomaly H, and the hyperbolic Kepler
            // equation M = e·sinh H − H follows.
            double netLog = Math.Log(F + Math.Sqrt(F * F + 1));
            // Reverse of sinh(netLog)
            meanAnomStart = eccentricity * Math.Sinh(netLog) - netLog;
        }

        // C# lambdas cannot capture an out parameter, so the lambda uses this local copy.
        double _semimajor = semimajor;

        return deltaTrueAnom =>
        {
            // The target true anomaly is wrapped into one turn; the C# remainder keeps the sign of
            // a negative input.
            double trueAnomaly = (trueAnom + deltaTrueAnom) % (Math.PI * 2);
            double cosTrueAnomaly = Math.Cos(trueAnomaly);
            // The elliptic relation gives E in [0, π], and E is negated for the second half of the
            // orbit so that M keeps increasing through the turn.
            double eccentricAnomaly = Math.Acos((eccentricity + cosTrueAnomaly) / (1 + eccentricity * cosTrueAnomaly));
            if (trueAnomaly > Math.PI || trueAnom < 0)
                eccentricAnomaly *= -1;
            double meanAnomaly = eccentricAnomaly - eccentricity * Math.Sin(eccentricAnomaly);

            double cubedSemimajor = _semimajor * _semimajor * _semimajor;
            // Uses the magnitude of a³ so a negative semi-major axis still gives a real mean
            // motion.
            if (cubedSemimajor < 0)
                cubedSemimajor *= -1;
            double meanMotion = Math.Sqrt(Sat.Planet.GM_Km / cubedSemimajor);

            double deltaMeanAnomaly = meanAnomaly - meanAnomStart;
            // The difference is wrapped by whole turns, so −0.5 becomes −0.5 + 2π ≈ 5.78 and the
            // propagation time is not negative.
            if (deltaMeanAnomaly < 0)
                deltaMeanAnomaly += Math.Ceiling(-deltaMeanAnomaly / (Math.PI * 2)) * (Math.PI * 2);
            double timeMotion = deltaMeanAnomaly / meanMotion;

            Vector posV = posI;
            Vector velV = velI;
            // Propagates from the captured initial state, starting at the current simulated time,
            // for the time needed to reach the requested anomaly.
            OrbitUpdate.UVPropagate(ref posV, ref velV, m_JulianDate.TimeNow(), m_JulianDate.TimeNow().AddSeconds(timeMotion), Sat.Planet.GM_Km);
            return PlanetFrameToWorldFrame(posV);
        };
    }

    private void ClearRangeFan()
    {
        foreach (GameObject meshObj in meshes)
        {
            if (meshObj != null)
                meshObj.GetComponent<MeshFilter>().mesh.Clear();
        }
    }

    // Do the hokey pokey (convert position to world frame)
    private Vector3 PlanetFrameToWorldFrame(Vector planetPos)
    {
        // Swaps y and z between the planet frame and Unity's axes, applies the planet's Obl,
        // scales down by 20000 and offsets the result to the planet's position.
        Vector3 posModified = new Vector3((float)planetPos.x, (float)planetPos.z, (float)planetPos.y);
        return Sat.PlanetTransform.position + Sat.Planet.Obl * posModified / 20000f;
    }

    public void DrawMesh(int MeshObjInd, List<Vector3> Verts)
    {
        // An existing mesh object is refilled in place; the first call for an index builds the
        // object, mesh and material.
        if (meshes[MeshObjInd] != null)
            UpdateMesh(meshes[MeshObjInd], Verts);
        else
        {
            GameObject meshObj = new GameObject();
            meshObj.name = Sat.name + " Range Fan";

            MeshFilter meshFilter = meshObj.AddComponent<MeshFilter>();
            MeshRenderer mRend = meshObj.AddComponent<MeshRenderer>();
            // This must run before Verts.ToArray(), because it doubles Verts in place and the
            // triangle indices refer to the doubled list.
            int[] Tries = GetTrianglesAndUpdateVerts(Verts);
            Mesh mesh = new Mesh();
            mesh.vertices = Verts.ToArray();
            mesh.triangles = Tries;
            mesh.RecalculateNormals();

            mRend.material = Mat[MeshObjInd];
            meshFilter.mesh = mesh;

            meshes[MeshObjInd] = meshObj;
            meshObj.transform.parent =
                Sat.transform.parent.parent; // this depends on the hierarchical structure of the scene. not good.
            meshObj.transform.localScale = Vector3.one;
        }
    }

    public void UpdateMesh(GameObject meshObj, List<Vector3> verts)
    {
        if (meshObj == null) return;
        MeshFilter meshFilter = meshObj.GetComponent<MeshFilter>();
        int[] Tries = GetTrianglesAndUpdateVerts(verts);
        Mesh mesh = meshFilter.mesh;
        // Clearing first stops old triangle indices from pointing past a shorter new vertex array.
        mesh.Clear();
        mesh.vertices = verts.ToArray();
        mesh.triangles = Tries;
        meshFilter.mesh = mesh;
    }

    /// <summary>
    /// Builds a strip over consecutive vertices with alternating winding so all faces point the
    /// same way. It then appends a copy of every vertex to the caller's list and adds the same
    /// strip with opposite winding, so the fan renders from both sides. With 5 vertices this gives
    /// (0,1,2), (1,3,2), (2,3,4), then (5,7,6), (6,7,8), (7,9,8).
    /// </summary>
    private int[] GetTrianglesAndUpdateVerts(List<Vector3> verts)
    {
        List<int> triangles = new List<int>();

        for (int i = 2; i < verts.Count; i++)
        {
            if (i % 2 == 0)
            {
                triangles.Add(i - 2);
                triangles.Add(i - 1);
                triangles.Add(i);
            }
            else
            {
                triangles.Add(i - 2);
                triangles.Add(i);
                triangles.Add(i - 1);
            }
        }

        int length = verts.Count;
        verts.AddRange(verts);
        for (int i = length + 2; i < verts.Count; i++)
        {
            if ((i - length) % 2 == 1)
            {
                triangles.Add(i - 2);
                triangles.Add(i - 1);
                triangles.Add(i);
            }
            else
            {
                triangles.Add(i - 2);
                triangles.Add(i);
                triangles.Add(i - 1);
            }
        }

        return triangles.ToArray();
    }
}
