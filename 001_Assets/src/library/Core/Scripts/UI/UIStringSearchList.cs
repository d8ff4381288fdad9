using UnityEngine;
using UnityEngine.UI;
using EVRAFEN.UIComponents;

/// <summary>
/// Namespace: EVRAFEN.UIComponents
/// 
/// This class implements UISearchableListBox<string>'s abstract methods
/// and creates a search list similar to Unity dropdown list with search.
/// 
/// Requires a ListBox prefab with minimum height and width.  These will expand as needed, but
/// make sure you're not using anchors to constrain the min height and width.
/// Add a graphic item (like an image) as a child if you want a border or background color.
/// 
/// Attach UIStringSearchList.cs to the ListBox prefab.
/// 
/// </summary>

public class UIStringSearchList : UISearchableListBox<string>
{
    /// <summary>
    /// Instantiates the next item in the DataSource and returns the newly created
    /// RectTransform for the UI.
    /// </summary>
    /// <param name="ItemIndex"> This is the index of the NEXT item in the search list NOT the index in the Data Source</param>
    /// <returns> The RectTranform of the newly instantiated item</returns>
    protected override RectTransform InstantiateNextItem(int ItemIndex)
    {
        RectTransform NewBtn = base.InstantiateNextItem(ItemIndex);

        // get the original data index
        string itemText = DataSource.Get(ItemIndex);

        // Get the button's child text object that displays the item's text
        Text itemLabel = NewBtn.GetChild(0).GetComponent<Text>();

        // The object name follows the displayed string, so duplicate entries get duplicate names.
        NewBtn.name = itemText;
        itemLabel.text = itemText;

        return NewBtn;
    }
}
