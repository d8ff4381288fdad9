/*
 * Owns the four per-satellite flag lists shared with SatSearchList and keeps the header's select,
 * marker, orbit line and ground FOV 'all' toggles in step with them. Flags are indexed by a
 * satellite's absolute source index. The header reads them through ObjectList.ObjectIndices, so
 * each toggle reflects only the satellites the list currently holds. A toggle is set on only when
 * every one of those satellites has its flag on.
 */
using System;
using System.Collections.Generic;

namespace SceneManagement
{
    internal class SatSelectionHeader : SelectionHeader<Satellite>
    {
        /// <summary>
        /// Static, so the search list and all header instances share them. Each list must hold an
        /// entry for every satellite in the source list, since any source index can be read.
        /// </summary>
        internal static readonly List<bool> SelectedSatellites = new List<bool>();
        internal static readonly List<bool> SatMarkersEnabled = new List<bool>();
        internal static readonly List<bool> SatLinesEnabled = new List<bool>();
        internal static readonly List<bool> SatGroundFOVsEnabled = new List<bool>();

        protected override void SelectAllButtons(bool willSelect)
        {
            // Flags are changed before RefreshList, so the redrawn rows show the new selection.
            ObjectList.SelectAll(willSelect);
            ObjectList.RefreshList();
        }

        protected override void SortButtons()
        {
            // Sorts by satellite name, in the direction given by IsSortedDescending.
            ObjectList.Sort(satellite => satellite.Name, IsSortedDescending);
        }

        /// <summary>
        /// Runs three scans, one per toggle, and each stops at the first satellite with its flag
        /// off and turns that toggle off. If a scan ends without a break, i equals numObjects and
        /// the toggle is turned on. For example, indices [0, 3, 4] with only satellite 4's line off
        /// give labels on, lines off at i = 2 and FOVs on. Zero objects turns all three toggles on.
        /// </summary>
        protected override void UpdateHeader(int numObjects, List<int> sourceIndices, ref int i)
        {
            for(i = 0; i < numObjects; i++) {
                if(!SatMarkersEnabled[sourceIndices[i]]) {
                    SetShowAllLabelsState(false);
                    break;
                }
            }
            if(i == numObjects) {
                SetShowAllLabelsState(true);
            }

            for(i = 0; i < numObjects; i++) {
                if(!SatLinesEnabled[sourceIndices[i]]) {
                    SetShowAllLinesState(false);
                    break;
                }
            }
            if(i == numObjects) {
                SetShowAllLinesState(true);
            }

            for(i = 0; i < numObjects; i++) {
                if(!SatGroundFOVsEnabled[sourceIndices[i]]) {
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
            // Selecting sets 'select all' only once every listed satellite is selected. For
            // example, 4 of 4 turns it on, while 3 of 4 leaves it unchanged. Deselecting any
            // satellite clears it.
            if(isSelecting) {
                int numSelected = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(SelectedSatellites[indices[i]]) {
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
                    if(SatMarkersEnabled[indices[i]]) {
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

        /// <summary>
        /// Follows the same rule as markers: on only when every listed satellite shows its orbit
        /// line, and off as soon as one is hidden.
        /// </summary>
        internal override void UpdateShowAllOrbitLinesState(bool isShowing)
        {
            if(isShowing) {
                int numShown = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(SatLinesEnabled[indices[i]]) {
                        numShown++;
                    }
                }
                if(numShown == indices.Count) {
                    SetShowAllLinesState(true);
                }
            } else {
                SetShowAllLinesState(false);
            }
        }

        /// <summary>
        /// FOVs follow the same rule; an empty list counts as all shown, since a count of 0 equals
        /// 0.
        /// </summary>
        internal override void UpdateShowAllFOVConesState(bool isShowing)
        {
            if(isShowing) {
                int numShown = 0;
                List<int> indices = ObjectList.ObjectIndices;
                for(int i = 0; i < indices.Count; i++) {
                    if(SatGroundFOVsEnabled[indices[i]]) {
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
