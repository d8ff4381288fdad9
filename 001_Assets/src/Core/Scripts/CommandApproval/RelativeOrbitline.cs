using System;
using Zeptomoby.OrbitTools;
using Astro;
using EVRAFEN.Utilities;

using UnityEngine;
using VectorArrow;

public class RelativeOrbitline : MonoBehaviour
{
    [SerializeField] GameObject VectorPrefab; //Reusing shared VectorPrefab to render line

    [HideInInspector]
    public GameObject OrbitLine;

    private Mesh orbitLineMesh;

    // Cashed coordinates within min and max ranges
    private DateTime maxTrackTime;

    private DateTime minTrackTime;

    private GameObject target;
    private JulianDate julianDate;

    private Satellite firstSat;
    private Satellite secondSat;

    private GenericVector relativeVelocityVector;
    private readonly Color orange = new Color(1f, 0.5f, 0.0784313725490196f);//FF8014

    EciTime tempCoordsA = new EciTime();
    EciTime tempCoordsB = new EciTime();

    // Start is called before the first frame update
    private void Start()
    {
        OrbitLine = LineManager.Instance.CreatePoints(new Vector3[0], new int[0], new Color[0]);
        OrbitLine.name = "Relative Orbit";
        orbitLineMesh = OrbitLine.GetComponent<MeshFilter>().mesh;

        julianDate = JulianDate.Instance;
    }

    // Update is called once per frame
    private void Update()
    {
        if (target != null && OrbitLine.activeSelf)
        {
            OrbitLine.transform.position = target.transform.position;

            //Orbit Lines range
            if (julianDate.TimeNow() > maxTrackTime || julianDate.TimeNow() < minTrackTime)
            {
                DrawOrbitLineRelative(firstSat, secondSat);
            }

            //Update Vector position and length to compinsate for orbit and line propagation
            if (relativeVelocityVector != null)
            {
                UpdateRelativeVelocityVector(firstSat.EciVelocity, secondSat.EciCoords);
            }
        }
    }

    public bool IsRelativeOrbitEnabledForSat(Satellite satellite)
    {
        return OrbitLine.activeSelf && secondSat == satellite;
    }

    public void ToggleRelativeOrbit(bool visible)
    {
        OrbitLine.SetActive(visible);

        if (relativeVelocityVector != null)
        {
            // Keep relativeVelocityVector in sync with relativeOrbitLine
            relativeVelocityVector.gameObject.SetActive(visible);
        }
    }

    public void DrawOrbitLineRelative(Satellite mainSat, Satellite targetSat)
    {
        firstSat = mainSat;
        secondSat = targetSat;

        //Time range
        double trackTime = Math.Max(mainSat.Orbit.Period.TotalMinutes, targetSat.Orbit.Period.TotalMinutes);

        minTrackTime = julianDate.TimeNow().AddMinutes(-(trackTime / 2));
        maxTrackTime = julianDate.TimeNow().AddMinutes(trackTime / 2);
        int indicies = (int)trackTime + 10;

        int[] tempIndicies = new int[indicies];
        Color[] tempCul = new Color[indicies];
        Vector3[] tempPoints = new Vector3[indicies];

        for (int i = 0; i < indicies; i++)
        {
            DateTime knownTime = minTrackTime.AddMinutes(i);

            mainSat.CalculateEciCoords(knownTime, tempCoordsA);
            Vector mainSatPos = tempCoordsA.Position;

            targetSat.CalculateEciCoords(knownTime, tempCoordsB);
            Vector targetSatPos = tempCoordsB.Position;

            Vector3 earthPoint = (mainSat.Planet.Obl * ReferenceFrameUtils.VFlipped(mainSatPos)) / 20000f;
            Vector3 satPoint = (targetSat.Planet.Obl * ReferenceFrameUtils.VFlipped(targetSatPos)) / 20000f;

            tempPoints[i] = satPoint - earthPoint;
            tempCul[i] = orange;
            tempIndicies[i] = i;
        }

        //Render Orbit Line
        target = mainSat.gameObject;

        orbitLineMesh.Clear();
        orbitLineMesh.vertices = tempPoints;
        orbitLineMesh.SetIndices(tempIndicies, MeshTopology.LineStrip, 0, false);
        orbitLineMesh.colors = tempCul;

        UpdateRelativeVelocityVector(firstSat.EciVelocity, secondSat.EciCoords);
    }


    /// <summary>
    /// Updates relative velocity vector based on differences between the given objects (in our case, Sat A and Debris).
    /// Assumes that both objects are propagated already!
    /// </summary>
    /// <param name="mainSatVelocity">Satellite that we assume should propagate based on this velocity</param>
    /// <param name="targetSatEci">Eci of the secondary sat (most likely debris)</param>
    private void UpdateRelativeVelocityVector(Vector mainSatVelocity,EciTime targetSatEci)
    {
        //Update velocity vector
        Vector diffVelocity = targetSatEci.Velocity - mainSatVelocity;
        Vector normilizedVelocity = diffVelocity.normalized;

        Vector3[] relVelocityVectorPoints = new Vector3[2];

        int[] tempIndicies = new int[2];
        Color[] cul = new Color[2];

        int index = 0;
        Vector velocityLength = normilizedVelocity * VectorArrowUtilities.CalculateBoundedGraphicSize(50, diffVelocity.magnitude * 400, 500);
        VectorArrowUtilities.CreateVectorRepresentation(firstSat, relVelocityVectorPoints, tempIndicies, cul, ref index, orange, targetSatEci.Position, velocityLength);

        VectorArrowUtilities.CreateOrUpdateVector(firstSat, ref relativeVelocityVector, VectorPrefab, base.transform.parent, relVelocityVectorPoints, orange, 0.10f, 0.065f, 0.02f, $"{secondSat.Name} relative velocity", (diffVelocity.magnitude > 1d) ? $"{diffVelocity.magnitude:0.000} km/s" : $"{diffVelocity.magnitude * 1000d:0.00} m/s");
    }
}
