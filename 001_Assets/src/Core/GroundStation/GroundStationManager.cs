using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the creation and destruction of Ground Station Objects
/// </summary>
public class GroundStationManager : MonoBehaviour
{
    [SerializeField] private Transform Planets;
    [SerializeField] private GameObject template;

    public ApiGroundStation Api { get; set; }
    public List<GroundStation> GroundStations = new List<GroundStation>();
    public static event Action<GroundStation, bool> AfterGroundStationCreated;
    public static event Action<GroundStation, bool> BeforeGroundStationDeleted;
    public static event Action<bool> AfterGroundStationDeleted;

    public static GroundStationManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        if (Api == null)
        {
            Api = gameObject.AddComponent<ApiGroundStation>();
        }
    }

    /// <summary>
    /// Creates a ground station on its planet's surface from its saved data
    /// </summary>
    /// <param name="data">Ground station data</param>
    /// <param name="updateMacros">True for the last station of a load, as for satellites (no macros are kept here)</param>
    /// <param name="updateOverpasses">Whether overpasses are calculated now, or queued while a scene loads</param>
    public void Load(GSData data, bool updateMacros = true, bool updateOverpasses = true)
    {
        // The station sits on the planet's model, which turns with the planet
        Transform planetModel = Planets.GetChild(data.planet).GetChild(0);
        var go = Instantiate(template, planetModel);
        go.name = data.name;
        var station = go.GetComponent<GroundStation>();

        station.PlanetTransform = planetModel;
        station.ID = data.id;
        station.ApiData = data.apiData;
        station.Favourite = data.favourite;
        station.Lat = data.latitude;
        station.Long = data.longitude;
        station.Altitude = data.altitude;
        station.FOV = data.fov;
        station.MinAzimuth = data.minAzimuth;
        station.MaxAzimuth = data.maxAzimuth;
        station.MinElevation = data.minElevation;
        station.MaxElevation = data.maxElevation;

        station.Initialize(updateOverpasses);
        GroundStations.Add(station);

        go.SetActive(true);
        station.ShowFOVRangeAndCone(data.groundFOVEnabled);

        AfterGroundStationCreated?.Invoke(station, true);
    }

    /// <summary>
    /// Gets the data of every ground station, ready to be saved in a scene
    /// </summary>
    public List<GSData> Save()
    {
        var data = new List<GSData>();
        for (var i = 0; i < GroundStations.Count; i++)
        {
            var json = GroundStations[i].Jsondata;
            json.favourite = GroundStations[i].Favourite;
            json.groundFOVEnabled = GroundStations[i].IsFOVConeEnabled;
            json.apiData = GroundStations[i].ApiData;
            data.Add(json);
        }
        return data;
    }

    /// <summary>
    /// Deletes all of the ground stations. Useful for clearing the environment.
    /// </summary>
    public void DeleteAllGroundStations()
    {
        for (var i = GroundStations.Count - 1; i >= 0; i--)
        {
            DeleteGroundStation(GroundStations[i], i == 0);
        }
    }

    /// <summary>
    /// Deletes a specified ground station
    /// </summary>
    /// <param name="groundStation">Ground station to delete</param>
    public void DeleteGroundStation(GroundStation groundStation, bool shouldRefresh)
    {
        BeforeGroundStationDeleted?.Invoke(groundStation, shouldRefresh);
        GroundStations.Remove(groundStation);
        groundStation.Delete();
        AfterGroundStationDeleted?.Invoke(shouldRefresh);
    }
}
