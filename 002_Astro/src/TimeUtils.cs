using System;
using System.Collections.Generic;
using System.Linq;

namespace Astro {
    public static class TimeUtils {
        #region Methods

        public static void CheckTimeSpan(DateTime start, DateTime end, TimeSpan step) {
            // The sign of step sets the required direction. A zero step takes the backward branch,
            // so it needs start > end.
            if (Math.Sign(step.TotalSeconds) > 0 ? end <= start : start <= end)
                throw new ArgumentException("End time must be after start time.");
            // The step may equal the span but not exceed it.
            if (step.Duration() > end.Subtract(start).Duration())
                throw new ArgumentException("Step size must be less than time span between start and end times.");
        }

        public static void CheckTimeSpan(DateTime start, DateTime end) {
            if (end <= start)
                throw new ArgumentException("End time must be after start time.");
        }

        public static DateTime FindClosestTime(DateTime time, params DateTime[] times) {
            var arr = new List<DateTime>();
            arr.AddRange(times);
            return FindClosestTime(time, arr);
        }

        /// <summary> Finds the time that is closest to the target time. </summary>
        /// <param name="time"> The target time. </param>
        /// <param name="times"> A sequence of times that we will compare. </param>
        /// <returns> A time that is the closest in the sequence of times to the target time. The default DateTime if the set of times is empty. </returns>
        public static DateTime FindClosestTime(DateTime time, IEnumerable<DateTime> times) {
            // Ties go to the earliest entry in sequence order, because OrderBy is stable. An empty
            // sequence returns default(DateTime).
            return times.OrderBy(t => (t - time).Duration()).FirstOrDefault();
        }
        #endregion
    }
}
