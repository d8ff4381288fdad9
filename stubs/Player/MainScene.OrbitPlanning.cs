// The Unity player's part (a stand-in): scene 2's orbit planning: the transfer window, the orbit planner and the range fan, and their parts on the satellite template.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>
        /// The transfer (rendezvous) window with its heading, buttons and table, whose rows (a button, six texts: departure, arrival, the two
        /// burns' delta-v, propellant, duration) Hohmann makes; the orbit planner window (burn delta-v, angles, departure, graphics size) and the
        /// range fan window. The satellite template gets the orbit planner and the range fan, whose buttons sit in the info window's manoeuvres tab.
        /// </summary>
        static void OrbitPlanning()
        {
            var transfer = Window<TransferWindow>("TransferWindow");
            transfer.Heading = SceneBuilder.Label(transfer.gameObject, "Heading", "Select Transfer");
            transfer.SelectTargetBtn = SceneBuilder.Button(transfer.gameObject, "SelectTargetBtn", "Select Target");
            transfer.SwapOptimizeBtn = SceneBuilder.Button(transfer.gameObject, "SwapOptimizeBtn", "Optimize Time");
            transfer.ExecuteBtn = SceneBuilder.Button(transfer.gameObject, "ExecuteBtn", "Execute");
            transfer.TransferTableContent = SceneBuilder.Child(transfer.gameObject, "TransferTable").transform;
            GameObject row = SceneBuilder.Prefab("TransferRow", typeof(RectTransform), typeof(Image), typeof(Button));
            foreach (string column in new[] { "Departure", "Arrival", "DeltaVStart", "DeltaVEnd", "Propellant", "Duration" })
            {
                SceneBuilder.Label(row, column, "");
            }

            var planner = Window<OrbitPlannerWindow>("OrbitPlannerWindow");
            planner.DVSlider = PlanSlider(planner.gameObject, "DVSlider", 0, 1, 0, "Burn dV:");
            planner.ThetaSlider = PlanSlider(planner.gameObject, "ThetaSlider", -180, 180, 0, "Horizontal Burn Angle: 0°");
            planner.PhiSlider = PlanSlider(planner.gameObject, "PhiSlider", -90, 90, 0, "Vertical Burn Angle: 0°");
            planner.TimeSlider = PlanSlider(planner.gameObject, "TimeSlider", 0, 1, 0, "Departure: T + 0m");
            planner.GraphicsSlider = PlanSlider(planner.gameObject, "GraphicsSlider", 100, 1000, 500, "Graphics size");
            planner.InfoLabel = SceneBuilder.Label(planner.gameObject, "InfoLabel", "");
            planner.ExecuteButton = SceneBuilder.Button(planner.gameObject, "ExecuteButton", "Execute");
            planner.ResetButton = SceneBuilder.Button(planner.gameObject, "ResetButton", "Reset");
            planner.CloseWindowButton = SceneBuilder.Button(planner.gameObject, "CloseWindowButton", "Close");

            var fan = Window<RangeFanWindow>("RangeFanWindow");
            fan.DVSlider = PlanSlider(fan.gameObject, "DVSlider", 0, 1, 0, "Maximum dV:");
            fan.IncSlider = PlanSlider(fan.gameObject, "IncSlider", -1, 1, 0, "Inclination dV:");
            fan.SMASlider = PlanSlider(fan.gameObject, "SMASlider", -1, 1, 0, "Semi-Major Axis dV:");
            fan.TimeSlider = PlanSlider(fan.gameObject, "TimeSlider", 0, 1, 0, "True Anomaly:");
            fan.FuelLabel = SceneBuilder.Label(fan.gameObject, "FuelLabel", "");
            fan.IncLabel = SceneBuilder.Label(fan.gameObject, "IncLabel", "");
            fan.SMALabel = SceneBuilder.Label(fan.gameObject, "SMALabel", "");
            fan.ResetButton = SceneBuilder.Button(fan.gameObject, "ResetButton", "Reset");
            fan.CloseWindowButton = SceneBuilder.Button(fan.gameObject, "CloseWindowButton", "Close");

            GameObject template = satelliteTemplate;
            var hohmann = template.GetComponent<Hohmann>();
            hohmann.Button = row;
            // The rendezvous search: departures within the next 6 hours (or up to 2.5 km/s when optimising time), four checks an orbit, no offset
            hohmann.CustomizeSlider.value = 0.25f;
            hohmann.FrequencySlider.minValue = 1;
            hohmann.FrequencySlider.maxValue = 10;
            hohmann.FrequencySlider.value = 4;
            GameObject maneuvers = Get<HudManager>().transform.Find("InfoWindow/SatelliteTab/ManeuversTab").GetChild(1).gameObject;
            template.AddComponent<OrbitPlanner>().OrbitPlannerButton = SceneBuilder.Button(maneuvers, "OrbitPlannerButton", "Orbit planner");
            var rangeFan = template.AddComponent<OrbitalRangeFan>();
            SceneBuilder.Set(rangeFan, "rangeFanButton", SceneBuilder.Button(maneuvers, "RangeFanButton", "Range fan"));
            rangeFan.Mat = new[] { new Material(Shader.Find("Unlit/Color")) { name = "RangeFanRadial" }, new Material(Shader.Find("Unlit/Color")) { name = "RangeFanNormal" } };
        }

        /// <summary>A slider of the planning windows: children 0-2 its background, fill and handle, child 3 its label.</summary>
        static Slider PlanSlider(GameObject parent, string name, float min, float max, float value, string label)
        {
            // Nothing here assigns the slider's fillRect or handleRect, so the three children
            // below are only named objects. A Unity Slider without those keeps its value and
            // raises its events but moves no fill or handle.
            Slider slider = SceneBuilder.Child<Slider>(parent, name);
            foreach (string part in new[] { "Background", "Fill Area", "Handle Slide Area" })
            {
                SceneBuilder.Child(slider.gameObject, part);
            }
            SceneBuilder.Label(slider.gameObject, "Label", label);
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            return slider;
        }
    }
}
