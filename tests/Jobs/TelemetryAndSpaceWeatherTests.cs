/*
 * Drives the running program through its own command interpreter, as a player would, and checks
 * telemetry alerts, pinned graphs and their saved layouts, the exploded view's part selection, the
 * space-weather hazard colours and the particle and alpha graphs. Most tests start from
 * ExplodedAce, which loads the main scene, adds the catalogue ACE satellite, waits for its demo
 * telemetry and opens the exploded view. Those tests end with LeaveExplodedView, which closes the
 * view and waits for its UI to deactivate. Results are read either from the reply strings Do
 * returns or from scene components found by type and hierarchy path. The colour test compares the
 * panel against a status it fetches itself over HTTP from the test server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using EVRAFEN.Telemetry;
using Newtonsoft.Json.Linq;
using Tests.Program;
using Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>Telemetry, space weather and exploded-view diagnostics, from the start, through the player's commands.</summary>
    [Collection("Player")]
    public class TelemetryAndSpaceWeatherTests
    {
        /// <summary>
        /// Every step goes through the program's command parser, and assertions lean on its reply
        /// text, such as replies starting "Clicked" or ending "(now on).".
        /// </summary>
        static string Do(string command) => global::Player.Program.Execute(command);

        /// <summary>
        /// Returns the first matching object, so these tests rely on one instance of each panel
        /// being present at a time.
        /// </summary>
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>The text shown at the path under the space-weather panel.</summary>
        static string Shown(string path) => Find<ApiWeatherScales>().transform.Find(path).GetComponent<Text>().text;

        /// <summary>From the start: ACE added from the catalogue (the program makes it the ACE demo satellite, whose telemetry it fetches
        /// from the server), chosen by its marker, and seen in the exploded view with its systems listed.</summary>
        static Satellite ExplodedAce()
        {
            // The scene is reloaded so each test starts from the same state.
            Scene.LoadMain();
            // ExplodedMode is static state, set here by type name. Clearing it makes the
            // openExplodedView click below switch the view on, as its "(now on)." check expects.
            EvrafenSceneState.ExplodedMode = false;
            Do("click satelliteMenuToggle");
            Do("click addSatelliteFromCatalogueButton");
            // The catalogue list fills in over frames, so the click is retried until the ACE entry
            // exists and the reply starts "Clicked".
            Scene.RunUntil(() => Do("click Content/ACE").StartsWith("Clicked"));
            Do("click AddItemButton");
            // Waits for exactly one satellite whose demo data has finished loading. Every test
            // built on this reads values from that telemetry.
            Scene.RunUntil(() => SatelliteManager.Instance.Satellites.Count == 1 && !SatelliteManager.Instance.Satellites[0].IsDemoDataStillLoading);
            Satellite ace = SatelliteManager.Instance.Satellites[0];
            Assert.Equal("ace", ace.PrivedexID);
            // The satellite is chosen through its marker in the scene before the exploded view is
            // opened.
            Assert.StartsWith("Clicked", Do("click \"ACE/SceneObjectMarker(Clone)\""));
            Assert.EndsWith("(now on).", Do("click openExplodedView"));
            // The systems list appears only after the view opens. Retrying the MAG click both
            // waits for that list and leaves MAG clicked, which later pins a MAG panel.
            Scene.RunUntil(() => Do("click Content/MAG").StartsWith("Clicked"));
            FrameRunner.Run(0.2f, 0.05f);
            return ace;
        }

        /// <summary>
        /// Looks up a systems-window row by its object name under the list's content.
        /// </summary>
        static SystemsAndCommandsButton Row(string name) => Find<SystemsAndCommandsWindow>().transform.Find("dataList/Viewport/Content/" + name).GetComponent<SystemsAndCommandsButton>();

        /// <summary>
        /// The null-conditional makes a missing object read as false instead of throwing, so absent
        /// and inactive icons count alike.
        /// </summary>
        static bool Shows(string path) => Find<SystemsAndCommandsWindow>().transform.Find(path)?.gameObject.activeInHierarchy == true;

        [Fact]
        public void AnItemOutsideItsAlertLimitIsMarkedAndPinnedAsAGraphAndADetailRowInAlert()
        {
            ExplodedAce();
            // The server's last Bz, -21.37 nT, is below its alert limit (-20); its system and item are marked
            Assert.True(Shows("dataList/Viewport/Content/MAG/ParentHolder/parentAlertIcon"));
            Assert.True(Shows("dataList/Viewport/Content/Magnetic Field Bz/ChildHolder/childAlertIcon"));
            // Power keeps its icon hidden, so the marking is per system and not global.
            Assert.False(Shows("dataList/Viewport/Content/Power/ParentHolder/parentAlertIcon"));

            // Clicking the item pins it both as a graph widget and as a row in the details panel.
            Assert.StartsWith("Clicked", Do("click \"Magnetic Field Bz\""));
            FrameRunner.Run(0.5f, 0.05f);
            var graph = Find<WidgetLayout>().transform.Find("widgetLayout/Magnetic Field Bz/graph").GetComponent<ChartAndGraph.GraphChartBase>();
            List<(double X, double Y)> points = graph.DataSource.Categories["Magnetic Field Bz"].Points;
            Assert.Equal(61, points.Count);
            // The last plotted point is the server's last value, compared to six decimal places
            // because Y is a double.
            Assert.Equal(-21.37, points[^1].Y, 6);
            // Single also asserts that the just-pinned item is the only detail row.
            TelemetryDetailsItem row = Find<TelemetryDetailsPanel>().GetTelemetryDetailsItems().Single();
            Assert.Equal("-21.37 nT", row.GetDisplayedValue());
            Assert.Equal(EVRAFEN.Telemetry.TelemetryData.NominalStatus.Alert, row.Status);
            // The panel's overall status follows its one row into Alert.
            Assert.Equal(EVRAFEN.Telemetry.TelemetryData.NominalStatus.Alert, Find<TelemetryDetailsPanel>().Status);
            // an expected update within a second: the value is older than that
            Do("type expectedUpdateRange/secondInput 1");
            // With a one-second expected update range, the older value marks the row out of range.
            Assert.True(row.IsOutOfExpectedRange);
            LeaveExplodedView();
        }

        static void LeaveExplodedView()
        {
            // The same button toggles the view, so an ending of "(now off)." confirms it had been
            // on.
            Assert.EndsWith("(now off).", Do("click openExplodedView"));
            // The parts collapse, then the view is left
            Scene.RunUntil(() => !Find<SatDiagnostics>().transform.Find("explodedViewUI").gameObject.activeSelf);
        }

        [Fact]
        public void ASavedLayoutLoadsBackTheSameItems()
        {
            ExplodedAce();
            Do("click \"Magnetic Field Bz\"");
            Do("click \"Magnetic Field Bt\"");
            FrameRunner.Run(0.5f, 0.05f);
            // In edit mode the Bz graph is dragged by its highlight: pressed, moved, released
            Vector2 before = BzPosition();
            // The first click enters layout edit mode; the second click below leaves it after the
            // drag.
            Do("click toggleLayoutBtn");
            Do("hover \"Magnetic Field Bz/Highlight\"");
            // The reply's path proves the press landed on the Bz highlight, which is the drag
            // handle.
            Assert.EndsWith("Pointer down on MainCanvas/Windows/PinnedTelemetry/widgetLayout/Magnetic Field Bz/Highlight.", Do("down Mouse0"));
            // Frames run between move and release so the drag is processed before the button comes
            // up.
            Do("mouse 600 200");
            FrameRunner.Run(0.2f, 0.05f);
            Do("up Mouse0");
            Do("click toggleLayoutBtn");
            Vector2 dragged = BzPosition();
            Assert.NotEqual(before, dragged);
            // A unique temporary path per run, deleted in finally whether or not the assertions
            // pass.
            string file = Path.Combine(Path.GetTempPath(), "evrafen-layout-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                Do("click savePinnedTelemetryLayoutBtn");
                // The save button opens a file prompt, and "answer" supplies the path to it.
                Assert.StartsWith("Answered", Do("answer " + file));
                string[] saved = Pinned();
                // MAG is pinned too, from the MAG click made while opening the view; Pinned sorts
                // names ordinally.
                Assert.Equal(new[] { "MAG", "Magnetic Field Bt", "Magnetic Field Bz" }, saved);

                Do("click \"widgetLayout/Magnetic Field Bz/removeBtn\"");
                Do("click \"widgetLayout/MAG/closePanelBtn\"");
                FrameRunner.Run(0.2f, 0.05f);
                // Removing Bz and closing MAG leaves only Bt, so the load must bring the other two
                // back.
                Assert.Equal(new[] { "Magnetic Field Bt" }, Pinned());

                Do("click loadPinnedTelemetryLayoutBtn");
                Assert.StartsWith("Answered", Do("answer " + file));
                FrameRunner.Run(0.5f, 0.05f);
                Assert.Equal(saved, Pinned());
                // The load restores the dragged position, not just the set of widgets.
                Assert.Equal(dragged, BzPosition());
                // Only the two items get detail rows; the MAG system panel does not.
                Assert.Equal(2, Find<TelemetryDetailsPanel>().GetTelemetryDetailsItems().Count);

                // the loaded layout goes on saving itself
                Do("click \"widgetLayout/Magnetic Field Bt/removeBtn\"");
                FrameRunner.Run(0.2f, 0.05f);
                // After Bt is removed, the layout file lists only Bz's ID under the "ace" key, so
                // the loaded layout keeps writing to that file.
                var graphs = JObject.Parse(File.ReadAllText(SaveDataPaths.TelemetryItemsLayoutFile))["GraphsTelemetryItems"]["ace"];
                Assert.Equal(new[] { "ace-mag-bz" }, graphs.Select(item => (string)item["TelemetryID"]));
            }
            finally
            {
                File.Delete(file);
            }
            LeaveExplodedView();
        }

        static Vector2 BzPosition() => Find<WidgetLayout>().transform.Find("widgetLayout/Magnetic Field Bz").GetComponent<Widget>().GetPosition();

        /// <summary>The names of the widgets shown in the pinned-telemetry grid, sorted.</summary>
        static string[] Pinned() => Find<WidgetLayout>().transform.Find("widgetLayout").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        [Fact]
        public void HoveringASystemSelectsItsPartWhoseBoxListsItsTelemetryUntilTheViewIsLeft()
        {
            ExplodedAce();
            var view = Find<ExplodedView>();
            // The exploded view has spawned its model as a child; after leaving, it must have
            // none.
            Assert.True(view.transform.GetChild(0).gameObject.activeSelf);

            // Hovering a system row, without clicking, selects the part of the same name.
            Assert.StartsWith("Pointer over", Do("hover Content/MAG"));
            Assert.Equal("MAG", view.SelectedPart.name);
            var box = Find<EVRAFEN.Telemetry.SatellitePartInfoBox>();
            // Each info-box row's text pieces are joined with spaces, giving "name value unit".
            string[] rows = box.GetComponentsInChildren<InfoBoxTelemetryItem>().Select(item => string.Join(" ", item.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text))).ToArray();
            Assert.Equal(new[] { "Magnetic Field Bt 23.52 nT", "Magnetic Field Bz -21.37 nT" }, rows);

            Do("hover Content/SIS");
            FrameRunner.Run(0.1f, 0.05f);
            Assert.Equal("SIS", view.SelectedPart.name);
            // SIS carries one telemetry item, so the box now lists a single row.
            Assert.Single(box.GetComponentsInChildren<InfoBoxTelemetryItem>());

            LeaveExplodedView();
            Assert.Equal(0, view.transform.childCount);
            Assert.False(box.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheScalesShowTheServersCurrentValuesAndDayMaximaInTheirHazardColours()
        {
            Scene.LoadMain();
            var scales = Find<ApiWeatherScales>();
            // Index 0 is the "no data" colour, so this waits until the G colour shows that a real
            // status has arrived.
            Scene.RunUntil(() => scales.HazardScaleColors.Skip(1).Contains(scales.GCurrent.color));

            JObject status = ServerStatus();
            // The NOAA scales: R from the long X-ray flux (W/m2), S from the >10 MeV protons (pfu), G from Kp; colour 0 is "no data"
            int Level(double value, params double[] steps) => value <= 0 ? 0 : 1 + steps.Count(step => value >= step);
            // For example, an X-ray flux of 2e-4 passes 1e-5, 5e-5 and 1e-4, so its level is 4.
            int R(string key) => Level((double)status[key], 1e-5, 5e-5, 1e-4, 1e-3, 2e-3);
            int S(string key) => Level((double)status[key], 10, 100, 1000, 1e4, 1e5);
            int G(string key) => Level((double)status[key], 5, 6, 7, 8, 9);
            // Each current and day-maximum image must carry the colour at the level computed from
            // the same status.
            Assert.Equal(scales.HazardScaleColors[R("r_hazard")], scales.RCurrent.color);
            Assert.Equal(scales.HazardScaleColors[R("r_hazard_max")], scales.RMax.color);
            Assert.Equal(scales.HazardScaleColors[S("s_hazard")], scales.SCurrent.color);
            Assert.Equal(scales.HazardScaleColors[S("s_hazard_max")], scales.SMax.color);
            Assert.Equal(scales.HazardScaleColors[G("g_hazard")], scales.GCurrent.color);
            Assert.Equal(scales.HazardScaleColors[G("g_hazard_max")], scales.GMax.color);
        }

        /// <summary>The server stand-in's /spwx/status answer to the test user.</summary>
        static JObject ServerStatus()
        {
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = TestServer.User, ["password"] = TestServer.Password });
            // Logs in with a form post and reads the bearer token; .Result blocks until each
            // request completes.
            string token = (string)JObject.Parse(client.PostAsync(TestServer.Url + "/login", form).Result.Content.ReadAsStringAsync().Result)["access_token"];
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            // Only the "status" object of the reply is returned; the using declaration disposes
            // the client afterwards.
            return (JObject)JObject.Parse(client.GetStringAsync(TestServer.Url + "/spwx/status").Result)["status"];
        }

        [Fact]
        public void TheParticleFilesValuesReachTheP1LineAndItsAxesAndZoomSpreadsThem()
        {
            Scene.LoadMain();
            Assert.EndsWith("is on.", Do("toggle P1 on"));

            // The file's P1 column as the graph plots it: its first and last rows and the row the reader skips (its fourth line) left out
            string file = Path.Combine(Application.dataPath, "Resources/DataFiles/SpaceWeatherCSVs/ace_epam_32s-pt2.csv");
            // Skip(1) drops the header; column 1 is P1, parsed with the invariant culture so a
            // decimal point always parses.
            List<double> p1 = File.ReadAllLines(file).Skip(1).Select(line => double.Parse(line.Split(',')[1], CultureInfo.InvariantCulture)).ToList();
            // The last row is dropped, and then indices 0 and 2. For example, data rows a to f
            // leave b, d and e.
            List<double> plotted = p1.Take(p1.Count - 1).Where((_, row) => row != 0 && row != 2).ToList();
            double min = plotted.Min(), max = plotted.Max();

            var graph = Find<PEGraph>();
            List<Vector2> line = graph.lines[0].points2;
            // The line holds two fewer points than the values kept above.
            Assert.Equal(plotted.Count - 2, line.Count);
            // Y is scaled into 240 units and truncated. For example, with min 10 and max 30, the
            // value 20 gives 120; the first point's x is 0.
            Assert.Equal(new Vector2(0, (int)(240 / (max - min) * (plotted[0] - min))), line[0]);
            Assert.Equal((int)(240 / (max - min) * (plotted[50] - min)), line[50].y);
            // Unzoomed, the line ends near an x of 550, and its x values must rise strictly.
            Assert.InRange(line[^1].x, 540, 560);
            Assert.True(line.Zip(line.Skip(1), (a, b) => a.x < b.x).All(rising => rising));
            const string axes = "GraphWindow/PEGraph/graphArea/linesArea/";
            // The "####.00" format drops a leading zero, so 0.5 would show as ".50".
            Assert.Equal(min.ToString("####.00"), Shown(axes + "yCoordsParent/YLabel0"));
            Assert.Equal(max.ToString("####.00"), Shown(axes + "yCoordsParent/YLabel4"));
            Assert.Equal("00:02", Shown(axes + "xCoordsParent/XLabel0"));
            Assert.Equal("03:58", Shown(axes + "xCoordsParent/XLabel4"));

            Do("click PEGraph/ZoomButton");
            Do("slider PEGraph/zoomInOptionsWindow/zoomSlider 0.5");
            // A zoom of 0.5 about doubles the last x, and the last time label moves to 02:00.
            Assert.InRange(graph.lines[0].points2[^1].x, 1080, 1120);
            Assert.Equal("02:00", Shown(axes + "xCoordsParent/XLabel4"));

            // The range window's day, month and year fields and its Apply: the graph's own messages in its error window
            const string range = "PEGraph/rangeOptionsWindow/";
            // Types each date field, applies the range and returns the text in the graph's error
            // window.
            string Apply(string day, string month, string year)
            {
                Do($"type {range}dateInputs/Day {day}");
                Do($"type {range}dateInputs/Month {month}");
                Do($"type {range}dateInputs/Year {year}");
                Assert.StartsWith("Clicked", Do($"click {range}ApplyRange"));
                return Shown("GraphWindow/PEGraph/errorWindow/errorText");
            }
            // 31 February is rejected as an invalid date.
            Assert.Equal("Please enter a valid date (DD/MM/YYYY).", Apply("31", "2", "2020"));
            // A start date before the data's first day gets its own message.
            Assert.Equal("Data is only available from 21/01/2015. Please insert a later start date.", Apply("20", "1", "2015"));

            // The alpha files' times, the gap left by the skipped row filled, are 5 minutes apart, one value per time on every line
            Do("toggle A3 on");
            var alpha = Find<AlphaGraph>();
            // The differences between consecutive alpha times must all be five minutes.
            Assert.All(alpha.alphaUTCFull.Zip(alpha.alphaUTCFull.Skip(1), (a, b) => b - a), step => Assert.Equal(TimeSpan.FromMinutes(5), step));
            // The first eight value lists each hold exactly one value per time.
            Assert.All(alpha.alphaFullLists.Take(8), values => Assert.Equal(alpha.alphaUTCFull.Count, values.Count));
        }
    }
}
