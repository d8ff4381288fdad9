// The Unity player's part (a stand-in): scene 2, "EvrafenScene", the main scene, built in code: its core here, each area in its own MainScene.<Area>.cs.
using System;
using EVRAFEN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Build index 2, "EvrafenScene". <see cref="Build"/> makes the roots in the order their Awake calls need each other
    /// (MainCanvas first: the HUD reads <c>MainCanvas.Instance</c> in Awake), then calls one method per area, each adding its objects
    /// under those roots. An area that a later job completes lives in its own file <c>MainScene.&lt;Area&gt;.cs</c> and is called from
    /// the list in Build; the windows of areas not written yet stand as placeholders (MainScene.Windows.cs) so that the core runs.
    /// Fields left empty are filled by <see cref="SceneBuilder.Activate"/>: engine-typed ones with children named after the field,
    /// project-typed ones with the scene's one object of that type.
    /// </summary>
    public static partial class MainScene
    {
        /// <summary>The MainCanvas root, its UI holders and the other roots, for the areas to place their objects.</summary>
        static GameObject canvas;
        static MainCanvas mainCanvas;
        static GameObject windows;
        static GameObject managers;
        static GameObject mainCamera;
        static GameObject solarSystem;
        static GameObject world;
        static SatelliteManager satelliteManager;
        static GameObject confirmationDialog;

        // The layer the camera tells planets by
        const int PlanetLayer = 8;

        public static void Build()
        {
            Core();

            // The areas, each in its own file MainScene.<Area>.cs
            Planets();
            CameraParts();
            Hud();
            ControlPanelMenus();
            TimeArea();
            Notifications();
            Settings();
            Session();
            InternetCheck();

            // Areas that later jobs complete: placeholders for now (MainScene.Windows.cs)
            SatelliteCatalogue();
            AddSatellites();
            GroundStations();
            Science();
            Overpasses();
            SceneManagement();
            Telemetry();
            SpaceWeather();
            OrbitPlanning();
            MeasureMode();
            Diagnostics();
            Downlinking();
            Macros();

            Wire();
            SceneBuilder.Activate();
        }

        /// <summary>The roots, in Awake order, the managers, the main camera and MainCanvas's own layout.</summary>
        static void Core()
        {
            // Singletons first: the scripts read Singletons.Instance in their Awake
            SceneBuilder.Root("EventSystem", typeof(EventSystem), typeof(Singletons));

            canvas = SceneBuilder.Root("MainCanvas", typeof(Canvas), typeof(GraphicRaycaster), typeof(MainCanvas));
            mainCanvas = canvas.GetComponent<MainCanvas>();
            Layout();

            managers = SceneBuilder.Root("Managers", typeof(JulianDate), typeof(HotkeyManager), typeof(UIViewportDetection));
            SceneBuilder.Child(managers, "LineManager", typeof(LineManager));
            var markers = SceneBuilder.Child<SceneObjectManager>(managers, "SceneObjectManager");
            markers.SceneObjectMarkerPrefab = MarkerPrefab();

            // SatelliteManager, made first for the areas to reach; Wire puts it in the solar system
            satelliteManager = SceneBuilder.Root("SatelliteManager", typeof(SatelliteManager)).GetComponent<SatelliteManager>();

            solarSystem = SceneBuilder.Root("SolarSystem", typeof(PlanetManager));
            world = SceneBuilder.Root("World");
            SceneBuilder.Child(world, "GroundStationManager", typeof(GroundStationManager));
            SceneBuilder.Child(world, "AsteroidManager", typeof(AsteroidManager));

            // CameraControl is added in Wire, last, so that it starts after the objects it targets
            mainCamera = SceneBuilder.Root("Main Camera", typeof(Camera));
            mainCamera.tag = "MainCamera";

            windows = SceneBuilder.Child(canvas, "Windows");
        }

        /// <summary>MainCanvas's holders: sidebars, full screen, the top-right layout that opens and closes, and the confirmation dialogs.</summary>
        static void Layout()
        {
            GameObject dialogs = SceneBuilder.Child(canvas, "DialogsHolder");
            SceneBuilder.Child(dialogs, "DialogLeft", typeof(LayoutElement), typeof(SimpleTween), typeof(LayoutAnimator));
            GameObject right = SceneBuilder.Child(dialogs, "DialogRight");
            SceneBuilder.Child(right, "RightUpperContentHolder");
            SceneBuilder.Button(right, "RightUpperFullScreenBtn", "Full screen");
            GameObject fullScreen = SceneBuilder.Child(canvas, "FullScreenHolder");
            SceneBuilder.Child(fullScreen, "FullScreenContentHolder");
            SceneBuilder.Button(fullScreen, "RightUpperRestoreBtn", "Restore");
            fullScreen.SetActive(false);

            GameObject top = SceneBuilder.Child(canvas, "TopLayout", typeof(LayoutElement), typeof(SimpleTween), typeof(LayoutAnimator));
            SceneBuilder.Button(top, "TopOpenBtn", "Open");
            SceneBuilder.Button(top, "TopCloseBtn", "Close");

            SceneBuilder.Child(canvas, "ConfirmationDialogHolder", typeof(Image)).SetActive(false);
            GameObject dialog = confirmationDialog = SceneBuilder.Prefab("ConfirmationDialog", typeof(ConfirmationDialog));
            GameObject window = SceneBuilder.Child(dialog, "window", typeof(Image));
            SceneBuilder.Label(window, "message", "");
            GameObject close = SceneBuilder.Child(window, "controlsClose");
            SceneBuilder.Button(close, "closeBtn", "Close");
            GameObject cancelAccept = SceneBuilder.Child(window, "controlsCancelAccept");
            SceneBuilder.Button(cancelAccept, "cancelBtn", "Cancel");
            Button accept = SceneBuilder.Button(cancelAccept, "acceptBtn", "Accept");
            SceneBuilder.Set(dialog.GetComponent<ConfirmationDialog>(), "acceptButtonMessage", accept.GetComponentInChildren<Text>());
        }

        /// <summary>The marker that follows an object in the scene: a label with a background, and an icon.</summary>
        static GameObject MarkerPrefab()
        {
            GameObject marker = SceneBuilder.Prefab("SceneObjectMarker", typeof(Canvas), typeof(SceneObjectMarker));
            GameObject root = SceneBuilder.Child(marker, "rootPositionTransform");
            GameObject background = SceneBuilder.Child(root, "backgroundPanel", typeof(Image));
            SceneBuilder.Set(marker.GetComponent<SceneObjectMarker>(), "backgroundImage", background.GetComponent<Image>());
            GameObject text = SceneBuilder.Child(background, "textScalerRect");
            SceneBuilder.Child(text, "textMesh", typeof(TMPro.TextMeshProUGUI));
            SceneBuilder.Child(text, "textIcon", typeof(Image));
            SceneBuilder.Child(SceneBuilder.Child(root, "iconScalerRect"), "iconRawImage", typeof(RawImage));
            SceneBuilder.Child(marker, "icon", typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
            return marker;
        }

        /// <summary>The references that span areas, once every area has made its objects.</summary>
        static void Wire()
        {
            Transform earth = solarSystem.transform.Find("Earth");
            var camera = mainCamera.AddComponent<CameraControl>();
            SceneBuilder.Set(camera, "DefaultTarget", earth);
            camera.PlanetTransform = earth;
            camera.SolarSystem = solarSystem.transform;
            SceneBuilder.Set(satelliteManager, "Planets", solarSystem.transform);
            // The satellites' solar system is SatelliteManager's parent, whose scale is the camera's zoom: it sits there, after the planets
            satelliteManager.transform.SetParent(solarSystem.transform, false);
            SceneBuilder.Set(Get<GroundStationManager>(), "Planets", solarSystem.transform);
            Get<TargetCursor>().Target = earth;
            Get<EquatorialPlane>().target = earth;

            SceneBuilder.Set(mainCanvas, "ConfirmationDialogPrefab", confirmationDialog);
            SceneBuilder.Set(Get<HudManager>(), "timeConversionWindow", Get<TimeConverterWindow>().gameObject);

            // The control panel's menus: each menu, then the windows its buttons open, in the order of its enum
            var panel = Get<EVRAFEN.ControlPanel>();
            SceneBuilder.Set(panel, "addSatelliteMenus", new[] { panel.transform.Find("AddSatelliteMenu").gameObject, Get<EVRAFEN.ObjectCreation.Catalogue.SatelliteCatalogue>().gameObject,
                Get<EVRAFEN.ObjectCreation.Custom.AddSatTLE>().gameObject, Get<EVRAFEN.ObjectCreation.Custom.AddSatElements>().gameObject,
                Get<EVRAFEN.ObjectCreation.Custom.AddWalkerConstellation>().gameObject, Get<EVRAFEN.ObjectCreation.Custom.CreateEphemerisSatelliteWindow>().gameObject });
            SceneBuilder.Set(panel, "addGroundStationMenus", new[] { panel.transform.Find("AddGroundStationMenu").gameObject,
                Get<EVRAFEN.ObjectCreation.Catalogue.AddGSCatalogue>().gameObject, Get<EVRAFEN.ObjectCreation.Custom.AddCustomGS>().gameObject });
            SceneBuilder.Set(panel, "scienceMenus", new[] { panel.transform.Find("ScienceMenu").gameObject, Get<AsteroidPanel>().gameObject, Get<StarFieldManager>().gameObject });
        }

        /// <summary>The window object with its component under the canvas's windows, hidden until opened unless said otherwise.</summary>
        static T Window<T>(string name, bool active = false) where T : Component
        {
            return SceneBuilder.Window<T>(windows, name, active);
        }

        /// <summary>The area's component, wherever it was made in the scene.</summary>
        static T Get<T>() where T : Component
        {
            foreach (GameObject root in new[] { canvas, managers, mainCamera, solarSystem, world, satelliteManager.gameObject })
            {
                T found = root.GetComponentInChildren<T>(true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
