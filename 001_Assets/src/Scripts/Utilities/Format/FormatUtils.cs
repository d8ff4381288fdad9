/*
 * Turns raw numbers into display strings with units for altitude, frequency, velocity and
 * longitude drift.
 */
using System;
using System.Globalization;

namespace EVRAFEN.Utilities {
    public static class FormatUtils {
        public static string Altitude(double? altitude) {
            // A null altitude prints "-- m".
            return (altitude?.ToString() ?? "--") + " m";
        }

        public static string FrequencyAdaptive(double hz, int decimals = 2) {
            // Counts the digits of the invariant-culture integer part to pick the unit: 14500 has
            // 5 digits and becomes 14.50 kHz; 2400000000 has 10 and becomes 2.40 GHz.
            int hzMagnitude = hz.ToString(CultureInfo.InvariantCulture).Split('.')[0].Length;
            string hzUnits = "Hz";

            if (hzMagnitude > 9) {
                hz /= 1e9;
                hzUnits = "GHz";
            } else if (hzMagnitude > 6) {
                hz /= 1e6;
                hzUnits = "MHz";
            } else if (hzMagnitude > 3) {
                hz /= 1e3;
                hzUnits = "kHz";
            }

            return hz.ToString("f" + decimals) + " " + hzUnits;
        }

        public static string VelocityMagnitude(double magnitude) {
            return $"{magnitude:0.000} km/s";
        }

        public static string LongitudeDrift(double longitudeDrift) {
            // Zero and negative drifts print W; for example, -1.23456 gives "1.235° W / day".
            return
                $"{Math.Abs(longitudeDrift):0.000}° {(longitudeDrift > 0 ? "E" : "W")} / day";
        }
    }
}
