/*
 * Drives the searchable, scrolling asteroid list for the scene manager. Rows are addressed by
 * their position in the filtered list, but each per-asteroid flag lives in
 * AsteroidSelectionHeader's shared lists, indexed by the asteroid's position in the full source.
 * Each row therefore maps its index through DataSource before reading or writing a flag.
 * InstantiateNextItem binds a row's button callbacks to that source index. The bulk methods affect
 * only the search results while a search is active, and every asteroid otherwise. Initialize must
 * run before rows are built, because the callbacks use header, manager and searcher.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SceneManagement
{
    internal class AsteroidSearchList : EVRAFEN.UIComponents.UISearchableListBox<Asteroid>, ISceneManagerSearchableList<Asteroid>
    {
        private SelectionHeader<Asteroid> header;
        private SceneManager manager;
        private SearchScene searcher;

        public int ObjectCount => Count();
        /// <summary>
        /// The same index list that the bulk methods walk while a search is active.
        /// </summary>
        public List<int> ObjectIndices { get => DataSource.GetSourceIndexList(); }

        public void Initialize(SelectionHeader<Asteroid> header, SceneManager manager, SearchScene searcher)
        {
            this.header = header;
            this.manager = manager;
            this.searcher = searcher;
            ToggleSearchHighlighting(true);
        }

        protected override RectTransform InstantiateNextItem(int ItemIndex)
        {
            RectTransform newItem = base.InstantiateNextItem(ItemIndex);
            SceneObjectButton clonedButton = newItem.GetComponent<SceneObjectButton>();
            // Maps the visible position to the full-source index. For example, if a search leaves
            // asteroids 4 and 9, item 1 maps to 9, and that is the index the callbacks capture.
            int absoluteIndex = DataSource.GetSourceIndex(ItemIndex);
            Asteroid asteroid = DataSource.GetSource(absoluteIndex);
            clonedButton.InitializeButtonToReference(asteroid);
            clonedButton.SetSelected(AsteroidSelectionHeader.SelectedAsteroids[absoluteIndex], false);
            clonedButton.OnSelect = isSelected => ToggleSelected(isSelected, absoluteIndex);
            clonedButton.OnFavouriteSelect = isFavourite =>
            {
                manager.SetFavouriteAsteroid(asteroid, isFavourite);
            };
            // Clicking the row body passes the button itself to the manager.
            clonedButton.OnClick = () => manager.OnButtonClick(clonedButton);
            clonedButton.OnMarkerSelect = isShowing => ToggleAsteroidLabel(isShowing, absoluteIndex, asteroid);
            clonedButton.OnLineSelect = isShowing => ToggleAsteroidOrbitLine(isShowing, absoluteIndex, asteroid);
            clonedButton.HighlightCharacters(GetSearchResultMatchIndices(absoluteIndex));
            return newItem;
        }

        /// <summary>
        /// Updates the scene marker and the shared flag, then passes the new state to the header so
        /// it can update its show-all state.
        /// </summary>
        private void ToggleAsteroidLabel(bool isShowing, int absoluteIndex, Asteroid asteroid)
        {
            SceneObjectManager.Instance.ToggleMarker(asteroid.Marker, isShowing);
            AsteroidSelectionHeader.AsteroidMarkersEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllMarkersState(isShowing);
        }

        /// <summary>
        /// Follows the same pattern as the marker toggle, for the asteroid's orbit line and the
        /// AsteroidLinesEnabled flags.
        /// </summary>
        private void ToggleAsteroidOrbitLine(bool isShowing, int absoluteIndex, Asteroid asteroid)
        {
            asteroid.ToggleOrbitLine(isShowing);
            AsteroidSelectionHeader.AsteroidLinesEnabled[absoluteIndex] = isShowing;
            header.UpdateShowAllOrbitLinesState(isShowing);
        }

        private void ToggleSelected(bool isSelected, int absoluteIndex)
        {
            // OnButtonSelect runs before the flag changes, so it sees the previous selection state
            // in SelectedAsteroids.
            manager.OnButtonSelect(absoluteIndex, isSelected, AsteroidSelectionHeader.SelectedAsteroids, this);
            AsteroidSelectionHeader.SelectedAsteroids[absoluteIndex] = isSelected;
            manager.UpdateSelectedAsteroidCounter();
            header.UpdateSelectAllState(isSelected);
        }

        protected override void ItemSelected(int ItemIndex, Button ItemButton)
        {
        }

        public void RefreshList()
        {
            RefreshScrollRect(0);
        }

        public void UpdateDifferentPlanetIndicators()
        {
            //No action: Needed to satisfy interface.
        }

        /// <summary>
        /// InstantiateNextItem binds each row's button to an asteroid; this unlinks it before the
        /// base class takes the row back.
        /// </summary>
        protected override void ReturnObject(Transform Obj)
        {
            Obj.GetComponent<SceneObjectButton>().Unlink();
            base.ReturnObject(Obj);
        }

        /// <summary>
        /// Only the flags change here, and the counter is refreshed once after the loop rather than
        /// for each asteroid.
        /// </summary>
        public void SelectAll(bool selectingAll)
        {
            if (searcher.IsSearching)
            {
                foreach (int i in DataSource.GetSourceIndexList())
                {
                    if (AsteroidSelectionHeader.SelectedAsteroids[i] != selectingAll)
                    {
                        AsteroidSelectionHeader.SelectedAsteroids[i] = selectingAll;
                    }
                }
            }
            else
            {
                for (int i = 0; i < AsteroidSelectionHeader.SelectedAsteroids.Count; i++)
                {
                    if (AsteroidSelectionHeader.SelectedAsteroids[i] != selectingAll)
                    {
                        AsteroidSelectionHeader.SelectedAsteroids[i] = selectingAll;
                    }
                }
            }
            manager.UpdateSelectedAsteroidCounter();
        }

        public void ToggleAllMarkers(bool areVisible)
        {
            // Search results are toggled marker by marker. Without a search, the flags are updated
            // and the whole asteroid marker group is switched with one ToggleMarkerGroup call.
            if (searcher.IsSearching)
            {
                foreach (int i in DataSource.GetSourceIndexList())
                {
                    if (AsteroidSelectionHeader.AsteroidMarkersEnabled[i] != areVisible)
                    {
                        SceneObjectManager.Instance.ToggleMarker(DataSource.GetSource(i).Marker, areVisible);
                        AsteroidSelectionHeader.AsteroidMarkersEnabled[i] = areVisible;
                    }
                }
            }
            else
            {
                for (int i = 0; i < AsteroidSelectionHeader.AsteroidMarkersEnabled.Count; i++)
                {
                    if (AsteroidSelectionHeader.AsteroidMarkersEnabled[i] != areVisible)
                    {
                        AsteroidSelectionHeader.AsteroidMarkersEnabled[i] = areVisible;
                    }
                }
                SceneObjectManager.Instance.ToggleMarkerGroup(SceneObjectManager.MarkerGroup.Asteroid, areVisible);
            }
        }

        public void ToggleAllFOVs(bool areVisible)
        {
            //No action required for asteroids (no sensors).
        }

        public void ToggleAllOrbitLines(bool areVisible)
        {
            // Both branches toggle only asteroids whose flag differs from the requested state,
            // leaving the others untouched.
            if (searcher.IsSearching)
            {
                foreach (int i in DataSource.GetSourceIndexList())
                {
                    if (AsteroidSelectionHeader.AsteroidLinesEnabled[i] != areVisible)
                    {
                        DataSource.GetSource(i).ToggleOrbitLine(areVisible);
                        AsteroidSelectionHeader.AsteroidLinesEnabled[i] = areVisible;
                    }
                }
            }
            else
            {
                for (int i = 0; i < DataSource.SourceListCount; i++)
                {
                    if (AsteroidSelectionHeader.AsteroidLinesEnabled[i] != areVisible)
                    {
                        DataSource.GetSource(i).ToggleOrbitLine(areVisible);
                        AsteroidSelectionHeader.AsteroidLinesEnabled[i] = areVisible;
                    }
                }
            }
        }

        public void Sort(System.Func<Asteroid, System.IComparable> sortFunc, bool isSortedDescending)
        {
            // Sorting is delegated to the base list's SortByProp with the given key selector.
            SortByProp(sortFunc, isSortedDescending);
        }

        public void UpdateSelectionHeader()
        {
            // The header receives the full selection list, not just the search results.
            header.UpdateHeader(AsteroidSelectionHeader.SelectedAsteroids);
        }
    }
}
