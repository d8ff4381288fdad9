// The Unity player's part (a stand-in): scene 3, the satellite factory, built in code.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Build index 3: the satellite factory. SatelliteFactory (kept across scene loads) holds the parts, Workbench holds the satellite
    /// being built (its child 0) and goes back to the login scene on Home; ModelTool on the camera places the chosen part; the canvas
    /// has the part catalogue pages, the tallies, the telemetry wizard and list, the explode slider, and the save and load panels.
    /// The parts (SatelliteFactory.partDetails, the scene's inspector data: a name and a category each) are three a category, their models
    /// blank unit cubes. The orthographic camera looks at the bench from the front, the bench a little right of the view's centre.
    /// </summary>
    public static class FactoryScene
    {
        static SatelliteFactory.PartDetails[] parts;
        static GameObject models;

        public static void Build()
        {
            SceneBuilder.Root("EventSystem", typeof(EventSystem));
            var factory = SceneBuilder.Root("SatelliteFactory", typeof(SatelliteFactory)).GetComponent<SatelliteFactory>();
            factory.partDetails = Parts();
            SceneBuilder.Root("Managers", typeof(HotkeyManager));
            var bench = SceneBuilder.Root("Workbench", typeof(Workbench)).GetComponent<Workbench>();
            bench.transform.position = new Vector3(2f, 0f, 0f);

            GameObject canvas = SceneBuilder.Root("Canvas", typeof(Canvas));
            var catalogue = SceneBuilder.Child<CataloguePageManager>(canvas, "Catalogue");
            catalogue.CataloguePagePrefab = PagePrefab();
            catalogue.CatalogueItemPrefab = ItemPrefab();

            var tally = SceneBuilder.Child<TallyPanel>(canvas, "TallyPanel");
            tally.batterySprites = new[] { new Sprite { name = "Empty" }, new Sprite { name = "Low" }, new Sprite { name = "Half" }, new Sprite { name = "Full" } };
            GameObject definer = SceneBuilder.Child(tally.gameObject, "definer");
            foreach (string field in new[] { "definer_electricityRequired", "definer_electricityAvailable", "definer_weight", "definer_price" })
            {
                SceneBuilder.Child<InputField>(definer, field).text = "0.0";
            }
            SceneBuilder.Button(definer, "SaveValues", "Save values").onClick.AddPersistentListener(tally.SaveDefinerValues);
            SceneBuilder.Button(tally.gameObject, "DefineValues", "Define part values").onClick.AddPersistentListener(() => definer.SetActive(true));

            var wizard = SceneBuilder.Child<TelemetryWizard>(canvas, "TelemetryWizard");
            SceneBuilder.Label(wizard.gameObject, "Title", "Telemetry Wizard");
            foreach (string field in new[] { "Min", "Unit", "Max", "Name" })
            {
                SceneBuilder.Child<InputField>(wizard.gameObject, field);
            }
            SceneBuilder.Button(wizard.gameObject, "Add", "Add").onClick.AddPersistentListener(wizard.Validate);
            SceneBuilder.Button(wizard.gameObject, "Skip", "Skip").onClick.AddPersistentListener(() => bench.WizardScan(true));
            SceneBuilder.Button(wizard.gameObject, "Close", "Close").onClick.AddPersistentListener(() => bench.RunTelemetryWizard(false));
            SceneBuilder.Label(wizard.gameObject, "Counter", "");
            wizard.gameObject.SetActive(false);
            bench.telemetryWizard = wizard;

            var list = SceneBuilder.Child<TelemetryList>(canvas, "TelemetryList");
            list.existingSetPrefab = SceneBuilder.Prefab("ExistingSet", typeof(Image));
            list.scroll = SceneBuilder.Child<ScrollRect>(list.gameObject, "scroll");
            list.scroll.content = SceneBuilder.Child(list.scroll.gameObject, "Content").GetComponent<RectTransform>();

            var exploder = SceneBuilder.Child<SatelliteExploder>(canvas, "Exploder");
            SceneBuilder.Set(exploder, "catalogue", catalogue.GetComponent<RectTransform>());
            // the slider works in the sliding mode, which its toggle sets
            Toggle mode = SceneBuilder.Child<Toggle>(exploder.gameObject, "explosionModeButton");
            Slider slider = SceneBuilder.Child<Slider>(exploder.gameObject, "explosionSlider");
            mode.onValueChanged.AddPersistentListener(exploder.ToggleSlidingMode);
            mode.onValueChanged.AddPersistentListener(slider.gameObject.SetActive);
            slider.gameObject.SetActive(false);

            GameObject tools = SceneBuilder.Child(canvas, "Tools");
            SceneBuilder.Button(tools, "New", "New").onClick.AddPersistentListener(() => bench.New());
            SceneBuilder.Button(tools, "Wipe", "Wipe").onClick.AddPersistentListener(bench.Wipe);
            SceneBuilder.Button(tools, "TelemetryWizardButton", "Telemetry wizard").onClick.AddPersistentListener(() => bench.RunTelemetryWizard(true));
            InputField name = SceneBuilder.Child<InputField>(tools, "SatelliteName");
            name.onValueChanged.AddPersistentListener(bench.CheckOverwrite);
            SceneBuilder.Label(tools, "fileExistsWarning", "A satellite of that name exists").gameObject.SetActive(false);
            SceneBuilder.Child<InputField>(tools, "urlTextBox").onEndEdit.AddPersistentListener(bench.UpdateJsonURL);
            SceneBuilder.Button(tools, "Save", "Save").onClick.AddPersistentListener(() => bench.Save(name.text));
            SceneBuilder.Child(tools, "loadingWheel", typeof(Image)).SetActive(false);
            SceneBuilder.Set(bench, "fileExistsWarning", tools.transform.Find("fileExistsWarning").gameObject);
            bench.urlTextBox = tools.transform.Find("urlTextBox").GetComponent<InputField>();
            bench.loadingWheel = tools.transform.Find("loadingWheel").GetComponent<Image>();

            var files = SceneBuilder.Child<SelectBuilderFile>(canvas, "LoadSatellite");
            files.parentTransform = SceneBuilder.Child(files.gameObject, "Files").transform;
            SceneBuilder.Button(files.gameObject, "Close", "Close").onClick.AddPersistentListener(() => files.gameObject.SetActive(false));
            SceneBuilder.Button(tools, "Load", "Load").onClick.AddPersistentListener(() => files.gameObject.SetActive(true));
            files.gameObject.SetActive(false);
            GameObject fileButton = SceneBuilder.Prefab("FileButton", typeof(Image), typeof(Button));
            SceneBuilder.Child<Text>(fileButton, "Text");
            files.fileButtonPrefab = fileButton;

            // ModelTool reads the instances above in Start: the camera comes last
            GameObject camera = SceneBuilder.Root("Main Camera", typeof(Camera), typeof(ModelTool));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.GetComponent<ModelTool>().positioningSphere = SceneBuilder.Child(camera, "positioningSphere", typeof(MeshFilter), typeof(MeshRenderer)).transform;
            SceneBuilder.Button(canvas, "cancelButton", "Cancel").gameObject.SetActive(false);
            camera.GetComponent<ModelTool>().cancelButton = canvas.transform.Find("cancelButton").GetComponent<Button>();
            camera.GetComponent<ModelTool>().cancelButton.onClick.AddPersistentListener(camera.GetComponent<ModelTool>().Delete);
            SceneBuilder.Activate();
        }

        /// <summary>The parts, made once: their models stand for assets, kept across scene loads as the SatelliteFactory that holds them is.</summary>
        static SatelliteFactory.PartDetails[] Parts()
        {
            if (parts != null && parts[0].model != null)
            {
                return parts;
            }
            models = new GameObject("[Part models]");
            models.SetActive(false);
            Object.DontDestroyOnLoad(models);
            parts = new[]
            {
                Part("Solar panel", SatelliteFactory.PartCategory.Power), Part("Deployable solar array", SatelliteFactory.PartCategory.Power),
                Part("RTG", SatelliteFactory.PartCategory.Power),
                Part("Dish antenna", SatelliteFactory.PartCategory.Comms), Part("Patch antenna", SatelliteFactory.PartCategory.Comms),
                Part("Whip antenna", SatelliteFactory.PartCategory.Comms),
                Part("Thruster", SatelliteFactory.PartCategory.Motion), Part("Reaction wheel", SatelliteFactory.PartCategory.Motion),
                Part("Magnetorquer", SatelliteFactory.PartCategory.Motion),
                Part("Battery", SatelliteFactory.PartCategory.Internals), Part("On-board computer", SatelliteFactory.PartCategory.Internals),
                Part("Star tracker", SatelliteFactory.PartCategory.Internals),
                Part("Cube", SatelliteFactory.PartCategory.Shapes), Part("Cylinder", SatelliteFactory.PartCategory.Shapes),
                Part("Plate", SatelliteFactory.PartCategory.Shapes),
                Part("1U frame", SatelliteFactory.PartCategory.Cubesat), Part("3U frame", SatelliteFactory.PartCategory.Cubesat),
                Part("6U frame", SatelliteFactory.PartCategory.Cubesat),
                Part("Camera", SatelliteFactory.PartCategory.Payload), Part("Spectrometer", SatelliteFactory.PartCategory.Payload),
                Part("Magnetometer", SatelliteFactory.PartCategory.Payload)
            };
            return parts;
        }

        /// <summary>A part with a blank model: a unit cube.</summary>
        static SatelliteFactory.PartDetails Part(string name, SatelliteFactory.PartCategory category)
        {
            GameObject model = SceneBuilder.Child(models, name, typeof(MeshFilter), typeof(MeshRenderer));
            var cube = new Mesh { name = name };
            // The mesh holds only two opposite corners and no triangles, so it draws nothing in
            // Unity. RecalculateBounds still gives it the bounds of a unit cube centred on the
            // origin, and those bounds are all this model offers in place of a real part's
            // geometry.
            cube.vertices = new[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f) };
            cube.RecalculateBounds();
            model.GetComponent<MeshFilter>().sharedMesh = cube;
            return new SatelliteFactory.PartDetails { name = name, category = category, model = model };
        }

        /// <summary>A catalogue page: child 0 its title, 1 and 2 the previous and next buttons, 3 the scroll area of its items.</summary>
        static GameObject PagePrefab()
        {
            GameObject page = SceneBuilder.Prefab("CataloguePage", typeof(Image));
            SceneBuilder.Label(page, "Title", "");
            SceneBuilder.Button(page, "Previous", "<");
            SceneBuilder.Button(page, "Next", ">");
            ScrollRect scroll = SceneBuilder.Child<ScrollRect>(page, "Scroll");
            scroll.content = SceneBuilder.Child(scroll.gameObject, "Content").GetComponent<RectTransform>();
            return page;
        }

        /// <summary>A catalogue item, a button: child 0 its frame, 1 its name, 2 the turning showcase that holds the part's model.</summary>
        static GameObject ItemPrefab()
        {
            GameObject item = SceneBuilder.Prefab("CatalogueItem", typeof(Image), typeof(Button), typeof(CatalogueButton));
            SceneBuilder.Child(item, "Frame", typeof(Image));
            SceneBuilder.Label(item, "Name", "");
            SceneBuilder.Child(item, "Showcase", typeof(ShowcaseRotate));
            return item;
        }
    }
}
