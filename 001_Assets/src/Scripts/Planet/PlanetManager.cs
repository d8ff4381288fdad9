using UnityEngine;

/// <summary>
/// Keeps the planets (its children) and the Sun placed around the planet at the scene's origin,
/// hides the other planets in isolated view, and shows or hides Earth's clouds.
/// </summary>
public class PlanetManager : MonoBehaviour
{
    public static PlanetManager Instance;

    [SerializeField] private Transform sun;
    [SerializeField] private GameObject earthClouds;

    private Planet[] planets;
    private Planet isolatedViewPlanet;
    private bool isIsolatedView;

    /// <summary>
    /// The planet left visible in isolated view
    /// </summary>
    public Planet IsolatedViewPlanet
    {
        get => isolatedViewPlanet;
        set
        {
            isolatedViewPlanet = value;
            ShowPlanets();
        }
    }

    private void Awake()
    {
        Instance = this;
        planets = GetComponentsInChildren<Planet>(true);
    }

    private void Start()
    {
        ToggleEarthCloudCover(EVRAFENSettings.ShowEarthCloudCover);
        ToggleIsolatedView(EVRAFENSettings.IsolateSelectedPlanet);
    }

    /// <summary>
    /// Moves the solar system so that the given heliocentric position is at the scene's origin
    /// </summary>
    public void ManagePosition(Vector3 offset)
    {
        for (int i = 0; i < planets.Length; i++)
        {
            planets[i].SolarSystemPosition(offset);
        }
        sun.localPosition = -offset;
    }

    /// <summary>
    /// Shows only the camera's current planet, or all planets
    /// </summary>
    public void ToggleIsolatedView(bool isIsolated)
    {
        isIsolatedView = isIsolated;
        IsolatedViewPlanet = CameraControl.CurrentPlanet != null ? CameraControl.CurrentPlanet : isolatedViewPlanet;
    }

    public void ToggleEarthCloudCover(bool isVisible)
    {
        earthClouds.SetActive(isVisible);
    }

    private void ShowPlanets()
    {
        for (int i = 0; i < planets.Length; i++)
        {
            planets[i].transform.GetChild(0).gameObject.SetActive(!isIsolatedView || planets[i] == isolatedViewPlanet);
        }
    }
}
