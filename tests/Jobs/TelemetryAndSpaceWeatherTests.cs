using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Tests.Program;
using Tests.Support;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>J12 telemetry, J13 space weather and J17 exploded-view diagnostics, from the start, through the player's commands.</summary>
    [Collection("Player")]
    public class TelemetryAndSpaceWeatherTests
    {
        static string Do(string command) => global::Player.Program.Execute(command);

        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>The text shown at the path under the space-weather panel.</summary>
        static string Shown(string path) => Find<ApiWeatherScales>().transform.Find(path).GetComponent<Text>().text;

        [Fact]
        public void TheScalesShowTheServersCurrentValuesAndDayMaximaInTheirHazardColours()
        {
            Scene.LoadMain();
            var scales = Find<ApiWeatherScales>();
            Scene.RunUntil(() => scales.HazardScaleColors.Skip(1).Contains(scales.GCurrent.color));

            JObject status = ServerStatus();
            // The NOAA scales: R from the long X-ray flux (W/m2), S from the >10 MeV protons (pfu), G from Kp; colour 0 is "no data"
            int Level(double value, params double[] steps) => value <= 0 ? 0 : 1 + steps.Count(step => value >= step);
            int R(string key) => Level((double)status[key], 1e-5, 5e-5, 1e-4, 1e-3, 2e-3);
            int S(string key) => Level((double)status[key], 10, 1000, 1e4, 1e5, 1e6);
            int G(string key) => Level((double)status[key], 5, 6, 7, 8, 9);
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
            string token = (string)JObject.Parse(client.PostAsync(TestServer.Url + "/login", form).Result.Content.ReadAsStringAsync().Result)["access_token"];
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return (JObject)JObject.Parse(client.GetStringAsync(TestServer.Url + "/spwx/status").Result)["status"];
        }

        [Fact]
        public void TheParticleFilesValuesReachTheP1LineAndItsAxesAndZoomSpreadsThem()
        {
            Scene.LoadMain();
            Assert.EndsWith("is on.", Do("toggle P1 on"));

            // The file's P1 column as the graph plots it: its first and last rows and the row the reader skips (its fourth line) left out
            string file = Path.Combine(Application.dataPath, "Resources/DataFiles/SpaceWeatherCSVs/ace_epam_32s-pt2.csv");
            List<double> p1 = File.ReadAllLines(file).Skip(1).Select(line => double.Parse(line.Split(',')[1], CultureInfo.InvariantCulture)).ToList();
            List<double> plotted = p1.Take(p1.Count - 1).Where((_, row) => row != 0 && row != 2).ToList();
            double min = plotted.Min(), max = plotted.Max();

            var graph = Find<PEGraph>();
            List<Vector2> line = graph.lines[0].points2;
            Assert.Equal(plotted.Count - 2, line.Count);
            Assert.Equal(new Vector2(0, (int)(240 / (max - min) * (plotted[0] - min))), line[0]);
            Assert.Equal((int)(240 / (max - min) * (plotted[50] - min)), line[50].y);
            Assert.InRange(line[^1].x, 540, 560);
            Assert.True(line.Zip(line.Skip(1), (a, b) => a.x < b.x).All(rising => rising));
            const string axes = "GraphWindow/PEGraph/graphArea/linesArea/";
            Assert.Equal(min.ToString("####.00"), Shown(axes + "yCoordsParent/YLabel0"));
            Assert.Equal(max.ToString("####.00"), Shown(axes + "yCoordsParent/YLabel4"));
            Assert.Equal("00:02", Shown(axes + "xCoordsParent/XLabel0"));
            Assert.Equal("03:58", Shown(axes + "xCoordsParent/XLabel4"));

            Do("click PEGraph/ZoomButton");
            Do("slider PEGraph/zoomInOptionsWindow/zoomSlider 0.5");
            Assert.InRange(graph.lines[0].points2[^1].x, 1080, 1120);
            Assert.Equal("02:00", Shown(axes + "xCoordsParent/XLabel4"));
        }
    }
}
