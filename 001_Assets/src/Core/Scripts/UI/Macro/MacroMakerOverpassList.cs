/*
 * A searchable list box of overpass data, with all behaviour inherited.
 */
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

using Text = TMPro.TextMeshProUGUI;

public class MacroMakerOverpassList : EVRAFEN.UIComponents.UISearchableListBox<OverPassController.PassData>
{
}
