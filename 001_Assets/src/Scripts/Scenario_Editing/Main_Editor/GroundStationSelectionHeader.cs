/*
 * Holds the per-station flags shared with GroundStationSearchList and keeps the header's select,
 * marker and FOV 'all' toggles in step with them. The three static lists are indexed by a
 * station's absolute source index and are written by the search list. The header reads them back
 * through ObjectList.ObjectIndices, so a toggle is on only when every currently listed station has
 * its flag set.
 */
using System;
using System.Collections.Generic;

namespace SceneManagement
{
    internal class GroundStationSelectionHeader : SelectionHeader<GroundStation>
    {
        /// <summary>
        /// Static, so the search list and any header instance share one set. Each list needs an
        /// entry for every station, because any source index can be read.
        /// </summary>
        internal static readonly List<bool> SelectedGroundStations = new List<bool>();
        internal static readonly List<bool> StationMarkersEnabled = new List<bool>();
        internal static readonly List<bool> StationFOVsEnabled = new List<bool>();

        protected override void SelectAllButtons(bool willSelect)
        {
            // Flags change first, then RefreshList redraws the rows so the visible buttons pick up
            // the new selection.
            ObjectList.SelectAll(willSelect);
            ObjectList.RefreshList();
        }

        protected override void SortButtons()
        {
            // Sorts stations by name; IsSortedDescending chooses the direction.
            ObjectList.Sort(station => station.Name, IsSortedDescending);
        }

        /// <summary>
        /// Each scan stops at the first station with its flag off and turns that toggle off. If no
        /// flag is off, i reaches numObjects and the toggle is turned on. For example, with source
        /// indices [2, 5, 7] and station 5's marker off, the marker scan breaks at i = 1. With
        /// numObjects 0, both toggles are turned on.
        /// </summary>
        protected override void UpdateHeader(int numObjects, List<int> sourceIndices, ref int i)
        {
            for(i = 0; i < numObjects; i++) {
                if(!StationMarkersEnabled[sourceIndices[i]]) {
                    SetShowAllLabelsState(false);
                    break;
                }
            }
            if(i == numObjects) {
                SetShowAllLabelsState(true);
            }

            for(i = 0; i < numObjects; i++) {
                if(!StationFOVsEnabled[sourceIndices[i]]) {
                    SetShowAllFOVsState(false);
                    break;
                }
            }
            if(i == numObjects) {
                SetShowAllFOVsState(true);
            }
        }

        internal override void UpdateSelectAllState(bool isSelecting)
        {
            // Selecting a station sets 'select all' only when every listed station is now
            // selected. For example, 3 of 3 turns it on, while 2 of 3 leaves it as it was.
            // Deselecting any station always clears it.
            if(isSelecting) {
                int numSelected = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(SelectedGroundStations[indices[i]]) {
                        numSelected++;
                    }
                }
                if(numSelected == indices.Count) {
                    SetSelectAllState(true);
                }
            } else {
                SetSelectAllState(false);
            }
        }

        internal override void UpdateShowAllMarkersState(bool isShowing)
        {
            if(isShowing) {
                int numShown = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(StationMarkersEnabled[indices[i]]) {
                        numShown++;
                    }
                }
                if(numShown == indices.Count) {
                    SetShowAllLabelsState(true);
                }
            } else {
                SetShowAllLabelsState(false);
            }
        }

        internal override void UpdateShowAllOrbitLinesState(bool isShowing)
        {
            // Do nothing; ground stations don't use lines
        }

        internal override void UpdateShowAllFOVConesState(bool isShowing)
        {
            if(isShowing) {
                int numShown = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(StationFOVsEnabled[indices[i]]) {
                        numShown++;
                    }
                }
                if(numShown == indices.Count) {
                    SetShowAllFOVsState(true);
                }
            } else {
                SetShowAllFOVsState(false);
            }
        }
    }
}
