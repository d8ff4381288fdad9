// The Unity player's part (a stand-in): scene 2's satellites: the catalogue, the add-satellite windows, the satellite template with its models, and the satellite tab of the info window.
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
        // The layer the camera tells satellites by
        const int SatelliteLayer = 9;

        /// <summary>The satellite that SatelliteManager copies, for the areas that add their parts to it.</summary>
        static GameObject satelliteTemplate;

        /// <summary>The satellite catalogue (ControlPanel's "From catalogue"): search by name or NORAD id, sort, type filters, the list,
        /// the chosen satellite's elements and TLE with its update, the model choice and the add button.</summary>
        static void SatelliteCatalogue()
        {
            var catalogue = Window<SatelliteCatalogue>("SatelliteCatalogue");
            GameObject go = catalogue.gameObject;
            GameObject filters = SceneBuilder.Child(go, "SearchFiltersGroup", typeof(CanvasGroup));
            catalogue.SearchFiltersGroup = filters.GetComponent<CanvasGroup>();
            Choice(filters, "searchBy", "searchByName:Name", "searchByID:NORAD id");
            Choice(filters, "sortBy", "sortByName:Name", "sortByID:NORAD id");
            Choice(filters, "sortOrder", "sortAscending:Ascending", "sortDescending:Descending");
            foreach (string type in new[] { "filterPayload:Payload", "filterRocketBody:Rocket body", "filterDebris:Debris", "filterTba:Unknown" })
            {
                Toggle(filters, type.Split(':')[0], type.Split(':')[1]).isOn = true;
            }
            SceneBuilder.Button(filters, "filterTypesAll", "All");
            SceneBuilder.Button(filters, "filterTypesNone", "None");

            var searchbar = SceneBuilder.Child<UISearchbar>(go, "Searchbar");
            searchbar.textComponent = SceneBuilder.Child<TextMeshProUGUI>(searchbar.gameObject, "Text");
            searchbar.placeholder = SceneBuilder.Child<TextMeshProUGUI>(searchbar.gameObject, "Placeholder");
            catalogue.Searchbar = searchbar;
            catalogue.ResultsCount = SceneBuilder.Label(go, "ResultsCount", "");
            catalogue.SearchListObject = SearchList<SatelliteCatalogueSearchList>(go, "SatelliteList", "SatelliteItem");
            catalogue.UpdateCatalogueButton = SceneBuilder.Button(go, "UpdateCatalogueButton", "Update catalogue");
            catalogue.UpdateAllTextbox = SceneBuilder.Label(go, "UpdateAllTextbox", "");

            GameObject info = SceneBuilder.Child(go, "SatelliteInfo");
            SceneBuilder.Label(info, "infoName", "");
            var labels = new Text[8];
            var values = new Text[8];
            for (int i = 0; i < labels.Length; i++)
            {
                GameObject row = SceneBuilder.Child(info, "InfoRow" + i);
                labels[i] = SceneBuilder.Label(row, "Label", "");
                values[i] = SceneBuilder.Label(row, "Value", "");
            }
            SceneBuilder.Set(catalogue, "infoLabels", labels);
            SceneBuilder.Set(catalogue, "infoValues", values);
            SceneBuilder.Label(info, "infoTle", "");
            SceneBuilder.Button(info, "updateTLE", "Update TLE");
            SceneBuilder.Label(info, "updateMessage", "");

            SceneBuilder.Set(catalogue, "modelSelection", ModelSelection(go, "modelSelection"));
            Toggle(go, "showName", "Show name").isOn = true;
            Toggle(go, "showOrbitLine", "Show orbit line").isOn = true;
            catalogue.AddItemButton = SceneBuilder.Button(go, "AddItemButton", "Add satellite");
        }

        /// <summary>The windows that add satellites from a TLE, from Keplerian elements, as a Walker constellation and from an ephemeris
        /// file; the satellite template that SatelliteManager copies, with its models; the satellite tab of the info window.</summary>
        static void AddSatellites()
        {
            var tle = Window<AddSatTLE>("AddSatTLE");
            Field(tle.gameObject, "nameInput", "");
            Field(tle.gameObject, "groundFOVInput", "");
            Field(tle.gameObject, "lineOneInput", "");
            Field(tle.gameObject, "lineTwoInput", "");
            SceneBuilder.Label(tle.gameObject, "errorMessage", "");
            CreateControls(tle.gameObject, "createSat");

            var elements = Window<AddSatElements>("AddSatElements");
            foreach (string field in new[] { "nameInput", "semimajorInput", "eccentricityInput", "inclinationInput", "raanInput", "argPerigeeInput", "meanAnomInput", "groundFovInput" })
            {
                Field(elements.gameObject, field, "");
            }
            SceneBuilder.Rows(elements.gameObject);
            CreateControls(elements.gameObject, "createSat");

            var walker = Window<AddWalkerConstellation>("AddWalkerConstellation");
            foreach (string field in new[] { "constellationNameInput:", "numSatsInput:12", "numPlanesInput:3", "phasingInput:1", "inclinationInput:53",
                "altitudeInput:550", "eccentricityInput:0", "groundFOVInput:90" })
            {
                Field(walker.gameObject, field.Split(':')[0], field.Split(':')[1]);
            }
            Toggle(walker.gameObject, "enableGroundSensorCones", "Ground sensor cones");
            Toggle(walker.gameObject, "enableTextLabels", "Names").isOn = true;
            Toggle(walker.gameObject, "enableOrbitLines", "Orbit lines").isOn = true;
            SceneBuilder.Button(walker.gameObject, "create", "Create");

            var ephemeris = Window<CreateEphemerisSatelliteWindow>("CreateEphemerisSatelliteWindow");
            SceneBuilder.Button(ephemeris.gameObject, "pathButton", "Choose file");
            SceneBuilder.Label(ephemeris.gameObject, "pathText", "").gameObject.AddComponent<Tooltip>();
            foreach (string text in new[] { "nameText", "startText", "stopText", "pointCountText" })
            {
                SceneBuilder.Label(ephemeris.gameObject, text, "");
            }
            Toggle(ephemeris.gameObject, "showNameToggle", "Show name").isOn = true;
            Toggle(ephemeris.gameObject, "showOrbitToggle", "Show orbit line").isOn = true;
            Toggle(ephemeris.gameObject, "jumpToEpochCheckBox", "Jump to the ephemeris start").isOn = true;
            SceneBuilder.Button(ephemeris.gameObject, "createButton", "Create");

            SatelliteTab();
            SceneBuilder.Set(satelliteManager, "template", satelliteTemplate = SatelliteTemplate());
            satelliteManager.SatelliteModels = new[] { SceneBuilder.Prefab("ACE") };
        }

        /// <summary>The inactive satellite that SatelliteManager copies (named as Hohmann expects), kept out of the scene's links: child 0 the
        /// ground sensor, child 1 the space sensor (each holding its FOV cone), child 2 the engine's exhaust, and the velocity and longitude-drift vectors.</summary>
        static GameObject SatelliteTemplate()
        {
            GameObject template = SceneBuilder.Prefab("_SatelliteTemplate", typeof(Satellite), typeof(Hohmann));
            template.layer = SatelliteLayer;
            template.SetActive(false);
            var satellite = template.GetComponent<Satellite>();
            foreach (string sensor in new[] { "GroundSensor", "SpaceSensor" })
            {
                SceneBuilder.Child(SceneBuilder.Child(template, sensor), sensor + "Cone", typeof(MeshFilter), typeof(MeshRenderer), typeof(FOVCone));
            }
            SceneBuilder.Child(template, "Exhaust", typeof(MeshFilter), typeof(MeshRenderer));
            foreach (string vector in new[] { "velocityVector", "longitudeDriftVector" })
            {
                GameObject line = SceneBuilder.Child(template, vector, typeof(VectorLine3dObject));
                GameObject holder = SceneBuilder.Child(line, "vectorHolder");
                SceneBuilder.Child(holder, "vector", typeof(LineRenderer));
                SceneBuilder.Child(holder, "vectorEnd");
                SceneBuilder.Set(satellite, vector, line.GetComponent<VectorLine3dObject>());
            }
            var hohmann = template.GetComponent<Hohmann>();
            satellite.hohmannCalcs = hohmann;
            Transform maneuvers = Get<HudManager>().transform.Find("InfoWindow/SatelliteTab/ManeuversTab");
            hohmann.ManeuversTab = maneuvers.gameObject;
            foreach (string name in new[] { "Heading", "SelectTargetBtn", "DockingManeuverBtn", "OffsetSlider", "CustomizeSlider", "FrequencySlider" })
            {
                Transform control = maneuvers.GetChild(1).Find(name);
                SceneBuilder.Set(hohmann, name, control.GetComponent<Selectable>() ?? (Component)control.GetComponent<Text>());
            }
            return template;
        }

        /// <summary>The manoeuvres tab's controls, which each satellite's Hohmann planner uses (its Awake takes the select-target button and the
        /// heading from the transfer window): the rendezvous button and the offset, customise and frequency sliders, each with its label child 3 and value child 4.</summary>
        static void Maneuvers(GameObject content)
        {
            SceneBuilder.Label(content, "Heading", "Select Transfer");
            SceneBuilder.Button(content, "SelectTargetBtn", "Select Target");
            SceneBuilder.Button(content, "DockingManeuverBtn", "Rendezvous");
            foreach (string slider in new[] { "OffsetSlider:Rendezvous Offset:", "CustomizeSlider:Latest Arrival:", "FrequencySlider:Frequency of Checks:" })
            {
                Slider control = SceneBuilder.Child<Slider>(content, slider.Split(':')[0]);
                foreach (string part in new[] { "Background", "Fill Area", "Handle Slide Area" })
                {
                    SceneBuilder.Child(control.gameObject, part);
                }
                SceneBuilder.Label(control.gameObject, "Label", slider.Split(':')[1] + ":");
                SceneBuilder.Label(control.gameObject, "Value", "");
                control.gameObject.SetActive(false);
            }
        }

        /// <summary>The info window's satellite tab: the ECI/ECEF toggle, the edit toggle with the element editor, and three tabs: hardware
        /// (sensors and engine), manoeuvres, and parameters (situational or ephemeris details, Keplerian elements), the last one shown first.</summary>
        static void SatelliteTab()
        {
            GameObject tab = Get<HudManager>().transform.Find("InfoWindow/SatelliteTab").gameObject;
            tab.AddComponent<InfoWindow>();
            var window = tab.AddComponent<SatelliteInfoWindow>();
            SceneBuilder.Button(tab, "eciEcefToggle", "ECI / ECEF").gameObject.AddComponent<SatelliteEcefToggle>();
            var edit = SceneBuilder.Child(tab, "editToggle", typeof(Image), typeof(Tooltip), typeof(ToggleButtonIcon)).GetComponent<ToggleButtonIcon>();
            SceneBuilder.Label(edit.gameObject, "Label", "Edit");
            SceneBuilder.Set(window, "editToggle", edit);
            SceneBuilder.Set(window, "editSatelliteDialogue", ElementEditor(tab));

            RectTransform hardware = InfoTab(tab, 0, "HardwareTab", "Hardware");
            hardware.gameObject.AddComponent<SatelliteHardwareTab>();
            SatelliteSensors(hardware.GetChild(1).gameObject);
            RectTransform maneuvers = InfoTab(tab, 1, "ManeuversTab", "Manoeuvres");
            Maneuvers(maneuvers.GetChild(1).gameObject);
            RectTransform parameters = InfoTab(tab, 2, "ParametersTab", "Parameters");
            parameters.gameObject.AddComponent<SatelliteParametersTab>();
            GameObject headers = parameters.GetChild(1).gameObject;
            InfoHeader(headers, "SituationalDetails:Situation", "Altitude", "Period", "TLE age", "Latitude", "Longitude");
            InfoHeader(headers, "EphemerisDetails:Ephemeris", "Central body", "Frame", "Start", "Stop", "Latitude", "Longitude");
            InfoHeader(headers, "KeplerianElements:Keplerian elements", "Semi-major axis", "Eccentricity", "Inclination", "RAAN", "Argument of perigee", "True anomaly");
            SceneBuilder.Set(tab.GetComponent<InfoWindow>(), "Tabs", new[] { hardware, maneuvers, parameters });
            SceneBuilder.Set(tab.GetComponent<InfoWindow>(), "favouriteStar", tab.transform.parent.Find("infoWindowFavouriteStar").GetComponent<Toggle>());
        }

        /// <summary>A tab of an info window: child 0 its button (which shows it), child 1 its content.</summary>
        static RectTransform InfoTab(GameObject window, int index, string name, string label)
        {
            GameObject tab = SceneBuilder.Child(window, name);
            var info = window.GetComponent<InfoWindow>();
            SceneBuilder.Button(tab, "TabButton", label).onClick.AddPersistentListener(() => info.SetTabActive(index));
            SceneBuilder.Child(tab, "HeaderContainer");
            return (RectTransform)tab.transform;
        }

        /// <summary>A collapsible header ("name:title") whose content holds one row a value (label child 0, value child 1).</summary>
        static void InfoHeader(GameObject container, string header, params string[] rows)
        {
            GameObject go = SceneBuilder.Child(container, header.Split(':')[0], typeof(LayoutElement), typeof(CollapsibleHeader));
            SceneBuilder.Label(go, "Title", header.Split(':')[1]);
            SceneBuilder.Child(go, "ArrowExpand", typeof(Image));
            SceneBuilder.Child(go, "ArrowCollapse", typeof(Image));
            GameObject content = SceneBuilder.Child(go, "HeaderContent");
            foreach (string row in rows)
            {
                GameObject item = SceneBuilder.Child(content, row, typeof(ContentItemWithText));
                SceneBuilder.Label(item, "Label", row);
                SceneBuilder.Label(item, "Value", "");
            }
        }

        /// <summary>The hardware tab's content: child 0 the antenna encryption (hidden by the tab), then the sensors, the engine and the
        /// error message; SatelliteSensors on the content, its inputs sending their values to it when their edit ends.</summary>
        static void SatelliteSensors(GameObject content)
        {
            var sensors = content.AddComponent<SatelliteSensors>();
            // The antenna encryption items that SatelliteHardwareTab names (a label, the choice, its switch, the update status)
            GameObject encryption = SceneBuilder.Child(content, "AntennaEncryption");
            GameObject label = SceneBuilder.Child(encryption, "antennaEncryptionLabel", typeof(ContentItemWithText));
            SceneBuilder.Label(label, "Label", "Antenna encryption");
            SceneBuilder.Label(label, "Value", "");
            GameObject choice = SceneBuilder.Child(encryption, "antennaEncryptionDropdown", typeof(ContentItemWithDropdown));
            SceneBuilder.Label(choice, "Label", "Encryption");
            SceneBuilder.Dropdown(choice, "Dropdown");
            GameObject on = SceneBuilder.Child(encryption, "antennaEncryptionToggle", typeof(ContentItemWithToggle));
            SceneBuilder.Label(on, "Label", "Encrypted");
            SceneBuilder.Child(on, "Toggle", typeof(Image), typeof(Toggle));
            GameObject status = SceneBuilder.Child(encryption, "antennaEncryptionUpdateStatus", typeof(ContentItemWithText));
            SceneBuilder.Label(status, "Label", "Status");
            SceneBuilder.Label(status, "Value", "");
            GameObject sensor = SceneBuilder.Child(content, "Sensors");
            SceneBuilder.Child(sensor, "sensorDropdown", typeof(Image), typeof(Dropdown));
            Toggle(sensor, "sensorEnabledToggle", "Shown");
            SceneBuilder.Child(sensor, "fovEditToggle", typeof(Image), typeof(Tooltip), typeof(ToggleButtonIcon));
            SceneBuilder.Button(sensor, "fovSaveButton", "Save");
            Field(sensor, "fovInput", "");
            InputField power = Field(sensor, "powerInput", "");
            power.onEndEdit.AddPersistentListener(_ => sensors.SensorValueChanged(power));
            GameObject engine = SceneBuilder.Child(content, "Engine");
            SceneBuilder.Child(engine, "engineDropdown", typeof(Image), typeof(Dropdown));
            InputField thrust = Field(engine, "thrustInput", "");
            thrust.onEndEdit.AddPersistentListener(_ => sensors.EngineValueChanged(thrust));
            InputField isp = Field(engine, "ispInput", "");
            isp.onEndEdit.AddPersistentListener(_ => sensors.EngineValueChanged(isp));
            SceneBuilder.Label(engine, "propellantText", "");
            SceneBuilder.Label(engine, "StatusText", "");
            SceneBuilder.Label(content, "ErrorText", "");
        }

        /// <summary>The element editor that the edit toggle opens: name, elements, category, error, save and close.</summary>
        static EditSatElements ElementEditor(GameObject parent)
        {
            var editor = SceneBuilder.Window<EditSatElements>(parent, "EditSatElements", false);
            foreach (string field in new[] { "Name", "SemiMajor", "Ecc", "Inc", "RAAN", "ArgP", "TrueAnom" })
            {
                Field(editor.gameObject, field, "");
            }
            Dropdown category = SceneBuilder.Child(editor.gameObject, "CategoryDropdown", typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
            foreach (string name in new[] { "Friend", "Foe", "Neutral", "Unknown" })
            {
                category.options.Add(new Dropdown.OptionData(name));
            }
            SceneBuilder.Label(editor.gameObject, "ErrorText", "");
            SceneBuilder.Button(editor.gameObject, "saveButton", "Save");
            SceneBuilder.Button(editor.gameObject, "CloseButton", "Close");
            return editor;
        }

        /// <summary>A creation window's model choice, name and orbit toggles and its create button.</summary>
        static void CreateControls(GameObject window, string create)
        {
            SceneBuilder.Set(window.GetComponent<MonoBehaviour>(), "buttonPanel", ModelSelection(window, "buttonPanel"));
            Toggle(window, "showName", "Show name").isOn = true;
            Toggle(window, "showOrbit", "Show orbit line").isOn = true;
            SceneBuilder.Button(window, create, "Create");
        }

        /// <summary>The model choice: a button a satellite model, made from the blank button (its label child 0).</summary>
        static SatelliteButtonPanel ModelSelection(GameObject parent, string name)
        {
            var panel = SceneBuilder.Child<SatelliteButtonPanel>(parent, name);
            panel.blankButtonPrefab = SceneBuilder.Prefab("ModelButton", typeof(Image), typeof(Button)).GetComponent<Button>();
            SceneBuilder.Label(panel.blankButtonPrefab.gameObject, "Text", "");
            return panel;
        }

        /// <summary>A searchable list: its viewport (20 rows high) and content, and the item prefab (a button, two texts) it makes the rows from.</summary>
        static GameObject SearchList<T>(GameObject parent, string name, string item) where T : LoopScrollRect
        {
            var list = SceneBuilder.Child<T>(parent, name);
            list.viewport = (RectTransform)SceneBuilder.Child(list.gameObject, "Viewport").transform;
            list.viewport.sizeDelta = new Vector2(300, 600);
            list.content = (RectTransform)SceneBuilder.Child(list.viewport.gameObject, "Content").transform;
            GameObject row = SceneBuilder.Prefab(item, typeof(RectTransform), typeof(Image), typeof(Button));
            ((RectTransform)row.transform).sizeDelta = new Vector2(300, 30);
            SceneBuilder.Label(row, "MainText", "");
            SceneBuilder.Label(row, "SubText", "");
            list.prefabSource.prefabName = row;
            return list.gameObject;
        }

        /// <summary>Toggles of which one is on (the first), in a group ("field:label").</summary>
        static void Choice(GameObject parent, string name, params string[] toggles)
        {
            var group = SceneBuilder.Child<ToggleGroup>(parent, name);
            foreach (string toggle in toggles)
            {
                Toggle(group.gameObject, toggle.Split(':')[0], toggle.Split(':')[1]).group = group;
            }
            group.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
        }

        /// <summary>An input field with its text and placeholder.</summary>
        static InputField Field(GameObject parent, string name, string text)
        {
            InputField field = SceneBuilder.Child(parent, name, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            field.image = field.GetComponent<Image>();
            field.textComponent = SceneBuilder.Child<Text>(field.gameObject, "Text");
            field.placeholder = SceneBuilder.Child<Text>(field.gameObject, "Placeholder");
            field.text = text;
            return field;
        }
    }
}
