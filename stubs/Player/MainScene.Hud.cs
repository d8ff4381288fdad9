// The Unity player's part (a stand-in): scene 2's HUD: the top navigation, info window, target cursor, tooltips, mini map, loading bar, quit panel and control panel.
using EVRAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>HudManager with its top navigation, the info window (its tabs are the satellite area's), the target cursor, the tooltip box and the quit panel;
        /// the mini map with the ground trace; the loading bar.</summary>
        static void Hud()
        {
            var hud = SceneBuilder.Child<HudManager>(canvas, "Hud");
            GameObject nav = SceneBuilder.Child(hud.gameObject, "TopNav");
            Toggle(nav, "openNotificationsPanel", "Notifications");
            Toggle(nav, "openInfo", "Info").interactable = false;
            SceneBuilder.Button(nav, "openFavourites", "Favourites");
            SceneBuilder.Button(nav, "openTimeConversion", "Time converter");
            Toggle(nav, "openExplodedView", "Exploded view").gameObject.SetActive(false);
            SceneBuilder.Button(nav, "openDownlinking", "Downlinking").gameObject.SetActive(false);

            GameObject info = SceneBuilder.Child(hud.gameObject, "InfoWindow");
            SceneBuilder.Child<Text>(info, "Entity_Name");
            Toggle(info, "infoWindowFavouriteStar", "Favourite");
            foreach (string tab in new[] { "SatelliteTab", "GroundStationTab", "AsteroidTab", "StarTab" })
            {
                SceneBuilder.Child(info, tab).SetActive(false);
            }
            SceneBuilder.Child<Text>(info.transform.Find("AsteroidTab").gameObject, "AsteroidValues");
            SceneBuilder.Child<Text>(info.transform.Find("StarTab").gameObject, "StarValues");
            SceneBuilder.Child<RawImage>(info.transform.Find("StarTab").gameObject, "Picture");
            info.SetActive(false);

            var cursor = SceneBuilder.Child<TargetCursor>(hud.gameObject, "TargetPointer");
            cursor.gameObject.AddComponent<Image>();
            // Clicks pass through the ring's transparent middle to the target
            cursor.gameObject.AddComponent<UIAlphaMask>();
            cursor.gameObject.SetActive(false);

            // The tooltip box that TooltipManager shows over an object with a Tooltip that the pointer rests on
            var tooltips = SceneBuilder.Child<TooltipManager>(canvas, "Tooltips");
            tooltips.tooltipBoxCanvas = tooltips.gameObject.AddComponent<Canvas>();
            tooltips.tooltipBox = SceneBuilder.Child<Image>(tooltips.gameObject, "tooltipBox");
            tooltips.tooltipTextField = SceneBuilder.Label(tooltips.gameObject, "tooltipTextField", "");
            tooltips.tooltipTextField.font = new Font();
            // Tab moves from the selected control to the one below it (Shift+Tab above)
            SceneBuilder.Child(canvas, "TabNavigation", typeof(TabNavigation));

            var quit = SceneBuilder.Child<QuitFunction>(hud.gameObject, "Quit");
            SceneBuilder.Label(quit.gameObject, "Question", "Quit EVRAFEN?");
            Button yes = SceneBuilder.Button(quit.gameObject, "Yes", "Quit");
            yes.onClick.AddPersistentListener(quit.SaveApp);
            yes.onClick.AddPersistentListener(quit.CloseApp);
            SceneBuilder.Button(quit.gameObject, "No", "Cancel").onClick.AddPersistentListener(() => quit.gameObject.SetActive(false));
            quit.gameObject.SetActive(false);

            var map = SceneBuilder.Child<DayNightMiniMap>(canvas, "MiniMap");
            map.gameObject.AddComponent<GroundTrace>();
            SceneBuilder.Child<RawImage>(map.gameObject, "MapTexture");
            SceneBuilder.Child<RawImage>(map.gameObject, "DayNightImage").gameObject.SetActive(false);
            SceneBuilder.Child(map.gameObject, "traceLine", typeof(MeshFilter), typeof(MeshRenderer)).SetActive(false);
            SceneBuilder.Child(map.gameObject, "satelliteIcon", typeof(Image)).SetActive(false);
            map.OrbitCount = SceneBuilder.Child<UIQuantityInput>(map.gameObject, "OrbitCount");
            map.OrbitOffsetSlider = SceneBuilder.Child<UISlider>(map.gameObject, "OrbitOffset");
            Dropdown update = SceneBuilder.Child<Dropdown>(map.gameObject, "UpdateOrbitDropDown");
            update.options.Add(new Dropdown.OptionData("Update orbit on change"));
            update.options.Add(new Dropdown.OptionData("Always update orbit"));

            GameObject loading = SceneBuilder.Child(canvas, "Loading", typeof(LoadingManager));
            GameObject panel = SceneBuilder.Child(loading, "loadingPanel");
            SceneBuilder.Child(panel, "progressBar", typeof(Image));
            SceneBuilder.Child(panel, "messageText", typeof(Text));
            panel.SetActive(false);
        }

        /// <summary>The control panel: the navigation toggles (scene manager, add satellite, add ground station, science, settings),
        /// the status icon, and the add-object and science menus whose buttons open the windows of their areas (wired in <see cref="Wire"/>).</summary>
        static void ControlPanelMenus()
        {
            var panel = SceneBuilder.Child<ControlPanel>(canvas, "ControlPanel");
            GameObject nav = SceneBuilder.Child(panel.gameObject, "Navigation");
            foreach (string toggle in new[] { "sceneMenuToggle:Scene manager", "satelliteMenuToggle:Add satellite", "groundStationMenuToggle:Add ground station", "scienceMenuToggle:Science", "settingsMenuToggle:Settings" })
            {
                // The scene manager's toggle stays out of the group that opening the scene manager turns off
                Toggle(nav, toggle.Split(':')[0], toggle.Split(':')[1]).group = toggle.StartsWith("scene") ? null : panel.GetComponent<ToggleGroup>();
            }
            // A menu closes by its window's button too: all the toggles may be off
            panel.GetComponent<ToggleGroup>().allowSwitchOff = true;
            SceneBuilder.Button(panel.gameObject, "statusButton", "Status").gameObject.AddComponent<Tooltip>();

            GameObject satellites = Menu(panel.gameObject, "AddSatelliteMenu", "addSatelliteMenuCloseButton", "addSatelliteFromCatalogueButton:From catalogue",
                "addSatelliteFromTLEButton:From TLE", "addSatelliteFromKeplerianButton:From Keplerian elements", "addSatelliteConstellationButton:Walker constellation",
                "addSatelliteFromEphemerisButton:From ephemeris file");
            SceneBuilder.Child(satellites, "satelliteFlightDynamicsGroup");
            Menu(panel.gameObject, "AddGroundStationMenu", "addGroundStationMenuCloseButton", "addGroundStationFromCatalogueButton:From catalogue",
                "addGroundStationFromParametersButton:Custom");
            Menu(panel.gameObject, "ScienceMenu", "scienceMenuCloseButton", "openAsteroidCatalogueButton:Asteroids", "openStarCatalogueButton:Stars");
        }

        /// <summary>A hidden menu with its close button and its buttons ("field:label").</summary>
        static GameObject Menu(GameObject parent, string name, string close, params string[] buttons)
        {
            GameObject menu = SceneBuilder.Child(parent, name, typeof(Image));
            SceneBuilder.Button(menu, close, "Close");
            foreach (string button in buttons)
            {
                SceneBuilder.Button(menu, button.Split(':')[0], button.Split(':')[1]);
            }
            menu.SetActive(false);
            return menu;
        }

        /// <summary>A toggle with its label.</summary>
        static Toggle Toggle(GameObject parent, string name, string label)
        {
            Toggle toggle = SceneBuilder.Child(parent, name, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
            SceneBuilder.Label(toggle.gameObject, "Label", label);
            return toggle;
        }
    }
}
