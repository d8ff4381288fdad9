// The Unity player's part (a stand-in): scene 2's scene manager (save, load and clear a scene, recent scenes, the object lists, the search panel), as the scene file holds it.
using SatInfo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SM = SceneManagement;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>
        /// The scene manager (SceneManager with SaveScene and SearchScene), which the control panel's "Scene manager" toggle opens: child 0 the
        /// window (save, load, clear, recent scenes, the object lists in tabs in the order the code counts them: asteroids, ground stations,
        /// satellites, each list's child 0 its selection header, and the search panel), then the confirmation dialog.
        /// </summary>
        static void SceneManagement()
        {
            var manager = Window<SM.SceneManager>("SceneManager", true);
            GameObject go = manager.gameObject;
            GameObject window = SceneBuilder.Child(go, "Window", typeof(Image), typeof(LayoutElement));
            window.GetComponent<LayoutElement>().preferredWidth = 800;
            SceneBuilder.Label(window, "Title", "Scene manager");
            SceneBuilder.Button(window, "closeSceneManager", "Close");

            GameObject file = SceneBuilder.Child(window, "SceneFile");
            SceneBuilder.Button(file, "saveTo", "Save scene");
            SceneBuilder.Button(file, "loadFrom", "Load scene");
            SceneBuilder.Button(file, "clear", "Clear scene");
            var recent = SceneBuilder.Child<SM.RecentSceneList>(window, "RecentScenes");
            SceneBuilder.Label(recent.gameObject, "Label", "Recent scenes");
            SceneBuilder.Set(recent, "sceneListContent", SceneBuilder.Child(recent.gameObject, "sceneListContent", typeof(VerticalLayoutGroup)).transform);
            GameObject fileButton = SceneBuilder.Prefab("SceneFileButton", typeof(RectTransform), typeof(Image), typeof(SM.SceneFileButton));
            SceneBuilder.Child<TextMeshProUGUI>(fileButton, "Text");
            SceneBuilder.Set(recent, "fileButtonPrefab", fileButton.GetComponent<SM.SceneFileButton>());

            GameObject tools = SceneBuilder.Child(window, "Tools");
            Toggle search = Toggle(tools, "enableSearch", "Search");
            search.targetGraphic = search.GetComponent<Image>();
            Toggle(tools, "filterFavourites", "Favourites only");
            SceneBuilder.Button(tools, "deleteSelected", "Delete selected").interactable = false;
            GameObject counter = SceneBuilder.Child(tools, "selectedCounter");
            SceneBuilder.Label(counter, "Label", "Selected (show only the selected):");
            foreach (string kind in new[] { "Sats:sat:Satellites", "GroundStations:groundStation:Ground stations", "Asteroids:asteroid:Asteroids" })
            {
                Toggle only = Toggle(counter, "filterSelected" + kind.Split(':')[0], kind.Split(':')[2]);
                only.targetGraphic = only.GetComponent<Image>();
                SceneBuilder.Child<TextMeshProUGUI>(only.gameObject, kind.Split(':')[1] + "Count");
            }
            counter.SetActive(false);

            // The tabs: child 0 the tab's button, child 1 its list, shown for the active tab
            var lists = SceneBuilder.Child<InfoWindow>(window, "objectLists");
            SceneBuilder.Child(lists.gameObject, "favouriteStar", typeof(Toggle)).SetActive(false);
            var tabs = new RectTransform[3];
            string[] names = { "Asteroids", "GroundStations", "Satellites" }, labels = { "Asteroids", "Ground stations", "Satellites" };
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i] = (RectTransform)SceneBuilder.Child(lists.gameObject, names[i] + "Tab").transform;
                int tab = i;
                SceneBuilder.Button(tabs[i].gameObject, "TabButton", labels[i]).onClick.AddPersistentListener(() => lists.SetTabActive(tab));
            }
            SceneBuilder.Set(lists, "Tabs", tabs);
            GameObject row = ObjectRowPrefab();
            SceneBuilder.Set(manager, "asteroidList", ObjectList<SM.AsteroidSearchList, SM.AsteroidSelectionHeader>(tabs[0].gameObject, "AsteroidList", row, true, false));
            SceneBuilder.Set(manager, "groundStationList", ObjectList<SM.GroundStationSearchList, SM.GroundStationSelectionHeader>(tabs[1].gameObject, "GroundStationList", row, false, true));
            SceneBuilder.Set(manager, "satelliteList", ObjectList<SM.SatSearchList, SM.SatSelectionHeader>(tabs[2].gameObject, "SatelliteList", row, true, true));

            SearchPanel(window, go.GetComponent<SM.SearchScene>());
            ConfirmationDialogue(go);
            window.SetActive(false);
        }

        /// <summary>A list of scene objects made from the row prefab, under its selection header (child 0): select all, show all labels,
        /// lines and FOVs (hidden where the objects have none), sort descending.</summary>
        static TList ObjectList<TList, THeader>(GameObject tab, string name, GameObject row, bool lines, bool fovs) where TList : LoopScrollRect where THeader : Component
        {
            var list = SceneBuilder.Child<TList>(tab, name);
            ((RectTransform)list.transform).sizeDelta = new Vector2(760, 600);
            GameObject header = SceneBuilder.Child(list.gameObject, "Header", typeof(THeader));
            Toggle(header, "selectAllToggle", "Select all");
            Toggle(header, "showAllLabelsToggle", "Labels");
            Toggle(header, "showAllLinesToggle", "Lines").gameObject.SetActive(lines);
            Toggle(header, "showAllFOVsToggle", "FOVs").gameObject.SetActive(fovs);
            Toggle(header, "sortDescendingToggle", "Sort Z-A");
            list.content = (RectTransform)SceneBuilder.Child(list.gameObject, "content", typeof(VerticalLayoutGroup)).transform;
            list.prefabSource.prefabName = row;
            return list;
        }

        /// <summary>A row of the object lists: select, favourite, focus (a click on the row), name and ID, planet icon, show label, line and FOV.</summary>
        static GameObject ObjectRowPrefab()
        {
            GameObject row = SceneBuilder.Prefab("SceneObjectButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Tooltip), typeof(SM.SceneObjectButton));
            ((RectTransform)row.transform).sizeDelta = new Vector2(760, 36);
            var button = row.GetComponent<SM.SceneObjectButton>();
            SceneBuilder.Child(row, "selector", typeof(Image), typeof(Toggle));
            SceneBuilder.Child(row, "planetIcon", typeof(Image));
            SceneBuilder.Child<TextMeshProUGUI>(row, "title");
            SceneBuilder.Child<TextMeshProUGUI>(row, "subtitle");
            foreach (string toggle in new[] { "makeFavourite", "showName", "showOrbitLine", "showSatFOVCone", "showGSFOVCone" })
            {
                SceneBuilder.Child(row, toggle, typeof(Image), typeof(Toggle));
            }
            row.transform.Find("showSatFOVCone").gameObject.SetActive(false);
            row.transform.Find("showGSFOVCone").gameObject.SetActive(false);
            SceneBuilder.Set(button, "tooltip", row.GetComponent<Tooltip>());
            var planets = new Sprite[10];
            for (int i = 0; i < planets.Length; i++)
            {
                planets[i] = new Sprite { name = "Planet" + (i + 1) };
            }
            SceneBuilder.Set(button, "planetSprites", planets);
            SceneBuilder.Set(button, "togglePositions", new[] { 560f, 620f, 680f });
            return row;
        }

        /// <summary>The search panel: a search bar per list, the satellite filters (object types, GEO longitude from/to, Keplerian ranges:
        /// semi-major axis, eccentricity and inclination, each min and max) and each list's result count.</summary>
        static void SearchPanel(GameObject window, SM.SearchScene searcher)
        {
            GameObject panel = SceneBuilder.Child(window, "searchPanel");
            foreach (string bar in new[] { "searchSatellites:Search satellites (name or NORAD ID)", "searchGroundStations:Search ground stations", "searchAsteroids:Search asteroids" })
            {
                var field = SceneBuilder.Child<UISearchbar>(panel, bar.Split(':')[0]);
                field.placeholder = SceneBuilder.Child<TextMeshProUGUI>(field.gameObject, "Placeholder");
                ((TextMeshProUGUI)field.placeholder).text = bar.Split(':')[1];
            }
            GameObject sats = SceneBuilder.Child(panel, "satelliteSearchContainer");
            foreach (string type in new[] { "filterPayload:Payload", "filterRocketBody:Rocket body", "filterDebris:Debris", "filterOther:Other" })
            {
                Toggle(sats, type.Split(':')[0], type.Split(':')[1]).isOn = true;
            }
            Toggle(sats, "filterGEOLongitude", "GEO longitude (deg)");
            SceneBuilder.Set(searcher, "longitudeInputs", new[] { Input(sats, "longitudeFrom"), Input(sats, "longitudeTo") });
            Toggle(sats, "filterKeplerian", "Keplerian elements");
            SceneBuilder.Set(searcher, "keplerianInputs", new[] { Input(sats, "semiMajorAxisMin"), Input(sats, "semiMajorAxisMax"), Input(sats, "eccentricityMin"),
                Input(sats, "eccentricityMax"), Input(sats, "inclinationMin"), Input(sats, "inclinationMax") });
            SceneBuilder.Child<TextMeshProUGUI>(sats, "satelliteResultsCount");
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(panel, "groundStationSearchContainer"), "groundStationResultsCount");
            SceneBuilder.Child<TextMeshProUGUI>(SceneBuilder.Child(panel, "asteroidSearchContainer"), "asteroidResultsCount");
            SceneBuilder.Set(searcher, "windowLayout", window.GetComponent<LayoutElement>());
            panel.SetActive(false);
        }

        static TMP_InputField Input(GameObject parent, string name)
        {
            return SceneBuilder.Child<TMP_InputField>(parent, name);
        }

        /// <summary>The scene manager's confirmation (hidden): a blocker while the file dialog is open, which holds the dialog (title, what the
        /// action does, confirm with its text, cancel, close).</summary>
        static void ConfirmationDialogue(GameObject manager)
        {
            var confirmation = SceneBuilder.Child<SM.SceneManagerConfirmation>(manager, "Confirmation");
            confirmation.gameObject.AddComponent<Image>();
            GameObject dialogue = SceneBuilder.Child(confirmation.gameObject, "confirmationDialogue", typeof(Image));
            SceneBuilder.Child<TextMeshProUGUI>(dialogue, "title");
            SceneBuilder.Child<TextMeshProUGUI>(dialogue, "actionDescription");
            GameObject confirm = SceneBuilder.Child(dialogue, "confirm", typeof(Image), typeof(Button));
            SceneBuilder.Child<TextMeshProUGUI>(confirm, "confirmButtonText");
            SceneBuilder.Button(dialogue, "cancel", "Cancel");
            SceneBuilder.Button(dialogue, "closeBtn", "Close");
            SceneBuilder.Set(manager.GetComponent<SM.SaveScene>(), "confirmationDialogue", confirmation);
            confirmation.gameObject.SetActive(false);
        }
    }
}
