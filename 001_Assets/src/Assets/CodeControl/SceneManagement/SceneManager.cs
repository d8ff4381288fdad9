/*
 * Runs the scene manager window. It keeps per-object selection flags in static lists on the
 * satellite, ground station and asteroid selection headers, and rebuilds those lists from the
 * managers' collections when the window opens, or when objects are created or deleted while it is
 * open. It also handles the filter toggles, favourites, range multi-select and bulk deletion. Each
 * selection list is parallel by index to its manager collection: entry i of SelectedSatellites
 * belongs to SatelliteManager.Instance.Satellites[i], and counting, deleting and refreshing all
 * rely on that. Awake wires the lists, headers and sibling components, and Start subscribes to the
 * external events and fetches the control panel. Tab index 0 is asteroids, 1 is ground stations
 * and 2 is satellites.
 */
using EVRAFEN;
using SatInfo;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SceneManagement
{
    /// <summary>
    /// Awake fetches both components with GetComponent and calls Initialize on them, so they must
    /// sit on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(SaveScene), typeof(SearchScene))]
    internal class SceneManager : MonoBehaviour
    {
        /// <summary>
        /// Tint applied to a "selected only" filter toggle's graphic while it is on; it goes back
        /// to white when the toggle is off.
        /// </summary>
        internal static readonly Color ActiveColor = new Color(0f, 0.6f, 1f);

        // Fired after favourite state of an object changes
        public static event UnityAction<Component> OnObjectFavouriteStateToggle;

        /// <summary>
        /// Not serialized, so it is null in Awake unless assigned beforehand, and Awake then falls
        /// back to Singletons.Instance.
        /// </summary>
        [System.NonSerialized] public Singletons Singletons;
        /// <summary>
        /// Filled in Start; the close button listener added in Awake reads this field when clicked,
        /// not when registered.
        /// </summary>
        private ControlPanel controlPanel;

        [Header("UI Elements - Scene Manager")]
        [Tooltip("Scene Manager X button")]
        [SerializeField] private UnityEngine.UI.Button closeSceneManager;
        [SerializeField] private Button deleteSelected;
        [SerializeField] private GameObject selectedCounter;
        [SerializeField] private Toggle filterSelectedSats;
        [SerializeField] private Toggle filterSelectedGroundStations;
        [SerializeField] private Toggle filterSelectedAsteroids;
        [SerializeField] private Toggle filterFavourites;

        [SerializeField] private TextMeshProUGUI satCount;
        [SerializeField] private TextMeshProUGUI groundStationCount;
        [SerializeField] private TextMeshProUGUI asteroidCount;

        /// <summary>
        /// Its ActiveTab and OnTabChanged use the tab order 0 = asteroids, 1 = ground stations, 2 =
        /// satellites.
        /// </summary>
        [SerializeField] private InfoWindow objectLists;
        [SerializeField] private SatSearchList satelliteList;
        private SelectionHeader<Satellite> satelliteHeader;
        [SerializeField] private GroundStationSearchList groundStationList;
        private SelectionHeader<GroundStation> groundStationHeader;
        [SerializeField] private AsteroidSearchList asteroidList;
        private SelectionHeader<Asteroid> asteroidHeader;

        /// <summary>
        /// Cached counts of true entries in each selection list; their sum decides whether
        /// selectedCounter is visible.
        /// </summary>
        private int numSatsSelected = 0;
        private int numGSsSelected = 0;
        private int numAsteroidsSelected = 0;

        /// <summary>
        /// Anchor for range selection. It is cleared on tab change and on every list refresh
        /// because its index refers to a list that may no longer match. While it is null, a
        /// multi-select click selects nothing extra.
        /// </summary>
        private int? lastSelectedIndex = null;

        /// <summary>
        /// True only while DeleteSelectedObjects runs; planet-change events arriving in that span
        /// skip the indicator update.
        /// </summary>
        private bool isDeletingItems = false;

        internal bool IsShowingOnlySelectedSatellites => filterSelectedSats.isOn;
        internal bool IsShowingOnlySelectedGroundStations => filterSelectedGroundStations.isOn;
        internal bool IsShowingOnlySelectedAsteroids => filterSelectedAsteroids.isOn;
        internal bool IsShowingOnlyFavouriteObjects => filterFavourites.isOn;

        private GameObject sceneManagerWindow;

        private SaveScene sceneSaver;
        private SearchScene sceneSearcher;

        void Awake()
        {
            if (Singletons == null)
            {
                Singletons = Singletons.Instance;
            }

            sceneSaver = GetComponent<SaveScene>();
            sceneSearcher = GetComponent<SearchScene>();

            // The first child is the visible window, and its activeSelf is the "window is open"
            // check used by the refresh handlers.
            sceneManagerWindow = transform.GetChild(0).gameObject;

            // Each list's header is expected as the list's first child; the list receives its
            // header, this manager and the searcher.
            satelliteHeader = satelliteList.transform.GetChild(0).GetComponent<SelectionHeader<Satellite>>();
            satelliteList.Initialize(satelliteHeader, this, sceneSearcher);

            groundStationHeader = groundStationList.transform.GetChild(0).GetComponent<SelectionHeader<GroundStation>>();
            groundStationList.Initialize(groundStationHeader, this, sceneSearcher);

            asteroidHeader = asteroidList.transform.GetChild(0).GetComponent<SelectionHeader<Asteroid>>();
            asteroidList.Initialize(asteroidHeader, this, sceneSearcher);

            deleteSelected.onClick.AddListener(DeleteSelectedObjects);

            filterSelectedSats.onValueChanged.AddListener(FilterOnlySelectedSatellites);
            filterSelectedGroundStations.onValueChanged.AddListener(FilterOnlySelectedGroundSites);
            filterSelectedAsteroids.onValueChanged.AddListener(FilterOnlySelectedAsteroids);
            // The favourites filter applies to all three object types, so any change re-filters
            // every list.
            filterFavourites.onValueChanged.AddListener(
                (bool _) =>
                {
                    sceneSearcher.FilterSatellites();
                    sceneSearcher.FilterGroundStations();
                    sceneSearcher.FilterAsteroids();
                });

            // On tab switch the delete button reflects only the new tab's selection count. The
            // anchor is dropped because its index belonged to the previous tab's list.
            objectLists.OnTabChanged += (int activeTab) =>
            {
                deleteSelected.interactable = GetSelectedItems(activeTab) > 0;
                lastSelectedIndex = null;
                sceneSearcher.ChangeTab(activeTab);
            };

            closeSceneManager.onClick.AddListener(() =>
            {
                controlPanel.ToggleMenu(ControlPanel.Menu.SceneManager, false);
            });

            // Both components are initialized after the lists have been wired, and the searcher
            // gets the three lists it filters.
            sceneSaver.Initialize();
            sceneSearcher.Initialize(satelliteList, groundStationList, asteroidList);
        }

        private void Start()
        {
            controlPanel = Singletons.ControlPanel;

            CameraControl.OnPlanetChange += UpdatePlanetIconVisibility;

            // The created object itself is ignored; only the manager's shouldRefresh flag is
            // forwarded.
            SatelliteManager.AfterSatelliteCreated += (Satellite _, bool shouldRefresh) => RefreshSatelliteListIfOpen(shouldRefresh);
            SatelliteManager.AfterSatelliteDeleted += RefreshSatelliteListIfOpen;

            GroundStationManager.AfterGroundStationCreated += (GroundStation _, bool shouldRefresh) => RefreshGroundStationListIfOpen(shouldRefresh);
            GroundStationManager.AfterGroundStationDeleted += RefreshGroundStationListIfOpen;

            AsteroidManager.AfterAsteroidCreated += (Asteroid _, bool shouldRefresh) => RefreshAsteroidListIfOpen(shouldRefresh);
            AsteroidManager.AfterAsteroidDeleted += RefreshAsteroidListIfOpen;

            // Opening favourites from the HUD opens this window and turns the favourites filter
            // on, whose listener then re-filters all lists.
            HudManager.Instance.OnFavouritesOpened += () =>
            {
                controlPanel.ToggleMenu(ControlPanel.Menu.SceneManager, true);
                filterFavourites.isOn = true;
            };

            // On open, the recent scenes and all three lists are rebuilt before the window is
            // shown; on close the window is only hidden.
            controlPanel.OnSceneManagerToggled += (bool isOpen) =>
            {
                if (isOpen)
                {
                    sceneSaver.PopulateRecentScenes();

                    RefreshObjectLists();
                }

                sceneManagerWindow.SetActive(isOpen);
            };
        }

        /// <summary>
        /// Lets the searcher close first, then asks the control panel to close the menu, which
        /// triggers OnSceneManagerToggled(false) if the panel raises it.
        /// </summary>
        internal void Close()
        {
            sceneSearcher.Close();
            controlPanel.ToggleMenu(ControlPanel.Menu.SceneManager, false);
        }

        private void RefreshObjectLists()
        {
            RefreshSatelliteList();
            RefreshGroundStationList();
            RefreshAsteroidList();
        }

        // Fired after they are deleted or created
        private void RefreshSatelliteListIfOpen(bool shouldRefresh = true)
        {
            // While the window is closed nothing is rebuilt, because opening it runs
            // RefreshObjectLists anyway.
            if (sceneManagerWindow.activeSelf && shouldRefresh)
            {
                RefreshSatelliteList();
            }
        }

        private void RefreshGroundStationListIfOpen(bool shouldRefresh = true)
        {
            if (sceneManagerWindow.activeSelf && shouldRefresh)
            {
                RefreshGroundStationList();
            }
        }

        private void RefreshAsteroidListIfOpen(bool shouldRefresh = true)
        {
            if (sceneManagerWindow.activeSelf && shouldRefresh)
            {
                RefreshAsteroidList();
            }
        }

        /// <summary>
        /// Rebuilds the four parallel satellite lists in manager order. Selection starts all false,
        /// while marker, orbit and ground FOV flags are copied from each satellite. For example,
        /// three satellites give SelectedSatellites = [false, false, false] plus three visibility
        /// entries each. The list, header, count and filter are then updated from these fresh
        /// lists.
        /// </summary>
        private void RefreshSatelliteList()
        {
            SatSelectionHeader.SelectedSatellites.Clear();
            SatSelectionHeader.SatMarkersEnabled.Clear();
            SatSelectionHeader.SatLinesEnabled.Clear();
            SatSelectionHeader.SatGroundFOVsEnabled.Clear();

            foreach (Satellite sat in SatelliteManager.Instance.Satellites)
            {
                SatSelectionHeader.SelectedSatellites.Add(false);
                SatSelectionHeader.SatMarkersEnabled.Add(sat.ShowMarker);
                SatSelectionHeader.SatLinesEnabled.Add(sat.ShowOrbit);
                SatSelectionHeader.SatGroundFOVsEnabled.Add(sat.ShowGroundFOV);
            }

            // The manager's collection is passed by ref, so the search list works on the same list
            // the selection flags are indexed against.
            satelliteList.LoadData(ref SatelliteManager.Instance.Satellites);
            satelliteHeader.AssignSearchList(satelliteList);
            satelliteHeader.UpdateHeader(SatSelectionHeader.SelectedSatellites);
            sceneSearcher.RefreshSatCount();
            sceneSearcher.FilterSatellites();

            lastSelectedIndex = null;
            // ResetCounter zeroes all three counts and switches off all three "selected only"
            // toggles, not just the satellite ones.
            ResetCounter();
        }

        private void RefreshGroundStationList()
        {
            GroundStationSelectionHeader.SelectedGroundStations.Clear();
            GroundStationSelectionHeader.StationMarkersEnabled.Clear();
            GroundStationSelectionHeader.StationFOVsEnabled.Clear();

            foreach (GroundStation station in GroundStationManager.Instance.GroundStations)
            {
                GroundStationSelectionHeader.SelectedGroundStations.Add(false);
                GroundStationSelectionHeader.StationMarkersEnabled.Add(station.IsMarkerVisible);
                GroundStationSelectionHeader.StationFOVsEnabled.Add(station.IsFOVConeEnabled);
            }

            groundStationList.LoadData(ref GroundStationManager.Instance.GroundStations);
            groundStationHeader.AssignSearchList(groundStationList);
            groundStationHeader.UpdateHeader(GroundStationSelectionHeader.SelectedGroundStations);
            sceneSearcher.RefreshStationCount();
            sceneSearcher.FilterGroundStations();

            lastSelectedIndex = null;
            ResetCounter();
        }

        private void RefreshAsteroidList()
        {
            AsteroidSelectionHeader.SelectedAsteroids.Clear();
            AsteroidSelectionHeader.AsteroidMarkersEnabled.Clear();
            AsteroidSelectionHeader.AsteroidLinesEnabled.Clear();

            // Asteroid lists follow the manager's Whitelist, so indices here and in deletion refer
            // to Whitelist positions.
            foreach (Asteroid asteroid in AsteroidManager.Instance.Whitelist)
            {
                AsteroidSelectionHeader.SelectedAsteroids.Add(false);
                AsteroidSelectionHeader.AsteroidMarkersEnabled.Add(asteroid.IsMarkerActive);
                AsteroidSelectionHeader.AsteroidLinesEnabled.Add(asteroid.IsOrbitLineActive);
            }

            asteroidList.LoadData(ref AsteroidManager.Instance.Whitelist);
            asteroidHeader.AssignSearchList(asteroidList);
            asteroidHeader.UpdateHeader(AsteroidSelectionHeader.SelectedAsteroids);
            sceneSearcher.RefreshAsteroidCount();
            sceneSearcher.FilterAsteroids();

            lastSelectedIndex = null;
            ResetCounter();
        }

        /// <summary>
        /// Sets the flag and raises OnObjectFavouriteStateToggle with the object. Satellites are
        /// re-filtered only when the favourites filter is on and the object lost its favourite
        /// status, since that is the case where it must leave the filtered view.
        /// </summary>
        public void SetFavouriteSatellite(Satellite sat, bool isFavourite)
        {
            sat.IsFavourite = isFavourite;
            OnObjectFavouriteStateToggle?.Invoke(sat);

            if (IsShowingOnlyFavouriteObjects && !isFavourite) sceneSearcher.FilterSatellites();
        }

        /// <summary>
        /// Same flow as SetFavouriteSatellite, using the station's Favourite flag and the ground
        /// station filter.
        /// </summary>
        public void SetFavouriteGroundStation(GroundStation station, bool isFavourite)
        {
            station.Favourite = isFavourite;
            OnObjectFavouriteStateToggle?.Invoke(station);

            if (IsShowingOnlyFavouriteObjects && !isFavourite) sceneSearcher.FilterGroundStations();
        }

        /// <summary>
        /// Same flow as SetFavouriteSatellite, using the asteroid's Favourite flag and the asteroid
        /// filter.
        /// </summary>
        public void SetFavouriteAsteroid(Asteroid asteroid, bool isFavourite)
        {
            asteroid.Favourite = isFavourite;
            OnObjectFavouriteStateToggle?.Invoke(asteroid);

            if (IsShowingOnlyFavouriteObjects && !isFavourite) sceneSearcher.FilterAsteroids();
        }

        /// <summary>
        /// Only the satellite and ground station lists show different-planet indicators, and
        /// updates are skipped during a bulk delete.
        /// </summary>
        private void UpdatePlanetIconVisibility()
        {
            if (!isDeletingItems)
            {
                satelliteList.UpdateDifferentPlanetIndicators();
                groundStationList.UpdateDifferentPlanetIndicators();
            }
        }

        // Buttons

        internal void OnButtonSelect<T>(int buttonIndex, bool isSelected, List<bool> buttons, ISceneManagerSearchableList<T> objectList)
        {
            // With either multi-select key held, the range from the anchor to this button takes
            // the clicked state, and the list is redrawn to show the changed flags. The anchor
            // stays put, so repeated range clicks extend from the same point. Without the key, the
            // clicked button becomes the new anchor.
            if (HotkeyManager.Instance.Key(HotkeyManager.KeyNames.MultiSelectL) || HotkeyManager.Instance.Key(HotkeyManager.KeyNames.MultiSelectR))
            {
                MultiSelect(buttonIndex, isSelected, buttons);
                objectList.RefreshList();
            }
            else lastSelectedIndex = buttonIndex;
        }

        /// <summary>
        /// The delete button depends only on the active tab's selection, while the counter badge
        /// depends on all three counts.
        /// </summary>
        private void OnObjectSelect()
        {
            int numSelected = numSatsSelected + numGSsSelected + numAsteroidsSelected;
            deleteSelected.interactable = GetSelectedItems(objectLists.ActiveTab) > 0;
            selectedCounter.SetActive(numSelected > 0);
        }

        internal void OnButtonClick(SceneObjectButton button)
        {
            GoToObject(button);
        }

        /// <summary>
        /// Sets the flags between the anchor and the clicked index, excluding the anchor and
        /// including the clicked button. Anchor 2 and click 5 set indices 3, 4 and 5; anchor 5 and
        /// click 2 set 4, 3 and 2. Anchor equal to the click changes nothing. Both indices must be
        /// valid for the buttons list.
        /// </summary>
        private void MultiSelect(int buttonIndex, bool isSelecting, List<bool> buttons)
        {
            if (!lastSelectedIndex.HasValue)
            {
                return;
            }

            int buttonA = lastSelectedIndex.Value;
            int buttonB = buttonIndex;

            if (buttonA < buttonB)
            {
                for (int i = buttonA + 1; i <= buttonB; i++)
                {
                    if (buttons[i] != isSelecting) buttons[i] = isSelecting;
                }
            }
            else
            {
                for (int i = buttonA - 1; i >= buttonB; i--)
                {
                    if (buttons[i] != isSelecting) buttons[i] = isSelecting;
                }
            }
        }

        /// <summary>
        /// Deletes every selected object on the active tab. The selected objects are collected by
        /// index first, and only then deleted, so the index walk does not run over a collection the
        /// deletions may change. The second argument to each delete call is true only for the last
        /// object. An empty selection makes no delete calls.
        /// </summary>
        private void DeleteSelectedObjects()
        {
            // While this is true, UpdatePlanetIconVisibility ignores planet changes raised during
            // the deletions.
            isDeletingItems = true;
            bool deleteActiveTab = true;

            switch (objectLists.ActiveTab)
            {
                case 0:
                    List<Asteroid> selectedAsteroids = new List<Asteroid>();
                    for (int i = 0; i < AsteroidSelectionHeader.SelectedAsteroids.Count; i++)
                    {
                        // Index i of the selection list maps to Whitelist[i], matching how
                        // RefreshAsteroidList built it.
                        if (AsteroidSelectionHeader.SelectedAsteroids[i]) selectedAsteroids.Add(AsteroidManager.Instance.Whitelist[i]);
                    }
                    for (int i = 0; i < selectedAsteroids.Count; i++)
                    {
                        AsteroidManager.Instance.DeleteAsteroid(selectedAsteroids[i], i == selectedAsteroids.Count - 1);
                    }
                    break;
                case 1:
                    List<GroundStation> selectedStations = new List<GroundStation>();
                    for (int i = 0; i < GroundStationSelectionHeader.SelectedGroundStations.Count; i++)
                    {
                        if (GroundStationSelectionHeader.SelectedGroundStations[i]) selectedStations.Add(GroundStationManager.Instance.GroundStations[i]);
                    }
                    for (int i = 0; i < selectedStations.Count; i++)
                    {
                        GroundStationManager.Instance.DeleteGroundStation(selectedStations[i], i == selectedStations.Count - 1);
                    }
                    break;
                case 2:
                    List<Satellite> selectedSats = new List<Satellite>();
                    for (int i = 0; i < SatSelectionHeader.SelectedSatellites.Count; i++)
                    {
                        if (SatSelectionHeader.SelectedSatellites[i]) selectedSats.Add(SatelliteManager.Instance.Satellites[i]);
                    }
                    for (int i = 0; i < selectedSats.Count; i++)
                    {
                        SatelliteManager.Instance.DeleteSatellite(selectedSats[i], i == selectedSats.Count - 1);
                    }
                    break;
                default:
                    Debug.Log("Trying to delete objects from a tab that doesn't exist!");
                    break;
            }

            // Counts are recomputed from the selection flags after the deletions rather than
            // zeroed. UpdateCounter also switches off every "selected only" filter.
            isDeletingItems = false;
            sceneSearcher.RefreshAllCounts();
            UpdateCounter();

            // deleteActiveTab is never set false here, so the delete button always ends up
            // disabled.
            if (deleteActiveTab) deleteSelected.interactable = false;
        }

        private void GoToObject(SceneObjectButton button)
        {
            // Points the camera at the transform of the object behind the clicked button.
            Singletons.CameraControl.SetTarget(button.SceneObject.transform);
        }

        internal void UpdateSelectedSatCounter()
        {
            // Recounts the flags. At zero the "selected only" filter is switched off, and the
            // toggle's listener re-filters when the value actually changes. If some remain and the
            // filter is on, the list is re-filtered so deselected satellites disappear.
            numSatsSelected = GetSelectedSatellites();

            if (numSatsSelected == 0) 
                filterSelectedSats.isOn = false;
            else if (IsShowingOnlySelectedSatellites)
                FilterOnlySelectedSatellites(true);
            satCount.text = numSatsSelected.ToString();
            OnObjectSelect();
        }

        internal void UpdateSelectedStationCounter()
        {
            // Same rules as the satellite counter, applied to the ground station flags and filter.
            numGSsSelected = GetSelectedGroundStations();

            if (numGSsSelected == 0) 
                filterSelectedGroundStations.isOn = false;
            else if (IsShowingOnlySelectedGroundStations)
                FilterOnlySelectedGroundSites(true);

            groundStationCount.text = numGSsSelected.ToString();
            OnObjectSelect();
        }

        internal void UpdateSelectedAsteroidCounter()
        {
            // Same rules as the satellite counter, applied to the asteroid flags and filter.
            numAsteroidsSelected = GetSelectedAsteroids();

            if (numAsteroidsSelected == 0) 
                filterSelectedAsteroids.isOn = false;
            else if (IsShowingOnlySelectedAsteroids)
                FilterOnlySelectedAsteroids(true);

            asteroidCount.text = numAsteroidsSelected.ToString();
            OnObjectSelect();
        }

        private void FilterOnlySelectedSatellites(bool isFiltering)
        {
            // Called both by the toggle's listener and directly by the counter update, so the tint
            // and filtering always follow the passed state.
            filterSelectedSats.targetGraphic.color = isFiltering ? ActiveColor : Color.white;
            sceneSearcher.FilterSatellites();
        }

        private void FilterOnlySelectedGroundSites(bool isFiltering)
        {
            filterSelectedGroundStations.targetGraphic.color = isFiltering ? ActiveColor : Color.white;
            sceneSearcher.FilterGroundStations();
        }

        private void FilterOnlySelectedAsteroids(bool isFiltering)
        {
            filterSelectedAsteroids.targetGraphic.color = isFiltering ? ActiveColor : Color.white;
            sceneSearcher.FilterAsteroids();
        }

        /// <summary>
        /// Recounts all three selections from the flags, after switching off the "selected only"
        /// toggles, whose listeners re-filter when they change.
        /// </summary>
        private void UpdateCounter()
        {
            filterSelectedSats.isOn = false;
            filterSelectedGroundStations.isOn = false;
            filterSelectedAsteroids.isOn = false;

            numSatsSelected = GetSelectedSatellites();
            numGSsSelected = GetSelectedGroundStations();
            numAsteroidsSelected = GetSelectedAsteroids();

            satCount.text = numSatsSelected.ToString();
            groundStationCount.text = numGSsSelected.ToString();
            asteroidCount.text = numAsteroidsSelected.ToString();

            // Only hides the badge when nothing is selected; it never shows it.
            if (numSatsSelected + numGSsSelected + numAsteroidsSelected == 0) selectedCounter.SetActive(false);
        }

        /// <summary>
        /// Unlike UpdateCounter, this assumes the selection lists were just rebuilt all false and
        /// sets every count to zero without counting.
        /// </summary>
        private void ResetCounter()
        {
            selectedCounter.SetActive(false);
            filterSelectedSats.isOn = false;
            filterSelectedGroundStations.isOn = false;
            filterSelectedAsteroids.isOn = false;
            numSatsSelected = 0;
            numGSsSelected = 0;
            numAsteroidsSelected = 0;
            satCount.text = numSatsSelected.ToString();
            groundStationCount.text = numGSsSelected.ToString();
            asteroidCount.text = numAsteroidsSelected.ToString();
        }

        /// <summary>
        /// Maps a tab index to its selection count; an unknown tab counts as zero, which keeps the
        /// delete button disabled.
        /// </summary>
        private int GetSelectedItems(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    return GetSelectedAsteroids();
                case 1:
                    return GetSelectedGroundStations();
                case 2:
                    return GetSelectedSatellites();
            }
            return 0;
        }

        /// <summary>
        /// Counts the true entries; an empty list gives zero.
        /// </summary>
        private int GetSelectedSatellites()
        {
            int amt = 0;
            for (int i = 0; i < SatSelectionHeader.SelectedSatellites.Count; i++)
            {
                if (SatSelectionHeader.SelectedSatellites[i]) amt++;
            }
            return amt;
        }

        private int GetSelectedGroundStations()
        {
            int amt = 0;
            for (int i = 0; i < GroundStationSelectionHeader.SelectedGroundStations.Count; i++)
            {
                if (GroundStationSelectionHeader.SelectedGroundStations[i]) amt++;
            }
            return amt;
        }

        private int GetSelectedAsteroids()
        {
            int amt = 0;
            for (int i = 0; i < AsteroidSelectionHeader.SelectedAsteroids.Count; i++)
            {
                if (AsteroidSelectionHeader.SelectedAsteroids[i]) amt++;
            }
            return amt;
        }
    }
}
