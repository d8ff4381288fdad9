// The Unity player's part (a stand-in): scene 2's macro windows, which the overpass code names: the macro maker and the overpass's macro window.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>
        /// The macro maker (MacroWindow, which hides itself in Awake once it is MacroWindow.Instance) with the windows its fields name: arguments
        /// (and its preset result), ground-station choice, issue confirmation, execution time, the overpass and instant-issue lists, and its
        /// command, argument and overpass-row prefabs. The first commit holds these windows as fields only: nothing opens them.
        /// </summary>
        static void Macros()
        {
            var macro = Window<MacroWindow>("MacroWindow", true);
            GameObject arguments = SceneBuilder.Child(macro.gameObject, "argumentWindow", typeof(SatArgumentWindow));
            SceneBuilder.Child(arguments, "updatePresetResultWindow", typeof(ResultDisplayWindow));
            SceneBuilder.Child(macro.gameObject, "chooseGroundStationWindow", typeof(MacroChooseGroundStationWindow));
            SceneBuilder.Child(macro.gameObject, "issueMacroWindow", typeof(IssueMacroConfirmationWindow));
            SceneBuilder.Child(macro.gameObject, "executionTimeWindow", typeof(MacroExecutionTimeWindow));
            GameObject overpasses = SearchList<MacroMakerOverpassList>(macro.gameObject, "overpassList", "OverpassListEntry");
            GameObject row = overpasses.GetComponent<MacroMakerOverpassList>().prefabSource.prefabName;
            row.AddComponent<OverpassListEntry>();
            SceneBuilder.Child(row, "overpassRadialGraph", typeof(RawImage), typeof(OverpassRadialGraph));
            SceneBuilder.Set(macro, "overpassListItemPrefab", row);
            GameObject stations = SearchList<MacroMakerSelectGroundStationList>(macro.gameObject, "selectGroundStationList", "GroundStationListEntry");
            stations.GetComponent<MacroMakerSelectGroundStationList>().prefabSource.prefabName.AddComponent<GroundStationListEntry>();
            SceneBuilder.Set(macro, "commandPrefab", SceneBuilder.Prefab("SatCommandItem", typeof(RectTransform), typeof(SatCommandItemUI)));
            SceneBuilder.Set(macro, "argumentPrefab", SceneBuilder.Prefab("SatCommandArgument", typeof(RectTransform), typeof(SatCommandArgument)));
        }

        /// <summary>The overpass panel's macro window beside the panel, hiding itself, with its command-text and data-window prefabs, and the controller's macro icon prefab.</summary>
        static void OverpassMacros(GameObject overpassCanvas, OverPassController controller)
        {
            var window = SceneBuilder.Child<OverpassSatMacroWindow>(overpassCanvas, "OverpassSatMacroWindow");
            window.UIWindow = window.gameObject;
            SceneBuilder.Child(window.gameObject, "cancelMacroWindow", typeof(CancelMacroWindow));
            SceneBuilder.Set(window, "satCommandTextPrefab", SceneBuilder.Prefab("OverpassSatMacroText", typeof(RectTransform), typeof(OverpassSatMacroText)));
            SceneBuilder.Set(window, "dataWindowPrefab", SceneBuilder.Prefab("DataWindow", typeof(RectTransform), typeof(DataWindow)));

            GameObject icon = SceneBuilder.Prefab("SatMacroIcon", typeof(RectTransform), typeof(SatMacroIcon));
            GameObject list = SearchList<SatMacroSearchList>(icon, "SearchList", "SatMacroIconInfo");
            GameObject info = list.GetComponent<SatMacroSearchList>().prefabSource.prefabName;
            info.AddComponent<SatMacroIconInfoUI>();
            SceneBuilder.Set(icon.GetComponent<SatMacroIcon>(), "SearchList", list.GetComponent<SatMacroSearchList>());
            SceneBuilder.Set(icon.GetComponent<SatMacroIcon>(), "SatMacroIconInfoPrefab", info);
            SceneBuilder.Set(controller, "SatMacroIcon", icon);
        }
    }
}
