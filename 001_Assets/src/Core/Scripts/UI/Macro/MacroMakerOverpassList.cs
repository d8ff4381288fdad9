using EVRAFEN.UIComponents;
using UnityEngine;
using UnityEngine.UI;

using Text = TMPro.TextMeshProUGUI;
using Toggle = Evrafen.UIComponents.ToggleEvrafen;

public class MacroMakerOverpassList : EVRAFEN.UIComponents.UISearchableListBox<OverPassController.PassData>
{
}
