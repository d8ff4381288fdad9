using System;
using System.Globalization;

/// <summary>
/// Helper class for DateTime and time string conversion methods
/// 
/// DateTime and unix time conversion methods are from this really useful stack overflow post: http://stackoverflow.com/a/249913
/// </summary>
public static class DateTimeExtensions
{
    #region Constants

    // Time format
    public const string DateFormat = "dd / MMM / yyyy   HH : mm : ss";

    // Controls the accuracy of the hh:mm:ss strings shown for dates
    private const int millisPerSecond = 1000;

    // If the unix time is set to this then it will cause an overflow when converting to DateTime
    private const long MaxMillis = 315537897600000;

    // If the julian day is less than these values then the resulting DateTime will overflow
    private const double julianDayMinimum = -657435;
    private const double julianDayMaximum = 2958465.99999999;

    #endregion

    #region Variables

    // The DateTime value of unix time 0
    private static DateTime unixBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    #endregion

    /// <summary>
    /// Compares two times but ignores their millisecond components
    /// </summary>
    public static bool MatchTimesWithoutMilliseconds(this DateTime time, DateTime timeToCompare)
    {
        // DateTime equality compares ticks only, so Kind does not affect the result. Rebuilding
        // from whole fields drops every sub-second tick, not just milliseconds.
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0, time.Kind) == new DateTime(timeToCompare.Year, timeToCompare.Month, timeToCompare.Day, timeToCompare.Hour, timeToCompare.Minute, timeToCompare.Second, 0, timeToCompare.Kind);
    }

    /// <summary>
    /// Creates a clone of the given time with its millisecond component set to zero
    /// </summary>
    /// <returns></returns>
    public static DateTime StripMillis(this DateTime time)
    {
        // Everything below one second is dropped, including sub-millisecond ticks. Kind is kept.
        return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0, time.Kind);
    }

    /// <summary>
    /// Checks if a unix time will cause an overflow when converting to DateTime
    /// </summary>
    public static bool IsValidUnixTime(double dateTime)
    {
        // Rounds to the nearest millisecond, away from zero. For example, 2.0007 s gives 2001 ms
        // and -2.0007 s gives -2001 ms.
        var millis = (long)(dateTime * millisPerSecond + ((dateTime >= 0) ? 0.5 : -0.5));
        // Both bounds are exclusive and symmetric around zero.
        if (millis <= -315537897600000 || millis >= MaxMillis)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Converts a UTC DateTime value to unix time
    /// </summary>
    public static double ToUnixTime(this DateTime dateTime)
    {
        // Kind is not checked, and subtraction ignores it. A Local value is therefore read as if
        // it were UTC.
        return dateTime.Subtract(unixBase).TotalSeconds;
    }

    /// <summary>
    /// Converts unix time to a UTC DateTime value
    /// </summary>
    public static DateTime FromUnixTime(double unixTime)
    {
        return unixBase.AddSeconds(unixTime);
    }

    /// <summary>
    /// OA date 0 is Julian day 2415018.5. For example, JD 2451545.0 maps to OA 36526.5, which is
    /// 2000-01-01 12:00.
    /// </summary>
    const double julianDateOfZero = -2415018.5;

    /// <summary>
    /// Checks if a julian day will cause an overflow when converting to DateTime
    /// </summary>
    public static bool IsValidJulianDay(double julianDay)
    {
        var oaDay = julianDay + julianDateOfZero;
        // These are the limits DateTime.FromOADate accepts. Anything outside them would throw
        // there.
        if (oaDay < julianDayMinimum || oaDay > julianDayMaximum)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Converts a UTC DateTime value to julian day
    /// </summary>
    public static double ToJulianDay(this DateTime dateTime)
    {
        // ToOADate ignores Kind, so the input must already be UTC.
        return dateTime.ToOADate() - julianDateOfZero;
    }

    /// <summary>
    /// ACE format uses Invariant date time
    /// _20150907063149.EE
    /// </summary>
    public static string ToACEEndpointString(this DateTime dateTime)
    {
        return dateTime.ToString("yyyyMMddHHmmss");
    }

    /// <summary>
    /// Converts a julian day value to a UTC DateTime
    /// </summary>
    public static DateTime FromJulianDay(double julianDay)
    {
        // Limit the motion time to avoid overflow exceptions
        var oaDay = julianDay + julianDateOfZero;
        // Clamps instead of throwing. An out-of-range day silently becomes the nearest
        // representable date.
        oaDay = Math.Min(julianDayMaximum, oaDay);
        oaDay = Math.Max(julianDayMinimum, oaDay);

        return DateTime.FromOADate(oaDay);
    }

    /// <summary>
    /// Checks if an ISO 8601 string is in the correct format
    /// </summary>
    public static bool IsValidIso8601(this string iso8601)
    {
        var dateTime = new DateTime();
        // With RoundtripKind, a trailing "Z" yields Kind Utc and a string with no zone yields
        // Unspecified. The null provider means the current culture is used.
        return DateTime.TryParse(iso8601, null, DateTimeStyles.RoundtripKind, out dateTime);
    }

    /// <summary>
    /// Converts a UTC DateTime value to ISO 8601 string
    /// </summary>
    public static string ToIso8601(this DateTime dateTime)
    {
        // The "s" pattern writes no fraction and no zone suffix, e.g. 2015-09-07T06:31:49.
        return dateTime.ToString("s", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts an ISO 8601 string to a UTC DateTime value
    /// </summary>
    public static DateTime FromIso8601(this string iso8601)
    {
        var dateTime = new DateTime();
        // Unparseable input returns default(DateTime), the year-1 minimum, instead of throwing.
        DateTime.TryParse(iso8601, null, DateTimeStyles.RoundtripKind, out dateTime);
        return dateTime;
    }

    /// <summary>
    /// Converts a UTC DateTime value to a readable string
    /// </summary>
    public static string ToFormattedString(this DateTime dateTime)
    {
        return dateTime.ToString(DateFormat);
    }

    // Converts an ISO 8601 string to a readable string, the resulting DateTime will have its millisecond component stripped
    public static string ToFormattedStringWithStrippedMillis(string iso8601)
    {
        return FromIso8601(iso8601).ToFormattedString();
    }

    // Converts a unix time double to a Julian date double
    public static double FromUnixToJulian(double unixTime)
    {
        return FromUnixTime(unixTime).ToJulianDay();
    }

    // Converts a unix time double to an ISO 8601 string
    public static string FromUnixToIso8601(double unixTime)
    {
        return FromUnixTime(unixTime).ToIso8601();
    }

    // Converts a Julian date double to a unix time double
    public static double FromJulianToUnix(double julianTime)
    {
        return FromJulianDay(julianTime).ToUnixTime();
    }

    // Converts a Julian date double to an ISO 8601 string
    public static string FromJulianToIso8601(double julianTime)
    {
        return FromJulianDay(julianTime).ToIso8601();
    }

    // Converts an ISO 8601 string to a unix time double
    public static double FromIso8601ToUnix(string iso8601)
    {
        return FromIso8601(iso8601).ToUnixTime();
    }

    // Converts an ISO 8601 string to a Julian date double
    public static double FromIso8601ToJulian(string iso8601)
    {
        return FromIso8601(iso8601).ToJulianDay();
    }

    // Converts a DateTime to a readable string showing days, hours, minutes and seconds separately - used for countdown display
    public static string GetCondensedTimeDifferenceString(this DateTime dateTime, DateTime compareTime)
    {
        var timeDifference = dateTime.Subtract(compareTime);
        var timeDifferenceString = "";

        // Any difference under one second, in either direction, shows as "0s".
        if (Math.Abs(timeDifference.TotalSeconds) < 1)
        {
            timeDifferenceString = "0s";
        }
        else
        {
            // The sign is written once. TimeSpan components are negative for negative spans, hence
            // the Abs calls below.
            timeDifferenceString = (timeDifference < TimeSpan.Zero) ? "-" : "";
            if (Math.Abs(timeDifference.TotalDays) >= 1)
            {
                // Days, Hours and Minutes are components, not totals. For example, 26 h 5 min
                // gives "1d 2h 5m", and 1 day 5 min gives "1d 0h 5m".
                timeDifferenceString += Math.Abs(timeDifference.Days).ToString() + "d ";
            }
            if (Math.Abs(timeDifference.TotalHours) >= 1)
            {
                timeDifferenceString += Math.Abs(timeDifference.Hours).ToString() + "h ";
            }
            if (Math.Abs(timeDifference.TotalMinutes) >= 1)
            {
                timeDifferenceString += Math.Abs(timeDifference.Minutes).ToString() + "m";
            }
            else
            {
                // Seconds appear only when the total is under a minute, and they carry a leading
                // space. So 45 s gives " 45s" and -45 s gives "- 45s".
                timeDifferenceString += " " + Math.Abs(timeDifference.Seconds).ToString() + "s";
            }
        }

        return timeDifferenceString;
    }
}
