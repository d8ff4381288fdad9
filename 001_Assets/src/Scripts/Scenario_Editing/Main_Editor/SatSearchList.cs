/*
 * Drives the scrollable, searchable satellite list in the scene manager and binds each row's
 * button to its satellite and to the static flag lists in SatSelectionHeader. InstantiateNextItem
 * turns the row position into the satellite's absolute source index. That index keys the
 * selection, marker, orbit line and ground FOV flags. Each row toggle changes the satellite,
 * records the flag and has the header recheck its 'all' toggle. The bulk methods apply a state to
 * just the search results during a search and to every satellite otherwise. Initialize has to run
 * before rows are built, because the callbacks use the header, manager and searcher.
 */
using System;
using System.Collections.Generic;
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

namespace SceneManagement
{
    internal class SatSearchList : UISearchableListBox<Satellite>, ISceneManagerSearchableList<Satellite>
    {
        SelectionHeader<Satellite> header;
        SceneManager manager;
        SearchScene searcher;

        public int ObjectCount => Count();
        /// <summary>
        /// Absolute indices of the satellites the list currently shows; the header checks its 'all'
        /// toggles against these.
        /// </summary>
        public List<int> ObjectIndices => DataSource.GetSourceIndexList();

        public void Initialize(SelectionHeader<Satellite> header, SceneManager manager, SearchScene searcher)
        {
            this.header = header;
            this.manager = manager;
            this.searcher = searcher;
            // Enables the character highlighting that each row gets from
            // GetSearchResultMatchIndices.
            ToggleSearchHighlighting(true);
        }

        protected override RectTransform InstantiateNextItem(int ItemIndex)
        {
            RectTransform item = base.InstantiateNextItem(ItemIndex);

            SceneObjectButton clonedButton = item.GetComponent<SceneObjectButton>();

            // The flag lists are indexed by this absolute index, not by ItemIndex, which is only
            // the row position.
            int absoluteIndex = DataSource.GetSourceIndex(ItemIndex);
            Satellite sat = DataSource.GetSource(absoluteIndex);

            // The other-planet icon shows when the satellite is not on the selected planet.
            clonedButton.TogglePlanetIcon(!sat.IsOnSelectedPlanet);
            clonedButton.InitializeButtonToReference(sat);
            // Restores the row's selection from the shared flag, so a rebuilt row looks as it did
            // before.
            clonedButton.SetSelected(SatSelectionHeader.SelectedSatellites[absoluteIndex]);
            // Each callback captures this row's absoluteIndex and satellite.
            clonedButton.OnSelect = isSelected => ToggleSelected(isSelected, absoluteIndex);
            clonedButton.OnFavouriteSelect = isFavourite => manager.SetFavouriteSatellite(sat, isFavourite);
            clonedButton.OnClick = () => manager.OnButtonClick(clonedButton);
            clonedButton.OnMarkerSelect = isShowing => ToggleSatelliteMarker(isShowing, absoluteIndex, sat);
            clonedButton.OnLineSelect = isShowing => ToggleSatelliteOrbitLine(isShowing, absoluteIndex, sat);
            clonedButton.OnFOVSelect = isShowing => ToggleSatelliteGroundFOV(isShowing, absoluteIndex, sat);
            clonedButton.HighlightCharacters(GetSearchResultMatchIndices(absoluteIndex));

            return item;
        }

        /// <summary>
        /// Toggles one satellite's ground FOV and records it. The header then rechecks whether
        /// every listed satellite shows its FOV.
        /// </summary>
        void ToggleSatelliteGroundFOV(bool isShowing, int absoluteIndex, Satellite sat)
        {
            sat.ToggleGroundFOV(isShowing);
            SatSelectionHeader.SatGroundFOVsEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllFOVConesState(isShowing);
        }

        void ToggleSatelliteMarker(bool isShowing, int absoluteIndex, Satellite sat)
        {
            // The camera's target satellite keeps its marker text as it is, but its ShowMarker and
            // flag are still updated.
            if(CameraControl.SatTarget != sat) {
                sat.ToggleMarkerText(isShowing);
            }
            sat.ShowMarker = isShowing;
            SatSelectionHeader.SatMarkersEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllMarkersState(isShowing);
        }

        /// <summary>
        /// Shows or hides one orbit line and records it; the header then rechecks its 'show all
        /// lines' toggle.
        /// </summary>
        void ToggleSatelliteOrbitLine(bool isShowing, int absoluteIndex, Satellite sat)
        {
            sat.ActivateOrbitLine(isShowing);
            SatSelectionHeader.SatLinesEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllOrbitLinesState(isShowing);
        }

        void ToggleSelected(bool isSelected, int absoluteIndex)
        {
            // The manager receives the flag list before this entry is written, so it sees the
            // previous value. The counter and header updates run after the write and see the new
            // one.
            manager.OnButtonSelect(absoluteIndex, isSelected, SatSelectionHeader.SelectedSatellites, this);
            SatSelectionHeader.SelectedSatellites[absoluteIndex] = isSelected;
            manager.UpdateSelectedSatCounter();
            header.UpdateSelectAllState(isSelected);
        }

        /// <summary>
        /// Left empty: selection goes through the button callbacks set in InstantiateNextItem.
        /// </summary>
        protected override void ItemSelected(int ItemIndex, Button ItemButton)
        {
        }

        public void RefreshList()
        {
            RefreshScrollRect();
        }

        /// <summary>
        /// Only rows already built are updated; later rows get the icon in InstantiateNextItem.
        /// </summary>
        public void UpdateDifferentPlanetIndicators()
        {
            foreach(GameObject item in GetCurrentListItems()) {
                SceneObjectButton button = item.GetComponent<SceneObjectButton>();
                Satellite satellite = button.SceneObject as Satellite;

                button.TogglePlanetIcon(!satellite.IsOnSelectedPlanet);
            }
        }

        protected override void ReturnObject(Transform Obj)
        {
            // Unlinks the button before the base class takes the row back.
            Obj.GetComponent<SceneObjectButton>().Unlink();
            base.ReturnObject(Obj);
        }

        /// <summary>
        /// During a search only the listed satellites change; otherwise every flag does. The
        /// buttons are redrawn by the header's RefreshList call after this.
        /// </summary>
        public void SelectAll(bool selectingAll)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(SatSelectionHeader.SelectedSatellites[index] != selectingAll) {
                        SatSelectionHeader.SelectedSatellites[index] = selectingAll;
                    }
                }
            } else {
                for(int i = 0; i < SatSelectionHeader.SelectedSatellites.Count; i++) {
                    if(SatSelectionHeader.SelectedSatellites[i] != selectingAll) {
                        SatSelectionHeader.SelectedSatellites[i] = selectingAll;
                    }
                }
            }
            manager.UpdateSelectedSatCounter();
        }

        public void ToggleAllMarkers(bool areVisible)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(SatSelectionHeader.SatMarkersEnabled[index] != areVisible) {
                        DataSource.GetSource(index).ShowMarker = areVisible;
                        SatSelectionHeader.SatMarkersEnabled[index] = areVisible;
                        DataSource.GetSource(index).ToggleMarkerText(areVisible);
                    }
                }
            } else {
                // Outside a search every satellite in the source list is checked, and only those
                // whose flag differs are changed.
                for(int i = 0; i < DataSource.SourceListCount; i++) {
                    if(SatSelectionHeader.SatMarkersEnabled[i] != areVisible) {
                        DataSource.GetSource(i).ShowMarker = areVisible;
                        SatSelectionHeader.SatMarkersEnabled[i] = areVisible;
                        // Marker text of the camera's target satellite is left untouched here.
                        if(DataSource.GetSource(i) != CameraControl.SatTarget) {
                            DataSource.GetSource(i).ToggleMarkerText(areVisible);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the other bulk toggles: only search results change while
        /// searching, and only satellites whose flag differs are touched.
        /// </summary>
        public void ToggleAllFOVs(bool areVisible)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(SatSelectionHeader.SatGroundFOVsEnabled[index] != areVisible) {
                        DataSource.GetSource(index).ToggleGroundFOV(areVisible);
                        SatSelectionHeader.SatGroundFOVsEnabled[index] = areVisible;
                    }
                }
            } else {
                for(int i = 0; i < DataSource.SourceListCount; i++) {
                    if(SatSelectionHeader.SatGroundFOVsEnabled[i] != areVisible) {
                        DataSource.GetSource(i).ToggleGroundFOV(areVisible);
                        SatSelectionHeader.SatGroundFOVsEnabled[i] = areVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Turns orbit lines on or off, limited to the search results while searching.
        /// ActivateOrbitLine runs only for satellites whose flag differs from the target.
        /// </summary>
        public void ToggleAllOrbitLines(bool areVisible)
        {
            if(searcher.IsSearching) {
                foreach(int index in DataSource.GetSourceIndexList()) {
                    if(SatSelectionHeader.SatLinesEnabled[index] != areVisible) {
                        DataSource.GetSource(index).ActivateOrbitLine(areVisible);
                        SatSelectionHeader.SatLinesEnabled[index] = areVisible;
                    }
                }
            } else {
                for(int i = 0; i < DataSource.SourceListCount; i++) {
                    if(SatSelectionHeader.SatLinesEnabled[i] != areVisible) {
                        DataSource.GetSource(i).ActivateOrbitLine(areVisible);
                        SatSelectionHeader.SatLinesEnabled[i] = areVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Sorting goes through SortByProp, using the key supplied by the header.
        /// </summary>
        public void Sort(Func<Satellite, IComparable> sortFunc, bool isSortedDescending)
        {
            SortByProp(sortFunc, isSortedDescending);
        }

        public void UpdateSelectionHeader()
        {
            header.UpdateHeader(SatSelectionHeader.SelectedSatellites);
        }
    }
}
