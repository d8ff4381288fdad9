using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EVRAFEN.UIComponents
{
    /// <summary>
    /// Basic implementation of a UISearchableListBox utilising LoopVerticalScrollRect
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class UISearchableListBox<T> : LoopVerticalScrollRect
    {
        #region Member Variables
        // Colours
        private ColorBlock itemDefaultColor;
        private ColorBlock itemSelectedColor;

        // Selected Data Index
        private int selectedItemSrcIndex = -1;

        // Events
        public ItemSelectEvent onItemSelect = new ItemSelectEvent();

        // Override Properties
        protected virtual bool isHighlightSelectedEnabled { get; } = true;

        // Holds a reference to the instantiated item objects and their source data index
        private Dictionary<RectTransform, int> visibleItems = new Dictionary<RectTransform, int>();

        protected UISearchableListBoxDataSource<T> DataSource = new UISearchableListBoxDataSource<T>();

        /// <summary>
        /// ItemSelectEvent provides the UISearchableListBox parent action instance with the selected item
        /// upon item selection. Connect to this event with unityEvent.AddListener() { }
        /// </summary>
        public class ItemSelectEvent : UnityEvent<T> { }
        #endregion

        protected override void Awake()
        { 
            base.Awake();

            // Populate the DataSource
            dataSource = DataSource;

            // cache item colours
            if (isHighlightSelectedEnabled && prefabSource.prefabName.GetComponent<Button>() != null)
            {
                // The colour blocks are only cached when highlighting is on and the prefab has a
                // Button. Otherwise they stay at their default values.
                itemDefaultColor = prefabSource.prefabName.GetComponent<Button>().colors;
                itemSelectedColor = itemDefaultColor;
                // Only the normal and highlighted states change. Pressed, disabled and other
                // settings keep the prefab's values.
                itemSelectedColor.normalColor = new Color(0f, 0.7f, 0f, 1f);
                itemSelectedColor.highlightedColor = itemSelectedColor.normalColor;
            }
        }

        /// <summary>
        /// Loads a new source list into the data source and refreshes the scroll list.
        /// </summary>
        /// <param name="sourceItems"></param>
        public void LoadData(ref List<T> sourceItems)
        {
            DataSource.Load(ref sourceItems);

            // Without content, the data is loaded but no cells are rebuilt.
            if (content != null)
            {
                // The stored source index refers to the previous list, so the selection is cleared
                // before rebuilding.
                DeselectAll();
                RefreshScrollRect();
            }
        }

        #region Data Source
        /// <summary>
        /// UISearchableListBoxDataSource wraps over a List datasource to allow for dynamic sorting and filtering.
        /// </summary>
        /// <typeparam name="T2"></typeparam>
        protected class UISearchableListBoxDataSource<T2> : LoopScrollDataSource
        {
            #region Member Variables
            // Complete list of items
            private List<T2> sourceList;

            /// <summary>
            /// Holds source indices in display order. Its positions are the display indices used by
            /// Get.
            /// </summary>
            private List<int> itemsToDisplay = new List<int>();

            // Active item sorting function
            private Predicate<T2> currentFilter = (T2 a) => true;

            // A full count of all items in source list for sorting purposes
            private List<int> sortedSourceIndices;

            /// <summary>
            /// This throws until Load has been called, because sourceList is null before then.
            /// </summary>
            public int SourceListCount { get { return sourceList.Count; } }

            // Search Highlighting
            private bool searchHighlightingEnabled;

            /// <summary>
            /// One slot per source item, sized to sourceList.Count, so the index is a source index.
            /// A slot stays null until it is set.
            /// </summary>
            private List<bool[]> searchResultMatchIndices;
            #endregion

            public void Load(ref List<T2> list)
            {
                // The caller's list object is kept rather than copied, so later changes to it show
                // up in Get. sortedSourceIndices and the match list are only resized here.
                sourceList = list;
                // Loading resets the order to source order, which drops any previous sort.
                sortedSourceIndices = new List<int>(Enumerable.Range(0, sourceList.Count));

                if (searchHighlightingEnabled)
                {
                    ResetSearchResultMatchIndices();
                }

                ResetDisplayedList();
            }

            /// <summary>
            /// Left empty because items are filled by ShowDataOnItem from InstantiateNextItem.
            /// </summary>
            public override void ProvideData(Transform a, int __) { }

            #region Item Get
            /// <summary>
            /// Gets an item at the specified index in the displayed list
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public T2 Get(int i)
            {
                return sourceList[itemsToDisplay[i]];
            }

            /// <summary>
            /// Gets an item at the specified index in the entire data source list
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public T2 GetSource(int i)
            {
                return sourceList[i];
            }

            /// <summary>
            /// Gets the index in the entire data source list, based on a display list index
            /// </summary>
            /// <param name="i"></param>
            /// <returns></returns>
            public int GetSourceIndex(int i)
            {
                return itemsToDisplay[i];
            }

            /// <summary>
            /// Gets the index of a source item that is currently displayed
            /// </summary>
            /// <param name="sourceIndex"></param>
            /// <returns></returns>
            public int GetDisplayedIndex(int sourceIndex)
            {
                // Returns -1 when the source item is filtered out. This is a linear search.
                return itemsToDisplay.IndexOf(sourceIndex);
            }

            /// <summary>
            /// Gets the list of source indices that are currently displayed
            /// </summary>
            /// <returns></returns>
            public List<int> GetSourceIndexList()
            {
                // This returns the live list. Filtering assigns a new list, so a reference held by
                // the caller stops tracking the display.
                return itemsToDisplay;
            }

            public bool GetDisplayedIndexFromSourceIndex(int sourceIndex, out int displayedIndex)
            {
                for (int i = 0; i < itemsToDisplay.Count; ++i)
                {
                    if (itemsToDisplay[i] == sourceIndex)
                    {
                        displayedIndex = i;
                        return true;
                    }
                }
                displayedIndex = -1;
                return false;
            }

            // Search Highlighting
            public void ToggleSearchHighlighting(bool isEnabled)
            {
                // The list is only rebuilt when switching from off to on with data loaded. If no
                // data is loaded yet, Load builds it later because the flag stays set.
                if (isEnabled && !searchHighlightingEnabled && sourceList != null)
                {
                    ResetSearchResultMatchIndices();
                }
                searchHighlightingEnabled = isEnabled;
            }

            public bool[] GetSearchResultMatchIndices(int index)
            {
                return searchResultMatchIndices[index];
            }

            public void SetSearchResultMatchIndices(int index, bool[] matchIndices)
            {
                searchResultMatchIndices[index] = matchIndices;
            }
            #endregion

            #region Sorting & Filtering
            /// <summary>
            /// Sorts the underlying list of data and displays the results, inheriting all current filters.
            /// Must be IComparable, invoke with member reference to function Item => Item.Variable
            /// </summary>
            /// <param name="GetProp"></param>
            /// <param name="SortDesc"></param>
            public void SortByProp(Func<T2, IComparable> GetProp, bool SortDesc)
            {
                // Sorting list of size 1 is not neccessary
                if (sortedSourceIndices.Count > 1)
                {
                    // 2 seperate foreach cases to avoid running an if within a foreach loop
                    if (SortDesc)
                    {
                        // Descending order comes from swapping the compared items. List.Sort is
                        // not stable, so items with equal keys may change order between calls.
                        sortedSourceIndices.Sort((ItemIndex1, ItemIndex2) => GetProp(sourceList[ItemIndex2]).CompareTo(GetProp(sourceList[ItemIndex1])));
                    }
                    else
                    {
                        sortedSourceIndices.Sort((ItemIndex1, ItemIndex2) => GetProp(sourceList[ItemIndex1]).CompareTo(GetProp(sourceList[ItemIndex2])));
                    }
                    // The current filter is re-run over the new order, so itemsToDisplay follows
                    // the sort without losing the filter.
                    Filter(currentFilter);
                }
            }

            /// <summary>
            /// Sorts the underlying list of data and displays the results, inheriting all current filters.
            /// Must be a string, invoke with member reference to function Item => Item.Variable
            /// </summary>
            /// <param name="GetProp"></param>
            /// <param name="SortDesc"></param>
            public void SortByProp(Func<T2, string> GetProp, bool SortDesc)
            {
                // Sorting list of size 1 is not neccessary
                if (sortedSourceIndices.Count > 1)
                {
                    // Each key is paired with its position in sourceList, so after sorting, the
                    // values are source indices in key order. This always sorts the whole source
                    // list and replaces any earlier order.
                    KeyValuePair<string, int>[] keyValuePairs = sourceList.Select((Item, i) => new KeyValuePair<string, int>(GetProp(Item), i)).ToArray();

                    EVRAFEN.Utilities.StringSort.KeyValueStringSort.Sort(keyValuePairs);

                    sortedSourceIndices.Clear();

                    // 2 seperate foreach cases to avoid running an if within a foreach loop
                    if (SortDesc)
                    {
                        Array.ForEach(keyValuePairs, delegate (KeyValuePair<string, int> KeyValue)
                        {
                            // Inserting each index at the front reverses the ascending result. For
                            // example, sorted values 2, 0, 1 become 1, 0, 2.
                            sortedSourceIndices.Insert(0, KeyValue.Value);
                        });
                    }
                    else
                    {
                        Array.ForEach(keyValuePairs, delegate (KeyValuePair<string, int> KeyValue)
                        {
                            sortedSourceIndices.Add(KeyValue.Value);
                        });
                    }
                    Filter(currentFilter);
                }
            }

            /// <summary>
            /// Narrows down search results based on a query, i.e. (x => x.name.Contains("abc")).
            /// </summary>
            /// <param name="query"></param>
            public void Filter(Predicate<T2> query)
            {
                currentFilter = query;
                // This replaces any cumulative filter and starts again from the full sorted list.
                itemsToDisplay = sortedSourceIndices.FindAll(i => query(sourceList[i]));
            }

            /// <summary>
            /// Narrows the current item list further, based on an additional query.
            /// </summary>
            public void FilterDown(Predicate<T2> query)
            {
                // When nothing is displayed, the query is also not added to currentFilter, so a
                // later sort will not apply it.
                if (itemsToDisplay.Count > 0)
                {
                    Predicate<T2> previousFilter = currentFilter;
                    // The predicates are combined so that a later sort or Filter(currentFilter)
                    // re-applies every cumulative query.
                    currentFilter = a => previousFilter(a) && query(a);
                    itemsToDisplay = itemsToDisplay.FindAll(i => query(sourceList[i]));
                }
            }

            /// <summary>
            /// Resets the source data indices displaying associated items to a full list of all items associated with the loaded collection
            /// </summary>
            public void ResetDisplayedList()
            {
                // This is a copy, so itemsToDisplay never shares a list with sortedSourceIndices.
                itemsToDisplay = new List<int>(sortedSourceIndices);
            }

            public void ResetSearchResultMatchIndices()
            {
                searchResultMatchIndices = new List<bool[]>();
                for (int i = 0; i < sourceList.Count; i++)
                {
                    // Add a null value to the matched indices list
                    searchResultMatchIndices.Add(null);
                }
            }
            #endregion

            // Returns the current scroll item count
            public int Count()
            {
                return itemsToDisplay.Count;
            }
        }
        #endregion

        #region Item Callbacks
        /// <summary>
        /// Sets up the instantiated item in the scroll content HierarchyView.
        /// With child elelements, buttons, hooks etc.
        /// </summary>
        /// <param name="itemIndex">Index in the scroll content HierarchyView</param>
        /// <returns></returns>
        protected override RectTransform InstantiateNextItem(int itemIndex)
        {
            // Called by the Unity implementation
            RectTransform nextItem = base.InstantiateNextItem(itemIndex);

            ShowDataOnItem(nextItem.transform, DataSource.Get(itemIndex), itemIndex, DataSource.GetSourceIndex(itemIndex));
            
            // Entries are removed in ReturnObject, so this only maps objects currently in use to
            // their source indices.
            visibleItems[nextItem] = DataSource.GetSourceIndex(itemIndex);

            // Register button event handling
            Button itemButton = nextItem.GetComponent<Button>();

            itemButton?.onClick.AddListener(delegate 
            {
                // Pass ref of the button to correctly highlight its container
                ItemSelected(itemIndex, itemButton);
                // itemIndex is the display index captured when the item was created. It is
                // resolved through the current display list at click time.
                onItemSelect.Invoke(DataSource.Get(itemIndex));
            });
            // Return new item to Unity
            return nextItem;
        }

        /// <summary>
        /// Shows data on item generation, override to set item specific content.
        /// </summary>
        /// <param name="item">Item to set text or other component options on</param>
        /// <param name="data">Data corresponding to this item</param>
        protected virtual void ShowDataOnItem(Transform item, T data, int itemIndex, int itemSourceIndex)
        {
            // Apply highlighting on the currently selected index
            Button itemButton = item.GetComponent<Button>();

            // Selection is matched by source index, not display index, so the highlight follows
            // the same item after sorting, filtering or scrolling. This only sets the selected
            // colours; the reset to default happens when the object is returned to the pool.
            if (isHighlightSelectedEnabled && DataSource.GetSourceIndex(itemIndex) == selectedItemSrcIndex)
            {
                itemButton.colors = itemSelectedColor;
            }
        }

        /// <summary>
        /// Called by the unity implementation to cleanup unused objects
        /// </summary>
        protected override void ReturnObject(Transform Obj)
        {
            // Remove the object from the visible item dictionary
            visibleItems.Remove(Obj as RectTransform);

            Button itemButton = Obj.GetComponent<Button>();

            if (itemButton != null)
            {
                if (isHighlightSelectedEnabled)
                {
                    itemButton.colors = itemDefaultColor;
                }

                // InstantiateNextItem adds a new click listener each time a pooled object is
                // reused, so without clearing here one click would fire handlers for every index
                // the object has shown before.
                itemButton.onClick.RemoveAllListeners();
            }

            // Return the object to the item pool
            base.ReturnObject(Obj);
        }

        /// <summary>
        /// Redraws all currently visible items in this scroll list.
        /// </summary>
        public void RefreshVisibleItems()
        {
            for (int i = 0; i < content.childCount; i++)
            {
                var itemIndex = itemTypeStart + i;
                // This assumes child i shows display index itemTypeStart + i.
                ShowDataOnItem(content.GetChild(i), DataSource.Get(itemIndex), itemIndex, DataSource.GetSourceIndex(itemIndex));
            }
        }

        /// <summary>
        /// Changes the loop cell count, useful for when items are removed from
        /// the original list via sorting or external add/remove.
        /// </summary>
        /// <param name="scrollToIndex"></param>
        protected void RefreshScrollRect(int scrollToIndex = 0)
        {
            // Update to number of objects that can actually be loaded into the list
            totalCount = DataSource.Count();
            // Loop List
            RefillCells(scrollToIndex);

            SetDirtyCaching();
        }

         /// <summary>
        /// Invoked by the button click handler. Contains base functionality for setting an ItemSelected index.
        /// </summary>
        protected virtual void ItemSelected(int ItemIndex, Button ItemButton)
        {
            // Every visible button is reset first, so at most one item shows the selected colours.
            DeselectAll();

            if (isHighlightSelectedEnabled)
            {
                ItemButton.colors = itemSelectedColor;
            }

            // Stored as a source index so GetSelectedItem still works after sorting or filtering.
            selectedItemSrcIndex = DataSource.GetSourceIndex(ItemIndex);
        }

        /// <summary>
        /// Returns the selected item from the source list
        /// </summary>
        /// <returns></returns>
        public T GetSelectedItem()
        {
            // -1 means nothing is selected.
            if (selectedItemSrcIndex < 0) return default(T);
            return DataSource.GetSource(selectedItemSrcIndex);
        }

        /// <summary>
        /// Deselects whatever item is currently selected
        /// </summary>
        private void DeselectAll()
        {
            if (isHighlightSelectedEnabled)
            {
                foreach (Transform item in content)
                {
                    Button itemButton = item.GetComponent<Button>();

                    if (itemButton != null)
                    {
                        itemButton.colors = itemDefaultColor;
                    }
                }
            }

            selectedItemSrcIndex = -1;
 
        }

        protected bool GetTransformFromDataSource(int sourceIndex, out RectTransform rectTransform, out int outputIndex)
        {
            foreach (KeyValuePair<RectTransform, int> kvp in visibleItems)
            {
                // Succeeds only if the item is both on screen and in the current display list.
                // outputIndex is its display index.
                if (kvp.Value == sourceIndex && DataSource.GetDisplayedIndexFromSourceIndex(sourceIndex, out outputIndex))
                {
                    rectTransform = kvp.Key;
                    return true;
                }
            }
            rectTransform = null;
            outputIndex = -1;
            return false;
        }

        protected List<GameObject> GetCurrentListItems()
        {
            List<GameObject> outputList = new List<GameObject>();
            for (int i = 0; i < content.childCount; i++)
            {
                outputList.Add(content.GetChild(i).gameObject);
            }
            return outputList;
        }
        #endregion

        #region Filter Interface
        public void ToggleSearchHighlighting(bool isEnabled)
        {
            DataSource.ToggleSearchHighlighting(isEnabled);
        }

        public bool[] GetSearchResultMatchIndices(int index)
        {
            return DataSource.GetSearchResultMatchIndices(index);
        }

        public void SetSearchResultMatchIndices(int index, bool[] matchIndices)
        {
            DataSource.SetSearchResultMatchIndices(index, matchIndices);
        }

        public void SortByProp(Func<T, IComparable> Func, bool SortDesc = false)
        {
            DataSource.SortByProp(Func, SortDesc);
            // The list is refreshed with scroll index 0, so sorting scrolls back to the first
            // item.
            RefreshScrollRect();
        }

        public void SortByProp(Func<T, string> Func, bool SortDesc = false)
        {
            DataSource.SortByProp(Func, SortDesc);
            RefreshScrollRect();
        }

        public void FilterItems(Predicate<T> Query, bool isCumulative = true)
        {
            // Cumulative filtering narrows the current results. Otherwise the query replaces all
            // earlier filters.
            if (isCumulative)
            {
                DataSource.FilterDown(Query);
            }
            else
            {
                DataSource.Filter(Query);
            }
            RefreshScrollRect();
        }

        public int Count()
        {
            return DataSource.Count();
        }
        #endregion
    }

}
