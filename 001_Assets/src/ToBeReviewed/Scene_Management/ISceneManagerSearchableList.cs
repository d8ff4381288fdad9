/*
 * Contract for a searchable list of items of type T, wired via Initialize to a selection header,
 * scene manager and searcher, with bulk selection, visibility toggles and sorting.
 */
using System.Collections.Generic;

namespace SceneManagement {
    internal interface ISceneManagerSearchableList<T> {
        void Initialize(SelectionHeader<T> header, SceneManager manager, SearchScene searcher);
        int ObjectCount { get; }
        List<int> ObjectIndices { get; }
        void SelectAll(bool selectingAll);
        void ToggleAllMarkers(bool areVisible);
        void ToggleAllOrbitLines(bool areVisible);
        void ToggleAllFOVs(bool areVisible);
        void RefreshList();
        void UpdateDifferentPlanetIndicators();
        /// <summary>
        /// The key selector maps each item to an IComparable key; the flag picks descending order.
        /// </summary>
        void Sort(System.Func<T, System.IComparable> sortFunc, bool isSortedDescending);
        void UpdateSelectionHeader();
    }
}
