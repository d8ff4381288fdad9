using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Universal Globals of common code and data used in the ObjectTracking System
/// </summary>
public static class OTGlobals
{
    #region FIELDS

    public static List<Alert> listOfAlerts = new List<Alert>();

    public static Dictionary<int, Star> listOfStars = new Dictionary<int, Star>
    {
        { 0, new Star("Sun", 1.391000E+006) }
    };

    #endregion

    #region METHODS

    // == Methods: == //
    public static double Fmod2p(double arg)
    {
        double result = arg % (2.0 * Math.PI);
        if (result < 0)
            result += (2.0 * Math.PI);
        return result;
    }

    /// <summary>
    /// This method calculates mean motion of the orbiting body. Required to calculate mean anomaly.
    /// </summary>
    public static double GetMeanMotion(Planet planet, double SmA)
    {
        return (Math.Sqrt(planet.GM_Km / (Math.Pow(SmA, 3) * 4 * Math.Pow(Math.PI, 2)))) * planet.SecPerDay;
    }
    /// <summary>
    /// This method calculate mean anomaly from true anomaly
    /// </summary>
    public static double MeanAnomalyFromTrueAnomaly(double nu, double e)
    {
        double Cosnu = Math.Cos(nu);
        double term2 = 1.0 + (e * Cosnu);
        double term3 = Math.Sqrt(1.0 - (e * e)) * Math.Sin(nu);
        double term1 = term3 / term2;
        return Fmod2p(Math.Atan2(term3, e + Cosnu) - e * term1);
    }
    #endregion
}
