/*
 * Static numeric helpers for mapping values between ranges, wrapping values into a range, finding
 * extremes and locating a sign change over time. The float overloads widen to double and narrow
 * the result back, so each pair shares one formula. FindDateTimeBisection keeps halving a time
 * interval, keeping whichever half still shows a sign change in the supplied function, until the
 * interval is under one second.
 */
using System;
using UnityEngine;

namespace EVRAFEN.Utilities {
    public static class MathUtils {
        public static double LinearTransform(double x, double lower1, double upper1, double lower2, double upper2) {
            // An empty input range would divide by zero, and an empty output range maps every x to
            // lower2 anyway, so both cases log and return lower2.
            if (lower1 == upper1) {
                Debug.LogError("Can't convert value, input range is 0");
                return lower2;
            }

            if (lower2 == upper2) {
                Debug.LogError("Can't convert value, output range is 0");
                return lower2;
            }

            // Example: x=5 in [0,10] mapped to [100,200] gives 0.5 * 100 + 100 = 150; values
            // outside the input range extrapolate rather than clamp.
            return (x - lower1) / (upper1 - lower1) * (upper2 - lower2) + lower2;
        }
        public static float LinearTransform(float x, float lower1, float upper1, float lower2, float upper2) {
            return (float) LinearTransform((double)x, lower1, upper1, lower2, upper2);
        }

        public static float LimitRange(float num, float min, float max) {
            float range = max - min;
            // The % result keeps the sign of num, so the shifts below move it back by one range,
            // e.g. num=-30, min=0, max=360 gives -30 + 360 = 330.
            float trimmedNumber = num % range;

            if (trimmedNumber < min) {
                trimmedNumber += range;
            } else if (trimmedNumber > max) {
                trimmedNumber -= range;
            }

            return trimmedNumber;
        }
        
        public static Vector3 LimitRange(Vector3 vector, float min, float max) {
            return new Vector3(LimitRange(vector.x, min, max), LimitRange(vector.y, min, max), LimitRange(vector.z, min, max));
        }
        
        //Value x's percent difference from lower to upper range
        public static double PercentWithin(double x, double lower, double upper) {
            if (upper == lower) {
                Debug.LogError("Can't calculate, range is 0");
                return 0;
            }

            double range = upper - lower;
            // Returns a fraction, not a percentage: x=15 in [10,20] gives 0.5.
            return (x - lower) / range;
        }
        public static float PercentWithin(float x, float lower, float upper) {
            return (float) PercentWithin((double)x, lower, upper);
        }

        public static double Maximum(params double[] values) {
            // Starts at the lowest double, so an empty call returns double.MinValue.
            double maxValue = double.MinValue;

            for (int i = 0; i < values.Length; i++) {
                if (values[i] > maxValue) {
                    maxValue = values[i];
                }
            }

            return maxValue;
        }

        public static double Minimum(params double[] values) {
            // Starts at the highest double, so an empty call returns double.MaxValue.
            double minValue = double.MaxValue;

            for (int i = 0; i < values.Length; i++) {
                if (values[i] < minValue) {
                    minValue = values[i];
                }
            }

            return minValue;
        }

        public static DateTime FindDateTimeBisection(DateTime startTime, DateTime endTime,
            Func<DateTime, double> calculateYMethod) {
            double minIntervalSeconds, yMid;

            // set minIntervalSeconds != 0
            minIntervalSeconds = 1;

            // get target num of seconds
            var remainingSeconds = endTime.Subtract(startTime).TotalSeconds;
            while (remainingSeconds >= minIntervalSeconds) {
                // get new mid point
                var timespan = (endTime - startTime).Ticks / 2;
                var testDate = startTime.Add(new TimeSpan(timespan));

                // remove milliseconds to avoid rounding issues with time intervals less than 1 second
                testDate = testDate.StripMillis();

                // iterate between points
                if (testDate.Subtract(startTime).TotalSeconds < minIntervalSeconds) break;
                var yStart = calculateYMethod.Invoke(startTime);
                yMid = calculateYMethod.Invoke(testDate);

                // is the value between start and mid point then set mid point to end
                if (yStart * yMid < 0) {
                    endTime = testDate;
                }

                // else set mid to start
                else {
                    startTime = testDate;
                }

                remainingSeconds = endTime.Subtract(startTime).TotalSeconds;
            }

            // The left bound is returned; with no sign change, startTime keeps moving toward
            // endTime.
            return startTime;
        }
    }
}
