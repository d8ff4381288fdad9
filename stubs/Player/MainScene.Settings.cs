// The Unity player's part (a stand-in): scene 2's settings window, as the scene file holds it.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>SettingsWindow, on a canvas of its own (it keeps itself across scene loads, which only a root can): the window that
        /// the control panel's Settings toggle shows, its tab buttons and pages in the order of its Tab enum (General, Video).</summary>
        static void Settings()
        {
            GameObject settings = SceneBuilder.Root("SettingsCanvas", typeof(Canvas), typeof(SettingsWindow));
            GameObject window = SceneBuilder.Child(settings, "window", typeof(Image));
            SceneBuilder.Button(window, "xButton", "Close");
            SceneBuilder.Button(window, "revertChangesButton", "Revert changes");
            GameObject tabs = SceneBuilder.Child(window, "tabButtonHolder");
            SceneBuilder.Button(tabs, "General", "General");
            SceneBuilder.Button(tabs, "Video", "Video");
            GameObject pages = SceneBuilder.Child(window, "tabObjectHolder");
            GameObject general = SceneBuilder.Child(pages, "General");
            foreach (string toggle in new[] { "showAxis:Show axis", "showEquatorialPlane:Show equatorial plane", "markersVisibleBehindPlanet:Markers visible behind planets",
                "showEarthCloudCover:Show Earth's cloud cover", "isolateSelectedPlanet:Isolate the selected planet", "alwaysUpdateTLEOnSatelliteLoad:Always update TLEs on load" })
            {
                Toggle(general, toggle.Split(':')[0], toggle.Split(':')[1]);
            }
            SceneBuilder.Dropdown(general, "toastNotificationLocationDropdown");
            SceneBuilder.Button(general, "toastNotificationTest", "Test notification");
            Toggle(SceneBuilder.Child(general, "loggingSettings"), "verboseDebuggingOfMacroUpdates", "Verbose macro update logs");
            GameObject video = SceneBuilder.Child(pages, "Video");
            SceneBuilder.Child<TextMeshProUGUI>(video, "resolutionTitle");
            SceneBuilder.Dropdown(video, "resolutionDropdown");
            SceneBuilder.Child<TextMeshProUGUI>(video, "windowModeTitle");
            SceneBuilder.Dropdown(video, "windowModeDropdown");
            SceneBuilder.Dropdown(video, "displayModeDropdown");
            Toggle(video, "vSyncToggle", "VSync");
            window.SetActive(false);
        }
    }
}
