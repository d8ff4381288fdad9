/*
 * Runs the search-and-filter panel for three object lists: satellites, ground stations and
 * asteroids. Initialize must run first. It stores the lists and wires the panel toggle, search
 * bars, type toggles and range inputs so that each edit re-runs the matching filter. Each filter
 * hands a predicate to its list's FilterItems, records which characters matched for highlighting,
 * then updates the list's selection header and the result-count label. Satellites also get type
 * toggles, a GEO longitude window and min/max Keplerian ranges, parsed into orbitalElementsRanges
 * on each run, while ChangeTab shows only one tab's search bar and filter container.
 */
using System;
using EVRAFEN.Utilities;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace SceneManagement
{
    /// <summary>
    /// The SceneManager is fetched with GetComponent in Initialize and read by every filter, so it
    /// must sit on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(SceneManager))]
    internal class SearchScene : MonoBehaviour
    {
        // Search-and-Filter Panel Data
        [Header("UI Elements - Search and Filter")]
        [SerializeField]
        private Toggle enableSearch;
        [SerializeField]
        private LayoutElement windowLayout;
        [SerializeField]
        private GameObject searchPanel;
        [Tooltip("GameObject holding all items used for filtering satellites.")]
        [SerializeField]
        private GameObject satelliteSearchContainer;
        [Tooltip("GameObject holding all items used for filtering ground stations.")]
        [SerializeField]
        private GameObject groundStationSearchContainer;
        [Tooltip("GameObject holding all items used for filtering asteroids.")]
        [SerializeField]
        private GameObject asteroidSearchContainer;
        [SerializeField]
        private UISearchbar searchSatellites;
        [SerializeField]
        private UISearchbar searchGroundStations;
        [SerializeField]
        private UISearchbar searchAsteroids;
        [SerializeField]
        private Toggle filterPayload;
        [SerializeField]
        private Toggle filterRocketBody;
        [SerializeField]
        private Toggle filterDebris;
        [SerializeField]
        private Toggle filterOther;
        [SerializeField]
        private Toggle filterGEOLongitude;
        [SerializeField]
        private Toggle filterKeplerian;
        /// <summary>
        /// FilterSatellites reads element 0 as the start longitude and element 1 as the end, so at
        /// least two fields are needed.
        /// </summary>
        [SerializeField]
        private TMP_InputField[] longitudeInputs;
        /// <summary>
        /// Read in pairs, with even indices as minimums and odd indices as maximums. Pair i/2 maps
        /// to semi-major axis, eccentricity and inclination in turn, so more than six fields would
        /// index past the three elements.
        /// </summary>
        [SerializeField]
        private TMP_InputField[] keplerianInputs;
        [SerializeField]
        private TextMeshProUGUI satelliteResultsCount;
        [SerializeField]
        private TextMeshProUGUI groundStationResultsCount;
        [SerializeField]
        private TextMeshProUGUI asteroidResultsCount;
        private SatSearchList satList;
        private GroundStationSearchList stationList;
        private AsteroidSearchList asteroidList;
        
        /// <summary>
        /// Values assigned to windowLayout.preferredWidth when the search panel is shown or hidden.
        /// </summary>
        private const int PaneOpenWidth = 1155, PaneClosedWidth = 800;
        
        private SceneManager sceneManager;

        /// <summary>
        /// Sized to match keplerianInputs in Initialize and refilled by every FilterSatellites run
        /// while the Keplerian toggle is on. When the toggle is off the stale values are kept but
        /// never read.
        /// </summary>
        private double[] orbitalElementsRanges;

        /// <summary>
        /// True if any of the three search bars holds text, whichever tab is currently visible.
        /// </summary>
        internal bool IsSearching => !string.IsNullOrEmpty(searchSatellites.text) || !string.IsNullOrEmpty(searchGroundStations.text) || !string.IsNullOrEmpty(searchAsteroids.text);

        /// <summary>
        /// Each call adds another set of listeners, so a second call would make every edit run its
        /// filter one more time.
        /// </summary>
        internal void Initialize(SatSearchList satSearchList, GroundStationSearchList stationSearchList, AsteroidSearchList asteroidSearchList)
        {
            sceneManager = GetComponent<SceneManager>();
            satList = satSearchList;
            stationList = stationSearchList;
            asteroidList = asteroidSearchList;

            // Opening or closing the panel also rewrites all three count labels from the lists'
            // current ObjectCount.
            enableSearch.onValueChanged.AddListener(isEnablingSearch =>
            {
                searchPanel.SetActive(isEnablingSearch);
                windowLayout.preferredWidth = isEnablingSearch ? PaneOpenWidth : PaneClosedWidth;
                enableSearch.targetGraphic.color = isEnablingSearch ? SceneManager.ActiveColor : Color.white;
                satelliteResultsCount.text = $"{satList.ObjectCount} {GetObjectNoun(satList.ObjectCount)}";
                groundStationResultsCount.text = $"{stationList.ObjectCount} {GetObjectNoun(stationList.ObjectCount)}";
                asteroidResultsCount.text = $"{asteroidList.ObjectCount} {GetObjectNoun(asteroidList.ObjectCount)}";
            });

            // The toggle's new state is ignored. Any type or orbital toggle change re-runs the
            // satellite filter from the full list using the current search text.
            void FilterByType(bool c) => FilterSatellites();
            searchSatellites.onValueChanged.AddListener(FilterSatellites);
            searchGroundStations.onValueChanged.AddListener(FilterGroundStations);
            searchAsteroids.onValueChanged.AddListener(FilterAsteroids);
            filterPayload.onValueChanged.AddListener(FilterByType);
            filterRocketBody.onValueChanged.AddListener(FilterByType);
            filterDebris.onValueChanged.AddListener(FilterByType);
            filterOther.onValueChanged.AddListener(FilterByType);
            filterGEOLongitude.onValueChanged.AddListener(FilterByType);
            filterKeplerian.onValueChanged.AddListener(FilterByType);
            
            // Allocated before the range listeners are attached, because FilterSatellites writes
            // into it by index.
            orbitalElementsRanges = new double[keplerianInputs.Length];
            
            for (int i = 0; i < longitudeInputs.Length; i++)
            {
                AttachLongitudeListener(longitudeInputs[i]);
            }
            
            for (int i = 0; i < keplerianInputs.Length; i++)
            {
                AttachDoubleRangeListener(keplerianInputs[i]);
            }
        }

        /// <summary>
        /// Setting isOn to false fires the enableSearch listener whenever the toggle was on, which
        /// hides the panel, narrows the window and resets the toggle colour.
        /// </summary>
        internal void Close() => enableSearch.isOn = false;

        /// <summary>
        /// Index 0 shows asteroids, 1 ground stations and 2 satellites. Any other index leaves
        /// every bar and container as it was.
        /// </summary>
        internal void ChangeTab(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    searchSatellites.gameObject.SetActive(false);
                    searchGroundStations.gameObject.SetActive(false);
                    searchAsteroids.gameObject.SetActive(true);
                    
                    satelliteSearchContainer.SetActive(false);
                    groundStationSearchContainer.SetActive(false);
                    asteroidSearchContainer.SetActive(true);
                    break;
                case 1:
                    searchSatellites.gameObject.SetActive(false);
                    searchGroundStations.gameObject.SetActive(true);
                    searchAsteroids.gameObject.SetActive(false);
                    
                    satelliteSearchContainer.SetActive(false);
                    groundStationSearchContainer.SetActive(true);
                    asteroidSearchContainer.SetActive(false);
                    break;
                case 2:
                    searchSatellites.gameObject.SetActive(true);
                    searchGroundStations.gameObject.SetActive(false);
                    searchAsteroids.gameObject.SetActive(false);
                    
                    satelliteSearchContainer.SetActive(true);
                    groundStationSearchContainer.SetActive(false);
                    asteroidSearchContainer.SetActive(false);
                    break;
            }
        }
        
        /// <summary>
        /// Filtering re-runs only for empty text, which removes that bound, or for parsable text.
        /// Other text leaves the previous results in place until some other change triggers a
        /// filter.
        /// </summary>
        private void AttachDoubleRangeListener(TMP_InputField inputField)
        {
            inputField.onEndEdit.AddListener(query =>
            {
                if (string.IsNullOrEmpty(query) || double.TryParse(query, out _))
                {
                    FilterSatellites();
                }
            });
        }

        /// <summary>
        /// Longitudes above 180 are wrapped into the negative range before filtering, so 200
        /// becomes -160. The field is rewritten first so FilterSatellites parses the wrapped value.
        /// Unparsable text still re-runs the filter, and because that bound then becomes NaN, the
        /// longitude window is switched off.
        /// </summary>
        private void AttachLongitudeListener(TMP_InputField inputField)
        {
            inputField.onEndEdit.AddListener(query =>
            {
                if (string.IsNullOrEmpty(query))
                {
                    FilterSatellites();
                    return;
                }
                
                if (double.TryParse(query, out double longitude) && longitude > 180)
                {
                    inputField.text = $"{longitude - 360}";
                }

                FilterSatellites();
            });
        }

        private string GetObjectNoun(int numObjects) => numObjects == 1 ? "object" : "objects";

        /// <summary>
        /// Update satellite search results based on search query or filters.
        /// </summary>
        /// <param name="query">The query to filter by</param>
        /// <param name="isCumulative">Whether a new search should restart filtering from whole list or filter upon existing search results.</param>
        private void FilterSatellites(string query, bool isCumulative = false)
        {               
            // NaN marks a missing bound. IsLongitudeFilterValid turns the window on only when both
            // bounds parsed.
            double longitudeStart = double.NaN, longitudeEnd = double.NaN;
            if (filterGEOLongitude.isOn)
            {
                longitudeStart = double.TryParse(longitudeInputs[0].text, out longitudeStart) ? longitudeStart : double.NaN;
                longitudeEnd = double.TryParse(longitudeInputs[1].text, out longitudeEnd) ? longitudeEnd : double.NaN;
            }
                  
            if (filterKeplerian.isOn)
            {
                for (int i = 0; i < keplerianInputs.Length; i++)
                {
                    if (!double.TryParse(keplerianInputs[i].text, out orbitalElementsRanges[i]))
                    {
                        // An empty or unparsable field gets the widest possible bound:
                        // double.MinValue for a minimum slot and double.MaxValue for a maximum.
                        // That element then excludes nothing on that side.
                        orbitalElementsRanges[i] = i % 2 == 0 ? double.MinValue : double.MaxValue;
                    }
                }
            }
     

            // A bulk query always restarts from the whole list, even if the caller asked for
            // cumulative filtering.
            if (StringFilter.IsBulkQuery(query)) isCumulative = false;
                   
            satList.FilterItems(sat =>
            {
                // noradIndices remains null when either name match succeeds, because the NORAD
                // call is short-circuited. It is set only when the NORAD ID produced the match,
                // and the highlight step below relies on this.
                bool[] nameIndices, noradIndices = null;

                // Object Type Checks
                bool isPayload = ApiSatellite.IsSameTleType(ApiSatellite.TleType.Payload, sat.ObjectType);
                bool isRObody = ApiSatellite.IsSameTleType(ApiSatellite.TleType.RocketBody, sat.ObjectType);
                bool isDebris = ApiSatellite.IsSameTleType(ApiSatellite.TleType.Debris, sat.ObjectType);
                // Anything that is not a payload, rocket body or debris counts as other, as does
                // any object of type Tba.
                bool isOther = ApiSatellite.IsSameTleType(ApiSatellite.TleType.Tba, sat.ObjectType) || !(isPayload || isRObody || isDebris);

                // Search Query and Type Filters
                bool isBasicMatch = (StringFilter.FuzzyMatch(sat.Name, query, out nameIndices) || StringFilter.FuzzyMatchBulkQueries(sat.Name, query, out nameIndices) || StringFilter.FuzzyMatchBulkQueries(sat.NoradID, query, out noradIndices)) && ((filterPayload.isOn && isPayload) || (filterRocketBody.isOn && isRObody) || (filterDebris.isOn && isDebris) || (filterOther.isOn && isOther));

                // Orbital Filters
                if (isBasicMatch && IsLongitudeFilterValid(longitudeStart, longitudeEnd))
                {
                    // While the longitude window is active, non-GEO satellites are always
                    // excluded.
                    if (sat.IsGEO())
                    {
                        // Computes the current sub-point so that Longitude is fresh. This also
                        // moves the mini map's satellite icon, which is restored after filtering.
                        sat.SubPoint();
                        double satLongitude = sat.Longitude;
                        // A window with end below start wraps across ±180. With start 170 and end
                        // -170, a longitude of 175 passes through the second branch while 0 fails
                        // both.
                        if (satLongitude >= longitudeStart && satLongitude <= longitudeEnd) 
                            isBasicMatch = true;
                        else
                            isBasicMatch = longitudeEnd < longitudeStart && (satLongitude >= longitudeStart || satLongitude <= longitudeEnd);
                    }
                    else
                    {
                        isBasicMatch = false;
                    }
                }    
                    
                if (isBasicMatch && filterKeplerian.isOn)                
                {
                    // Refreshes the satellite's elements before they are compared with the ranges.
                    sat.UpdateElements();
                    double[] keplerian = { sat.SemiMajor, sat.Eccentricity, sat.Inclination };
                    
                    for (int i = 0; i < orbitalElementsRanges.Length; i++)
                    {
                        var elem = keplerian[i / 2];
                        // With a semi-major range of 7000 to 8000, a satellite at 7500 passes both
                        // checks, while one at 6900 fails the even-index minimum check and stops
                        // the loop.
                        if ((i % 2 == 0 && elem < orbitalElementsRanges[i]) || (i % 2 == 1 && elem > orbitalElementsRanges[i]))
                        {
                            isBasicMatch = false;
                            break;
                        }
                    }
                }
                
                // Selection Filter
                int satId = SatelliteManager.Instance.Satellites.IndexOf(sat);
                // satId is the satellite's position in SatelliteManager's list, and the same index
                // is used for the selection flags and the match indices.
                bool selectionMatch = !sceneManager.IsShowingOnlySelectedSatellites || SatSelectionHeader.SelectedSatellites[satId];
                bool favouriteMatch = !sceneManager.IsShowingOnlyFavouriteObjects || sat.IsFavourite;
                var isMatch = isBasicMatch && selectionMatch && favouriteMatch;
                
                if (isMatch)
                {
                    bool[] indices;
                    // For a name match the highlight array covers just the name. For a NORAD match
                    // the array spans the name followed by the ID, and the NORAD flags are copied
                    // after the name's length so that the name part stays all false.
                    if (noradIndices == null)
                    {
                        indices = new bool[sat.Name.Length];
                        // Array.CopyTo throws if nameIndices is longer than the name, so the match
                        // indices must not exceed the name's length.
                        nameIndices.CopyTo(indices, 0);
                    }
                    else
                    {
                        indices = new bool[sat.Name.Length + sat.NoradID.Length];
                        noradIndices.CopyTo(indices, sat.Name.Length);
                    }
                    satList.SetSearchResultMatchIndices(satId, indices);
                }
         
                return isMatch;
            }, isCumulative);

            // The sub-points worked out above moved the mini map's satellite icon: back to the targeted satellite's, or hidden
            if (filterGEOLongitude.isOn)
            {
                // Recomputing the targeted satellite's sub-point moves the icon back to it. With
                // no target, the trace points are hidden instead.
                if (CameraControl.SatTarget != null)
                {
                    CameraControl.SatTarget.SubPoint();
                }
                else
                {
                    GroundTrace.Instance.HideTracePoints();
                }
            }
            
            // The header and count are updated after FilterItems so that they reflect the new
            // result set.
            satList.UpdateSelectionHeader();
            RefreshObjectCount(satList.ObjectCount, satelliteResultsCount);
        }

        /// <summary>
        /// Used by the listeners and by outside callers, and always filters the whole list with the
        /// current satellite search text.
        /// </summary>
        internal void FilterSatellites() => FilterSatellites(query: searchSatellites.text);

        /// <summary>
        /// Ground stations are matched on name only, combined with the selected-only and
        /// favourites-only view modes.
        /// </summary>
        private void FilterGroundStations(string query, bool isCumulative = false)
        {
            stationList.FilterItems(station => 
            {
                bool isMatch = StringFilter.FuzzyMatch(station.Name, query, out var indices);

                // The station's index in GroundStationManager's list picks its selection flag and
                // its highlight slot.
                int stationId = GroundStationManager.Instance.GroundStations.IndexOf(station);
                bool selectionMatch = !sceneManager.IsShowingOnlySelectedGroundStations || GroundStationSelectionHeader.SelectedGroundStations[stationId];
                bool favouriteMatch = !sceneManager.IsShowingOnlyFavouriteObjects || station.Favourite;
                var result = isMatch && selectionMatch && favouriteMatch;
                if (result) 
                    stationList.SetSearchResultMatchIndices(stationId, indices);

                return result;
            }, isCumulative);
            
            stationList.UpdateSelectionHeader();
            RefreshObjectCount(stationList.ObjectCount, groundStationResultsCount);
        }

        internal void FilterGroundStations() => FilterGroundStations(query: searchGroundStations.text);

        private void FilterAsteroids(string query, bool isCumulative = false)
        {
            asteroidList.FilterItems(asteroid => 
            {
                bool isMatch = StringFilter.FuzzyMatch(asteroid.name, query, out var indices);

                // Asteroid indices come from AsteroidManager's Whitelist, so selection flags and
                // highlights follow the whitelist's order.
                int asteroidId = AsteroidManager.Instance.Whitelist.IndexOf(asteroid);
                bool selectionMatch = !sceneManager.IsShowingOnlySelectedAsteroids || AsteroidSelectionHeader.SelectedAsteroids[asteroidId];
                bool favouriteMatch = !sceneManager.IsShowingOnlyFavouriteObjects || asteroid.Favourite;
                var result = isMatch && selectionMatch && favouriteMatch;
                if (result)
                    asteroidList.SetSearchResultMatchIndices(asteroidId, indices);

                return result;
            }, isCumulative);
            
            asteroidList.UpdateSelectionHeader();
            RefreshObjectCount(asteroidList.ObjectCount, asteroidResultsCount);
        }

        internal void FilterAsteroids() => FilterAsteroids(query: searchAsteroids.text);

        /// <summary>
        /// Rewrites the three labels from the lists' current counts without filtering again.
        /// </summary>
        internal void RefreshAllCounts()
        {
            RefreshObjectCount(satList.ObjectCount, satelliteResultsCount);
            RefreshObjectCount(stationList.ObjectCount, groundStationResultsCount);            
            RefreshObjectCount(asteroidList.ObjectCount, asteroidResultsCount);
        }

        internal void RefreshSatCount() => RefreshObjectCount(satList.ObjectCount, satelliteResultsCount);

        internal void RefreshStationCount() => RefreshObjectCount(stationList.ObjectCount, groundStationResultsCount);
        
        internal void RefreshAsteroidCount() => RefreshObjectCount(asteroidList.ObjectCount, asteroidResultsCount);

        /// <summary>
        /// For example, 1 gives "1 object", while 0 or 2 gives "0 objects" or "2 objects".
        /// </summary>
        private void RefreshObjectCount(int filteredObjectCount, TextMeshProUGUI resultsCount) => resultsCount.text = $"{filteredObjectCount} {GetObjectNoun(numObjects: filteredObjectCount)}";

        /// <summary>
        /// Both bounds are required, so a single filled field switches the whole window off rather
        /// than leaving it half-open.
        /// </summary>
        private bool IsLongitudeFilterValid(double startLongitude, double endLongitude) => filterGEOLongitude.isOn && !double.IsNaN(startLongitude) && !double.IsNaN(endLongitude);
    }
}
