/*
 * A searchable list box of ground stations, with all behaviour inherited.
 */
using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

public class MacroMakerSelectGroundStationList : EVRAFEN.UIComponents.UISearchableListBox<GroundStation>
{
}
