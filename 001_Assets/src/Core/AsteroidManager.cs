using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Loads the asteroid catalogue when it is first opened, and shows asteroids in the scene or hides them
/// </summary>
public class AsteroidManager : MonoBehaviour
{
    [SerializeField] private GameObject template;
    [SerializeField] private AsteroidPanel asteroidPanel;

    public List<Asteroid> AllAsteroids = new List<Asteroid>();
    // Asteroids shown in the scene
    public List<Asteroid> Whitelist = new List<Asteroid>();
    // Heliocentric position of the scene's origin
    public Vector3 SolarSystemOffset;
    public static event Action<Asteroid, bool> AfterAsteroidCreated;
    public static event Action<Asteroid, bool> BeforeAsteroidDeleted;
    public static event Action<bool> AfterAsteroidDeleted;

    public static AsteroidManager Instance { get; private set; }

    private const string catalogueFile = "DataFiles/Asteroids";
    private readonly WaitForSeconds wait = new WaitForSeconds(0.01f);
    private bool asteroidsLoaded;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        MainCanvas.Instance.ControlPanel.OnAsteroidCatalogueOpened += LoadAsteroids;
    }

    private void LoadAsteroids()
    {
        if (asteroidsLoaded)
        {
            return;
        }

        asteroidsLoaded = true;
        StartCoroutine(Load());
    }

    /// <summary>
    /// Creates a hidden asteroid for each line of the catalogue:
    /// name, semi-major axis (AU), eccentricity, inclination, longitude of the node, argument of perihelion, mean anomaly (deg),
    /// epoch (MJD), daily motion (deg/day), diameter (km)
    /// </summary>
    private IEnumerator Load()
    {
        string[] lines = Resources.Load<TextAsset>(catalogueFile).text.Split('\n');
        double julianDate = JulianDate.Instance.JulianNumber();
        for (int i = 1; i < lines.Length; i++)
        {
            string[] parts = lines[i].Trim().Split(',');
            if (parts.Length < 10)
            {
                continue;
            }

            var go = Instantiate(template, transform);
            go.name = parts[0];
            var asteroid = go.GetComponent<Asteroid>();
            asteroid.AstManager = this;
            asteroid.SemiMajor = Parse(parts[1]);
            asteroid.Ecc = Parse(parts[2]);
            asteroid.Inc = Parse(parts[3]);
            asteroid.LongNode = Parse(parts[4]);
            asteroid.ArgPeri = Parse(parts[5]);
            asteroid.MeanAnomaly = Parse(parts[6]);
            asteroid.EpochMJulDate = Parse(parts[7]);
            asteroid.DailyMotion = Parse(parts[8]);
            asteroid.PeriodYear = 360 / asteroid.DailyMotion / 365.25;
            asteroid.Initialize(julianDate);
            asteroid.SetScale((float)(Parse(parts[9]) * 1000 / 1609.34)); // diameter in miles
            go.SetActive(false);
            AllAsteroids.Add(asteroid);

            asteroidPanel.UpdateProgress(100 * i / (lines.Length - 1));
            yield return wait;
        }

        asteroidPanel.Loaded();
    }

    private static double Parse(string value)
    {
        return double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Shows the asteroid with its orbit in the scene, or hides it if it is shown
    /// </summary>
    public void ShowOrDelete(Asteroid asteroid)
    {
        if (asteroid.orbitAndTracked)
        {
            DeleteAsteroid(asteroid, true);
            return;
        }

        asteroid.ShowAsteroidOrbit();
        asteroid.Marker = SceneObjectManager.Instance.CreateMarker(asteroid.transform, SceneObjectManager.MarkerGroup.Asteroid).GetComponent<SceneObjectMarker>();
        asteroid.Marker.SetText(asteroid.name);
        asteroid.Marker.LeftClickAction = () => MainCanvas.Instance.CameraControl.SetTarget(asteroid.transform);
        asteroid.Marker.RightClickAction = () => MainCanvas.Instance.CameraControl.SecondaryClick(asteroid, true);
        Whitelist.Add(asteroid);
        AfterAsteroidCreated?.Invoke(asteroid, true);
    }

    /// <summary>
    /// Hides all of the shown asteroids. Useful for clearing the environment.
    /// </summary>
    public void DeleteAllAsteroids()
    {
        for (var i = Whitelist.Count - 1; i >= 0; i--)
        {
            DeleteAsteroid(Whitelist[i], i == 0);
        }
    }

    /// <summary>
    /// Removes an asteroid and its orbit from the scene; it stays in the catalogue
    /// </summary>
    public void DeleteAsteroid(Asteroid asteroid, bool shouldRefresh)
    {
        BeforeAsteroidDeleted?.Invoke(asteroid, shouldRefresh);
        Whitelist.Remove(asteroid);
        asteroid.Delete();
        asteroid.gameObject.SetActive(false);
        AfterAsteroidDeleted?.Invoke(shouldRefresh);
    }
}
