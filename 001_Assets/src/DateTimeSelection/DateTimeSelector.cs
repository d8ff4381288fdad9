using System;
using TMPro;
using UnityEngine;

namespace DateTimeSelection
{
    /// <summary>
    /// A date and time picker: one input field each for the year, month, day, hour, minute and second.
    /// When a field is edited the fields are read back into a time (a part that doesn't parse keeps its last value,
    /// parts out of range are clamped to a valid date), shown again, and handed to the callback.
    /// </summary>
    public class DateTimeSelector : MonoBehaviour
    {
        [SerializeField] private TMP_InputField yearInput;
        [SerializeField] private TMP_InputField monthInput;
        [SerializeField] private TMP_InputField dayInput;
        [SerializeField] private TMP_InputField hourInput;
        [SerializeField] private TMP_InputField minuteInput;
        [SerializeField] private TMP_InputField secondInput;

        private DateTime time = DateTime.UtcNow;
        private Action<DateTime> onTimeEdited;

        private void Awake()
        {
            foreach (TMP_InputField field in new[] { yearInput, monthInput, dayInput, hourInput, minuteInput, secondInput })
            {
                field.onEndEdit.AddListener(_ => SetFieldValues(GetTime(), true));
            }
        }

        /// <summary>
        /// Sets the method called with the new time after the user edits a field.
        /// </summary>
        public void SetCallback(Action<DateTime> callback)
        {
            onTimeEdited = callback;
        }

        /// <summary>
        /// Shows the given time in the fields.
        /// </summary>
        /// <param name="value">Time to show (to the second)</param>
        /// <param name="notify">Whether the callback is called with it</param>
        public void SetFieldValues(DateTime value, bool notify)
        {
            time = value;
            yearInput.text = value.Year.ToString("0000");
            monthInput.text = value.Month.ToString("00");
            dayInput.text = value.Day.ToString("00");
            hourInput.text = value.Hour.ToString("00");
            minuteInput.text = value.Minute.ToString("00");
            secondInput.text = value.Second.ToString("00");

            if (notify)
            {
                onTimeEdited?.Invoke(value);
            }
        }

        /// <summary>
        /// The time the fields hold now.
        /// </summary>
        public DateTime GetTime()
        {
            int year = Math.Clamp(ReadField(yearInput, time.Year), 1, 9999);
            int month = Math.Clamp(ReadField(monthInput, time.Month), 1, 12);
            int day = Math.Clamp(ReadField(dayInput, time.Day), 1, DateTime.DaysInMonth(year, month));
            int hour = Math.Clamp(ReadField(hourInput, time.Hour), 0, 23);
            int minute = Math.Clamp(ReadField(minuteInput, time.Minute), 0, 59);
            int second = Math.Clamp(ReadField(secondInput, time.Second), 0, 59);
            return new DateTime(year, month, day, hour, minute, second, time.Kind);
        }

        private static int ReadField(TMP_InputField field, int lastValue)
        {
            return int.TryParse(field.text.Trim(), out int value) ? value : lastValue;
        }
    }
}
