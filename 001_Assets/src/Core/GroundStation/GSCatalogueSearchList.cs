/*
 * Fills each row of a searchable ground station list with the station's name and ID, and remembers
 * the ID of the row the user selects.
 */
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class GSCatalogueSearchList : UISearchableListBox<GroundStationResult>
{
    public string SelectedGroundStationID;

    protected override RectTransform InstantiateNextItem(int itemIndex)
    {
        RectTransform item = base.InstantiateNextItem(itemIndex);

        // Store info from datasource
        string name = DataSource.Get(itemIndex).gs_name;
        string id = DataSource.Get(itemIndex).gs_id.ToString();

        // Get text objects
        Text nameText = item.transform.GetChild(0).GetComponent<Text>();
        Text IDText = item.transform.GetChild(1).GetComponent<Text>();

        // Set text fields for all of the various texts
        item.name = name;
        nameText.text = name;
        IDText.text = id;
           
        return item;
    }

    protected override void ItemSelected(int itemIndex, Button itemButton)
    {
        base.ItemSelected(itemIndex, itemButton);

        // Holds only the most recent selection; each new selection replaces it.
        SelectedGroundStationID = DataSource.Get(itemIndex).gs_id;
    }
}
