/*
 * Drives the satellite factory scene through the player's typed commands and checks what the
 * bench, the tally panel, the catalogue pages and the telemetry wizard then show. Most tests build
 * parts with BuildTwoParts or Define, save the satellite under a name, wipe or reload it, and
 * compare the Placements text from before and after. Every command goes through Do, which fails
 * the test on an unexpected reply and then steps one frame; longer waits go through Frames. The
 * Player collection stops xUnit from running these tests in parallel with other tests that share
 * the player and scene state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>The satellite factory (scene 3), driven through the player's commands.</summary>
    [Collection("Player")]
    public class FactoryTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new folder, so files saved by one test do not show up in
        /// another test's load list.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "evrafen-factory-" + Guid.NewGuid().ToString("N"));

        public FactoryTests()
        {
            Tests.Program.Scene.Clear();
            // The save folder is redirected before scene 3 loads. Half a second of frames then
            // lets the scene come up before the first command runs.
            SaveDataPaths.SatelliteFactoryCustomSatellites = folder;
            global::Player.Program.RegisterScenes();
            SceneManager.LoadScene(3);
            Frames(0.5f);
        }

        public void Dispose()
        {
            // Deleting recursively removes the saved satellite files along with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ASatelliteOfTwoPartsSavedAndLoadedHasTheSamePartsAtTheSamePlaces()
        {
            BuildTwoParts();
            string built = Placements();
            Assert.Contains("Power:Solar panel", built);

            Save("Sat-1");
            // loaded over the satellite still on the bench, as a user does
            Do("click Load");
            Do("click FileButton(Clone)");
            Frames(0.1f);

            // Placements asserts exactly one bench child, so this equality also shows that the
            // load replaced the satellite on the bench rather than adding a second one next to it.
            Assert.Equal(built, Placements());
            Assert.NotNull(Workbench.Instance.transform.GetChild(0).GetComponent<SatelliteDetails>());
        }

        [Fact]
        public void SavedAndLoadedInADecimalCommaCultureTheSatelliteKeepsItsPlaces()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting writes decimals with a comma. Placements formats invariantly, so
            // any difference here comes from how the save and the load handle positions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BuildTwoParts();
                string built = Placements();
                Save("Sat-de");
                Do("click Wipe");
                Do("click Load");
                Do("click FileButton(Clone)");
                Frames(0.1f);
                Assert.Equal(built, Placements());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TalliesAddTheDefinedValuesOfEachPartAndComeBackWithTheLoadedSatellite()
        {
            Do("click Cube");
            // The two definitions add up column by column: 4.5 + 0 W required, 0 + 7.2 W
            // available, 1.25 + 0.5 = 1.75 kg and 12000 + 8500 = 20500 USD.
            Define("4.5", "0", "1.25", "12000");
            Do("click SaveValues");
            Do("click DefineValues");
            Define("0", "7.2", "0.5", "8500");
            Do("click SaveValues");
            string[] shown = { "4.5 Watts", "7.2 Watts", "1.75 kg", "20500 USD" };
            Assert.Equal(shown, Signs());
            // Values that are not numbers add nothing
            Do("click DefineValues");
            Define("abc", "abc", "abc", "abc");
            Do("click SaveValues");
            Assert.Equal(shown, Signs());

            Save("Sat-tally");
            Do("click Wipe");
            // Wipe resets all four signs to zero, so the values shown after the load must come
            // from the saved file.
            Assert.Equal(new[] { "0 Watts", "0 Watts", "0 kg", "0 USD" }, Signs());
            Do("click Load");
            Do("click FileButton(Clone)");
            Assert.Equal(shown, Signs());
        }

        [Fact]
        public void OneCataloguePageFacesTheUserAndTurningShowsTheNextOne()
        {
            // Each direct child of Catalogue counts as a page. Single fails unless exactly one
            // page faces the user, both before and after each turn.
            Transform[] pages = GameObject.Find("Catalogue").transform.Cast<Transform>().ToArray();
            string facing = pages.Single(Faces).name;
            Do($"click {facing}/Next");
            // 1.5 s of frames lets the turn finish before the facing page is checked again.
            Frames(1.5f);
            string next = pages.Single(Faces).name;
            Assert.NotEqual(facing, next);
            Do($"click {next}/Previous");
            Frames(1.5f);
            Assert.Equal(facing, pages.Single(Faces).name);
        }

        [Fact]
        public void TheTelemetryWizardVisitsEachPartAndLeavesThemAsTheyWere()
        {
            BuildTwoParts();
            string built = Placements();
            Do("click TelemetryWizardButton");
            Frames(0.3f);
            Assert.Equal("Adding to Shapes:Cube", Text("TelemetryWizard/Title"));
            foreach (string typed in new[] { "Min 0", "Unit V", "Max 28", "TelemetryWizard/Name Bus voltage" })
            {
                Do("type " + typed);
            }
            Do("click Add");
            Frames(0.3f);
            Do("click Skip");
            Frames(0.3f);
            // After the first part is added to and the next one reached by Skip, the counter reads
            // the second of two parts. The final Skip closes the wizard.
            Assert.Equal("2/2", Text("TelemetryWizard/Counter"));
            Do("click Skip");
            Frames(0.3f);

            Assert.False(Workbench.Instance.telemetryWizard.gameObject.activeSelf);
            // The wizard visited both parts, yet their names, parents, positions, turns and scales
            // are unchanged.
            Assert.Equal(built, Placements());
        }

        /// <summary>A cube from the catalogue, then a solar panel placed on its front, turned by 45° and scaled down with the pointer.</summary>
        static void BuildTwoParts()
        {
            Do("click Cube");
            Do("click \"Solar panel\"");
            // Each pointer move or click gets 0.1 s of frames before the next step, so the
            // placement can follow the pointer.
            foreach (string step in new[] { "mouse Workbench/Shapes:Cube", "key Mouse0", "mouse 1221 540", "key Mouse0", "mouse 1221 200", "key Mouse0" })
            {
                Do(step);
                Frames(0.1f);
            }
        }

        static void Save(string name)
        {
            Do("type SatelliteName " + name);
            Do("click Save");
            // Half a second of frames after Save gives the file time to be written before a later
            // Load lists it.
            Frames(0.5f);
        }

        static void Define(params string[] values)
        {
            // The field order matches the order of the values: required power, available power,
            // weight, price.
            string[] fields = { "definer_electricityRequired", "definer_electricityAvailable", "definer_weight", "definer_price" };
            for (int i = 0; i < 4; i++)
            {
                Do($"type {fields[i]} {values[i]}");
            }
        }

        static string[] Signs() => new[] { "sign_electricityRequired", "sign_electricityAvailable", "sign_weight", "sign_price" }.Select(Text).ToArray();

        /// <summary>
        /// A bare name is looked up under TallyPanel, so "sign_weight" becomes
        /// "TallyPanel/sign_weight". A path with a slash, such as "TelemetryWizard/Title", is used
        /// as written under Canvas.
        /// </summary>
        static string Text(string path) => GameObject.Find("Canvas").transform.Find(path.Contains('/') ? path : "TallyPanel/" + path).GetComponent<Text>().text;

        /// <summary>
        /// The absolute value accepts a page facing either way along z. 0.99 allows about 8.1° of
        /// tilt, since acos(0.99) ≈ 8.1°.
        /// </summary>
        static bool Faces(Transform page) => Mathf.Abs((page.rotation * Vector3.forward).z) > 0.99f;

        /// <summary>The parts on the bench, with their local placements, in hierarchy order.</summary>
        static string Placements()
        {
            Assert.Equal(1, Workbench.Instance.transform.childCount);
            // GetComponentsInChildren includes the root part itself, whose parent is the
            // workbench. Invariant formatting keeps the text the same in every culture, e.g. an x
            // of 0.5 is written as 0.500.
            return string.Join("\n", Workbench.Instance.transform.GetChild(0).GetComponentsInChildren<Transform>().Select(t =>
                FormattableString.Invariant($"{t.name} {t.parent.name} {t.localPosition.x:0.000},{t.localPosition.y:0.000},{t.localPosition.z:0.000} {t.localEulerAngles.y:0.0} {t.localScale.x:0.000}")));
        }

        static void Do(string command)
        {
            string said = global::Player.Program.Execute(command);
            // The reply is passed as the assertion message, so a failing command shows what the
            // player answered.
            Assert.True(said.StartsWith("Clicked") || said.StartsWith("Typed") || said.StartsWith("Pressed") || said.StartsWith("Pointer"), said);
            FrameRunner.Step(0.02f);
        }

        /// <summary>
        /// Runs the given seconds in 0.05 s frames, unpaced.
        /// </summary>
        static void Frames(float seconds) => FrameRunner.Run(seconds, 0.05f, paced: false);
    }
}
