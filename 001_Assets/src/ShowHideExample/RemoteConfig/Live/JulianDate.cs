using System;
using Astro.Conversions;
using UnityEngine;

/// <summary>
/// The simulation clock. Live, it follows the UTC clock; once simulated (paused, sped up, set or dragged),
/// it advances with the frames times the speed. TimeControls is its UI.
/// </summary>
public class JulianDate : MonoBehaviour
{
    public static JulianDate Instance;

    private DateTime simulatedTime;

    /// <summary>
    /// Seconds of simulated time per second of frames (0 pauses, negative plays backwards)
    /// </summary>
    public float Speed { get; private set; } = 1f;

    /// <summary>
    /// True once the clock left the live UTC time, until LivePressed
    /// </summary>
    public bool Simulated { get; private set; }

    private void Awake()
    {
        Instance = this;
        simulatedTime = DateTime.UtcNow;
    }

    private void Update()
    {
        simulatedTime = Simulated ? simulatedTime.AddSeconds(Time.deltaTime * (double)Speed) : DateTime.UtcNow;
    }

    /// <summary>
    /// The simulation time of this frame
    /// </summary>
    public DateTime TimeNow()
    {
        return simulatedTime;
    }

    /// <summary>
    /// The real UTC time, whatever the simulation time
    /// </summary>
    public DateTime UTCtimeLive()
    {
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Julian date of the simulation time
    /// </summary>
    public double JulianNumber()
    {
        return ToJulianDate(simulatedTime);
    }

    /// <summary>
    /// Greenwich mean sidereal time of the simulation time, in radians
    /// </summary>
    public double LiveGmst()
    {
        return ToGmst(JulianNumber());
    }

    public void SetSpeed(float speed)
    {
        if (speed != 1f)
        {
            Simulated = true;
        }
        Speed = speed;
    }

    public void SetToTime(DateTime time)
    {
        Simulated = true;
        simulatedTime = time;
    }

    public void AddSeconds(int seconds)
    {
        Simulated = true;
        simulatedTime = simulatedTime.AddSeconds(seconds);
    }

    /// <summary>
    /// Back to live: the UTC time at normal speed
    /// </summary>
    public void LivePressed()
    {
        Simulated = false;
        Speed = 1f;
        simulatedTime = DateTime.UtcNow;
    }

    /// <summary>
    /// A span of days as "Xd Yh Zm"
    /// </summary>
    public string DaysToDayHourMin(double days)
    {
        TimeSpan span = TimeSpan.FromDays(days);
        return $"{(int)span.TotalDays}d {span.Hours}h {span.Minutes}m";
    }

    /// <summary>
    /// Greenwich mean sidereal time of a Julian date, in radians, for a planet whose day lasts the given hours (Earth: 24)
    /// </summary>
    public static double ToGmst(double julianDate, int hoursPerDay = 24)
    {
        return TimeConverter.GetGMST(julianDate).Radians * 24 / hoursPerDay % (2 * Math.PI);
    }

    /// <summary>
    /// Julian centuries since J2000.0
    /// </summary>
    public static double J2000Century(double julianDate)
    {
        return TimeConverter.JulianToCenturiesTxxx(julianDate);
    }

    public static double ToJulianDate(DateTime time)
    {
        return time.ToJulianDay();
    }
}
