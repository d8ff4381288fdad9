/*
 * Lists satellite catalogue results and labels each row by name or by catalogue id. It also
 * records the id of the entry the user picks.
 */
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class SatelliteCatalogueSearchList : UISearchableListBox<SatTleResult>
{
    private enum SearchBy { Name, ID };
    /// <summary>
    /// Stays -1 until an item is selected, and this class never resets it.
    /// </summary>
    public int SelectedSatelliteID = -1;
    private SearchBy searchMethod;
    
    protected override RectTransform InstantiateNextItem(int ItemIndex)
    {
        RectTransform rt = base.InstantiateNextItem(ItemIndex);
        string satName = DataSource.Get(ItemIndex).tle_line_0;
        string satId = DataSource.Get(ItemIndex).norad_cat_id.ToString();
        // The prefab is expected to have its main text as the first child and its sub text as the
        // second.
        Text mainText = rt.GetChild(0).GetComponent<Text>();
        Text subText = rt.GetChild(1).GetComponent<Text>();

        rt.name = satName;
        // In ID mode, a row shows the id on top and the name underneath. The row's GameObject is
        // named after the satellite in both modes.
        switch (searchMethod)
        {
            case SearchBy.Name:
                mainText.text = satName;
                subText.text = satId;
                break;
            case SearchBy.ID:
                mainText.text = satId;
                subText.text = satName;
                break;
        }
        return rt;
    }

    protected override void ItemSelected(int ItemIndex, Button ItemButton)
    {
        base.ItemSelected(ItemIndex, ItemButton);
        SelectedSatelliteID = DataSource.Get(ItemIndex).norad_cat_id;
    }

    public void SearchByName()
    {
        searchMethod = SearchBy.Name;
        // Rebuilds the rows so existing items pick up the new label order.
        RefreshScrollRect();
    }

    public void SearchByID()
    {
        searchMethod = SearchBy.ID;
        RefreshScrollRect();
    }
}
