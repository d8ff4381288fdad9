/*
 * Drives the scrollable, searchable list of ground stations in the scene manager and binds each
 * row's button to its station and to shared per-station flags. InstantiateNextItem maps a row
 * position to the station's absolute index in the source list. That index keys the static
 * selection, marker and FOV lists in GroundStationSelectionHeader, so the flags follow the station
 * rather than its row. Each row toggle changes the station, writes its flag and has the header
 * recheck the matching 'all' toggle. The bulk methods act on just the search results while
 * searching and on every station otherwise.
 */
using System;
using System.Collections.Generic;
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

namespace SceneManagement
{
    internal class GroundStationSearchList : UISearchableListBox<GroundStation>, ISceneManagerSearchableList<GroundStation>
    {
        SelectionHeader<GroundStation> header;
        SceneManager manager;
        SearchScene searcher;

        public int ObjectCount => Count();
        /// <summary>
        /// Absolute indices of the stations the list currently shows; the header checks its 'all'
        /// toggles against just these.
        /// </summary>
        public List<int> ObjectIndices => DataSource.GetSourceIndexList();

        public void Initialize(SelectionHeader<GroundStation> header, SceneManager manager, SearchScene searcher)
        {
            this.header = header;
            this.manager = manager;
            this.searcher = searcher;
            // Enables the matched-character highlighting that each row applies through
            // GetSearchResultMatchIndices.
            ToggleSearchHighlighting(true);
        }

        protected override RectTransform InstantiateNextItem(int ItemIndex)
        {
            RectTransform item = base.InstantiateNextItem(ItemIndex);

            SceneObjectButton clonedButton = item.GetComponent<SceneObjectButton>();

            // ItemIndex is only the row position; the flag lists are indexed by this absolute
            // source index instead.
            int absoluteIndex = DataSource.GetSourceIndex(ItemIndex);
            GroundStation station = DataSource.GetSource(absoluteIndex);

            // The other-planet icon is shown for stations not on the same planet;
            // UpdateDifferentPlanetIndicators refreshes it for rows already built.
            clonedButton.TogglePlanetIcon(station.IsNotOnSamePlanet);
            clonedButton.InitializeButtonToReference(station);
            // Restores the button from the shared flag, so a rebuilt row shows the same selection
            // as before.
            clonedButton.SetSelected(GroundStationSelectionHeader.SelectedGroundStations[absoluteIndex]);
            // These callbacks capture absoluteIndex and station, so they act on this station and
            // not on whatever row position it occupies.
            clonedButton.OnSelect = isSelected => ToggleSelected(isSelected, absoluteIndex);
            clonedButton.OnFavouriteSelect = isFavourite => manager.SetFavouriteGroundStation(station, isFavourite);
            clonedButton.OnClick = () => manager.OnButtonClick(clonedButton);
            clonedButton.OnMarkerSelect = isShowing => ToggleGroundStationLabel(isShowing, absoluteIndex, station);
            clonedButton.OnFOVSelect = isShowing => ToggleGroundStationFOV(isShowing, absoluteIndex, station);
            clonedButton.HighlightCharacters(GetSearchResultMatchIndices(absoluteIndex));

            return item;
        }

        /// <summary>
        /// Shows or hides one station's range and cone and records the change. The header then
        /// rechecks whether every listed station shows its FOV.
        /// </summary>
        void ToggleGroundStationFOV(bool isShowing, int absoluteIndex, GroundStation station)
        {
            station.ShowFOVRangeAndCone(isShowing);
            GroundStationSelectionHeader.StationFOVsEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllFOVConesState(isShowing);
        }

        void ToggleGroundStationLabel(bool isShowing, int absoluteIndex, GroundStation station)
        {
            SceneObjectManager.Instance.ToggleMarker(station.Marker, isShowing);
            GroundStationSelectionHeader.StationMarkersEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllMarkersState(isShowing);
        }

        /// <summary>
        /// manager.OnButtonSelect receives the flag list before this entry is written, so it sees
        /// the station's previous value. The counter and header updates run after the write, so
        /// they see the new value.
        /// </summary>
        void ToggleSelected(bool isSelected, int absoluteIndex)
        {
            manager.OnButtonSelect(absoluteIndex, isSelected, GroundStationSelectionHeader.SelectedGroundStations, this);
            GroundStationSelectionHeader.SelectedGroundStations[absoluteIndex] = isSelected;
            manager.UpdateSelectedStationCounter();
            header.UpdateSelectAllState(isSelected);
        }

        /// <summary>
        /// Left empty: row selection reaches the manager through the button callbacks set in
        /// InstantiateNextItem.
        /// </summary>
        protected override void ItemSelected(int ItemIndex, Button ItemButton)
        {
        }

        public void RefreshList()
        {
            RefreshScrollRect();
        }

        /// <summary>
        /// Only rows already built are touched; rows built later get the icon in
        /// InstantiateNextItem.
        /// </summary>
        public void UpdateDifferentPlanetIndicators()
        {
            foreach(GameObject item in GetCurrentListItems()) {
                SceneObjectButton button = item.GetComponent<SceneObjectButton>();
                GroundStation station = button.SceneObject as GroundStation;

                button.TogglePlanetIcon(station.IsNotOnSamePlanet);
            }
        }
        /// <summary>
        /// The button is unlinked before the base class takes the row back.
        /// </summary>
        protected override void ReturnObject(Transform Obj)
        {
            Obj.GetComponent<SceneObjectButton>().Unlink();
            base.ReturnObject(Obj);
        }

        /// <summary>
        /// While searching, only the stations in the search results change; otherwise every flag
        /// does. Visible buttons are not redrawn here; the header calls RefreshList afterwards.
        /// </summary>
        public void SelectAll(bool selectingAll)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(GroundStationSelectionHeader.SelectedGroundStations[index] != selectingAll) {
                        GroundStationSelectionHeader.SelectedGroundStations[index] = selectingAll;
                    }
                }
            } else {
                for(int i = 0; i < GroundStationSelectionHeader.SelectedGroundStations.Count; i++)
                {
                    if (GroundStationSelectionHeader.SelectedGroundStations[i] != selectingAll)
                    {
                        GroundStationSelectionHeader.SelectedGroundStations[i] = selectingAll;
                    }
                }
            }
            manager.UpdateSelectedStationCounter();
        }

        /// <summary>
        /// While searching, each changed station's marker is toggled on its own. Otherwise all
        /// flags are set and the whole ground station marker group is toggled in a single call.
        /// </summary>
        public void ToggleAllMarkers(bool areVisible)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(GroundStationSelectionHeader.StationMarkersEnabled[index] != areVisible) {
                        SceneObjectManager.Instance.ToggleMarker(DataSource.GetSource(index).Marker, areVisible);
                        GroundStationSelectionHeader.StationMarkersEnabled[index] = areVisible;
                    }
                }
            } else {
                for(int i = 0; i < GroundStationSelectionHeader.StationMarkersEnabled.Count; i++) {
                    if(GroundStationSelectionHeader.StationMarkersEnabled[i] != areVisible) {
                        GroundStationSelectionHeader.StationMarkersEnabled[i] = areVisible;
                    }
                }
                SceneObjectManager.Instance.ToggleMarkerGroup(SceneObjectManager.MarkerGroup.GroundStation, areVisible);
            }
        }

        /// <summary>
        /// Limited to the search results while searching, and a station is updated only when its
        /// flag differs from the target, so ShowFOVRangeAndCone runs once per actual change.
        /// </summary>
        public void ToggleAllFOVs(bool areVisible)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(GroundStationSelectionHeader.StationFOVsEnabled[index] != areVisible) {
                        DataSource.GetSource(index).ShowFOVRangeAndCone(areVisible);
                        GroundStationSelectionHeader.StationFOVsEnabled[index] = areVisible;
                    }
                }
            } else {
                for(int i = 0; i < DataSource.SourceListCount; i++) {
                    if(GroundStationSelectionHeader.StationFOVsEnabled[i] != areVisible) {
                        DataSource.GetSource(i).ShowFOVRangeAndCone(areVisible);
                        GroundStationSelectionHeader.StationFOVsEnabled[i] = areVisible;
                    }
                }
            }
        }

        public void ToggleAllOrbitLines(bool areVisible)
        {
            // Do nothing; ground stations don't use lines
        }

        public void Sort(Func<GroundStation, IComparable> sortFunc, bool isSortedDescending)
        {
            SortByProp(sortFunc, isSortedDescending);
        }

        public void UpdateSelectionHeader()
        {
            header.UpdateHeader(GroundStationSelectionHeader.SelectedGroundStations);
        }
    }
}
