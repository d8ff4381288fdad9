using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class AsteroidSearchList : UISearchableListBox<Asteroid>
{
    // Handle item selection
    public Asteroid SelectedAsteroid { get; private set; }

    // Handle Instantiation of a new asteroid button
    protected override RectTransform InstantiateNextItem(int ItemIndex)
    {
        RectTransform Element = base.InstantiateNextItem(ItemIndex);
        string label = DataSource.Get(ItemIndex).name;

        // Get items from element
        var ElementText = Element.transform.GetChild(0).GetComponent<Text>();


        Element.name = label;
        ElementText.text = label;

        return Element;
    }

    // Actions performed when clicking an item
    protected override void ItemSelected(int ItemIndex, Button ItemButton)
    {
        // Highlight selected button
        base.ItemSelected(ItemIndex, ItemButton);

        // Set selected asteroid
        SelectedAsteroid = DataSource.Get(ItemIndex);
    }
}
