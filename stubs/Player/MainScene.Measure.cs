// The Unity player's part (a stand-in): scene 2's measure mode: its manager, the HUD toggle that starts it and the measurement line prefab.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>MeasureModeManager with the HUD's measure toggle, the canvas shown in measure mode, the main camera and the line it makes
        /// between two targets (a two-point mesh with its two materials, whose child 0 holds the receding and approaching icons).</summary>
        static void MeasureMode()
        {
            var manager = SceneBuilder.Child<MeasureModeManager>(managers, "MeasureModeManager");
            manager.MeasureModeToggle = Toggle(canvas.transform.Find("Hud/TopNav").gameObject, "MeasureModeToggle", "Measure");
            SceneBuilder.Set(manager, "mainCamera", mainCamera.GetComponent<Camera>());
            GameObject banner = SceneBuilder.Child(canvas, "MeasureModeCanvas", typeof(Canvas));
            SceneBuilder.Label(banner, "Text", "Measure mode");
            SceneBuilder.Set(manager, "measureModeCanvas", banner.GetComponent<Canvas>());
            banner.SetActive(false);

            GameObject line = SceneBuilder.Prefab("MeasurementLine", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeasurementLine));
            SceneBuilder.Set(line.GetComponent<MeasurementLine>(), "lineMaterials", new[] { new Material(Shader.Find("Unlit/Color")) { name = "AltitudeLine" },
                new Material(Shader.Find("Unlit/Color")) { name = "DistanceLine" } });
            GameObject icons = SceneBuilder.Child(line, "Icons");
            SceneBuilder.Child<Image>(icons, "Receding").sprite = new Sprite { name = "Receding" };
            SceneBuilder.Child<Image>(icons, "Approaching").sprite = new Sprite { name = "Approaching" };
            SceneBuilder.Set(manager, "measurementLine", line);
        }
    }
}
