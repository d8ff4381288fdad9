/*
 * Draws and labels a two-point measuring line between scene objects. Initialize fixes the first
 * endpoint and creates a hidden marker; until a second target exists, the line runs to a mouse
 * position set from outside. SetTargetB picks altitude mode when a satellite is paired with its
 * own planet, and centre-to-centre mode otherwise, then shows the marker. Each Refresh recomputes
 * the distance and marker position. For two satellites it also colours the line by whether they
 * approach or recede, then rewrites the mesh vertices and colours. Clicking the marker cycles the
 * display unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zeptomoby.OrbitTools;

public class MeasurementLine : MonoBehaviour
{
    public enum Unit
    {
        Kilometers,
        Meters,
        Feet,
        AstronomicalUnits,
        Lightyears
    }

    public enum DistanceMode { Targeting, Altitude, CenterToCenter };

    public enum StabilityState { Stable, Approaching, Receding }

    public enum ObjectType { Satellite, GroundStation, Planet, Other };

    /// <summary>
    /// Snapshot of one endpoint. The constructor classifies the transform once, and only the field
    /// matching Type is set. A default-constructed value has a null Target.
    /// </summary>
    public struct MeasurementTarget
    {
        public ObjectType Type;
        public string Name;
        public Transform Target;
        public Vector3 LocalPosition;
        public Vector3 RealWorldPosition;
        public Vector3 ScreenPosition;

        // If Satellite
        public Satellite Sat;

        // If Ground Station
        public GroundStation GS;

        // If Planet
        public Planet CelestialBody;

        public MeasurementTarget(Transform target)
        {
            Target = target;
            Name = Target.name;
            LocalPosition = new Vector3();
            RealWorldPosition = new Vector3();
            ScreenPosition = new Vector3();
            Type = ObjectType.Other;
            Sat = null;
            GS = null;
            CelestialBody = null;

            // Components are checked in the order Satellite, GroundStation, Planet, and the first
            // one found decides Type. An object carrying several is treated as the earliest match.
            Satellite satellite = Target.GetComponent<Satellite>();
            if (satellite != null)
            {
                Type = ObjectType.Satellite;
                Sat = satellite;
                return;
            }

            GroundStation groundStation = Target.GetComponent<GroundStation>();
            if (groundStation != null)
            {
                Type = ObjectType.GroundStation;
                GS = groundStation;
                return;
            }

            Planet planet = Target.GetComponent<Planet>();
            if (planet != null)
            {
                Type = ObjectType.Planet;
                CelestialBody = planet;
            }
        }

        public void RefreshRealWorldPosition(float solarSystemScale)
        {
            // Scene positions are multiplied by 20000/solarSystemScale; e.g. scale 2 gives a
            // factor of 0.0001, so a scene offset of 1 becomes 10000. Satellites and ground
            // stations add their own position to their planet's converted position, while planets
            // and other objects use their own transform.
            float originToPlanetFactor = solarSystemScale / 20000;
            switch (Type)
            {
                case ObjectType.Satellite:
                    RealWorldPosition = (Vector3)Sat.EciPosition + Sat.Planet.transform.position / originToPlanetFactor;
                    break;
                case ObjectType.GroundStation:
                    RealWorldPosition = (Vector3)GS.GetCurrentPosition() + GS.Planet.transform.position / originToPlanetFactor;
                    break;
                case ObjectType.Other:
                default:
                    RealWorldPosition = Target.position / originToPlanetFactor;
                    break;
            }
        }

        public void RefreshScreenPosition()
        {
            ScreenPosition = Camera.main.WorldToScreenPoint(Target.position);
        }

        public Vector GetVelocity()
        {
            if (Type == ObjectType.Satellite) return Sat.EciVelocity;
            else return Vector.zero;
        }

        public double GetAltitude()
        {
            if (Type == ObjectType.Satellite)
            {
                Sat.SubPoint();
                return Sat.Altitude;
            }
            else return 0;
        }
    }

    [SerializeField] private Sprite recedingSprite;
    [SerializeField] private Sprite approachingSprite;

    readonly Color targetingLineColor = new Color(0.99f, 0.91f, 0.23f);
    readonly Color stableLineColor = Color.white;
    readonly Color recedingLineColor = new Color(0.34f, 0.94f, 0f);
    readonly Color approachingLineColor = new Color(1f, 0.22f, 0.22f);

    StabilityState stabilityState = StabilityState.Stable;

    Color lineColor;

    public SceneObjectMarker Marker;

    public MeasurementTarget TargetA;
    public MeasurementTarget TargetB;
    public bool HasDefinedTargets;
    private Vector3 mousePosition;

    bool shouldTrackVelocities = false;
    float velocityDotProduct;

    private Mesh lineMesh;
    [SerializeField] private Material[] lineMaterials;
    private Vector3[] lineMeshVertices;
    private Color[] lineMeshColors;
    private MeshRenderer meshRenderer;
    float solarSystemScale;

    public DistanceMode CurrentDistanceMode = DistanceMode.Targeting;
    private MeasurementTarget surfaceTarget;
    public MeasurementTarget AltitudeTarget;
    public double Distance;
    public int DistanceNumDecimalPlaces = 5;
    const int maxStandardNotationMagnitude = 5;
    /// <summary>
    /// Kilometres per unit: Distance is held in kilometres and divided by these, e.g. 1 km shows as
    /// 1000 m.
    /// </summary>
    readonly Dictionary<Unit, float> unitConversions = new Dictionary<Unit, float>()
    {
        { Unit.Kilometers, 1 },
        { Unit.Meters, 0.001f },
        { Unit.Feet, 0.0003048f },
        { Unit.AstronomicalUnits, 1.4959787E+08f },
        { Unit.Lightyears, 9.460731E+12f }
    };
    readonly Dictionary<Unit, string> unitSymbols = new Dictionary<Unit, string>()
    {
        { Unit.Kilometers, "km" },
        { Unit.Meters, "m" },
        { Unit.Feet, "ft" },
        { Unit.AstronomicalUnits, "AU" },
        { Unit.Lightyears, "ly" }
    };
    public Unit CurrentUnit = Unit.Kilometers;

    public void SetTargetB(Transform targetB, float solarSystemScale, Action onMarkerRightClick = null)
    {
        TargetB = new MeasurementTarget(targetB);
        shouldTrackVelocities = TargetA.Type == ObjectType.Satellite && TargetB.Type == ObjectType.Satellite;

        // Altitude mode needs one endpoint to be a planet and the other a satellite whose Planet
        // is that same planet, in either order. lineMaterials[0] marks this mode and
        // lineMaterials[1] every other pairing.
        if (TargetA.Type == ObjectType.Planet && TargetB.Type == ObjectType.Satellite && TargetA.CelestialBody == TargetB.Sat.Planet)
        {
            CurrentDistanceMode = DistanceMode.Altitude;
            surfaceTarget = TargetA;
            AltitudeTarget = TargetB;
            meshRenderer.material = lineMaterials[0];
        }
        else if (TargetB.Type == ObjectType.Planet && TargetA.Type == ObjectType.Satellite && TargetB.CelestialBody == TargetA.Sat.Planet)
        {
            CurrentDistanceMode = DistanceMode.Altitude;
            surfaceTarget = TargetB;
            AltitudeTarget = TargetA;
            meshRenderer.material = lineMaterials[0];
        }
        else
        {
            CurrentDistanceMode = DistanceMode.CenterToCenter;
            meshRenderer.material = lineMaterials[1];
        }

        // The sprite array order fixes the icon indices that RefreshVelocity uses: 0 is
        // approaching, 1 is receding. The serialized sprite fields are replaced by the images on
        // the first two grandchildren under the first child.
        if (shouldTrackVelocities)
        {
            recedingSprite = transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite;
            approachingSprite = transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite;
            Marker.ToggleTextIcon(true);
            Marker.SetTextIconSprites(new Sprite[2] { approachingSprite, recedingSprite });
        }
        else Marker.ToggleTextIcon(false);

        lineColor = stableLineColor;
        this.solarSystemScale = solarSystemScale;
        // Distance must be computed here, before the marker scale below reads it.
        RefreshDistance();

        Marker.ToggleMouseInteraction(true);
        Marker.ToggleVisibility(true);
        double magnitude = Math.Log10(Distance);
        // This equals min(1000 / Distance, 1): 10000 gives 0.1, anything up to 1000 gives 1, and
        // zero gives an infinite power that is clamped to 1.
        float alpha = (float)Math.Min(Math.Pow(10, 3 - magnitude), 1);
        Marker.SetMinVisibleScale(alpha);
        Marker.LeftClickAction = () => { this.CurrentUnit = NextUnit(CurrentUnit); };
        Marker.RightClickAction = () => onMarkerRightClick?.Invoke();

        HasDefinedTargets = true;
    }

    /// <summary>
    /// Returns to targeting mode, where Refresh skips distance work and the line follows the mouse
    /// position again.
    /// </summary>
    public void ClearTargetB()
    {
        TargetB = new MeasurementTarget();
        CurrentDistanceMode = DistanceMode.Targeting;

        Marker.ToggleMouseInteraction(false);
        Marker.ToggleVisibility(false);
        lineColor = targetingLineColor;
        HasDefinedTargets = false;
    }

    /// <summary>
    /// Must run before any other call. It fetches the mesh and renderer and allocates the
    /// two-element vertex and colour arrays that DrawLine and Refresh write into.
    /// </summary>
    public void Initialize(Transform targetA)
    {
        lineMesh = gameObject.GetComponent<MeshFilter>().mesh;
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        meshRenderer.material = lineMaterials[1];

        TargetA = new MeasurementTarget(targetA);
        CurrentDistanceMode = DistanceMode.Targeting;
        lineColor = targetingLineColor;
        lineMeshColors = new Color[2];
        lineMeshVertices = new Vector3[2];
        DrawLine();

        Marker = SceneObjectManager.Instance.CreateMarker(transform, SceneObjectManager.MarkerGroup.Measurement).GetComponent<SceneObjectMarker>();
        Marker.SetTextColor(lineColor);
        Marker.SetBackgroundOpacity(0.6f);
        Marker.SetTextScale(1.2f);
        Marker.ToggleIcon(false);
        Marker.ToggleText(true);

        Marker.ToggleMouseInteraction(false);
        Marker.ToggleVisibility(false);
    }

    public void Delete()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Cycles through the enum in declared order, wrapping from Lightyears back to Kilometers.
    /// </summary>
    Unit NextUnit(Unit unit)
    {
        var unitValues = (Unit[])Enum.GetValues(unit.GetType());
        int i = (Array.IndexOf(unitValues, unit) + 1);
        if (unitValues.Length == i) return unitValues[0];
        else return unitValues[i];
    }

    public void SetUnit(Unit unit)
    {
        CurrentUnit = unit;
    }

    public void SetMousePosition(Vector3 position)
    {
        mousePosition = position;
    }

    /// <summary>
    /// Order matters here. RefreshDistance may move this transform and RefreshVelocity sets
    /// lineColor, so both run before the text colour, line colour and vertices are updated.
    /// </summary>
    public void Refresh(float solarSystemScale)
    {
        this.solarSystemScale = solarSystemScale;

        if (CurrentDistanceMode != DistanceMode.Targeting)
        {
            RefreshDistance();
            Marker.SetText(GetDistanceString());

            if (shouldTrackVelocities) RefreshVelocity();

            Marker.SetTextColor(lineColor);
        }

        RefreshLineColor();
        RefreshLinePoints();
    }

    public string GetDistanceString()
    {
        // Standard notation is used while the value's magnitude lies between 10^-5 and 10^5, and
        // scientific notation otherwise. E.g. 149597870 km in AU is about 1 and formats as
        // 1.00000AU, but in meters it is about 1.5E+11m. A zero distance has an infinite
        // logarithm, so it also uses E.
        double distanceInUnits = Distance / unitConversions[CurrentUnit];
        string formatSymbol = "F";
        if (Math.Abs(Math.Log10(distanceInUnits)) >= maxStandardNotationMagnitude) formatSymbol = "E";
        return String.Format("{0:" + formatSymbol + DistanceNumDecimalPlaces + "}", distanceInUnits) + unitSymbols[CurrentUnit];
    }

    private void RefreshVelocity()
    {
        // Dot product of relative position and relative velocity. Negative means the gap is
        // shrinking and positive means it is growing; only an exact zero counts as stable.
        velocityDotProduct = Vector3.Dot(TargetB.RealWorldPosition - TargetA.RealWorldPosition, (Vector3)(TargetB.GetVelocity() - TargetA.GetVelocity()));

        if (velocityDotProduct == 0)
        {
            stabilityState = StabilityState.Stable;
            lineColor = stableLineColor;
            Marker.ToggleTextIcon(false);
        }
        else
        {
            Marker.ToggleTextIcon(true);

            if (velocityDotProduct < 0)
            {
                stabilityState = StabilityState.Approaching;
                Marker.SetTextIconSprite(0);
                lineColor = approachingLineColor;
            }
            else
            {
                stabilityState = StabilityState.Receding;
                Marker.SetTextIconSprite(1);
                lineColor = recedingLineColor;
            }
        }
    }

    private void RefreshDistance()
    {
        switch (CurrentDistanceMode)
        {
            case DistanceMode.Altitude:
                Distance = AltitudeTarget.GetAltitude();
                // Half the altitude in scene units, taking a kilometre as solarSystemScale/20000
                // scene units as RefreshRealWorldPosition does. Moving the satellite's position
                // that far toward the planet's centre puts the marker midway along the
                // satellite-to-surface stretch.
                float altitudeOffset = (float)Distance * solarSystemScale / 40000;
                transform.position = Vector3.MoveTowards(AltitudeTarget.Target.position, surfaceTarget.Target.position, altitudeOffset);
                break;
            case DistanceMode.CenterToCenter:
                TargetA.RefreshRealWorldPosition(solarSystemScale);
                TargetB.RefreshRealWorldPosition(solarSystemScale);
                Distance = Vector3.Distance(TargetA.RealWorldPosition, TargetB.RealWorldPosition);
                // The marker sits at the scene midpoint, while the distance itself uses the
                // converted real-world positions.
                transform.position = 0.5f * (TargetA.Target.position + TargetB.Target.position);
                break;
        }

        // If the marker point is off screen or behind the camera, the marker is hidden and this
        // transform is parked at the world point under screen pixel (1,1), one unit in front of
        // the camera.
        if (PointIsInScreenBounds(Camera.main.WorldToScreenPoint(transform.position)))
        {
            Marker.ToggleVisibility(true);
        }
        else
        {
            Marker.ToggleVisibility(false);
            transform.position = Camera.main.ScreenToWorldPoint(Vector3.one);
        }
    }

    private bool PointIsInScreenBounds(Vector3 point)
    {
        // z > 0 rejects points behind the camera, whose projected x and y can still fall inside
        // the screen.
        return point.x >= 0 && point.x <= Camera.main.pixelWidth
            && point.y >= 0 && point.y <= Camera.main.pixelHeight
            && point.z > 0;
    }

    private void DrawLine()
    {
        RefreshLinePoints();
  
        // The index list is set once here; later refreshes only replace vertices and colours.
        int[] indices = { 0, 1 };
        lineMesh.SetIndices(indices, MeshTopology.Lines, 0);

        RefreshLineColor();
    }

    private void RefreshLinePoints()
    {
        // Vertices are in this object's local space, so they stay correct wherever RefreshDistance
        // moves the transform.
        lineMeshVertices[0] = transform.InverseTransformPoint(TargetA.Target.position);
        if (CurrentDistanceMode == DistanceMode.Targeting)
        {
            lineMeshVertices[1] = transform.InverseTransformPoint(mousePosition);
        }
        else
        {
            lineMeshVertices[1] = transform.InverseTransformPoint(TargetB.Target.position);
        }
        lineMesh.SetVertices(lineMeshVertices);
        lineMesh.RecalculateBounds();
    }

    private void RefreshLineColor()
    {
        lineMeshColors[0] = lineColor;
        lineMeshColors[1] = lineColor;
        lineMesh.SetColors(lineMeshColors);
    }

    public void ToggleVisibility(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    public bool HasTarget(Transform target)
    {
        return TargetA.Target == target || TargetB.Target == target;
    }

    /// <summary>
    /// Order-insensitive: the pair matches whichever way round the targets were set.
    /// </summary>
    public bool HasTargets(Transform targetA, Transform targetB)
    {
        return (TargetA.Target == targetA && TargetB.Target == targetB) || (TargetA.Target == targetB && TargetB.Target == targetA);
    }

    public bool HasActiveTargets()
    {
        return TargetA.Target.gameObject.activeInHierarchy && TargetB.Target.gameObject.activeInHierarchy;
    }
}
