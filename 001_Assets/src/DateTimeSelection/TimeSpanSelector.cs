using System;
using TMPro;
using UnityEngine;

namespace DateTimeSelection
{
    /// <summary>
    /// A time span picker: one input field each for the days, hours, minutes and seconds.
    /// An empty or unreadable field counts as its default; negative parts count as zero.
    /// When a field is edited the span is read, shown again (normalised, e.g. 90 minutes as 1 hour 30) and handed to the callback.
    /// </summary>
    public class TimeSpanSelector : MonoBehaviour
    {
        [SerializeField] private TMP_InputField dayInput;
        [SerializeField] private TMP_InputField hourInput;
        [SerializeField] private TMP_InputField minuteInput;
        [SerializeField] private TMP_InputField secondInput;

        public int DefaultDay { get; set; }
        public int DefaultHour { get; set; }
        public int DefaultMinute { get; set; }
        public int DefaultSecond { get; set; }

        private Action<TimeSpan> onTimeSpanEdited;

        private void Awake()
        {
            foreach (TMP_InputField field in new[] { dayInput, hourInput, minuteInput, secondInput })
            {
                field.onEndEdit.AddListener(_ => SetFieldValues(GetTimeSpan(), true));
            }
        }

        /// <summary>
        /// Sets the method called with the new span after the user edits a field.
        /// </summary>
        public void SetCallback(Action<TimeSpan> callback)
        {
            onTimeSpanEdited = callback;
        }

        /// <summary>
        /// Shows the given span in the fields.
        /// </summary>
        /// <param name="value">Span to show (to the second)</param>
        /// <param name="notify">Whether the callback is called with it</param>
        public void SetFieldValues(TimeSpan value, bool notify)
        {
            dayInput.text = value.Days.ToString();
            hourInput.text = value.Hours.ToString();
            minuteInput.text = value.Minutes.ToString();
            secondInput.text = value.Seconds.ToString();

            if (notify)
            {
                onTimeSpanEdited?.Invoke(value);
            }
        }

        /// <summary>
        /// The span the fields hold now.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            return new TimeSpan(ReadField(dayInput, DefaultDay), ReadField(hourInput, DefaultHour), ReadField(minuteInput, DefaultMinute), ReadField(secondInput, DefaultSecond));
        }

        private static int ReadField(TMP_InputField field, int defaultValue)
        {
            return int.TryParse(field.text.Trim(), out int value) ? Math.Max(0, value) : defaultValue;
        }
    }
}
