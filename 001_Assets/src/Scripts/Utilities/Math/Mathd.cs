using System;

/// <summary>
/// Double-precision counterparts of the Mathf functions the scripts use.
/// </summary>
public static class Mathd
{
    public static double Min(double a, double b)
    {
        return Math.Min(a, b);
    }

    public static double Max(double a, double b)
    {
        return Math.Max(a, b);
    }

    /// <summary>
    /// Interpolates from a to b by t, t being clamped to [0, 1].
    /// </summary>
    public static double Lerp(double a, double b, double t)
    {
        return a + (b - a) * Math.Clamp(t, 0.0, 1.0);
    }
}
