/*
 * A searchable list that turns each filtered entry into a satellite row with a visibility checkbox
 * and a selection button. InstantiateNextItem maps the row's list position to a satellite index.
 * It uses that index to read the satellite, its visibility in the OverPassController and its
 * legend colour, and it wires the row's controls to raise onItemClick and onItemToggled.
 * ReturnObject strips those listeners when a row goes back to the pool.
 */
using EVRAFEN.UIComponents;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OverpassSatSearchList : UISearchableListBox<string>
{
    public ItemClickEvent onItemClick = new ItemClickEvent();
    public ItemToggledEvent onItemToggled = new ItemToggledEvent();
    public OverPassController SatOverpassController;

    public class ItemClickEvent : UnityEvent<int> { }
    public class ItemToggledEvent : UnityEvent<int, bool> { }

    protected override bool isHighlightSelectedEnabled => false;

    protected override RectTransform InstantiateNextItem(int ItemIndex)
    {
        var instantiatedItem         = base.InstantiateNextItem(ItemIndex);
        var overpassCheckboxToggle   = instantiatedItem.GetComponent<CheckboxButtonOverpass>();

        // ItemIndex is the position in the filtered list; the code below uses the source index,
        // because it indexes SatelliteManager.Satellites, the controller's visibility and the
        // legend colours.
        int satelliteIndex           = DataSource.GetSourceIndex(ItemIndex);
        DataSource.Get(ItemIndex);

        //init components
        Toggle ItemToggle            = overpassCheckboxToggle.ActiveToggle;
        Button ItemButton            = overpassCheckboxToggle.SelectionButton;

        //init variables
        overpassCheckboxToggle.Index = satelliteIndex;
        overpassCheckboxToggle.Controller = SatOverpassController;

        var SatelliteManager = EVRAFEN.Singletons.Instance.SatelliteManager;
        Satellite satellite = SatelliteManager.Satellites[satelliteIndex];

        overpassCheckboxToggle.TogglePlanetIcon(!satellite.IsOnSelectedPlanet);
        overpassCheckboxToggle.SetPlanetIcon(satellite.Planet);

        // The checkbox takes the controller's current visibility when the row is built, so it
        // reflects visibility set elsewhere.
        ItemToggle.isOn = SatOverpassController.GetSatOverpassVisibility(satelliteIndex);

        ItemButton.onClick.AddListener(delegate {
            // The index is read from the component at click time rather than captured, so the
            // event reports whatever index the row holds when it is clicked.
            onItemClick.Invoke(ItemButton.GetComponent<CheckboxButtonOverpass>().Index);

        });

        //Toggle executes when there is a checkbox action, updates boolean in the OverPassController for this satellite
        ItemToggle.onValueChanged.AddListener((bool isChecked) => {
            // The row is found through the toggle's parent, so the toggle must sit directly under
            // the CheckboxButtonOverpass object.
            onItemToggled.Invoke(
                ItemToggle.transform.parent.GetComponent<CheckboxButtonOverpass>().Index,
                ItemToggle.isOn
                );
        });

        var colors      = ItemToggle.colors;
        var legendCol   = SatOverpassController.LegendCol;
        // Colours cycle through the legend by source index, so with 8 legend colours satellite 10
        // gets colour 2; the highlighted colour matches, so hovering does not change the checkbox.
        colors.normalColor = legendCol[satelliteIndex % legendCol.Length];
        colors.highlightedColor = colors.normalColor;

        ItemToggle.colors = colors;


        overpassCheckboxToggle.SetText(satellite.Name);
        instantiatedItem.name = satellite.Name;

        // Marks the characters in the name that match the current search.
        overpassCheckboxToggle.HighlightCharacters(GetSearchResultMatchIndices(satelliteIndex));

        return instantiatedItem;
    }

    protected override void ReturnObject(Transform obj)
    {
        var textComponent       = obj.GetComponent<RectTransform>();
        var checkboxToggle      = textComponent.GetComponent<CheckboxButtonOverpass>();

        Toggle ItemToggle       = checkboxToggle.ActiveToggle;
        Button ItemButton       = checkboxToggle.SelectionButton;

        base.ReturnObject(obj);
        // Listeners are cleared on return so a reused row does not keep firing the handlers from
        // its previous use alongside the new ones.
        ItemButton.onClick.RemoveAllListeners();
        ItemToggle.onValueChanged.RemoveAllListeners();
    }

    public List<int> GetFilteredItems()
    {
        return DataSource.GetSourceIndexList();
    }
}
