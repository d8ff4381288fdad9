using UnityEngine;

/// <summary>
/// Simple class representing a star in a planetary system.
/// </summary>
public class Star
{
  public GameObject GameObject;
  public string     Name;
  public double     GM;         // km^3/s^2
  public double     GM_Km;      // km^3/s^2
  public double     Mass_Kg;    // kg
  public double     Diameter_Km;  // km
  public double     Radius_Km;    // km

  public struct Index
  {
    public const int SUN = 0;
  }

  /// <summary>
  /// Construct a star with the given name and diameter.
  /// </summary>
  public Star(
      string theName,
      double theDiameterKm)
  {
    Name        = theName;
    GM_Km       = 1.32712440018e+11; // from https://en.wikipedia.org/wiki/Standard_gravitational_parameter
    Diameter_Km = theDiameterKm;
    Radius_Km   = theDiameterKm / 2;
  }
}
