using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class GSCatalogueSearchList : UISearchableListBox<GroundStationResult>
{
    public string SelectedGroundStationID;

    protected override RectTransform InstantiateNextItem(int itemIndex)
    {
        RectTransform ibj = base.InstantiateNextItem(itemIndex);

        // Store info from datasource
        string name = DataSource.Get(itemIndex).gs_name;
        string id = DataSource.Get(itemIndex).gs_id.ToString();

        // Get text objects
        Text nameText = ibj.transform.GetChild(0).GetComponent<Text>();
        Text IDText = ibj.transform.GetChild(1).GetComponent<Text>();

        // Set text fields for all of the various texts
        ibj.name = name;
        nameText.text = name;
        IDText.text = id;
           
        return ibj;
    }

    protected override void ItemSelected(int itemIndex, Button itemButton)
    {
        base.ItemSelected(itemIndex, itemButton);

        SelectedGroundStationID = DataSource.Get(itemIndex).gs_id;
    }
}
