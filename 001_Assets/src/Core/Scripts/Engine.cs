using System;
using UnityEngine;

/// <summary>
/// This class models an engine that is attached to a satellite.
/// </summary>
public class Engine
{
    #region Class Properties
    private Satellite parent;           // The hosting satellite
    public String Name;               // The label for this engine
    public double Thrust_KN { get; set; }     // The Thrust, in kilonewtons
    public double ISP_s { get; set; }         // The specific impulse of the engine, in seconds
    public double Propellant_Kg { get; set; } // the mass of the propellant in Kgo
    private Vector3 orientation;          // Defines how this engine is aimed, coordinates are Z is forward, X is up.
    private bool Firing;                     // tracks if the engine is on or off
    public Transform Exhaust;               // This drives the nozzle graphic
    #endregion Class Properties

    // Constructor
    public Engine(Satellite theParent, string theLabel, double theThrust_KN, double theISP_s, double theFuel_Kg, Vector3 theOrientation)
    {
        // Initial Values
        parent = theParent;
        Name = theLabel;
        Thrust_KN = theThrust_KN;
        ISP_s = theISP_s;
        Propellant_Kg = theFuel_Kg;
        orientation = theOrientation;
        // The nozzle graphic is the satellite's third child (index 2). The satellite needs at
        // least three children, and reordering them changes which object is used.
        Exhaust = theParent.GetComponent<Transform>().GetChild(2); // BandData to EvrafenModel

        // Hidden until Fire(true), which matches Firing starting as false.
        Exhaust.gameObject.SetActive(false); // turn it off at start
    }

    /// <summary>
    /// This method just converts the engine on and off value
    /// </summary>
    /// <param name="onOff">True for on, false for off</param>
    public void Fire(bool onOff)
    {
        Exhaust.gameObject.SetActive(onOff);
        // Firing always mirrors the exhaust object's active state because both are set here
        // together.
        Firing = onOff;
    }

    public bool isFiring()
    {
        return Firing;
    }

    /// <summary>
    /// this ios the main update method so that the engine data can be used to model what is happening in the orbit
    /// </summary>
    /// <param name="deltaV">Delta V, in meters per second</param>
    /// <param name="propellant_burned_kg">mass of the propellant used</param>
    public void performManuever(double deltaV, double propellant_burned_kg, Vector3 thrustVector)
    {
        // Swaps y and z before rotating by the planet's tilt; for example, (1, 2, 3) becomes (1,
        // 3, 2).
        var axisConvert = new Vector3(thrustVector.x, thrustVector.z, thrustVector.y);
        // Negated so the exhaust graphic points opposite to the thrust.
        Vector3 orientGlobalUnity = parent.Planet.Obl * axisConvert * -1;
        Exhaust.transform.rotation = Quaternion.LookRotation(orientGlobalUnity);
        Fire(true);
    }

    /// <summary>
    /// Stops the engine from firing
    /// </summary>
    public void endManuever()
    {
        Fire(false);
    }

    /// <summary>
    /// A simple check to see if a ship has the required fuel for a given maneuver.
    /// </summary>
    /// <param name="deltaV">Required delta V - in meters per second</param>
    /// <returns>an updated dry mass - used to check how much mass will remain if the engine were to burn and there was different mass per burn status.</returns>
    public double hasRequiredFuel(double deltaV)
    {
        // standard enginttr calculations here  mass_initial / mass_final = Exp (deltaV / (ISP * g))
        double final_mass_kg = parent.dry_mass_kg * Mathf.Exp((float)(-deltaV / (ISP_s * 0.00980665)));
        // Works from dry mass alone, without Propellant_Kg. The exponent goes through float, so it
        // has only single precision.
        return parent.dry_mass_kg - final_mass_kg;
    }

    /// <summary>
    /// Get the propellant mass needed for a given delta V
    /// </summary>
    /// <param name="deltaV">delta v of the maneuver</param>
    /// <returns>The propellant mass, in kilograms, burned for the delta V</returns>
    public double GetFuelForDeltaV(double deltaV)
    {
        double initial_mass_kg = parent.dry_mass_kg + Propellant_Kg;
        // 0.00980665 is standard gravity in km/s², so ISP_s times it is exhaust velocity in km/s.
        // Example: dry 1000 kg, propellant 500 kg, ISP 300 s and deltaV 1 in km/s give about 432
        // kg. Nothing caps the result at Propellant_Kg.
        double final_mass_kg = initial_mass_kg / (Math.Exp(deltaV / (ISP_s * 0.00980665)));

        return initial_mass_kg - final_mass_kg;
    }
     
    public double GetRemainingDeltaV()
    {
        double exhaustVelocity = ISP_s * 0.00980665;
        double initial_mass_kg = parent.dry_mass_kg + Propellant_Kg;
        double final_mass_kg = parent.dry_mass_kg;

        // The same example gives 2.942 × ln(1500 / 1000), about 1.19 km/s. A zero dry mass makes
        // the ratio infinite.
        return exhaustVelocity * System.Math.Log(initial_mass_kg / final_mass_kg);
    }

    /// <summary>
    /// Convert the mass of an object to gravitational force.  
    /// </summary>
    /// <param name="height_km">Hieght in kilometers</param>
    /// <returns></returns>
    private double gAtAltitude(double height_km)
    {
        // Inverse-square falloff over a 6378.137 km radius. At a height of 6378.137 km the result
        // is a quarter of the value at height 0.
        return 0.009798304117049359 * Math.Pow((6378.137 / (6378.137 + height_km)), 2) ;
    }

    public static class DefaultEngines
    {
        public static int MainPropulsion = 0;
    
    }
}
