using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SceneManagement
{
    /// <summary>
    /// The header row above one of the scene manager's object lists: select all, show all labels, lines and FOVs, and sort.
    /// Its toggles act on every listed object, and show whether every listed object is in that state.
    /// </summary>
    internal abstract class SelectionHeader<T> : MonoBehaviour
    {
        [SerializeField] private Toggle selectAllToggle;
        [SerializeField] private Toggle showAllLabelsToggle;
        [Tooltip("Left empty where the objects have no lines")]
        [SerializeField] private Toggle showAllLinesToggle;
        [Tooltip("Left empty where the objects have no FOVs")]
        [SerializeField] private Toggle showAllFOVsToggle;
        [Tooltip("On: sorted by name descending; off: ascending")]
        [SerializeField] private Toggle sortDescendingToggle;

        /// <summary>
        /// The list below this header.
        /// </summary>
        protected ISceneManagerSearchableList<T> ObjectList { get; private set; }

        protected bool IsSortedDescending => sortDescendingToggle.isOn;

        private void Awake()
        {
            selectAllToggle.onValueChanged.AddListener(SelectAllButtons);
            showAllLabelsToggle.onValueChanged.AddListener(isShowing =>
            {
                ObjectList.ToggleAllMarkers(isShowing);
                ObjectList.RefreshList();
            });
            if (showAllLinesToggle != null)
            {
                showAllLinesToggle.onValueChanged.AddListener(isShowing =>
                {
                    ObjectList.ToggleAllOrbitLines(isShowing);
                    ObjectList.RefreshList();
                });
            }
            if (showAllFOVsToggle != null)
            {
                showAllFOVsToggle.onValueChanged.AddListener(isShowing =>
                {
                    ObjectList.ToggleAllFOVs(isShowing);
                    ObjectList.RefreshList();
                });
            }
            sortDescendingToggle.onValueChanged.AddListener(_ => SortButtons());
        }

        public void AssignSearchList(ISceneManagerSearchableList<T> objectList)
        {
            ObjectList = objectList;
        }

        /// <summary>
        /// Sets every toggle of the header from the state of the objects now listed.
        /// </summary>
        /// <param name="selectedObjects">Selection state of each object, by source index</param>
        public void UpdateHeader(List<bool> selectedObjects)
        {
            List<int> sourceIndices = ObjectList.ObjectIndices;
            int numObjects = sourceIndices.Count;
            int i;
            for (i = 0; i < numObjects; i++)
            {
                if (!selectedObjects[sourceIndices[i]])
                {
                    SetSelectAllState(false);
                    break;
                }
            }
            if (i == numObjects)
            {
                SetSelectAllState(true);
            }

            UpdateHeader(numObjects, sourceIndices, ref i);
        }

        protected void SetSelectAllState(bool isOn)
        {
            selectAllToggle.SetIsOnWithoutNotify(isOn);
        }

        protected void SetShowAllLabelsState(bool isOn)
        {
            showAllLabelsToggle.SetIsOnWithoutNotify(isOn);
        }

        protected void SetShowAllLinesState(bool isOn)
        {
            if (showAllLinesToggle != null)
            {
                showAllLinesToggle.SetIsOnWithoutNotify(isOn);
            }
        }

        protected void SetShowAllFOVsState(bool isOn)
        {
            if (showAllFOVsToggle != null)
            {
                showAllFOVsToggle.SetIsOnWithoutNotify(isOn);
            }
        }

        protected abstract void SelectAllButtons(bool willSelect);

        protected abstract void SortButtons();

        /// <summary>
        /// Sets the show-all toggles from the listed objects' states.
        /// </summary>
        /// <param name="numObjects">Number of objects listed</param>
        /// <param name="sourceIndices">Source index of each listed object</param>
        /// <param name="i">Loop counter, shared with the caller</param>
        protected abstract void UpdateHeader(int numObjects, List<int> sourceIndices, ref int i);

        /// <summary>
        /// Called after one object's selection changed; turns select all off, or on when every listed object is selected.
        /// </summary>
        internal abstract void UpdateSelectAllState(bool isSelecting);

        internal abstract void UpdateShowAllMarkersState(bool isShowing);

        internal abstract void UpdateShowAllOrbitLinesState(bool isShowing);

        internal abstract void UpdateShowAllFOVConesState(bool isShowing);
    }
}
