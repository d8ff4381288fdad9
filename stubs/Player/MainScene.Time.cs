// The Unity player's part (a stand-in): scene 2's time controls (the clock's UI) and the time converter window.
using DateTimeSelection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class MainScene
    {
        /// <summary>TimeControls (the clock itself, JulianDate, is among the managers): play/pause, live, speed, set time with its
        /// date-time window, the drag-time strip; and the time converter window that the HUD opens.</summary>
        static void TimeArea()
        {
            var controls = SceneBuilder.Child<TimeControls>(canvas, "TimeControls");
            GameObject panel = SceneBuilder.Child(controls.gameObject, "controlPanel");
            SceneBuilder.Child<TextMeshProUGUI>(panel, "timeText");
            SceneBuilder.Child<TextMeshProUGUI>(panel, "timeOffsetText");
            GameObject live = SceneBuilder.Child(panel, "setToLiveBtn", typeof(Image), typeof(Button));
            SceneBuilder.Child<TextMeshProUGUI>(live, "liveStatusText");
            SceneBuilder.Child<Image>(live, "liveStatusBorder");
            GameObject play = SceneBuilder.Child(panel, "playPauseBtn", typeof(Image), typeof(Button));
            SceneBuilder.Child<Image>(play, "playPauseIcon");
            SceneBuilder.Child<TMP_InputField>(panel, "speedMultiplierInputField");
            SceneBuilder.Child<TextMeshProUGUI>(panel, "roundedTimeText");
            // A Slider with no fill or handle rect assigned still keeps and clamps its value to
            // its default 0 to 1 range, but it draws no bar or handle.
            SceneBuilder.Child<Slider>(panel, "customSpeedSlider");
            SceneBuilder.Button(panel, "resetSpeedBtn", "Reset speed");
            SceneBuilder.Button(panel, "setCustomTimeBtn", "Set time");
            SceneBuilder.Child(panel, "dragTimePanel", typeof(Image));

            GameObject window = SceneBuilder.Child(controls.gameObject, "setCustomTimeWindow", typeof(Image));
            var selector = SceneBuilder.Child<DateTimeSelector>(window, "dateTimeSelection");
            foreach (string field in new[] { "yearInput", "monthInput", "dayInput", "hourInput", "minuteInput", "secondInput" })
            {
                SceneBuilder.Child<TMP_InputField>(selector.gameObject, field);
            }
            SceneBuilder.Button(window, "acceptCustomTimeBtn", "Accept");
            SceneBuilder.Button(window, "cancelCustomTimeBtn", "Cancel");

            var converter = Window<TimeConverterWindow>("TimeConverterWindow");
            SceneBuilder.Dropdown(converter.gameObject, "fromFormatDropdown");
            SceneBuilder.Child<TMP_InputField>(converter.gameObject, "fromTime");
            SceneBuilder.Dropdown(converter.gameObject, "toFormatDropdown");
            SceneBuilder.Child<TMP_InputField>(converter.gameObject, "toTime");
            SceneBuilder.Label(converter.gameObject, "invalidTimeInput", "Invalid time");
            SceneBuilder.Button(converter.gameObject, "closeBtn", "Close");
        }
    }
}
