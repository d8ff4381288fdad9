/*
 * Holds one satellite as saved in scene files: identifiers, line1/line2, model choice, planet, FOV
 * angles and visibility flags, as public properties that JSON serialization reads and writes.
 */
using System;

[Serializable]
public class SatData
{
    public string name { get; set; }
    public string privedexID { get; set; }
    public string noradID { get; set; }
    public string line1 { get; set; }
    public string line2 { get; set; }
    public string objectType { get; set; }
    public int category { get; set; }
    public int model { get; set; }
    public string customModelName { get; set; }
    public int planet { get; set; }
    public bool favourite { get; set; }
    public double groundFOV { get; set; }
    public double spaceFOV { get; set; }
    public bool showGroundFOV { get; set; }
    public bool showSpaceFOV { get; set; }
    public bool hideOrbitLine { get; set; }
    public bool hideName { get; set; }
}
