/*
 * Places an asteroid from its orbital elements and draws its orbit. PositionCalc advances the mean
 * anomaly from the epoch and solves Kepler's equation in degrees. It then rotates the in-plane
 * position by perihelion argument, node and inclination, and scales the result by 8000.
 * ShowAsteroidOrbit samples the orbit, builds the line through LineManager and sets
 * orbitAndTracked. It then starts AsteroidPropagation, which repositions the asteroid and its line
 * every 0.01 s against AstManager.SolarSystemOffset until Delete clears the flag. Initialize must
 * run first, because cachedTransform is set only there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Asteroid : MonoBehaviour
{
    /// <summary>
    /// One wait object is reused on every loop pass of AsteroidPropagation.
    /// </summary>
    WaitForSeconds Wait = new WaitForSeconds(0.01f);
    
    Transform cachedTransform;

    public float myDiam;
    public Vector3 CurrentPos;
    public double SemiMajor;
    public double Inc;
    public double Ecc;
    public double ArgPeri;
    public double LongNode;
    public double MeanAnomaly;
    public double EpochMJulDate;
    public double PeriodYear;
    public double DailyMotion;

    public Vector3[] OrbitPoints;

    public GameObject OrbitLine;
    public SceneObjectMarker Marker;
    public bool IsMarkerActive => Marker.gameObject.activeInHierarchy;
    public bool IsOrbitLineActive => OrbitLine.activeSelf;

    public bool orbitAndTracked;

    public bool Favourite;

    private JulianDate m_JulianDate;
    public AsteroidManager AstManager;


    public void Initialize(double time)
    {
        cachedTransform = this.transform;
        cachedTransform.position = PositionCalc(time);
    }

    public void Delete()
    {
        Destroy(OrbitLine);
        // Clearing the flag ends the AsteroidPropagation loop after its current wait and lets a
        // later click rebuild the orbit.
        orbitAndTracked = false;
    }

    public System.Collections.IEnumerator AsteroidPropagation()
    {
        while (orbitAndTracked)
        {
            yield return Wait;
            // The asteroid and its line are both shifted by the same offset, so they stay aligned
            // as the offset changes.
            cachedTransform.localPosition = PositionCalc(m_JulianDate.JulianNumber()) - AstManager.SolarSystemOffset;

            if (OrbitLine != null)
            {
                OrbitLine.transform.localPosition = -AstManager.SolarSystemOffset;
            }

        }
    }

    public void ToggleOrbitLine(bool isVisible)
    {
        OrbitLine.SetActive(isVisible);
    }

    

    #region asteroid orbit extras

    /// <summary>
    /// For Scale 1, myDiam = 1609.34 / 30000 ≈ 0.0536; the transform's own scale is reset to one.
    /// </summary>
    public void SetScale(float Scale)
    {

        //Asteroid diameter is 1609.34 [m] which is decled in Scale
        //I'm finding the number I would multiply this by to make that amount correspond to the model's size, given that the model's scale is 1 and its diam is 30,000 [m]. Then this is what I multiply by!
        myDiam = Scale * 1609.34f / 30000;
        cachedTransform.localScale =  Vector3.one;
    }
    public void ShowAsteroidOrbit()
    {
        //Make the object else render something.
        this.gameObject.SetActive(true);
        
        
        m_JulianDate = JulianDate.Instance;

        // For PeriodYear 4.0, numPoints = (int)(1461 / 2) = 730 samples.
        int numPoints = (int)(PeriodYear * 365.25 / 2);//1 point every 2 days in its orbit.
        
        OrbitPoints = new Vector3[(numPoints + 1)];
        int[] indices = new int[(numPoints + 1)];
        Color[] colors = new Color[(numPoints + 1)];

        for (int i = 0; i < numPoints; i++)
        {
            indices[i] = i;
            colors[i] = Color.magenta;
            // Sampling starts at the current Julian date, so the drawn orbit covers one period
            // forward from now.
            OrbitPoints[i] = PositionCalc(m_JulianDate.JulianNumber() + i * 2);
        }

        // The extra final point copies the first, so the drawn line closes on itself.
        OrbitPoints[numPoints] = OrbitPoints[0];

        OrbitLine = LineManager.Instance.CreatePoints(OrbitPoints, indices, colors);

        OrbitLine.transform.localScale = Vector3.one;

        orbitAndTracked = true;

        StartCoroutine(AsteroidPropagation());//start moving!
        
    }

    public void UpdatePos()
    {
            // Needs m_JulianDate, which is set only in ShowAsteroidOrbit.
            cachedTransform.position = PositionCalc(m_JulianDate.JulianNumber());
    }

    #endregion

    public void Clicked()
    {
        // Only the first click builds the orbit; later clicks do nothing while it is tracked.
        if (!orbitAndTracked)
        {
            ShowAsteroidOrbit();
        }
    }
    #region calcs
    /// <summary>
    /// Newton iteration for M = E - e·sin E in degrees. The local E is e converted to degrees, and
    /// the first guess is M + E·sin M. Each step divides the residual by 1 - e·cos E_old, stopping
    /// when the change drops below 1e-5 degrees or after 1000 steps. The result is the eccentric
    /// anomaly in degrees.
    /// </summary>
    private double keplerEqnSolver(double M, double e)
    {
        double E = 57.2957795130823 * e;
         double E_old = M + E * SinDeg(M);
        double delta;

        for (int i = 0; i < 1000; i++)
        {
            delta = (M - (E_old - E * SinDeg(E_old))) / (1 - e * CosDeg(E_old));
            E_old = E_old + delta;
            if (Math.Abs(delta) < 0.00001) break;
        }

        return E_old;
    }

    private double SinDeg(double degrees)
    {
        return Math.Sin((Math.PI / 180) * degrees);
    }

    private double CosDeg(double degrees)
    {
        return Math.Cos((Math.PI / 180) * degrees);
    }

    public Vector3 PositionCalc(double JD)
    {


        // Adding 2400000 puts the modified-Julian epoch on the same scale as JD. Example:
        // DailyMotion 0.5 at 10 days past epoch adds 5 degrees.
        double updatedMeanAnomaly = MeanAnomaly + DailyMotion * (JD - (EpochMJulDate + 2400000)); //each projected time has an update mean anomaly

        // Example: 190 gives (370 % 360) - 180 = -170.
        updatedMeanAnomaly = (updatedMeanAnomaly + 180) % 360 - 180; //this loops me around into -180 to 180 bounds
        updatedMeanAnomaly = keplerEqnSolver(updatedMeanAnomaly, Ecc); ;
        // In-plane position with x toward perihelion; y is scaled by the semi-minor factor sqrt(1
        // - e²).
        double xStreak = SemiMajor * (CosDeg(updatedMeanAnomaly) - Ecc);
        double yStreak = SemiMajor * Math.Sqrt(1 - Ecc * Ecc) * SinDeg(updatedMeanAnomaly);

        double cosDegArgPeri = CosDeg(ArgPeri);
        double sinDegArgPeri = SinDeg(ArgPeri);
        double cosDegLongAscNod = CosDeg(LongNode);
        double sinDegLongAscNod = SinDeg(LongNode);
        double cosDegInc = CosDeg(Inc);
        double sinDegInc = SinDeg(Inc);

        // Rotates the in-plane point by argument of perihelion, node longitude and inclination
        // into the reference frame.
        double xElip = (cosDegArgPeri * cosDegLongAscNod - sinDegArgPeri * sinDegLongAscNod * cosDegInc) * xStreak + (-sinDegArgPeri * cosDegLongAscNod - cosDegArgPeri * sinDegLongAscNod * cosDegInc) * yStreak;
        double yElip = (cosDegArgPeri * sinDegLongAscNod + sinDegArgPeri * cosDegLongAscNod * cosDegInc) * xStreak + (-sinDegArgPeri * sinDegLongAscNod + cosDegArgPeri * cosDegLongAscNod * cosDegInc) * yStreak;
        double zElip = sinDegArgPeri * sinDegInc * xStreak + (cosDegArgPeri * sinDegInc) * yStreak;

        CurrentPos.x = (float)xElip;
        CurrentPos.y = (float)zElip;
        CurrentPos.z = (float)yElip; //z and y swapped to match Unity's axes

        // CurrentPos keeps the unscaled position; only the returned copy is multiplied by 8000.
        return CurrentPos*8000;
    }

    #endregion

    /// <summary>
    /// Values are unlabeled and separated by blank lines; PeriodYear, LongNode and the epoch are
    /// left out.
    /// </summary>
    public string Info()
    {
        return SemiMajor.ToString() + "\n\n" +
               Inc.ToString() + "\n\n" +
               Ecc.ToString() + "\n\n" +
               ArgPeri.ToString() + "\n\n" +
               DailyMotion.ToString() + "\n\n" +
               MeanAnomaly.ToString() + "\n\n";
    }
}
