// The Unity player's part (a stand-in): scene 2's ground stations: the station template, the custom-station form, the catalogue window and the station info tab.
using EVRAFEN.ObjectCreation.Catalogue;
using EVRAFEN.ObjectCreation.Custom;
using EVRAFEN.UIComponents;
using SatInfo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>IEEE bands, in the order of AddGSCatalogue's band filter toggles (each toggle's child 1 is its band's label).</summary>
        static readonly string[] StationBands = { "HF", "VHF", "UHF", "L", "S", "C", "X", "Ku", "K", "Ka", "V", "W", "mm" };

        /// <summary>The template GroundStationManager instantiates (the station, on the ground-station layer, with its FOV shell and its
        /// current and proposed FOV cones), the AddCustomGS form, the AddGSCatalogue window, and GroundStationInfoWindow in the HUD's info window.</summary>
        static void GroundStations()
        {
            SceneBuilder.Set(Get<GroundStationManager>(), "template", StationTemplate());

            var custom = Window<AddCustomGS>("AddCustomGS");
            foreach (string field in new[] { "nameInput", "latitudeInput", "longitudeInput", "altitudeInput", "minAzimuthInput", "maxAzimuthInput",
                "minElevationInput", "maxElevationInput", "fovInput" })
            {
                StationInput(custom.gameObject, field, "");
            }
            SceneBuilder.Button(custom.gameObject, "createStation", "Create ground station");

            StationCatalogue();
            StationInfo();
        }

        static GameObject StationTemplate()
        {
            GameObject station = SceneBuilder.Prefab("GroundStation", typeof(GroundStation));
            station.layer = (int)EVRAFEN.Utilities.Layer.GroundStation;
            var script = station.GetComponent<GroundStation>();
            GameObject shell = SceneBuilder.Child(station, "FOVCone", typeof(GroundStationFOVCone));
            SceneBuilder.Child(shell, "Solid", typeof(MeshFilter), typeof(MeshRenderer));
            SceneBuilder.Child(shell, "Wireframe", typeof(MeshFilter), typeof(MeshRenderer));
            script.FOVConeObj = shell;
            foreach (string cone in new[] { "fovConeCurrent", "fovConeProposed" })
            {
                GameObject holder = SceneBuilder.Child(station, cone);
                SceneBuilder.Child(holder, "Cone", typeof(MeshFilter), typeof(MeshRenderer));
                SceneBuilder.Set(script, cone, holder);
            }
            return station;
        }

        /// <summary>AddGSCatalogue: the search bar, the list of the API's stations (an item: its name and id), sorting, the telecom, band
        /// and location filters, the chosen station's info and telecoms, update and add.</summary>
        static void StationCatalogue()
        {
            var catalogue = Window<AddGSCatalogue>("AddGSCatalogue");
            GameObject window = catalogue.gameObject;
            catalogue.UpdateCatalogueButton = SceneBuilder.Button(window, "UpdateCatalogueButton", "Update catalogue");
            catalogue.UpdateAllTextbox = SceneBuilder.Child<Text>(window, "UpdateAllTextbox");
            GameObject filters = SceneBuilder.Child(window, "SearchFiltersGroup", typeof(CanvasGroup));
            catalogue.Searchbar = StationSearchbar(filters, "Searchbar");
            foreach (string sort in new[] { "sortByName:Name", "sortByID:ID", "sortAscending:Ascending", "sortDescending:Descending" })
            {
                Toggle(filters, sort.Split(':')[0], sort.Split(':')[1]).isOn = sort.StartsWith("sortByName") || sort.StartsWith("sortAscending");
            }
            SceneBuilder.Button(filters, "filterTelecomsAll", "All telecoms");
            SceneBuilder.Button(filters, "filterTelecomsNone", "No telecoms");
            Toggle(filters, "filterCanTransmit", "Transmits");
            Toggle(filters, "filterCanReceive", "Receives");
            Toggle(filters, "filterCanRotate", "Rotatable");
            SceneBuilder.Button(filters, "filterBandsAll", "All bands");
            SceneBuilder.Button(filters, "filterBandsNone", "No bands");
            GameObject bands = SceneBuilder.Child(filters, "filterBands");
            var bandToggles = new Toggle[StationBands.Length];
            for (int i = 0; i < StationBands.Length; i++)
            {
                bandToggles[i] = SceneBuilder.Child(bands, "Band " + StationBands[i], typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
                SceneBuilder.Child<Image>(bandToggles[i].gameObject, "Background");
                SceneBuilder.Label(bandToggles[i].gameObject, "Label", StationBands[i]);
            }
            SceneBuilder.Set(catalogue, "filterBands", bandToggles);
            Toggle(filters, "filterLatitude", "Latitude range");
            StationInput(filters, "filterLatitudeStart", "-90");
            StationInput(filters, "filterLatitudeEnd", "90");
            Toggle(filters, "filterLongitude", "Longitude range");
            StationInput(filters, "filterLongitudeStart", "-180");
            StationInput(filters, "filterLongitudeEnd", "180");

            GameObject item = SceneBuilder.Prefab("GSCatalogueItem", typeof(RectTransform), typeof(Image), typeof(Button));
            SceneBuilder.Child<Text>(item, "Name");
            SceneBuilder.Child<Text>(item, "ID");
            catalogue.SearchListObject = StationList<GSCatalogueSearchList>(window, "SearchListObject", item).gameObject;
            catalogue.ResultsCount = SceneBuilder.Child<Text>(window, "ResultsCount");

            GameObject info = SceneBuilder.Child(window, "Info");
            SceneBuilder.Child<Text>(info, "infoName");
            var labels = new Text[5];
            var values = new Text[5];
            for (int i = 0; i < labels.Length; i++)
            {
                GameObject row = SceneBuilder.Child(info, "InfoRow" + i);
                labels[i] = SceneBuilder.Child<Text>(row, "Label");
                values[i] = SceneBuilder.Child<Text>(row, "Value");
            }
            SceneBuilder.Set(catalogue, "infoLabels", labels);
            SceneBuilder.Set(catalogue, "infoValues", values);
            SceneBuilder.Child<Text>(info, "infoTelecoms");
            catalogue.AddItemButton = SceneBuilder.Button(window, "AddItemButton", "Add ground station");
        }

        /// <summary>GroundStationInfoWindow on the HUD info window's GroundStationTab, an InfoWindow of two tabs (a tab: its button, then its
        /// content): the status (tab 0, which the window turns off) and the station's info rows (label, middle, value), its edit inputs with
        /// their error popups, the FOV cone toggle and distance, edit and save, and the track window (hidden, as its button).</summary>
        static void StationInfo()
        {
            GameObject tab = canvas.transform.Find("Hud/InfoWindow/GroundStationTab").gameObject;
            var tabs = new RectTransform[2];
            GameObject[] contents = new GameObject[2];
            string[] names = { "Status", "Info" };
            for (int i = 0; i < tabs.Length; i++)
            {
                GameObject page = SceneBuilder.Child(tab, names[i] + "Tab");
                SceneBuilder.Button(page, names[i] + "TabButton", names[i]);
                contents[i] = SceneBuilder.Child(page, names[i] + "Content");
                tabs[i] = (RectTransform)page.transform;
            }
            var tabbed = tab.AddComponent<InfoWindow>();
            SceneBuilder.Set(tabbed, "Tabs", tabs);
            SceneBuilder.Set(tabbed, "favouriteStar", tab.transform.parent.Find("infoWindowFavouriteStar").GetComponent<Toggle>());
            var window = tab.AddComponent<GroundStationInfoWindow>();

            GameObject status = SceneBuilder.Child(contents[0], "StatusPanel", typeof(Image), typeof(Button));
            SceneBuilder.Child<Image>(status, "StatusIcon");
            SceneBuilder.Child(status, "StatusIconLoading");
            SceneBuilder.Child<Text>(status, "StatusText");
            SceneBuilder.Child<Text>(status, "StatusSubtitle");

            GameObject rows = SceneBuilder.Child(contents[1], "infoRowsParent");
            for (int i = 0; i < 6; i++)
            {
                SceneBuilder.Child<Text>(rows, "Label " + i);
                SceneBuilder.Child<Text>(rows, "Middle " + i);
                SceneBuilder.Child<Text>(rows, "Value " + i);
            }
            foreach (string field in new[] { "Name", "Latitude", "Longitude", "Altitude", "FOV" })
            {
                StationInput(contents[1], field + "Input", "").gameObject.SetActive(false);
                SceneBuilder.Child<Popup>(contents[1], field + "ErrorPopup").gameObject.SetActive(false);
            }
            Toggle(contents[1], "FOVToggleCone", "Show FOV cone");
            SceneBuilder.Child<Slider>(contents[1], "FOVDistance");
            GameObject edit = SceneBuilder.Child(contents[1], "editToggle", typeof(Image), typeof(Tooltip), typeof(ToggleButtonIcon));
            SceneBuilder.Label(edit, "Label", "Edit");
            SceneBuilder.Button(contents[1], "saveButton", "Save").gameObject.AddComponent<Tooltip>();
            SceneBuilder.Button(contents[1], "trackWindowButton", "Track a satellite");
            GameObject track = SceneBuilder.Child(contents[1], "trackWindow", typeof(Image));
            SceneBuilder.Button(track, "trackWindowCloseButton", "Close");
            SceneBuilder.Child(track, "satelliteTrackList");
            SceneBuilder.Button(track, "confirmTrackButton", "Track");
            SceneBuilder.Button(track, "stopTrackButton", "Stop tracking");
            track.SetActive(false);
            SceneBuilder.Set(window, "selectButtonPrefab", StationTrackItem());
        }

        /// <summary>The track window's satellite button: a button with its name.</summary>
        static GameObject StationTrackItem()
        {
            GameObject item = SceneBuilder.Prefab("TrackSatelliteButton", typeof(Image), typeof(Button));
            SceneBuilder.Child<Text>(item, "Text");
            return item;
        }

        /// <summary>An input field showing its text in a child Text (its text component), holding the given text.</summary>
        static InputField StationInput(GameObject parent, string name, string text)
        {
            InputField field = SceneBuilder.Child(parent, name, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            field.textComponent = SceneBuilder.Child<Text>(field.gameObject, "Text");
            field.text = text;
            return field;
        }

        /// <summary>A search bar (UISearchbar) with its placeholder.</summary>
        static UISearchbar StationSearchbar(GameObject parent, string name)
        {
            var bar = SceneBuilder.Child<UISearchbar>(parent, name);
            bar.placeholder = SceneBuilder.Child<TextMeshProUGUI>(bar.gameObject, "Placeholder");
            bar.textComponent = SceneBuilder.Child<TextMeshProUGUI>(bar.gameObject, "Text");
            return bar;
        }

        /// <summary>A searchable list: its viewport (20 items high) and content, the items made from the prefab.</summary>
        static T StationList<T>(GameObject parent, string name, GameObject item) where T : LoopScrollRect
        {
            var list = SceneBuilder.Child<T>(parent, name);
            GameObject viewport = SceneBuilder.Child(list.gameObject, "Viewport");
            list.viewport = (RectTransform)viewport.transform;
            list.viewport.sizeDelta = new Vector2(300, 400);
            ((RectTransform)item.transform).sizeDelta = new Vector2(300, 20);
            list.content = (RectTransform)SceneBuilder.Child(viewport, "Content").transform;
            list.prefabSource.prefabName = item;
            return list;
        }
    }
}
