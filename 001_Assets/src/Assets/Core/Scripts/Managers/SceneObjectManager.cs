using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class that holds and manages markers that can be seen in the scene
/// </summary>
public class SceneObjectManager : MonoBehaviour
{
    /// <summary>
    /// List of all markers in the scene
    /// </summary>
    private List<SceneObjectMarker> markers = new List<SceneObjectMarker>();

    /// <summary>
    /// Dictionary of markers, its key being the marker group they belong to
    /// </summary>
    private Dictionary<MarkerGroup, List<SceneObjectMarker>> markerGroups;

    /// <summary>
    /// Whether the markers are active in the scene
    /// </summary>
    private bool markersActive = true;

    /// <summary>
    /// Enum for getting different markers
    /// </summary>
    public enum MarkerGroup
    {
        Sun = 1, Planet, Moon, Asteroid, Satellite, GroundStation, Measurement, Misc, Flightpath, SolarPoint, Waypoint, Station, Beacon
    }

    #region Singleton Pattern

    /// <summary>
    /// Singleton instance
    /// </summary>
    private static SceneObjectManager _instance;

    /// <summary>
    /// Singleton instance property
    /// </summary>
    public static SceneObjectManager Instance { get { return _instance; } }

    #endregion

    /// <summary>
    /// Prefab for scene marker
    /// </summary>
    public GameObject SceneObjectMarkerPrefab;
    /// <summary>
    /// Max distance between any active marker and the camera
    /// </summary>
    public float MaxMarkerCameraDistance;
    /// <summary>
    /// Max marker camera distance within the next frame
    /// </summary>
    private float nextMaxMarkerCameraDistance;

    private void Awake()
    {
        InitialiseMarkerGroups();
        MaxMarkerCameraDistance = 1.0f;
        nextMaxMarkerCameraDistance = 1.0f;

        // Singleton check
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }

        // Add marker managing methods to respective listeners
        SatelliteManager.BeforeSatelliteDeleted += (satellite, shouldRefresh) =>
        {
            if (satellite.Marker != null)
            {
                DeleteMarker(satellite.Marker);
            }
        };

        GroundStationManager.BeforeGroundStationDeleted += (groundStation, shouldRefresh) =>
        {
            if (groundStation.Marker != null)
            {
                DeleteMarker(groundStation.Marker);
            }
        };

        AsteroidManager.BeforeAsteroidDeleted += (asteroid, shouldRefresh) =>
        {
            if (asteroid.Marker != null)
            {
                DeleteMarker(asteroid.Marker);
            }
        };
        
        MeasureModeManager.OnMeasurementLineDeleted += (line, shouldRefresh) =>
        {
            if (line.Marker != null)
            {
                DeleteMarker(line.Marker);
            }
        };
    }

    /// <summary>
    /// Initialise the dictionary of makers with the different marker group types
    /// </summary>
    private void InitialiseMarkerGroups()
    {
        markerGroups = new Dictionary<SceneObjectManager.MarkerGroup, List<SceneObjectMarker>>();
        foreach (MarkerGroup markerGroup in System.Enum.GetValues(typeof(MarkerGroup)).Cast<MarkerGroup>())
        {
            markerGroups.Add(markerGroup, new List<SceneObjectMarker>());
        }
    }

    private void LateUpdate()
    {
        if (markersActive)
        {   // update marker positions in the late update to make sure everythings in its correct position (since the position depends on the camera as well)
            for(int i = 0; i < markers.Count; i++)
            {
                if (markers[i].gameObject.activeInHierarchy)
                {
                    // update marker and its distance to camera
                    markers[i].Refresh();
                    nextMaxMarkerCameraDistance = Mathf.Max(markers[i].DistanceToCamera, nextMaxMarkerCameraDistance);
                }
            }
            
            MaxMarkerCameraDistance = nextMaxMarkerCameraDistance;
        }
    }

    /// <summary>
    /// Creates a new marker that will follow the target transform
    /// </summary>
    /// <param name="target">The target transform the marker will follow</param>
    /// <param name="markerGroup">Enum for the specific type of marker</param>
    /// <returns>The spawned marker game object</returns>
    public GameObject CreateMarker(Transform target, MarkerGroup markerGroup)
    {
        GameObject markerGO = Instantiate(SceneObjectMarkerPrefab, target);
        SceneObjectMarker marker = markerGO.GetComponent<SceneObjectMarker>();
        markers.Add(marker);
        markerGroups[markerGroup].Add(marker);
        marker.SetTargetGroup(markerGroup);
        return markerGO;
    }

    /// <summary>
    /// Removes a marker and its associated object from the scene
    /// </summary>
    /// <param name="marker">The marker script to be deleted</param>
    public void DeleteMarker(SceneObjectMarker marker)
    {
        markers.Remove(marker);
        markerGroups[marker.GetTargetType()].Remove(marker);
        Destroy(marker.gameObject);
    }

    /// <summary>
    /// Toggles a specific marker on or off
    /// </summary>
    /// <param name="marker">Given marker</param>
    /// <param name="isActive">True to activate, false to deactivate</param>
    public void ToggleMarker(SceneObjectMarker marker, bool isActive)
    {
        marker.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Toggles all markers belonging to the given group on or off
    /// </summary>
    /// <param name="markerGroup">Target marker group</param>
    /// <param name="isActive">True to activate, false to deactivate</param>
    public void ToggleMarkerGroup(MarkerGroup markerGroup, bool isActive)
    {
        List<SceneObjectMarker> markers = markerGroups[markerGroup];
        for(int i = 0; i < markers.Count; i++)
        {
            markers[i].gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Toggle all markers in the scene on or off
    /// </summary>
    /// <param name="isActive">True to activate, false to deactivate</param>
    public void ToggleAllMarkers(bool isActive)
    {
        markersActive = isActive;

        for (int i = 0; i < markers.Count; i++)
        {
            ToggleMarker(markers[i], markersActive);
        }
    }
}
