using EVRAFEN.UIComponents;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json;
using EVRAFEN.Telemetry;

/// <summary>This is a custom UISearchableListBox implementation that handles its own filter settings by accepting data through an interface.</summary>
public class SystemsAndCommandsSearchList : UISearchableListBox<HierarchyItem>
{
    public event UnityAction<HierarchyItem> OnItemClick, OnItemAddClick;

    /// <summary>When the scrolllist is set to accept more items.</summary>
    protected override RectTransform InstantiateNextItem(int ItemIndex)
    {
        RectTransform scrollItem = base.InstantiateNextItem(ItemIndex);
        ProcessItem(scrollItem, ItemIndex);

        return scrollItem;
    }

    /// <summary>
    /// Binds a pooled row to the data at itemIndex. UpdateRectTransform also calls this on a row
    /// that is already shown, so every visual setting has to be assigned here, not only added.
    /// </summary>
    public void ProcessItem(RectTransform scrollItem, int itemIndex)
    {
        //Set data and add an item click event that sends back the data.
        HierarchyItem sourceItem = DataSource.Get(itemIndex);

        //Get Item Components
        SystemsAndCommandsButton button = scrollItem.GetComponent<SystemsAndCommandsButton>();

        //Save parent button so data itemparent can find it.
        sourceItem.Button = scrollItem.GetComponent<Button>();

        //Set item name and icon.
        button.Name = sourceItem.Name;
        button.SetLabel();

        //Set the displayed item's type accordingly.
        if (sourceItem.GetType() == typeof(HierarchyParent))
        {
            // Only items whose runtime type is exactly HierarchyParent reach here. Subclasses take
            // the child branch.
            button.SetType(SystemsAndCommandsButton.ItemType.Parent);

            SystemsAndCommandsButton.State parentState = ((HierarchyParent)sourceItem).ButtonState;
            button.SetState(parentState);
            
            //Parents don't get an add button as thats just a shortcut for navigating to the parent.
            button.ToggleAddButton(false);

            if (((HierarchyParent)sourceItem).Children.Count == 0)
                button.SetNoChildren();
        }
        else
        {
            button.SetType(SystemsAndCommandsButton.ItemType.Child);

            //The add button is only shown when on a commands list.
            var listMode = SystemsAndCommandsWindow.Instance.GetListMode();
            button.ToggleAddButton(listMode == SystemsAndCommandsWindow.ListMode.Commands);
        }

        //Show alert if specified.
        button.SetAlert(sourceItem.HasAlert);

        //Set the parent name to show next to child items when in search mode.
        if (sourceItem.ParentItem == null)
        {
            // Cleared explicitly because a reused row may still hold the previous item's parent
            // name.
            button.ParentName = string.Empty;
        }
        else
        {
            button.ParentName = sourceItem.ParentItem.Name;
        }

        //Call event when adding a system from inside a config preset.
        button.OnAdded.RemoveAllListeners();
        // Listeners are removed first because rows are reused. Otherwise a single click would fire
        // once for every item the row has shown.
        button.OnAdded.AddListener(() => { OnItemAddClick(sourceItem); } );

        //Set button on-click to use method when this item is selected.
        button.UIButton.onClick.RemoveAllListeners();
        button.UIButton.onClick.AddListener(() =>
        {
            //Call event from external
            OnItemClick(sourceItem);

            // A parent with no children keeps its state when clicked. Only the external event
            // fires.
            if (sourceItem.GetType() == typeof(HierarchyParent) && ((HierarchyParent)sourceItem).Children.Count != 0)
            {
                //Toggle button image rotation and get the expanded state.
                SystemsAndCommandsButton.State state = button.ToggleState();

                //Save state on hierarchy parent.
                ((HierarchyParent)sourceItem).ButtonState = state;
            }
        });

        //Highlight search 
        int originalSourceIndex = DataSource.GetSourceIndex(itemIndex);

        // Matches are looked up by the original source index, because itemIndex is the position in
        // the filtered list.
        bool[] charIndex = GetSearchResultMatchIndices(originalSourceIndex);

        button.HighlightCharacters(charIndex);

        //Lower priority initialization...
        scrollItem.name = sourceItem.Name;
    }

    /// <summary>Called when a button in the list has changed states and should be refreshed.</summary>
    public void UpdateRectTransform(int sourceIndex)
    {
        //Find the rect that matches the sourceIndex
        RectTransform scrollItem;
        int itemIndex;

        // Nothing happens when the item has no instantiated row.
        if (GetTransformFromDataSource(sourceIndex, out scrollItem, out itemIndex))
        {
            ProcessItem(scrollItem, itemIndex);
        }
    }

    protected override void ReturnObject(Transform transform)
    {
        //Clean-up button.
        SystemsAndCommandsButton button = transform.gameObject.GetComponent<SystemsAndCommandsButton>();
        button.OnAdded.RemoveAllListeners();
        // Reset so a pooled row does not briefly show a stale alert before it is processed again.
        button.SetAlert(false);

        base.ReturnObject(transform);
    }

    /// <summary>
    /// Left empty because selection is handled by the click listeners set in ProcessItem.
    /// </summary>
    protected override void ItemSelected(int ItemIndex, Button ItemButton)
    {
    }
}
