/*
 * Runs a delegate synchronously and returns the elapsed time measured by a Stopwatch; if the
 * delegate throws, the exception propagates and no time is returned.
 */
using System;
using System.Diagnostics;

namespace EVRAFEN.Utilities {
    public static class PerformanceUtils {
        public static TimeSpan TimeThis(Action methodToTime) {
            var stopwatch = Stopwatch.StartNew();
            methodToTime();
            stopwatch.Stop();

            return stopwatch.Elapsed;
        }
    }
}
