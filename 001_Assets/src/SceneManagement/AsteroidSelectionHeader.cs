/*
 * Keeps the asteroid list header's select-all, show-all-markers and show-all-lines toggles in step
 * with per-asteroid flags. Three static bool lists hold each asteroid's selected, marker and line
 * state, and ObjectList.ObjectIndices maps each listed row to its index in those lists. The Update
 * methods clear a header toggle as soon as one item is cleared, but set it only after checking
 * that every listed asteroid has the flag.
 */
using System.Collections.Generic;

namespace SceneManagement
{
    internal class AsteroidSelectionHeader : SelectionHeader<Asteroid>
    {
        /// <summary>
        /// Indexed by an asteroid's source index, not its row position, so each list must be longer
        /// than the largest value in ObjectList.ObjectIndices.
        /// </summary>
        internal static readonly List<bool> SelectedAsteroids = new List<bool>();
        internal static readonly List<bool> AsteroidMarkersEnabled = new List<bool>();
        internal static readonly List<bool> AsteroidLinesEnabled = new List<bool>();

        protected override void SelectAllButtons(bool willSelect)
        {
            ObjectList.SelectAll(willSelect);
            ObjectList.RefreshList();
        }

        protected override void SortButtons()
        {
            ObjectList.Sort(asteroid => asteroid.name, IsSortedDescending);
        }

        /// <summary>
        /// The loop counter i is passed by ref and reused, and after each loop it equals numObjects
        /// only if no break happened. With three asteroids and the second marker off, the first
        /// loop breaks at i = 1 and labels turn off. With none off, i reaches 3 and labels turn on.
        /// </summary>
        protected override void UpdateHeader(int numObjects, List<int> sourceIndices, ref int i)
        {
            for (i = 0; i < numObjects; i++)
            {
                if (!AsteroidMarkersEnabled[sourceIndices[i]])
                {
                    SetShowAllLabelsState(false);
                    break;
                }
            }
            // With numObjects of zero both loops skip, so both toggles are set on.
            if (i == numObjects)
            {
                SetShowAllLabelsState(true);
            }

            for (i = 0; i < numObjects; i++)
            {
                if (!AsteroidLinesEnabled[sourceIndices[i]])
                {
                    SetShowAllLinesState(false);
                    break;
                }
            }
            if (i == numObjects)
            {
                SetShowAllLinesState(true);
            }
        }

        internal override void UpdateSelectAllState(bool isSelecting)
        {
            // Selecting one item sets the toggle only if every listed asteroid is now selected,
            // while deselecting any item clears it at once.
            if (isSelecting)
            {
                int numSelectedAsteroids = 0;
                List<int> sourceIndices = ObjectList.ObjectIndices;
                for (int i = 0; i < sourceIndices.Count; i++)
                {
                    if (SelectedAsteroids[sourceIndices[i]])
                    {
                        numSelectedAsteroids++;
                    }
                }
                // An empty list gives 0 == 0, which sets select-all on.
                if (numSelectedAsteroids == sourceIndices.Count)
                {
                    SetSelectAllState(true);
                }
            }
            else
            {
                SetSelectAllState(false);
            }
        }

        internal override void UpdateShowAllMarkersState(bool isShowing)
        {
            if (isShowing)
            {
                int numShowingLabels = 0;
                List<int> sourceIndices = ObjectList.ObjectIndices;
                for (int i = 0; i < sourceIndices.Count; i++)
                {
                    if (AsteroidMarkersEnabled[sourceIndices[i]])
                    {
                        numShowingLabels++;
                    }
                }
                // Like select-all, labels are only turned on when every listed asteroid shows its
                // marker.
                if (numShowingLabels == sourceIndices.Count)
                {
                    SetShowAllLabelsState(true);
                }
            }
            else
            {
                SetShowAllLabelsState(false);
            }
        }

        internal override void UpdateShowAllOrbitLinesState(bool isShowing)
        {
            if (isShowing)
            {
                int numShowingLines = 0;
                List<int> sourceIndices = ObjectList.ObjectIndices;
                for (int i = 0; i < sourceIndices.Count; i++)
                {
                    if (AsteroidLinesEnabled[sourceIndices[i]])
                    {
                        numShowingLines++;
                    }
                }
                // Lines are only turned on when every listed asteroid shows its line.
                if (numShowingLines == sourceIndices.Count)
                {
                    SetShowAllLinesState(true);
                }
            }
            else
            {
                SetShowAllLinesState(false);
            }
        }

        internal override void UpdateShowAllFOVConesState(bool isShowing)
        {
            //No action required for asteroids (no sensors).
        }
    }
}
